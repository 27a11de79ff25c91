/*
 * Builds seed strings for procedural content, either from a ProceduralSeed on the object or its
 * parents, or from the object's name and position.
 */
using UnityEngine;

namespace Melnelin
{
	public class ProceduralSeed : MonoBehaviour
	{
		public string seed;

		public static void Add(GameObject gameObject, string seed)
		{
			gameObject.AddComponent<ProceduralSeed>().seed = seed;
		}

		public static string Fetch(GameObject lookupGameObject, bool applyWorldPosition = false)
		{
			string text = "";
			ProceduralSeed parentSeed = lookupGameObject.GetComponentInParent<ProceduralSeed>();
			if (parentSeed != null)
			{
				text = parentSeed.seed;
			}
			else
			{
				text = lookupGameObject.name;
				if (applyWorldPosition)
				{
					Location location = lookupGameObject.transform.GetComponentInParent<Location>();
					Vector3 position = lookupGameObject.transform.position;
					if (location != null)
					{
						position = location.transform.InverseTransformPoint(position);
					}
					// Position is taken in the parent Location's local space when one exists, and
					// is truncated toward zero, so "Rock" at (12.7, -3.4) gives "Rock_12_-3".
					text = $"{text}_{(int)position.x}_{(int)position.y}";
				}
			}
			return text;
		}

		public static string Apply(GameObject lookupGameObject)
		{
			// Unlike Fetch, this floors and always uses world position, so the same point gives
			// "Rock_12_-4". Any parent seed is appended before the result seeds the shared random
			// generator.
			string text = $"{lookupGameObject.name}_{Mathf.FloorToInt(lookupGameObject.transform.position.x)}_{Mathf.FloorToInt(lookupGameObject.transform.position.y)}";
			ProceduralSeed parentSeed = lookupGameObject.GetComponentInParent<ProceduralSeed>();
			if (parentSeed != null)
			{
				text += parentSeed.seed;
			}
			Utils.setRandomSeed(text);
			return text;
		}
	}
}
