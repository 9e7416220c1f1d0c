/*
 * Wraps a shared node for the planning step. Its coordinates are read from, and written to, the
 * underlying CommonNode. Pinned marks a node whose position is final; Move is the one place in
 * this class that sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Planing {
	public class Node {

		public readonly CommonNode CommonNode;
		public IList<Node> Neighbours { get; }
		public bool Pinned { get; set; }

		public double X {
			get => CommonNode.X;
			protected set => CommonNode.X = value;
		}
		public double Y {
			get => CommonNode.Y;
			protected set => CommonNode.Y = value;
		}
		public double Z {
			get => CommonNode.Z;
			protected set => CommonNode.Z = value;
		}

		internal Node(CommonNode commonNode) {
			CommonNode = commonNode;
			Pinned = false;
			Neighbours = new List<Node>(commonNode.Neighbours.Count);
		}
		/// <summary>
		/// Moves the node along the normal by dist, but only when |dist| reaches minMoveDistance,
		/// and pins the node either way. With dist 0.004 and a minimum of 0.01 nothing moves, yet
		/// the node is still pinned. A second call always throws.
		/// </summary>
		internal void Move(in Vector3D normal, in double dist, in double minMoveDistance) {
			if (Pinned) {
				throw new InvalidOperationException("Must not move a Pinned node.");
			}
			if (Abs(dist) >= minMoveDistance) {
				var vector = dist * normal;
				CommonNode.Geometry = CommonNode.Geometry.Moved(vector);
				CommonNode.Moved = true;
			}
			Pinned = true;
		}
	}
}
