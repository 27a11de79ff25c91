// Stand-in for UnityEngine.UI graphics (Unity UI package): Graphic, Image, RawImage, Text and Mask as
// state holders.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;

		public RectTransform rectTransform => transform as RectTransform;

		/// <summary>No-op: nothing is drawn.</summary>
		public void SetAllDirty() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float alphaHitTestMinimumThreshold;
		public float fillAmount = 1f;

		/// <summary>Sizes the rect to the sprite's pixel size.</summary>
		public void SetNativeSize()
		{
			if (sprite != null && rectTransform != null)
				rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Mask : UIBehaviour { }
}
