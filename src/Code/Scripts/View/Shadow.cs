using UnityEngine;

namespace Melnelin
{
	/// <summary>
	/// The drop shadow of a sprite: a copy of its sprite, darkened, under it. CreatePaused delays making
	/// it (to the first LateUpdate after it is cleared) while the sprite is still being chosen.
	/// </summary>
	public class Shadow : MonoBehaviour
	{
		public Color ShadowColor = new Color(0f, 0f, 0f, 0.4f);
		public Vector2 Offset = new Vector2(0.1f, -0.1f);

		public GameObject ShadowCaster { get; private set; }

		public bool CreatePaused { get; set; }

		private bool _hidden;

		public bool hidden
		{
			get => _hidden;
			set
			{
				_hidden = value;
				if (ShadowCaster != null)
					ShadowCaster.SetActive(!value);
			}
		}

		private void LateUpdate()
		{
			if (ShadowCaster != null || CreatePaused)
				return;
			SpriteRenderer source = GetComponent<SpriteRenderer>();
			ShadowCaster = new GameObject(name + "_shadow");
			ShadowCaster.transform.SetParent(transform, false);
			ShadowCaster.transform.localPosition = Offset;
			SpriteRenderer shadow = ShadowCaster.AddComponent<SpriteRenderer>();
			if (source != null)
			{
				shadow.sprite = source.sprite;
				shadow.flipX = source.flipX;
				shadow.sortingOrder = source.sortingOrder - 1;
			}
			shadow.color = ShadowColor;
			ShadowCaster.SetActive(!_hidden);
		}
	}
}
