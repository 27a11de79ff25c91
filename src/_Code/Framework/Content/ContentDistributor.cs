/*
 * Scatters a random number of template copies inside a local rectangle, taking that rectangle from
 * an attached BoxCollider2D when there is one. Create picks each template from the weighted list,
 * or from the unweighted pool when the list is empty, and place tries a few random positions until
 * one has no overlapping collider. Each placed copy gets a seed built from this object's seed and
 * its index, and any distributors inside it run Create in turn, so nested content is generated
 * recursively and reproducibly. Placed copies can also be stamped onto the room map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
	public class ContentDistributor: MonoBehaviour {
		public List<GameObject> m_ContentPool;
		public List<WeightedTemplate> m_Contents;
		public float m_Min;
		public float m_Max = 3;
		public float m_Width = 50;
		public float m_Height = 50;
		public Collider2D m_IgnoreCollider;
		public Distribution m_Distribution;

		private BoxCollider2D m_Area;

		[Serializable]
		public class WeightedTemplate {
			public GameObject gameObject;
			[Range(0f, 10f)]
			public float p = 1;
		}

		private List<GameObject> m_TileTemplatesGameObject;
		private float[] m_TileTemplatesWeight;

		private MapDrawer m_MapDrawer;


		public enum Distribution {
			UNIFORM,
			GAUSSIAN
		}
		#region Unity Functions
		void Awake() {
			m_MapDrawer = GetComponent<MapDrawer>();
			m_Area = GetComponent<BoxCollider2D>();
		}
		#endregion


		/// <summary>
		/// The width and height arguments are overridden by the box collider's size when present,
		/// so nested calls with (0, 0) still work on objects that carry their own area.
		/// </summary>
		public void Create(float width, float height) {
			ProceduralSeed.Apply(gameObject);
			m_Width = width;
			m_Height = height;

			// calculate area
			bool oldAreaEnable = false;
			if (m_Area != null) {
				m_Width = m_Area.size.x;
				m_Height = m_Area.size.y;
				oldAreaEnable = m_Area.enabled;
				// The area collider and the ignore collider are switched off during placement so
				// the overlap tests in place are not rejected by them; both are restored
				// afterwards.
				m_Area.enabled = false;
			}

			// calculate quantity
			int quantity = UnityEngine.Random.Range((int)m_Min, (int)m_Max);

			// dont overlap ignore collider
			bool oldIgnoreCollider = false;
			if (m_IgnoreCollider != null) {
				oldIgnoreCollider = m_IgnoreCollider.enabled;
				m_IgnoreCollider.enabled = false;
			}

			bool randomOrder = true;
			m_TileTemplatesGameObject = m_Contents.ConvertAll(x => x.gameObject);
			m_TileTemplatesWeight = m_Contents.ConvertAll(x => x.p).ToArray();


			// The quantity above uses the int Range overload, which excludes its upper bound:
			// m_Min 0 and m_Max 3 give 0, 1 or 2 copies, and a failed placement leaves that slot
			// empty.
			for (int i = 0; i < quantity; i++) {
				GameObject content = null;

				// contents
				if (m_Contents.Count > 0 && m_TileTemplatesGameObject.Count > 0) {
					content = Utils.randomItem(m_TileTemplatesGameObject.ToArray(), m_TileTemplatesWeight);
				}
				// contents pool
				else if (m_ContentPool.Count > 0) {
					content = Utils.randomItem(m_ContentPool);
				}


				if (content != null) {
					place(content, i, randomOrder);
				}
			}

			// restore ignore collider
			if (m_IgnoreCollider != null) {
				m_IgnoreCollider.enabled = oldIgnoreCollider;
			}

			// restore area
			if (m_Area != null) {
				m_Area.enabled = oldAreaEnable;
			}
		}

		/// <summary>
		/// A circle or box collider's footprint shrinks the area by half on each side so the copy
		/// fits: a 10 by 6 box at zero offset with a radius-1 circle gives min (-4, -2) and max (4,
		/// 2).
		/// </summary>
		void place(GameObject template, int index, bool attachIndex = true) {
			Collider2D col = template.GetComponent<Collider2D>();

			float w = 0;
			float h = 0;

			if (col is CircleCollider2D) {
				w = h = 2 * (col as CircleCollider2D).radius;
			}

			if (col is BoxCollider2D) {
				w = (col as BoxCollider2D).size.x;
				h = (col as BoxCollider2D).size.y;
			}

			Vector3 position = Vector3.zero;
			bool positionOk = false;

			Vector2 min = Vector2.zero;
			Vector2 max = new Vector2(m_Width, m_Height);

			if (m_Area != null) {
				min = m_Area.offset - m_Area.size / 2;
				max = m_Area.offset + m_Area.size / 2;
			}

			int maxInteractions = 5;

			bool adaptiveArea = true;

			if (adaptiveArea) {
				min.x += w / 2;
				min.y += h / 2;
				max.x -= w / 2;
				max.y -= h / 2;
			}

			float proportionMean = .5f;
			float proportionVariance = .5f;

			// Overlap tests use the world point of the local candidate; a polygon collider is
			// tested as a circle whose radius is its bounds width, and a template without a
			// collider accepts the first candidate.
			for (int j = 0; j < maxInteractions; j++) {
				if (m_Distribution == Distribution.UNIFORM) {
					position.x = UnityEngine.Random.Range(min.x, max.x);
					position.y = UnityEngine.Random.Range(min.y, max.y);
				}
				else {
					// Gaussian mode draws each axis fraction around 0.5 and lerps, clustering
					// copies toward the center; Mathf.Lerp clamps the fraction, so far outliers
					// land on the edges.
					position.x = Mathf.Lerp(min.x, max.x, Utils.NextGaussian(proportionMean, proportionVariance));
					position.y = Mathf.Lerp(min.y, max.y, Utils.NextGaussian(proportionMean, proportionVariance));
				}

				if ((col is CircleCollider2D) &&
					(Utils.OverlapCircle(transform.TransformPoint(position), (col as CircleCollider2D).radius) == null)) {
					positionOk = true;
					break;
				}
				else if ((col is BoxCollider2D) &&
						(Utils.OverlapBox(transform.TransformPoint(position), (col as BoxCollider2D).size) == null)) {
					positionOk = true;
					break;
				}
				else if ((col is PolygonCollider2D) && 
						(Utils.OverlapCircle(transform.TransformPoint(position), col.bounds.size.x) == null)) {
					positionOk = true;
					break;
				}
				else if (col == null) {
					positionOk = true;
					break;
				}
			}

			// If all five attempts overlap, this copy is dropped.
			if (!positionOk) return;

			GameObject content = Utils.duplicate(template, this.transform);
			content.transform.localPosition = position;
			// Random.Range(0, 4) with ints yields 0 to 3, so the copy gets a random quarter-turn
			// rotation.
			content.transform.localEulerAngles = new Vector3(0, 0, Mathf.FloorToInt(UnityEngine.Random.Range(0, 4)) * 90);

			if (attachIndex) {
				content.name = content.name + "_" + index;
			}

			// Joining this object's seed with the index gives each copy its own seed, so the same
			// parent seed reproduces every copy's nested content.
			string seed = ProceduralSeed.Fetch(this.gameObject) + "_" + index;
			ProceduralSeed.Add(content, seed);
			ContentDistributor[] distributors = content.GetComponentsInChildren<ContentDistributor>();
			foreach (ContentDistributor distributor in distributors) {
				distributor.Create(0, 0);
			}

			if (m_MapDrawer != null && m_MapDrawer.m_DrawMapTiles != RegionMap.TileKind.Unknown && Game.CurrentRoom.Map != null) {
				Game.CurrentRoom.Map.DrawWorldTile(content.transform.position, m_MapDrawer.m_DrawMapTiles);
			}
		}
	}
}
