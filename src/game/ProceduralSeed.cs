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
			ProceduralSeed componentInParent = lookupGameObject.GetComponentInParent<ProceduralSeed>();
			if (componentInParent != null)
			{
				text = componentInParent.seed;
			}
			else
			{
				text = lookupGameObject.name;
				if (applyWorldPosition)
				{
					Location componentInParent2 = lookupGameObject.transform.GetComponentInParent<Location>();
					Vector3 vector = lookupGameObject.transform.position;
					if (componentInParent2 != null)
					{
						vector = componentInParent2.transform.InverseTransformPoint(vector);
					}
					text = $"{text}_{(int)vector.x}_{(int)vector.y}";
				}
			}
			return text;
		}

		public static string Apply(GameObject lookupGameObject)
		{
			string text = $"{lookupGameObject.name}_{Mathf.FloorToInt(lookupGameObject.transform.position.x)}_{Mathf.FloorToInt(lookupGameObject.transform.position.y)}";
			ProceduralSeed componentInParent = lookupGameObject.GetComponentInParent<ProceduralSeed>();
			if (componentInParent != null)
			{
				text += componentInParent.seed;
			}
			Utils.setRandomSeed(text);
			return text;
		}
	}
}
