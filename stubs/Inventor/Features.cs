// Stand-in for the Autodesk Inventor API: part features kept as records (extrude, revolve, sweep, split, combine, move, client features); extrusions of line profiles make prism bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class PartFeature : InvObject
    {
        internal readonly ComponentDefinition Owner;
        internal readonly List<SurfaceBody> Created = new List<SurfaceBody>();

        internal PartFeature(ComponentDefinition owner, PartFeatureOperationEnum operation) : base(owner?.OwnerDocument)
        {
            Owner = owner;
            Operation = operation;
        }

        public string Name { get; set; }
        public PartFeatureOperationEnum Operation { get; }
        /// <summary>
        /// Setting this only stores the flag in this stub: the feature's bodies stay in place,
        /// unlike Inventor, where a suppressed feature no longer adds to the model.
        /// </summary>
        public bool Suppressed { get; set; }
        public HealthStatusEnum HealthStatus { get; set; } = HealthStatusEnum.kUpToDateHealth;
        public object Parent => Owner;
        public virtual ObjectTypeEnum Type => ObjectTypeEnum.kPartFeatureObject;
        public Faces Faces => new Faces(Created.SelectMany(b => b.FaceList));
        public Box RangeBox => Box.Union(Created.Select(b => b.RangeBox));
        public SurfaceBody SurfaceBody => Created.FirstOrDefault() ?? Owner.SurfaceBodies.FirstOrDefault();
        public ObjectsEnumerator Participants => new ObjectsEnumerator(Owner.SurfaceBodies.Cast<object>());

        public void Delete(bool RetainConsumedSketches = false, bool RetainDependentFeaturesAndSketches = false, bool RetainDependentWorkFeatures = false)
        {
            foreach (var b in Created) Owner.SurfaceBodies.Items.Remove(b);
            var features = (Features)(Owner as PartComponentDefinition)?.Features ?? (Owner as AssemblyComponentDefinition)?.Features;
            features.Items.Remove(this);
            features.Changes++;
        }

        /// <summary>Puts the result into the definition's bodies: a new body, or joined into the first.</summary>
        internal void Place(SurfaceBody body)
        {
            if (body == null) return;
            var bodies = Owner.SurfaceBodies;
            // Only a new-body or join result changes the bodies here, so a cut or intersect
            // extrusion leaves every body as it was, unlike Inventor, which removes material or
            // keeps only the shared volume.
            if (Operation == PartFeatureOperationEnum.kJoinOperation && bodies.Count > 0)
                new TransientBRep().DoBoolean(bodies[1], body, BooleanTypeEnum.kBooleanTypeUnion);
            else if (Operation == PartFeatureOperationEnum.kNewBodyOperation || Operation == PartFeatureOperationEnum.kJoinOperation)
            {
                body.ComponentDefinition = Owner;
                body.OwnerDocument = Owner.OwnerDocument;
                bodies.Add(body);
                Created.Add(body);
            }
        }
    }

    /// <summary>All features of a definition in their order; the typed collections read from it.</summary>
    public class Features : ItemList<PartFeature>
    {
        internal readonly ComponentDefinition Owner;

        internal Features(ComponentDefinition owner = null)
        {
            Owner = owner;
            ExtrudeFeatures = new ExtrudeFeatures(this);
        }

        protected override string NameOf(PartFeature item) => item.Name;

        /// <summary>Counts the features added and deleted: the geometry's version.</summary>
        internal int Changes;

        public ExtrudeFeatures ExtrudeFeatures { get; }
        public HoleFeatures HoleFeatures => new HoleFeatures(Items.OfType<HoleFeature>());

        internal T Add<T>(T feature, string prefix) where T : PartFeature
        {
            feature.Name = prefix + (Items.Count(f => f.GetType() == feature.GetType()) + 1);
            Items.Add(feature);
            Changes++;
            return feature;
        }
    }

    public class PartFeatures : Features
    {
        internal PartFeatures(PartComponentDefinition owner) : base(owner)
        {
            ClientFeatures = new ClientFeatures(this);
            CombineFeatures = new CombineFeatures(this);
            MoveFeatures = new MoveFeatures(this);
            NonParametricBaseFeatures = new NonParametricBaseFeatures(this);
            RevolveFeatures = new RevolveFeatures(this);
            SplitFeatures = new SplitFeatures(this);
            SweepFeatures = new SweepFeatures(this);
        }

        public ClientFeatures ClientFeatures { get; }
        public CombineFeatures CombineFeatures { get; }
        public MoveFeatures MoveFeatures { get; }
        public NonParametricBaseFeatures NonParametricBaseFeatures { get; }
        public RevolveFeatures RevolveFeatures { get; }
        public SplitFeatures SplitFeatures { get; }
        public SweepFeatures SweepFeatures { get; }

        /// <summary>
        /// The entities are ignored and the path is empty in this stub, unlike Inventor, which
        /// builds the path from the given curves or edges.
        /// </summary>
        public Path CreateSpecifiedPath(object Entities) => new Path();
    }

    public class Path { }

    #region Extrude

    public class DistanceExtent
    {
        internal DistanceExtent(Parameter distance) => Distance = distance;
        public Parameter Distance { get; }
    }

    public class FromToExtent
    {
        public object FromFace { get; internal set; }
        public object ToFace { get; internal set; }
    }

    public class ExtrudeDefinition
    {
        internal ExtrudeDefinition(Profile profile, PartFeatureOperationEnum operation)
        {
            Profile = profile;
            Operation = operation;
        }

        public Profile Profile { get; set; }
        public PartFeatureOperationEnum Operation { get; set; }
        public PartFeatureExtentEnum ExtentType { get; set; }
        public PartFeatureExtentDirectionEnum Direction { get; set; } = PartFeatureExtentDirectionEnum.kPositiveExtentDirection;
        /// <summary>The distance as given: a number (cm) or an expression of parameters.</summary>
        public object Distance { get; private set; }
        public object FromFace { get; private set; }
        public object ToFace { get; private set; }
        public object TaperAngle { get; set; } = 0.0;

        public void SetDistanceExtent(object Distance, PartFeatureExtentDirectionEnum ExtentDirection)
        {
            ExtentType = PartFeatureExtentEnum.kDistanceExtent;
            this.Distance = Distance is string ? Distance : Convert.ToDouble(Distance);
            Direction = ExtentDirection;
        }

        /// <summary>Starts at the given face and runs the distance in the direction.</summary>
        public void SetDistanceFromFaceExtent(object StartFace, bool ExtendStartFace, PartFeatureExtentDirectionEnum ExtentDirection, object Distance,
            bool ExtendToFace = false, object Tolerance = null)
        {
            // ExtendStartFace, ExtendToFace and Tolerance are ignored here, and the prism in this
            // stub is still built from the sketch plane, since Sweep does not read FromFace for a
            // distance extent, unlike Inventor, which starts the extrusion at the given face.
            SetDistanceExtent(Distance, ExtentDirection);
            FromFace = StartFace;
        }

        public void SetFromToExtent(object FromFace, bool ExtendFromFace, object ToFace, bool ExtendToFace)
        {
            // ExtendFromFace and ExtendToFace are ignored in this stub: the prism runs only
            // between the planes of the two faces, which must be planar, unlike Inventor, which
            // can extend the faces to meet the profile.
            ExtentType = PartFeatureExtentEnum.kFromToExtent;
            this.FromFace = FromFace;
            this.ToFace = ToFace;
        }
    }

    public class ExtrudeFeature : PartFeature
    {
        internal ExtrudeFeature(ComponentDefinition owner, ExtrudeDefinition definition, Parameter distance)
            : base(owner, definition.Operation)
        {
            Definition = definition;
            Extent = definition.ExtentType == PartFeatureExtentEnum.kFromToExtent
                ? new FromToExtent { FromFace = definition.FromFace, ToFace = definition.ToFace }
                : new DistanceExtent(distance);
        }

        public ExtrudeDefinition Definition { get; }
        public Profile Profile => Definition.Profile;
        public PartFeatureExtentEnum ExtentType => Definition.ExtentType;
        public object Extent { get; }
        public override ObjectTypeEnum Type => ObjectTypeEnum.kExtrudeFeatureObject;
        public Faces SideFaces => new Faces(Created.SelectMany(b => b.FaceList.Skip(2)));
    }

    public class ExtrudeFeatures : IEnumerable<ExtrudeFeature>
    {
        readonly Features _Features;
        internal ExtrudeFeatures(Features features) => _Features = features;

        public ExtrudeDefinition CreateExtrudeDefinition(Profile Profile, PartFeatureOperationEnum Operation)
            => new ExtrudeDefinition(Profile, Operation);

        /// <summary>
        /// Records the extrusion with its model parameters (the distance of a distance extent, then the taper angle);
        /// a distance or from-to extent of a closed profile makes a prism body.
        /// </summary>
        public ExtrudeFeature Add(ExtrudeDefinition Definition)
        {
            var parameters = _Features.Owner.Parameters.ModelParameters;
            Parameter distance = Definition.ExtentType == PartFeatureExtentEnum.kDistanceExtent ? parameters.Add(Definition.Distance) : null;
            parameters.Add(Definition.TaperAngle ?? 0.0);
            var feature = _Features.Add(new ExtrudeFeature(_Features.Owner, Definition, distance), "Extrusion");
            feature.Place(Sweep(Definition, distance?._Value ?? 0));
            return feature;
        }

        public ExtrudeFeature AddByDistanceExtent(Profile Profile, object Distance, PartFeatureExtentDirectionEnum ExtentDirection, PartFeatureOperationEnum Operation, object TaperAngle = null)
        {
            var definition = CreateExtrudeDefinition(Profile, Operation);
            definition.SetDistanceExtent(Distance, ExtentDirection);
            if (TaperAngle != null) definition.TaperAngle = TaperAngle;
            return Add(definition);
        }

        public ExtrudeFeature AddByFromToExtent(Profile Profile, object FromFace, bool ExtendFromFace, object ToFace, bool ExtendToFace, PartFeatureOperationEnum Operation)
        {
            var definition = CreateExtrudeDefinition(Profile, Operation);
            definition.SetFromToExtent(FromFace, ExtendFromFace, ToFace, ExtendToFace);
            return Add(definition);
        }

        SurfaceBody Sweep(ExtrudeDefinition d, double len)
        {
            var sketch = d.Profile?.Parent as PlanarSketch;
            var loop = d.Profile?.OuterLoop;
            if (sketch == null || loop == null)
                return new SurfaceBody(_Features.Owner);
            var normal = sketch.Normal;
            var pts = loop.Select(sketch.ToModel).ToList();
            Vector sweep;
            if (d.ExtentType == PartFeatureExtentEnum.kFromToExtent)
            {
                Plane from = Geo.PlaneOf(d.FromFace), to = Geo.PlaneOf(d.ToFace);
                double a = Along(pts[0], from, normal), b = Along(pts[0], to, normal);
                pts = pts.Select(p => Moved(p, normal, a)).ToList();
                sweep = normal.AsVector();
                sweep.ScaleBy(b - a);
            }
            else if (d.ExtentType == PartFeatureExtentEnum.kDistanceExtent)
            {
                if (d.Direction == PartFeatureExtentDirectionEnum.kSymmetricExtentDirection)
                    pts = pts.Select(p => Moved(p, normal, -len / 2)).ToList();
                sweep = normal.AsVector();
                sweep.ScaleBy(d.Direction == PartFeatureExtentDirectionEnum.kNegativeExtentDirection ? -len : len);
            }
            else
                return new SurfaceBody(_Features.Owner);
            // The taper angle is recorded as a parameter but not applied, so the prism has
            // straight sides in this stub, unlike Inventor, which tapers the side faces.
            return SurfaceBody.Prism(null, pts, sweep);
        }

        /// <summary>How far along the normal from p the plane lies.</summary>
        static double Along(Point p, Plane plane, UnitVector normal)
        {
            double denom = normal.DotProduct(plane.Normal);
            return Math.Abs(denom) < 1e-12 ? 0 : p.VectorTo(plane.RootPoint).DotProduct(plane.Normal.AsVector()) / denom;
        }

        static Point Moved(Point p, UnitVector n, double d) => new Point(p.X + n.X * d, p.Y + n.Y * d, p.Z + n.Z * d);

        public IEnumerator<ExtrudeFeature> GetEnumerator() => _Features.Items.OfType<ExtrudeFeature>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    #endregion

    #region Other features

    public class HoleFeature : PartFeature
    {
        internal HoleFeature(ComponentDefinition owner) : base(owner, PartFeatureOperationEnum.kCutOperation) { }

        public double Depth { get; set; }
        public PartFeatureExtentEnum ExtentType { get; set; } = PartFeatureExtentEnum.kDistanceExtent;
        public ObjectsEnumerator HoleCenterPoints { get; set; } = new ObjectsEnumerator(new object[0]);
        public Parameter HoleDiameter { get; set; } = new ModelParameter();
    }

    public class HoleFeatures : ItemList<HoleFeature>
    {
        internal HoleFeatures(IEnumerable<HoleFeature> items) : base(items) { }
    }

    public class RevolveFeature : PartFeature
    {
        internal RevolveFeature(ComponentDefinition owner, PartFeatureOperationEnum operation) : base(owner, operation) { }
    }

    public class RevolveFeatures
    {
        readonly PartFeatures _Features;
        internal RevolveFeatures(PartFeatures features) => _Features = features;

        /// <summary>Records a full revolution; its body is an empty record (no kernel to make the surface).</summary>
        public RevolveFeature AddFull(Profile Profile, object AxisEntity, PartFeatureOperationEnum Operation)
        {
            // The profile and AxisEntity are ignored in this stub, unlike Inventor, which revolves
            // that profile about that axis.
            var f = _Features.Add(new RevolveFeature(_Features.Owner, Operation), "Revolution");
            f.Place(new SurfaceBody(null));
            return f;
        }
    }

    public class SweepFeature : PartFeature
    {
        internal SweepFeature(ComponentDefinition owner, PartFeatureOperationEnum operation) : base(owner, operation) { }
    }

    public class SweepFeatures
    {
        readonly PartFeatures _Features;
        internal SweepFeatures(PartFeatures features) => _Features = features;

        /// <summary>Records the sweep; its body is an empty record (no kernel to make the surface).</summary>
        public SweepFeature AddUsingPath(Profile Profile, Path Path, PartFeatureOperationEnum Operation, SweepProfileOrientationEnum ProfileOrientation = SweepProfileOrientationEnum.kNormalToPath)
        {
            // The profile, the path and ProfileOrientation are ignored in this stub, unlike
            // Inventor, which moves the profile along the path.
            var f = _Features.Add(new SweepFeature(_Features.Owner, Operation), "Sweep");
            f.Place(new SurfaceBody(null));
            return f;
        }
    }

    public class SplitFeature : PartFeature
    {
        internal SplitFeature(ComponentDefinition owner) : base(owner, PartFeatureOperationEnum.kCutOperation) { }
    }

    public class SplitFeatures
    {
        readonly PartFeatures _Features;
        internal SplitFeatures(PartFeatures features) => _Features = features;

        /// <summary>Records the trim of the body by the tool; the body's records are kept as they are.</summary>
        public SplitFeature TrimSolid(object SplittingEntity, SurfaceBody SolidBody, bool RemovePositiveSide)
            => _Features.Add(new SplitFeature(_Features.Owner), "Split");
    }

    public class CombineFeature : PartFeature
    {
        internal CombineFeature(ComponentDefinition owner, PartFeatureOperationEnum operation) : base(owner, operation) { }
    }

    public class CombineFeatures
    {
        readonly PartFeatures _Features;
        internal CombineFeatures(PartFeatures features) => _Features = features;

        /// <summary>Join puts the tools' records into the base body; the tools go unless kept.</summary>
        public CombineFeature Add(SurfaceBody BaseBody, ObjectCollection ToolBodies, PartFeatureOperationEnum Operation, bool KeepToolBodies = false)
        {
            var tools = ToolBodies.Cast<SurfaceBody>().ToList();
            // A cut or intersect changes no body in this stub, unlike Inventor, which takes away
            // the tools' volume from the base body or keeps only the volume they share.
            if (Operation == PartFeatureOperationEnum.kJoinOperation)
                foreach (var t in tools)
                    new TransientBRep().DoBoolean(BaseBody, t, BooleanTypeEnum.kBooleanTypeUnion);
            if (!KeepToolBodies)
                foreach (var t in tools)
                    _Features.Owner.SurfaceBodies.Items.Remove(t);
            return _Features.Add(new CombineFeature(_Features.Owner, Operation), "Combine");
        }
    }

    /// <summary>The moves to apply to bodies, in order: free drags and turns about an axis.</summary>
    public class MoveDefinition
    {
        internal MoveDefinition(List<SurfaceBody> bodies) => Bodies = bodies;

        public IReadOnlyList<SurfaceBody> Bodies { get; }
        public List<Matrix> Moves { get; } = new List<Matrix>();

        public object AddFreeDrag(double XOffset, double YOffset, double ZOffset)
        {
            var m = new Matrix();
            m.SetTranslation(new Vector(XOffset, YOffset, ZOffset));
            Moves.Add(m);
            return m;
        }

        public object AddRotateAboutAxis(object Axis, bool AxisIsDirection, double Angle)
        {
            var line = Geo.LineOf(Axis);
            var m = new Matrix();
            var e = new[] { new UnitVector(1, 0, 0), new UnitVector(0, 1, 0), new UnitVector(0, 0, 1) }.Select(u => u.Rotated(line.Direction, Angle).AsVector()).ToArray();
            var p = line.RootPoint;
            var origin = new Point(p.X - (e[0].X * p.X + e[1].X * p.Y + e[2].X * p.Z), p.Y - (e[0].Y * p.X + e[1].Y * p.Y + e[2].Y * p.Z), p.Z - (e[0].Z * p.X + e[1].Z * p.Y + e[2].Z * p.Z));
            m.SetCoordinateSystem(origin, e[0], e[1], e[2]);
            Moves.Add(m);
            return m;
        }
    }

    public class MoveFeature : PartFeature
    {
        internal MoveFeature(ComponentDefinition owner) : base(owner, PartFeatureOperationEnum.kJoinOperation) { }
    }

    public class MoveFeatures
    {
        readonly PartFeatures _Features;
        internal MoveFeatures(PartFeatures features) => _Features = features;

        public MoveDefinition CreateMoveDefinition(ObjectCollection MovedBodies) => new MoveDefinition(MovedBodies.Cast<SurfaceBody>().ToList());

        /// <summary>Moves the bodies' records by each move in turn.</summary>
        public MoveFeature Add(MoveDefinition Definition)
        {
            foreach (var m in Definition.Moves)
                foreach (var b in Definition.Bodies)
                    b.TransformBy(m);
            return _Features.Add(new MoveFeature(_Features.Owner), "Move");
        }
    }

    public class NonParametricBaseFeature : PartFeature
    {
        internal NonParametricBaseFeature(ComponentDefinition owner) : base(owner, PartFeatureOperationEnum.kNewBodyOperation) { }
    }

    public class NonParametricBaseFeatures
    {
        readonly PartFeatures _Features;
        internal NonParametricBaseFeatures(PartFeatures features) => _Features = features;

        /// <summary>Takes copies of the given transient bodies into the part.</summary>
        public NonParametricBaseFeature Add(object BaseSolid)
        {
            var f = _Features.Add(new NonParametricBaseFeature(_Features.Owner), "Base");
            foreach (var b in BaseSolid is SurfaceBody one ? new[] { one } : ((IEnumerable<object>)BaseSolid).Cast<SurfaceBody>())
                f.Place(b.CopyTo(null));
            return f;
        }
    }

    #endregion

    #region Client features

    public class ClientFeatureElement
    {
        public object Element { get; set; }
        public bool BrowserVisible { get; set; }
    }

    public class ClientFeatureElements : ItemList<ClientFeatureElement>
    {
        public ClientFeatureElement Add(object Element, bool BrowserVisible = true)
        {
            var e = new ClientFeatureElement { Element = Element, BrowserVisible = BrowserVisible };
            Items.Add(e);
            return e;
        }
    }

    public class ClientFeatureDefinition
    {
        public string Name { get; set; }
        public bool HighlightClientGraphicsWithFeature { get; set; }
        public bool IsCustomSolved { get; set; }
        public ClientFeatureElements ClientFeatureElements { get; } = new ClientFeatureElements();
    }

    /// <summary>A named group of features and other elements, standing in the feature list.</summary>
    public class ClientFeature : PartFeature
    {
        internal ClientFeature(ComponentDefinition owner, ClientFeatureDefinition definition) : base(owner, PartFeatureOperationEnum.kJoinOperation) => Definition = definition;

        public ClientFeatureDefinition Definition { get; }

        /// <summary>Puts the end-of-part marker before or after this feature; the stand-in keeps no marker.</summary>
        public void SetEndOfPart(bool Before) { }
    }

    public class ClientFeatures : IEnumerable<ClientFeature>
    {
        readonly PartFeatures _Features;
        internal ClientFeatures(PartFeatures features) => _Features = features;

        /// <summary>A definition whose elements are the features from start to end, in their order.</summary>
        public ClientFeatureDefinition CreateDefinition(string Name, object StartElement = null, object StopElement = null, object Inputs = null)
        {
            var def = new ClientFeatureDefinition { Name = Name };
            if (StartElement is PartFeature start)
            {
                var items = _Features.Items;
                int a = items.IndexOf(start), b = StopElement is PartFeature stop ? items.IndexOf(stop) : a;
                for (int i = a; i >= 0 && i <= b; i++)
                    def.ClientFeatureElements.Add(items[i]);
            }
            return def;
        }

        public ClientFeature Add(ClientFeatureDefinition Definition, string ClientId)
        {
            // ClientId is ignored in this stub, unlike Inventor, which ties the feature to the
            // add-in with that id.
            var f = new ClientFeature(_Features.Owner, Definition) { Name = Definition.Name };
            _Features.Items.Add(f);
            return f;
        }

        public IEnumerator<ClientFeature> GetEnumerator() => _Features.Items.OfType<ClientFeature>().ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    #endregion
}
