/*
 * Colors a TMP_Text and/or Image on the same object with the palette entry whose Id equals Color,
 * once on Start and again whenever OnColorUpdated is called. An Id with no match leaves the
 * current colors untouched, and KeepAlpha keeps each component's existing alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Melnelin
{
	public class ColoredElement : MonoBehaviour
	{
		public ColorPaletteSO Palette;
		public int Color;

		public bool KeepAlpha;

		private NamedColor _color;

		private bool _inited;

		private Image _image;
		private TMP_Text _text;
	
		void Start()
		{
			OnColorUpdated();
		}

		public virtual void OnColorUpdated()
		{
			_color = Palette.Colors.Find(x => x.Id == Color);
        
			if (_color != null)
			{
				ApplyColor();
			}
		}

		private void FetchRefs()
		{
			if (_inited)
			{
				return;
			}
			
			_inited = true;
			
			_text = GetComponent<TMP_Text>();
			_image = GetComponent<Image>();
		}

		private void ApplyColor()
		{
			FetchRefs();
			
			Color color = _color.Color;
			
			if (_text != null)
			{
				if (KeepAlpha)
					color.a = _text.color.a;
				_text.color = color;
			}

			if (_image != null)
			{
				if (KeepAlpha)
					color.a = _image.color.a;
				_image.color = color;
			}
		}
	}
}
