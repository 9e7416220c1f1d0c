/*
 * Turns the cut settings for one bar meeting another into inputs for the external IntefaceBarCuts
 * routines and returns what those routines produce. BarCutData bundles one bar's axis,
 * cross-section regions, definition type and group matrix, and each public calculator takes two of
 * these plus a PartCutParams. cutParams.Kind.NeedOwnCutPlane() decides which calculator applies.
 * CalculateCutLine serves kinds without their own plane and returns 2D segments.
 * CalculateCutPlanes serves kinds with their own plane and returns planes. Calling the wrong
 * calculator throws. CloseCutline then extends a cut line and closes it into a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BRAVATEC.Wrappers;

using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms
{
    public static class BarCutCalculator
    {
        /// <summary>
        /// Maps the cut kind to the short code string passed to the external routines. PLAIN_BUTT
        /// and PLAIN_BUTT_AXIS share one code. NONE and any unlisted kind give an empty string.
        /// </summary>
        private static string GetCutCode(BarCutKind kind)
        {
            switch (kind)
            {
                case BarCutKind.NONE:
                    return "";
                case BarCutKind.PROFILED_BUTT:
                    return "Z";
                case BarCutKind.CONTINUOUS_PROFILED:
                    return "S";
                case BarCutKind.CLINCHED_THROUGHOUT:
                    return "X";
                case BarCutKind.PLAIN_BUTT:
                    return "0";
                case BarCutKind.PLAIN_BUTT_AXIS:
                    return "0";
                case BarCutKind.CONTINUOUS_PLAIN:
                    return "1";
                case BarCutKind.MITERED:
                    return "GX";
                case BarCutKind.DIAGONAL:
                    return "/";
                default:
                    return "";
            }
        }
        /// <summary>
        /// PLAIN_BUTT_AXIS is checked before Mod and forces "AXIS". Because it shares its code with
        /// PLAIN_BUTT, this mode is the only thing that tells the two apart downstream.
        /// </summary>
        private static string GetCutMode(PartCutParams cutParams)
        {
            if (cutParams.Kind == BarCutKind.PLAIN_BUTT_AXIS)
            {
                return "AXIS";
            }

            switch (cutParams.Mod)
            {
                case PartCutParams.Mode.BASIC:
                    return "BASIC";
                case PartCutParams.Mode.FACADE:
                    return "FACADE";
                case PartCutParams.Mode.AXIS:
                    return "AXIS";
                case PartCutParams.Mode.GLASS:
                    return "GLASS";
                case PartCutParams.Mode.SPECIFIC:
                    return "SPECIFIC";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Holds the cut inputs for one bar. The region list is kept as the caller's reference, so
        /// later changes to that list show up here.
        /// </summary>
        public class BarCutData
        {
            public BarCutData(Axis axis, List<MaterialRegion> cutRegionList, BarDefinitionType barType, Matrix3D barGroupMtx)
            {
                Axis = axis;
                Contours = cutRegionList;
                DefinitionType = barType;
                GroupTransformation = barGroupMtx;
            }

            public Axis Axis { get; }

            public List<MaterialRegion> Contours { get; }

            public BarDefinitionType DefinitionType { get; }

            public Matrix3D GroupTransformation { get; }

            /// <summary>
            /// Builds one segment list per MaterialRegion, keeping both region order and segment
            /// order, because the external routines take nested lists. An empty Contours gives an
            /// empty outer list.
            /// </summary>
            public List<List<ISegment2D>> GetContourList()
            {
                var contourList = new List<List<ISegment2D>>();
                foreach (var region in Contours)
                {
                    var contour = new List<ISegment2D>();
                    foreach (var segment in region)
                    {
                        contour.Add(segment);
                    }
                    contourList.Add(contour);
                }
                return contourList;
            }
        }

        // When glass is cut by a plane (via cut-offset), the resulting filling should be rotated around the bar-axis in such a way that the new cut-surface is parallel to opening.
        private static Vector2D CalculateBarDirectionInCutPlane(Axis barAxis, Axis otherAxis)
        {
            // A bar whose start vertex touches the other axis has its direction negated. Either
            // way the vector then points from the bar's body toward the joint.
            var barDirection = barAxis.GetConnectionVertexType(otherAxis) == AxisPointType.Start ? barAxis.Direction.Negated() : barAxis.Direction;
            // The inverted coordinate system of the other axis maps world vectors into that axis's
            // local frame, the frame in which its contours are given.
            var currentSystemTransform = otherAxis.GetCoordinateSystem().Inverted();
            var barDirectionInCutPlane = (Vector2D)barDirection.Transformed(currentSystemTransform).AsVector();

            // The result is unit length, so that scaling it by len in CloseCutline gives legs of
            // exactly len.
            barDirectionInCutPlane = barDirectionInCutPlane.Normalized();
            return barDirectionInCutPlane;
        }

        /// <summary>
        /// Valid only for kinds where NeedOwnCutPlane is false. It cuts against the other bar's
        /// contours, given the bar's direction in the other bar's frame.
        /// </summary>
        public static List<ISegment2D> CalculateCutLine(BarCutData bar, BarCutData other, PartCutParams cutParams)
        {
            if (cutParams.Kind.NeedOwnCutPlane())
            {
                // should use CalculateCutPlane
                throw new Exception("Wrong call of CalculateCutLine");
            }

            // The external routine takes offsets in centimetres, as a list. Here it holds a single
            // value.
            var paramCutOffset = new List<double>()
            {
                cutParams.Offset.ToCentimeter().Value
            };

            var barDirectionInCutPlane = CalculateBarDirectionInCutPlane(bar.Axis, other.Axis);

            // Signed angle from the other group's Y axis to the global Y axis, measured around the
            // global Z axis.
            var zAngle = other.GroupTransformation.YAxis.SignedAngleTo(Vector3D.YAxis, Vector3D.ZAxis);

            // The shadow flag and the first-cut-orthogonal flag are passed as 1 or 0 integers.
            return IntefaceBarCuts.calc_nt(other.GetContourList(), barDirectionInCutPlane, GetCutCode(cutParams.Kind), paramCutOffset, GetCutMode(cutParams), cutParams.IsShadow ? 1 : 0, cutParams.IsFirstCutOthogonal ? 1 : 0, zAngle);
        }

        /// <summary>
        /// Valid only for kinds where NeedOwnCutPlane is true. It passes both bars' contours, axes,
        /// neighbour normals and facade angles. It returns null when no plane results.
        /// </summary>
        public static List<IntefaceBarCuts.Plane> CalculateCutPlanes(BarCutData bar, BarCutData other, PartCutParams cutParams)
        {
            if (!cutParams.Kind.NeedOwnCutPlane())
            {
                // should use CalculateCutLine
                throw new Exception("Wrong call of CalculateCutPlanes");
            }

            var paramCutOffset = new List<double>();
            paramCutOffset.Add(cutParams.Offset.ToCentimeter().Value);

            double facadeFactor;
            GlassAlignment barGlassAlignment;
            // Standard bars get factor 0, so their facade angle is zero, and glass alignment BOTH.
            // Left and right facade types get +1 and -1 and take the neighbour normal on that
            // side. Any other type throws.
            switch (bar.DefinitionType)
            {
                case BarDefinitionType.Standard:
                    facadeFactor = 0;
                    barGlassAlignment = GlassAlignment.BOTH;
                    break;
                case BarDefinitionType.ElementFassadeLeft:
                    facadeFactor = 1;
                    barGlassAlignment = GlassAlignment.LEFT;
                    break;
                case BarDefinitionType.ElementFassadeRight:
                    facadeFactor = -1;
                    barGlassAlignment = GlassAlignment.RIGHT;
                    break;
                default:
                    throw new NotImplementedException("unknown bar.DefinitionType");
            }
            UnitVector3D barNormal = bar.Axis.GetNeighbourSurfaceNormal(barGlassAlignment);
            // Half the surface angle minus 90 degrees, signed by the factor, in radians. For
            // example, SurfaceAngle 160° gives 80−90 = −10°: a left facade gets about −0.1745 and
            // a right facade about +0.1745. At 180° the angle is 0 for either side.
            double barFacadeAngle = facadeFactor * (bar.Axis.SurfaceAngle / 2 - Degree.D90).ToRadian().Value;

            double otherFacadeFactor;
            GlassAlignment otherGlassAlignment;
            switch (other.DefinitionType)
            {
                case BarDefinitionType.Standard:
                    otherFacadeFactor = 0;
                    otherGlassAlignment = GlassAlignment.BOTH;
                    break;
                case BarDefinitionType.ElementFassadeLeft:
                    otherFacadeFactor = 1;
                    otherGlassAlignment = GlassAlignment.LEFT;
                    break;
                case BarDefinitionType.ElementFassadeRight:
                    otherFacadeFactor = -1;
                    otherGlassAlignment = GlassAlignment.RIGHT;
                    break;
                default:
                    throw new NotImplementedException("unknown other.DefinitionType");
            }
            UnitVector3D otherNormal = other.Axis.GetNeighbourSurfaceNormal(otherGlassAlignment);
            double otherFacadeAngle = otherFacadeFactor * (other.Axis.SurfaceAngle / 2 - Degree.D90).ToRadian().Value;

            var otherLine = other.Axis.AsLineSegment();
            var cutPlanes = IntefaceBarCuts.calc_gs(bar.GetContourList(),
                                                     other.GetContourList(),
                                                     GetCutCode(cutParams.Kind),
                                                     paramCutOffset,
                                                     bar.Axis.AsLineSegment(),
                                                     otherLine,
                                                     barNormal,
                                                     otherNormal,
                                                     barFacadeAngle,
                                                     otherFacadeAngle);

            // A null result and an empty result both come back as null, so callers test a single
            // case.
            if (cutPlanes == null || cutPlanes.Count == 0)
            {
                return null;
            }

            return cutPlanes;
        }

        /// <summary>
        /// Turns an open cut line into a closed loop. Both ends are pushed out by len along the
        /// chord from the first start point to the last end point. Then a leg of length len runs
        /// along the bar direction from each end, and a final segment joins the two legs. For a
        /// line (0,0)→(10,0) with len 5 and bar direction (0,1), the added segments are
        /// (−5,0)→(0,0), (10,0)→(15,0), (−5,5)→(−5,0), (15,0)→(15,5) and (15,5)→(−5,5).
        /// </summary>
        public static void CloseCutline(List<ISegment2D> cutline, Axis barAxis, Axis otherAxis, double len)
        {
            // An empty list throws here, because First() has no element to return. A line whose
            // ends coincide has no chord to extend along, so it is returned unchanged.
            var direction = cutline.First().StartPoint.VectorTo(cutline.Last().EndPoint);
            if (direction.Length < 1e-6)
            {
                // just in case
                return;
            }
            direction = direction.Normalized() * len;
            cutline.Insert(0, new LineSegment2D(cutline.First().StartPoint.Moved(direction.Negated()), cutline.First().StartPoint));
            cutline.Add(new LineSegment2D(cutline.Last().EndPoint, cutline.Last().EndPoint.Moved(direction)));


            var barDirectionInCutPlane = CalculateBarDirectionInCutPlane(barAxis, otherAxis) * len;
            // This runs after the chord extensions, so First() and Last() now refer to the newly
            // added end segments, and the legs start from the extended points.
            cutline.Insert(0, new LineSegment2D(cutline.First().StartPoint.Moved(barDirectionInCutPlane), cutline.First().StartPoint));
            cutline.Add(new LineSegment2D(cutline.Last().EndPoint, cutline.Last().EndPoint.Moved(barDirectionInCutPlane)));
            cutline.Add(new LineSegment2D(cutline.Last().EndPoint, cutline.First().StartPoint));
        }
    }
}
