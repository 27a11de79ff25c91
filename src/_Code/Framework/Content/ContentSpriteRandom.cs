using UnityEngine;

namespace Melnelin {
	public class ContentSpriteRandom: MonoBehaviour {
		public Sprite[] m_Sprites;

		public bool UseRandomColors;
		public ParticleSystem.MinMaxGradient RandomColors;

		private Shadow _shadow;

		void Awake() {
			_shadow = GetComponent<Shadow>();
			if (_shadow != null) {
				// Paused until LateUpdate so the shadow is built after Start has swapped the
				// sprite.
				_shadow.CreatePaused = true;
			}
		}

		void Start() {
			// Seeded first so the sprite, colour and tint picks repeat for the same object.
			ProceduralSeed.Apply(this.gameObject);
			SpriteRenderer rend = GetComponent<SpriteRenderer>();
			rend.sprite = Utils.randomItem(m_Sprites);
			// atualiza collider (bug no Unity n permite desativar e ativar o mesmo collider)
			PolygonCollider2D col = GetComponent<PolygonCollider2D>();
			if (col != null) {
				col.enabled = false;
				GameObject.Destroy(col);
				// A freshly added PolygonCollider2D takes its shape from the sprite just chosen.
				this.gameObject.AddComponent<PolygonCollider2D>();
			}

			if (UseRandomColors) {
				var color = UnityEngine.Random.value;
				var randomColor = RandomColors.Evaluate(color);
				rend.color = randomColor;
			}
			else if (m_DarkestTint != Color.white) {
				Color color = rend.color;
				color = Color.Lerp(color, m_DarkestTint, UnityEngine.Random.value);
				rend.color = color;
			}
		}

		// make sure our shadow is created after every other transform has been created
		void LateUpdate() {
			if (_shadow != null) {
				_shadow.CreatePaused = false;
				_shadow = null;
			}
		}

		public Color m_DarkestTint = Color.white;
	}
}
