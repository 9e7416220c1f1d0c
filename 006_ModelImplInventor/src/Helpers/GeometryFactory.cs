/*
 * Converts between Inventor geometry objects and the PRIBEREN.NetMath and Model.Geometry types:
 * points, vectors, unit vectors, matrices, arcs, boxes, planes, line segments and sketch segments.
 * Conversions into Inventor go through the TransientGeometry object stored by Init, so Init must
 * run with a live application before any of them. Conversions out of Inventor only read
 * properties. The class also builds 2D rotate/mirror matrices and turns face proxies into Region3D
 * values. It does this by chaining each edge loop into a Loop3D and combining the per-face
 * regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIBEREN.Model.Geometry;

using PRIBEREN.NetMath;
using TG = Inventor.TransientGeometry;

namespace Model.Impl.Inventor.Helpers
{
    using Inventor = global::Inventor;
    public static class GeometryFactory
    {
        /// <summary>
        /// Set only by Init and null until then. Init(null) also leaves it null, so every method
        /// that creates Inventor geometry fails on its first _TG call until a real application has
        /// been passed.
        /// </summary>
        static TG _TG;
        /// <summary>
        /// Distance tolerance used to decide that an edge's start and stop vertices coincide.
        /// </summary>
        const double _Epsilon = 1e-6;

        public static void Init(Inventor.Application application) => _TG = application?.TransientGeometry;
        

        public static Point2D Create(Inventor.SketchPoint sketchPoint) => Create(sketchPoint.Geometry);
        public static Inventor.Vector2d Create(Vector2D v) => _TG.CreateVector2d(v.X, v.Y);
        public static Point2D Create(Inventor.Point2d point) => new Point2D(point.X, point.Y);
        public static Inventor.Point2d Create(Point2D point) => _TG.CreatePoint2d(point.X, point.Y);

        public static Arc2D Create(Inventor.SketchArc sketchArc) => Create(sketchArc.Geometry);
        public static Arc2D Create(Inventor.Arc2d arc) => new Arc2D(Create(arc.Center), arc.Radius,
                                                                    arc.StartAngle, arc.SweepAngle);


        /// <summary>
        /// A transient Inventor segment between the edge's two vertex points; a null edge gives
        /// null.
        /// </summary>
        public static Inventor.LineSegment CreateLineSegment(this Inventor.Edge edge) => edge == null ? null :
            _TG.CreateLineSegment(edge.StartVertex.Point, edge.StopVertex.Point);

        /// <summary>
        /// When start and stop coincide within _Epsilon, as on an edge that closes on itself, the
        /// direction is taken toward PointOnEdge instead. Using stop there would give a zero vector
        /// with no direction.
        /// </summary>
        public static UnitVector3D GetDirection(this Inventor.EdgeProxy edge)
        {
            var start = Create(edge.StartVertex);
            var stop = Create(edge.StopVertex);
            if (start.Equals(stop, _Epsilon))
                return start.VectorTo(Create(edge.PointOnEdge)).AsUnitVector();

            return start.VectorTo(stop).AsUnitVector();
        }
        /// <summary>
        /// A null edge gives null rather than throwing.
        /// </summary>
        public static LineSegment3D Create(this Inventor.EdgeProxy edge) => edge == null ? null : CreateLineSegment(edge);
        /// <summary>
        /// Coincident vertices give null instead of a zero-length segment.
        /// </summary>
        static LineSegment3D CreateLineSegment(Inventor.EdgeProxy edge)
        {
            var start = Create(edge.StartVertex);
            var stop = Create(edge.StopVertex);
            if (start.Equals(stop, _Epsilon))
                return null;

            return new LineSegment3D(start, stop);
        }
        /// <summary>
        /// Unlike the EdgeProxy version, this makes no coincidence check, so a closed edge yields a
        /// zero-length segment.
        /// </summary>
        public static LineSegment3D CreateLineSegment3D(Inventor.Edge edge) => edge == null ?
            null : new LineSegment3D(Create(edge.StartVertex), Create(edge.StopVertex));

        public static Point3D Create(this Inventor.Point point) => new Point3D(point.X, point.Y, point.Z);

        public static Inventor.Point Create(this Point3D point) => _TG.CreatePoint(point.X, point.Y, point.Z);

        public static Inventor.Vector Create(this Vector3D vector) => _TG.CreateVector(vector.X, vector.Y, vector.Z);
        public static Vector3D Create(Inventor.Vector vector) => new Vector3D(vector.X, vector.Y, vector.Z);


        public static Point3D Create(this Inventor.Vertex vertex) => Create(vertex.Point);

        public static Inventor.UnitVector Create(UnitVector3D v) => _TG.CreateUnitVector(v.X, v.Y, v.Z);
        /// <summary>
        /// These take the plain start-to-stop vector, without the PointOnEdge fallback that
        /// GetDirection uses for closed edges.
        /// </summary>
        public static UnitVector3D CreateUnitVector(Inventor.Vertex Start, Inventor.Vertex End) => Create(Start).VectorTo(Create(End)).AsUnitVector();
        public static UnitVector3D CreateUnitVector(Inventor.Edge edge) => Create(edge.StartVertex).VectorTo(Create(edge.StopVertex)).AsUnitVector();
        public static UnitVector3D CreateUnitVector(this Inventor.EdgeProxy edge) => Create(edge.StartVertex).VectorTo(Create(edge.StopVertex)).AsUnitVector();
        public static UnitVector3D CreateUnitVector(Inventor.Vector vector) => new UnitVector3D(vector.X, vector.Y, vector.Z);
        public static Inventor.UnitVector CreateUnitVector(Vector3D vector) => _TG.CreateUnitVector(vector.X, vector.Y, vector.Z);
        
        /// <summary>
        /// The plane is built from the work plane's root point and normal.
        /// </summary>
        public static Plane Create(Inventor.WorkPlane workPlane) => new Plane(Create(workPlane.Plane.RootPoint),
            Create(workPlane.Plane.Normal));

        public static UnitVector3D Create(this Inventor.UnitVector vector) => new UnitVector3D(vector.X, vector.Y, vector.Z);


        /// <summary>
        /// Origin and all three axes are copied into a new Inventor matrix through
        /// SetCoordinateSystem.
        /// </summary>
        public static Inventor.Matrix Create(Matrix3D matrix)
        {
            var origin = matrix.Origin;
            var xAxis = matrix.XAxis;
            var yAxis = matrix.YAxis;
            var zAxis = matrix.ZAxis;

            var imatrix = _TG.CreateMatrix();
            imatrix.SetCoordinateSystem(Create(origin), Create(xAxis), Create(yAxis), Create(zAxis));

            return imatrix;
        }


        /// <summary>
        /// Embeds a 2D transform in 3D: origin and axes get z 0 and the Z axis is (0, 0, 1). A
        /// non-zero z then replaces only the translation's Z and keeps its X and Y. For example,
        /// origin (2, 3) with z = 5 gives translation (2, 3, 5).
        /// </summary>
        public static Inventor.Matrix Create(Matrix2D matrix, double z = 0)
        {
            var origin = matrix.Origin;
            var xAxis = matrix.XAxis;
            var yAxis = matrix.YAxis;

            var imatrix = _TG.CreateMatrix();
            imatrix.SetCoordinateSystem(_TG.CreatePoint(origin.X, origin.Y, 0),
                _TG.CreateVector(xAxis.X, xAxis.Y, 0), _TG.CreateVector(yAxis.X, yAxis.Y, 0), _TG.CreateVector(0, 0, 1));
            if (z != 0)
                imatrix.SetTranslation(_TG.CreateVector(imatrix.Translation.X, imatrix.Translation.Y, z), false);

            return imatrix;
        }

        /// <summary>
        /// Copies origin and both axes into a new Inventor 2D matrix.
        /// </summary>
        public static Inventor.Matrix2d Create(Matrix2D matrix)
        {
            var origin  = matrix.Origin;
            var xAxis   = matrix.XAxis;
            var yAxis   = matrix.YAxis;

            var imatrix = _TG.CreateMatrix2d();
            imatrix.SetCoordinateSystem(_TG.CreatePoint2d(origin.X, origin.Y), _TG.CreateVector2d(xAxis.X, xAxis.Y), _TG.CreateVector2d(yAxis.X, yAxis.Y));

            return imatrix;
        }

        /// <summary>
        /// Reads the coordinate system back, which is the reverse of Create(Matrix2D).
        /// </summary>
        public static Matrix2D Create(Inventor.Matrix2d matrix)
        {
            matrix.GetCoordinateSystem(out var origin, out var xAxis, out var yAxis);

            return new Matrix2D(new Point2D(origin.X, origin.Y), new Vector2D(xAxis.X, xAxis.Y), new Vector2D(yAxis.X, yAxis.Y));
        }

        /// <summary>
        /// A null matrix gives null. Otherwise the origin and three axes are read and each is
        /// converted.
        /// </summary>
        public static Matrix3D Create(this Inventor.Matrix matrix)
        {
            if (matrix == null)
                return null;

            matrix.GetCoordinateSystem(out var origin, out var xAxis, out var yAxis, out var zAxis);
            return new Matrix3D(Create(origin), Create(xAxis), Create(yAxis), Create(zAxis));
        }

        /// <summary>
        /// A new Inventor box takes the min and max corners of the given box.
        /// </summary>
        public static Inventor.Box Create(BBox3D box)
        {
            var tg = _TG;
            var ibox = tg.CreateBox();
            ibox.MinPoint = Create(box.Min);
            ibox.MaxPoint = Create(box.Max);

            return ibox;
        }

        /// <summary>
        /// The sketch segments along the profile path, in path order; entities that give no
        /// segment are left out.
        /// </summary>
        public static List<ISegment2D> Create(Inventor.ProfilePath path)
            => path.OfType<Inventor.ProfileEntity>().Select(entity => Create(entity.SketchEntity)).Where(segment => segment != null).ToList();

        /// <summary>
        /// Lines become a LineSegment2D from start to end sketch point, and arcs are converted from
        /// their geometry. Circles and every other entity type give null, which the ProfilePath
        /// overload drops.
        /// </summary>
        public static ISegment2D Create(Inventor.SketchEntity entity)
        {
            var line = entity as Inventor.SketchLine;
            if (line != null)
                return new LineSegment2D(Create(line.StartSketchPoint), Create(line.EndSketchPoint));

            var arc = entity as Inventor.SketchArc;
            if (arc != null)
                return Create(arc);

            if (entity is Inventor.SketchCircle circle)
                return null;

            return null;
        }
        /// <summary>
        /// Gives half of a full circle with sweep π. With leftOrRight true, the arc runs from π/2
        /// to 3π/2; with false, it runs from −π/2 to π/2.
        /// </summary>
        internal static Arc2D Create(Inventor.SketchCircle circle, bool leftOrRight) => new Arc2D(
                Create(circle.CenterSketchPoint), circle.Radius, (leftOrRight ? 1 : -1) * Math.PI/2, Math.PI);

        public static Arc3D Create(Inventor.Arc3d arc3d)
        {
            return new Arc3D(Create(arc3d.Center), Create(arc3d.Normal).AsVector(), Create(arc3d.ReferenceVector).AsVector(),
                            arc3d.Radius, arc3d.StartAngle, arc3d.SweepAngle);
        }

        /// <summary>
        /// A negative sweep is rewritten so the sweep passed to CreateArc3d is never negative and
        /// the arc covers the same points. The start moves to start + sweep and the sweep becomes
        /// its magnitude: start 1.0 with sweep −0.5 becomes start 0.5 with sweep 0.5.
        /// </summary>
        public static Inventor.Arc3d Create(Arc3D arc3d)
        {
            Point3D center = default(Point3D); Vector3D normal = default(Vector3D), reference = default(Vector3D); double radius = 0, start = 0, swipe = 0;
            arc3d.GetData(ref center, ref normal, ref reference, ref radius, ref start, ref swipe);

            bool neg = swipe < 0;
            double s = neg ? start + swipe : start;
            double r = neg ? -swipe : swipe;
            return _TG.CreateArc3d(Create(center), CreateUnitVector(normal), CreateUnitVector(reference), radius, s, r);
        }


        /// <summary>
        /// Applies the same negative-sweep rewrite to the 2D arc. The arc lies in the plane z =
        /// zCoord with normal +Z and reference +X, so its angles are measured from the X axis as in
        /// 2D.
        /// </summary>
        public static Inventor.Arc3d CreateArc3d(Arc2D arc2d, double zCoord)
        {
            arc2d.GetData(out var center, out var r, out var s, out var e);
            bool neg = e < 0;
            double s1 = neg ? s + e : s;
            double e1 = neg ? -e : e;

            return _TG.CreateArc3d(_TG.CreatePoint(center.X, center.Y, zCoord), _TG.CreateUnitVector(0, 0, 1),
                                        _TG.CreateUnitVector(1, 0, 0), r, s1, e1);
        }

        public static Plane Create(this Inventor.Plane plane) => plane == null ? null :
                                         new Plane(Create(plane.RootPoint), Create(plane.Normal));
        /// <summary>
        /// Rotate sets a matrix that turns (0, −1) onto (0, 1), a half turn. Mirror builds a matrix
        /// that negates X and keeps Y. When both are set, the rotation matrix is transformed by the
        /// mirror and returned. When neither is set, a newly created matrix is returned.
        /// </summary>
        public static Inventor.Matrix2d CreateMatrixInv(bool Rotate, bool Mirror)
        {
            if (Rotate || Mirror)
            {
                Inventor.Matrix2d matrix1 = null;
                Inventor.Matrix2d matrix2 = null;
                if (Rotate)
                {
                    matrix1 = _TG.CreateMatrix2d();
                    matrix1.SetToRotateTo(_TG.CreateVector2d(0, -1), _TG.CreateVector2d(0, 1));
                }
                if (Mirror)
                {
                    matrix2 = _TG.CreateMatrix2d();
                    // Every cell is written explicitly, so the result maps (x, y) to (−x, y)
                    // whatever the new matrix held.
                    matrix2.set_Cell(1, 1, -1);
                    matrix2.set_Cell(1, 2, 0);
                    matrix2.set_Cell(1, 3, 0);
                    matrix2.set_Cell(2, 1, 0);
                    matrix2.set_Cell(2, 2, 1);
                    matrix2.set_Cell(2, 3, 0);
                    matrix2.set_Cell(3, 1, 0);
                    matrix2.set_Cell(3, 2, 0);
                    matrix2.set_Cell(3, 3, 1);
                }
                var matrix3 = matrix1;
                if (matrix3 == null)
                    matrix3 = matrix2;
                else if (matrix2 != null)
                    matrix3.TransformBy(matrix2);
                
                return matrix3;
            }
            else
                return _TG.CreateMatrix2d();
        }

        /// <summary>
        /// Returns null in these cases: the proxy cannot be cast to Face, the face has no edges,
        /// any loop has fewer than three edges, or Loop3D.Create rejects a loop. A face with edges
        /// but no edge loops throws. Otherwise each loop's edges are turned into segments in
        /// collection order and joined within tolerance, and the normal from GeometryHelper is
        /// passed to Region3D.TryCreate.
        /// </summary>
        public static Region3D CreateRegion(Inventor.FaceProxy faceProxy, double tolerance)
        {
            var face = faceProxy as Inventor.Face;
            if (face == null || face.Edges == null || face.Edges.Count == 0)
                return null;

            if (face.EdgeLoops.Count == 0)
                throw new Exception("no edge loops in face");


            var loops = new List<Loop3D>();
            foreach (Inventor.EdgeLoop iloop in face.EdgeLoops)
            {
                if (iloop.Edges.Count < 3)
                {
                    return null; //Invalid face(some time this happen for edge face)
                }

                var loop = Loop3D.Create(iloop.Edges.Cast<Inventor.Edge>().Select(e => CreateLineSegment3D(e)), tolerance);
                if(loop==null)
                    return null;

                loops.Add(loop);

            }

            var normal = GeometryHelper.GetNormal(face);
            return Region3D.TryCreate(loops, normal);
        }

        /// <summary>
        /// A null or empty collection gives null, and a single face is handled directly. With
        /// several faces, one face that fails to convert makes the whole result null, and only a
        /// full set of regions is combined.
        /// </summary>
        public static Region3D CreateRegion(ICollection<Inventor.FaceProxy> faces, double tolerance)
        {
            if (faces == null || faces.Count < 1)
                return null;

            if (faces.Count == 1)
                return CreateRegion(faces.First(), tolerance);

            var regs = new List<Region3D>();
            foreach (var face in faces)
            {
                var reg_i = CreateRegion(face, tolerance);
                if (reg_i == null)
                    return null;
                regs.Add(reg_i);
            }

            return PRIBEREN.Model.Geometry.Helper.CombineRegions(regs);
        }


    }
}
