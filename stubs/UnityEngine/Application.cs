// Stand-in for UnityEngine.Application, Resources, QualitySettings, Cursor, CrashReportHandler and the
// Analytics service: the data path comes from the environment variable MELNELIN_DATA_PATH (else a folder
// under the user's local data folder); Resources.Load reads files under src/Assets/Resources/ by relative
// path, and gives the prefabs (which have no file) that the host registers by path; what the game sends to the crash reporter, to analytics and to OpenURL is recorded in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("MELNELIN_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melnelin");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Stand-in only: the addresses the game asked to open, newest last.</summary>
		public static List<string> OpenedURLs { get; } = new List<string>();

		public static void OpenURL(string url) => OpenedURLs.Add(url);
		/// <summary>Sends OnApplicationQuit to the scripts, as the player does before it closes.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
				Messages.Send(mb, "OnApplicationQuit");
		}
	}

	public static class Resources
	{
		/// <summary>Stand-in only: the folder Load reads (src/Assets/Resources, found upward from the working directory unless set).</summary>
		public static string Root { get; set; } = FindRoot();

		private static string FindRoot()
		{
			for (string dir = Directory.GetCurrentDirectory(); dir != null; dir = Path.GetDirectoryName(dir))
			{
				string candidate = Path.Combine(dir, "src", "Assets", "Resources");
				if (Directory.Exists(candidate))
					return candidate;
			}
			return Path.Combine(AppContext.BaseDirectory, "Resources");
		}

		/// <summary>Stand-in only: the prefabs the host gives by their resource path.</summary>
		public static Dictionary<string, GameObject> Prefabs { get; } = new Dictionary<string, GameObject>();

		/// <summary>A registered prefab, a text asset or a placeholder sprite for a file under the root (any extension), or null.</summary>
		public static T Load<T>(string path) where T : Object
		{
			if (Prefabs.TryGetValue(path, out GameObject prefab))
				return prefab as T;
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file == null)
				return null;
			Object asset = typeof(T) == typeof(Sprite) ? Sprite.Placeholder(Path.GetFileName(path)) : new TextAsset(File.ReadAllBytes(file));
			asset.name = Path.GetFileName(path);
			return asset as T;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}

namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler
	{
		/// <summary>Stand-in only: the metadata the game has set.</summary>
		public static Dictionary<string, string> Metadata { get; } = new Dictionary<string, string>();

		public static void SetUserMetadata(string key, string value) => Metadata[key] = value;
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		/// <summary>Stand-in only: the custom events the game has sent.</summary>
		public static List<(string name, IDictionary<string, object> data)> Sent { get; } = new List<(string, IDictionary<string, object>)>();

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) => Sent.Add((customEventName, eventData));
	}
}
