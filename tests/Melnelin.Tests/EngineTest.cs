using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melnelin.Tests
{
	/// <summary>Base of the tests: an empty world before and after each test, script exceptions rethrown.</summary>
	public abstract class EngineTest : IDisposable
	{
		protected EngineTest()
		{
			Clear();
			EngineLoop.ThrowExceptions = true;
		}

		public virtual void Dispose() => Clear();

		private static void Clear()
		{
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
		protected static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
