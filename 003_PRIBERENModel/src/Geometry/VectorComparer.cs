/*
 * Tolerant equality comparer for both Vector3D and UnitVector3D, delegating to their Equals with a
 * tolerance of 1e-6 unless the constructor sets one.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
    using System.Runtime.CompilerServices;

    public class VectorComparer : IEqualityComparer<Vector3D>, IEqualityComparer<UnitVector3D>
    {
        public static VectorComparer Default { get; } = new VectorComparer();
        private double Tolerance { get; } = 0.000001;

        public VectorComparer()
        {

        }

        public VectorComparer(double tolerance)
        {

            Tolerance = tolerance;
        }

        public bool Equals(Vector3D x, Vector3D y)
        {

            return x.Equals(y, Tolerance);
        }

        public bool Equals(UnitVector3D x, UnitVector3D y)
        {

            return x.Equals(y, Tolerance);
        }

        public int GetHashCode(Vector3D obj)
        {
            // A constant hash keeps vectors that differ by less than the tolerance in one bucket
            // and lets Equals decide; lookups then scan every entry.
            return 1;
        }

        public int GetHashCode(UnitVector3D obj)
        {
            return 1;
        }
    }
}
