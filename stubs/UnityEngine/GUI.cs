// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout), which the debug menu draws in OnGUI: a state
// holder. Each frame's controls are recorded in Drawn; the host or a test clicks one with the stand-in-only
// Click (the next Button, Toggle or SelectionGrid cell with that text answers it once) and types into the
// TextField that follows a label with EnterText.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontStyle = other.fontStyle; }

		public FontStyle fontStyle { get; set; }
		public GUIStyleState normal { get; } = new GUIStyleState();
	}

	public class GUISkin
	{
		public GUIStyle label { get; } = new GUIStyle();
	}

	public class GUIContent
	{
		public GUIContent(string text, string tooltip) { this.text = text; }

		public string text { get; }
	}

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public static bool enabled { get; set; } = true;
		public static GUISkin skin { get; } = new GUISkin();
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
	}

	public static class GUILayout
	{
		private static readonly HashSet<string> s_Clicks = new HashSet<string>();
		private static readonly Dictionary<string, string> s_Texts = new Dictionary<string, string>();
		private static string s_LastLabel;
		private static int s_Frame = -1;
		private static readonly List<string> s_Drawn = new List<string>();

		/// <summary>Stand-in only: the texts of the labels and controls drawn in the current frame's GUI pass.</summary>
		public static IReadOnlyList<string> Drawn => s_Drawn;

		/// <summary>Stand-in only: clicks the next control drawn with this text.</summary>
		public static void Click(string text) => s_Clicks.Add(text);

		/// <summary>Stand-in only: types <paramref name="text"/> into the next TextField drawn after the label <paramref name="label"/>.</summary>
		public static void EnterText(string label, string text) => s_Texts[label] = text;

		private static void Record(string text)
		{
			if (s_Frame != Time.frameCount)
			{
				s_Frame = Time.frameCount;
				s_Drawn.Clear();
			}
			s_Drawn.Add(text);
		}

		private static bool Clicked(string text)
		{
			Record(text);
			return GUI.enabled && s_Clicks.Remove(text);
		}

		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) => new GUILayoutOption();

		public static void Label(string text)
		{
			Record(text);
			s_LastLabel = text;
		}

		public static bool Button(string text) => Clicked(text);
		public static bool Button(GUIContent content, params GUILayoutOption[] options) => Clicked(content.text);

		public static bool Toggle(bool value, string text) => Clicked(text) ? !value : value;

		public static string TextField(string text)
		{
			Record(text);
			if (s_LastLabel != null && s_Texts.Remove(s_LastLabel, out string typed))
				return typed;
			return text;
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount)
		{
			for (int i = 0; i < texts.Length; i++)
				if (Clicked(texts[i]))
					selected = i;
			return selected;
		}
	}
}
