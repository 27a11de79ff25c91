// Stand-in for UnityEngine.SceneManagement. There are no scene files: a load (done at the end of the
// frame, as Unity does) sets the active scene, destroys what DontDestroyOnLoad does not keep (unless
// additive), then calls the stand-in-only hook SceneBuilder, which the host may set to build the
// scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		private readonly string m_Name;

		internal Scene(string name) { m_Name = name; }

		public string name => m_Name ?? "";
	}

	public static class SceneManager
	{
		private static Scene s_Active = new Scene("");
		private static Scene? s_Loading;

		/// <summary>Stand-in only: the scenes of the build, in build order (names).</summary>
		public static List<string> BuildScenes { get; } = new List<string>();

		/// <summary>Stand-in only: builds a scene's objects when it loads (set by the host).</summary>
		public static Action<string> SceneBuilder { get; set; }

		public static int sceneCountInBuildSettings => BuildScenes.Count;

		public static Scene GetActiveScene() => s_Active;

		internal static Scene SceneForNewObjects => s_Loading ?? s_Active;

		public static void LoadScene(string sceneName) => Request(sceneName, LoadSceneMode.Single, new AsyncOperation());

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			Request(BuildScenes.ElementAtOrDefault(sceneBuildIndex) ?? sceneBuildIndex.ToString(), mode, op);
			return op;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			Request(sceneName, mode, op);
			return op;
		}

		private static void Request(string sceneName, LoadSceneMode mode, AsyncOperation op)
		{
			Action load = null;
			load = () =>
			{
				EngineLoop.s_EndOfFrameHooks.Remove(load);
				Load(sceneName, mode);
				op.isDone = true;
			};
			EngineLoop.s_EndOfFrameHooks.Add(load);
		}

		/// <summary>Stand-in only: loads a scene now (the host's first scene).</summary>
		public static void Load(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var scene = new Scene(sceneName);
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in GameObject.s_All.ToArray())
					if (go.transform.parent == null && !go.IsAsset && go.scene.name != "DontDestroyOnLoad")
						go.DestroyNow();
				s_Active = scene;
			}
			s_Loading = scene;
			try
			{
				SceneBuilder?.Invoke(sceneName);
			}
			finally
			{
				s_Loading = null;
			}
		}
	}

	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex) => $"Assets/Scenes/{SceneManager.BuildScenes[buildIndex]}.unity";
	}
}

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
