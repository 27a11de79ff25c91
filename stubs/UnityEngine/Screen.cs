// Stand-in for UnityEngine.Screen: a settable screen, 1920x1080 windowed unless the host or a test sets it;
// SetResolution and fullScreenMode change that state.
namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen,
		FullScreenWindow,
		MaximizedWindow,
		Windowed
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

		/// <summary>The display's modes (stand-in: a fixed list of common ones).</summary>
		public static Resolution[] resolutions { get; set; } =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
			new Resolution { width = 2560, height = 1440, refreshRate = 60 }
		};

		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
		}
	}
}
