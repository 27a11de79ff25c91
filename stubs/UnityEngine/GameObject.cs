// Stand-in for UnityEngine.GameObject: components, tags, layers, activation with its messages, and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();

		internal readonly List<Component> m_Components = new List<Component>();
		private Transform m_Transform;
		private bool m_ActiveSelf = true;
		private bool m_IsAsset;
		private Scene m_Scene;

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when a tag that is not defined
		/// in the project is assigned.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, Array.Empty<Type>()) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_Scene = SceneManager.SceneForNewObjects;
			bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			s_All.Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		/// <summary>A bare object for cloning: no Awake until its tree is complete.</summary>
		internal GameObject(string name, bool rectTransform)
		{
			this.name = name;
			m_Scene = SceneManager.SceneForNewObjects;
			m_Transform = rectTransform ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			s_All.Add(this);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public Scene scene => m_Scene;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent == null ? !m_IsAsset : m_Transform.parent.gameObject.activeInHierarchy);

		/// <summary>Stand-in only: makes this object a prefab asset, outside the scene (never active in the
		/// hierarchy, kept across scene loads); Instantiate makes scene objects of it.</summary>
		public GameObject AsPrefab()
		{
			m_IsAsset = true;
			return this;
		}

		internal bool IsAsset => m_IsAsset;
		public bool isStatic { get; set; }

		internal void MarkDontDestroyOnLoad()
		{
			foreach (Transform t in m_Transform.SelfAndDescendants())
				t.gameObject.m_Scene = new Scene("DontDestroyOnLoad");
		}

		internal void SetScene(Scene scene) => m_Scene = scene;

		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (!was && now)
				ActivateTree();
			else if (was && !now)
				DeactivateTree();
		}

		/// <summary>Sends Awake and OnEnable through the now-active part of the tree.</summary>
		internal void ActivateTree()
		{
			if (!activeInHierarchy || m_Destroyed)
				return;
			foreach (Component c in m_Components.ToArray())
				if (c is Behaviour b && IsAlive(b))
					b.OnBecameActive();
			foreach (Transform child in m_Transform.m_Children.ToArray())
				if (child.gameObject.m_ActiveSelf)
					child.gameObject.ActivateTree();
		}

		internal void DeactivateTree()
		{
			foreach (Component c in m_Components.ToArray())
				if (c is Behaviour b && IsAlive(b))
					b.OnBecameInactive();
			foreach (Transform child in m_Transform.m_Children.ToArray())
				if (child.gameObject.m_ActiveSelf)
					child.gameObject.DeactivateTree();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type) == null)
					AddComponent(req.m_Type);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(m_Transform is RectTransform))
					m_Transform = m_Transform.ReplaceWith(new RectTransform());
				return m_Transform;
			}
			Component c = AddComponentSilently(type);
			if (activeInHierarchy && c is Behaviour b)
				b.OnBecameActive();
			return c;
		}

		internal Component AddComponentSilently(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Cloning.InitSerialized(c);
			c.m_GameObject = this;
			m_Components.Add(c);
			c.OnAttached();
			return c;
		}

		internal void ReplaceTransform(Transform t) => m_Transform = t;

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && IsAlive(c))
					return c;
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T>() => m_Components.Where(c => c is T && IsAlive(c)).Cast<T>().ToArray();

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var result = new List<T>();
			CollectInChildren(result, includeInactive);
			return result.ToArray();
		}

		private void CollectInChildren<T>(List<T> result, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			result.AddRange(GetComponents<T>());
			foreach (Transform child in m_Transform.m_Children)
				child.gameObject.CollectInChildren(result, includeInactive);
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var result = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					result.AddRange(t.gameObject.GetComponents<T>());
			return result.ToArray();
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				GameObject root = s_All.FirstOrDefault(g => IsAlive(g) && g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
				Transform found = root?.transform.Find(parts[1]);
				return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
			}
			return s_All.FirstOrDefault(g => IsAlive(g) && g.activeInHierarchy && g.name == name);
		}

		/// <summary>
		/// A tag that is not defined gives null here, and an empty array from
		/// FindGameObjectsWithTag, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => s_All.FirstOrDefault(g => IsAlive(g) && g.activeInHierarchy && g.tag == tag);
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject[] FindGameObjectsWithTag(string tag) => s_All.Where(g => IsAlive(g) && g.activeInHierarchy && g.tag == tag).ToArray();

		internal override void DestroyNow()
		{
			if (m_Destroyed)
				return;
			bool active = activeInHierarchy;
			foreach (Transform child in m_Transform.m_Children.ToArray())
				child.gameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray())
				if (IsAlive(c))
					c.DestroyComponent(active);
			m_Transform.DetachFromParent();
			m_Destroyed = true;
			s_All.Remove(this);
		}

		internal void RemoveComponent(Component c) => m_Components.Remove(c);
	}
}
