/*
 * Describes how one parametric-profile parameter is dimensioned in a drawing: its type, its
 * direction, its dimension lines, one group of line segments per arrowhead, and a position. Only
 * this assembly can create an instance or set these values; other code can only read them.
 */
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
	/// <summary>
	/// The drawn dimension of one <see cref="ParametricProfileParameter"/>, set by ParametricProfile.SetDimension.
	/// </summary>
	public class DimensionInfo {
		internal DimensionInfo(ParametricProfileParameter parameter) {
			Parameter = parameter;
		}

		public ParametricProfileParameter Parameter { get; }

		public DimensionType Type { get; internal set; }

		public DimensionDirection Direction { get; internal set; }

		public List<LineSegment2D> Lines { get; internal set; }

		public List<List<LineSegment2D>> ArrowHeads { get; internal set; }

		public Point2D Position { get; internal set; }
	}
}
