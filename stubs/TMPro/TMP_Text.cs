// Stand-in for TextMesh Pro (TMPro): text components, font and sprite assets as state holders. Layout
// figures (textInfo, preferred values, text bounds) are estimates from the visible characters and font size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
		Italic = 2
	}

	public enum HorizontalAlignmentOptions
	{
		Left = 0x1,
		Right = 0x4
	}

	/// <summary>A horizontal option (low byte) combined with a vertical one, as in TMP.</summary>
	public enum TextAlignmentOptions
	{
		Left = 0x201,
		Right = 0x204
	}

	public class TMP_FontAsset : ScriptableObject { }

	public class TMP_SpriteAsset : ScriptableObject
	{
		/// <summary>Stand-in only: the names of the sprites in the asset, by index.</summary>
		public List<string> spriteNames = new List<string>();

		public int GetSpriteIndexFromName(string name) => spriteNames.IndexOf(name);
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int lineCount;
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		/// <summary>Estimated advance of a character and height of a line, in font sizes.</summary>
		private const float k_Advance = 0.5f, k_LineHeight = 1.2f;

		/// <summary>A rich-text tag: '<', an optional '/', a letter or '#', up to the next '>'.</summary>
		private static readonly Regex s_Tag = new Regex(@"<(/?[A-Za-z#][^<>]*)>");

		/// <summary>What stands for a sprite among the visible characters.</summary>
		private const char SpriteChar = '\uE000';

		[SerializeField] protected string m_text = "";

		public TMP_FontAsset font;
		public float fontSize = 36f;
		public FontStyles fontStyle;
		public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
		public bool isRightToLeftText;
		public int maxVisibleCharacters = 99999;

		public string text { get => m_text; set => m_text = value; }

		public HorizontalAlignmentOptions horizontalAlignment
		{
			get => (HorizontalAlignmentOptions)((int)alignment & 0xFF);
			set => alignment = (TextAlignmentOptions)(((int)alignment & ~0xFF) | (int)value);
		}

		public void SetText(string sourceText, bool syncTextInputBox = true) => m_text = sourceText;

		/// <summary>No-op: textInfo and the sizes are worked out from the text whenever they are read.</summary>
		public void ForceMeshUpdate() { }

		/// <summary>Characters after wrapping at the rect's width; a line break of the text always starts a line.</summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				string visible = VisibleText(m_text);
				var info = new TMP_TextInfo { characterCount = visible.Length };
				float width = rectTransform != null ? rectTransform.rect.width : 0f;
				if (visible.Length > 0)
					foreach (string line in visible.Split('\n'))
						info.lineCount += width > 0f ? Math.Max(1, Mathf.CeilToInt(line.Length * k_Advance * fontSize / width)) : 1;
				return info;
			}
		}

		/// <summary>The width of the longest line and the height of all lines, unwrapped.</summary>
		public Vector2 GetPreferredValues()
		{
			string[] lines = VisibleText(m_text).Split('\n');
			return new Vector2(lines.Max(l => l.Length) * k_Advance * fontSize, lines.Length * k_LineHeight * fontSize);
		}

		public Bounds textBounds => new Bounds(Vector3.zero, GetPreferredValues());

		/// <summary>The characters shown once rich-text tags are stripped; a sprite tag is one character.</summary>
		internal static string VisibleText(string richText)
		{
			if (string.IsNullOrEmpty(richText))
				return "";
			return s_Tag.Replace(richText, m => m.Groups[1].Value.StartsWith("sprite", StringComparison.OrdinalIgnoreCase) ? SpriteChar.ToString() : "");
		}
	}

	public class TextMeshProUGUI : TMP_Text { }
}
