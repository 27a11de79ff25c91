/*
 * Gives each test the game's starting state. On first use it snapshots every static field in the
 * game's assembly, after running class constructors, keeping a copy of each list's or dictionary's
 * contents. Each test's constructor writes those values back and refills the snapshotted
 * collections in place. It then destroys all GameObjects and resets scene, input, audio, Steam,
 * analytics, tween and time state. Dispose destroys the GameObjects again. Tests share these
 * statics, so parallel runs are turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melnelin.Tests
{
	/// <summary>
	/// Base of the tests: each starts as the program would, with an empty world and the game's static
	/// fields as they were before any test ran; script exceptions are rethrown.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		/// <summary>
		/// Built once, on first use of the type, so it holds the values from before any test
		/// changed them.
		/// </summary>
		private static readonly List<(FieldInfo field, object value, object[] items)> Statics = Snapshot();

		protected EngineTest()
		{
			Clear();
			foreach ((FieldInfo field, object value, object[] items) in Statics)
			{
				// Readonly fields can't be reassigned; only their contents are restored below.
				if (!field.IsInitOnly)
					field.SetValue(null, value);
				if (value is IList list && items != null)
				{
					// Fixed-size lists such as arrays can't be cleared, so they are overwritten by
					// index; the items came from this same list, so the indexes fit.
					if (!list.IsFixedSize)
						list.Clear();
					for (int i = 0; i < items.Length; i++)
						if (list.IsFixedSize)
							list[i] = items[i];
						else
							list.Add(items[i]);
				}
				if (value is IDictionary dict && items != null)
				{
					dict.Clear();
					// Entries were stored as boxed DictionaryEntry values, so they cast back here.
					foreach (DictionaryEntry e in items)
						dict[e.Key] = e.Value;
				}
			}
			UnityEngine.SceneManagement.SceneManager.SceneBuilder = null;
			UnityEngine.SceneManagement.SceneManager.Load("");
			Rewired.ReInput.Reset();
			FMODUnity.RuntimeManager.Reset();
			SteamManager.Initialized = false;
			Steamworks.SteamUser.SignedInUser = default;
			Steamworks.SteamUserStats.Achievements.Clear();
			Steamworks.SteamUserStats.Stats.Clear();
			Steamworks.SteamUserStats.StoreCount = 0;
			UnityEngine.Analytics.Analytics.Sent.Clear();
			Input.mousePosition = Vector3.zero;
			DG.Tweening.DOTween.KillAll();
			Time.timeScale = 1f;
			EngineLoop.ThrowExceptions = true;
		}

		private static List<(FieldInfo, object, object[])> Snapshot()
		{
			var statics = new List<(FieldInfo, object, object[])>();
			foreach (Type type in typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			{
				// Runs each static constructor before reading, so the snapshot holds initialized
				// values, not defaults.
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Constants can't be set, so they are skipped.
					if (f.IsLiteral)
						continue;
					object value = f.GetValue(null);
					// Contents are copied because the field keeps the same collection object,
					// which tests may fill or empty later.
					object[] items = value is IList list ? list.Cast<object>().ToArray() : value is IDictionary dict ? dict.Cast<DictionaryEntry>().Cast<object>().ToArray() : null;
					statics.Add((f, value, items));
				}
			}
			return statics;
		}

		public virtual void Dispose() => Clear();

		private static void Clear()
		{
			// Passing true also finds inactive objects.
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>(true))
				UnityEngine.Object.DestroyImmediate(go);
		}

		/// <summary>A new GameObject holding a <typeparamref name="T"/>, optionally under a parent.</summary>
		protected static T Make<T>(Transform parent = null) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		/// <summary>Sets a field that the inspector would set, private ones too.</summary>
		protected static void Set(object target, string field, object value) => Example.GameScene.Set(target, field, value);
	}
}
