/*
 * Compares Inventor vertices by position: two are equal when their points agree within a fixed
 * tolerance passed to the point's own comparison.
 */
using Inventor;
using System.Collections.Generic;
namespace Model.Impl.Inventor.Helpers
{
    public class VertexComparer : EqualityComparer<Vertex>
    {
        public static VertexComparer Default { get; } = new VertexComparer(0.0001);
        private double Tolerance { get; }
        /// <summary>
        /// Zero is the constructor default, while the shared Default instance uses 0.0001.
        /// </summary>
        public VertexComparer(double tolerance = 0)
        {
            this.Tolerance = tolerance;
        }
        public override bool Equals(Vertex x, Vertex y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // Null equals only null; the reference check above already returns true when both are
            // null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }
            return x.Point.IsEqualTo(y.Point, this.Tolerance);
        }
        public override int GetHashCode(Vertex obj)
        {
            // Points equal within Tolerance cannot be bucketed consistently, so all share one hash.
            return 0;
        }
    }
}
