/*
 * Covers an area with a fog sprite until the controlled player enters its trigger. Start spawns
 * the fog prefab over the BoxCollider2D with a 1.3 margin, records each light's alpha, loads any
 * saved state and snaps the lights. Update then fades the fog out and the lights in once the area
 * is explored, or the reverse while it is not. The first entry plays a sound and saves, and any
 * loaded record sets Explored whatever its content.
 */
using UnityEngine;

namespace Melnelin
{
	public class FogExplorable : MonoBehaviour, ISavable
	{
		public SpriteRenderer[] m_Lights;

		public bool Explored;

		private SpriteRenderer m_Sprite;

		private float[] m_DefaultAlphaLights;

		/// <summary>
		/// This flag guards UpdateAlpha, because m_Sprite and the recorded light alphas exist only
		/// after Start.
		/// </summary>
		private bool started;

		private string _id;

		GameObject ISavable.gameObject => base.gameObject;

		Transform ISavable.transform => base.transform;

		public string Id;

		private void Awake()
		{
			_id = Game.State.GetItemID(this);
			Id = _id;
		}

		private void Start()
		{
			started = true;
			GameObject fog = Object.Instantiate(Game.IconData.m_FogOfWarPrefab, base.transform.position, base.transform.rotation, base.transform);
			BoxCollider2D box = GetComponent<BoxCollider2D>();
			m_Sprite = fog.GetComponent<SpriteRenderer>();
			fog.transform.position = base.transform.TransformPoint(box.offset);
			float margin = 1.3f;
			m_Sprite.size = box.size + new Vector2(margin, margin);
			m_DefaultAlphaLights = new float[m_Lights.Length];
			for (int i = 0; i < m_Lights.Length; i++)
			{
				m_DefaultAlphaLights[i] = m_Lights[i].color.a;
			}
			Game.State.TryLoad(this, _id);
			UpdateAlpha(instant: true);
		}

		public void OnTriggerEnter2D(Collider2D collider)
		{
			if (collider.gameObject == Game.Player.Controlled)
			{
				bool wasExplored = Explored;
				Explored = true;
				if (!wasExplored)
				{
					Game.Audio.PlaySound("ui/reveal");
					Game.State.Save(this, _id);
				}
			}
		}

		private void Update()
		{
			UpdateAlpha();
		}

		private void UpdateAlpha(bool instant = false)
		{
			if (!started)
			{
				return;
			}
			// The fog sprite always fades at 3 alpha per second; the instant flag only snaps the
			// lights.
			float target = (Explored ? 0f : 1f);
			float a = m_Sprite.color.a;
			if (a != target)
			{
				a = Mathf.MoveTowards(a, target, Time.deltaTime * 3f);
				Color color = m_Sprite.color;
				color.a = a;
				m_Sprite.color = color;
				if (Explored && a == 0f)
				{
					// Once the fog reaches zero the whole object is disabled, which also stops
					// this Update.
					base.gameObject.SetActive(value: false);
				}
			}
			for (int i = 0; i < m_Lights.Length; i++)
			{
				Color lightColor = m_Lights[i].color;
				float lightAlpha = (1f - target) * m_DefaultAlphaLights[i];
				if (lightColor.a != lightAlpha)
				{
					if (instant)
					{
						lightColor.a = lightAlpha;
					}
					else
					{
						lightColor.a = Mathf.MoveTowards(lightColor.a, lightAlpha, Time.deltaTime * 3f);
					}
					m_Lights[i].color = lightColor;
				}
			}
		}

		public string GetSaveData(Transform parent)
		{
			return "explored";
		}

		public void LoadData(string data, Transform parent)
		{
			Explored = true;
		}
	}
}
