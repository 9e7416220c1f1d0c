namespace Model.Impl.Inventor.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Inventor;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Libraries;
    using PRIBEREN.NetMath;
    using Plane = PRIBEREN.NetMath.Plane;

    /// <summary>
    /// Extension forms of the attribute, component and geometry helpers on Inventor objects.
    /// </summary>
    public static class InventorExtensions
    {
        #region Attributes

        internal static IGenData GetGenData(this ClientFeature feature, bool createIfNull = true) => AttributeHelper.GetGenData(feature, createIfNull);
        internal static IGenData GetGenData(this EdgeProxy edge, bool createIfNull = true) => AttributeHelper.GetGenData(edge, createIfNull);
        internal static IGenData GetGenData(this Face face, bool createIfNull = true) => AttributeHelper.GetGenData(face, createIfNull);
        internal static IGenData GetGenData(this FaceProxy face, bool createIfNull = true) => AttributeHelper.GetGenData(face, createIfNull);

        internal static AttributeSet GetAttributeSet(this EdgeProxy edge, bool addIfNotExists = false) => AttributeHelper.GetAttributeSet(edge, addIfNotExists);

        internal static void DeleteAttributeSet(this EdgeProxy edge, bool onlyIfEmpty) => AttributeHelper.DeleteAttributeSet(edge, onlyIfEmpty);
        internal static void DeleteAttributeSet(this Face face, bool onlyIfEmpty) => AttributeHelper.DeleteAttributeSet(face, onlyIfEmpty);
        internal static void DeleteAttributeSet(this FaceProxy face, bool onlyIfEmpty) => AttributeHelper.DeleteAttributeSet(face, onlyIfEmpty);

        #endregion

        #region Components

        internal static bool IsValid(this ComponentOccurrence occurrence) => ComponentHelper.IsValid(occurrence);

        internal static global::Inventor.Material GetMaterial(this PartComponentDefinition definition, MaterialFamily family) => ComponentHelper.GetMaterial(definition, family);

        internal static WorkPlane CreatePlane(this WorkPlanes workPlanes, Point3D basePoint, UnitVector3D xAxis, UnitVector3D yAxis, Matrix3D mtx = null, bool constrMode = true)
            => ComponentHelper.CreatePlane(workPlanes, basePoint, xAxis, yAxis, mtx, constrMode);

        #endregion

        #region Geometry conversion

        internal static Point3D Create(this Point point) => GeometryFactory.Create(point);
        internal static Point Create(this Point3D point) => GeometryFactory.Create(point);
        internal static Vector Create(this Vector3D vector) => GeometryFactory.Create(vector);
        internal static Point3D Create(this Vertex vertex) => GeometryFactory.Create(vertex);
        internal static UnitVector3D Create(this UnitVector vector) => GeometryFactory.Create(vector);
        internal static Matrix3D Create(this Matrix matrix) => GeometryFactory.Create(matrix);
        internal static Plane Create(this global::Inventor.Plane plane) => GeometryFactory.Create(plane);
        internal static LineSegment3D Create(this EdgeProxy edge) => GeometryFactory.Create(edge);
        internal static UnitVector3D CreateUnitVector(this EdgeProxy edge) => GeometryFactory.CreateUnitVector(edge);
        internal static UnitVector3D GetDirection(this EdgeProxy edge) => GeometryFactory.GetDirection(edge);
        internal static LineSegment CreateLineSegment(this Edge edge) => GeometryFactory.CreateLineSegment(edge);

        #endregion

        #region Geometry queries

        internal static Vector3D GetNormal3D(this FaceProxy face) => GeometryHelper.GetNormal3D(face);

        /// <summary>
        /// Normal of the face's surface at the point, as the surface evaluator gives it.
        /// </summary>
        internal static UnitVector3D GetNormalAtPoint(this FaceProxy face, Point3D point)
        {
            var points = new[] { point.X, point.Y, point.Z };
            var normals = new double[3];
            face.Evaluator.GetNormalAtPoint(ref points, ref normals);
            return new UnitVector3D(normals[0], normals[1], normals[2]);
        }

        /// <summary>
        /// True when both face normals stand perpendicular to the axis, that is both faces run
        /// along it.
        /// </summary>
        internal static bool NormalsAligned(this Face face1, Face face2, LineSegment axis, double tolerance)
        {
            var dir = GeometryFactory.Create(axis.Direction);
            return Math.Abs(GeometryHelper.GetNormal(face1).ScalarProduct(dir)) <= tolerance
                && Math.Abs(GeometryHelper.GetNormal(face2).ScalarProduct(dir)) <= tolerance;
        }

        /// <summary>
        /// Squared distance from the point to the middle of the edge.
        /// </summary>
        internal static double GetQDist(this EdgeProxy edge, Point3D point)
        {
            var start = GeometryFactory.Create(edge.StartVertex);
            var stop = GeometryFactory.Create(edge.StopVertex);
            double x = (start.X + stop.X) / 2 - point.X, y = (start.Y + stop.Y) / 2 - point.Y, z = (start.Z + stop.Z) / 2 - point.Z;
            return x * x + y * y + z * z;
        }

        /// <summary>
        /// Largest distance of an edge end from the line through the first edge's start along dir;
        /// 0 for no edges.
        /// </summary>
        internal static double GetMaxDeviationFromAxis(this List<EdgeProxy> edges, UnitVector3D dir)
        {
            if (edges == null || edges.Count == 0)
                return 0;

            var origin = GeometryFactory.Create(edges[0].StartVertex);
            double max = 0;
            foreach (var edge in edges)
            {
                foreach (var vertex in new[] { edge.StartVertex, edge.StopVertex })
                {
                    var v = origin.VectorTo(GeometryFactory.Create(vertex));
                    var along = v.ScalarProduct(dir);
                    var dist = Math.Sqrt(Math.Max(0, v.ScalarProduct(v) - along * along));
                    max = Math.Max(max, dist);
                }
            }
            return max;
        }

        /// <summary>
        /// The end of the edge that lies farthest along the direction.
        /// </summary>
        internal static Point GetFarmostPoint(this TransientGeometry geometry, Edge edge, UnitVector direction)
        {
            var start = edge.StartVertex.Point;
            var stop = edge.StopVertex.Point;
            var dir = direction.AsVector();
            return geometry.CreatePoint(0, 0, 0).VectorTo(start).DotProduct(dir) >= geometry.CreatePoint(0, 0, 0).VectorTo(stop).DotProduct(dir)
                ? start.Copy()
                : stop.Copy();
        }

        #endregion
    }
}
