/*
 * Keeps a seeded random subset of its content objects and destroys the rest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
	public class ContentSelector: MonoBehaviour {
		public GameObject[] m_Content;

		public int m_Min;
		public int m_Max = 1000;


		void Start() {
			ProceduralSeed.Apply(this.gameObject);

			int max = m_Max;
			// Adds one so the int Range includes m_Max: m_Min 1 and m_Max 2 give Range(1, 3), so 1
			// or 2 items stay.
			if (m_Max > m_Min) {
				max++;
			}

			int count = UnityEngine.Random.Range(m_Min, max);
			List<int> indices = new List<int>();
			for (int i = 0; i < m_Content.Length; i++) {
				indices.Add(i);
			}
			List<int> chosen = new List<int>();
			for (int j = 0; j < count; j++) {
				// Removing each pick from the candidates keeps the chosen indices distinct.
				int index = Utils.randomItem(indices);
				indices.Remove(index);
				chosen.Add(index);
			}
			for (int k = 0; k < m_Content.Length; k++) {
				if (m_Content[k] != null) {
					bool active = chosen.Contains(k);
					m_Content[k].gameObject.SetActive(active);
					if (!active)
						GameObject.Destroy(m_Content[k].gameObject);
				}
			}
		}
	}
}
