// Stand-in for UnityEngine.KeyCode (the keys the game names), kept here until the engine stand-in has it
// with legacy Input; remove this file then.
namespace UnityEngine
{
	public enum KeyCode
	{
		None, Space, Escape, PageDown, G, K, R, U, F10, F11, F12,
		LeftShift, RightShift, LeftControl, RightControl,
		Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5
	}
}
