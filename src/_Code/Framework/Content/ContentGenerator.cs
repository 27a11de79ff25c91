/*
 * Fills a box collider area with a jittered grid of copies of template elements, seeded from the
 * object's original name and position so the same spot yields the same layout. Templates that are
 * children of this object are hidden in Awake and are left alone by Clear and SetChildrenActive,
 * which only touch generated copies. Generate clears old copies, draws all random values first,
 * then places, rotates, scales and flips each copy, and optionally stamps map tiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
	public class ContentGenerator: MonoBehaviour {
		public List<GameObject> Elements;
		public float ElementDistance = 10;
		public float InnerMargin;
		public float ScaleModRange;
		public float JitterModRange = .1f;
		BoxCollider2D boxCollider;
		int seedMod = 0;
		string baseName;

		private class RandomData {
			public int kind;
			public float x;
			public float y;
			public float rotation;
			public float scale;
			public bool flipX;
			public bool flipY;
		}

		private MapDrawer mapDrawer;

		void Awake() {
			boxCollider = GetComponent<BoxCollider2D>();
			// Captured before Generate renames the object, so the seed and the new name always
			// build on the original name.
			baseName = name;
			mapDrawer = GetComponent<MapDrawer>();

			for (int i = 0; i < Elements.Count; i++) {
				GameObject obj = Elements[i];
				if (obj.transform.IsChildOf(transform)) {
					obj.SetActive(false);
				}
			}
		}

		void Start() {
			Generate();
		}

		void Update() {

		}

		public void Clear() {
			foreach (Transform child in transform) {
				if (!Elements.Contains(child.gameObject))
					Destroy(child.gameObject);
			}
		}

		public void SetChildrenActive(bool active) {
			foreach (Transform child in transform) {
				if (!Elements.Contains(child.gameObject))
					child.gameObject.SetActive(active);
			}
		}

		void ClampGameobjectInsideBounds(Collider2D collider, Collider2D boundingCollider) {		
			float offset = boundingCollider.bounds.min.x - collider.bounds.min.x;
			if (offset > 0)
				collider.transform.Translate(offset, 0, 0);
			offset = collider.bounds.max.x - boundingCollider.bounds.max.x;
			if (offset > 0)
				collider.transform.Translate(-offset, 0, 0);

			offset = boundingCollider.bounds.min.y - collider.bounds.min.y;
			if (offset > 0)
				collider.transform.Translate(0, offset, 0);
			offset = collider.bounds.max.y - boundingCollider.bounds.max.y;
			if (offset > 0)
				collider.transform.Translate(0, -offset, 0);
		}

		public void Generate() {
			Clear();

			float w = boxCollider.bounds.size.x - InnerMargin * 2;
			float h = boxCollider.bounds.size.y - InnerMargin * 2;

			// Cells per axis: width 42 with spacing 10 gives round(4.2) + 1 = 5 columns set 42 / 4
			// = 10.5 apart; a single column gets spacing 0.
			int CountX = Mathf.RoundToInt(w / ElementDistance) + 1;
			int CountY = Mathf.RoundToInt(h / ElementDistance) + 1;

			float distX = 0;
			if (CountX > 1)
				distX = w / (CountX - 1);

			float distY = 0;
			if (CountY > 1)
				distY = h / (CountY - 1);

			Vector3 pos = Vector3.zero;


			Utils.setRandomSeed(baseName + transform.position.x + transform.position.y + seedMod);
			// Every random value is drawn before any copy is made, so each cell's values depend
			// only on the seed and the cell count.
			List<RandomData> data = new List<RandomData>();
			for (int i = 0; i < CountX * CountY; i++) {
				RandomData d = new RandomData {
					kind = UnityEngine.Random.Range(0, 10000),
					x = UnityEngine.Random.Range(-1f, 1f),
					y = UnityEngine.Random.Range(-1f, 1f),
					rotation = UnityEngine.Random.Range(0, 4) * 90,
					scale = UnityEngine.Random.Range(-1f, 1f),
					flipX = UnityEngine.Random.value > .5f,
					flipY = UnityEngine.Random.value > .5f
				};
				data.Add(d);
			}


			Vector3 startPos = boxCollider.bounds.center - boxCollider.bounds.extents + (Vector3)(Vector2.one * InnerMargin);
			int index = -1;
			for (int iy = 0; iy < CountY; iy++) {
				for (int ix = 0; ix < CountX; ix++) {
					index += 1;
					RandomData d = data[index];
					// kind ranges from 0 to 9999 and is wrapped by the element count to choose a
					// template.
					GameObject obj = Utils.duplicate(Elements[d.kind % Elements.Count], transform);
					Collider2D col = obj.GetComponent<Collider2D>();

					Vector3 scale = obj.transform.localScale;
					Vector3 eu = obj.transform.localRotation.eulerAngles;

					// With ScaleModRange 0.2 and a draw of -0.5 the copy scales by 0.9; each flip
					// then negates one axis.
					scale = scale * (1 + d.scale * ScaleModRange);
					scale.x = d.flipX ? -scale.x : scale.x;
					scale.y = d.flipY ? -scale.y : scale.y;

					eu.z += d.rotation;

					obj.transform.localScale = scale;
					obj.transform.eulerAngles = eu;

					// layout position
					pos = startPos + new Vector3(ix * distX, iy * distY, 0);

					Vector3 minD;
					Vector3 maxD;
					if (col != null) {
						// Offsets from the copy's pivot to its collider bounds, so the clamp below
						// keeps the whole collider, not just the pivot, inside the box.
						minD = col.bounds.min - col.transform.position;
						maxD = col.bounds.max - col.transform.position;
					}
					else {
						minD = Vector3.zero;
						maxD = Vector3.zero;
					}

					Vector3 minB = boxCollider.bounds.min - minD;
					Vector3 maxB = boxCollider.bounds.max - maxD;


					// jitter position
					Vector3 min = pos - new Vector3(distX, distY, 0) * JitterModRange;
					Vector3 max = pos + new Vector3(distX, distY, 0) * JitterModRange;

					// clamp inside box bounds
					min.x = Mathf.Clamp(min.x, minB.x, maxB.x);
					min.y = Mathf.Clamp(min.y, minB.y, maxB.y);
					max.x = Mathf.Clamp(max.x, minB.x, maxB.x);
					max.y = Mathf.Clamp(max.y, minB.y, maxB.y);


					// The jitter window spans JitterModRange of a cell on each side of the grid
					// point, clamped to the box; the stored draw in -1..1 maps to 0..1 across that
					// window.
					pos.x = Mathf.Lerp(min.x, max.x, (d.x + 1f) / 2f);
					pos.y = Mathf.Lerp(min.y, max.y, (d.y + 1f) / 2f);
					obj.transform.position = pos;

					// add map tile
					if (mapDrawer != null && mapDrawer.m_DrawMapTiles != RegionMap.TileKind.Unknown && Game.CurrentRoom.Map != null) {
						Game.CurrentRoom.Map.DrawWorldTile(obj.transform.position, mapDrawer.m_DrawMapTiles);
					}
				}
			}

			// The suffix is the number of copies made, CountX times CountY.
			name = baseName + " (" + (index + 1) + ")";
		}

	}
}
