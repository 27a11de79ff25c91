using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	/// <summary>
	/// Collider queries that find components on the colliders met, remembering each collider's
	/// component in a caller-owned cache so that the lookup is done once per collider.
	/// </summary>
	public static class UtilCollision
	{
		public struct Record<T>
		{
			public Collider2D collider;
			public T component;
		}

		private static readonly Collider2D[] _hits = new Collider2D[100];

		/// <summary>The <typeparamref name="T"/> on the collider's object, or null.</summary>
		public static T GetHitComponentCached<T>(Collider2D hit, Record<T>[] cache) where T : Component
		{
			int free = -1;
			for (int i = 0; i < cache.Length; i++)
			{
				if (cache[i].collider == hit)
					return cache[i].component;
				if (free < 0 && cache[i].collider == null)
					free = i;
			}
			T component = hit.GetComponent<T>();
			if (free < 0)
				free = (int)((uint)hit.GetInstanceID() % (uint)cache.Length);
			cache[free] = new Record<T> { collider = hit, component = component };
			return component;
		}

		/// <summary>The distinct <typeparamref name="T"/>s on the colliders overlapping <paramref name="collider"/>.</summary>
		public static List<T> GetColliding<T>(Collider2D collider, Record<T>[] cache, bool includeTriggers = true) where T : Component
		{
			var result = new List<T>();
			int count = Physics2D.OverlapCollider(collider, new ContactFilter2D { useTriggers = includeTriggers }, _hits);
			for (int i = 0; i < count; i++)
			{
				T component = GetHitComponentCached(_hits[i], cache);
				if (component != null && !result.Contains(component))
					result.Add(component);
			}
			return result;
		}

		public static T GetFirstColliding<T>(this Collider2D collider, Record<T>[] cache, bool includeTriggers = true) where T : Component
		{
			List<T> colliding = GetColliding(collider, cache, includeTriggers);
			return colliding.Count > 0 ? colliding[0] : null;
		}
	}
}
