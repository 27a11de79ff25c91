// Stand-in for Unity's rendering types: state holders (renderers, sprites, textures, materials, meshes)
// and a Camera with real orthographic screen/world/viewport maths. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
		public int sortingOrder;

		public Material sharedMaterial { get => material; set => material = value; }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;
		public bool flipY;
		private Vector2? m_Size;

		/// <summary>Drawn size: the sprite's size in units unless set.</summary>
		public Vector2 size
		{
			get => m_Size ?? (sprite != null ? sprite.rect.size / sprite.pixelsPerUnit : Vector2.one);
			set => m_Size = value;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}

		/// <summary>Stand-in only: a blank placeholder sprite of the given name (the art is not here).</summary>
		public static Sprite Placeholder(string name, int width = 32, int height = 32)
		{
			Sprite s = Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		private Color[] m_Pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_Pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
		}

		/// <summary>
		/// Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps or
		/// repeats them according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				m_Pixels[y * width + x] = color;
		}

		/// <summary>
		/// This does nothing here, while Unity's Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.width = width;
			this.height = height;
			m_Pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
			return true;
		}
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public void Release() { }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// This always returns a new shader carrying the given name, whereas Unity's Shader.Find
		/// returns null when no shader of that name exists.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; m_Properties = new Dictionary<string, object>(source.m_Properties); }

		public Shader shader { get; set; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		public void SetFloat(string property, float value) => m_Properties[property] = value;
		public float GetFloat(string property) => m_Properties.TryGetValue(property, out object v) && v is float f ? f : 0f;
		public void SetColor(string property, Color value) => m_Properties[property] = value;
		public Color GetColor(string property) => m_Properties.TryGetValue(property, out object v) && v is Color c ? c : Color.white;
		public void SetTexture(string property, Texture value) => m_Properties[property] = value;
		public Texture GetTexture(string property) => m_Properties.TryGetValue(property, out object v) ? v as Texture : null;

		internal override Object CloneAsset() => new Material(this);
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];

		public Bounds bounds { get; private set; }

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices)
				b.Encapsulate(v);
			bounds = b;
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

		public int pixelWidth => Mathf.RoundToInt((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
		public int pixelHeight => Mathf.RoundToInt((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
		public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 local = transform.InverseTransformPoint(world);
			float halfH = orthographicSize, halfW = orthographicSize * aspect;
			return new Vector3(local.x / (2f * halfW) + 0.5f, local.y / (2f * halfH) + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 viewport)
		{
			float halfH = orthographicSize, halfW = orthographicSize * aspect;
			return transform.TransformPoint(new Vector3((viewport.x - 0.5f) * 2f * halfW, (viewport.y - 0.5f) * 2f * halfH, viewport.z));
		}

		/// <summary>
		/// The viewport point is scaled by the pixel size but not offset by the rect's x and y,
		/// whereas Unity adds the camera's pixel rect origin, so the results differ for a camera
		/// whose viewport rect does not start at zero.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 v = WorldToViewportPoint(world);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			return ViewportToWorldPoint(new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, screen.z));
		}

		/// <summary>
		/// This renders nothing, unlike Unity's Camera.Render.
		/// </summary>
		public void Render() { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}

namespace UnityEngine
{
	public sealed class LineRenderer : Renderer { }

	public sealed class MeshRenderer : Renderer { }

	public sealed class TrailRenderer : Renderer
	{
		public void Clear() { }
	}

	/// <summary>A 3D collider: the game only switches them off.</summary>
	public class Collider : Behaviour { }

	public static class ColorUtility
	{
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
		}
	}
}
