/*
 * Geometry helpers for planar regions, segments, axes and surfaces: shape and orientation tests,
 * line and plane intersections, building frame matrices, trimming loops in 2D, finding corners,
 * and mapping an edge of one surface onto the matching edge of a similar surface. Edge matching
 * works through positions in a region's outer loop. FindIndex turns an axis into a segment index,
 * with the loop count meaning no match. FindSimilarStartIndices or GetSegmentOffset gives the
 * index shift between two surfaces, and the result is read from the target loop at the shifted,
 * wrapped index. The class holds only two constants, and calls that take no tolerance argument
 * compare within 1e-6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
    using System.Runtime.CompilerServices;

    public static class Helper
    {
        /// <summary>
        /// Absolute tolerance for calls without a tolerance argument, used alike for point
        /// distances, dot products and angles.
        /// </summary>
        private const double _DefaultTolerance = 0.000001;
        /// <summary>
        /// Ninety degrees in radians, the angle IsRectangle expects between the first two edges.
        /// </summary>
        private const double _RightAngle = Math.PI / 2;

        /// <summary>
        /// True only for a four-edge outer loop whose opposite edges are parallel and whose first
        /// two edges meet at a right angle within 1e-6 rad; inner loops are not checked. Once
        /// opposite sides are parallel, one right angle makes all four right, so only the angle
        /// between edges 0 and 1 is measured. A null region gives false.
        /// </summary>
        public static bool IsRectangle(this Region3D region)
        {
            if (region == null)
                return false;
            var outerLoop = region.OuterLoop;
            if (outerLoop.Count != 4)
                return false;
            if (!outerLoop[0].Direction.IsParallel(outerLoop[2].Direction, _DefaultTolerance))
                return false;
            if (!outerLoop[1].Direction.IsParallel(outerLoop[3].Direction, _DefaultTolerance))
                return false;
            var firstDir = outerLoop[0].Direction.AsVector();
            var secondDir = outerLoop[1].Direction.AsVector();
            var angle = firstDir.AngleTo(secondDir);
            if (Math.Abs(angle - _RightAngle) < _DefaultTolerance)
                return true;
            return false;
        }

        /// <summary>
        /// Picks the reference point on a segment for an alignment: LEFT gives the end with the
        /// smaller X, RIGHT the end with the larger X, and NONE and BOTH the midpoint. Any other
        /// value throws. For (4,0)→(1,0), LEFT returns (1,0) and RIGHT returns (4,0).
        /// </summary>
        public static Point2D GetPoint(LineSegment2D line, GlassAlignment alignment)
        {
            if (line == null)
                throw new Exception("no line");
            switch (alignment)
            {
                case GlassAlignment.LEFT:
                    return GetLeftPoint(line);
                case GlassAlignment.RIGHT:
                    return GetRightPoint(line);
                case GlassAlignment.NONE:
                case GlassAlignment.BOTH:
                    return line.MiddlePoint;
                default:
                    throw new Exception("Unexpected alignment value");
            }
        }

        /// <summary>
        /// When both ends have equal X, the end point is returned.
        /// </summary>
        private static Point2D GetLeftPoint(LineSegment2D line)
        {
            return line.StartPoint.X < line.EndPoint.X ? line.StartPoint : line.EndPoint;
        }

        /// <summary>
        /// When both ends have equal X, the start point is returned, so on a vertical segment LEFT
        /// and RIGHT give different ends.
        /// </summary>
        private static Point2D GetRightPoint(LineSegment2D line)
        {
            return line.EndPoint.X > line.StartPoint.X ? line.EndPoint : line.StartPoint;
        }

        /// <summary>
        /// Returns orientation centered at the middle of directional axis.
        /// </summary>
        public static Matrix2D GetCenterOrientation(ISegment2D Xdir)
        {
            // The Y axis is the X direction turned +90° as (−y, x), which gives a right-handed
            // frame. For example, the segment (0,0)→(4,0) gives origin (2,0), X (1,0) and Y (0,1).
            var Xdir0 = Xdir.StartPoint.VectorTo(Xdir.EndPoint).Normalized();
            return Matrix2D.ToCoordinateSystem(Point2D.Middle(Xdir.StartPoint, Xdir.EndPoint), Xdir0,
                new Vector2D(-Xdir0.Y, Xdir0.X));
        }

        /// <summary>
        /// Coincident points count as collinear. Otherwise the cross product of p1−p0 and p2−p0
        /// must equal the null vector, checked through Equals without a tolerance argument.
        /// </summary>
        public static bool AreCollinear(Point3D p0, Point3D p1, Point3D p2)
        {
            if (p0.Equals(p1) && p0.Equals(p2))
                return true;
            var v1 = p1 - p0;
            var v2 = p2 - p0;

            if (v1.VectorProduct(v2).Equals(Vector3D.Null))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the plane through the first cyclic triple of consecutive points that is not
        /// collinear within the tolerance. It returns null when fewer than three points are given
        /// or every triple is collinear, and a negative tolerance throws. For [A,B,C,D] with A, B
        /// and C on one line, ABC is tried first and BCD then gives the plane.
        /// </summary>
        public static Plane PlaneFromPoints(in Point3D[] points, in double toleranceCollinearity)
        {
            if (points == null || points.Length < 3) return null;
            if (toleranceCollinearity < 0.0)
                throw new ArgumentException();

            for (var i = 0; i < points.Length; i++)
            {
                // The indices wrap, so the last two iterations reuse the first points; with four
                // points, i=3 uses indices 3, 0 and 1.
                var i0 = i % points.Length;
                var i1 = (i + 1) % points.Length;
                var i2 = (i + 2) % points.Length;

                var a = points[i0];
                var b = points[i1];
                var c = points[i2];

                if (!Functions.IsCollinear(a, b, c, toleranceCollinearity))
                    return Plane.FromPoints(a, b, c);
            }

            return null;
        }

        public static Point3D GetSplitPoint(Axis ax, Plane plane)
        {
            return ax.AsLineSegment().GetIntersectionPoint(plane);
        }

        /// <returns>Point3D.Null if find nothing.</returns>
        public static Point3D LinePlaneIntersection(Point3D linePoint, UnitVector3D lineDirection, Plane plane)
        {
            var planeNormal = plane.Normal.AsUnitVector();
            // A line nearly parallel to the plane (|d·n| ≤ 1e-6) has no single crossing point.
            if (Math.Abs(lineDirection.ScalarProduct(planeNormal)) <= _DefaultTolerance)
                return Point3D.Null;
            // Solves n·(L0 + u·d − P0) = 0 for u. For example, a line through (0,0,0) along
            // (0,0,1) and a plane through (0,0,5) with normal (0,0,1) give u = 5 and the point
            // (0,0,5). The point may lie anywhere on the infinite line.
            var u = planeNormal.AsVector().ScalarProduct(plane.RootPoint - linePoint) /
                    planeNormal.ScalarProduct(lineDirection);
            return linePoint.Moved(lineDirection * u);
        }

        /// <returns>Point3D.Null if find nothing.</returns>
        public static Point3D LineLineIntersection(Point3D linePoint1, UnitVector3D lineDirection1, Point3D linePoint2, UnitVector3D lineDirection2)
        {
            // Parallel lines are detected by comparing the cross product of the two directions
            // with UnitVector3D.Invalid.
            if (lineDirection1.VectorProduct(lineDirection2).Equals(UnitVector3D.Invalid, _DefaultTolerance))
                return Point3D.Null; //paralel, no intersection or all intersection
            // Two non-parallel lines meet only if both lie in the plane through linePoint1 spanned
            // by their directions; skew lines fail the distance check below.
            var linesPlane = new Plane(linePoint1, lineDirection1.VectorProduct(lineDirection2));
            //check whether the second point lies on the plane
            if (linesPlane.AbsoluteDistanceTo(linePoint2) > _DefaultTolerance)
                return Point3D.Null; //no intersection.
            // The frame has Y along the first line and Z along the plane normal, which puts both
            // lines in its Z = 0 plane. The casts to 2D therefore drop only a zero coordinate, and
            // the 2D solver can be reused.
            var matrix = Matrix3D.ToCoordinateSystem(linesPlane.RootPoint,
                lineDirection1.AsVector().VectorProduct(linesPlane.Normal), lineDirection1.AsVector(),
                linesPlane.Normal);
            var xAxis1 = (Vector2D)lineDirection1.AsVector().Transformed(matrix);
            var xAxis2 = (Vector2D)lineDirection2.AsVector().Transformed(matrix);
            var point1Trans = (Point2D)linePoint1.Transformed(matrix);
            var point2Trans = (Point2D)linePoint2.Transformed(matrix);
            Point2D result = LineLineIntersection(point1Trans, xAxis1, point2Trans, xAxis2);
            //transform the result back with the inverted matrix
            matrix.Invert();
            Point3D resultPointIn3D = (Point3D)result;
            resultPointIn3D = resultPointIn3D.Transformed(matrix);
            return resultPointIn3D;
        }

        /// <summary>
        /// Solves p1 + t1·dir1 = p2 + t2·dir2 for t1 by Cramer's rule, then evaluates the first
        /// line at t1; the directions need not be unit length. Parallel directions make the
        /// denominator zero, so callers must exclude them, as the 3D overload does. Example:
        /// p1=(0,0), dir1=(1,0), p2=(2,−1), dir2=(0,1) gives t1 = 2/1 and the point (2,0).
        /// </summary>
        public static Point2D LineLineIntersection(Point2D p1, Vector2D dir1, Point2D p2, Vector2D dir2)
        {
            // dir - direction of intersecting line

            double t1 = (dir2.X * (p1.Y - p2.Y) - dir2.Y * (p1.X - p2.X)) / (dir2.Y * dir1.X - dir2.X * dir1.Y);

            var pX = p1.X + t1 * dir1.X;
            var pY = p1.Y + t1 * dir1.Y;

            return new Point2D(pX, pY);
        }

        public static ISegment2D Segment3DTo2D(Matrix3D mtx, ISegment3D segment3d)
        {
            // Works on a copy so the caller's segment is not moved by Transform. Only the
            // transformed end points are kept, cast to Point2D to build a straight 2D segment.
            var localSegment = segment3d.Copy();
            localSegment.Transform(mtx);
            return new LineSegment2D((Point2D)localSegment.StartPoint, (Point2D)localSegment.EndPoint);
        }

        /// <summary>
        /// Yields the outer loop first and then the inner loops in stored order; ApplyTrims relies
        /// on this order to line up its trim values.
        /// </summary>
        public static IEnumerable<Loop3D> GetLoops(Region3D geometry)
        {
            yield return geometry.OuterLoop;
            foreach (var loop in geometry.InnerLoops)
            {
                yield return loop;
            }
        }

        /// <summary>
        /// Flattens each loop into 2D with mtx, offsets it by CalculateOffset with that loop's trim
        /// values, and concatenates the results. trims is one flat list with one entry per segment,
        /// in GetLoops order. For example, an outer loop of 4 and an inner loop of 3 use
        /// trims[0..3] and trims[4..6]. A shorter list just hands fewer values to the later loops.
        /// </summary>
        public static List<ISegment2D> ApplyTrims(Matrix3D mtx, Region3D geometry, List<double> trims)
        {
            var actual = new List<ISegment2D>();
            var taken = 0;
            foreach (var loop in GetLoops(geometry))
            {
                var local2dSegments = loop
                    .Select(segment3D => Segment3DTo2D(mtx, segment3D))
                    .ToList();
                local2dSegments = OffsetCalculator.CalculateOffset(local2dSegments, trims.Skip(taken).Take(loop.Count).ToList(), true);
                taken += loop.Count;
                actual.AddRange(local2dSegments);
            }

            return actual;
        }

        /// <returns>Point3D.Null if find nothing.</returns>
        public static Point3D GetCommonPoint(ISegment3D first, ISegment3D second)
        {
            // End points are compared within 1e-6, and first's start is checked before its end.
            // The returned point is first's own point, so segments sharing both ends report
            // first.StartPoint.
            if (first.StartPoint.Equals(second.StartPoint, _DefaultTolerance) || first.StartPoint.Equals(second.EndPoint, _DefaultTolerance))
                return first.StartPoint;
            if (first.EndPoint.Equals(second.StartPoint, _DefaultTolerance) || first.EndPoint.Equals(second.EndPoint, _DefaultTolerance))
                return first.EndPoint;
            return Point3D.Null;
        }

        /// <summary>
        /// aynı hizadaysalar ve bir kısmı örtüşüyosa.
        /// </summary>
        internal static bool AreOverlapping(LineSegment3D first, LineSegment3D second)
        {
            // Collinearity is checked first, so OverlapWith is only asked about segments on one
            // line.
            if (!first.IsCollinearTo(second, _DefaultTolerance))
                return false;

            return first.OverlapWith(second, _DefaultTolerance);
        }

        /// <summary>
        /// find corners of target region, which will be removed by <see cref="Region3D.Overlap"/> method.
        /// </summary>
        public static IEnumerable<(LineSegment3D, LineSegment3D)> FindExternalCorners(ICollection<Region3D> regions)
        {
            // Because this method uses yield, these argument checks run only when enumeration
            // starts, not at the call.
            if (regions == null)
                throw new ArgumentNullException(nameof(regions));
            if (regions.Count <= 0)
                throw new ArgumentException($"at least one region is required");

            // With one region, each pair of consecutive outer-loop edges is a corner, and the last
            // edge pairs with the first.
            if (regions.Count == 1)
            {
                var geom = regions.First().OuterLoop;
                for (int i = 0; i < geom.Count; i++)
                {
                    var l1 = geom[i];
                    var l2 = geom[(i + 1) % geom.Count];
                    yield return (l1, l2);
                }

                yield break;
            }

            // With several regions, each distinct start vertex of any outer loop is a candidate
            // corner.
            var points = regions
                .SelectMany(GetStartPoints)
                .Distinct();
            foreach (var point in points)
            {
                // At each vertex, edges that lie along another collinear edge through the same
                // point are skipped as interior. The first two remaining edges form the corner,
                // and a vertex with fewer than two remaining edges yields nothing.
                var foundSegments = FindSegmentsAt(regions, point);
                LineSegment3D first = null;
                LineSegment3D second = null;
                foreach (var segment in foundSegments)
                {
                    if (IsInnerSegment(regions, segment, in point))
                        continue;

                    if (first == null)
                        first = segment;
                    else if (second == null)
                        second = segment;

                    if (first != null && second != null)
                    {
                        yield return (first, second);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Bounding boxes filter out regions cheaply before each outer-loop edge is tested for a
        /// start or end point within 1e-6 of the vertex.
        /// </summary>
        private static IEnumerable<LineSegment3D> FindSegmentsAt(IEnumerable<Region3D> regions, Point3D point)
        {
            foreach (var region in regions)
            {
                if (!region.BoundingBox3D.Contains(point))
                    continue;

                foreach (var segment in region.OuterLoop)
                {
                    if (!segment.StartPoint.Equals(point, _DefaultTolerance) &&
                        !segment.EndPoint.Equals(point, _DefaultTolerance))
                        continue;

                    yield return segment;
                }
            }
        }

        /// <summary>
        /// True when some other outer-loop segment, compared by reference so the source itself is
        /// skipped, is collinear with the source and contains the point. The vertex then lies on a
        /// straight run shared with that segment.
        /// </summary>
        private static bool IsInnerSegment(IEnumerable<Region3D> regions, LineSegment3D sourceSegment, in Point3D startOrEnd)
        {
            foreach (var region in regions)
            {
                if (!region.BoundingBox3D.Contains(startOrEnd))
                    continue;

                foreach (var segment in region.OuterLoop)
                {
                    if (ReferenceEquals(sourceSegment, segment))
                        continue;
                    if (!sourceSegment.IsCollinearTo(segment, _DefaultTolerance))
                        continue;
                    if (!segment.Contains(startOrEnd))
                        continue;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates orientation(transformation) where <paramref name="horizontal"/> has zero endY and positive endX.
        /// While <paramref name="vertical"/> is calculated accordingly.
        /// </summary>
        public static Matrix3D GetOrientation(LineSegment3D horizontal, LineSegment3D vertical)
        {
            // The two segments must share an end point and must not lie on one line, otherwise no
            // frame is defined.
            if (!horizontal.IsNeighbour(vertical, _DefaultTolerance))
                throw new ArgumentException("horizontal and vertical are not neighbours");
            if (horizontal.IsCollinearTo(vertical, _DefaultTolerance))
                throw new ArgumentException("horizontal and vertical are collinear");

            // Both axes point away from the shared vertex. For horizontal (0,0,0)→(1,0,0) and
            // vertical (0,0,0)→(0,1,0), xAxis is (1,0,0), yAxis = (0,1,0)×(1,0,0) = (0,0,−1), and
            // zAxis = yAxis×xAxis = (0,−1,0).
            var origin = GetConnectionVertex(horizontal, vertical);
            var xAxis = horizontal.StartPoint.Equals(origin) ? horizontal.Direction : horizontal.Direction.Negated();
            var yAxis = (vertical.StartPoint.Equals(origin))
                ? vertical.Direction.VectorProduct(xAxis)
                : vertical.Direction.Negated().VectorProduct(xAxis);
            var zAxis = yAxis.VectorProduct(xAxis);

            // zAxis goes in the second axis position and yAxis in the third.
            return new Matrix3D(origin, xAxis.AsVector(), zAxis.AsVector(), yAxis.AsVector());
        }

        /// <summary>
        /// Uses the same tolerant end-point matching as GetCommonPoint, but segments with no shared
        /// end throw instead of returning Point3D.Null.
        /// </summary>
        public static Point3D GetConnectionVertex(LineSegment3D first, LineSegment3D second)
        {
            if (first.StartPoint.Equals(second.StartPoint, _DefaultTolerance) || first.StartPoint.Equals(second.EndPoint, _DefaultTolerance))
                return first.StartPoint;
            if (first.EndPoint.Equals(second.StartPoint, _DefaultTolerance) || first.EndPoint.Equals(second.EndPoint, _DefaultTolerance))
                return first.EndPoint;
            throw new ArgumentException("Not connection point");
        }

        /// <summary>
        /// The first similar start index gives the target position of source segment 0, and adding
        /// the axis's index in the source loop then wrapping gives the target segment. For example,
        /// start 2, axis index 1 and four segments give target segment 3. The new axis keeps the
        /// source axis's direction relative to its segment and takes the target normal.
        /// </summary>
        public static Axis GetCorrespondingAxis(IPlanarSurface sourceSurface, Axis sourceAxis, IPlanarSurface targetSurface, double tolerance)
        {
            if (!sourceSurface.IsSimilarTo(targetSurface, tolerance))
                throw new InvalidOperationException("Surfaces are not comparable");

            var sourceStart = sourceSurface.Geometry.FindSimilarStartIndices(targetSurface.Geometry, tolerance).First();
            var itemsTaken = FindIndex(sourceSurface.Geometry, sourceAxis);

            // FindIndex returns the segment count when no segment matches.
            if (itemsTaken == sourceSurface.Geometry.OuterLoop.Count)
                throw new InvalidOperationException("sourceAxis is not a part of sourceSurface");

            var matchedIndex = (sourceStart + itemsTaken) % targetSurface.Geometry.OuterLoop.Count;
            var sameStartSegment = targetSurface.Geometry.OuterLoop[matchedIndex];

            // If the axis starts where its source segment starts, the target segment is used as
            // stored; otherwise it is reversed.
            if (sourceSurface.Geometry.OuterLoop[itemsTaken].StartPoint.Equals(sourceAxis.Start, tolerance))
                return new Axis(sameStartSegment.StartPoint, sameStartSegment.EndPoint, targetSurface.Normal);
            return new Axis(sameStartSegment.EndPoint, sameStartSegment.StartPoint, targetSurface.Normal);
        }

        public static int FindIndex(Region3D region, Axis axis)
        {
            // Counts the segments before the first one geometrically equal to the axis within
            // 1e-6. The result is that segment's index, or OuterLoop.Count if none matches.
            return region.OuterLoop.TakeWhile(s => !s.GeometryEquals(axis.AsLineSegment(), _DefaultTolerance)).Count();
        }

        public static bool AreAxesMatching(Region3D sourceRegion, Axis sourceAxis, Region3D targetRegion,
            Axis targetAxis, double tolerance)
        {
            var segmentCount = sourceRegion.OuterLoop.Count;
            if (segmentCount != sourceRegion.OuterLoop.Count)
                return false;

            var baseIndex = FindIndex(sourceRegion, sourceAxis);
            if (baseIndex == segmentCount)
                return false;

            var targetIndex = FindIndex(targetRegion, targetAxis);

            if (targetIndex == segmentCount)
                return false;

            // Each similar start index shifted by the source axis index is a target position the
            // source axis can map to. For example, starts {0,2}, baseIndex 1 and four segments
            // give {1,3}, so a target axis at index 3 matches.
            var allMatchIndices = sourceRegion.FindSimilarStartIndices(targetRegion, tolerance)
                .Select(i => (i + baseIndex) % segmentCount).ToList();

            return allMatchIndices.Contains(targetIndex);
        }

        public static bool AreAxesMatching(ElementSurface baseSurface, Axis baseAxis, ElementSurface targetSurface, Axis targetAxis, double tolerance, bool ignoreNormal = false)
        {
            // Tries each transformation that takes the base surface onto the target, and reports
            // whether any of them carries baseAxis onto targetAxis within tolerance.
            foreach (var (matrix, _, _) in baseSurface.CalculateTransformationTo(targetSurface, tolerance))
            {
                if (baseAxis.Transformed(matrix).IsEqualTo(targetAxis, true, ignoreNormal, tolerance))
                    return true;
            }

            return false;
        }

        public static Matrix3D AlignSurfaces(IPlanarSurface sourceSurface, Axis sourceBaseAxis,
            IPlanarSurface targetSurface, Axis targetBaseAxis, double tolerance)
        {
            // Without a target axis, the one matching sourceBaseAxis is derived.
            if (targetBaseAxis == null)
                targetBaseAxis = GetCorrespondingAxis(sourceSurface, sourceBaseAxis, targetSurface, tolerance);

            var sourceSegmentCount = sourceSurface.Geometry.OuterLoop.Count;
            var sourceTargetSegmentCount = GetSegmentOffset(sourceSurface, sourceBaseAxis, targetSurface, targetBaseAxis);

            // C#'s % keeps the sign of the left operand, so the offset can be negative; adding the
            // count first brings it into 0..count−1. For example, source index 3, target index 0
            // and four segments give −3, which becomes 1.
            sourceTargetSegmentCount = (sourceTargetSegmentCount + sourceSegmentCount) % sourceSegmentCount;
            // Source segment 0 and its counterpart at the offset in the target loop define the two
            // frames, both anchored at their start points.
            var firstSegment = sourceSurface.Geometry.OuterLoop[0];
            var moveTargetSegment = targetSurface.Geometry.OuterLoop[sourceTargetSegmentCount];

            return GetOrientation(firstSegment, sourceSurface.Normal, true, moveTargetSegment,
                targetSurface.Normal, true);
        }

        /// <summary>
        /// Builds a frame for each segment: origin at the chosen end, X along the segment away from
        /// that end, Z the given normal, and Y = Z×X. It returns the target frame multiplied by the
        /// inverse of the source frame.
        /// </summary>
        public static Matrix3D GetOrientation(ISegment3D baseSegment, UnitVector3D baseNormal, bool baseStartOrEnd,
            ISegment3D targetSegment, UnitVector3D targetNormal, bool targetStartOrEnd)
        {
            Point3D sourceOrigin = baseStartOrEnd ? baseSegment.StartPoint : baseSegment.EndPoint;
            UnitVector3D sourceBase = baseSegment.StartPoint.VectorTo(baseSegment.EndPoint).AsUnitVector();

            sourceBase = baseStartOrEnd ? sourceBase : sourceBase.Negated();
            UnitVector3D sourceNormal = baseNormal;
            UnitVector3D sourceY = sourceNormal.VectorProduct(sourceBase);
            // X is rebuilt as Y×Z so it is perpendicular to the normal even when the segment is
            // not exactly in the plane.
            sourceBase = sourceY.VectorProduct(sourceNormal);

            var sourceMatrix = new Matrix3D(sourceOrigin, sourceBase.AsVector(), sourceY.AsVector(), sourceNormal.AsVector());
            Point3D targetPoint = targetStartOrEnd ? targetSegment.StartPoint : targetSegment.EndPoint;
            UnitVector3D target_X = targetSegment.StartPoint.VectorTo(targetSegment.EndPoint).AsUnitVector();

            target_X = targetStartOrEnd ? target_X : target_X.Negated();
            UnitVector3D target_Z = targetNormal;
            UnitVector3D target_Y = target_Z.VectorProduct(target_X);
            target_X = target_Y.VectorProduct(target_Z);

            var revRotateMatrix = new Matrix3D(targetPoint, target_X.AsVector(), target_Y.AsVector(), target_Z.AsVector());
            return revRotateMatrix * sourceMatrix.Inverted();
        }

        public static Axis FindCorrespondingAxis(IPlanarSurface sourceSurface, Axis sourceBaseAxis,
            Axis sourceOtherAxis, IPlanarSurface targetSurface, Axis targetBaseAxis)
        {
            // Uses the loop offset between the two base axes to find the target segment at the
            // same position as sourceOtherAxis. For example, offset −1, other index 0 and four
            // segments give target index 3. The returned axis follows the target segment's stored
            // direction and the target normal.
            var sourceSegmentCount = sourceSurface.Geometry.OuterLoop.Count;
            var sourceTargetSegmentCount = GetSegmentOffset(sourceSurface, sourceBaseAxis, targetSurface, targetBaseAxis);

            var sourceOtherIndex = FindIndex(sourceSurface.Geometry, sourceOtherAxis);
            var targetOtherIndex =
                (sourceOtherIndex + sourceTargetSegmentCount + sourceSegmentCount) % sourceSegmentCount;

            var targetOtherSegment = targetSurface.Geometry.OuterLoop[targetOtherIndex];
            return new Axis(targetOtherSegment.StartPoint, targetOtherSegment.EndPoint, targetSurface.Normal);
        }

        public static Axis FindCorrespondingAxis(ElementSurface baseSurface, Axis baseFirst, Axis baseSecond, ElementSurface targetSurface, Axis targetAxis, double tolerance, bool ignoreNormal = false)
        {
            // Returns baseSecond moved by the first transformation that carries baseFirst onto
            // targetAxis, or null if no transformation does.
            foreach (var (matrix, _, _) in baseSurface.CalculateTransformationTo(targetSurface, tolerance))
            {
                if (baseFirst.Transformed(matrix).IsEqualTo(targetAxis, true, ignoreNormal, tolerance))
                    return baseSecond.Transformed(matrix);
            }

            return null;
        }

        private static int GetSegmentOffset(IPlanarSurface sourceSurface, Axis sourceBaseAxis, IPlanarSurface targetSurface,
            Axis targetBaseAxis)
        {
            // The result is the target index minus the source index, reduced by the source count.
            // It can be negative, so callers add the count before using it as an index.
            var sourceSegmentCount = sourceSurface.Geometry.OuterLoop.Count;

            var sourceIndex = FindIndex(sourceSurface.Geometry, sourceBaseAxis);
            var targetIndex = FindIndex(targetSurface.Geometry, targetBaseAxis);
            return (targetIndex - sourceIndex) % sourceSegmentCount;
        }

        public static Region3D CombineRegions(IEnumerable<Region3D> regions)
        {
            // Merges into a copy of the first region by repeatedly attaching any remaining region
            // that neighbours the growing result and shares its normal within 1e-6. It returns
            // null as soon as no remaining region touches the result or a normal differs. An empty
            // sequence makes First throw.
            var all = new List<Region3D>(regions);
            var first = all.First().Copy();
            all.RemoveAt(0);
            while (all.Count > 0)
            {
                Region3D neighbour = null;
                foreach (var r in all)
                {
                    if (first.IsNeighbour(r, _DefaultTolerance))
                    {
                        neighbour = r;
                        break;
                    }
                }

                //no numerical calculation error here, result must be the same or null 
                if (neighbour == null)
                    return null;

                if (!first.Normal.Equals(neighbour.Normal, _DefaultTolerance))
                    return null;

                first.ConnectTo(neighbour, _DefaultTolerance);
                all.Remove(neighbour);
            }

            return first;
        }

        public static bool HasAmbiguousTransformation(IPlanarSurface first, IPlanarSurface second, double tolerance)
        {
            // More than one similar start index means the second surface can be matched onto the
            // first in several rotations.
            return first.Geometry.FindSimilarStartIndices(second.Geometry, tolerance).Skip(1).Any();
        }

        public static bool SegmentEquals(Axis first, Axis second)
        {
            return SegmentEquals(first, second, _DefaultTolerance);
        }

        public static bool SegmentEquals(Axis first, Axis second, double tolerance)
        {
            return first.AsLineSegment().GeometryEquals(second.AsLineSegment(), tolerance);
        }

        /// <summary>
        /// For unit vectors the dot product is the cosine of the angle, so this accepts angles
        /// within about 1e-6 rad of 90°.
        /// </summary>
        public static bool AreOrthogonal(UnitVector3D first, UnitVector3D second) => Math.Abs(first.ScalarProduct(second)) <= _DefaultTolerance;

        /// <summary>
        /// Assuming point x increase to the right and y decrease to the bottom. This method returns orientation of nodes.
        /// </summary>
        public static Orientation GetOrientation(MaterialRegion region)
        {
            var nodes = region.ToList();
            var nodeCount = nodes.Count;
            double inner = 0.0;

            // Sums (y2−y1)(x2+x1) over the closed polygon of node start points, which equals twice
            // its signed area, so a positive sum means counterclockwise. For the square
            // (0,0),(1,0),(1,1),(0,1) the sum is 2, so it is counterclockwise. A zero sum,
            // including an empty region, returns Clockwise.
            for (int i = 0; i < nodeCount; i++)
            {
                var p1 = nodes[i].StartPoint;
                var p2 = nodes[(i + 1) % nodeCount].StartPoint; //next of i
                var x1 = p1.X;
                var y1 = p1.Y;
                var x2 = p2.X;
                var y2 = p2.Y;
                inner += ((y2 - y1) * (x2 + x1));
            }

            if (inner > 0.0)
                return Orientation.CounterClockwise;
            return Orientation.Clockwise;
        }

        internal static IEnumerable<Point3D> GetStartPoints(Region3D r)
        {
            // Gives one start point per outer-loop segment, which lists each vertex of a closed
            // loop once; FindExternalCorners uses these as candidate corners.
            return r.OuterLoop.Select(segment => segment.StartPoint);
        }
    }
}
