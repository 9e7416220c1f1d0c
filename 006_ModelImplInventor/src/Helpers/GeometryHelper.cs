/*
 * Geometry helpers for Inventor faces, edges and bodies, mapped onto the PRIBEREN.NetMath types
 * through GeometryFactory. A face's normal comes from GetFaceNormal and is flipped wherever a
 * "NormalInverted" attribute is set on the face. That flag is read through IsNormalInverted and
 * toggled by InvertNormal, and both keep the shared _FaceCache in step. Side tests
 * (CalcFaceOrientation) step 0.1 off an edge's midpoint and check whether that point lies on the
 * face. Further helpers measure body extents, chain collinear edges, and reorder edges, bars or
 * axes into an end-to-end chain with SortObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Inventor;
using Model.Impl;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor.Helpers
{
    public static partial class GeometryHelper
    {
        /// <summary>
        /// Maps a face object, either a proxy or its native face, to its inverted-normal flag. Both
        /// keys are filled on lookup, so any change of the attribute must go through InvertNormal,
        /// which clears the whole map.
        /// </summary>
        private static readonly Dictionary<object, bool> _FaceCache = new Dictionary<object, bool>();

        /// <summary>
        /// Shared tolerances in model length units. The parallelism tolerance is a hundred times
        /// looser than the others because it compares directions rather than positions.
        /// </summary>
        internal const double _PointEqualityTolerance = 1E-4;
        internal const double _ParallelismTolerance = 1E-2;
        internal const double _OverlapTolerance = 1E-4;
        internal const double _CollinearityTolerance = 1E-4;

        /// <summary>
        /// Name of the face attribute whose presence with value 1 marks the stored normal as
        /// flipped.
        /// </summary>
        public const string NormalInverted = "NormalInverted";

        /// <summary>
        /// Side of an edge on which a face lies, judged along the edge's direction with the face
        /// normal as "up". None means neither probe point landed on the face.
        /// </summary>
        public enum FaceOrientation
        {
            Left,
            Right,
            None,
        }

        /// <summary>
        /// Takes the point on the edge nearest to the chord midpoint and passes it on, so curved
        /// edges are probed at a point that actually lies on the edge. The point found on the face
        /// is discarded.
        /// </summary>
        public static FaceOrientation GetFaceOrientation(Face face, Edge edge)
        {
            var edgeDir = edge.StartVertex.Point.VectorTo(edge.StopVertex.Point);
            var midPoint = edge.StartVertex.Point.Copy();
            edgeDir.ScaleBy(0.5);
            midPoint.TranslateBy(edgeDir);

            midPoint = edge.GetClosestPointTo(midPoint);
            return CalcFaceOrientation(face, edge.StartVertex.Point, edge.StopVertex.Point, midPoint,
                out var pointOnFace);
        }

        /// <summary>
        /// True when the face's closest point to the given point is within the distance. Points
        /// slightly off a curved face still pass with a larger allowance.
        /// </summary>
        public static bool IsPointInside(in Face face, in Point point, in double maxAllowedDistance = 1E-10)
        {
            return face.GetClosestPointTo(point).DistanceTo(point) <= maxAllowedDistance;
        }

        /// <summary>
        /// Reorients the result to the caller's direction. When dir points against the edge's
        /// start-to-stop direction (negative dot product), Left and Right swap. For example, dir =
        /// -edgeDir turns Right into Left.
        /// </summary>
        public static FaceOrientation GetFaceOrientation(Face face, Edge edge, UnitVector3D dir)
        {
            var orientation = GetFaceOrientation(face, edge);
            // The edge is treated as a straight start-to-stop direction here, even for arcs.
            var edgeDir = GeometryFactory.CreateUnitVector(edge);

            if (dir.ScalarProduct(edgeDir) < 0)
            {
                switch (orientation)
                {
                    case FaceOrientation.Left:
                        return FaceOrientation.Right;
                    case FaceOrientation.Right:
                        return FaceOrientation.Left;
                    case FaceOrientation.None:
                        return FaceOrientation.None;
                    default:
                        throw new NotImplementedException(string.Format("unknown face orientation: {0}", orientation));
                }
            }
            else
            {
                return orientation;
            }
        }

        /// <summary>
        /// Extension for proxies. The inversion flag is looked up on the native face, so every
        /// proxy of the same face shares one flag.
        /// </summary>
        public static Vector3D GetNormal3D(this FaceProxy planarFace)
        {
            var ret = GetFaceNormal(planarFace).AsVector();

            if (IsNormalInverted(planarFace.NativeObject))
                ret = new Vector3D(-ret.X, -ret.Y, -ret.Z);

            return ret;
        }

        /// <summary>
        /// The inversion is folded into the scale factor, so an inverted face with ScaledBy 2
        /// yields -2 times the geometric normal.
        /// </summary>
        public static Vector3D GetNormal(Face planarFace, double ScaledBy)
        {
            var ret = GetFaceNormal(planarFace);

            if (IsNormalInverted(planarFace))
                ScaledBy = -ScaledBy;

            // A factor of exactly 1 skips the multiplication and returns the unit normal as a
            // plain vector.
            if (ScaledBy == 1)
                return ret.AsVector();

            return ret * ScaledBy;
        }

        /// <summary>
        /// Unit normal with the face's inversion flag applied. Code that needs the raw geometric
        /// normal uses GetFaceNormal instead.
        /// </summary>
        public static UnitVector3D GetNormal(Face planarFace)
        {
            var ret = GetFaceNormal(planarFace);

            if (IsNormalInverted(planarFace))
            {
                return new UnitVector3D(-ret.X, -ret.Y, -ret.Z);
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Planes return their fixed normal. Other surfaces ask the evaluator for the normal at the
        /// given point. The inversion flag is not applied in either branch.
        /// </summary>
        public static UnitVector3D GetNormalAtPoint(this FaceProxy face, Point3D point)
        {
            if (face.SurfaceType == SurfaceTypeEnum.kPlaneSurface)
            {
                return GeometryFactory.Create((face.Geometry as global::Inventor.Plane).Normal);
            }
            else
            {
                var p = new[] { point.X, point.Y, point.Z };
                var normal = new double[3];
                face.Evaluator.GetNormalAtPoint(ref p, ref normal);
                return new Vector3D(normal[0], normal[1], normal[2]).AsUnitVector();
            }
        }

        /// <summary>
        /// Approximates a face centre by averaging its vertices and the midpoints of its arc edges.
        /// Each arc midpoint counts as one extra sample. For example, a half-disc with 2 vertices
        /// and one arc is averaged over 3 points. The point is created through the face's
        /// application, so that chain must resolve.
        /// </summary>
        public static Point GetMiddlePoint(Face face)
        {
            Point centroid = (face?.Application as global::Inventor.Application)?.TransientGeometry?.CreatePoint(0, 0, 0);

            foreach (Vertex v in face.Vertices)
            {
                var p = v.Point;
                centroid.X += p.X;
                centroid.Y += p.Y;
                centroid.Z += p.Z;
            }
            int nVertices = face.Vertices.Count;

            // Arc midpoints pull the average toward curved boundaries, which vertices alone would
            // miss. A full circle with no vertices is averaged over its single arc midpoint.
            foreach (Edge e in face.Edges)
            {
                if (e.Geometry is Arc3d arc)
                {
                    var calculatedPoint = CalculateMiddlePoint(arc);
                    centroid.X += calculatedPoint.X;
                    centroid.Y += calculatedPoint.Y;
                    centroid.Z += calculatedPoint.Z;
                    nVertices++;
                }
            }
            centroid.X /= nVertices;
            centroid.Y /= nVertices;
            centroid.Z /= nVertices;

            return centroid;
        }

        /// <summary>
        /// Unit direction from the edge's start vertex to its stop vertex. This is the chord
        /// direction, also for curved edges.
        /// </summary>
        internal static UnitVector3D GetDirection(Edge edge)
        {
            return GeometryFactory.Create(edge.StartVertex.Point).VectorTo(GeometryFactory.Create(edge.StopVertex.Point)).AsUnitVector();
        }

        /// <summary>
        /// Toggles the flag. An already inverted face has the attribute and its set deleted.
        /// Otherwise the attribute is set to 1 or added as an integer.
        /// </summary>
        public static void InvertNormal(Face face)
        {
            // The whole cache is cleared first, because other proxy objects of the same native
            // face may hold stale entries that a per-key update would not reach.
            _FaceCache.Clear();

            var attributeSet = AttributeHelper.GetAttributeSet(face, true);
            bool invertedState;
            if (IsNormalInverted(face))
            {
                attributeSet[NormalInverted].Delete();
                AttributeHelper.DeleteAttributeSet(face, true);
                invertedState = false;
            }
            else
            {
                invertedState = true;
                if (attributeSet.NameIsUsed[NormalInverted])
                {
                    attributeSet[NormalInverted].Value = 1;
                }
                else
                {
                    attributeSet.Add(NormalInverted, ValueTypeEnum.kIntegerType, 1);
                }
            }
            // The face as passed and its native object are cached again; other proxies fall back
            // to the native object's entry on their next lookup.
            _FaceCache[face] = invertedState;
            _FaceCache[face is FaceProxy fp ? fp.NativeObject : face] = invertedState;

        }

        static internal void ClearCache()
        {
            _FaceCache.Clear();
        }

        /// <summary>
        /// Lookup order is the face itself, then its native face, and only then the stored
        /// attribute data. A miss fills the native key and the face key, so later proxies for the
        /// same face resolve at the second step.
        /// </summary>
        public static bool IsNormalInverted(Face face)
        {
            if (_FaceCache.TryGetValue(face, out bool isInverted))
            {
                return isInverted;
            }

            var key = face is FaceProxy fp ? fp.NativeObject : face;

            if (_FaceCache.TryGetValue(key, out isInverted))
            {
                // Add does not throw here, because the first lookup has just shown the face key is
                // absent.
                _FaceCache.Add(face, isInverted);
                return isInverted;
            }
            var attributeSet = AttributeHelper.GetGenData(key, false);
            // A face without attribute data counts as not inverted.
            var inverted = attributeSet != null && attributeSet.Get(NormalInverted, false);

            _FaceCache.Add(key, inverted);

            //NOTE: The face may be a FaceProxy whose NativeObject was used as the key above.
            // In such a case the face itself is added to the cache as well.
            if (face != key)
                _FaceCache.Add(face, inverted);

            return inverted;
        }

        /// <summary>
        /// Only NaN coordinates make a point invalid. Infinite coordinates pass.
        /// </summary>
        public static bool IsValid(in Point point)
        {
            return !(double.IsNaN(point.X) || double.IsNaN(point.Y) || double.IsNaN(point.Z));
        }

        /// <summary>
        /// Collects visible solid and surface bodies. For parts it also adds visible, unsuppressed
        /// work surfaces that carry at least one body. hasSuppressedWorkSurfaces reports any
        /// suppressed work surface, visible or not, and is always false for non-part definitions.
        /// </summary>
        public static List<SurfaceBody> GetSurfaceBodies(ComponentDefinition component, out bool hasSuppressedWorkSurfaces)
        {
            var bodies = new List<SurfaceBody>();

            bodies.AddRange(component.SurfaceBodies.Cast<SurfaceBody>().Where(body => body.Visible));

            if (component is PartComponentDefinition part)
            {
                var workSurfaces = part.WorkSurfaces.Cast<WorkSurface>();
                bodies.AddRange(from surface in workSurfaces where surface.Visible && !surface.Suppressed && surface.SurfaceBodies.Count > 0 select surface._SurfaceBody);
                hasSuppressedWorkSurfaces = workSurfaces.Any(surface => surface.Suppressed);
            }
            else
            {
                hasSuppressedWorkSurfaces = false;
            }

            return bodies;
        }

        /// <summary>
        /// Same body list, turned into proxies in the occurrence's assembly context. A null
        /// occurrence yields an empty list. Bodies for which no SurfaceBodyProxy comes back are
        /// left out.
        /// </summary>
        public static List<SurfaceBodyProxy> GetSurfaceBodies(ComponentOccurrence occurence)
        {
            var bodies = new List<SurfaceBodyProxy>();
            if (occurence != null)
            {
                bool hasSuppressedWorkSurfaces;
                // The suppressed-work-surface flag is not needed for occurrences and is discarded.
                foreach (var body in GetSurfaceBodies(occurence.Definition, out hasSuppressedWorkSurfaces))
                {
                    object tmp;
                    occurence.CreateGeometryProxy(body, out tmp);

                    if (tmp is SurfaceBodyProxy proxy)
                        bodies.Add(proxy);
                }
            }
            return bodies;
        }

        /// <summary>
        /// With a positive tolerance the box is widened by that amount on every side, and the
        /// bounds are inclusive. For example, with tolerance 0.1 and MinPoint.X 0, a point at X =
        /// -0.1 is inside. A zero or negative tolerance falls back to Box.Contains.
        /// </summary>
        public static bool IsInBounds(Box bounds, Point point, double tolerance)
        {
            if (tolerance <= 0)
                return bounds.Contains(point);

            return (point.X >= bounds.MinPoint.X - tolerance && point.X <= bounds.MaxPoint.X + tolerance) &&
                    (point.Y >= bounds.MinPoint.Y - tolerance && point.Y <= bounds.MaxPoint.Y + tolerance) &&
                    (point.Z >= bounds.MinPoint.Z - tolerance && point.Z <= bounds.MaxPoint.Z + tolerance);
        }

        /// <summary>
        /// Measures how far the bodies' vertices spread along a direction. A plane is built through
        /// the corner of the combined range box, with its normal along the direction. The result is
        /// the gap between the smallest and largest vertex distance to that plane, converted from
        /// centimeters to millimeters. For example, distances 2 and 5 give 3 cm, or 30 mm.
        /// </summary>
        public static Millimeter GetExtentionLength(ICollection<SurfaceBody> surfaceBodies, UnitVector extentionDir)
        {
            if (surfaceBodies == null)
            {
                return Millimeter.Null;
            }

            // Null bodies and bodies without vertices are dropped, and an empty result returns
            // Millimeter.Null rather than zero.
            var validBodies = surfaceBodies.Where(b => b?.Vertices != null && b.Vertices.Count > 0).ToList();

            if (validBodies.Count == 0)
                return Millimeter.Null;

            var maxDist = double.MinValue;
            var minDist = double.MaxValue;

            TransientGeometry geo = (validBodies.First()?.Application as global::Inventor.Application)
                ?.TransientGeometry;

            if (geo == null)
            {
                return Millimeter.Null;
            }

            // The first body's box is copied before Extend, so its own RangeBox is not changed.
            // Each body then extends the copy with its min and max corners.
            var bodyBox = validBodies.First().RangeBox.Copy();
            foreach (var body in validBodies)
            {
                bodyBox.Extend(body.RangeBox.MinPoint);
                bodyBox.Extend(body.RangeBox.MaxPoint);
            }
            // The length, the sum of the X and Y extents, only scales the normal vector.
            // CreatePlane uses that vector as the plane normal, so the measured distances follow
            // the direction alone.
            var extentionDirLen = (bodyBox.MaxPoint.X - bodyBox.MinPoint.X) + (bodyBox.MaxPoint.Y - bodyBox.MinPoint.Y);
            var extentionDirectionVector = extentionDir.AsVector();
            extentionDirectionVector.ScaleBy(extentionDirLen * 2);
            var ret = geo.CreatePlane(bodyBox.MaxPoint, extentionDirectionVector);

            foreach (var body in validBodies)
            {
                foreach (Vertex vertex in body.Vertices)
                {
                    var newDist = ret.DistanceTo(vertex.Point);

                    if (newDist > maxDist)
                    {
                        maxDist = newDist;
                    }

                    if (newDist < minDist)
                    {
                        minDist = newDist;
                    }
                }
            }

            return Centimeter.ToMillimeter((maxDist - minDist));
        }

        /// <summary>
        /// Height of all bodies' range boxes taken together along global Z, converted from
        /// centimeters to millimeters. For example, one box spanning Z 1..2 and another 3..4 give 3
        /// cm, or 30 mm. A null or empty collection returns Millimeter.Null.
        /// </summary>
        public static Millimeter GetZExtentionLength(ICollection<SurfaceBody> surfaceBodies)
        {
            if (surfaceBodies == null)
                return Millimeter.Null;

            if (surfaceBodies.Count == 0)
                return Millimeter.Null;

            BBox3D combinedBox = new BBox3D();

            foreach (var surfaceBody in surfaceBodies)
            {
                var box = surfaceBody.RangeBox;
                combinedBox.Add(GeometryFactory.Create(box.MinPoint));
                combinedBox.Add(GeometryFactory.Create(box.MaxPoint));
            }

            return Centimeter.ToMillimeter(combinedBox.Max.Z - combinedBox.Min.Z);
        }

        /// <summary>
        /// Decides whether two faces meeting at a straight edge have consistently oriented normals,
        /// with inversion flags applied. Equal normals (within 1E-6) are aligned, and normals
        /// summing to about zero are not. Otherwise each face is probed beside the edge, and the
        /// probe is projected into the plane across the edge. The faces are aligned when their
        /// projected directions fall on opposite sides of the averaged normal.
        /// </summary>
        public static bool NormalsAligned(this Face face1, Face face2, LineSegment sharedEdge, in double toleranceNormalOpposition)
        {
            if (face1 == null || face2 == null || sharedEdge == null)
            {
                throw new ArgumentNullException("Could not align normals. Check parameters.");
            }

            var normalVectorF1 = GetNormal(face1, 1);
            var normalVectorF2 = GetNormal(face2, 1);

            if (normalVectorF1.Equals(normalVectorF2, 1E-6))
            {
                return true;
            }

            var avgNormal = normalVectorF1 + normalVectorF2;

            // check if normals are not oposite
            if (avgNormal.Equals(Vector3D.Null, toleranceNormalOpposition))
            {
                return false;
            }

            var initialPoint = GeometryFactory.Create(sharedEdge.StartPoint);
            var edgeDir = initialPoint.VectorTo(GeometryFactory.Create(sharedEdge.EndPoint)).AsUnitVector();

            var plane = new PRIBEREN.NetMath.Plane(initialPoint, edgeDir);

            var pointF1 = CalcPointOnFace(face1, sharedEdge);
            var pointF2 = CalcPointOnFace(face2, sharedEdge);

            UnitVector3D vec1 = initialPoint.VectorTo(plane.Project(pointF1)).AsUnitVector();
            UnitVector3D vec2 = initialPoint.VectorTo(plane.Project(pointF2)).AsUnitVector();

            var avgNormalUnitV = avgNormal.AsUnitVector();

            // The sign of (v × n)·edgeDir tells which side of the averaged normal v lies on,
            // looking along the edge. Opposite signs mean the normals both point outward or both
            // inward around the edge. A zero on either side returns false.
            var scalar1 = vec1.VectorProduct(avgNormalUnitV).ScalarProduct(edgeDir);
            var scalar2 = vec2.VectorProduct(avgNormalUnitV).ScalarProduct(edgeDir);

            return ((scalar1 > 0 && scalar2 < 0) || (scalar2 > 0 && scalar1 < 0));
        }

        /// <summary>
        /// Returns a point on the face 0.1 beside the segment's midpoint. If neither side hits the
        /// face, the face's own PointOnFace is used.
        /// </summary>
        private static PRIBEREN.NetMath.Point3D CalcPointOnFace(in Face face, in LineSegment lineSeg)
        {
            FaceOrientation orientation = CalcFaceOrientation(face, lineSeg.StartPoint, lineSeg.EndPoint,
                lineSeg.MidPoint, out Point pointOnFace);

            if (pointOnFace == null)
            {
                pointOnFace = face.PointOnFace;
            }

            return GeometryFactory.Create(pointOnFace);
        }

        /// <summary>
        /// Probes both sides of an edge at its midpoint. The offset is edgeDir × faceNormal,
        /// normalised to length 0.1. A probe within 0.09 of the face counts as on it. The + side is
        /// Right and is tried first, then the - side is Left. The 0.09 limit is below the 0.1 step,
        /// so a probe point that has left the face by the full step is not accepted.
        /// </summary>
        private static FaceOrientation CalcFaceOrientation(in Face face, in Point startPoint, in Point endPoint,
            in Point midPoint, out Point pointOnFace)
        {
            var edgeDir = startPoint.VectorTo(endPoint);
            var faceNormal = GetNormal(face, 1);
            var crossProduct = edgeDir.CrossProduct(GeometryFactory.Create(faceNormal));
            crossProduct.Normalize();
            crossProduct.ScaleBy(0.1);

            var offset = midPoint.Copy();
            offset.TranslateBy(crossProduct);

            if (IsPointInside(face, offset, 0.09))
            {
                pointOnFace = offset;
                return FaceOrientation.Right;
            }

            offset = midPoint.Copy();
            // The vector is reversed in place, so the second probe lies the same 0.1 on the
            // opposite side.
            crossProduct.ScaleBy(-1);
            offset.TranslateBy(crossProduct);

            if (IsPointInside(face, offset, 0.09))
            {
                pointOnFace = offset;
                return FaceOrientation.Left;
            }

            pointOnFace = null;
            return FaceOrientation.None;
        }

        /// <summary>
        /// Straight segments pass at once. A null edge, null faces or a closed edge (endpoints
        /// within 1e-5) fail. Otherwise a line is drawn through the endpoints. For each adjacent
        /// face, the points picked by GetFarmostPoint along ±normal and ±(edge direction × normal)
        /// must all lie within tolerance of that line.
        /// </summary>
        public static bool CheckCurvature(Edge edge, double tolerance)
        {
            if (edge == null)
                return false;

            if (edge.Geometry is LineSegment)
            {
                return true;
            }

            var faces = edge.Faces;
            if (faces == null)
            {
                return false;
            }

            TransientGeometry g = (edge.Application as global::Inventor.Application)
                ?.TransientGeometry;

            var p1 = edge.StartVertex.Point;
            var p2 = edge.StopVertex.Point;

            if (p1.IsEqualTo(p2, 1e-5))
            {
                return false;
            }

            var dir = p1.VectorTo(p2);

            Line line = g.CreateLine(p1, dir);

            foreach (Face face in faces)
            {
                // GetFaceNormal ignores the inversion flag, which does not matter here because
                // both signs of each direction are tested.
                var normal = GeometryFactory.Create(GetFaceNormal(face));
                var point = g.GetFarmostPoint(edge, normal);
                if (line.DistanceTo(point) > tolerance)
                {
                    return false;
                }

                point = g.GetFarmostPoint(edge, g.CreateUnitVector(-normal.X, -normal.Y, -normal.Z));
                if (line.DistanceTo(point) > tolerance)
                {
                    return false;
                }

                var orthoVector = dir.AsUnitVector().CrossProduct(normal);
                point = g.GetFarmostPoint(edge, orthoVector);
                if (line.DistanceTo(point) > tolerance)
                {
                    return false;
                }

                point = g.GetFarmostPoint(edge, g.CreateUnitVector(-orthoVector.X, -orthoVector.Y, -orthoVector.Z));
                if (line.DistanceTo(point) > tolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The end of the edge that lies farthest along the direction.
        /// </summary>
        private static Point GetFarmostPoint(this TransientGeometry geometry, Edge edge, UnitVector direction)
        {
            var start = edge.StartVertex.Point;
            var stop = edge.StopVertex.Point;
            var dir = direction.AsVector();
            return geometry.CreatePoint(0, 0, 0).VectorTo(start).DotProduct(dir) >= geometry.CreatePoint(0, 0, 0).VectorTo(stop).DotProduct(dir)
                ? start.Copy()
                : stop.Copy();
        }

        /// <summary>
        /// Raw geometric normal, without the inversion flag. Planes return their normal directly.
        /// Other surfaces find the parameters of PointOnFace and evaluate the normal there, so one
        /// interior point decides the normal even on curved faces.
        /// </summary>
        private static UnitVector3D GetFaceNormal(Face face)
        {
            if (face.Geometry is global::Inventor.Plane p)
            {
                return GeometryFactory.Create(p.Normal);
            }

            var evaluator = face.Evaluator;
            var point = new[] { face.PointOnFace.X, face.PointOnFace.Y, face.PointOnFace.Z };

            var guessParams = new double[2];
            var maxDeviations = new double[2];
            var parameters = new double[2];
            var solutionNatures = new SolutionNatureEnum[2];
            evaluator.GetParamAtPoint(ref point, ref guessParams, ref maxDeviations, ref parameters, ref solutionNatures);

            var n = new double[3];
            evaluator.GetNormal(ref parameters, ref n);
            return (new Vector3D(n[0], n[1], n[2])).AsUnitVector();
        }

        /// <summary>
        /// Straight-line distance between the end vertices, which is the chord length for curved
        /// edges.
        /// </summary>
        public static double GetLength(in Edge edge)
        {
            Point p1 = edge.StartVertex.Point;
            Point p2 = edge.StopVertex.Point;

            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2) + Math.Pow(p1.Z - p2.Z, 2));
        }

        /// <summary>
        /// Collects the edges collinear with the given edge. The starting set is every parallel
        /// segment (within 1E-2) that overlaps the edge (within 1E-4). In recursive mode, remaining
        /// parallel segments that touch or overlap any member are added repeatedly, so a chain
        /// grows through gaps of touching pieces. The edge itself is returned only if it is among
        /// the segments.
        /// </summary>
        public static ICollection<EdgeProxy> FindChain(EdgeProxy edge, bool recursive, List<Tuple<EdgeProxy, LineSegment3D>> segments)
        {
            var dir = GeometryFactory.CreateUnitVector(edge);
            var parallelSegments = segments.Where(e => (e.Item2.Direction.IsParallel(dir, _ParallelismTolerance))).ToList();

            var collinear = new List<Tuple<EdgeProxy, LineSegment3D>>();
            var seg = Tuple.Create(edge, GeometryFactory.Create(edge));
            foreach (var s in parallelSegments)
            {
                if (seg.Item2.OverlapWith(s.Item2, _OverlapTolerance))
                {
                    collinear.Add(s);
                }
            }

            // Seeds are removed from the candidate list so later passes never test or add them
            // twice.
            foreach (var s in collinear)
            {
                parallelSegments.Remove(s);
            }

            if (recursive)
            {
                bool Found;
                // After each addition both loops are abandoned and the scan restarts. The lists
                // were just changed, and continuing a foreach over them would throw. The loop ends
                // after a full pass adds nothing.
                do
                {
                    Found = false;
                    foreach (var s in parallelSegments)
                    {
                        foreach (var c in collinear)
                        {
                            if (c.Item2.IsNeighbour(s.Item2, _OverlapTolerance) || c.Item2.OverlapWith(s.Item2, _OverlapTolerance))
                            {
                                collinear.Add(s);
                                parallelSegments.Remove(s);
                                Found = true;
                                break;
                            }
                        }
                        if (Found)
                        {
                            break;
                        }
                    }
                } while (Found);
            }

            return collinear.Select(n => n.Item1).ToList();
        }

        /// <summary>
        /// QDistanceTo from the nearer of the edge's two end vertices to the point.
        /// </summary>
        public static double GetQDist(this EdgeProxy from, Point3D to)
        {
            var d1 = GeometryFactory.Create(from.StartVertex).QDistanceTo(to);
            var d2 = GeometryFactory.Create(from.StopVertex).QDistanceTo(to);
            return (d1 < d2 ? d1 : d2);
        }

        /// <summary>
        /// True for zero or one face. Otherwise every normal, inversion included, must match the
        /// first within 0.02. A face flagged as inverted therefore breaks equality with an
        /// unflagged coplanar face.
        /// </summary>
        internal static bool AreNormalsEqual(ICollection<FaceProxy> faces)
        {
            if (faces.Count <= 1) return true;
            var normal = GeometryHelper.GetNormal(faces.First());
            foreach (var face in faces)
            {
                if (!GeometryHelper.GetNormal(face).Equals(normal, 0.02))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Conditional on DEBUG, so in other builds the calls and their argument expressions are
        /// dropped entirely. Prints the edge and then its two vertices, indented 2 further.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugOut(in Edge edge, in int indent = 0)
        {
            var spc = new string(' ', indent);
            Debug.WriteLine($"{spc}Edge [{edge}] :");

            DebugOut(edge.StartVertex, 2 + indent);
            DebugOut(edge.StopVertex, 2 + indent);

            Debug.WriteLine($"{spc}------");
        }

        [Conditional("DEBUG")]
        public static void DebugOut(in Vertex vertex, in int indent)
        {
            var spc = new string(' ', indent);
            Debug.WriteLine($"{spc}Vertex [{vertex}] : P({vertex.Point.X},{vertex.Point.Y},{vertex.Point.Z})");
        }

        /// <summary>
        /// Start then stop vertex. A closed edge yields the same vertex twice, so callers that need
        /// unique vertices deduplicate.
        /// </summary>
        internal static IEnumerable<Vertex> GetVertices(EdgeProxy edge)
        {
            yield return edge.StartVertex;
            yield return edge.StopVertex;
        }

        /// <summary>
        /// GetArcData fills the arrays with center, normal and reference vector. The middle point
        /// itself is computed by Arc3D from those values and the angle range.
        /// </summary>
        public static Point3D CalculateMiddlePoint(Arc3d arc)
        {
            double[] center = new double[] { },
                     normal = new double[] { },
                     refVector = new double[] { };
            double radius, startAngle, endAngle;

            arc.GetArcData(ref center, ref normal, ref refVector, out radius, out startAngle, out endAngle);

            var pt = new Point3D(center[0], center[1], center[2]);
            var nv = new Vector3D(normal[0], normal[1], normal[2]);
            var rv = new Vector3D(refVector[0], refVector[1], refVector[2]);

            return Arc3D.CalculateMiddlePoint(pt, nv, rv, radius, startAngle, endAngle);
        }

        /// <summary>
        /// 2D variant: GetArcData fills the center, and Arc2D computes the point from the center,
        /// radius and angles.
        /// </summary>
        public static Point2D CalculateMiddlePoint(Arc2d arc)
        {
            double[] center = new double[] { };
            double radius, startAngle, endAngle;

            arc.GetArcData(ref center, out radius, out startAngle, out endAngle);
            return Arc2D.CalculateMiddlePoint(new Point2D(center[0], center[1]), radius, startAngle, endAngle);
        }
        /// <summary>
        /// Location of a point, vertex, work point or coordinate system (its origin).
        /// </summary>
        static Point3D GetPoint3D<TCordSys>(TCordSys location)
        {
            switch (location)
            {
                case Point3D point3D: return point3D;
                case Point point: return GeometryFactory.Create(point);
                case Vertex vertex: return GeometryFactory.Create(vertex);
                case WorkPoint workPoint: return GeometryFactory.Create(workPoint.Point);
                case Matrix matrix: return GeometryFactory.Create(matrix).Origin;
                case Matrix3D matrix3D: return matrix3D.Origin;
                default: throw new ArgumentException("unknown location type " + typeof(TCordSys).Name);
            }
        }

        /// <summary>
        /// Accepts any mix of the types GetPoint3D understands. Locations match by Point3D.Equals,
        /// with no explicit tolerance.
        /// </summary>
        public static bool IsAtSameLocation<TCordSys1, TCordSys2>(TCordSys1 location1, TCordSys2 location2)
        {
            var p1 = GetPoint3D(location1);
            var p2 = GetPoint3D(location2);
            return p1.Equals(p2);
        }

        /// <summary>
        /// With a single face, returns that face's normal. With two faces, returns the normalised
        /// sum, e.g. (0,0,1) and (1,0,0) give about (0.707,0,0.707). Opposite normals summing to
        /// zero fall back to the first face's normal. Inversion flags apply throughout.
        /// </summary>
        internal static UnitVector3D GetNormal(FaceProxy face1, FaceProxy face2)
        {
            if (face1 == null && face2 == null)
            {
                throw new Exception("At least one face is needed");
            }

            if (face1 != null)
            {
                var normal = GetNormal3D(face1);
                if (face2 == null)
                {
                    return normal.AsUnitVector();
                }

                var normal2 = normal + GetNormal3D(face2);

                if (normal2.Equals(Vector3D.Null))
                {
                    return normal.AsUnitVector();
                }
                else
                {
                    return normal2.AsUnitVector();
                }
            }
            else
            {
                return GetNormal3D(face2).AsUnitVector();
            }
        }

        /// <summary>
        /// Orders all end points along sortingDir and spans the first and last. x sorts before y
        /// when the vector x→y points along sortingDir. For example, with dir (1,0,0) and points at
        /// X 3, 1, 2, the segment runs from X 1 to X 3.
        /// </summary>
        internal static LineSegment3D GetCoveringLineSegment(IList<EdgeProxy> edges, UnitVector3D sortingDir)
        {
            IEnumerable<Point> GetPoints()
            {
                foreach (var edge in edges)
                {
                    yield return edge.StartVertex.Point;
                    yield return edge.StopVertex.Point;
                }
            }
            int comparer(Point x, Point y)
            {
                var xy = x.VectorTo(y);
                var xyVector = new UnitVector3D(xy.X, xy.Y, xy.Z);

                var scalarProduct = xyVector.ScalarProduct(sortingDir);

                if (scalarProduct > 0)
                    return -1;
                if (scalarProduct < 0)
                    return 1;
                return 0;
            }
            var points = GetPoints().ToList();
            points.Sort(comparer);
            return new LineSegment3D(GeometryFactory.Create(points.First()), GeometryFactory.Create(points.Last()));
        }

        /// <summary>
        /// Largest distance from any distinct vertex of the edges to their covering segment along
        /// dir. This measures how far a nominally straight run of edges strays from one axis. Fewer
        /// than two edges gives 0.
        /// </summary>
        public static double GetMaxDeviationFromAxis(this IList<EdgeProxy> edges, UnitVector3D dir)
        {
            if (edges == null || edges.Count < 2)
            {
                return 0.0;
            }

            var lsegment = GetCoveringLineSegment(edges, dir);
            IEnumerable<Vertex> Vertices() => edges.SelectMany(GetVertices).Distinct(VertexComparer.Default);
            double GetDist(Vertex vertex)
            {
                var point = GeometryFactory.Create(vertex);
                return lsegment.DistanceToLineSegment(point);
            }
            return Vertices().Select(GetDist).Max();
        }

        /// <summary>
        /// Only SurfaceInv surfaces are supported. Any other implementation throws.
        /// </summary>
        internal static ComponentOccurrence GetFrameworkOccurence(IPlanarSurface surface)
        {
            if (!(surface is SurfaceInv s)) throw new Exception("Unknown surface");
            return s.GetParentOccurence();
        }

        /// <summary>
        /// First item whose converted segment equals the given one within tolerance. default is
        /// returned when none matches.
        /// </summary>
        private static T FindObject<T>(List<T> objects, GeometryConverter<T> factory, LineSegment3D lineSegment, double tolefance)
        {
            foreach (var item in objects)
            {
                if (factory.Create(item).GeometryEquals(lineSegment, tolefance))
                {
                    return item;
                }
            }

            return default;
        }

        /// <summary>
        /// First item with either end point at the given point. Items are checked in list order, so
        /// the earliest match wins when several touch.
        /// </summary>
        private static T FindObject<T>(List<T> objects, GeometryConverter<T> factory, Point3D point, double tolefance)
        {
            foreach (var item in objects)
            {
                var line = factory.Create(item);

                if (line.StartPoint.Equals(point, tolefance))
                {
                    return item;
                }

                if (line.EndPoint.Equals(point, tolefance))
                {
                    return item;
                }
            }

            return default;
        }

        /// <summary>
        /// Reorders the list in place into an end-to-end chain. The list starts with the items
        /// matching first and second, then keeps adding the item that touches the current free end.
        /// For example, with first A–B and second B–C the free end is C; an item C–D is next and
        /// moves the free end to D. Endpoint matching uses 1E-7.
        /// </summary>
        internal static void SortObjects<T>(List<T> objects, LineSegment3D first, LineSegment3D second)
        {
            var tolerance = 0.1 * 1E-6;
            var objs = objects.ToList();
            objects.Clear();

            var factory = new GeometryConverter<T>();
            var firstEdge = FindObject(objs, factory, first, tolerance);
            objects.Add(firstEdge);
            objs.Remove(firstEdge);

            {
                var secondEdge = FindObject(objs, factory, second, tolerance);
                objects.Add(secondEdge);
                objs.Remove(secondEdge);
            }

            // The free end is the end of second that is not shared with first.
            var point = second.StartPoint;
            if (first.StartPoint.Equals(point, tolerance) || first.EndPoint.Equals(point, tolerance))
            {
                point = second.EndPoint;
            }

            LineSegment3D seg = second;
            while (objs.Count > 0)
            {
                var obj = FindObject(objs, factory, point, tolerance);
                objects.Add(obj);
                if (obj == null)
                {
                    obj = objs[0];
                    objects.Add(obj);
                }
                var edge = factory.Create(obj);
                objs.Remove(obj);

                // The next free end is the new item's end not shared with the previous segment.
                point = edge.StartPoint;
                if (seg.StartPoint.Equals(point, tolerance) || seg.EndPoint.Equals(point, tolerance))
                {
                    point = edge.EndPoint;
                }

                seg = edge;
            }
        }

        /// <summary>
        /// Converts the supported item kinds (edge proxies, bar routes, axes) to a line segment.
        /// Any other item gives null.
        /// </summary>
        class GeometryConverter<T>
        {
            public LineSegment3D Create(T item)
            {
                if (item is EdgeProxy ep)
                {
                    return GeometryFactory.Create(ep);
                }
                else if (item is IBar bar)
                {
                    return bar.Route.AsLineSegment();
                }
                else if (item is Axis axis)
                {
                    return axis.AsLineSegment();
                }
                return null;
            }
        }

        /// <summary>
        /// EdgeProxy-typed entry point to the generic chain sort.
        /// </summary>
        internal static void SortObjects(List<EdgeProxy> objects, LineSegment3D first, LineSegment3D second)
        {
            SortObjects<EdgeProxy>(objects, first, second);
        }

        internal static void SortBars(List<IBar> bars, IBar bar1, IBar bar2)
        {
        }

        /// <summary>
        /// Faces come from the element's framework, which must be an ElementFrameworkImpl. Any
        /// other framework throws InvalidOperationException.
        /// </summary>
        public static ICollection<FaceProxy> GetFaces(this IElementRef element) => ((element.Framework as ElementFrameworkImpl) ?? throw new InvalidOperationException("framework cannot provide any face proxies")).GetFaces();
    }
}
