// Stand-in for Unity's legacy Input and KeyCode: a state holder. The host or a test presses keys with the
// stand-in-only SetKey; a key pressed between frames reads as "down" during the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class Input
	{
		private static readonly Dictionary<KeyCode, int> s_Down = new Dictionary<KeyCode, int>();
		private static string s_InputString = "";
		private static int s_InputStringFrame = -1;

		public static Vector3 mousePosition { get; set; }

		/// <summary>Text typed this frame (set with SetInputString).</summary>
		public static string inputString => s_InputStringFrame == Time.frameCount ? s_InputString : "";

		public static bool anyKeyDown
		{
			get
			{
				foreach (int frame in s_Down.Values)
					if (frame == Time.frameCount)
						return true;
				return false;
			}
		}

		public static bool GetKey(KeyCode key) => s_Down.ContainsKey(key);
		public static bool GetKeyDown(KeyCode key) => s_Down.TryGetValue(key, out int frame) && frame == Time.frameCount;

		/// <summary>Stand-in only: presses or releases a key; a press made between frames is "down" during the next one.</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (!pressed)
				s_Down.Remove(key);
			else if (!s_Down.ContainsKey(key))
				s_Down[key] = Time.frameCount + 1;
		}

		/// <summary>Stand-in only: text typed during the next frame.</summary>
		public static void SetInputString(string text)
		{
			s_InputString = text;
			s_InputStringFrame = Time.frameCount + 1;
		}
	}
}
