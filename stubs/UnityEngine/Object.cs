// Stand-in for UnityEngine.Object: identity, Unity's null rules (a destroyed object equals null),
// deferred Destroy, DontDestroyOnLoad, Instantiate (a serialized-field clone) and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		private static int s_NextId;

		[NonSerialized] private int m_InstanceId = ++s_NextId;
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal bool m_DestroyPending;
		private string m_Name = "";

		public virtual string name { get => m_Name; set => m_Name = value; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_InstanceId;

		internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !IsAlive(a), bNull = !IsAlive(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => IsAlive(o);

		public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
		public override int GetHashCode() => m_InstanceId;
		public override string ToString() => IsAlive(this) ? $"{name} ({GetType().Name})" : "null";

		/// <summary>Destroys at the end of the frame, or after <paramref name="t"/> seconds of game time.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsAlive(obj))
				EngineLoop.ScheduleDestroy(obj, t);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored, so an object made an asset with AsPrefab is destroyed
		/// too. Unity refuses to destroy assets unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (IsAlive(obj))
				obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// An object that is not a root marks its whole root tree here. Unity only warns for
			// such an object and does not mark it.
			if (go != null)
				go.transform.root.gameObject.MarkDontDestroyOnLoad();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, (position, rotation));
		public static Object Instantiate(Object original) => Clone(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);

		private static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? placement)
		{
			if (!IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = Cloning.CloneTree(source, map);
			clone.name = source.name + "(Clone)";
			Cloning.CopyFields(map);
			Transform t = clone.transform;
			if (placement.HasValue)
			{
				t.SetParentSilently(parent, false);
				t.position = placement.Value.Item1;
				t.rotation = placement.Value.Item2;
			}
			else if (parent != null)
			{
				t.SetParentSilently(parent, worldPositionStays);
			}
			if (clone.activeInHierarchy)
				clone.ActivateTree();
			return original is GameObject ? clone : map[original];
		}

		/// <summary>Copy of a non-scene object (material, sprite, scriptable object...).</summary>
		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy.m_InstanceId = ++s_NextId;
			return copy;
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
		{
			var result = new List<Object>();
			foreach (GameObject go in GameObject.s_All.ToArray())
			{
				// With includeInactive true, objects made prefab assets by AsPrefab are returned
				// too, while Unity's FindObjectsOfType returns no assets.
				if (!IsAlive(go) || (!includeInactive && !go.activeInHierarchy))
					continue;
				if (type.IsInstanceOfType(go))
					result.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c) && IsAlive(c))
						result.Add(c);
			}
			return result.ToArray();
		}
	}
}
