/*
 * Holds a planar polygon with holes as one outer loop plus inner loops on a shared normal, with
 * the outer loop clockwise and the holes counterclockwise. TryCreate sorts loose loops into outer
 * and inner by bounding-box containment and then orients them, while Create only validates loops
 * that are already oriented. The class also provides bounding boxes (including a minimum-area
 * rotated rectangle), segment neighbour and containment tests, a vertex-based key, union with
 * another region, copies and transforms. Shape similarity is tested by matching cyclic sequences
 * of outer-loop edge lengths and turn angles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{    public class Region3D 
    {
        public Loop3D OuterLoop { get; private set; }
        public ICollection<Loop3D> InnerLoops { get; private set; }
        public bool HasHoles { get { return InnerLoops.Count > 0; } }
        public UnitVector3D Normal { get; private set; }

        /// <summary>
        /// Total segment count across the outer loop and every hole.
        /// </summary>
        public int SegmentCount
        {
            get 
            {
                int result = this.OuterLoop.Count;
                foreach (var loop in this.InnerLoops)
                    result = result + loop.Count;
                return result;
            }
        }

        /// <summary>
        /// The loops are copied first, so orienting them does not touch the caller's loops. The
        /// outer loop is the first one whose box contains both corners of every box, its own
        /// included, so one loop must enclose all the others.
        /// </summary>
        public static Region3D TryCreate(IEnumerable<Loop3D> loops, UnitVector3D normal)
        {
            var loopsAndBounds = loops.Select(l => Tuple.Create(l.Copy(), CreateBBox(l))).ToList();
            var outerLoopAndBounds = loopsAndBounds
                .FirstOrDefault(loopAndBounds =>
                    loopsAndBounds.All(x =>
                        loopAndBounds.Item2.Contains(x.Item2.Min) && 
                        loopAndBounds.Item2.Contains(x.Item2.Max)));

            // What remains in the list becomes the holes.
            loopsAndBounds.Remove(outerLoopAndBounds);
            
            var result = new Region3D();
            result.OuterLoop = outerLoopAndBounds.Item1;
            result.InnerLoops = loopsAndBounds.Select(x => x.Item1).ToList();
            result.Normal = normal;
            // Orientation is set relative to the normal, matching the convention that Create
            // checks.
            result.OuterLoop.SetOrientation(Orientation.Clockwise, normal);
            foreach (var innerLoop in result.InnerLoops)
                innerLoop.SetOrientation(Orientation.CounterClockwise, normal);

            return result;
        }

        /// <summary>
        /// Loops are taken as given rather than reoriented, and the given hole list is stored
        /// itself.
        /// </summary>
        internal static Region3D Create(UnitVector3D normal, Loop3D outerLoop, List<Loop3D> innerLoops)
        {
            if (outerLoop == null || outerLoop.Orientation != Orientation.Clockwise)
                throw new ArgumentException("invalid outer loop");
            if (innerLoops == null || innerLoops.Any(l => l.Orientation != Orientation.CounterClockwise))
                throw new ArgumentException("invalid inner loops");

            return new Region3D
            {
                Normal = normal,
                OuterLoop = outerLoop,
                InnerLoops = innerLoops
            };
        }

        /// <summary>
        /// Only start points are added; when the loop is closed, each end point is the next
        /// segment's start, so every vertex is still covered.
        /// </summary>
        private static BBox3D CreateBBox(Loop3D loop)
        {
            var bounds = new BBox3D();
            foreach (var lineSegment in loop)
            {
                bounds.Add(lineSegment.StartPoint);
            }
            return bounds;
        }
        
        /// <summary>
        /// Uses only the outer loop, since holes lie inside it, and recomputes on each read.
        /// </summary>
        public BBox3D BoundingBox3D
        {
            get { return CreateBBox(this.OuterLoop); }
        }

        /// <summary>
        /// Builds a local frame at the first segment's start: x runs along that segment, z is the
        /// normal and y = z × x. The outer loop is projected into this frame, so the rectangle is
        /// expressed in these 2D coordinates.
        /// </summary>
        public BBox2D OrientedMinimalBoundingBox2D
        {
            get
            {
                var fs = this.OuterLoop.First<LineSegment3D>();
                var translationPoint = fs.StartPoint;
                var dirX = fs.Direction;
                var dirZ = this.Normal;
                var dirY = dirZ.VectorProduct(dirX);
                var fromMatrix = Matrix3D.ToCoordinateSystem(translationPoint, dirX.AsVector(), dirY.AsVector(), dirZ.AsVector());
                var polygon = Loop3D.To2DPolygon(this.OuterLoop.ToPolygon(), fromMatrix);
                return MinimumRectangleBox(polygon);
            }
        }

        /// <summary>
        /// For each convex hull edge, the hull is rotated so that edge lies on the x axis, and the
        /// smallest axis-aligned box wins. The box is returned in the rotated coordinates of the
        /// winning edge. Example: a unit square tilted 45° has an axis-aligned box of area 2, but
        /// rotating by -45° gives area 1.
        /// </summary>
        public BBox2D MinimumRectangleBox(Polygon2D polygon)
        {
            var hull = polygon.GetConvexHull();

            var result = new BBox2D();
            // Seeding the box with extreme corners makes its area larger than any real rectangle,
            // so the first hull edge always replaces it.
            result.Add(new Point2D(double.MinValue, double.MinValue));
            result.Add(new Point2D(double.MaxValue, double.MaxValue));

            for (int i = 0; i < hull.EdgeCount(); i++) // Run through all edge of the convex hull
            {
                // Rotate the polygon so an edge is aligned with the x axis
                var directedEdge = GetEdgeDirection(hull, i);
                // Negating the edge's angle and pivoting on the edge's start point brings the edge
                // to angle zero.
                var angleX = -directedEdge.Angle();
                var rotMatrix = Matrix2D.CreateRotation(angleX, hull.GetPoints()[i]);
                var rotHull = Rotate(rotMatrix, hull);

                // Calculate the bounding box of the result (the bounding box is then also oriented)
                var rect = new BBox2D();
                rect.Add(rotHull);

                // Check if the new bounding is minimal
                if (rect.Area < result.Area)
                {
                    result = rect;
                }
            }
            return result;
        }

        private Polygon2D Rotate(Matrix2D rotMatrix, Polygon2D hull)
        {
            var hullPoints = hull.GetPoints();
            var result = new Point2D[hullPoints.Count];
            for (int i = 0; i < hullPoints.Count; i++)
            {
                // Hull point order is preserved.
                result[i] = hullPoints[i].Transformed(rotMatrix);
            }
            return new Polygon2D(result);
        }

        private Vector2D GetEdgeDirection(Polygon2D hull, int index)
        {
            // Wraps the last index back to 0 so the closing edge is included; for example, with 4
            // edges, index 3 pairs with point 0.
            var iTM1 = (index + 1) % hull.EdgeCount();
            var pi = hull.GetPoints()[index];
            var pi1 = hull.GetPoints()[iTM1];
            return new Vector2D(pi1.X - pi.X, pi1.Y - pi.Y);
        }

        public bool Contains(LineSegment3D segment, double tol)
        {
            // Both ends must lie on the same region segment, so ends resting on two different
            // edges do not count.
            return GetSegments().Any(s => s.Contains(segment.StartPoint, tol) && s.Contains(segment.EndPoint, tol));
        }

        /// <summary>
        /// The outer loop is tested first, then the holes in order; side comes from the first loop
        /// that reports a neighbour. On false, side holds whatever the last call wrote.
        /// </summary>
        public bool IsNeighbour(LineSegment3D lSegment, out GlassAlignment side, double tol)
        {
            if (this.OuterLoop.IsNeighbour(lSegment, out side, tol)) return true;
            foreach (var loop in this.InnerLoops)
                if (loop.IsNeighbour(lSegment, out side, tol)) return true;
            return false;
        }
        /// <summary>
        /// Each of this region's segments, outer loop first, is rebuilt from its endpoints and
        /// tested against the other region's loops. The test returns at the first hit.
        /// </summary>
        public bool IsNeighbour(Region3D other, double tol)
        {
            GlassAlignment side;

            foreach (var other_segment in this.OuterLoop) 
                if (other.IsNeighbour(new LineSegment3D(other_segment.StartPoint, other_segment.EndPoint), out side, tol))
                    return true; 
            foreach (var other_loop in this.InnerLoops)
                foreach (var other_segment in other_loop)
                    if (other.IsNeighbour(new LineSegment3D(other_segment.StartPoint, other_segment.EndPoint), out side, tol))
                        return true;
            return false;
        }

        public string GetVertexKey()
        {
            // Lists the start vertex of every segment, outer loop first, each followed by a
            // semicolon.
            string key = "SPK;";
            foreach (var seg in this.OuterLoop) key += seg.StartPoint.ToString() + ";";
            foreach (var loop in this.InnerLoops)
                foreach (var seg in loop) key += seg.StartPoint.ToString() + ";";
            return key;
        }

        /// <summary>
        /// Replaces this region's loops with the union of both regions, using the same normal. The
        /// first resulting polygon becomes the clockwise outer loop and the rest become
        /// counterclockwise holes. The other region is left unchanged, while this region's vertex
        /// key changes.
        /// </summary>
        public void ConnectTo(Region3D other, double collinearTolerance)
        {
            var polys1 = ToPolygons();
            var polys2 = other.ToPolygons();
            var newPolys = Polygon3D.Union(polys1, polys2, Normal);

            OuterLoop = Loop3D.Create(newPolys.First().GetPoints(), collinearTolerance, Orientation.Clockwise);
            InnerLoops = newPolys.Skip(1).Select(x => Loop3D.Create(x.GetPoints(), collinearTolerance, Orientation.CounterClockwise)).ToList();
        }

        private List<Polygon3D> ToPolygons()
        {
            var result = new List<Polygon3D>();
            result.Add(OuterLoop.ToPolygon());
            foreach (var loop in InnerLoops)
            {
                result.Add(loop.ToPolygon());
            }
            return result;
        }

        /// <summary>
        /// Lazily yields the outer segments, then each hole's segments.
        /// </summary>
        public IEnumerable<LineSegment3D> GetSegments()
        {
            foreach (var segment in OuterLoop)
            {
                yield return segment;
            }

            foreach (var loop in InnerLoops)
            {
                foreach (var segment in loop)
                {
                    yield return segment;
                }
            }
        }

        /// <summary>
        /// Hole geometry is not compared, only the hole count, so equal outlines with differently
        /// placed holes count as equal.
        /// </summary>
        public bool Equals(Region3D other, double pointTolerance)
        {
            if (other == null) return false;
            if (other == this) return true;
            
            if (!this.Normal.Equals(other.Normal, pointTolerance)) return false;
            if (this.InnerLoops.Count != other.InnerLoops.Count) return false;
            if (!this.OuterLoop.Equals(other.OuterLoop,pointTolerance)) return false;
           
            return true;
        }

        public Region3D Transformed(Matrix3D mtx)
        {
            // The normal is transformed along with the loops; this region is unchanged.
            var result = new Region3D
                            {
                                OuterLoop = this.OuterLoop.Transformed(mtx),
                                InnerLoops = this.InnerLoops.Select(l => l.Transformed(mtx)).ToList(),
                                Normal = this.Normal.Transformed(mtx)
                            };

            return result;
        }

        public Region3D Copy()
        {
            var result = new Region3D();
            // Loops are copied, while the normal is reassigned.
            result.OuterLoop = this.OuterLoop.Copy();
            result.InnerLoops = this.InnerLoops.Select(l => l.Copy()).ToList();
            result.Normal = this.Normal;

            return result;
        }


        /// <summary>
        /// Yields every start index in the other outer loop where reading cyclically matches this
        /// loop's lengths within tolerance and its turn angles within 1e-6. Only outer loops are
        /// compared, and differing segment counts yield nothing. Example: two equal squares match
        /// at indices 0, 1, 2 and 3.
        /// </summary>
        public IEnumerable<int> FindSimilarStartIndices(Region3D other, double tolerance)
        {
            int otherSegmentCount = other.OuterLoop.Count;
            if (this.OuterLoop.Count != otherSegmentCount)
            {
                yield break;
            }

            // get my topology
            (List<Millimeter> myLengthValues, List<Radian> myAngleValues)
                = GetTopology(this);

            // get other topology
            (List<Millimeter> otherLengthValues, List<Radian> otherAngleValues)
                = GetTopology(other);


            // Candidates are indices whose length matches this loop's first length; each search
            // resumes after the previous hit until FindIndex returns -1.
            var startLength = myLengthValues[0];
            int index = -1;
            do
            {
                index = otherLengthValues.FindIndex(index + 1, length => Millimeter.AreEqual(length, startLength, tolerance));

                if (index != -1)
                {
                    // A cyclic shift: index 2 of [a,b,c,d] gives [c,d,a,b].
                    var shiftedLengths = otherLengthValues.Skip(index).Concat(otherLengthValues.Take(index));
                    if (myLengthValues.SequenceEqual(shiftedLengths, new MillimeterComparer(tolerance)))
                    {
                        var shiftedAngles = otherAngleValues.Skip(index).Concat(otherAngleValues.Take(index));
                        // The angle tolerance is fixed, independent of the tolerance argument.
                        if (myAngleValues.SequenceEqual(shiftedAngles, new RadianComparer(0.000001)))
                        {
                            yield return index;
                        }
                    }
                }

            } while (index != -1);
        }

        /// <summary>
        /// For each segment, records its length and the signed angle to the next segment's
        /// direction about the normal, with the last segment paired with the first. The angles
        /// separate shapes with equal sides, such as a square and a rhombus.
        /// </summary>
        private static (List<Millimeter>, List<Radian>) GetTopology(Region3D region)
        {
            var lengthValues = new List<Millimeter>();
            var angleValues = new List<Radian>();
            var outerLoop = region.OuterLoop;

            // get topology
            for (int i = 0; i < outerLoop.Count; i++)
            {
                var segment = outerLoop[i];
                var nextSegment = outerLoop[(i + 1) % outerLoop.Count];

                // Lengths pass through Centimeter.ToMillimeter, so the similarity tolerance is
                // compared against the converted values.
                lengthValues.Add(Centimeter.ToMillimeter(segment.StartPoint.DistanceTo(segment.EndPoint)));

                var angleRadians = segment.Direction.SignedAngleTo(nextSegment.Direction, region.Normal);
                angleValues.Add(new Radian(angleRadians));
            }

            return (lengthValues, angleValues);

        }

    }
}
