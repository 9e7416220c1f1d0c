/*
 * Equality comparer for 3D segments that defers to ISegment3D.Equals with a tolerance, 1e-6 unless
 * the constructor sets one.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Compares segments as point pairs, not checking directions.
    /// </summary>
    public class SegmentComparer : IEqualityComparer<ISegment3D>
    {
        public static SegmentComparer Default { get; } = new SegmentComparer();

        private double Tolerance { get; } = 0.000001;

        public SegmentComparer()
        {

        }

        public SegmentComparer(double tolerance)
        {

            Tolerance = tolerance;
        }

        public bool Equals(ISegment3D x, ISegment3D y)
        {

            return x.Equals(y, Tolerance);
        }

        public int GetHashCode(ISegment3D obj)
        {
            // Every segment hashes to 1, so hashed collections compare entries with Equals.
            // Near-equal segments are never split into different buckets.
            return 1;
        }
    }
}
