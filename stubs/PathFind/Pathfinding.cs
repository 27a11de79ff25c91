// Stand-in for the PathFind A* library: the node interface that WalkPath implements and a real A* search
// over it (the nodes hold the search's costs and parents, as the interface asks).
using System;
using System.Collections.Generic;

namespace PathFind
{
	public interface INode
	{
		bool walkable { get; }
		int gCost { get; set; }
		int hCost { get; set; }
		int fCost { get; }
		float penalty { get; }
		INode parent { get; set; }
		int id { get; }
		List<INode> GetNeighbours();
		int GetDistance(INode target);
	}

	public static class Pathfinding
	{
		/// <summary>The cheapest path from start to target, stepping cost = distance + the neighbour's
		/// penalty. Holds the nodes after start up to target; empty when the target can't be reached.</summary>
		public static List<INode> FindPath(INode start, INode target)
		{
			var open = new List<INode> { start };
			var openIds = new HashSet<int> { start.id };
			var closed = new HashSet<int>();
			start.gCost = 0;
			start.hCost = start.GetDistance(target);
			start.parent = null;
			while (open.Count > 0)
			{
				INode current = open[0];
				foreach (INode node in open)
					if (node.fCost < current.fCost || node.fCost == current.fCost && node.hCost < current.hCost)
						current = node;
				open.Remove(current);
				openIds.Remove(current.id);
				closed.Add(current.id);
				if (current.id == target.id)
					return Retrace(start, current);
				foreach (INode next in current.GetNeighbours())
				{
					if (!next.walkable || closed.Contains(next.id))
						continue;
					int cost = current.gCost + current.GetDistance(next) + (int)Math.Round(next.penalty);
					bool isOpen = openIds.Contains(next.id);
					if (isOpen && cost >= next.gCost)
						continue;
					next.gCost = cost;
					next.hCost = next.GetDistance(target);
					next.parent = current;
					if (!isOpen)
					{
						open.Add(next);
						openIds.Add(next.id);
					}
				}
			}
			return new List<INode>();
		}

		private static List<INode> Retrace(INode start, INode end)
		{
			var path = new List<INode>();
			for (INode node = end; node != null && node.id != start.id; node = node.parent)
				path.Add(node);
			path.Reverse();
			return path;
		}
	}
}
