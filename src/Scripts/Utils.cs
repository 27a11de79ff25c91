using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Melnelin
{
	/// <summary>
	/// Shared helpers of the game scripts. Every random pick goes through UnityEngine.Random,
	/// so setRandomSeed governs it.
	/// </summary>
	public static class Utils
	{
		/// <summary>Clones <paramref name="original"/> under <paramref name="parent"/> (its own parent when null) and activates it.
		/// keepLocal keeps the original's local placement under the new parent, else its world placement.</summary>
		public static GameObject duplicate(this GameObject original, Transform parent = null, bool keepLocal = false)
		{
			// The third argument is worldPositionStays, so keepLocal=true copies the original's
			// local position, rotation and scale under the new parent.
			GameObject copy = UnityEngine.Object.Instantiate(original, parent != null ? parent : original.transform.parent, !keepLocal);
			// The clone inherits the original's active flag, so an inactive template would
			// otherwise yield an inactive copy.
			copy.SetActive(true);
			return copy;
		}

		/// <summary>
		/// An empty list gives default instead of throwing; the int Range excludes its max, so the
		/// index stays within 0..Count-1.
		/// </summary>
		public static T randomItem<T>(this List<T> items) => items.Count == 0 ? default : items[Random.Range(0, items.Count)];

		public static T randomItem<T>(this T[] items) => items.Length == 0 ? default : items[Random.Range(0, items.Length)];

		public static T RandomItem<T>(this List<T> items) => randomItem(items);

		/// <summary>A pick weighted by <paramref name="weights"/>, over the pairs both arrays hold.</summary>
		public static T randomItem<T>(T[] items, float[] weights)
		{
			// Only the first count pairs take part; surplus items or weights are ignored.
			int count = Mathf.Min(items.Length, weights.Length);
			float total = 0f;
			for (int i = 0; i < count; i++)
				total += weights[i];
			// Weights 1 and 3 give total 4; a pick of 2.5 leaves 1.5 after the first pair and -1.5
			// after the second, so the second item wins.
			float pick = Random.value * total;
			for (int i = 0; i < count; i++)
			{
				pick -= weights[i];
				if (pick <= 0f)
					return items[i];
			}
			// Float rounding can leave pick just above zero after the loop, so the last pair is
			// the fallback; with no pairs the result is default.
			return count > 0 ? items[count - 1] : default;
		}

		/// <summary>Shuffles in place and returns the same list.</summary>
		public static List<T> Shuffle<T>(this List<T> list)
		{
			// Each slot i swaps with a random slot in [0, i], the int Range max being exclusive;
			// lists of zero or one item come back unchanged.
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Random.Range(0, i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
			return list;
		}

		/// <summary>
		/// The same seed text, in any letter case, always yields the same random sequence; a null
		/// seed throws.
		/// </summary>
		public static void setRandomSeed(string seed) => Random.InitState(CalculateHashInvariant(seed));

		/// <summary>A hash that ignores case and is the same on every run and platform.</summary>
		public static int CalculateHashInvariant(string text)
		{
			// Outside unchecked, the int cast of the offset constant would not compile and the
			// multiply could throw in checked builds.
			unchecked
			{
				// FNV-1a offset basis and prime, hashing UTF-16 chars rather than bytes.
				int hash = (int)2166136261;
				// Upper-casing first makes "abc" and "ABC" hash alike; the invariant culture keeps
				// the result the same under every locale.
				foreach (char c in text.ToUpperInvariant())
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		/// <summary>Wraps <paramref name="value"/> into [min, max), like a modulo.</summary>
		public static float Wrap(float value, float min, float max) => min + Mathf.Repeat(value - min, max - min);

		/// <summary>
		/// Only the first char changes, using the current culture; null and empty come back as
		/// given.
		/// </summary>
		public static string Capitalize(this string text) => string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);

		public static void SetListActive(this List<GameObject> objects, bool active)
		{
			foreach (GameObject o in objects)
				o.SetActive(active);
		}

		/// <summary>Degrees clockwise from up (0 = north, 90 = east).</summary>
		public static float Vector2Angle(Vector2 direction) => Mathf.Repeat(Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg, 360f);

		/// <summary>
		/// Distances drop z; an empty list gives null, and on a tie the earlier item wins because
		/// of the strict less-than.
		/// </summary>
		public static T GetNearest<T>(Vector3 position, List<T> items) where T : Component
		{
			T nearest = null;
			float best = float.MaxValue;
			foreach (T item in items)
			{
				float d = Vector2.Distance(position, item.transform.position);
				if (d < best)
				{
					best = d;
					nearest = item;
				}
			}
			return nearest;
		}

		/// <summary>The active <typeparamref name="T"/>s whose position lies within <paramref name="radius"/> of <paramref name="position"/>.</summary>
		public static List<T> GetNear<T>(Vector3 position, float radius) where T : Component
		{
			// Distance drops z and the radius is inclusive; every call scans all active objects of
			// the type.
			return UnityEngine.Object.FindObjectsOfType<T>().Where(x => Vector2.Distance(position, x.transform.position) <= radius).ToList();
		}

		public static Collider2D OverlapCircle(Vector3 position, float radius) => Physics2D.OverlapCircle(position, radius);

		public static Collider2D OverlapBox(Vector3 position, Vector2 size) => Physics2D.OverlapBox(position, size, 0f);

		/// <summary>Whether a solid collider other than the controlled body's blocks the circle; <paramref name="point"/> is the nearest blocking point.</summary>
		public static bool FindCircleCollision(Vector2 center, float radius, out Vector3 point)
		{
			// queriesHitTriggers is global, so it is switched off only for this query and restored
			// right after.
			bool hitTriggers = Physics2D.queriesHitTriggers;
			Physics2D.queriesHitTriggers = false;
			// Ranking by the closest point on each collider picks the nearest surface, not the
			// nearest pivot.
			Collider2D hit = Physics2D.OverlapCircleAll(center, radius).Where(c => !c.transform.IsChildOf(Game.Player.Controlled.transform)).OrderBy(c => Vector2.Distance(c.ClosestPoint(center), center)).FirstOrDefault();
			Physics2D.queriesHitTriggers = hitTriggers;
			// point is Vector3.zero when nothing blocks, so read it only on a true result.
			point = hit != null ? (Vector3)hit.ClosestPoint(center) : Vector3.zero;
			return hit != null;
		}

		/// <summary>A normal deviate around <paramref name="mean"/> (Box-Muller), clamped to [0, 1] for use as a Lerp t.</summary>
		public static float NextGaussian(float mean, float variance)
		{
			// u1 lies in [0.0001, 1], keeping Log away from zero; the largest deviate magnitude is
			// about 4.29.
			float u1 = 1f - Random.value * 0.9999f, u2 = Random.value;
			float normal = Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
			// The standard deviation is sqrt(variance): mean 0.5, variance 0.04 and a deviate of 1
			// give 0.7.
			return Mathf.Clamp01(mean + normal * Mathf.Sqrt(variance));
		}

		/// <summary>The singular text for one, else the plural; with <paramref name="zeroIsPlural"/> off, none takes the singular too.</summary>
		public static string Numerable(int count, string one, string many, bool zeroIsPlural = true)
		{
			// && binds tighter than ||, so zero takes the singular only when zeroIsPlural is off.
			return count == 1 || count == 0 && !zeroIsPlural ? one : many;
		}

		public static SaveState.Dict JsonToDict(string json) => JsonConvert.DeserializeObject<SaveState.Dict>(json);

		public static string DictToJson(SaveState.Dict dict) => JsonConvert.SerializeObject(dict);

		/// <summary>Reads "k=v;k=v" (the inverse of DictToString).</summary>
		public static Dictionary<string, string> StringToDict(string text)
		{
			var dict = new Dictionary<string, string>();
			foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				// Entries without '=' or with an empty key are dropped; the value keeps everything
				// after the first '=', and a repeated key keeps its last value.
				if (eq > 0)
					dict[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
			return dict;
		}

		/// <summary>
		/// Reads back the same only when keys hold no ';' or '=' and values no ';'.
		/// </summary>
		public static string DictToString(Dictionary<string, string> dict) => string.Join(";", dict.Select(p => p.Key + "=" + p.Value));

		/// <summary>Gzips the bytes into a base64 text for a token.</summary>
		public static string BytesToStringZipped(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				// Disposing the gzip stream writes its final block and footer, so it must close
				// before ToArray; a closed MemoryStream still allows ToArray.
				using (var zip = new GZipStream(output, CompressionMode.Compress))
					zip.Write(data, 0, data.Length);
				return Convert.ToBase64String(output.ToArray());
			}
		}

		public static byte[] StringToBytesZipped(string text)
		{
			// Text that isn't base64 throws FormatException; bytes that aren't gzip throw
			// InvalidDataException.
			using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				input.CopyTo(output);
				return output.ToArray();
			}
		}

		public static Color LerpColorAlpha(Color color, float alpha, float t)
		{
			// Only alpha moves, and Mathf.Lerp clamps t: alpha 1 toward 0 at t 0.25 gives 0.75.
			color.a = Mathf.Lerp(color.a, alpha, t);
			return color;
		}

		/// <summary>A screen point in the local space of a UI rect (the canvas is screen-space).</summary>
		public static Vector2 screenToLocalUI(RectTransform rect, Vector2 screen)
		{
			// A null camera is what screen-space overlay canvases take; whether the point hit the
			// rect's plane is ignored.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screen, null, out Vector2 local);
			return local;
		}

		/// <summary>The anchored position in <paramref name="container"/> of a world point seen by <paramref name="camera"/>.</summary>
		public static Vector2 WorldToUIposition(Vector3 world, RectTransform container, Camera camera) => screenToLocalUI(container, camera.WorldToScreenPoint(world));

		/// <summary>The screen position of a point given in the local space of a UI rect.</summary>
		public static Vector2 UItoScreen(Vector2 localOffset, RectTransform rect) => rect.TransformPoint(localOffset);

		/// <summary>The move to add to the content's anchored position so that <paramref name="item"/> shows in the viewport with <paramref name="margin"/>.</summary>
		public static Vector2 ScrollContentToView(ScrollRect scroll, RectTransform item, float margin)
		{
			// Without a viewport the scroll rect itself bounds the view.
			RectTransform viewport = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
			Rect view = viewport.rect;
			// The item's top and bottom edges are taken into viewport space and widened by margin.
			float top = viewport.InverseTransformPoint(item.TransformPoint(new Vector2(0f, item.rect.yMax))).y + margin;
			float bottom = viewport.InverseTransformPoint(item.TransformPoint(new Vector2(0f, item.rect.yMin))).y - margin;
			// Top is checked first, so an item taller than the view aligns its top; view yMax 100
			// and top 130 give -30, bottom -250 under yMin -200 gives +50.
			if (top > view.yMax)
				return new Vector2(0f, view.yMax - top);
			if (bottom < view.yMin)
				return new Vector2(0f, view.yMin - bottom);
			return Vector2.zero;
		}

		/// <summary>
		/// The async operation is dropped, so callers cannot wait for the load.
		/// </summary>
		public static void loadSceneAdditive(string sceneName) => SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

		/// <summary>The names from <paramref name="root"/> (excluded) down to <paramref name="t"/>, joined by '/'.</summary>
		public static string GetPath(Transform t, Transform root)
		{
			var names = new List<string>();
			// If root is not an ancestor, the walk runs up to the scene root.
			for (; t != null && t != root; t = t.parent)
				names.Insert(0, t.name);
			return string.Join("/", names);
		}

		/// <summary>
		/// Inverse of GetPath for the same root; Transform.Find gives null when a name is missing.
		/// </summary>
		public static Transform GetByPath(string[] names, Transform root) => root.Find(string.Join("/", names));
	}
}
