/*
 * Wraps a shared node for loop finding. Coordinates delegate to the CommonNode, and Active marks
 * whether searches may still use the node. Equals delegates the tolerance comparison to the
 * CommonNode.
 */
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction {

	public class Node {

		public readonly CommonNode CommonNode;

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

		public IList<Node> Neighbours { get; }

		public bool Active { get; internal set; } = true;

		public Node(CommonNode commonNode) {
			CommonNode = commonNode;
			Active = true;
			Neighbours = new List<Node>(commonNode.Neighbours.Count);
		}

		/// <summary>
		/// Only Map.ActivateAll sets the flag back to true.
		/// </summary>
		public void Deactivate() {
			Active = false;
		}

		public bool Equals(double x, double y, double z, double tolerancePointDistance) {
			return CommonNode.Equals(x, y, z, tolerancePointDistance);
		}

		public override string ToString() {
			return CommonNode.ToString();
		}
	}

}
