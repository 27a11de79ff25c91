using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class GlowPlant : MonoBehaviour
	{
		private List<SpriteRenderer> m_GlowSprites;

		private List<float> m_AlphaOriginal;

		private float m_Alpha = -0.01f;

		private float m_Cooldown;

		private void Start()
		{
			m_GlowSprites = new List<SpriteRenderer>();
			m_AlphaOriginal = new List<float>();
			SpriteRenderer[] componentsInChildren = GetComponentsInChildren<SpriteRenderer>();
			int num = LayerMask.NameToLayer("LightAmbient");
			int num2 = LayerMask.NameToLayer("LightAdditive");
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (componentsInChildren[i].gameObject.layer == num2 || componentsInChildren[i].gameObject.layer == num)
				{
					m_GlowSprites.Add(componentsInChildren[i]);
					m_AlphaOriginal.Add(componentsInChildren[i].color.a);
				}
			}
			Collider2D[] componentsInChildren2 = GetComponentsInChildren<Collider2D>();
			for (int j = 0; j < componentsInChildren2.Length; j++)
			{
				if (!componentsInChildren2[j].isTrigger)
				{
					componentsInChildren2[j].gameObject.AddComponent<PhysicsListener>().OnCollisionEnter = OnCollisionEnterCallback;
				}
			}
		}

		private void Update()
		{
			if (m_Cooldown > 0f)
			{
				m_Cooldown = Mathf.MoveTowards(m_Cooldown, 0f, Time.deltaTime);
			}
			float num = 0f;
			switch (Game.Time.currentPeriod)
			{
			case GameTime.Period.MORNING:
			case GameTime.Period.EVENING:
				num = 0.2f;
				break;
			case GameTime.Period.NIGHT:
				num = 1f;
				break;
			}
			if (m_Cooldown > 0f)
			{
				num = 0.2f;
			}
			if (num != m_Alpha)
			{
				m_Alpha = Mathf.MoveTowards(m_Alpha, num, Time.deltaTime * 0.2f);
				for (int i = 0; i < m_GlowSprites.Count; i++)
				{
					Color color = m_GlowSprites[i].color;
					color.a = Mathf.Lerp(0f, m_AlphaOriginal[i], m_Alpha);
					m_GlowSprites[i].color = color;
				}
			}
		}

		private void OnCollisionEnterCallback(Collision2D collision)
		{
			if (m_Alpha >= 1f && m_Cooldown == 0f && collision.collider.gameObject == Game.Player.Controlled)
			{
				GameObject gameObject = Utils.duplicate(Game.IconData.m_GlowplantParticles, base.transform, keepLocal: false);
				gameObject.transform.localPosition = Vector3.zero;
				Object.Destroy(gameObject, 8f);
				m_Cooldown = 60f;
			}
		}
	}
}
