// Stand-in for the Autodesk Inventor API: component definitions, occurrences and proxies, parameters and work features.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Inventor
{
    #region Component definitions

    public class ComponentDefinition : InvObject
    {
        internal ComponentDefinition(Document document) : base(document)
        {
            WorkPlanes = new WorkPlanes(this);
            WorkAxes = new WorkAxes(this);
            WorkPoints = new WorkPoints(this);
            var o = new Point(0, 0, 0);
            WorkPoints.Add(new WorkPoint(this, o) { Name = "Center Point" });
            foreach (var (name, dir) in new[] { ("X Axis", new UnitVector(1, 0, 0)), ("Y Axis", new UnitVector(0, 1, 0)), ("Z Axis", new UnitVector(0, 0, 1)) })
                WorkAxes.Add(new WorkAxis(this, new Line(o, dir)) { Name = name });
            foreach (var (name, x, y) in new[] { ("YZ Plane", new UnitVector(0, 1, 0), new UnitVector(0, 0, 1)), ("XZ Plane", new UnitVector(0, 0, 1), new UnitVector(1, 0, 0)), ("XY Plane", new UnitVector(1, 0, 0), new UnitVector(0, 1, 0)) })
                WorkPlanes.Add(new WorkPlane(this, o, x, y) { Name = name });
        }

        public object Document => OwnerDocument;
        public virtual ComponentOccurrences Occurrences { get; } = new ComponentOccurrences(null);
        public SurfaceBodies SurfaceBodies { get; } = new SurfaceBodies();
        public Parameters Parameters { get; } = new Parameters();
        public WorkPlanes WorkPlanes { get; }
        public WorkAxes WorkAxes { get; }
        public WorkPoints WorkPoints { get; }
        public BOMStructureEnum BOMStructure { get; set; } = BOMStructureEnum.kDefaultBOMStructure;
    }

    public class AssemblyComponentDefinition : ComponentDefinition
    {
        internal AssemblyComponentDefinition(AssemblyDocument document) : base(document)
        {
            Occurrences = new ComponentOccurrences(this);
            Features = new Features(this);
        }

        public override ComponentOccurrences Occurrences { get; }
        public Features Features { get; }
    }

    public class PartComponentDefinition : ComponentDefinition
    {
        internal PartComponentDefinition(PartDocument document) : base(document)
        {
            Features = new PartFeatures(this);
            Sketches = new PlanarSketches(this);
            SketchBlockDefinitions = new SketchBlockDefinitions(this);
        }

        public PartFeatures Features { get; }
        public PlanarSketches Sketches { get; }
        public SketchBlockDefinitions SketchBlockDefinitions { get; }
        public WorkSurfaces WorkSurfaces { get; } = new WorkSurfaces();
        public Material Material { get; set; }
        /// <summary>Changes each time a feature is added or deleted.</summary>
        public string ModelGeometryVersion => Features.Changes.ToString();
    }

    #endregion

    #region Occurrences

    /// <summary>A placed component: a definition with a transformation inside an assembly.</summary>
    public class ComponentOccurrence : InvObject
    {
        Matrix _Transformation;
        readonly Dictionary<object, object> _Proxies = new Dictionary<object, object>();

        internal ComponentOccurrence(AssemblyComponentDefinition parent, ComponentDefinition definition, Matrix transformation, string name)
            : base(parent?.OwnerDocument)
        {
            Parent = parent;
            Definition = definition;
            _Transformation = transformation?.Copy() ?? new Matrix();
            Name = name;
        }

        public virtual string Name { get; set; }
        public string _DisplayName => Name;
        public virtual ComponentDefinition Definition { get; }
        public virtual AssemblyComponentDefinition Parent { get; }
        public virtual bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool Grounded { get; set; }
        public bool Suppressed { get; set; }
        public Asset Appearance { get; set; }
        public AppearanceSourceTypeEnum AppearanceSourceType { get; set; } = AppearanceSourceTypeEnum.kPartAppearance;

        /// <summary>The top assembly's definition this occurrence is seen from.</summary>
        public virtual ComponentDefinition ContextDefinition => Parent;

        public DocumentDescriptor ReferencedDocumentDescriptor => new DocumentDescriptor((_Document)Definition.Document);

        /// <summary>Position in the top assembly; a copy is handed out, setting it moves the occurrence.</summary>
        public virtual Matrix Transformation
        {
            get => _Transformation.Copy();
            set => _Transformation = value.Copy();
        }

        /// <summary>The occurrences from the top assembly down to this one.</summary>
        public virtual ComponentOccurrencesEnumerator OccurrencePath => new ComponentOccurrencesEnumerator(new[] { this });

        public ComponentOccurrencesEnumerator SubOccurrences
            => new ComponentOccurrencesEnumerator(Definition.Occurrences.Select(o => (ComponentOccurrence)Proxy(o)));

        public SurfaceBodies SurfaceBodies => new SurfaceBodies(Definition.SurfaceBodies.Select(b => (SurfaceBody)Proxy(b)));

        public Box RangeBox
        {
            get
            {
                var boxes = SurfaceBodies.Select(b => b.RangeBox).ToList();
                if (boxes.Count == 0)
                {
                    var p = Transformation.Translation;
                    return new Box(new Point(p.X, p.Y, p.Z), new Point(p.X, p.Y, p.Z));
                }
                return Box.Union(boxes);
            }
        }

        public MassProperties MassProperties
        {
            get
            {
                // Mass is the volume times the part material's density, so any definition other
                // than a part gets mass 0 here. Inventor instead gives an assembly the mass of its
                // components.
                double density = (Definition as PartComponentDefinition)?.Material?.Density ?? 0;
                var bodies = Definition.SurfaceBodies;
                double volume = bodies.Sum(b => b.Volume), area = bodies.Sum(b => b.Area);
                return new MassProperties { Volume = volume, Area = area, Mass = volume * density };
            }
        }

        /// <summary>Removes the occurrence: the parent document's OnDelete is raised before and after.</summary>
        public void Delete2(bool SkipDocumentSave = false)
        {
            var doc = Parent.OwnerDocument;
            doc.DocumentEvents.RaiseDelete(this, () => Parent.Occurrences.Items.Remove(this));
        }

        /// <summary>Gives the object of this occurrence's definition as seen from the assembly: one proxy per object.</summary>
        public void CreateGeometryProxy(object Geometry, out object Result) => Result = Proxy(Geometry);

        internal object Proxy(object native)
        {
            if (_Proxies.TryGetValue(native, out var proxy))
                return proxy;
            switch (native)
            {
                case ComponentOccurrence o: proxy = new ComponentOccurrenceProxy(this, o); break;
                case SurfaceBody b: proxy = new SurfaceBodyProxy(this, b); break;
                case Face f: proxy = new FaceProxy(this, f); break;
                case Edge e: proxy = new EdgeProxy(this, e); break;
                case WorkPlane w: proxy = new WorkPlaneProxy(this, w); break;
                default: throw new ArgumentException("No proxy can be made of " + native?.GetType().Name + ".");
            }
            _Proxies[native] = proxy;
            return proxy;
        }
    }

    /// <summary>An occurrence of a sub-assembly seen from the assembly above: path and transformation are composed.</summary>
    public class ComponentOccurrenceProxy : ComponentOccurrence
    {
        internal ComponentOccurrenceProxy(ComponentOccurrence containing, ComponentOccurrence native)
            : base(native.Parent, native.Definition, null, native.Name)
        {
            ContainingOccurrence = containing;
            NativeObject = native;
        }

        public ComponentOccurrence ContainingOccurrence { get; }
        public ComponentOccurrence NativeObject { get; }
        /// <summary>The native's name; the base constructor's setting of it, before the native is known, is skipped.</summary>
        public override string Name { get => NativeObject.Name; set { if (NativeObject != null) NativeObject.Name = value; } }
        public override AssemblyComponentDefinition Parent => NativeObject.Parent;
        public override ComponentDefinition ContextDefinition => ContainingOccurrence.ContextDefinition;
        public override AttributeSets AttributeSets => NativeObject.AttributeSets;

        public override Matrix Transformation
        {
            get
            {
                var m = NativeObject.Transformation;
                m.TransformBy(ContainingOccurrence.Transformation);
                return m;
            }
            set
            {
                var inv = ContainingOccurrence.Transformation;
                inv.Invert();
                var m = value.Copy();
                m.TransformBy(inv);
                NativeObject.Transformation = m;
            }
        }

        public override ComponentOccurrencesEnumerator OccurrencePath
            => new ComponentOccurrencesEnumerator(ContainingOccurrence.OccurrencePath.Concat(new[] { this }));
    }

    public class ComponentOccurrences : ItemList<ComponentOccurrence>
    {
        readonly AssemblyComponentDefinition _Parent;
        internal ComponentOccurrences(AssemblyComponentDefinition parent) => _Parent = parent;

        protected override string NameOf(ComponentOccurrence item) => item.Name;

        public ComponentOccurrence AddByComponentDefinition(ComponentDefinition ComponentDefinition, Matrix Position)
        {
            var name = ((_Document)ComponentDefinition.Document).DisplayName;
            int n = Items.Count(o => o.Name.StartsWith(name + ":")) + 1;
            var occurrence = new ComponentOccurrence(_Parent, ComponentDefinition, Position, name + ":" + n);
            Items.Add(occurrence);
            return occurrence;
        }
    }

    public class ComponentOccurrencesEnumerator : ItemList<ComponentOccurrence>
    {
        internal ComponentOccurrencesEnumerator(IEnumerable<ComponentOccurrence> items) : base(items) { }
    }

    public class MassProperties
    {
        public double Area { get; set; }
        public double Mass { get; set; }
        public double Volume { get; set; }

        /// <summary>
        /// All three moments are always 0 in this stub, unlike Inventor, which computes them from
        /// the bodies.
        /// </summary>
        public void PrincipalMomentsOfInertia(out double I1, out double I2, out double I3) { I1 = I2 = I3 = 0; }
    }

    #endregion

    #region Parameters

    /// <summary>
    /// A value in database units (cm). Its expression is a number or a formula of other parameters' names
    /// with + - * / and brackets ("= StartAdditionalLen - StartGap"), read afresh each time the value is read.
    /// </summary>
    public class Parameter
    {
        internal Parameters Owner;
        string _Expression = "0";

        public string Name { get; set; }

        public string Expression
        {
            get => _Expression;
            set
            {
                Owner?.Evaluate(value);
                _Expression = value;
            }
        }

        public double _Value
        {
            get => Owner?.Evaluate(_Expression) ?? Parameters.Number(_Expression);
            set => _Expression = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public double ModelValue => _Value;
    }

    public class ModelParameter : Parameter { }

    public class UserParameter : Parameter
    {
        public bool ExposedAsProperty { get; set; }
    }

    public class ModelParameters : ItemList<ModelParameter>
    {
        readonly Parameters _Owner;
        internal ModelParameters(Parameters owner) => _Owner = owner;

        protected override string NameOf(ModelParameter item) => item.Name;

        /// <summary>A new parameter d0, d1, ... holding a number or an expression.</summary>
        internal ModelParameter Add(object value)
        {
            var p = new ModelParameter { Owner = _Owner, Name = "d" + Items.Count };
            if (value is string expression) p.Expression = expression; else p._Value = Convert.ToDouble(value);
            Items.Add(p);
            return p;
        }
    }

    public class UserParameters : ItemList<UserParameter>
    {
        readonly Parameters _Owner;
        internal UserParameters(Parameters owner) => _Owner = owner;

        protected override string NameOf(UserParameter item) => item.Name;

        /// <summary>A parameter of the value in the given length unit, kept in cm.</summary>
        public UserParameter AddByValue(string Name, object Value, object UnitsSpecifier)
        {
            var units = UnitsSpecifier is UnitsTypeEnum u ? u : UnitsTypeEnum.kCentimeterLengthUnits;
            // The value is scaled from the given unit into cm, so 10 with kMillimeterLengthUnits
            // gives 1. Inventor takes the value already in database units and uses the unit only
            // for display. Any specifier that is not a UnitsTypeEnum, such as the string "mm",
            // which Inventor accepts, counts as cm here.
            var p = new UserParameter { Owner = _Owner, Name = Name, _Value = Convert.ToDouble(Value) * Centimeters(units) };
            Items.Add(p);
            return p;
        }

        static double Centimeters(UnitsTypeEnum units)
        {
            switch (units)
            {
                case UnitsTypeEnum.kMillimeterLengthUnits: return 0.1;
                case UnitsTypeEnum.kMeterLengthUnits: return 100;
                case UnitsTypeEnum.kMicronLengthUnits: return 1e-4;
                case UnitsTypeEnum.kInchLengthUnits: return 2.54;
                case UnitsTypeEnum.kFootLengthUnits: return 30.48;
                case UnitsTypeEnum.kYardLengthUnits: return 91.44;
                case UnitsTypeEnum.kMileLengthUnits: return 160934.4;
                default: return 1;
            }
        }
    }

    public class Parameters
    {
        public Parameters()
        {
            ModelParameters = new ModelParameters(this);
            UserParameters = new UserParameters(this);
        }

        public ModelParameters ModelParameters { get; }
        public UserParameters UserParameters { get; }

        internal static double Number(string s) => double.Parse(s.TrimStart('=', ' '), CultureInfo.InvariantCulture);

        /// <summary>Works out an expression of numbers and parameter names; an unknown name throws.</summary>
        internal double Evaluate(string expression, int depth = 0)
        {
            if (depth > 50) throw new ArgumentException("The parameter expressions refer to each other in a circle.");
            var tokens = Regex.Matches(expression.TrimStart().TrimStart('='), @"\s*([0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?|[A-Za-z_][A-Za-z_0-9]*|[-+*/()])")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            int i = 0;
            double Term()
            {
                double v = Factor();
                while (i < tokens.Count && (tokens[i] == "*" || tokens[i] == "/"))
                    v = tokens[i++] == "*" ? v * Factor() : v / Factor();
                return v;
            }
            double Sum()
            {
                double v = Term();
                while (i < tokens.Count && (tokens[i] == "+" || tokens[i] == "-"))
                    v = tokens[i++] == "+" ? v + Term() : v - Term();
                return v;
            }
            double Factor()
            {
                if (i >= tokens.Count) throw new ArgumentException("The expression " + expression + " ends too early.");
                var t = tokens[i++];
                if (t == "-") return -Factor();
                if (t == "+") return Factor();
                if (t == "(") { double v = Sum(); i++; return v; }
                if (char.IsDigit(t[0]) || t[0] == '.') return double.Parse(t, CultureInfo.InvariantCulture);
                Parameter p = UserParameters.FirstOrDefault(x => x.Name == t) ?? (Parameter)ModelParameters.FirstOrDefault(x => x.Name == t)
                    ?? throw new ArgumentException("No parameter named " + t + ".");
                return Evaluate(p.Expression, depth + 1);
            }
            double result = Sum();
            if (i < tokens.Count) throw new ArgumentException("The expression " + expression + " cannot be read.");
            return result;
        }
    }

    #endregion

    #region Work features

    /// <summary>A work plane: a frame given once, or worked out when read (an offset plane follows its parameter).</summary>
    public class WorkPlane : InvObject
    {
        internal readonly ComponentDefinition Owner;
        readonly Func<(Point Origin, UnitVector X, UnitVector Y)> _Frame;
        bool _Flipped;

        internal WorkPlane(ComponentDefinition owner, Point origin, UnitVector x, UnitVector y, params object[] drivenBy)
            : this(owner, () => (origin.Copy(), x, y), drivenBy) { }

        internal WorkPlane(ComponentDefinition owner, Func<(Point, UnitVector, UnitVector)> frame, params object[] drivenBy) : base(owner?.OwnerDocument)
        {
            Owner = owner;
            _Frame = frame;
            DrivenBy = new ObjectsEnumerator(drivenBy);
        }

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public ObjectsEnumerator DrivenBy { get; }

        public virtual Plane Plane
        {
            get
            {
                GetPosition(out var o, out var x, out var y);
                return new Plane(o, x.CrossProduct(y));
            }
        }

        public void FlipNormal() => _Flipped = !_Flipped;

        public virtual void GetPosition(out Point Origin, out UnitVector XAxis, out UnitVector YAxis)
        {
            var (o, x, y) = _Frame();
            Origin = o.Copy();
            XAxis = x.Copy();
            YAxis = _Flipped ? new UnitVector(-y.X, -y.Y, -y.Z) : y.Copy();
        }

        /// <summary>
        /// RetainDependents is ignored and only this plane is removed. In Inventor, false also
        /// deletes the objects that depend on the plane.
        /// </summary>
        public void Delete(bool RetainDependents = false) => Owner.WorkPlanes.Items.Remove(this);
    }

    /// <summary>A work plane of a component seen from the assembly: its plane is moved by the occurrence.</summary>
    public class WorkPlaneProxy : WorkPlane
    {
        internal WorkPlaneProxy(ComponentOccurrence containing, WorkPlane native)
            : base(native.Owner, native.Plane.RootPoint, new UnitVector(1, 0, 0), new UnitVector(0, 1, 0))
        {
            ContainingOccurrence = containing;
            NativeObject = native;
        }

        public ComponentOccurrence ContainingOccurrence { get; }
        public WorkPlane NativeObject { get; }
        public override AttributeSets AttributeSets => NativeObject.AttributeSets;
        public override Plane Plane => NativeObject.Plane.Transformed(ContainingOccurrence.Transformation);

        public override void GetPosition(out Point Origin, out UnitVector XAxis, out UnitVector YAxis)
        {
            NativeObject.GetPosition(out Origin, out XAxis, out YAxis);
            var m = ContainingOccurrence.Transformation;
            Origin.TransformBy(m);
            XAxis = XAxis.Transformed(m);
            YAxis = YAxis.Transformed(m);
        }
    }

    public class WorkPlanes : ItemList<WorkPlane>
    {
        readonly ComponentDefinition _Owner;
        internal WorkPlanes(ComponentDefinition owner) => _Owner = owner;

        protected override string NameOf(WorkPlane item) => item.Name;

        internal WorkPlane Add(WorkPlane plane)
        {
            plane.Name ??= "Work Plane" + (Items.Count - 2);
            Items.Add(plane);
            return plane;
        }

        public WorkPlane AddFixed(Point Origin, UnitVector XAxis, UnitVector YAxis, bool Construction = false)
            => Add(new WorkPlane(_Owner, Origin.Copy(), XAxis.Copy(), YAxis.Copy()) { Visible = !Construction });

        /// <summary>A plane moved along the source's normal by the offset: a number or an expression of parameters (cm), kept as a model parameter.</summary>
        public WorkPlane AddByPlaneAndOffset(object Plane, object Offset, bool Construction = false)
        {
            var offset = _Owner.Parameters.ModelParameters.Add(Offset);
            return Add(new WorkPlane(_Owner, () =>
            {
                Geo.PositionOf(Plane, out var o, out var x, out var y);
                var n = x.CrossProduct(y).AsVector();
                n.ScaleBy(offset._Value);
                o.TranslateBy(n);
                return (o, x, y);
            }, Plane) { Visible = !Construction });
        }

        public WorkPlane AddByNormalToCurve(object Curve, object Point, bool Construction = false)
        {
            var n = Geo.DirectionOf(Curve);
            var x = Geo.AnyPerpendicular(n);
            return Add(new WorkPlane(_Owner, Geo.PointOf(Point), x, n.CrossProduct(x), Curve, Point) { Visible = !Construction });
        }

        public WorkPlane AddByThreePoints(object Point1, object Point2, object Point3, bool Construction = false)
        {
            Point p1 = Geo.PointOf(Point1), p2 = Geo.PointOf(Point2), p3 = Geo.PointOf(Point3);
            var x = p1.VectorTo(p2).AsUnitVector();
            var n = p1.VectorTo(p2).CrossProduct(p1.VectorTo(p3)).AsUnitVector();
            return Add(new WorkPlane(_Owner, p1, x, n.CrossProduct(x), Point1, Point2, Point3) { Visible = !Construction });
        }
    }

    public class WorkAxis : InvObject
    {
        readonly ComponentDefinition _Owner;

        internal WorkAxis(ComponentDefinition owner, Line line, params object[] drivenBy) : base(owner?.OwnerDocument)
        {
            _Owner = owner;
            Line = line;
            DrivenBy = new ObjectsEnumerator(drivenBy);
        }

        public string Name { get; set; }
        public Line Line { get; private set; }
        public ObjectsEnumerator DrivenBy { get; private set; }

        public void SetFixed(object Point, object Direction)
        {
            Line = new Line(Geo.PointOf(Point), Geo.DirectionOf(Direction));
            DrivenBy = new ObjectsEnumerator(new object[0]);
        }

        public void Delete() => _Owner.WorkAxes.Items.Remove(this);
    }

    public class WorkAxes : ItemList<WorkAxis>
    {
        readonly ComponentDefinition _Owner;
        internal WorkAxes(ComponentDefinition owner) => _Owner = owner;

        protected override string NameOf(WorkAxis item) => item.Name;

        internal WorkAxis Add(WorkAxis axis)
        {
            axis.Name ??= "Work Axis" + (Items.Count - 2);
            Items.Add(axis);
            return axis;
        }

        /// <summary>
        /// Construction is ignored here, while Inventor makes the axis a construction feature when
        /// it is true.
        /// </summary>
        public WorkAxis AddFixed(Point Point, UnitVector Axis, bool Construction = false)
            => Add(new WorkAxis(_Owner, new Line(Point.Copy(), Axis.Copy())));

        public WorkAxis AddByTwoPoints(object Point1, object Point2, bool Construction = false)
        {
            Point p1 = Geo.PointOf(Point1), p2 = Geo.PointOf(Point2);
            return Add(new WorkAxis(_Owner, new Line(p1, p1.VectorTo(p2).AsUnitVector()), Point1, Point2));
        }
    }

    public class WorkPoint : InvObject
    {
        readonly ComponentDefinition _Owner;

        internal WorkPoint(ComponentDefinition owner, Point point) : base(owner?.OwnerDocument)
        {
            _Owner = owner;
            Point = point;
        }

        public string Name { get; set; }
        public Point Point { get; private set; }

        public void SetFixed(Point Point) => this.Point = Point.Copy();

        public void Delete() => _Owner.WorkPoints.Items.Remove(this);
    }

    public class WorkPoints : ItemList<WorkPoint>
    {
        readonly ComponentDefinition _Owner;
        internal WorkPoints(ComponentDefinition owner) => _Owner = owner;

        protected override string NameOf(WorkPoint item) => item.Name;

        internal WorkPoint Add(WorkPoint point)
        {
            point.Name ??= "Work Point" + Items.Count;
            Items.Add(point);
            return point;
        }

        /// <summary>
        /// Construction is ignored here, while Inventor makes the point a construction feature when
        /// it is true.
        /// </summary>
        public WorkPoint AddFixed(Point Point, bool Construction = false) => Add(new WorkPoint(_Owner, Point.Copy()));
    }

    public class WorkSurface
    {
        public SurfaceBody _SurfaceBody => SurfaceBodies.FirstOrDefault();
        public SurfaceBodies SurfaceBodies { get; } = new SurfaceBodies();
        public bool Suppressed { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class WorkSurfaces : ItemList<WorkSurface>
    {
    }

    #endregion
}
