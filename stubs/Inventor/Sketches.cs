// Stand-in for the Autodesk Inventor API: planar sketches with points, lines, arcs, circles, blocks, constraints and profiles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class Layer { public Color Color { get; set; } }

    public class SketchEntity : InvObject
    {
        internal SketchEntity(Sketch sketch) : base(sketch?.OwnerDocument) => Sketch = sketch;

        internal Sketch Sketch { get; }
        public bool Construction { get; set; }
        public SketchBlock ContainingSketchBlock { get; }
        public Layer Layer { get; set; }
        public Color OverrideColor { get; set; }

        internal virtual void Replace(SketchPoint old, SketchPoint by) { }

        public void Delete() => Sketch.Entities.Remove(this);
    }

    public class SketchPoint : SketchEntity
    {
        internal SketchPoint(Sketch sketch, Point2d geometry) : base(sketch) => Geometry = geometry.Copy();

        public Point2d Geometry { get; private set; }
        public Point Geometry3d => Sketch.ToModel(Geometry);

        public void MoveTo(Point2d Point) => Geometry = Point.Copy();

        /// <summary>Joins the other point into this one: whatever used it uses this point.</summary>
        public void Merge(SketchPoint Point)
        {
            if (Point == this) return;
            foreach (var e in Sketch.Entities.ToList())
                e.Replace(Point, this);
            Sketch.Entities.Remove(Point);
        }
    }

    public class SketchLine : SketchEntity
    {
        internal SketchLine(Sketch sketch, SketchPoint start, SketchPoint end) : base(sketch) { StartSketchPoint = start; EndSketchPoint = end; }

        public SketchPoint StartSketchPoint { get; private set; }
        public SketchPoint EndSketchPoint { get; private set; }
        public LineSegment Geometry3d => new LineSegment(StartSketchPoint.Geometry3d, EndSketchPoint.Geometry3d);

        internal override void Replace(SketchPoint old, SketchPoint by)
        {
            if (StartSketchPoint == old) StartSketchPoint = by;
            if (EndSketchPoint == old) EndSketchPoint = by;
        }
    }

    public class SketchArc : SketchEntity
    {
        internal SketchArc(Sketch sketch, SketchPoint center, SketchPoint start, SketchPoint end, bool counterClockwise) : base(sketch)
        {
            CenterSketchPoint = center;
            StartSketchPoint = start;
            EndSketchPoint = end;
            CounterClockwise = counterClockwise;
        }

        public SketchPoint CenterSketchPoint { get; private set; }
        public SketchPoint StartSketchPoint { get; private set; }
        public SketchPoint EndSketchPoint { get; private set; }
        public bool CounterClockwise { get; }

        /// <summary>The arc runs counter-clockwise from its start to its end point.</summary>
        public Arc2d Geometry
        {
            get
            {
                Point2d c = CenterSketchPoint.Geometry, s = CounterClockwise ? StartSketchPoint.Geometry : EndSketchPoint.Geometry, e = CounterClockwise ? EndSketchPoint.Geometry : StartSketchPoint.Geometry;
                double a0 = Math.Atan2(s.Y - c.Y, s.X - c.X), a1 = Math.Atan2(e.Y - c.Y, e.X - c.X), sweep = a1 - a0;
                while (sweep <= 0) sweep += 2 * Math.PI;
                return new Arc2d(c.Copy(), c.DistanceTo(s), a0, sweep);
            }
        }

        internal override void Replace(SketchPoint old, SketchPoint by)
        {
            if (CenterSketchPoint == old) CenterSketchPoint = by;
            if (StartSketchPoint == old) StartSketchPoint = by;
            if (EndSketchPoint == old) EndSketchPoint = by;
        }

        /// <summary>Points along the arc from its start to its end point.</summary>
        internal IEnumerable<Point2d> Polyline(int steps = 8)
        {
            var g = Geometry;
            var pts = Enumerable.Range(0, steps + 1).Select(i => g.StartAngle + g.SweepAngle * i / steps)
                .Select(a => new Point2d(g.Center.X + g.Radius * Math.Cos(a), g.Center.Y + g.Radius * Math.Sin(a))).ToList();
            if (!CounterClockwise) pts.Reverse();
            return pts;
        }
    }

    public class SketchCircle : SketchEntity
    {
        internal SketchCircle(Sketch sketch, SketchPoint center, double radius) : base(sketch) { CenterSketchPoint = center; Radius = radius; }

        public SketchPoint CenterSketchPoint { get; private set; }
        public double Radius { get; set; }

        internal override void Replace(SketchPoint old, SketchPoint by)
        {
            if (CenterSketchPoint == old) CenterSketchPoint = by;
        }
    }

    public class SketchEntitiesEnumerator : ItemList<SketchEntity>
    {
        internal SketchEntitiesEnumerator(IEnumerable<SketchEntity> items) : base(items) { }
    }

    /// <summary>A sketch: its entities in the order made, and a frame mapping its 2D space into the model.</summary>
    public class Sketch : InvObject
    {
        internal readonly List<SketchEntity> Entities = new List<SketchEntity>();
        internal Point Origin = new Point();
        internal UnitVector XAxis = new UnitVector(1, 0, 0), YAxis = new UnitVector(0, 1, 0);

        internal Sketch(Document document) : base(document)
        {
            SketchPoints = new SketchPoints(this);
            SketchLines = new SketchLines(this);
            SketchArcs = new SketchArcs(this);
            SketchCircles = new SketchCircles(this);
        }

        public string Name { get; set; }
        /// <summary>
        /// DeferUpdates is only stored here and changes nothing. In Inventor, setting it to true
        /// holds back sketch recomputes until it is set to false.
        /// </summary>
        public bool DeferUpdates { get; set; }
        public SketchPoints SketchPoints { get; }
        public SketchLines SketchLines { get; }
        public SketchArcs SketchArcs { get; }
        public SketchCircles SketchCircles { get; }
        internal UnitVector Normal => XAxis.CrossProduct(YAxis);

        internal Point ToModel(Point2d p)
            => new Point(Origin.X + XAxis.X * p.X + YAxis.X * p.Y, Origin.Y + XAxis.Y * p.X + YAxis.Y * p.Y, Origin.Z + XAxis.Z * p.X + YAxis.Z * p.Y);

        internal SketchPoint PointOf(object p)
        {
            if (p is SketchPoint sp) return sp;
            var point = new SketchPoint(this, (Point2d)p);
            Entities.Add(point);
            return point;
        }

        internal T Add<T>(T entity) where T : SketchEntity
        {
            Entities.Add(entity);
            return entity;
        }
    }

    public class PlanarSketch : Sketch
    {
        internal PlanarSketch(PartComponentDefinition definition, object planarEntity) : base(definition.OwnerDocument)
        {
            Definition = definition;
            PlanarEntity = planarEntity;
            Geo.PositionOf(planarEntity, out Origin, out XAxis, out YAxis);
            Profiles = new Profiles(this);
            GeometricConstraints = new GeometricConstraints();
        }

        internal PartComponentDefinition Definition { get; }
        public object Parent => Definition;
        public object PlanarEntity { get; }
        public Plane PlanarEntityGeometry => new Plane(Origin.Copy(), Normal);
        public object AxisEntity { get; set; }
        public bool AxisIsX { get; set; } = true;
        public bool NaturalAxisDirection { get; set; } = true;
        public bool Visible { get; set; } = true;
        public Profiles Profiles { get; }
        public GeometricConstraints GeometricConstraints { get; }

        public Matrix SketchToModelTransform
        {
            get
            {
                var m = new Matrix();
                m.SetCoordinateSystem(Origin, XAxis.AsVector(), YAxis.AsVector(), Normal.AsVector());
                return m;
            }
        }

        /// <summary>The point's place in the sketch, seen along the sketch normal.</summary>
        public Point2d ModelToSketchSpace(Point ModelCoordinates)
        {
            var v = Origin.VectorTo(ModelCoordinates);
            return new Point2d(v.DotProduct(XAxis.AsVector()), v.DotProduct(YAxis.AsVector()));
        }

        /// <summary>
        /// Solve does nothing here, so moved points keep their places and recorded constraints are
        /// never applied. In Inventor, Solve recomputes the sketch against its constraints.
        /// </summary>
        public void Solve() { }

        public void Delete() => Definition.Sketches.Items.Remove(this);
    }

    public class PlanarSketches : ItemList<PlanarSketch>
    {
        readonly PartComponentDefinition _Definition;
        internal PlanarSketches(PartComponentDefinition definition) => _Definition = definition;

        protected override string NameOf(PlanarSketch item) => item.Name;

        public PlanarSketch Add(object PlanarEntity, bool UseFaceEdges = false)
        {
            // UseFaceEdges is ignored here, so the new sketch starts empty even on a face. In
            // Inventor, passing true projects the face's edges into the new sketch.
            var sketch = new PlanarSketch(_Definition, PlanarEntity) { Name = "Sketch" + (Items.Count + 1) };
            Items.Add(sketch);
            return sketch;
        }
    }

    public class SketchPoints : IEnumerable<SketchPoint>
    {
        readonly Sketch _Sketch;
        internal SketchPoints(Sketch sketch) => _Sketch = sketch;

        /// <summary>
        /// HolePoint is ignored here, so the point is never marked as a hole center. In Inventor,
        /// passing true makes the point usable as a hole center.
        /// </summary>
        public SketchPoint Add(Point2d Point, bool HolePoint = false) => _Sketch.PointOf(Point);

        public IEnumerator<SketchPoint> GetEnumerator() => _Sketch.Entities.OfType<SketchPoint>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SketchLines : IEnumerable<SketchLine>
    {
        readonly Sketch _Sketch;
        internal SketchLines(Sketch sketch) => _Sketch = sketch;

        public object Application => _Sketch.Application;
        public int Count => this.Count();

        /// <summary>A line between two points; each may be a Point2d or a SketchPoint to share.</summary>
        public SketchLine AddByTwoPoints(object StartPoint, object EndPoint)
            => _Sketch.Add(new SketchLine(_Sketch, _Sketch.PointOf(StartPoint), _Sketch.PointOf(EndPoint)));

        public SketchEntitiesEnumerator AddAsTwoPointRectangle(object PointOne, object PointTwo)
        {
            Point2d a = PointOne is SketchPoint sa ? sa.Geometry : (Point2d)PointOne, c = PointTwo is SketchPoint sc ? sc.Geometry : (Point2d)PointTwo;
            var corners = new[] { _Sketch.PointOf(PointOne), _Sketch.PointOf(new Point2d(c.X, a.Y)), _Sketch.PointOf(PointTwo), _Sketch.PointOf(new Point2d(a.X, c.Y)) };
            return new SketchEntitiesEnumerator(Enumerable.Range(0, 4).Select(i => (SketchEntity)AddByTwoPoints(corners[i], corners[(i + 1) % 4])).ToList());
        }

        /// <summary>A regular polygon with the given number of sides, its first corner at the end point.</summary>
        public SketchEntitiesEnumerator AddAsPolygon(int NumberOfSides, object CenterPoint, object EndPoint, bool Inscribed = true)
        {
            // Both arguments are cast straight to Point2d, so a SketchPoint passed for the center
            // or end throws InvalidCastException here. Inventor accepts either a Point2d or a
            // SketchPoint for both.
            Point2d c = (Point2d)CenterPoint, e = (Point2d)EndPoint;
            double r = c.DistanceTo(e), a0 = Math.Atan2(e.Y - c.Y, e.X - c.X);
            if (!Inscribed) r /= Math.Cos(Math.PI / NumberOfSides);
            var corners = Enumerable.Range(0, NumberOfSides)
                .Select(i => _Sketch.PointOf(new Point2d(c.X + r * Math.Cos(a0 + 2 * Math.PI * i / NumberOfSides), c.Y + r * Math.Sin(a0 + 2 * Math.PI * i / NumberOfSides)))).ToList();
            return new SketchEntitiesEnumerator(Enumerable.Range(0, NumberOfSides).Select(i => (SketchEntity)AddByTwoPoints(corners[i], corners[(i + 1) % NumberOfSides])).ToList());
        }

        public IEnumerator<SketchLine> GetEnumerator() => _Sketch.Entities.OfType<SketchLine>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SketchArcs : IEnumerable<SketchArc>
    {
        readonly Sketch _Sketch;
        internal SketchArcs(Sketch sketch) => _Sketch = sketch;

        public SketchArc AddByCenterStartEndPoint(object CenterPoint, object StartPoint, object EndPoint, bool CounterClockwise = true)
            => _Sketch.Add(new SketchArc(_Sketch, _Sketch.PointOf(CenterPoint), _Sketch.PointOf(StartPoint), _Sketch.PointOf(EndPoint), CounterClockwise));

        public IEnumerator<SketchArc> GetEnumerator() => _Sketch.Entities.OfType<SketchArc>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SketchCircles : IEnumerable<SketchCircle>
    {
        readonly Sketch _Sketch;
        internal SketchCircles(Sketch sketch) => _Sketch = sketch;

        public SketchCircle AddByCenterRadius(object CenterPoint, double Radius)
            => _Sketch.Add(new SketchCircle(_Sketch, _Sketch.PointOf(CenterPoint), Radius));

        public IEnumerator<SketchCircle> GetEnumerator() => _Sketch.Entities.OfType<SketchCircle>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Records the constraints asked for; the stand-in solves none.</summary>
    public class GeometricConstraints
    {
        public List<(string Kind, SketchEntity[] Entities)> Constraints { get; } = new List<(string, SketchEntity[])>();

        public object AddConcentric(SketchEntity EntityOne, SketchEntity EntityTwo) => Record("Concentric", EntityOne, EntityTwo);
        public object AddEqualRadius(SketchEntity CircleOne, SketchEntity CircleTwo) => Record("EqualRadius", CircleOne, CircleTwo);
        public object AddGround(SketchEntity Entity) => Record("Ground", Entity);

        object Record(string kind, params SketchEntity[] entities)
        {
            Constraints.Add((kind, entities));
            return Constraints.Last();
        }
    }

    /// <summary>A 3D sketch; the add-in only reads its attributes.</summary>
    public class Sketch3D : InvObject
    {
        internal Sketch3D(Document document) : base(document) { }
    }

    public class SketchPoint3D : InvObject
    {
        internal SketchPoint3D(Document document) : base(document) { }
    }

    #region Blocks

    public class SketchBlockDefinition : Sketch
    {
        internal SketchBlockDefinition(Document document, string name) : base(document) => Name = name;
    }

    public class SketchBlockDefinitions : ItemList<SketchBlockDefinition>
    {
        readonly PartComponentDefinition _Definition;
        internal SketchBlockDefinitions(PartComponentDefinition definition) => _Definition = definition;

        protected override string NameOf(SketchBlockDefinition item) => item.Name;

        public SketchBlockDefinition Add(string Name)
        {
            var def = new SketchBlockDefinition(_Definition.OwnerDocument, Name);
            Items.Add(def);
            return def;
        }
    }

    /// <summary>A placed block; the stand-in places none.</summary>
    public class SketchBlock
    {
        public SketchBlockDefinition Definition { get; }
        public Color Color { get; set; }

        /// <summary>The entity in the sketch that stands for the given definition entity.</summary>
        public object GetObject(object Object) => null;
    }

    #endregion

    #region Profiles

    public class RegionProperties
    {
        public double Area { get; internal set; }
        public double Perimeter { get; internal set; }

        /// <summary>
        /// All three moments are set to zero here. Inventor computes the region's real principal
        /// moments of inertia.
        /// </summary>
        public void PrincipalMomentsOfInertia(out double I1, out double I2, out double I3) { I1 = I2 = I3 = 0; }
    }

    /// <summary>One closed loop of a profile: its sketch entities in path order.</summary>
    public class ProfilePath : ItemList<ProfileEntity>
    {
        internal ProfilePath(Profile parent, List<Point2d> points, IEnumerable<SketchEntity> entities)
        {
            Parent = parent;
            Points = points;
            Items.AddRange(entities.Select(e => new ProfileEntity(e)));
        }

        public Profile Parent { get; }
        internal List<Point2d> Points { get; }

        internal double SignedArea
            => Enumerable.Range(0, Points.Count).Sum(i => Points[i].X * Points[(i + 1) % Points.Count].Y - Points[(i + 1) % Points.Count].X * Points[i].Y) / 2;

        internal double Length => Enumerable.Range(0, Points.Count).Sum(i => Points[i].DistanceTo(Points[(i + 1) % Points.Count]));
    }

    public class ProfileEntity
    {
        internal ProfileEntity(SketchEntity entity) => SketchEntity = entity;

        public SketchEntity SketchEntity { get; }
    }

    /// <summary>The closed loops the sketch's lines and arcs make; the largest is the outside, the others holes.</summary>
    public class Profile : ItemList<ProfilePath>
    {
        internal Profile(PlanarSketch sketch, IEnumerable<SketchEntity> entities)
        {
            Parent = sketch;
            var segments = new List<List<SketchPoint>>();
            var pieces = new List<(SketchPoint Start, SketchPoint End, List<Point2d> Along, SketchEntity Entity)>();
            foreach (var e in entities.Where(e => !e.Construction))
            {
                if (e is SketchLine l) pieces.Add((l.StartSketchPoint, l.EndSketchPoint, new List<Point2d> { l.StartSketchPoint.Geometry, l.EndSketchPoint.Geometry }, e));
                else if (e is SketchArc a) pieces.Add((a.StartSketchPoint, a.EndSketchPoint, a.Polyline().ToList(), e));
                else if (e is SketchCircle c)
                    Items.Add(new ProfilePath(this, Enumerable.Range(0, 16).Select(i => new Point2d(c.CenterSketchPoint.Geometry.X + c.Radius * Math.Cos(i * Math.PI / 8),
                        c.CenterSketchPoint.Geometry.Y + c.Radius * Math.Sin(i * Math.PI / 8))).ToList(), new[] { e }));
            }
            while (pieces.Count > 0)
            {
                var first = pieces[0];
                pieces.RemoveAt(0);
                var pts = new List<Point2d>(first.Along);
                var used = new List<SketchEntity> { first.Entity };
                var end = first.End;
                while (!Same(end, first.Start))
                {
                    int i = pieces.FindIndex(p => Same(p.Start, end) || Same(p.End, end));
                    if (i < 0) break;
                    var next = pieces[i];
                    pieces.RemoveAt(i);
                    used.Add(next.Entity);
                    var along = Same(next.Start, end) ? next.Along : Enumerable.Reverse(next.Along).ToList();
                    pts.AddRange(along.Skip(1));
                    end = Same(next.Start, end) ? next.End : next.Start;
                }
                if (Same(end, first.Start) && pts.Count > 3)
                    Items.Add(new ProfilePath(this, pts.Take(pts.Count - 1).ToList(), used));
            }
            var loops = Items.OrderByDescending(p => Math.Abs(p.SignedArea)).ToList();
            // Area and Perimeter come from polygons: each arc is split into 8 chords and each
            // circle into 16. So for a circle of radius 1, the area comes out near 3.06 rather
            // than π, and the perimeter near 6.24 rather than 2π. Inventor measures the exact
            // curved region.
            RegionProperties = new RegionProperties
            {
                Area = loops.Count == 0 ? 0 : Math.Abs(loops[0].SignedArea) - loops.Skip(1).Sum(p => Math.Abs(p.SignedArea)),
                Perimeter = loops.Sum(p => p.Length),
            };
        }

        static bool Same(SketchPoint a, SketchPoint b) => a == b || a.Geometry.DistanceTo(b.Geometry) < 1e-9;

        public object Parent { get; }
        public RegionProperties RegionProperties { get; }

        internal List<Point2d> OuterLoop => Items.OrderByDescending(p => Math.Abs(p.SignedArea)).FirstOrDefault()?.Points;
    }

    public class Profiles : ItemList<Profile>
    {
        readonly PlanarSketch _Sketch;
        internal Profiles(PlanarSketch sketch) => _Sketch = sketch;

        /// <summary>A profile of all the sketch's closed loops, or of the given entities only.</summary>
        public Profile AddForSolid(bool Combine = true, object Curves = null, object Reserved = null)
        {
            var entities = Curves is IEnumerable<object> list ? list.OfType<SketchEntity>() : _Sketch.Entities;
            var profile = new Profile(_Sketch, entities.ToList());
            Items.Add(profile);
            return profile;
        }
    }

    #endregion
}
