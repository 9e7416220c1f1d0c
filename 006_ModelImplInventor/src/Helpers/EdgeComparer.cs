/*
 * Compares Inventor edges as undirected segments: two edges match when their end vertices match
 * within a tolerance, in either order. Each vertex test goes to a VertexComparer built with the
 * same tolerance.
 */
using Inventor;
using System.Collections.Generic;
namespace Model.Impl.Inventor.Helpers
{
    public class EdgeComparer : EqualityComparer<Edge>
    {
        public static EdgeComparer Default { get; } = new EdgeComparer(0.0001);
        private VertexComparer VertexComparer { get; }
        public EdgeComparer(double tolerance = 0)
        {
            this.VertexComparer = new VertexComparer(tolerance);
        }
        public override bool Equals(Edge x, Edge y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }
            // Direction is ignored, so an edge from A to B equals one from B to A; either pairing
            // of start and stop vertices is enough.
            return (this.VertexComparer.Equals(x.StartVertex, y.StartVertex) && this.VertexComparer.Equals(x.StopVertex, y.StopVertex)) || (this.VertexComparer.Equals(x.StartVertex, y.StopVertex) && this.VertexComparer.Equals(x.StopVertex, y.StartVertex));
        }
        public override int GetHashCode(Edge obj)
        {
            // Tolerance-based equality cannot be bucketed reliably, so all edges share one hash.
            return 0;
        }
    }
}
