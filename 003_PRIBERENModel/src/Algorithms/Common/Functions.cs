/*
 * Geometry helpers for the CommonMap graph. They cover plane tests and construction from nodes or
 * points, collinearity tests, a brute-force search for the three points that give the best-fitting
 * plane, and an exact comparison of arcs used when CommonMap deduplicates arc edges. The node
 * overloads convert coordinates to Point3D or Vector3D and call the point versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Algorithms.Common
{
    public static class Functions
    {
        public static bool IsInPlane(Plane plane, CommonNode node, double tolerancePointInPlane)
        {
            var point = new Point3D(node.X, node.Y, node.Z);
            return IsInPlane(plane, in point, tolerancePointInPlane);
        }

        public static bool IsInPlane(Plane plane, in Point3D point, double tolerancePointInPlane)
        {
            // Uses the unsigned distance, so points on either side of the plane count the same;
            // the bound is inclusive.
            return plane.AbsoluteDistanceTo(point) <= tolerancePointInPlane;
        }

        public static Plane CreatePlane(CommonNode node, CommonNode neighbourNode1, CommonNode neighbourNode2)
        {
            var p0 = new Point3D(node.X, node.Y, node.Z);
            var p1 = new Point3D(neighbourNode1.X, neighbourNode1.Y, neighbourNode1.Z);
            var p2 = new Point3D(neighbourNode2.X, neighbourNode2.Y, neighbourNode2.Z);

            return CreatePlane(p0, p1, p2);
        }

        public static Plane CreatePlane(Point3D p0, Point3D p1, Point3D p2)
        {            
            // Collinear points cannot define a plane, so the method returns null, and callers must
            // handle null.
            if (Helper.AreCollinear(p0, p1, p2))
                return null;

            var plane = Plane.FromPoints(p0, p1, p2);
            if (plane == null)
                return null;

            //Assure, that normal vector points to one side...
            bool normalVectorPointsToTheWrongSide = false;
            // The first non-zero component of the normal, checked in the order X, Y, Z, decides:
            // if it is negative, the normal is flipped. A normal (0, -1, 0) has X zero and Y
            // negative, so it becomes (0, 1, 0). The same three points thus give one orientation
            // whatever their order.
            if (plane.Normal.X != 0.0)
                normalVectorPointsToTheWrongSide = plane.Normal.X < 0.0;
            else if (plane.Normal.Y != 0.0)
                normalVectorPointsToTheWrongSide = plane.Normal.Y < 0.0;
            else
                normalVectorPointsToTheWrongSide = plane.Normal.Z < 0.0;

            //if normal vector points to the wrong side, invert it
            if (normalVectorPointsToTheWrongSide)
                plane = new Plane(plane.RootPoint, plane.Normal.Negated().AsUnitVector());

            return plane;
        }

        public static bool IsCollinear(CommonNode node, CommonNode neighbour1, CommonNode neighbour2, double toleranceCollinearity)
        {            
            // The length of the cross product is twice the triangle's area, so the tolerance
            // scales with segment lengths: vectors (1, 0, 0) and (0, 0.001, 0) give 0.001.
            var vec0 = new Vector3D(node.X, node.Y, node.Z);
            var vec1 = new Vector3D(neighbour1.X, neighbour1.Y, neighbour1.Z);
            var vec2 = new Vector3D(neighbour2.X, neighbour2.Y, neighbour2.Z);

            var v01 = vec1 - vec0;
            var v02 = vec2 - vec0;

            var crossProd = v01.VectorProduct(v02);
            return crossProd.Length <= toleranceCollinearity;
        }

        public static bool IsCollinear(Point3D p0, Point3D p1, Point3D p2, in double toleranceCollinearity)
        {
            var v01 = p1 - p0;
            // Using p1 to p2 instead of p0 to p2 gives the same cross product, since v01 x (v02 -
            // v01) = v01 x v02, so both overloads agree.
            var v12 = p2 - p1;

            var crossProd = v01.VectorProduct(v12);
            return crossProd.Length <= toleranceCollinearity;
        }

        /// <summary>
        /// Tries every triple of non-collinear points with idx0 &lt; idx1 &lt; idx2, builds its
        /// plane and sums the distances of all other points to it. The triple with the smallest sum
        /// wins; on a tie the earliest one in loop order stays, because the comparison is strict.
        /// With four points there are four triples, each measured against the one remaining point.
        /// The indices follow the collection's enumeration order, and maxDistance is the largest
        /// distance among the points outside the winning triple.
        /// </summary>
        public static IList<int> GetPointsForBestPlane(in ICollection<Point3D> points, out double maxDistance, in double toleranceCollinearity = 1E-10)
        {
            if (points == null)
                throw new ArgumentNullException();

            // Fewer than three points give null and a maxDistance of 0 rather than an exception.
            if (points.Count < 3)
            {
                maxDistance = 0.0;
                return null;
            }

            var allPossiblePlanes = new List<PlaneDistanceInfo>();
            for (int idx0 = 0; idx0 < points.Count; idx0++)
            {
                for (int idx1 = idx0 + 1; idx1 < points.Count; idx1++)
                {
                    for (int idx2 = idx1 + 1; idx2 < points.Count; idx2++)
                    {
                        // ElementAt walks a collection that is not a list from its start, so each
                        // lookup costs up to n steps on top of the cubic loop.
                        var p0 = points.ElementAt(idx0);
                        var p1 = points.ElementAt(idx1);
                        var p2 = points.ElementAt(idx2);

                        if (IsCollinear(p0, p1, p2, in toleranceCollinearity))
                            continue;

                        var plane = Plane.FromPoints(p0, p1, p2);

                        var indicesToDelete = new List<int>(3) { idx0, idx1, idx2 };
                        double sumDistances = MeasureDistances(in plane, in points, in indicesToDelete, out var maxDis);

                        allPossiblePlanes.Add(new PlaneDistanceInfo(in sumDistances, in maxDis, in idx0, in idx1, in idx2));
                    }
                }
            }

            double minDistance = double.MaxValue;
            PlaneDistanceInfo planeInfoHavingMinDistance = null;
            foreach (var planeDistanceInfo in allPossiblePlanes)
            {
                if (planeDistanceInfo.SumDistances < minDistance)
                {
                    minDistance = planeDistanceInfo.SumDistances;
                    planeInfoHavingMinDistance = planeDistanceInfo;
                }
            }

            // Reached when every triple was skipped as collinear.
            if (planeInfoHavingMinDistance == null)
                throw new InvalidOperationException($"Could not find best points for plane. Maybe there are only collinear points.");

            maxDistance = planeInfoHavingMinDistance.MaxDistance;
            return new List<int>() { planeInfoHavingMinDistance.Idx0, planeInfoHavingMinDistance.Idx1, planeInfoHavingMinDistance.Idx2 };
        }

        private static double MeasureDistances(in Plane plane, in ICollection<Point3D> points, in List<int> excludeIndices, out double maxDistance)
        {
            double sumDistances = 0.0;
            maxDistance = 0.0;

            for (int i = 0; i < points.Count; i++)
            {
                // The three points that define the plane are left out of the sum and the maximum.
                if (excludeIndices.Contains(i))
                    continue;

                double distance = plane.AbsoluteDistanceTo(points.ElementAt(i));
                sumDistances += distance;
                if (distance > maxDistance)
                    maxDistance = distance;
            }

            return sumDistances;
        }        

        internal static bool EdgeEqualsArc(CommonEdge edge, Arc3D arc)
        {
            // Compares each arc property with that type's own Equals and stops at the first
            // difference; the radius is compared as exact double equality. Line edges never have
            // Arc3D set, which is why CommonMap checks the edge type before calling this.
            var arc0 = edge.Arc3D;
            if (!arc0.Radius.Equals(arc.Radius))
                return false;

            if (!arc0.MiddlePoint.Equals(arc.MiddlePoint))
                return false;

            if (!arc0.Reference.Equals(arc.Reference))
                return false;

            if (!arc0.Normal.Equals(arc.Normal))
                return false;

            if (!arc0.Center.Equals(arc.Center))
                return false;

            if (!arc0.Bulge.Equals(arc.Bulge))
                return false;

            if (!arc0.EndPoint.Equals(arc.EndPoint))
                return false;

            if (!arc0.StartPoint.Equals(arc.StartPoint))
                return false;

            return true;
        }

        /// <summary>
        /// Result of testing one triple in GetPointsForBestPlane: the sum and the maximum of the
        /// distances, and the three point indices.
        /// </summary>
        private class PlaneDistanceInfo
        {
            public PlaneDistanceInfo(in double sumDistances, in double maxDistance, in int idx0, in int idx1, in int idx2)
            {
                SumDistances = sumDistances;
                MaxDistance = maxDistance;
                Idx0 = idx0;
                Idx1 = idx1;
                Idx2 = idx2;
            }

            public readonly double SumDistances;
            public readonly double MaxDistance;
            public readonly int Idx0;
            public readonly int Idx1;
            public readonly int Idx2;
        }
    }
}
