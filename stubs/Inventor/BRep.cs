// Stand-in for the Autodesk Inventor API: bodies, faces, edges and vertices as plain records (no geometry kernel), their proxies, transient objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class Vertex
    {
        public Vertex(Point point) => Point = point;
        public Point Point { get; internal set; }
    }

    public class Vertices : ItemList<Vertex>
    {
        internal Vertices(IEnumerable<Vertex> items) : base(items) { }
    }

    public class Edge : InvObject
    {
        internal Edge(SurfaceBody body, Vertex start, Vertex stop) : base(body?.OwnerDocument)
        {
            Body = body;
            StartVertex = start;
            StopVertex = stop;
        }

        internal SurfaceBody Body { get; set; }
        public virtual Vertex StartVertex { get; }
        public virtual Vertex StopVertex { get; }
        /// <summary>
        /// Every edge reports a straight LineSegment between its two vertices, whereas Inventor
        /// returns the edge's true curve, such as a circle or an arc, for a curved edge.
        /// </summary>
        public virtual object Geometry => new LineSegment(StartVertex.Point.Copy(), StopVertex.Point.Copy());
        public virtual Faces Faces => new Faces(Body.Faces.Where(f => f.Edges.Contains(this)));

        public Point GetClosestPointTo(Point Point)
        {
            Point a = StartVertex.Point, b = StopVertex.Point;
            var ab = a.VectorTo(b);
            double l2 = ab.DotProduct(ab);
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, a.VectorTo(Point).DotProduct(ab) / l2));
            return new Point(a.X + ab.X * t, a.Y + ab.Y * t, a.Z + ab.Z * t);
        }
    }

    public class Edges : ItemList<Edge>
    {
        internal Edges(IEnumerable<Edge> items) : base(items) { }
    }

    public class EdgeLoop
    {
        internal EdgeLoop(IEnumerable<Edge> edges) => Edges = new Edges(edges);
        public Edges Edges { get; }
    }

    public class EdgeLoops : ItemList<EdgeLoop>
    {
        internal EdgeLoops(IEnumerable<EdgeLoop> items) : base(items) { }
    }

    /// <summary>A face: its surface (a Plane, or a Cylinder) and its bounding edges in one loop.</summary>
    public class Face : InvObject
    {
        static int _Keys;
        internal List<Edge> EdgeList = new List<Edge>();

        internal Face(SurfaceBody body, object geometry) : base(body?.OwnerDocument)
        {
            Body = body;
            Geometry = geometry;
            TransientKey = ++_Keys;
        }

        internal SurfaceBody Body { get; set; }
        public virtual object Geometry { get; internal set; }
        public int TransientKey { get; }
        /// <summary>
        /// Any face whose geometry is not a Plane is reported as a cylinder, even one with no
        /// geometry at all, whereas Inventor reports the real type of each surface.
        /// </summary>
        public SurfaceTypeEnum SurfaceType => Geometry is Plane ? SurfaceTypeEnum.kPlaneSurface : SurfaceTypeEnum.kCylinderSurface;
        public virtual SurfaceBody Parent => Body;
        public virtual Edges Edges => new Edges(EdgeList);
        /// <summary>
        /// All edges go into one loop, so a face with holes has no separate inner loops, unlike
        /// Inventor, which gives one loop for each boundary.
        /// </summary>
        public virtual EdgeLoops EdgeLoops => new EdgeLoops(new[] { new EdgeLoop(Edges) });
        public virtual Vertices Vertices => new Vertices(Edges.SelectMany(e => new[] { e.StartVertex, e.StopVertex }).Distinct());
        public SurfaceEvaluator Evaluator => new SurfaceEvaluator(this);

        /// <summary>
        /// The mean of the face's corners, or the plane's root point when the face has no edges;
        /// Inventor returns a point lying on the face, which an average of corners need not be for
        /// a face that is not convex.
        /// </summary>
        public Point PointOnFace
        {
            get
            {
                var pts = Vertices.Select(v => v.Point).ToList();
                return pts.Count == 0 ? (Geometry as Plane)?.RootPoint.Copy()
                    : new Point(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
            }
        }

        /// <summary>The foot of the point on the face's plane, or the nearest point of its edges when the foot lies outside them.</summary>
        public Point GetClosestPointTo(Point Point)
        {
            // A face that is not planar returns PointOnFace rather than a projection onto its
            // surface, which Inventor would compute.
            if (!(Geometry is Plane plane))
                return PointOnFace;
            double d = plane.RootPoint.VectorTo(Point).DotProduct(plane.Normal.AsVector());
            var foot = new Point(Point.X - plane.Normal.X * d, Point.Y - plane.Normal.Y * d, Point.Z - plane.Normal.Z * d);
            var edges = Edges.ToList();
            if (edges.Count == 0 || Contains(plane, edges, foot))
                return foot;
            return edges.Select(e => e.GetClosestPointTo(foot)).OrderBy(p => p.DistanceTo(foot)).First();
        }

        /// <summary>Whether a point of the plane lies inside the edges: a ray along the plane crosses them an odd number of times.</summary>
        static bool Contains(Plane plane, List<Edge> edges, Point point)
        {
            var n = plane.Normal.AsVector();
            var u = n.CrossProduct(Math.Abs(n.X) < 0.9 ? new Vector(1, 0, 0) : new Vector(0, 1, 0));
            var v = n.CrossProduct(u);
            (double, double) At(Point p) { var w = point.VectorTo(p); return (w.DotProduct(u), w.DotProduct(v)); }
            bool inside = false;
            foreach (var edge in edges)
            {
                var (x0, y0) = At(edge.StartVertex.Point);
                var (x1, y1) = At(edge.StopVertex.Point);
                if ((y0 > 0) != (y1 > 0) && x0 + (x1 - x0) * (0 - y0) / (y1 - y0) > 0)
                    inside = !inside;
            }
            return inside;
        }
    }

    public class Faces : ItemList<Face>
    {
        internal Faces(IEnumerable<Face> items) : base(items) { }
    }

    public class SurfaceEvaluator
    {
        readonly Face _Face;
        internal SurfaceEvaluator(Face face) => _Face = face;

        /// <summary>Normals at the given points (three numbers each).</summary>
        public void GetNormalAtPoint(ref double[] Points, ref double[] Normals)
        {
            Normals = new double[Points.Length];
            for (int i = 0; i + 2 < Points.Length; i += 3)
            {
                var n = NormalAt(new Point(Points[i], Points[i + 1], Points[i + 2]));
                Normals[i] = n.X; Normals[i + 1] = n.Y; Normals[i + 2] = n.Z;
            }
        }

        /// <summary>The stand-in's parameters of a point are its coordinates.</summary>
        public void GetParamAtPoint(ref double[] Points, ref double[] GuessParams, ref double[] MaxDeviations, ref double[] Params, ref SolutionNatureEnum[] SolutionNatures)
            => Params = (double[])Points.Clone();

        /// <summary>
        /// The same coordinate handling serves here, so three numbers per point are read; in
        /// Inventor a surface takes two parameters per point, u and v.
        /// </summary>
        public void GetNormal(ref double[] Params, ref double[] Normals) => GetNormalAtPoint(ref Params, ref Normals);

        UnitVector NormalAt(Point p)
        {
            switch (_Face.Geometry)
            {
                case Plane plane: return plane.Normal;
                case Cylinder c:
                    var v = c.BasePoint.VectorTo(p);
                    var axis = c.AxisVector.AsVector();
                    double t = v.DotProduct(axis);
                    return new Vector(v.X - axis.X * t, v.Y - axis.Y * t, v.Z - axis.Z * t).AsUnitVector();
                default: throw new InvalidOperationException("The face has no surface.");
            }
        }
    }

    /// <summary>A solid as records: vertices, edges and faces, with a volume and an area the creating feature gave it.</summary>
    public class SurfaceBody : InvObject
    {
        internal List<Vertex> VertexList = new List<Vertex>();
        internal List<Edge> EdgeList = new List<Edge>();
        internal List<Face> FaceList = new List<Face>();

        internal SurfaceBody(ComponentDefinition definition) : base(definition?.OwnerDocument) => ComponentDefinition = definition;

        public ComponentDefinition ComponentDefinition { get; internal set; }
        public bool Visible { get; set; } = true;
        public double Volume { get; set; }
        public double Area { get; set; }
        public virtual Faces Faces => new Faces(FaceList);
        public virtual Edges Edges => new Edges(EdgeList);
        public virtual Vertices Vertices => new Vertices(VertexList);
        /// <summary>
        /// The box spans the vertices only, so a cylindrical face adds nothing where it bulges
        /// beyond them, whereas Inventor's box covers the whole body.
        /// </summary>
        public virtual Box RangeBox => Box.Of(VertexList.Select(v => v.Point));

        /// <summary>
        /// The BodyType argument is ignored and the body itself comes back, whereas Inventor
        /// returns the requested alternate representation.
        /// </summary>
        public SurfaceBody get_AlternateBody(object BodyType) => this;

        /// <summary>
        /// Empty body: no style is applied, whereas Inventor sets the appearance of the body or of
        /// its faces.
        /// </summary>
        public void SetRenderStyle(StyleSourceTypeEnum StyleSourceType, RenderStyle RenderStyle = null, bool ApplyToAllFaces = false) { }

        public void Delete() => ComponentDefinition?.SurfaceBodies.Items.Remove(this);

        /// <summary>The corners of the body as facet vertices; the stand-in makes no facets.</summary>
        public void CalculateFacets(double Tolerance, out int VertexCount, out int FacetCount, out double[] VertexCoordinates, out double[] NormalVectors, out int[] VertexIndices)
        {
            // Tolerance is ignored and the normals come back as zeros, whereas Inventor returns a
            // triangle mesh at that tolerance with a normal for each vertex.
            VertexCount = VertexList.Count;
            FacetCount = 0;
            VertexCoordinates = VertexList.SelectMany(v => new[] { v.Point.X, v.Point.Y, v.Point.Z }).ToArray();
            NormalVectors = new double[VertexCoordinates.Length];
            VertexIndices = new int[0];
        }

        internal SurfaceBody CopyTo(ComponentDefinition definition)
        {
            var copy = new SurfaceBody(definition) { Volume = Volume, Area = Area };
            var vmap = VertexList.ToDictionary(v => v, v => new Vertex(v.Point.Copy()));
            var emap = EdgeList.ToDictionary(e => e, e => new Edge(copy, vmap[e.StartVertex], vmap[e.StopVertex]));
            copy.VertexList.AddRange(vmap.Values);
            copy.EdgeList.AddRange(emap.Values);
            foreach (var f in FaceList)
                copy.FaceList.Add(new Face(copy, f.Geometry) { EdgeList = f.EdgeList.Select(e => emap[e]).ToList() });
            return copy;
        }

        internal void TransformBy(Matrix m)
        {
            foreach (var v in VertexList)
            {
                var p = v.Point.Copy();
                p.TransformBy(m);
                v.Point = p;
            }
            foreach (var f in FaceList)
                if (f.Geometry is Plane plane)
                    f.Geometry = plane.Transformed(m);
                else if (f.Geometry is Cylinder c)
                {
                    var p = c.BasePoint.Copy();
                    p.TransformBy(m);
                    f.Geometry = new Cylinder(p, c.AxisVector.Transformed(m), c.Radius);
                }
        }

        /// <summary>
        /// The prism swept by a closed polygon along a vector: bottom, top and one side face per polygon edge;
        /// a sweep of no length gives the planar patch of the polygon (a sheet of one face, as a framework surface).
        /// </summary>
        internal static SurfaceBody Prism(ComponentDefinition definition, IList<Point> polygon, Vector sweep)
        {
            var body = new SurfaceBody(definition);
            int n = polygon.Count;
            if (n < 3)
                return body;
            var bottom = polygon.Select(p => new Vertex(p.Copy())).ToList();
            if (sweep.Length == 0)
            {
                body.VertexList.AddRange(bottom);
                var edges = Enumerable.Range(0, n).Select(i => new Edge(body, bottom[i], bottom[(i + 1) % n])).ToList();
                body.EdgeList.AddRange(edges);
                var normal = bottom[0].Point.VectorTo(bottom[1].Point).CrossProduct(bottom[0].Point.VectorTo(bottom[2].Point)).AsUnitVector();
                body.FaceList.Add(new Face(body, new Plane(bottom[0].Point.Copy(), normal)) { EdgeList = edges });
                return body;
            }
            var top = polygon.Select(p => { var q = p.Copy(); q.TranslateBy(sweep); return new Vertex(q); }).ToList();
            body.VertexList.AddRange(bottom.Concat(top));
            var bottomEdges = Enumerable.Range(0, n).Select(i => new Edge(body, bottom[i], bottom[(i + 1) % n])).ToList();
            var topEdges = Enumerable.Range(0, n).Select(i => new Edge(body, top[i], top[(i + 1) % n])).ToList();
            var sideEdges = Enumerable.Range(0, n).Select(i => new Edge(body, bottom[i], top[i])).ToList();
            body.EdgeList.AddRange(bottomEdges.Concat(topEdges).Concat(sideEdges));
            var axis = sweep.AsUnitVector();
            body.FaceList.Add(new Face(body, new Plane(bottom[0].Point.Copy(), new UnitVector(-axis.X, -axis.Y, -axis.Z))) { EdgeList = bottomEdges });
            body.FaceList.Add(new Face(body, new Plane(top[0].Point.Copy(), axis)) { EdgeList = topEdges });
            double area = 0;
            for (int i = 0; i < n; i++)
            {
                var along = bottom[i].Point.VectorTo(bottom[(i + 1) % n].Point);
                var normal = along.CrossProduct(sweep);
                body.FaceList.Add(new Face(body, new Plane(bottom[i].Point.Copy(), normal.AsUnitVector()))
                    { EdgeList = new List<Edge> { bottomEdges[i], sideEdges[(i + 1) % n], topEdges[i], sideEdges[i] } });
                area += bottom[0].Point.VectorTo(bottom[i].Point).CrossProduct(bottom[0].Point.VectorTo(bottom[(i + 1) % n].Point)).DotProduct(axis.AsVector()) / 2;
            }
            area = Math.Abs(area);
            double perimeter = bottomEdges.Sum(e => e.StartVertex.Point.DistanceTo(e.StopVertex.Point));
            body.Volume = area * Math.Abs(sweep.DotProduct(axis.AsVector()));
            body.Area = 2 * area + perimeter * sweep.Length;
            return body;
        }
    }

    public class SurfaceBodies : ItemList<SurfaceBody>
    {
        internal SurfaceBodies() { }
        internal SurfaceBodies(IEnumerable<SurfaceBody> items) : base(items) { }
        internal void Add(SurfaceBody body) => Items.Add(body);
    }

    #region Proxies

    /// <summary>A body of a part seen from an assembly: its faces, edges and box are moved by the occurrence.</summary>
    public class SurfaceBodyProxy : SurfaceBody
    {
        internal SurfaceBodyProxy(ComponentOccurrence containing, SurfaceBody native) : base(native.ComponentDefinition)
        {
            ContainingOccurrence = containing;
            NativeObject = native;
            Volume = native.Volume;
            Area = native.Area;
        }

        public ComponentOccurrence ContainingOccurrence { get; }
        public SurfaceBody NativeObject { get; }
        public override AttributeSets AttributeSets => NativeObject.AttributeSets;
        public override Faces Faces => new Faces(NativeObject.Faces.Select(f => (Face)ContainingOccurrence.Proxy(f)));
        public override Edges Edges => new Edges(NativeObject.Edges.Select(e => (Edge)ContainingOccurrence.Proxy(e)));
        public override Vertices Vertices => new Vertices(NativeObject.Vertices.Select(v => ProxyGeometry.Vertex(ContainingOccurrence, v)));
        public override Box RangeBox => NativeObject.RangeBox.Transformed(ContainingOccurrence.Transformation);
    }

    public class FaceProxy : Face
    {
        internal FaceProxy(ComponentOccurrence containing, Face native) : base(null, null)
        {
            OwnerDocument = containing.OwnerDocument;
            ContainingOccurrence = containing;
            NativeObject = native;
        }

        public ComponentOccurrence ContainingOccurrence { get; }
        public Face NativeObject { get; }
        public override SurfaceBody Parent => (SurfaceBody)ContainingOccurrence.Proxy(NativeObject.Parent);
        public override Edges Edges => new Edges(NativeObject.Edges.Select(e => (Edge)ContainingOccurrence.Proxy(e)));
        public override EdgeLoops EdgeLoops => new EdgeLoops(new[] { new EdgeLoop(Edges) });
        public override Vertices Vertices => new Vertices(NativeObject.Vertices.Select(v => ProxyGeometry.Vertex(ContainingOccurrence, v)));

        public override object Geometry
        {
            get
            {
                var m = ContainingOccurrence.Transformation;
                switch (NativeObject.Geometry)
                {
                    case Plane plane: return plane.Transformed(m);
                    case Cylinder c:
                        var p = c.BasePoint.Copy();
                        p.TransformBy(m);
                        return new Cylinder(p, c.AxisVector.Transformed(m), c.Radius);
                    default: return NativeObject.Geometry;
                }
            }
        }
    }

    /// <summary>An edge of a part seen from an assembly; its attributes belong to the assembly, as the program keeps its axes there.</summary>
    public class EdgeProxy : Edge
    {
        internal EdgeProxy(ComponentOccurrence containing, Edge native) : base(null, null, null)
        {
            OwnerDocument = containing.OwnerDocument;
            ContainingOccurrence = containing;
            NativeObject = native;
        }

        public ComponentOccurrence ContainingOccurrence { get; }
        public Edge NativeObject { get; }
        public SurfaceBody Parent => (SurfaceBody)ContainingOccurrence.Proxy(NativeObject.Body);
        public override Vertex StartVertex => ProxyGeometry.Vertex(ContainingOccurrence, NativeObject.StartVertex);
        public override Vertex StopVertex => ProxyGeometry.Vertex(ContainingOccurrence, NativeObject.StopVertex);
        public override Faces Faces => new Faces(NativeObject.Faces.Select(f => (Face)ContainingOccurrence.Proxy(f)));
        public Point PointOnEdge => GetClosestPointTo(StartVertex.Point);
    }

    static class ProxyGeometry
    {
        internal static Vertex Vertex(ComponentOccurrence occurrence, Vertex native)
        {
            var p = native.Point.Copy();
            p.TransformBy(occurrence.Transformation);
            return new Vertex(p);
        }
    }

    #endregion

    /// <summary>Works on transient bodies: copies, moves and joins their records.</summary>
    public class TransientBRep
    {
        public SurfaceBody Copy(SurfaceBody Body)
        {
            if (Body is SurfaceBodyProxy proxy)
            {
                var copy = proxy.NativeObject.CopyTo(null);
                copy.TransformBy(proxy.ContainingOccurrence.Transformation);
                return copy;
            }
            return Body.CopyTo(null);
        }

        public void Transform(SurfaceBody Body, Matrix Transform) => Body.TransformBy(Transform);

        /// <summary>Union (the only kind) puts the tool's records into the blank.</summary>
        public void DoBoolean(SurfaceBody BlankBody, SurfaceBody ToolBody, BooleanTypeEnum BooleanType)
        {
            // BooleanType is ignored, so a difference or an intersection also adds the tool; its
            // records are appended without being merged, and volume and area are summed with no
            // allowance for overlap, whereas Inventor computes the true result of the operation.
            var copy = ToolBody.CopyTo(BlankBody.ComponentDefinition);
            foreach (var f in copy.FaceList) f.Body = BlankBody;
            foreach (var e in copy.EdgeList) e.Body = BlankBody;
            BlankBody.VertexList.AddRange(copy.VertexList);
            BlankBody.EdgeList.AddRange(copy.EdgeList);
            BlankBody.FaceList.AddRange(copy.FaceList);
            BlankBody.Volume += ToolBody.Volume;
            BlankBody.Area += ToolBody.Area;
        }

        /// <summary>
        /// Groups the bodies that have equal volume, area and box size (within the "Tolerance" option). Each group is a collection of
        /// maps, one per body, holding the body and the move from the group's first body to it (a translation of the boxes).
        /// </summary>
        public ObjectCollection GetIdenticalBodies(ObjectCollection Bodies, NameValueMap AdditionalOptions = null)
        {
            double tol = 1e-7;
            foreach (var o in AdditionalOptions?.Names ?? new string[0])
                if (o == "Tolerance") tol = Convert.ToDouble(AdditionalOptions[o]);
            int digits = Math.Max(0, (int)Math.Round(-Math.Log10(tol)));
            var result = new ObjectCollection();
            foreach (var group in Bodies.Cast<SurfaceBody>().GroupBy(b => Signature(b, digits)))
            {
                var c = new ObjectCollection();
                var first = group.First().RangeBox.MinPoint;
                foreach (var b in group)
                {
                    var move = new Matrix();
                    move.SetTranslation(first.VectorTo(b.RangeBox.MinPoint));
                    var map = new NameValueMap();
                    map.Add("Body", b);
                    map.Add("Transformation", move);
                    c.Add(map);
                }
                result.Add(c);
            }
            return result;
        }

        static string Signature(SurfaceBody b, int digits)
        {
            var box = b.RangeBox;
            var size = new[] { box.MaxPoint.X - box.MinPoint.X, box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z }.OrderBy(x => x);
            return string.Join(";", new[] { b.Volume, b.Area }.Concat(size).Select(x => Math.Round(x, digits).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }

    public class DataMedium { public string FileName { get; set; } }

    public class TranslationContext { public IOMechanismEnum Type { get; set; } }

    public class TransientObjects
    {
        public ObjectCollection CreateObjectCollection(object Collection = null)
        {
            var c = new ObjectCollection();
            if (Collection is System.Collections.IEnumerable items && !(Collection is string))
                foreach (var i in items) c.Add(i);
            return c;
        }

        public NameValueMap CreateNameValueMap() => new NameValueMap();
        public Camera CreateCamera() => new Camera();
        public DataMedium CreateDataMedium() => new DataMedium();
        public TranslationContext CreateTranslationContext() => new TranslationContext();

        public Color CreateColor(byte Red, byte Green, byte Blue, double Opacity = 1) => new Color { Red = Red, Green = Green, Blue = Blue, Opacity = Opacity };
    }
}
