/*
 * Converts a MaterialProfile built from 2D line and arc segments into WPF geometry and point sets.
 * An instance takes the profile in its constructor. createMaterialRegions then turns each material
 * region into one PathFigure wrapped in a GeometryRegion, and createArcSegment maps each arc's
 * centre, radius, start angle and signed sweep onto ArcSegment flags. The static helpers work only
 * on their arguments: they sample a profile or a region's outer figure into Point3D collections (z
 * is always 0), and GetMinMax reduces such a collection to its two bounding corners.
 */
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace PRIBEREN.Views.Controls.GeometryPreviewBox
{
    class MaterialtoProfil
    {
        /// <summary>
        /// Seeds for GetMinMax: minimums start at Double.MaxValue and maximums at Double.MinValue,
        /// so the first point replaces both.
        /// </summary>
        private static double minval = Double.MinValue;
        private static double maxval = Double.MaxValue;
        private MaterialProfile _MaterialProfile = null;



        public MaterialtoProfil(MaterialProfile materialProfile)
        {
            // Stores the result of Copy() on the profile, or null when none is given;
            // createMaterialRegions needs a non-null profile here.
            this._MaterialProfile = materialProfile?.Copy();
        }
        /// <summary>
        /// Samples every line and arc of the profile into flat points. Both end points of each
        /// segment are added. An arc also gets either its four axis extremes, when it is a full
        /// circle, or one point in the middle of its sweep. A null profile yields an empty
        /// collection.
        /// </summary>
        public static Point3DCollection CreatePointCollection(MaterialProfile profile)
        {
            Point3DCollection returnCollection = new Point3DCollection();
            if (profile != null)
            {
                foreach (var seg in profile.Segments)
                {
                    if (seg is LineSegment2D)
                    {
                        returnCollection.Add(new Point3D(seg.StartPoint.X, seg.StartPoint.Y, 0));
                        returnCollection.Add(new Point3D(seg.EndPoint.X, seg.EndPoint.Y, 0));
                    }
                    else
                    if (seg is Arc2D arc)
                    {
                        returnCollection.Add(new Point3D(seg.StartPoint.X, seg.StartPoint.Y, 0));
                        returnCollection.Add(new Point3D(seg.EndPoint.X, seg.EndPoint.Y, 0));
                        Point2D center = new Point2D();
                        double radius, astart, aend;
                        arc.GetData(out center, out radius, out astart, out aend);
                        // A sweep within 1e-5 of 2π counts as a full circle. Its end points
                        // coincide, so the points at centre ± radius along x and y are added to
                        // cover the whole circle.
                        if (Math.Abs(2 * Math.PI - aend) < 1e-5)
                        {
                            returnCollection.Add(new Point3D(center.X + radius, center.Y, 0));
                            returnCollection.Add(new Point3D(center.X - radius, center.Y, 0));
                            returnCollection.Add(new Point3D(center.X, center.Y + radius, 0));
                            returnCollection.Add(new Point3D(center.X, center.Y - radius, 0));
                        }
                        else
                        {
                            Point2D middlepoint = Arc2D.CalculateMiddlePoint(center, radius, astart, aend);
                            returnCollection.Add(new Point3D(middlepoint.X, middlepoint.Y, 0));
                        }
                    }
                }
            }
            return returnCollection;
        }


        public List<GeometryRegion> createMaterialRegions()
        {
            List<GeometryRegion> returnregions = new List<GeometryRegion>();

            // Each region becomes one PathFigure that starts at the first segment's start point;
            // every later segment contributes only its end point, so the segments must join end to
            // start.
            foreach (MaterialRegion region in _MaterialProfile.Regions)
            {
                PathFigure pathFigure = new PathFigure();
                bool first = true;
                foreach (var item in region)
                {
                    if (first)
                    {
                        pathFigure.StartPoint = new System.Windows.Point(item.StartPoint.X, item.StartPoint.Y);
                        first = false;
                    }
                    if (item is LineSegment2D)
                    {
                        LineSegment linseg = new LineSegment(new System.Windows.Point(item.EndPoint.X, item.EndPoint.Y), true);
                        pathFigure.Segments.Add(linseg);
                    }
                    else
                    if (item is Arc2D arcseg)
                    {
                        ArcSegment segment = createArcSegment(arcseg);
                        arcseg.GetData(out Point2D fullCenter, out double fullRadius, out double fullStart, out double fullSweep);
                        // Example: a circle of radius 1 at the origin starting at (1,0) gets a
                        // first half arc to (-1,0), and the returned segment then closes back to
                        // (1,0).
                        if (Math.Abs(2 * Math.PI - Math.Abs(fullSweep)) < 1e-5)
                        {
                            // A full circle has coincident end points, so it is drawn as two half
                            // arcs through the point opposite the start.
                            Point opposite = new Point(2 * fullCenter.X - item.StartPoint.X, 2 * fullCenter.Y - item.StartPoint.Y);
                            pathFigure.Segments.Add(new ArcSegment(opposite, segment.Size, 0, false, segment.SweepDirection, true));
                            // Each half spans exactly π, so the closing half is marked as not
                            // large, matching the first half.
                            segment.IsLargeArc = false;
                        }
                        pathFigure.Segments.Add(segment);
                    }
                }
                // Only the outer figure is given; the region has no holes from this code.
                GeometryRegion geoRegion = new GeometryRegion(pathFigure);
                returnregions.Add(geoRegion);
            }
            return returnregions;
        }

        /// <summary>
        /// Turns centre, radius, start angle and signed sweep into an ArcSegment ending at the
        /// arc's end point. A positive sweep maps to SweepDirection.Clockwise and a negative one to
        /// Counterclockwise.
        /// </summary>
        private ArcSegment createArcSegment(Arc2D arcseg)
        {
            ArcSegment segment = new ArcSegment();
            int clockdirection = 1;
            Point2D center;
            double radius, astart, aend;
            arcseg.GetData(out center, out radius, out astart, out aend);


            double realAstart = astart;
            double realAend = astart + aend;
            // Example: start 0 and sweep -π/2 give the range -π/2..0, counterclockwise, with
            // difference π/2, so IsLargeArc is false.
            if (aend < 0)
            {
                realAstart = astart + aend;
                realAend = astart;
                clockdirection = 2;
            }
            double difference = 0;
            if (realAend < realAstart)
            {
                difference = (2 * Math.PI + realAend) - realAstart;
            }
            else
            {
                difference = realAend - realAstart;
            }

            // WPF needs the large-arc flag to pick between the two arcs that join the same points
            // with the same radius; a sweep of π or more takes the long one.
            segment.IsLargeArc = difference>=Math.PI;
            segment.Point = new Point(arcseg.EndPoint.X, arcseg.EndPoint.Y);
            segment.Size = new Size(radius, radius);
            if (clockdirection == 2)
            {
                segment.SweepDirection = SweepDirection.Counterclockwise;
            }
            else
            {
                segment.SweepDirection = SweepDirection.Clockwise;
            }

            return segment;
        }
        /// <summary>
        /// Builds a one-segment PathGeometry from the given start point and arc, then samples the
        /// point halfway along its length, which is the arc's midpoint. The tangent is discarded.
        /// </summary>
        public static Point2D GetArcMiddle(Point3D startpoint, ArcSegment arc)
        {
            PathSegmentCollection arcCollection = new PathSegmentCollection();
            arcCollection.Add(arc);
            var fig = new PathFigure
            {
                StartPoint = new Point(startpoint.X, startpoint.Y),
                Segments = arcCollection
            };

            PathGeometry path = new PathGeometry(new PathFigureCollection { fig });
            double middle = 0.5;
 
            path.GetPointAtFractionLength(middle, out Point pt, out Point tangent);
            return new Point2D(pt.X, pt.Y);

        }
        /// <summary>
        /// Walks the outer figure of a region and records its start point, every segment end, and
        /// for each ArcSegment its midpoint. Segment types other than arcs and lines add nothing,
        /// and a figure with no segments gives an empty collection.
        /// </summary>
        public static Point3DCollection GetRegionPoints(GeometryRegion currregion)
        {
            bool isFirst = true;
            Point3DCollection returnCollection = new Point3DCollection();

            for (int i = 0; i < currregion.Outside.Segments.Count; i++)
            {
                if (isFirst)
                {
                    returnCollection.Add(new Point3D(currregion.Outside.StartPoint.X, currregion.Outside.StartPoint.Y, 0));
                    isFirst = false;
                }
                if (currregion.Outside.Segments[i] is ArcSegment arc)
                {
                    // The last point added is the arc's own start point, since the previous step
                    // recorded the end of the segment before it.
                    Point2D middle = GetArcMiddle(returnCollection.Last(), arc);
                    returnCollection.Add(new Point3D(middle.X, middle.Y, 0));

                    returnCollection.Add(new Point3D(arc.Point.X, arc.Point.Y, 0));
                }
                else
                if (currregion.Outside.Segments[i] is LineSegment lin)
                {
                    returnCollection.Add(new Point3D(lin.Point.X, lin.Point.Y, 0));
                }
            }
            return returnCollection;
        }
        /// <summary>
        /// Returns the lower-left (min x, min y) and upper-right (max x, max y) corners of the
        /// points, ignoring z. For example (1,5), (3,2) gives (1,2) and (3,5).
        /// </summary>
        public static Point3DCollection GetMinMax(Point3DCollection origin)
        {
            double minx = maxval;
            double miny = maxval;
            double maxx = minval;
            double maxy = minval;

            foreach (var item in origin)
            {
                if (minx > item.X)
                {
                    minx = item.X;
                }
                if (maxx < item.X)
                {
                    maxx = item.X;
                }
                if (miny > item.Y)
                {
                    miny = item.Y;
                }
                if (maxy < item.Y)
                {
                    maxy = item.Y;
                }
            }
            Point3DCollection returnvalue = new Point3DCollection();
            // minx keeps its MaxValue seed only when no point was visited, so an empty input gives
            // an empty result instead of inverted corners.
            if (minx != maxval)
            {
                returnvalue.Add(new Point3D(minx, miny, 0));
                returnvalue.Add(new Point3D(maxx, maxy, 0));
            }
            return returnvalue;
        }
    }
}
