/*
 * Plane-geometry helpers for LogiKal contours and segments. CheckAndMergeContour turns each
 * contour's line and arc segments into bulge vertices. It then unions them with Main.gRegionUnion
 * into one region and rejects a result that intersects itself. Finally it turns the region back
 * into segments. The other methods compute a polar point, a direction angle in [0, 2π), the point
 * nearest to a reference point, and a segment list rotated to start at the origin.
 */
using DalreLor;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.LogiKal.Utils
{
    internal static class Geometry
    {
        /// <summary>
        /// The angle a is in radians. Example: p0 = (1,1), a = π/2, d = 2 gives (1,3).
        /// </summary>
        internal static Point2D Polar(in Point2D p0, double a, double d)
        {
            double x = p0.X + d * Math.Cos(a);
            double y = p0.Y + d * Math.Sin(a);

            return new Point2D(x, y);
        }

        internal static double Angle(Point2D p1, Point2D p2)
        {
            Vector2D vec = p2.AsVector() - p1.AsVector();
            double x = vec.X;
            // Atan2 gives a value in (-π, π]. Negative values are shifted by 2π, so p1 = (0,0) and
            // p2 = (0,-1) give 3π/2 instead of -π/2.
            double angle = (double)Math.Atan2(vec.Y, x);
            double twoPI = 2 * Math.PI;
            while (angle >= twoPI)
                angle -= twoPI;
            if (angle < 0)
                angle += twoPI;
            return angle;
        }

        internal static List<ISegment2D> CheckAndMergeContour(List<List<ISegment2D>> contourList)
        {
            //Convert List<ISegment2D> to VertexArray
            List<Vertex2Array> vlList = new List<Vertex2Array>();
            foreach (List<ISegment2D> segmList in contourList)
            {
                VertexArray vl = new VertexArray();
                foreach (var conturSegment in segmList)
                {
                    Vertex vertex = null;

                    LineSegment2D lineSeg = conturSegment as LineSegment2D;
                    if (lineSeg != null)
                    {
                        vertex = new Vertex(new Point3d(lineSeg.StartPoint.X, lineSeg.StartPoint.Y), new Point3d(lineSeg.EndPoint.X, lineSeg.EndPoint.Y));
                    }
                    else
                    {
                        Arc2D arcSeg = conturSegment as Arc2D;
                        if (arcSeg != null)
                        {
                            // Arcs keep their bulge, so the region union sees the real curve and
                            // not a chord.
                            vertex = new Vertex(new Point3d(arcSeg.StartPoint.X, arcSeg.StartPoint.Y), new Point3d(arcSeg.EndPoint.X, arcSeg.EndPoint.Y), arcSeg.Bulge);
                        }
                    }

                    vl.append(vertex);
                }
                vlList.Add(new Vertex2Array(vl));
            }

            //Merging contours
            Vertex2Array contourParts = new Vertex2Array();
            if (vlList.Count == 1)
            {
                // A single contour is used as it is. Removing it from the list lets the success
                // check below pass.
                contourParts = vlList[0];
                vlList.RemoveAt(0);
            }
            else
            {
                Vertex3Array unionlList = new Vertex3Array();

                for (int i = 0; i < vlList.Count; i++)
                {
                    // contourParts starts empty and grows. Each contour whose union with it gives
                    // exactly one region is removed, and i is set to -1 so the scan starts again
                    // from index 0. A contour that could not join earlier can then join the larger
                    // region.
                    Main.gRegionUnion(contourParts, vlList[i], ref unionlList);
                    if (unionlList.len() == 1)
                    {
                        vlList.RemoveAt(i);
                        contourParts = unionlList.getVertex2Array(0);
                        i = -1;
                    }
                }
            }


            // Any contour left in the list never joined the merged region, so the whole merge
            // counts as failed.
            if (vlList.Count != 0 || contourParts.len() == 0)//Merge was not successful  
                return null;

            // Only the first vertex array of the merged region is checked and converted back.
            if (!CheckContour(contourParts.getVertexArray(0)))
                return null;

            //Convert VertexArray in contourlist
            List<ISegment2D> contour = new List<ISegment2D>();
            for (int i = 0; i < contourParts.getVertexArray(0).len(); i++)
            {
                var vertex = contourParts.getVertexArray(0).getVertex(i);
                // A non-zero bulge makes an arc; a zero bulge comes back as a
                // straight segment.
                if (vertex.bulg != 0)
                    contour.Add(new Arc2D(new Point2D(vertex.p1.x, vertex.p1.y), new Point2D(vertex.p2.x, vertex.p2.y), vertex.bulg));
                else
                    contour.Add(new LineSegment2D(new Point2D(vertex.p1.x, vertex.p1.y), new Point2D(vertex.p2.x, vertex.p2.y)));
            }

            return contour;
        }


        internal static bool CheckContour(VertexArray vl)
        {
            // Tests every pair of vertices once, about n²/2 tests. Any intersection result that is
            // not empty under flag set 255 rejects the contour.
            for (int i = 0; i < vl.len() - 1; i++)
            {
                for (int k = i + 1; k < vl.len(); k++)
                {
                    if (vl.getVertex(i).intersectWith(vl.getVertex(k), (VertexIntFlag)255).len() > 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear search for the point closest to axisPoint. On a tie the first such point wins. An
        /// empty list returns false and leaves resultPt as it was.
        /// </summary>
        internal static bool NearestPointOnAxis(List<Point3D> points, Point3D axisPoint, ref Point3D resultPt)
        {
            double minimalDist = double.MaxValue;
            int minimalIndex = -1;

            for (int i = 0; i < points.Count; i++)
            {
                double idist = points[i].DistanceTo(axisPoint);
                if (idist < minimalDist)
                {
                    minimalDist = idist;
                    minimalIndex = i;
                }

            }

            if (minimalIndex < 0)
                return false;

            resultPt = points[minimalIndex];
            return true;
        }

        //List first contour starting from point Axis.origin 
        internal static List<(int, LineSegment3D lineSeg)> ListOriginPointFirst(List<LineSegment3D> segmList)
        {
            // Example: four segments, and the one at index 2 starts at the origin. The result
            // order is 2, 3, 0, 1, each with its original index. If no start point lies within
            // 1e-3 of the origin, the list is empty.
            List<(int index, LineSegment3D lineSeg)> resultList = new List<(int index, LineSegment3D lineSeg)>();
            //produce list starting with  origin point (at 0,0,0)
            for (int i = 0; i < segmList.Count; i++)
            {
                if (segmList[i].StartPoint.Equals(Point3D.Origin, 1e-3))
                {
                    for (int j = i; j < segmList.Count; j++)
                        resultList.Add((j, segmList[j]));
                    for (int j = 0; j < i; j++)
                        resultList.Add((j, segmList[j]));
                    break;
                }
            }
            return resultList;
        }
    }
}
