/*
 * Static helpers for derived planing classes that search every loop of a map by common edge ID.
 * They can return the first loop holding that edge, or null. They can read a loop's first edge ID,
 * or -1 for an empty loop. They can pin both end nodes of the first matching edge, throwing if no
 * edge matches.
 */
using System;

namespace PRIBEREN.Model.Algorithms.Planing
{
	public abstract class PlaneFacesPriberen
	{
		protected static Loop FindLoopWithEdgeId(Map map, int edgeIdValue)
		{
			foreach (Loop item in map.Loops)
			{
				foreach (Edge edge in item.Edges)
				{
					if (edgeIdValue == edge.CommonEdge.Id.Value)
					{
						return item;
					}
				}
			}
			return null;
		}

		protected static int GetFirstEdgeId(in Loop startLoop)
		{
			if (startLoop.Edges.Count != 0)
			{
				return startLoop.Edges[0].CommonEdge.Id.Value;
			}
			return -1;
		}

		protected static void PinNodesOfEdgeId(Map map, int edgeIdValue)
		{
			foreach (Loop item in map.Loops)
			{
				foreach (Edge edge in item.Edges)
				{
					if (edgeIdValue == edge.CommonEdge.Id.Value)
					{
						edge.StartNode.Pinned = true;
						edge.EndNode.Pinned = true;
						return;
					}
				}
			}
			throw new InvalidOperationException("Could not find and pin nodes of edge with ID " + edgeIdValue + ". Programmer's mistake.");
		}
	}
}
