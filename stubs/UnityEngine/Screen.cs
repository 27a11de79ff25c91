// Stand-in for UnityEngine.Screen: a settable screen size, 1920x1080 unless the host or a test sets it.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}
}
