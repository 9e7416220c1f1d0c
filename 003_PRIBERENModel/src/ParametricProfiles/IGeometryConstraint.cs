/*
 * A validity check over a list of 2D segments, plus an internal enum naming which endpoints of two
 * segments are related.
 */
using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace PRIBEREN.Model.ParametricProfiles
{
    public interface IGeometryConstraint
    {
        bool IsValid(IReadOnlyList<ISegment2D> geometry);
    }

    internal enum PointRelation
    {
        StartToStart,
        StartToEnd,
        EndToStart,
        EndToEnd
    }
}
