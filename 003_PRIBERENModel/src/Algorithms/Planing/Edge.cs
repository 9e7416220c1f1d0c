/*
 * Wraps a shared edge together with the planning nodes at its two ends, and records their
 * positions when it is built. The tolerance is static, so the one value set through SetTolerance
 * applies to every Edge; Map sets it before it creates any edges.
 */
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Planing {

	internal class Edge {

		public readonly CommonEdge CommonEdge;

		public readonly Node StartNode;
		public readonly Node EndNode;

		private static double _Tolerance;

		public readonly Point3D StartPoint;
		public readonly Point3D EndPoint;

		internal static void SetTolerance(double tolerance) {
			_Tolerance = tolerance;
		}

		internal Edge(CommonEdge commonEdge, Node startNode, Node endNode) {
			CommonEdge = commonEdge;
			StartNode = startNode;
			EndNode = endNode;
			StartPoint = startNode.CommonNode.Geometry;
			EndPoint = endNode.CommonNode.Geometry;
		}

		/// <summary>
		/// Matches the segment p0–p1 in either direction: true when both ends coincide within the
		/// shared tolerance, either start-to-start and end-to-end or swapped. For an edge from A to
		/// B, both Equals(A, B) and Equals(B, A) are true.
		/// </summary>
		public bool Equals(Point3D p0, Point3D p1) {
			if (p0.Equals(StartPoint, _Tolerance) && p1.Equals(EndPoint, _Tolerance) ||
				p1.Equals(StartPoint, _Tolerance) && p0.Equals(EndPoint, _Tolerance))
			{
				return true;
			}
			return false;
		}
	}
}
