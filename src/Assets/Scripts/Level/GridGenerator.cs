/*
 * Streams a grid of tiles around the camera. UpdateView turns the camera rectangle, padded by
 * OffscreenEdge, into tile cells. It keeps tiles already spawned inside that range, creates the
 * missing ones and destroys those that fell outside. Each new tile's template comes from a
 * weighted random pick seeded from the generator name and the cell coordinates. The optional
 * avoid-area collider is enabled only while tiles are being built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class GridGenerator : TerrainGeneratorBase
	{
		private class TileInfo
		{
			public Vector2Int position;

			public GameObject tile;
		}

		[Serializable]
		public class WeightedTemplate
		{
			public GameObject tile;

			public float p = 1f;
		}

		public GameObject m_TemplatesContainer;

		public List<WeightedTemplate> m_TileTemplates;

		public Collider2D m_AvoidArea;

		private List<TileInfo> m_Tiles;

		private GameObject[] m_TileTemplatesGameObject;

		private float[] m_TileTemplatesWeight;

		public float m_TileSize = 50f;

		public float OffscreenEdge = 50f;

		/// <summary>
		/// These sentinel cells make the first UpdateView rebuild, unless the view happens to span
		/// exactly cell (-1000,-1000).
		/// </summary>
		private Vector2Int m_LastBottomLeft = new Vector2Int(-1000, -1000);

		private Vector2Int m_LastTopRight = new Vector2Int(-1000, -1000);

		private void Awake()
		{
			m_Tiles = new List<TileInfo>();
			m_TemplatesContainer.SetActive(value: false);
			m_TileTemplatesGameObject = m_TileTemplates.ConvertAll((WeightedTemplate x) => x.tile).ToArray();
			m_TileTemplatesWeight = m_TileTemplates.ConvertAll((WeightedTemplate x) => x.p).ToArray();
		}

		public override void UpdateView(Vector3 cameraWorldBottomLeft, Vector3 cameraWorldTopRight)
		{
			cameraWorldBottomLeft -= new Vector3(1f, 1f, 0f) * OffscreenEdge;
			cameraWorldTopRight += new Vector3(1f, 1f, 0f) * OffscreenEdge;
			// Floor division rounds negative positions down, so with m_TileSize 50 a padded corner
			// at x=-20 maps to cell -1, not 0.
			Vector2Int bottomLeft = new Vector2Int(Mathf.FloorToInt(cameraWorldBottomLeft.x / m_TileSize), Mathf.FloorToInt(cameraWorldBottomLeft.y / m_TileSize));
			Vector2Int topRight = new Vector2Int(Mathf.FloorToInt(cameraWorldTopRight.x / m_TileSize), Mathf.FloorToInt(cameraWorldTopRight.y / m_TileSize));
			// While the camera stays inside the same cell range, this early return skips any
			// rebuild.
			if (bottomLeft == m_LastBottomLeft && topRight == m_LastTopRight)
			{
				return;
			}
			if (m_AvoidArea != null)
			{
				m_AvoidArea.enabled = true;
			}
			m_LastBottomLeft = bottomLeft;
			m_LastTopRight = topRight;
			// Tiles still in range move from this copy back into m_Tiles. Whatever is left in the
			// copy afterwards lies outside the view and is destroyed.
			List<TileInfo> oldTiles = new List<TileInfo>(m_Tiles);
			m_Tiles.Clear();
			// Both bounds are inclusive, so cells 2 to 4 on an axis give three rows or columns.
			for (int i = bottomLeft.y; i < topRight.y + 1; i++)
			{
				for (int j = bottomLeft.x; j < topRight.x + 1; j++)
				{
					TileInfo tileInfo = oldTiles.Find((TileInfo t) => t.position.x == j && t.position.y == i);
					if (tileInfo != null)
					{
						oldTiles.Remove(tileInfo);
						m_Tiles.Add(tileInfo);
					}
					else
					{
						createTile(j, i);
					}
				}
			}
			for (int k = 0; k < oldTiles.Count; k++)
			{
				destroyTile(oldTiles[k]);
			}
			if (m_AvoidArea != null)
			{
				m_AvoidArea.enabled = false;
			}
		}

		private void createTile(int x, int y)
		{
			// Reseeding before each pick ties the template choice to a string such as the
			// generator name followed by "x3x-1".
			Utils.setRandomSeed(base.name + "x" + x + "x" + y);
			GameObject template = Utils.randomItem(m_TileTemplatesGameObject, m_TileTemplatesWeight);
			GameObject tileObject = Utils.duplicate(template, base.transform, keepLocal: false);
			tileObject.name = template.name + "_" + x + "_" + y;
			tileObject.transform.position = new Vector3(x * m_TileSize, y * m_TileSize, tileObject.transform.position.z);
			TileInfo item = new TileInfo
			{
				position = new Vector2Int(x, y),
				tile = tileObject
			};
			m_Tiles.Add(item);
			ProceduralSeed.Add(tileObject, tileObject.name);
			ContentDistributor[] distributors = tileObject.GetComponentsInChildren<ContentDistributor>();
			for (int i = 0; i < distributors.Length; i++)
			{
				// Each distributor is given the full tile size as its fill area.
				distributors[i].Create(m_TileSize, m_TileSize);
			}
		}

		private void destroyTile(TileInfo info)
		{
			UnityEngine.Object.Destroy(info.tile);
		}
	}
}
