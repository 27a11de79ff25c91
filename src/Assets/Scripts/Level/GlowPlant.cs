/*
 * Fades a plant's glow sprites with the time of day: full at night, 0.2 in the morning and
 * evening, and off during the day. Start collects the child sprites on the two light layers along
 * with their original alpha, and hooks each non-trigger child collider through a PhysicsListener.
 * When the controlled player collides with a fully lit plant, it spawns particles and holds the
 * glow at 0.2 for a 60-second cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class GlowPlant : MonoBehaviour
	{
		private List<SpriteRenderer> m_GlowSprites;

		private List<float> m_AlphaOriginal;

		/// <summary>
		/// Starting just below 0 makes the first Update see a difference from any target, so it
		/// writes the sprite alphas at once.
		/// </summary>
		private float m_Alpha = -0.01f;

		private float m_Cooldown;

		private void Start()
		{
			m_GlowSprites = new List<SpriteRenderer>();
			m_AlphaOriginal = new List<float>();
			SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
			int ambientLayer = LayerMask.NameToLayer("LightAmbient");
			int additiveLayer = LayerMask.NameToLayer("LightAdditive");
			for (int i = 0; i < sprites.Length; i++)
			{
				if (sprites[i].gameObject.layer == additiveLayer || sprites[i].gameObject.layer == ambientLayer)
				{
					m_GlowSprites.Add(sprites[i]);
					m_AlphaOriginal.Add(sprites[i].color.a);
				}
			}
			Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
			for (int j = 0; j < colliders.Length; j++)
			{
				if (!colliders[j].isTrigger)
				{
					colliders[j].gameObject.AddComponent<PhysicsListener>().OnCollisionEnter = OnCollisionEnterCallback;
				}
			}
		}

		private void Update()
		{
			if (m_Cooldown > 0f)
			{
				// The cooldown counts down in real seconds, and while it is above zero it
				// overrides the period target.
				m_Cooldown = Mathf.MoveTowards(m_Cooldown, 0f, Time.deltaTime);
			}
			float targetAlpha = 0f;
			switch (Game.Time.currentPeriod)
			{
			case GameTime.Period.MORNING:
			case GameTime.Period.EVENING:
				targetAlpha = 0.2f;
				break;
			case GameTime.Period.NIGHT:
				targetAlpha = 1f;
				break;
			}
			if (m_Cooldown > 0f)
			{
				targetAlpha = 0.2f;
			}
			if (targetAlpha != m_Alpha)
			{
				m_Alpha = Mathf.MoveTowards(m_Alpha, targetAlpha, Time.deltaTime * 0.2f);
				for (int i = 0; i < m_GlowSprites.Count; i++)
				{
					Color color = m_GlowSprites[i].color;
					// m_Alpha scales each sprite's own starting alpha, so at 0.5 a sprite that
					// began at 0.8 shows 0.4.
					color.a = Mathf.Lerp(0f, m_AlphaOriginal[i], m_Alpha);
					m_GlowSprites[i].color = color;
				}
			}
		}

		private void OnCollisionEnterCallback(Collision2D collision)
		{
			if (m_Alpha >= 1f && m_Cooldown == 0f && collision.collider.gameObject == Game.Player.Controlled)
			{
				GameObject particles = Utils.duplicate(Game.IconData.m_GlowplantParticles, base.transform, keepLocal: false);
				particles.transform.localPosition = Vector3.zero;
				Object.Destroy(particles, 8f);
				m_Cooldown = 60f;
			}
		}
	}
}
