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
			Vector2Int vector2Int = new Vector2Int(Mathf.FloorToInt(cameraWorldBottomLeft.x / m_TileSize), Mathf.FloorToInt(cameraWorldBottomLeft.y / m_TileSize));
			Vector2Int vector2Int2 = new Vector2Int(Mathf.FloorToInt(cameraWorldTopRight.x / m_TileSize), Mathf.FloorToInt(cameraWorldTopRight.y / m_TileSize));
			if (vector2Int == m_LastBottomLeft && vector2Int2 == m_LastTopRight)
			{
				return;
			}
			if (m_AvoidArea != null)
			{
				m_AvoidArea.enabled = true;
			}
			m_LastBottomLeft = vector2Int;
			m_LastTopRight = vector2Int2;
			List<TileInfo> list = new List<TileInfo>(m_Tiles);
			m_Tiles.Clear();
			for (int i = vector2Int.y; i < vector2Int2.y + 1; i++)
			{
				for (int j = vector2Int.x; j < vector2Int2.x + 1; j++)
				{
					TileInfo tileInfo = list.Find((TileInfo t) => t.position.x == j && t.position.y == i);
					if (tileInfo != null)
					{
						list.Remove(tileInfo);
						m_Tiles.Add(tileInfo);
					}
					else
					{
						createTile(j, i);
					}
				}
			}
			for (int k = 0; k < list.Count; k++)
			{
				destroyTile(list[k]);
			}
			if (m_AvoidArea != null)
			{
				m_AvoidArea.enabled = false;
			}
		}

		private void createTile(int x, int y)
		{
			Utils.setRandomSeed(base.name + "x" + x + "x" + y);
			GameObject gameObject = Utils.randomItem(m_TileTemplatesGameObject, m_TileTemplatesWeight);
			GameObject gameObject2 = Utils.duplicate(gameObject, base.transform, keepLocal: false);
			gameObject2.name = gameObject.name + "_" + x + "_" + y;
			gameObject2.transform.position = new Vector3(x * m_TileSize, y * m_TileSize, gameObject2.transform.position.z);
			TileInfo item = new TileInfo
			{
				position = new Vector2Int(x, y),
				tile = gameObject2
			};
			m_Tiles.Add(item);
			ProceduralSeed.Add(gameObject2, gameObject2.name);
			ContentDistributor[] componentsInChildren = gameObject2.GetComponentsInChildren<ContentDistributor>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Create(m_TileSize, m_TileSize);
			}
		}

		private void destroyTile(TileInfo info)
		{
			UnityEngine.Object.Destroy(info.tile);
		}
	}
}
