// Part of the engine stand-in: what Object.Instantiate does to a GameObject tree. Each component is
// created anew (its field initialisers run) and only serialized fields are copied: public non-static
// or [SerializeField] ones in game scripts, all non-[NonSerialized] ones in the engine's own components.
// Lists and arrays are copied element by element; references into the source tree point into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloning
	{
		internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name, source.transform is RectTransform);
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			map[source.transform] = clone.transform;
			if (!source.activeSelf)
				clone.SetActive(false);
			foreach (Component c in source.m_Components)
				if (!(c is Transform) && Object.IsAlive(c))
					map[c] = clone.AddComponentSilently(c.GetType());
			foreach (Transform child in source.transform.m_Children)
			{
				GameObject childClone = CloneTree(child.gameObject, map);
				childClone.transform.m_Parent = clone.transform;
				clone.transform.m_Children.Add(childClone.transform);
			}
			return clone;
		}

		/// <summary>What Unity's serializer does to a new script: serialized strings, lists, arrays and
		/// [Serializable] objects that are null start empty (references to engine objects stay null).</summary>
		internal static void InitSerialized(object target, int depth = 0)
		{
			if (IsEngineType(target.GetType()) || depth > 7)
				return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type t = f.FieldType;
				if (t == typeof(string))
					f.SetValue(target, "");
				else if (t.IsArray && t.GetArrayRank() == 1)
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(target, Activator.CreateInstance(t));
				else if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true && t.GetConstructor(Type.EmptyTypes) != null)
				{
					object value = Activator.CreateInstance(t);
					InitSerialized(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		internal static void CopyFields(Dictionary<Object, Object> map)
		{
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component)
					CopyObject(pair.Key, pair.Value, map);
		}

		private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

		private static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly && !IsEngineType(t) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (IsEngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						yield return f;
				}
		}

		private static void CopyObject(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
		}

		private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || declared.IsPrimitive || declared.IsEnum)
				return value;
			if (value is Object obj)
				return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			Type type = value.GetType();
			if (type.IsArray)
			{
				var source = (Array)value;
				Type element = type.GetElementType();
				Array copy = Array.CreateInstance(element, source.Length);
				for (int i = 0; i < source.Length; i++)
					copy.SetValue(CopyValue(source.GetValue(i), element, map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, element, map));
				return copy;
			}
			if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true)
			{
				object copy = Activator.CreateInstance(type, true);
				CopyObject(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
