using PathFind;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class WalkPath : MonoBehaviour
	{
		[Serializable]
		public class PathNode
		{
			public Vector2 Position;

			public float Radius;

			public bool Target;

			public List<int> Links;
		}

		public class PathfindingNode : INode
		{
			public PathNode node;

			private WalkPath path;

			public bool walkable => true;

			public int gCost { get; set; }

			public int hCost { get; set; }

			public int fCost => gCost + hCost;

			public float penalty => 1f;

			public INode parent { get; set; }

			public int id { get; set; }

			public PathfindingNode(WalkPath _path, PathNode _node, int _id)
			{
				path = _path;
				node = _node;
				id = _id;
			}

			public List<INode> GetNeighbours()
			{
				return new List<INode>(path.PathfindingNodes.FindAll((PathfindingNode x) => x.node.Links.Contains(id)));
			}

			public int GetDistance(INode target)
			{
				PathfindingNode pathfindingNode = path.PathfindingNodes[target.id];
				return Mathf.RoundToInt(Vector2.Distance(node.Position, pathfindingNode.node.Position));
			}
		}

		public List<PathNode> Nodes;

		private List<PathfindingNode> _pathfindingNodes;

		public List<PathfindingNode> PathfindingNodes => _pathfindingNodes;

		private void Start()
		{
			_pathfindingNodes = new List<PathfindingNode>();
			for (int i = 0; i < Nodes.Count; i++)
			{
				_pathfindingNodes.Add(new PathfindingNode(this, Nodes[i], i));
			}
		}

		public List<PathNode> FindPath(PathNode from, PathNode to)
		{
			int from2 = Nodes.IndexOf(from);
			int to2 = Nodes.IndexOf(to);
			return Pathfinding.FindPath(PathfindingNodes[from2], PathfindingNodes[to2]).ConvertAll((INode x) => Nodes[x.id]);
		}

		public PathNode GetNearestNode(Vector3 position)
		{
			float num = float.PositiveInfinity;
			PathNode result = null;
			for (int i = 0; i < Nodes.Count; i++)
			{
				float num2 = Vector3.Distance(position, base.transform.TransformPoint(Nodes[i].Position));
				if (num2 < num)
				{
					num = num2;
					result = Nodes[i];
				}
			}
			return result;
		}

		private void OnDrawGizmos()
		{
			Color color = new Color(1f, 0f, 1f, 1f);
			Color color2 = new Color(1f, 0f, 0.5f, 1f);
			for (int i = 0; i < Nodes.Count; i++)
			{
				PathNode pathNode = Nodes[i];
				Vector3 vector = base.transform.TransformPoint(pathNode.Position);
				if (pathNode.Target)
				{
					Gizmos.color = color2;
					Gizmos.DrawWireSphere(vector, pathNode.Radius + 0.3f);
					Matrix4x4 matrix = Gizmos.matrix;
					Matrix4x4 matrix4x = Matrix4x4.TRS(vector, Quaternion.Euler(0f, 0f, 45f), base.transform.localScale);
					Gizmos.matrix *= matrix4x;
					Gizmos.DrawWireCube(Vector3.zero, pathNode.Radius * 1.45f * Vector3.one);
					Gizmos.matrix = matrix;
				}
				Gizmos.color = color;
				Gizmos.DrawWireSphere(vector, pathNode.Radius);
				for (int j = 0; j < pathNode.Links.Count; j++)
				{
					if (Nodes.Count <= pathNode.Links[j])
					{
						continue;
					}
					PathNode pathNode2 = Nodes[pathNode.Links[j]];
					Vector3 vector2 = base.transform.TransformPoint(pathNode2.Position);
					float num = Vector2.Distance(vector2, vector);
					float num2 = pathNode.Radius - pathNode2.Radius;
					if (!(num < Mathf.Abs(num2)))
					{
						float z = Mathf.Acos(num2 / num) * Mathf.Rad2Deg;
						Vector3 vector3 = vector2 - vector;
						Vector3 normalized = (Quaternion.Euler(0f, 0f, z) * vector3).normalized;
						Gizmos.DrawLine(vector + normalized * pathNode.Radius, vector2 + normalized * pathNode2.Radius);
					}
				}
			}
		}
	}
}
