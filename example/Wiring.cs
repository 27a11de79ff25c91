// The host's part: what a saved Unity scene gives each script, its serialized references. Wiring.Fill gives
// every null reference that a game script serializes an object: a child object holding the referenced
// component (a plain child for a GameObject or Transform), a prefab asset for a field named ...Prefab or held
// by a data asset, a blank placeholder for art, the colour palette (src/Assets/Data/ColorPalette.json), a new data asset. A panel's Content and the fields in Hidden start
// hidden. In the world (objects without a RectTransform) references to game scripts other than templates and
// prefabs stay null, as do story assets and the fields in Skip: the scene leaves them to be set, and the scripts
// test them for null to choose what they do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melnelin;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
	public static class Wiring
	{
		private const int MaxDepth = 3;

		/// <summary>Fields ("Type.field") that a scene leaves empty on purpose.</summary>
		public static readonly HashSet<string> Skip = new HashSet<string> { "Room.SpaceCamLimit", "Tunnel._roomTarget", "ContentDistributor.m_IgnoreCollider", "RoomTrigger.Target" };

		/// <summary>Fields ("Type.field") whose object the scene holds hidden until a script shows it.</summary>
		public static readonly HashSet<string> Hidden = new HashSet<string> { "SceneHUD.PopupContainer", "Cassette.Focus", "Cassette.ReadOnly" };

		private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
		{
			{ typeof(Collider2D), typeof(BoxCollider2D) },
			{ typeof(Renderer), typeof(SpriteRenderer) },
			{ typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
			{ typeof(UnityEngine.UI.MaskableGraphic), typeof(UnityEngine.UI.Image) },
			{ typeof(UnityEngine.UI.Selectable), typeof(UnityEngine.UI.Button) },
			{ typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
			{ typeof(Cinemachine.CinemachineVirtualCameraBase), typeof(Cinemachine.CinemachineVirtualCamera) }
		};

		/// <summary>Fills the serialized references of the game scripts under <paramref name="root"/>.</summary>
		public static void Fill(GameObject root)
		{
			var queue = new Queue<(Object, int)>(root.GetComponentsInChildren<Component>(true).Select(c => ((Object)c, 0)));
			while (queue.Count > 0)
			{
				(Object owner, int depth) = queue.Dequeue();
				if (owner.GetType().Assembly == typeof(Game).Assembly)
					FillObject(owner, depth, queue);
			}
		}

		private static IEnumerable<FieldInfo> SerializedReferences(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && typeof(Object).IsAssignableFrom(f.FieldType))
						yield return f;
		}

		private static void FillObject(Object owner, int depth, Queue<(Object, int)> queue)
		{
			foreach (FieldInfo f in SerializedReferences(owner.GetType()))
			{
				if ((Object)f.GetValue(owner) != null || Skip.Contains(f.DeclaringType.Name + "." + f.Name))
					continue;
				Object value = Make(f.FieldType, f.Name, owner, depth, queue);
				if (Hidden.Contains(f.DeclaringType.Name + "." + f.Name))
					(value as GameObject ?? (value as Component)?.gameObject)?.SetActive(false);
				if (value != null)
					f.SetValue(owner, value);
			}
		}

		private static Object Make(Type type, string name, Object owner, int depth, Queue<(Object, int)> queue)
		{
			if (type == typeof(Sprite))
				return Sprite.Placeholder(name);
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return new Texture2D(4, 4) { name = name };
			if (type == typeof(Material))
				return new Material((Shader)null) { name = name };
			if (type == typeof(AnimationClip))
				return new AnimationClip { name = name };
			if (type == typeof(Mesh))
				return new Mesh { name = name };
			if (type == typeof(ColorPaletteSO))
				return GameScene.Asset<ColorPaletteSO>("ColorPalette");
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				if (depth < MaxDepth)
					queue.Enqueue((asset, depth + 1));
				return asset;
			}
			if (Concrete.TryGetValue(type, out Type concrete))
				type = concrete;
			if (type != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract))
				return null;
			bool prefab = owner is ScriptableObject || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			bool template = prefab || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
			if (type.Assembly == typeof(Game).Assembly && !template && !(owner is Component c && c.transform is RectTransform))
				return null;
			GameObject go = prefab ? new GameObject(name).AsPrefab() : Child(((Component)owner).transform, name);
			if (name.Equals("content", StringComparison.OrdinalIgnoreCase))
				go.SetActive(false);
			if (type == typeof(GameObject))
				return go;
			if (typeof(Transform).IsAssignableFrom(type))
				return go.transform;
			Component component = go.AddComponent(type);
			Shape(component);
			if (depth < MaxDepth)
				queue.Enqueue((component, depth + 1));
			return component;
		}

		/// <summary>Gives a standard widget the parts it comes with in the editor: a button its label, a scroll view its viewport and content.</summary>
		private static void Shape(Component component)
		{
			if (component is UnityEngine.UI.Button)
				Child(component.transform, "Text").AddComponent<TMPro.TextMeshProUGUI>();
			if (component is UnityEngine.UI.ScrollRect scroll)
			{
				scroll.viewport = (RectTransform)Child(component.transform, "Viewport").transform;
				scroll.content = (RectTransform)Child(scroll.viewport, "Content").transform;
			}
		}

		/// <summary>A child of <paramref name="parent"/>, with a RectTransform under a RectTransform.</summary>
		public static GameObject Child(Transform parent, string name)
		{
			var go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.transform.SetParent(parent, false);
			return go;
		}
	}
}
