/*
 * Describes one bar as a list of part occurrences, each placed on the room side (PanelSide.Inside)
 * or the weather side (PanelSide.Outside), and turns them into 2D placements for a given panel
 * thickness and inside angle. The serialized state is _Occurences plus scalar settings. The two
 * BarDefinitionSector objects and _PartDefinitions are derived. Init recreates them empty, Add
 * fills them as occurrences arrive, and RestoreParts rebuilds them from a part dictionary keyed by
 * saved IDs. After deserialization the sectors stay empty until RestoreParts runs.
 * GetOccurenceTransformation combines three steps: alignment to the side's main part, centring on
 * its orientation line, and a group offset or rotation that depends on the bar type.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// The KnownType entries let DataContractSerializer rebuild the two concrete occurrence classes
    /// stored in the interface-typed _Occurences list.
    /// </summary>
    [DataContract(Namespace = "")]
	[KnownType(typeof(BarPartDefinitionVariantOccurence))]
    [KnownType(typeof(BarPartDefinitionPanelDependantOccurence))]
    public class BarDefinition : IBarDefinition, IGroupDefinition, IInstanceDefinition, IBaseInstanceDefinition
    {
        /// <summary>
        /// Init runs before the thickness defaults for two reasons: the branch reads the _IsMetric
        /// that Init sets, and the thickness setters loop over _Occurences, which Init creates.
        /// </summary>
        public BarDefinition(BarDefinitionType type, bool asMetric, Libraries.DefinitionLibrary source)
        {
            // The type must be set before Init, because Init picks the RotationGap default from
            // it: Millimeter.Null for Standard, half the default panel gap otherwise.
            _Type = type;
            Init(asMetric);
            if (_IsMetric)
            {
                // Metric defaults are a 24 mm default thickness within a 20 to 40 mm range.
                DefaultPanelThickness 
                    = new Millimeter(24);
                PanelThicknessMin = new Millimeter(20);
                PanelThicknessMax = new Millimeter(40);
            }
            else
            {
                // Imperial defaults are a 1 inch default thickness within a 0.75 to 1.5 inch
                // range, still stored in millimetres through Inch.ToMillimeter.
                DefaultPanelThickness
                    = Inch.ToMillimeter(1);
                PanelThicknessMin = Inch.ToMillimeter(.75);
                PanelThicknessMax = Inch.ToMillimeter(1.5);
            }
            CreatedTime = DateTime.UtcNow;
            UpdateChangedTime();
            _Source = source;
        }
        /// <summary>
        /// This field is not serialized. Add rebuilds it from every occurrence, and RestoreParts
        /// rebuilds it by looking up _PartDefinitionIDs. Being a set, it holds a part definition
        /// used by several occurrences only once.
        /// </summary>
        private HashSet<IBarPartDefinition> _PartDefinitions;
        /// <summary>
        /// This is the master list of occurrences. PartReferences is a ReadOnlyCollection wrapper
        /// around this same list, so every Add or Clear shows through it without rebuilding.
        /// </summary>
        [DataMember]
        private List<IBarPartDefinitionVariableReference> _Occurences;

        [DataMember]
        private BarDefinitionType _Type;

        /// <summary>
        /// The source library is not serialized; Copy passes it on to a newly created destination.
        /// </summary>
        private Libraries.DefinitionLibrary _Source;

        private BarDefinitionSector _WeatherSide;

        private BarDefinitionSector _RoomSide;

        /// <summary>
        /// DataContractSerializer does not run field initializers, so data without this member
        /// deserializes with 0. OnDeserialized reads that 0 as a request to default to metric.
        /// </summary>
        [DataMember]
        private int version = 1;

        /// <summary>
        /// These IDs of the distinct part definitions are serialized so that RestoreParts can
        /// resolve the definitions after loading.
        /// </summary>
        [DataMember]
        private HashSet<PartDefinitionID> _PartDefinitionIDs = new HashSet<PartDefinitionID>();

        [DataMember]
        private bool _IsMetric = true;

        /// <summary>
        /// Each new instance gets a fresh ID. Copy with copyID, or the protected Id setter,
        /// overwrites it.
        /// </summary>
        [DataMember]
        private BarDefinitionID _Id = new BarDefinitionID();

        /// <summary>
        /// The version ID starts as Empty and changes only when UpdateVersionId assigns a new one.
        /// </summary>
        [DataMember]
        private BarDefinitionVersionID _VersionId = BarDefinitionVersionID.Empty;

        /// <summary>
        /// All three angles default to 180 degrees, which satisfies the AngleMin &lt;= AngleDefault
        /// &lt;= AngleMax rule that IsValid checks.
        /// </summary>
        [DataMember]
        public Degree AngleDefault { get; set; } = Degree.D180;

        [DataMember]
        public Degree AngleMin { get; set; } = Degree.D180;

        [DataMember]
        public Degree AngleMax { get; set; } = Degree.D180;

        [DataMember]
        public Millimeter DefaultPanelThickness { get; set; } = new Millimeter(24);

        /// <summary>
        /// The stored name matches the public property. Copy writes this field directly, which
        /// skips the setter's loop over the destination's occurrences.
        /// </summary>
        [DataMember(Name = "PanelThicknessMin")]
        private Millimeter _PanelThicknessMin = new Millimeter(20);

        [DataMember(Name = "PanelThicknessMax")]
        private Millimeter _PanelThicknessMax = new Millimeter(40);

        [DataMember]
        public DateTime CreatedTime { get; set; } = DateTime.MinValue;

        [DataMember]
        public DateTime ChangedTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Only code in this assembly can reassign the source library.
        /// </summary>
        public Libraries.DefinitionLibrary Source
        {
            get { return _Source; }
            internal set { _Source = value; }
        }
        public BarDefinitionType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public bool IsMetric
        {
            get { return _IsMetric; }
            private set { _IsMetric = value; }
        }

        /// <summary>
        /// A bar definition is never compound.
        /// </summary>
        public bool IsCompound { get { return false; } }

        /// <summary>
        /// This shorthand always copies the occurrences.
        /// </summary>
        public IBarDefinition Copy(string newLabel, bool copyID = false, IBarDefinition destination = null) { return Copy(newLabel, copyID, destination, true); }

        /// <summary>
        /// Copies settings onto destination when it is a BarDefinition, and otherwise onto a new
        /// instance. A non-null destination always has its parts cleared first, even when it is not
        /// a BarDefinition and a new instance is returned.
        /// </summary>
        public IBarDefinition Copy(string newLabel, bool copyID, IBarDefinition destination, bool copyOccurrences)
        {
            if (destination != null)
                destination.ClearParts();
            var dest = destination as BarDefinition ?? new BarDefinition(Type, IsMetric, Source);

            dest.Type = Type;
            // IsMetric has a private setter, which is reachable here because dest is the same
            // class.
            dest.IsMetric = IsMetric;
            dest.Name = newLabel;
            dest.Supplier = Supplier;
            dest.DataSource = DataSource;
            dest.AngleDefault = AngleDefault;
            dest.AngleMin = AngleMin;
            dest.AngleMax = AngleMax;
            dest.DefaultPanelThickness = DefaultPanelThickness;
            dest._PanelThicknessMin = PanelThicknessMin;
            dest._PanelThicknessMax = PanelThicknessMax;
            dest.PanelGap = PanelGap;
            dest.RotationGap = RotationGap;
            dest.RotationPointDepth_R = RotationPointDepth_R;
            dest.RotationPointDepth_W = RotationPointDepth_W;

            // Without copyID, dest keeps its own ID: a fresh one for a new instance, or the
            // destination's existing one.
            if (copyID)
            {
                dest.Id = Id;
                dest._VersionId = VersionId;
            }
            // Each occurrence goes through Add, so dest's sectors and part-definition sets are
            // rebuilt as it fills.
            if (copyOccurrences)
                foreach (var occ in _Occurences)
                    dest.Add(occ.Copy(false));

            // Both timestamps are copied last because every Add resets ChangedTime to the current
            // time.
            dest.CreatedTime = CreatedTime;
            dest.ChangedTime = ChangedTime;
            return dest;
        }

        /// <summary>
        /// The clone keeps ID, version ID and name. Its occurrences are copied with Copy(true)
        /// instead of the Copy(false) that Copy uses.
        /// </summary>
        public IBarDefinition Clone()
        {
            var copy = Copy(Name, true, null, false) as BarDefinition;
            foreach (var occurence in _Occurences)
                copy.Add(occurence.Copy(true));
            // This restores ChangedTime, which the Add calls above overwrote with the current
            // time.
            copy.ChangedTime = ChangedTime;
            return copy;
        }

        /// <summary>
        /// The setter stores a new BarDefinitionID built from the value's Value instead of keeping
        /// the passed object.
        /// </summary>
        public BarDefinitionID Id { get { return _Id; } protected set { _Id = new BarDefinitionID(value.Value); } }

        public BarDefinitionVersionID VersionId { get { return _VersionId; } }

        /// <summary>
        /// Assigns a new BarDefinitionVersionID, so the version ID no longer equals the one held by
        /// earlier copies.
        /// </summary>
        public void UpdateVersionId()
        {
            _VersionId = new BarDefinitionVersionID();
        }

        DefinitionID IInstanceDefinition.Id { get { return _Id; } }

        public IBarDefinitionSector WeatherSide { get { return _WeatherSide; } }
        public IBarDefinitionSector RoomSide { get { return _RoomSide; } }
        [DataMember]
        public string Supplier { get; set; }
        [DataMember]
        public string DataSource { get; set; }
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// When the value changes, the new minimum is pushed to each panel-dependent occurrence.
        /// Other occurrence kinds are left alone.
        /// </summary>
        public Millimeter PanelThicknessMin
        {
            get { return _PanelThicknessMin; }
            set
            {
                if (_PanelThicknessMin != value)
                {
                    _PanelThicknessMin = value;
                    foreach (var partOccurence in _Occurences)
                    {
                        if (partOccurence is BarPartDefinitionPanelDependantOccurence)
                            (partOccurence as BarPartDefinitionPanelDependantOccurence).SetMinPanelThickness(_PanelThicknessMin);
                    }
                }
            }
        }

        /// <summary>
        /// This mirrors PanelThicknessMin: a changed maximum is pushed to each panel-dependent
        /// occurrence.
        /// </summary>
        public Millimeter PanelThicknessMax
        {
            get { return _PanelThicknessMax; }
            set
            {
                if (_PanelThicknessMax != value)
                {
                    _PanelThicknessMax = value;
                    foreach (var partOccurence in _Occurences)
                    {
                        if (partOccurence is BarPartDefinitionPanelDependantOccurence)
                            (partOccurence as BarPartDefinitionPanelDependantOccurence).SetMaxPanelThickness(_PanelThicknessMax);
                    }
                }
            }
        }

        [DataMember]
        public Millimeter PanelGap { get; set; }

        [DataMember]
        public Millimeter RotationGap { get; set; }

        [DataMember]
        public Millimeter RotationPointDepth_R { get; set; }

        [DataMember]
        public Millimeter RotationPointDepth_W { get; set; }

        /// <summary>
        /// Init assigns this as a read-only view over _Occurences.
        /// </summary>
        public IReadOnlyCollection<IBarPartDefinitionVariableReference> PartReferences
        {
            get;
            private set;
        }

        public void UpdateChangedTime() { ChangedTime = DateTime.UtcNow; }

        /// <summary>
        /// Resolves each occurrence into a fixed part reference. Variant occurrences resolve
        /// through barVariant, and panel-dependent ones through panelThickness. Any other
        /// occurrence kind, and any result whose PartDefinition is null, is left out. With a null
        /// panelThickness every panel-dependent occurrence is dropped.
        /// </summary>
        public IReadOnlyCollection<IBarPartDefinitionConstReference> GetConstPartReferences(Millimeter panelThickness, IBarVariantDefinition barVariant)
		{
			var list = new List<IBarPartDefinitionConstReference>();
			foreach (var occ in _Occurences)
			{
				IBarPartDefinitionConstReference constOcc = null;
				if (occ is BarPartDefinitionVariantOccurence)
					constOcc = GetConstPartReference(occ as BarPartDefinitionVariantOccurence, barVariant);
				else if (occ is BarPartDefinitionPanelDependantOccurence)
					constOcc = GetConstPartReference(occ as BarPartDefinitionPanelDependantOccurence, panelThickness);
				if (constOcc?.PartDefinition != null)
					list.Add(constOcc);
			}
			return new System.Collections.ObjectModel.ReadOnlyCollection<IBarPartDefinitionConstReference>(list);
        }

        /// <summary>
        /// Asks the variant for its reference first. When barVariant is null or has no entry, the
        /// occurrence's own part definition is used.
        /// </summary>
        public IBarPartDefinitionConstReference GetConstPartReference(BarPartDefinitionVariantOccurence occ, IBarVariantDefinition barVariant)
        {
            var constOcc = barVariant?.GetConstReference(occ);
            if (constOcc == null)
                constOcc = new BarPartDefinitionConstReference(occ, occ.PartDefinition);
            return constOcc;
        }

        /// <summary>
        /// Returns null for a null thickness, and GetConstPartReferences then skips it.
        /// </summary>
        public IBarPartDefinitionConstReference GetConstPartReference(BarPartDefinitionPanelDependantOccurence occ, Millimeter panelThickness)
        {
            if (panelThickness != null)
                return new BarPartDefinitionConstReference(occ, panelThickness);
            return null;
        }

        /// <summary>
        /// Returns the first occurrence on the same panel side whose part is a main part, or null
        /// when that side has none.
        /// </summary>
        private IBarPartDefinitionVariableReference GetMainPartOf(IBarPartDefinitionReference occurence)
        {
            foreach (var part in _Occurences)
                if (part.PartDefinition is IMainPartDefinition && part.PanelSide == occurence.PanelSide)
                    return part;
            return null;
        }

        /// <summary>
        /// Appends the occurrence, places it in its side's sector, then rebuilds both
        /// part-definition sets from all occurrences, so a shared part definition appears once.
        /// Only Inside and Outside sides are accepted. The check runs after the occurrence has
        /// already been appended to the list.
        /// </summary>
        public void Add(IBarPartDefinitionVariableReference occurence)
        {
            if (occurence == null)
                throw new Exception("occurence is null");
            _PartDefinitions.Clear();
            _PartDefinitionIDs.Clear();
            _Occurences.Add(occurence);
            if (occurence.PanelSide != PanelSide.Inside && occurence.PanelSide != PanelSide.Outside)
                throw new Exception("Unknown occurence side");
            AddToSector(occurence);
            foreach (var o in _Occurences)
            {
                _PartDefinitions.Add(o.PartDefinition);
                _PartDefinitionIDs.Add(o.PartDefinition.Id);
            }
            ChangedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// A main part replaces the sector's MainPart, so the last one added wins. Extenders are
        /// appended to the other parts. Sealings fill LeftSealing or RightSealing by alignment, and
        /// "as" yields null for an occurrence that is not panel-dependent. A sealing with any other
        /// alignment, and any other part kind, goes into no sector.
        /// </summary>
        private void AddToSector(IBarPartDefinitionVariableReference occurence)
        {
            var sector = occurence.PanelSide == PanelSide.Inside ? _RoomSide : _WeatherSide;
            if (occurence.PartDefinition is IMainPartDefinition)
            {
                sector.MainPart = occurence;
            }else if (occurence.PartDefinition is IExtenderPartDefinition)
            {
                sector._OtherParts.Add(occurence);
            }
            else if (occurence.PartDefinition is ISealingPartDefinition)
            {
                if (occurence.Alignment == GlassAlignment.LEFT)
                    sector.LeftSealing = occurence as BarPartDefinitionPanelDependantOccurence;
                else if (occurence.Alignment == GlassAlignment.RIGHT)
                    sector.RightSealing = occurence as BarPartDefinitionPanelDependantOccurence;
            }
        }

        /// <summary>
        /// Empties the occurrence list and both sectors but not the part-definition sets. Copy
        /// relies on this to reset a reused destination.
        /// </summary>
        public void ClearParts()
        {
            _Occurences.Clear();
            _WeatherSide.Clear();
            _RoomSide.Clear();
            ChangedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Rebuilds _PartDefinitions from the saved IDs and silently skips IDs missing from the
        /// dictionary. Then each occurrence restores its own part references before AddToSector
        /// runs, because AddToSector sorts occurrences by their part definition's type.
        /// </summary>
        public void RestoreParts(IDictionary<PartDefinitionID, IBarPartDefinition> parts)
		{
			_PartDefinitions.Clear();

			foreach (var id in _PartDefinitionIDs)
				if (parts.ContainsKey(id))
					_PartDefinitions.Add(parts[id]);

            // Both sectors are cleared first so that occurrences are not placed twice when
            // RestoreParts is called again.
            _RoomSide.Clear();
            _WeatherSide.Clear();
			foreach (var occ in _Occurences)
			{
				(occ as BarPartDefinitionOccurence)?.RestoreParts(parts);
				AddToSector(occ);
			}
		}

        /// <summary>
        /// Works backwards from a wanted final matrix mtx. It removes this occurrence's group
        /// transformation from mtx, combines the result with the occurrence's local transformation
        /// through the invert, transform, invert sequence, and stores it as Position. For Manual
        /// connections, GetTransformationToMainPart returns that Position.
        /// </summary>
        public void SetOccurenceTransformation(IBarPartDefinitionReference occurence, PanelSide staticPanelSide, Millimeter panelThickness, Degree insideAngle, Matrix2D mtx)
        {
            var trans = GetGroupTransformation(occurence, staticPanelSide, panelThickness, insideAngle);
            var trans2 = mtx.Transformed(trans.Inverted());
            var partpTrans = occurence.LocalTransformation.Copy();
            trans2.Invert();
            trans2.Transform(partpTrans);
            trans2.Invert();
            (occurence as BarPartDefinitionOccurence).Position = trans2;
            ChangedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Manual connections return their stored Position. Geometric connections are resolved only
        /// for injector parts: the part's connection line is aligned with its side's main-part
        /// orientation line at the point chosen by the glass alignment. Every other case returns
        /// null, and the caller then skips this step.
        /// </summary>
        private Matrix2D GetTransformationToMainPart(IBarPartDefinitionReference occurence, Millimeter panelThickness)
        {
            switch (occurence.ConnectionType)
            {
                case ConnectionType.Manual:
                    {
                        return occurence.Position;
                    }
                case ConnectionType.Geometric:
                    {
                        var part = occurence.PartDefinition;
                        var injectorPart = part as IInjectorPartDefinition;
                        if (injectorPart != null)
                        {
                            // Panel-dependent occurrences switch to the part variant for the given
                            // thickness, falling back to DefaultPanelThickness when none is given.
                            var panelDependantOccurence = occurence as BarPartDefinitionPanelDependantOccurence;
                            if (panelDependantOccurence != null)
                                injectorPart = panelDependantOccurence.GetPartForPanelThickness(panelThickness ?? this.DefaultPanelThickness) as IInjectorPartDefinition;

                            if (injectorPart.ConnectionLine == null)
                                throw new Exception("No connection line for sealing");

                            var main = GetMainPartOf(occurence);
                            var mainPart = (main?.PartDefinition as IMainPartDefinition);
                            // Returns null when this side has no main part, so nothing is aligned.
                            if (mainPart == null)
                                return null;

                            var mainLine = mainPart?.OrientationLine.Transformed(main.LocalTransformation);
                            var toLine = injectorPart.ConnectionLine.Transformed(occurence.LocalTransformation);
                            var fromLine = mainLine;
                            var glassAlignment = occurence.Alignment;
                            var toPoint = Geometry.Helper.GetPoint(toLine, glassAlignment);
                            var fromPoint = Geometry.Helper.GetPoint(fromLine, glassAlignment);
                            return GetTransformation(toLine.Direction, mainLine.Direction, toPoint, fromPoint);
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Folds the angle between the two directions into the range -90 to +90 degrees, so
        /// opposite-pointing lines count as parallel and the part is never flipped. For example, an
        /// angle of 170 degrees becomes -10. The matrix combines the vector from toPoint to
        /// fromPoint with the folded direction.
        /// </summary>
        private Matrix2D GetTransformation(Vector2D to, Vector2D from, Point2D toPoint, Point2D fromPoint)
        {
            double angle = from.AngleTo(to);
            if (angle > Math.PI / 2) angle -= Math.PI;
            if (angle < -Math.PI / 2) angle += Math.PI;
            var toDir = new Vector2D(Math.Cos(angle), Math.Sin(angle));
            return new Matrix2D(toPoint.VectorTo(fromPoint).AsPoint(), toDir);
        }

        /// <summary>
        /// Gives the Standard-type offset across the bar for one side. The sealing gap is the
        /// larger of the left and right sealing gaps for this thickness, and the panel thickness is
        /// added only when this side is not the static one. The result is negated for the room
        /// side. At 180 degrees, a non-static weather side with a 24 mm thickness and a 3 mm gap
        /// gives 27 mm.
        /// </summary>
        private Millimeter GetMainPartOffset(PanelSide sectorSide, PanelSide staticPanelSide, Millimeter panelThickness, Degree insideAngle)
        {
            var sector = sectorSide == PanelSide.Inside ? RoomSide : WeatherSide;
            var leftSealing = (sector.LeftSealing?.GetPartForPanelThickness(panelThickness)) as ISealingPartDefinition;
            var rigthtSealing = (sector.RightSealing?.GetPartForPanelThickness(panelThickness)) as ISealingPartDefinition;

            var leftGap = leftSealing?.SealingGap ?? Millimeter.Null;
            var rightGap = rigthtSealing?.SealingGap ?? Millimeter.Null;
            var sealingGap = leftGap > rightGap ? leftGap : rightGap;
            var sign = sectorSide == PanelSide.Inside ? -1 : 1;
            if (insideAngle == Degree.D180)
                return (((sectorSide == staticPanelSide) ? Millimeter.Null : panelThickness) * sign) + sealingGap * sign;
            else
            {
                // Half of the main part's orientation-line length, read in centimetres and
                // converted to millimetres, is used for the mitre correction below.
                var line = (sector.MainPart?.PartDefinition as IMainPartDefinition)?.OrientationLine;
                Millimeter mainPartOffset = line == null ? Millimeter.Null : new Centimeter(line.Direction.Length / 2).ToMillimeter();
                var offset = (((sectorSide == staticPanelSide) ? Millimeter.Null : panelThickness) + sealingGap) * sign;
                // Off 180 degrees the offset grows by 1/sin of the half angle and shrinks by half
                // the main-part length / tan of it. At 90 degrees the half angle is 45, so 27 mm
                // becomes about 38.2 mm minus the half-length.
                var angle = insideAngle.ToRadian().Value / 2;
                return offset / Math.Sin(angle) - mainPartOffset / Math.Tan(angle);
            }
        }

        /// <summary>
        /// With the default arguments, the result is only the placement within the bar, without any
        /// panel offset. IsMirror uses that form. Passing a static side adds the group
        /// transformation for the given thickness and angle.
        /// </summary>
        public Matrix2D GetOccurenceTransformation(IBarPartDefinitionReference occurence, PanelSide staticPanelSide = PanelSide.None, Millimeter panelThickness = null, Degree insideAngle = null)
        {
            if (occurence?.LocalTransformation == null)
                throw new Exception("No LocalTransformation ");
            var mockTrans = occurence.LocalTransformation.Copy();

            // Align to Main part connection line
            var trans1 = GetTransformationToMainPart(occurence, panelThickness);
            if (trans1 != null)
                mockTrans.Transform(trans1);

            // Center on connection line
            var mainpartvars = (GetMainPartOf(occurence)?.PartDefinition as IMainPartDefinition);
            var mainLine = mainpartvars?.OrientationLine;
            if (mainLine != null)
            {
                var trans2 = Geometry.Helper.GetCenterOrientation(mainLine);
                if (trans2 != null)
                    mockTrans.Transform(trans2);
            }

            // Move for panel thickness
            if (staticPanelSide == PanelSide.None)
                return mockTrans;

            // Adds the type-specific offset or rotation that moves the part for the panel and the
            // joint angle.
            var additionalMtx = GetGroupTransformation(occurence, staticPanelSide, panelThickness, insideAngle);

            return mockTrans.Transformed(additionalMtx);
        }

        /// <summary>
        /// Standard bars get a pure translation across the bar by the main-part offset. That offset
        /// is converted to centimetres, the unit the matrices here use. Element-facade types
        /// delegate to GetMainPartTransformation_EF. Any other type returns null.
        /// </summary>
        private Matrix2D GetGroupTransformation(IBarPartDefinitionReference occurence, PanelSide staticPanelSide, Millimeter panelThickness, Degree insideAngle)
        {
            switch (_Type)
            {
                case BarDefinitionType.Standard:
                    {
                        var mainOffset = GetMainPartOffset(occurence.PanelSide, staticPanelSide, panelThickness, insideAngle);
                        return new Matrix2D(new Point2D(0, mainOffset.ToCentimeter().Value), Vector2D.XAxis);
                    }
                case BarDefinitionType.ElementFassadeLeft:
                case BarDefinitionType.ElementFassadeRight:
                    return GetMainPartTransformation_EF(occurence.PanelSide, staticPanelSide, panelThickness, insideAngle);
            }
            return null;
        }

        /// <summary>
        /// Used only for element-facade bars; other types throw. Builds several pieces. The
        /// rotation side is the part's own side at 180 degrees, the room side above 180 and the
        /// weather side below. The rotation is by 90 degrees minus half the joint angle, about a
        /// point set back by rotation depth, sealing gap and, off the static side, panel thickness.
        /// There is a translation by half the main-part length and the target side's depth, a
        /// correction by offset/sin - offset, and a rotation-gap shift.
        /// </summary>
        public Matrix2D GetMainPartTransformation_EF(PanelSide sectorSide, PanelSide staticPanelSide, Millimeter panelThickness, Degree insideAngle)
        {
            if (_Type != BarDefinitionType.ElementFassadeLeft && _Type != BarDefinitionType.ElementFassadeRight)
                throw new Exception("Wrong BarDefinitionType");
            var targetSector = sectorSide == PanelSide.Inside ? RoomSide : sectorSide == PanelSide.None ? null : WeatherSide;

            var rotationSector = (insideAngle == Degree.D180) ? sectorSide : insideAngle > Degree.D180 ? PanelSide.Inside : PanelSide.Outside;
            var rotationWholeSector = rotationSector == PanelSide.Inside ? RoomSide : WeatherSide;
            var rotationPointDepth = rotationSector == PanelSide.Inside ? RotationPointDepth_R : RotationPointDepth_W;
            var rotationOffsetX = rotationPointDepth == null ? Centimeter.Null : rotationPointDepth.ToCentimeter();
            var rotationSealing = ((rotationWholeSector.LeftSealing ?? rotationWholeSector.RightSealing)?.GetPartForPanelThickness(panelThickness)) as ISealingPartDefinition;
            var rotationSealingGap = rotationSealing == null ? Centimeter.Null : rotationSealing.SealingGap.ToCentimeter();
            var rotationOffsetY = (rotationOffsetX
                            + rotationSealingGap
                            + (rotationSector == staticPanelSide ? Centimeter.Null : panelThickness.ToCentimeter())).Value;
            // The half angle is taken from the side being rotated, so it always lies between 90
            // and 180 degrees. At 180 degrees the rotation is 0, sin is 1 so restMtx adds nothing,
            // and RotationGap / tan is effectively zero. Only the x rotation-gap shift and
            // finalMtx3 then remain.
            var angle = ((rotationSector == PanelSide.Inside ? insideAngle : Degree.D360 - insideAngle) / 2);
            // ElementFassadeRight uses +1 and Left uses -1. The factor flips the rotation
            // direction, the x rotation-gap shift, and, in finalMtx3, the sign of the half
            // main-part length.
            var typeFactor = _Type == BarDefinitionType.ElementFassadeRight ? 1 : -1;
            var partOffsetFactor = (rotationWholeSector == RoomSide) ? -1 : 1;
            var rotationMtx = Matrix2D.CreateRotation(partOffsetFactor * typeFactor * (Degree.D90 - angle).ToRadian().Value, new Point2D(0, partOffsetFactor * rotationOffsetY));

            var targetPart = targetSector?.LeftSealing ?? targetSector?.RightSealing;
            var targetSealing = (targetPart?.GetPartForPanelThickness(panelThickness)) as ISealingPartDefinition;
            var targetSealingGap = targetSealing == null ? Centimeter.Null : targetSealing.SealingGap.ToCentimeter();
            var mainPart = targetSector?.MainPart?.PartDefinition as IMainPartDefinition;
            var mainPartOffsetX = new Centimeter(mainPart == null ? 0 : mainPart.OrientationLine.Direction.Length / 2);
            var extenderPartOffsetY = new Centimeter((sectorSide == PanelSide.Outside ? 1 : -1) * (((sectorSide == staticPanelSide) ? Millimeter.Null : panelThickness).ToCentimeter() + targetSealingGap).Value);
            var finalMtx3 = Matrix2D.CreateTranslation(new Vector2D(((_Type == BarDefinitionType.ElementFassadeLeft) ? -mainPartOffsetX.Value : mainPartOffsetX.Value), extenderPartOffsetY.Value));

            var restMtx = Matrix2D.CreateTranslation(new Vector2D(0, partOffsetFactor * (rotationOffsetY / UnitOperations.Sin(angle) - rotationOffsetY)));

            var r = Matrix2D.CreateTranslation(new Vector2D(typeFactor * RotationGap.ToCentimeter().Value, partOffsetFactor * RotationGap.ToCentimeter().Value / UnitOperations.Tan(angle)));
            return r * restMtx * rotationMtx * finalMtx3;
        }

        /// <summary>
        /// At 180 degrees the trim gap is PanelGap plus RotationGap. Otherwise the half angle lies
        /// between 90 and 180 degrees, so the tan terms are negative. For example, a Standard bar
        /// at 270 degrees has a half angle of 135. With a 24 mm thickness, the outside as static
        /// side and PanelGap 10, the gap is 10 + 24/tan(135) = -14 mm.
        /// </summary>
        public Millimeter GetDynamicPanelTrimGap(Degree insideAngle, PanelSide staticPanelSide, Millimeter panelThickness)
        {
            if (insideAngle == Degree.D180)
                return PanelGap + RotationGap;

            var rotationSector = (insideAngle > Degree.D180) ? PanelSide.Inside : PanelSide.Outside;
            var angle = ((rotationSector == PanelSide.Inside ? insideAngle : Degree.D360 - insideAngle) / 2);
            if (Type == BarDefinitionType.Standard)
            {
                if (staticPanelSide != rotationSector)
                    return PanelGap + panelThickness / UnitOperations.Tan(angle);
                else
                    return PanelGap;
            }
            else
            {
                // Element-facade bars use the rotation side's depth, its sealing gap and, off the
                // static side, the panel thickness, all divided by tan of the half angle, plus
                // RotationGap / sin of it and PanelGap.
                var rotationWholeSector = rotationSector == PanelSide.Inside ? RoomSide : WeatherSide;
                var sealing = (rotationWholeSector.LeftSealing
                    ?? rotationWholeSector.RightSealing)?.PartDefinition as ISealingPartDefinition;
                var sealingGap = sealing == null ? Millimeter.Null : sealing.SealingGap;
                var rotationPointDepth = rotationSector == PanelSide.Inside ? RotationPointDepth_R : RotationPointDepth_W;
                var rotationDepthOffset =
                    ((rotationPointDepth == null ? Centimeter.Null : rotationPointDepth.ToCentimeter()).ToMillimeter()
                    + sealingGap
                    + (staticPanelSide == rotationSector ? Millimeter.Null : panelThickness))
                    / UnitOperations.Tan(angle)
                    + RotationGap / UnitOperations.Sin(angle)
                    + PanelGap;
                return rotationDepthOffset;
            }
        }

        /// <summary>
        /// Uses AngleDefault and DefaultPanelThickness instead of a live angle and thickness. x is
        /// the rotation gap, negated for ElementFassadeLeft and 0 for Standard. At exactly 180
        /// degrees the weather side is taken as the rotation side. y is the depth sum plus
        /// RotationGap times cos, divided by sin of the half angle, and it is negative on the room
        /// side.
        /// </summary>
        public Point2D GetElementFassadeRotationPoint(PanelSide staticPanelSide, bool oppositeSite)
        {
            Centimeter staticOffset = Centimeter.Null;
            switch (Type)
            {
                case BarDefinitionType.ElementFassadeLeft:
                    staticOffset = -RotationGap.ToCentimeter();
                    break;
                case BarDefinitionType.ElementFassadeRight:
                    staticOffset = RotationGap.ToCentimeter();
                    break;
            }
            var rotationSector = (AngleDefault > Degree.D180) ? PanelSide.Inside : PanelSide.Outside;
            var rotationWholeSector = rotationSector == PanelSide.Inside ? RoomSide : WeatherSide;
            var rotationPointDepth = rotationSector == PanelSide.Inside ? RotationPointDepth_R : RotationPointDepth_W;
            var rotationSealing = (rotationWholeSector.LeftSealing ?? rotationWholeSector.RightSealing)?.PartDefinition as ISealingPartDefinition;
            var rotationDepthOffset =
                (rotationPointDepth == null ? Centimeter.Null : rotationPointDepth.ToCentimeter()).ToMillimeter()
                + (rotationSealing == null ? Millimeter.Null : rotationSealing.SealingGap)
                + (staticPanelSide == rotationSector ? Millimeter.Null : DefaultPanelThickness);
            var angle = ((rotationSector == PanelSide.Inside ? AngleDefault : Degree.D360 - AngleDefault) / 2).ToRadian();
            var rotationDepthOffset2 = (rotationDepthOffset.ToCentimeter() + RotationGap.ToCentimeter() * Math.Cos(angle.Value)) / Math.Sin(angle.Value);
            var resultPoint = new Point2D(staticOffset.Value, rotationSector == PanelSide.Inside ? -rotationDepthOffset2.Value : rotationDepthOffset2.Value);
            // For the opposite side, a vector spanning the bar's whole depth is rotated by 90
            // degrees minus the half angle and added. The depth is both rotation depths, the
            // default thickness and both sealing gaps. At AngleDefault 180 the rotation is 0, so
            // the point simply moves by the full depth, negated on the weather side.
            if (oppositeSite == true)
            {
                angle = (-(angle - Degree.D90.ToRadian()));
                if (rotationSector == PanelSide.Outside)
                    angle = -angle;
                var rotMtx = Matrix2D.CreateRotation(angle.Value);
                var roomSealing = (RoomSide.LeftSealing ?? RoomSide.RightSealing)?.PartDefinition as ISealingPartDefinition;
                var weatherSealing = (WeatherSide.LeftSealing ?? WeatherSide.RightSealing)?.PartDefinition as ISealingPartDefinition;
                var totalDepth = (RotationPointDepth_R ?? Millimeter.Null) + (RotationPointDepth_W ?? Millimeter.Null) + DefaultPanelThickness
                    + (roomSealing?.SealingGap ?? Millimeter.Null)
                    + (weatherSealing?.SealingGap ?? Millimeter.Null);
                if (rotationSector == PanelSide.Outside)
                    totalDepth = -totalDepth;
                var rotVec2 = new Vector2D(0, totalDepth.ToCentimeter().Value);
                rotVec2 = rotVec2.Transformed(rotMtx);
                resultPoint += rotVec2;
            }
            return resultPoint;
        }

        /// <summary>
        /// A linear search comparing IDs with ==. A null ID, or no match, returns null.
        /// </summary>
        public IBarPartDefinitionVariableReference GetVariablePartRef(BarPartDefinitionOccurenceID id)
        {
            if (id == null)
                return null;
            foreach (var o in _Occurences)
                if (o.Id == id)
                    return o;
            return null;
        }
        /// <summary>
        /// The rules the bar definition window checks before it saves: a panel thickness range with
        /// the default inside it (where the bar restricts the thickness), at least one part, and the
        /// default angle inside its range.
        /// </summary>
        public bool IsValid()
        {
            if (this.HasPanelThicknessRestriction() && (PanelThicknessMax < PanelThicknessMin
                || DefaultPanelThickness < PanelThicknessMin || DefaultPanelThickness > PanelThicknessMax))
                return false;
            // The negated comparisons let AngleDefault equal either bound.
            return PartReferences.Count != 0
                && !(AngleDefault < AngleMin)
                && !(AngleDefault > AngleMax);
        }

        /// <summary>
        /// Collects a (panel side, cut class) key for each side-aligned part of this bar, keeping
        /// only keys equal to cutClass when one is given. It returns true as soon as a side-aligned
        /// part of other yields a key in that set. Standard bars count only LEFT and RIGHT aligned
        /// parts, element-facade bars count every part, and any other type throws.
        /// </summary>
        public bool IsSplitcutPossible(IBarDefinition other, CutClassData cutClass = null)
        {
            System.Func<PRIBEREN.Model.Definitions.IBarPartDefinitionVariableReference, PRIBEREN.Model.Definitions.IBarDefinition, bool> IsSideAlignment = delegate(IBarPartDefinitionVariableReference part, IBarDefinition bar)
                {
                    switch (bar.Type)
                    {
                        case PRIBEREN.Model.Definitions.BarDefinitionType.Standard:
                            return (part.Alignment == PRIBEREN.Model.Enums.GlassAlignment.LEFT || part.Alignment == PRIBEREN.Model.Enums.GlassAlignment.RIGHT);
                        case PRIBEREN.Model.Definitions.BarDefinitionType.ElementFassadeLeft:
                        case PRIBEREN.Model.Definitions.BarDefinitionType.ElementFassadeRight:
                            return true;
                    }
                    throw new System.Exception("Unknown type");
                };
            // Lookups rely on CutClassData's equality and hash. An empty set, for example when no
            // part matches cutClass, makes the result false.
            var cutClasses = new HashSet<CutClassData>();
            foreach (var part in this.PartReferences)
                if (IsSideAlignment(part, this))
                {
                    var k = new CutClassData(part.PanelSide, part.PartDefinition.CutClass);
                    if (cutClass == null)
                        cutClasses.Add(k);
                    else if (k.Equals(cutClass))
                        cutClasses.Add(k);
                }
            foreach (var part2 in other.PartReferences)
                if (IsSideAlignment(part2, other))
                {
                    var j = new CutClassData(part2.PanelSide, part2.PartDefinition.CutClass);
                    if (cutClasses.Contains(j))
                        return true;
                }
            return false;
        }

        /// <summary>
        /// Runs after DataContractSerializer has filled the fields. It rebuilds the derived state
        /// and fills settings that the data lacked. Sectors stay empty until RestoreParts.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (version == 0)
            {
                // default to metric 
                _IsMetric = true;
            }

            // RotationGap is saved before Init because Init fills a null RotationGap with a
            // default. The saved value shows whether the data carried one.
            var storedRotationGap = RotationGap;
            Init(_IsMetric);

            // Missing thickness bounds collapse onto the default thickness. These assignments go
            // through the setters, which is possible because Init guarantees _Occurences is
            // non-null.
            if (PanelThicknessMin == null)
                PanelThicknessMin = new Millimeter(DefaultPanelThickness.Value);
            if (PanelThicknessMax == null)
                PanelThicknessMax = new Millimeter(DefaultPanelThickness.Value);
            if (_Type == BarDefinitionType.Standard)
                RotationGap = Millimeter.Null;

            // A non-Standard bar without a stored rotation gap takes PanelGap's value, replacing
            // Init's half-gap default. For example, a stored PanelGap of 10 mm yields 10 mm, not 5
            // mm.
            if (storedRotationGap == null && _Type != BarDefinitionType.Standard)
                RotationGap = new Millimeter(PanelGap.Value);

            if (_VersionId == null)
                _VersionId = BarDefinitionVersionID.Empty;
        }

        /// <summary>
        /// Shared by the constructor and OnDeserialized. Gaps are filled only when null. The
        /// part-definition set and both sectors are always replaced with empty ones. PartReferences
        /// is rewrapped around the current _Occurences list.
        /// </summary>
        private void Init(bool asMetric)
        {
            _IsMetric = asMetric;

            if (PanelGap == null)
            {
                PanelGap = DefaultPanelGap();
            }

            if (RotationGap == null)
            {
                // The non-Standard default is half the default panel gap: 5 mm for metric, or 3/16
                // inch for imperial.
                RotationGap = _Type == BarDefinitionType.Standard
                    ? Millimeter.Null
                    : DefaultPanelGap() / 2;
            }
            if (_Occurences == null)
                _Occurences = new List<IBarPartDefinitionVariableReference>();

            PartReferences = new System.Collections.ObjectModel.ReadOnlyCollection<IBarPartDefinitionVariableReference>(_Occurences);

            _PartDefinitions = new HashSet<IBarPartDefinition>();

            _WeatherSide = new BarDefinitionSector(this);
            _RoomSide = new BarDefinitionSector(this);
        }

        /// <summary>
        /// 10 mm for metric, or 3/8 inch (9.525 mm) for imperial.
        /// </summary>
        private Millimeter DefaultPanelGap()
        {
            return _IsMetric
                ? new Millimeter(10)
                : Inch.ToMillimeter(.375);
        }

        /// <summary>
        /// True only for a bar with exactly one part whose material family's InternalName is
        /// "Generic". A null PartReferences gives a null count, and so false.
        /// </summary>
        public static bool IsDummyDefinition(IBarDefinition barDefinition)
        {
            return barDefinition.PartReferences?.Count == 1
                && barDefinition.PartReferences.First().PartDefinition.Material.Family.InternalName == "Generic";
        }

        /// <summary>
        /// True only for a single-part bar whose profile key is parametric.
        /// </summary>
        public static bool IsParametricProfile(IBarDefinition barDefinition)
        {
            return barDefinition.PartReferences?.Count == 1
                && barDefinition.PartReferences.First().PartDefinition.ProfileDefinitionKey is ParametricProfileDefinitionKey;
        }
        /// <summary>
        /// True only for a single-part bar whose profile key is a norm key.
        /// </summary>
        public static bool IsNormBar(IBarDefinition barDefinition)
        {
            return barDefinition.PartReferences?.Count == 1
                && barDefinition.PartReferences.First().PartDefinition.ProfileDefinitionKey is NormProfileDefinitionKey;
        }

        /// <summary>
        /// Finds the partner across the bar's axis on the same side. A main part has none. When the
        /// sector's sealings are mirrored, left and right sealings partner each other. Otherwise
        /// each of the sector's other parts is tested with IsMirror, and the first match wins.
        /// </summary>
        public IBarPartDefinitionVariableReference FindMirroredPartner(IBarPartDefinitionVariableReference part)
        {
            var sector = part.PanelSide == PanelSide.Inside ? RoomSide :
                (part.PanelSide == PanelSide.Outside ? WeatherSide : null);
            if (sector == null)
                return null;
            if (part == sector.MainPart)
                return null;
            if (sector.IsSealingMirrored)
            {
                if (part == sector.LeftSealing)
                    return sector.RightSealing;
                else if (part == sector.RightSealing)
                    return sector.LeftSealing;
            }
            foreach (var other in sector.OtherParts)
            {
                if (IsMirror(other, part))
                    return other;
            }
            return null;
        }

        /// <summary>
        /// Two references mirror each other when they have opposite LEFT/RIGHT alignments and both
        /// or neither have a Position. They also need the same part-definition ID, a bar-local
        /// placement that matches the other's after the Y reflection, the same panel-dependent
        /// kind, and pairwise equal secondary definitions.
        /// </summary>
        internal bool IsMirror(IBarPartDefinitionVariableReference first, IBarPartDefinitionVariableReference second)
        {
            if (first == null && second == null)
                return true;
            if ((first.Alignment != GlassAlignment.LEFT || second.Alignment != GlassAlignment.RIGHT)
                && (first.Alignment != GlassAlignment.RIGHT || second.Alignment != GlassAlignment.LEFT))
                return false;
            if ((first.Position == null && second.Position != null) || (first.Position != null && second.Position == null))
                return false;
            if (first?.PartDefinition?.Id != second?.PartDefinition?.Id)
                return false;
            var firstMtx = GetOccurenceTransformation(first);
            // Both placements use the default arguments, so panel offsets play no part in the
            // comparison.
            var secondMtx = GetOccurenceTransformation(second).Transformed(Matrix2D.CreateYReflection());
            if (firstMtx != secondMtx)
                return false;
            var firstAt = first as BarPartDefinitionPanelDependantOccurence;
            var secondAt = second as BarPartDefinitionPanelDependantOccurence;
            if (firstAt == null && secondAt != null)
                return false;
            if (firstAt != null && secondAt == null)
                return false;
            // Comparing the counts first keeps the indexed loop below within both lists.
            if (firstAt?.SecondaryDefinitions?.Count != secondAt?.SecondaryDefinitions?.Count)
                return false;
            if (firstAt != null)
            {
                if (firstAt.SecondaryDefinitions?.Count > 0)
                    for (int i = 0; i < (firstAt?.SecondaryDefinitions.Count ?? 0); i++)
                        if (!firstAt.SecondaryDefinitions[i].IsEqualTo(secondAt.SecondaryDefinitions[i]))
                            return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a metric Standard bar with no source library, around a single parametric main
        /// part. Gaps are Null, the angle range is the full 0 to 360 degrees, and the thickness
        /// bounds are Invalid. The thickness setters run before any occurrence exists, so they have
        /// nothing to update.
        /// </summary>
        public static BarDefinition Create(ParametricProfile parametricProfile, InsertPosition insertPosition, Degree rotationAngle, string name, ProfileItemNumber itemNumber, Material material)
		{
			var part = PartDefinitionFactory.CreateParametricPart(parametricProfile, name, itemNumber, material) as BarPartDefinition;

            var newBarDefinition = new BarDefinition(BarDefinitionType.Standard, true, null /* custom definition have no source library */)
            {
                Name = name,
                PanelGap = Millimeter.Null,
                RotationGap = Millimeter.Null,
                AngleDefault = Degree.D180,
                AngleMin = Degree.D0,
                AngleMax = Degree.D360,
				PanelThicknessMin = Millimeter.Invalid,
				DefaultPanelThickness = Millimeter.Null,
				PanelThicknessMax = Millimeter.Invalid,
			};

            var insPos = parametricProfile.GetInsertPoint(insertPosition);
            var transformationMatrix = GetProfileTransformation(insPos, rotationAngle);
            // The main part is placed so that the chosen insertion point becomes the bar's origin,
            // rotated by rotationAngle.
            var variablePartReference = new BarPartDefinitionVariantOccurence(part as IMainPartDefinition, part.DefaultPanelSide, null, transformationMatrix);

            newBarDefinition.Add(variablePartReference);

            return newBarDefinition;
        }

        /// <summary>
        /// Returns null for a missing or invalid norm definition. The Dictionary indexer throws
        /// KeyNotFoundException when insertPositions lacks the requested position. The bar takes
        /// its name from the created part.
        /// </summary>
        public static BarDefinition Create(NormProfileDefinition normProfileDefinition, Degree rotationAngle, ProfileItemNumber itemNumber, Material material, NormBarInsertPosition insertPosition, Dictionary<NormBarInsertPosition, Point2D> insertPositions)
        {
            if (normProfileDefinition == null || !normProfileDefinition.Valid)
                return null;

            var geometryData = NormPartsLibrary.GetGeometryData(normProfileDefinition);
            var part = PartDefinitionFactory.CreateNormPart(normProfileDefinition, geometryData, material, itemNumber);

            var newBarDefinition = new BarDefinition(BarDefinitionType.Standard, true, null /* custom definition have no source library */)
            {
                Name = part.Name,
                PanelGap = Millimeter.Null,
                RotationGap = Millimeter.Null,
                AngleDefault = Degree.D180,
                AngleMin = Degree.D0,
                AngleMax = Degree.D360,
                PanelThicknessMin = Millimeter.Invalid,
                DefaultPanelThickness = Millimeter.Null,
                PanelThicknessMax = Millimeter.Invalid,
            };

            var insPos = insertPositions[insertPosition];
            var transformationMatrix = GetProfileTransformation(insPos, rotationAngle);
            var variablePartReference = new BarPartDefinitionVariantOccurence(part as IMainPartDefinition, part.DefaultPanelSide, null, transformationMatrix);

            newBarDefinition.Add(variablePartReference);

            return newBarDefinition;
        }

        /// <summary>
        /// Translating by the negated position puts the insertion point at the origin before the
        /// rotation is composed.
        /// </summary>
        private static Matrix2D GetProfileTransformation(Point2D position, Degree rotationAngle)
        {
            if (rotationAngle == null)
                throw new ArgumentNullException(string.Format("{0} cannot be null.", rotationAngle));

            // move just the origin, not the complete profile
            var moveOriginMatrix = Matrix2D.CreateTranslation(new Vector2D(-position.X, -position.Y));
            return Matrix2D.CreateRotation(rotationAngle.ToRadian().Value) * moveOriginMatrix;
        }

        /// <summary>
        /// Standard bars use each part's own alignment. Element-facade bars force LEFT or RIGHT by
        /// type, and any other type gives NONE.
        /// </summary>
        public GlassAlignment GetAlignment(IBarPartDefinitionVariableReference partRef)
        {
            switch (Type)
            {
                case BarDefinitionType.Standard:
                    return partRef.Alignment;
                case BarDefinitionType.ElementFassadeLeft:
                    return GlassAlignment.LEFT;
                case BarDefinitionType.ElementFassadeRight:
                    return GlassAlignment.RIGHT;
            }
            return GlassAlignment.NONE;
        }

        /// <summary>
        /// True only for ElementFassadeLeft with AxisAlignment.Left, or ElementFassadeRight with
        /// AxisAlignment.Right.
        /// </summary>
        public static bool IsInverted(BarDefinitionType barDefinitionType, AxisAlignment alignment)
        {
            return barDefinitionType != BarDefinitionType.Standard &&
                ((barDefinitionType == BarDefinitionType.ElementFassadeLeft && alignment == AxisAlignment.Left) || (barDefinitionType == BarDefinitionType.ElementFassadeRight && alignment == AxisAlignment.Right));
        }
    }
}
