/*
 * Holds a hand-placed graph of circular nodes in local space and finds routes through it with the
 * PathFind library. Start wraps each node in a PathfindingNode whose id is its list index, so
 * FindPath works only after Start, and only while Nodes keeps that order. Editor gizmos draw the
 * nodes, the targets and the links between them.
 */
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

			/// <summary>
			/// Indices into Nodes. The gizmo drawing skips indices past the end of the list.
			/// </summary>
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

			/// <summary>
			/// Neighbours are the nodes whose Links contain this node's index, so a link is walked
			/// toward the node that lists it. Each call scans every node.
			/// </summary>
			public List<INode> GetNeighbours()
			{
				return new List<INode>(path.PathfindingNodes.FindAll((PathfindingNode x) => x.node.Links.Contains(id)));
			}

			/// <summary>
			/// Costs are rounded distances between local positions, so nodes less than 0.5 apart
			/// cost 0.
			/// </summary>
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
			// A node that is not in Nodes gives -1, and the lookup that follows throws.
			int fromIndex = Nodes.IndexOf(from);
			int toIndex = Nodes.IndexOf(to);
			return Pathfinding.FindPath(PathfindingNodes[fromIndex], PathfindingNodes[toIndex]).ConvertAll((INode x) => Nodes[x.id]);
		}

		/// <summary>
		/// Compares distances in world space. Ties keep the earlier node, and an empty list returns
		/// null.
		/// </summary>
		public PathNode GetNearestNode(Vector3 position)
		{
			float minDistance = float.PositiveInfinity;
			PathNode result = null;
			for (int i = 0; i < Nodes.Count; i++)
			{
				float distance = Vector3.Distance(position, base.transform.TransformPoint(Nodes[i].Position));
				if (distance < minDistance)
				{
					minDistance = distance;
					result = Nodes[i];
				}
			}
			return result;
		}

		private void OnDrawGizmos()
		{
			Color nodeColor = new Color(1f, 0f, 1f, 1f);
			Color targetColor = new Color(1f, 0f, 0.5f, 1f);
			for (int i = 0; i < Nodes.Count; i++)
			{
				PathNode pathNode = Nodes[i];
				Vector3 position = base.transform.TransformPoint(pathNode.Position);
				if (pathNode.Target)
				{
					Gizmos.color = targetColor;
					Gizmos.DrawWireSphere(position, pathNode.Radius + 0.3f);
					Matrix4x4 matrix = Gizmos.matrix;
					// Target nodes also get a diamond: a square turned 45 degrees and scaled by
					// the local scale. The gizmo matrix is restored afterwards.
					Matrix4x4 targetMatrix = Matrix4x4.TRS(position, Quaternion.Euler(0f, 0f, 45f), base.transform.localScale);
					Gizmos.matrix *= targetMatrix;
					Gizmos.DrawWireCube(Vector3.zero, pathNode.Radius * 1.45f * Vector3.one);
					Gizmos.matrix = matrix;
				}
				Gizmos.color = nodeColor;
				Gizmos.DrawWireSphere(position, pathNode.Radius);
				for (int j = 0; j < pathNode.Links.Count; j++)
				{
					if (Nodes.Count <= pathNode.Links[j])
					{
						continue;
					}
					PathNode linkedNode = Nodes[pathNode.Links[j]];
					Vector3 linkedPosition = base.transform.TransformPoint(linkedNode.Position);
					float distance = Vector2.Distance(linkedPosition, position);
					float radiusDifference = pathNode.Radius - linkedNode.Radius;
					// Draws one outer tangent between the two circles. When one circle lies inside
					// the other, no tangent exists and Acos would be undefined, so the link is
					// skipped. With radii 2 and 1 at distance 2, the angle is acos(0.5), which is
					// 60 degrees.
					if (!(distance < Mathf.Abs(radiusDifference)))
					{
						float angle = Mathf.Acos(radiusDifference / distance) * Mathf.Rad2Deg;
						Vector3 direction = linkedPosition - position;
						Vector3 normalized = (Quaternion.Euler(0f, 0f, angle) * direction).normalized;
						Gizmos.DrawLine(position + normalized * pathNode.Radius, linkedPosition + normalized * linkedNode.Radius);
					}
				}
			}
		}
	}
}
