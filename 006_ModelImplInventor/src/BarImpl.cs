/*
 * Models one bar of an element as an Inventor assembly occurrence whose child segments are grouped
 * into part chains, one chain per variable part reference, and keeps the bar's route axis, status,
 * splits and machinings consistent with them. One constructor builds a new bar from a variant and
 * an axis. The other rebuilds a bar from an existing occurrence by reading ids, panel thickness,
 * base length, status and the serialized split list from gen data, then resolving the route
 * against the framework axis. Splits live in _Splits keyed by source id, are applied to chains per
 * cut class, and are written back to gen data during UpdateBody when _SplitsChanged is set.
 * Changing the variant or inverting the route can delete and recreate chains, so
 * GetMachiningParameters must capture cuts, notches and plane cuts before that, and
 * ApplyMachinings replays them afterwards.
 */
using Model.Impl.Inventor.Bar;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ComponentOccurrence = Inventor.ComponentOccurrence;

namespace Model.Impl.Inventor
{
  internal class BarImpl : GroupImpl, PRIBEREN.Model.IBar
  {
    /// <summary>
    /// Mirrored into the definition gen data entry "Status" and into the occurrence's Grounded flag
    /// by the Status setter.
    /// </summary>
    private BarStatus _Status;
    private IBarVariantDefinition _Variant;
    private Axis _Route;
    private readonly BarID _Id;
    private Millimeter _PanelThickness;
    /// <summary>
    /// Read-only view over _PartChains, built on the first read of PartChains; it wraps the live
    /// list, so later additions and removals show through it.
    /// </summary>
    private ReadOnlyCollection<IBarPartChain> _PartChains_RO;
    /// <summary>
    /// Dirty flag raised by every split mutation and cleared only by PersistSplitData, which writes
    /// _Splits to gen data when it is set.
    /// </summary>
    private bool _SplitsChanged;
    /// <summary>
    /// Every split on this bar keyed by its source id; the occurrence-based constructor replaces it
    /// with the list read from gen data.
    /// </summary>
    private readonly BarSplitsList _Splits = new BarSplitsList();
    /// <summary>
    /// Stays Invalid until Route is assigned or a positive stored length is read back.
    /// </summary>
    private Millimeter _BaseLength = Millimeter.Invalid;
    private readonly List<IBarPartChain> _PartChains = new List<IBarPartChain>();

    public BarStatus Status
    {
      get => this._Status;
      // Skips when unchanged; otherwise persists the status and grounds the occurrence only for
      // Static, so Dynamic and Error bars stay movable.
      private set
      {
        if (this._Status == value)
          return;
        this._Status = value;
        this.DefinitionGenData.Set("Status", (Enum) value);
        this.InvOccurence.NativeObj.Grounded = value == BarStatus.Static;
      }
    }

    /// <summary>
    /// Starts from the definition's version id string and folds in the definition id of each part
    /// instance. Each character of the running hash is increased by the character at the same
    /// position of the part id, then the hash is padded with spaces to the part id's length. For
    /// example '1' (49) plus '3' (51) gives 'd' (100). Instances that are not IPart are skipped.
    /// </summary>
    protected override string CalculateDefinitionHash()
    {
      string hash = this.Definition.VersionId.Value.ToString();
      foreach (IInstance instance in base.Instances)
      {
        switch (instance)
        {
          case IPart part:
            char[] chars = hash.ToCharArray();
            char[] charArray = part.Definition.Id.Value.ToString().ToCharArray();
            for (int index = 0; index < chars.Length; ++index)
              chars[index] += charArray[index];
            hash = new string(chars);
            for (; hash.Length < charArray.Length; hash += " ")
              ;
            continue;
          default:
            continue;
        }
      }
      return hash;
    }

    public IBarVariantDefinition Variant
    {
      get => this._Variant;
      // Takes one of three paths. With the same bar definition, only segments whose part
      // definition changed are updated or replaced. With another definition of the same parametric
      // profile type and subtype, the first chain's segments are retargeted. Otherwise every chain
      // is rebuilt. Afterwards splits for vanished cut classes are pruned, segments are
      // repositioned and the hash is saved.
      set
      {
        // Evaluated before _Variant and base.Definition are overwritten, because Definition reads
        // base.Definition.
        bool flag = this.Definition.Id == value.BarDefinition.Id;
        IBarDefinition oldDefinition = this.Definition;
        this._Variant = value;
        base.Definition = this._Variant.BarDefinition;
        this.DefinitionID = this.Definition.Id;
        this.DefinitionVersionID = this.Definition.VersionId;
        // Part references for the new variant at the current panel thickness; the rebuild branches
        // below consume this list.
        List<IBarPartDefinitionConstReference> list = this.Definition.GetParts(this.PanelThickness, this._Variant).ToList<IBarPartDefinitionConstReference>();
        if (flag)
        {
          foreach (IBarPartChain partChain in this.PartChains)
          {
            // Only chains whose definition id is still offered by the new variant and that are
            // variant occurrences are retargeted; other chains are left as they are.
            if (list.Find((Predicate<IBarPartDefinitionConstReference>) (def => def.Id == partChain.Definition.Id)) != null && partChain.Definition is BarPartDefinitionVariantOccurence variantOccurence)
            {
              IBarPartDefinitionConstReference constReference = this.Definition.GetConstPartReference(variantOccurence, this.Variant);
              foreach (IBarPartSegment segment in partChain.Segments)
              {
                // Segments already using the target part definition need no change.
                if (((IPartDefinition) constReference.PartDefinition).Id != ((IPartDefinition) segment.Definition).Id)
                {
                  // When both references have the same profile multiplicity (both one profile or
                  // both several), the segment is updated in place; otherwise a new segment is
                  // created and swapped into the chain.
                  if (this.Matches(constReference, segment.DefinitionOccurence))
                  {
                    segment.UpdateDefinition(constReference, true);
                  }
                  else
                  {
                    IBarPartSegment part = ModelObjectFactory.CreatePart(constReference, this);
                    partChain.Replace(segment, part);
                  }
                }
              }
            }
          }
        }
        else
        {
          bool sameProfile = false;
          ParametricProfile oldProfile = ParametricProfileGenerator.TryCreateProfileDefinition(oldDefinition);
          if (oldProfile != null)
          {
            ParametricProfile newProfile = ParametricProfileGenerator.TryCreateProfileDefinition(this.Definition);
            if (newProfile != null)
              sameProfile = oldProfile.Type == newProfile.Type && oldProfile.SubType == newProfile.SubType;
          }
          if (sameProfile)
          {
            // Only the first part reference and the first chain are used in this branch.
            IBarPartDefinitionConstReference occurrence = list.First<IBarPartDefinitionConstReference>();
            foreach (IBarPartSegment part in this.PartChains.First<IBarPartChain>().Segments)
              part.UpdateDefinition(occurrence, false);
          }
          else
          {
            // A copy is passed because DeletePartChains removes from _PartChains, which PartChains
            // wraps, and enumerating the live view while removing would fail.
            this.DeletePartChains((IReadOnlyCollection<IBarPartChain>) this.PartChains.ToList<IBarPartChain>());
            this.CreatePartChains((IReadOnlyCollection<IBarPartDefinitionConstReference>) list);
          }
        }
        // Runs after the chains are rebuilt because it compares the splits against the cut classes
        // of the new chains.
        this.RemoveInactiveSplits();
        this.UpdateLocalTransformation();
        this.SaveDefinitionHash();
      }
    }

    /// <summary>
    /// Null when the base definition is not an IBarDefinition.
    /// </summary>
    public IBarDefinition Definition => base.Definition as IBarDefinition;

    public Axis Route
    {
      get => this._Route;
      // The axis length is in centimeters and BaseLength in millimeters, so a 150 cm route stores
      // a base length of 1500 mm.
      private set
      {
        this._Route = value;
        this.BaseLength = Centimeter.ToMillimeter(this._Route.Length);
      }
    }

    public AxisID AxisId { get; }

    public BarID Id => this._Id;

    public IElement Parent => base.Parent as IElement;

    /// <summary>
    /// Stored as a Guid in the definition gen data; a missing entry reads back as Guid.Empty.
    /// </summary>
    private BarDefinitionID DefinitionID
    {
      get => BarImpl.GetDefinitionID(this.DefinitionGenData, "DefinitionID");
      set => this.DefinitionGenData.Set("DefinitionID", value.Value);
    }

    private BarDefinitionVersionID DefinitionVersionID
    {
      get => BarImpl.GetDefinitionVersionID(this.DefinitionGenData, "DefinitionVersionID");
      set => this.DefinitionGenData.Set("DefinitionVersionID", value.Value);
    }

    public Millimeter PanelThickness
    {
      // Falls back to the definition's default until a thickness has been assigned or read from
      // gen data.
      get => this._PanelThickness ?? this.Definition.DefaultPanelThickness;
      set
      {
        if (this._PanelThickness == value)
          return;
        this._PanelThickness = value;
        this.DefinitionGenData.Set("PanelThickness", value.Value);
      }
    }

    /// <summary>
    /// Persisted to gen data on every real change, so the occurrence-based constructor can restore
    /// it.
    /// </summary>
    public Millimeter BaseLength
    {
      get => this._BaseLength;
      private set
      {
        if (this._BaseLength == value)
          return;
        this._BaseLength = value;
        this.DefinitionGenData.Set("BaseLength", value.Value);
      }
    }

    /// <summary>
    /// Reads the axis id from the occurrence's gen data, passing false so that no gen data is
    /// created.
    /// </summary>
    internal static AxisID ReadAxisId(ComponentOccurrence occurrence) => AxisID.Get(InvOccurence.GetGenData(occurrence, false));

    internal static BarID ReadBarId(ComponentOccurrence occurrence)
    {
      IGenData genData = InvOccurence.GetGenData(occurrence, false);
      // Yields null when the occurrence carries no gen data.
      return genData == null ? (BarID) null : BarID.Get(genData);
    }

    internal static BarDefinitionID GetDefinitionID(IGenData gen, string name = "DefinitionID") => new BarDefinitionID(gen.Get<Guid>(name, Guid.Empty));

    internal static BarDefinitionVersionID GetDefinitionVersionID(
      IGenData gen,
      string name = "DefinitionVersionID")
    {
      return new BarDefinitionVersionID(gen.Get<Guid>(name, Guid.Empty));
    }

    /// <summary>
    /// Reads the length from the occurrence definition's gen data; a missing entry (default -1) or
    /// any non-positive value gives Millimeter.Invalid.
    /// </summary>
    internal static Millimeter GetBaseLength(ComponentOccurrence occurence)
    {
      IGenData genData = InvOccurenceDefinition.GetGenData(occurence.Definition, false);
      if (genData == null)
        return Millimeter.Invalid;
      double num = genData.Get<double>("BaseLength", -1.0);
      return num <= 0.0 ? Millimeter.Invalid : new Millimeter(num);
    }

    /// <summary>
    /// Creates a new child occurrence under the owner element. Dynamic bars get a fresh BarID and
    /// no axis id. Static bars take both from the framework axis, so the bar id and axis id share
    /// one value. Chains are then built from the definition's parts, and the bar is placed at the
    /// route's coordinate system.
    /// </summary>
    internal BarImpl(
      IBarVariantDefinition variantDefinition,
      Axis axis,
      bool asDynamic,
      ElementImpl owner)
      : base(variantDefinition != null ? variantDefinition.BarDefinition : null, new InvAssemblyOccurence(ElementComponentType.Bar, owner.InvOccurence.Definition, owner.InvOccurence), owner)
    {
      this._Variant = variantDefinition;
      // Definition is already available here because the base constructor stored the variant's bar
      // definition.
      this.DefinitionID = this.Definition.Id;
      this.DefinitionVersionID = this.Definition.VersionId;
      // Assigning Route also sets BaseLength from the axis length.
      this.Route = axis;
      // Field, gen data and Grounded flag are written directly; the Status setter would skip all
      // three when the new value equals the field's current value.
      this._Status = asDynamic ? BarStatus.Dynamic : BarStatus.Static;
      this.DefinitionGenData.Set("Status", (Enum) this._Status);
      this.InvOccurence.NativeObj.Grounded = !asDynamic;
      if (asDynamic)
      {
        this.AxisId = (AxisID) null;
        this._Id = new BarID();
      }
      else
      {
        this.AxisId = this.Route.Id;
        this._Id = new BarID(this.AxisId.Value);
      }
      // PanelThickness resolves to the definition default here, because no thickness has been set
      // yet.
      List<IBarPartDefinitionConstReference> parts = this.Definition.GetParts(this.PanelThickness, variantDefinition).ToList<IBarPartDefinitionConstReference>();
      this.CreatePartChains((IReadOnlyCollection<IBarPartDefinitionConstReference>) parts);
      this.SetTransformation(GeometryFactory.Create(this.Route.GetCoordinateSystem()));
      this.SaveDefinitionHash();
    }

    /// <summary>
    /// Rebuilds a bar from an occurrence already in the model. Ids, thickness, base length, status
    /// and splits come from gen data. When no base length was stored, it is derived from the
    /// segments and the chains are completed here. Finally the route is resolved from the framework
    /// axis or from the occurrence transformation.
    /// </summary>
    internal BarImpl(
      IBarVariantDefinition variantDefinition,
      ComponentOccurrence barOccurrence,
      IElement owner)
      : base(variantDefinition.BarDefinition, new InvAssemblyOccurence(barOccurrence, ElementComponentType.Bar), owner)
    {
      this._Variant = variantDefinition;
      this.AxisId = BarImpl.ReadAxisId(this.InvOccurence.NativeObj);
      IGenData genData = this.OccGenData(false);
      this._Id = BarID.Get(genData);
      // A bar without a stored id but with an axis id reuses the axis id's value, matching how
      // static bars are created.
      if (this._Id == (ObjectID) null && this.AxisId != (ObjectID) null)
        this._Id = new BarID(this.AxisId.Value);
      double storedPanelThickness = this.DefinitionGenData.Get<double>("PanelThickness", -1.0);
      // -1 is the marker for a missing entry; any non-positive value falls back to the definition
      // default.
      this._PanelThickness = storedPanelThickness > 0.0 ? new Millimeter(storedPanelThickness) : this.Definition.DefaultPanelThickness;
      double storedBaseLength = this.DefinitionGenData.Get<double>("BaseLength", -1.0);
      this._BaseLength = storedBaseLength > 0.0 ? new Millimeter(storedBaseLength) : Millimeter.Invalid;
      this._Status = this.DefinitionGenData.Get<BarStatus>("Status", BarStatus.Static);
      // The "BSPL" entry holds the serialized split list and is read against the parent element's
      // cut-class library; a missing entry yields an empty list.
      this._Splits = BinaryDataFactory.ReadObject<BarSplitsList, CutClassLib>(genData, "BSPL", this.Parent.CutClassLib) ?? new BarSplitsList();
      // True when no positive base length was stored; the length must then be rebuilt from the
      // segments, and CompleteCreating is called at the end.
      bool flag = this.BaseLength == Millimeter.Invalid;
      if (flag)
      {
        // Child initialization is forced before the native child occurrences are walked and turned
        // into segments below.
        this.ForceChildrenInitializing();
        Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>> dictionary = new Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>>();
        // Segments are grouped by their variable part reference, giving one group per future
        // chain.
        foreach (ComponentOccurrence nativeOccurrence in (IEnumerable) this.InvOccurence.NativeDefinition.Occurrences)
        {
          IBarPartSegment segment = ModelObjectFactory.CreateBarSegment(nativeOccurrence, this);
          if (segment != null)
          {
            IBarPartDefinitionVariableReference occurrence = segment.DefinitionOccurence.VariableOccurence;
            ICollection<IBarPartSegment> barPartSegmentCollection;
            if (!dictionary.TryGetValue(occurrence, out barPartSegmentCollection))
            {
              barPartSegmentCollection = (ICollection<IBarPartSegment>) new List<IBarPartSegment>();
              dictionary.Add(occurrence, barPartSegmentCollection);
            }
            barPartSegmentCollection.Add(segment);
          }
        }
        // The first group's segment base lengths are summed; segments of 600 mm and 400 mm give a
        // base length of 1000 mm.
        ICollection<IBarPartSegment> firstChainSegments = dictionary.First<KeyValuePair<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>>>().Value;
        Millimeter millimeter = new Millimeter(0.0);
        foreach (IBarPartSegment barPartSegment in (IEnumerable<IBarPartSegment>) firstChainSegments)
          millimeter += barPartSegment.BaseLength;
        this.BaseLength = millimeter;
      }
      // Static and Error bars are resolved against the framework axis with the same id. A missing
      // axis makes the bar Error with a route rebuilt from its transformation. An existing axis
      // keeps the bar Static and uses the framework axis only when it equals the rebuilt one.
      if (this._Status == BarStatus.Static || this._Status == BarStatus.Error)
      {
        Axis frameworkAxis = this.Parent.Framework?.GetAxis(this.AxisId);
        Axis dynamicAxis = BarImpl.CreateDynamicAxis(this.InvOccurence.NativeObj.Transformation, this.BaseLength);
        if (frameworkAxis == null)
        {
          this.Route = dynamicAxis;
          this.Status = BarStatus.Error;
        }
        else
        {
          // When the framework axis differs from where the occurrence actually sits, the rebuilt
          // axis is kept, so the bar stays where it is placed.
          this.Route = frameworkAxis.IsEqualTo(dynamicAxis, false) ? frameworkAxis : dynamicAxis;
          this.Status = BarStatus.Static;
        }
      }
      else
        this.Route = BarImpl.CreateDynamicAxis(this.InvOccurence.NativeObj.Transformation, this.BaseLength);
      // CompleteCreating runs only in the derived-length path, after Route and Status are
      // resolved.
      if (!flag)
        return;
      this.CompleteCreating();
    }

    /// <summary>
    /// Each native child occurrence of this bar is turned into a bar segment through the factory.
    /// </summary>
    internal override IInstance CreateChildInstance(ComponentOccurrence occurrence) => ModelObjectFactory.CreateBarSegment(occurrence, this);

    /// <summary>
    /// Groups the current segment instances by variable part reference and creates one chain per
    /// group. Each chain is given the splits restored from _Splits, using the parent element's
    /// initial dynamic axes when the parent is an ElementImpl.
    /// </summary>
    internal override void CompleteCreating()
    {
      Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>> dictionary = new Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>>();
      foreach (IBarPartSegment instance in base.Instances.Cast<IBarPartSegment>())
      {
        IBarPartDefinitionVariableReference occurrence = instance.DefinitionOccurence.VariableOccurence;
        ICollection<IBarPartSegment> barPartSegmentCollection;
        if (!dictionary.TryGetValue(occurrence, out barPartSegmentCollection))
        {
          barPartSegmentCollection = (ICollection<IBarPartSegment>) new List<IBarPartSegment>();
          dictionary.Add(occurrence, barPartSegmentCollection);
        }
        barPartSegmentCollection.Add(instance);
      }
      foreach (KeyValuePair<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>> keyValuePair in dictionary)
      {
        List<BarPartSplit> barPartSplits = this.RestoreBarPartSplits(keyValuePair.Key, (this.Parent as ElementImpl)?._InitialDynamicAxis);
        this._PartChains.Add(ModelObjectFactory.CreateBarPartChain(keyValuePair.Value, barPartSplits));
      }
    }

    /// <summary>
    /// Resizes a dynamic bar by keeping its start and moving its end along the current direction. A
    /// length equal to the current one is a no-op; any other change on a non-dynamic bar throws.
    /// </summary>
    public void UpdateRoute(Millimeter newLen)
    {
      double length = newLen.ToCentimeter().Value;
      if (this.Route.Length == length)
        return;
      if (this.Status != BarStatus.Dynamic)
        throw new Exception("Wrong status");
      Vector3D offset = this.Route.Direction * length;
      // The new axis carries no surfaces; both surface arguments are null.
      this.Route = new Axis(this.Route.Start, this.Route.Start.Moved(offset), this.Route.Normal, (ISurfaces) null, (ISurfaces) null);
      // A negative length places the end behind the start, which flips the axis direction. The
      // bar's transformation is reset and every split offset is negated, so a split at 300 mm
      // becomes -300 mm.
      if (length < 0.0)
      {
        this.SetTransformation(GeometryFactory.Create(this.Route.GetCoordinateSystem()));
        foreach (KeyValuePair<BarSplitSourceID, BarSplitData> keyValuePair in this._Splits.Data)
          keyValuePair.Value.OffsetFromStart = -keyValuePair.Value.OffsetFromStart;
        this._SplitsChanged = true;
      }
      // Each chain re-fits its segments to the new axis.
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.UpdateAxis();
    }

    /// <summary>
    /// Re-resolves the route from the framework or the occurrence, and optionally inverts the bar.
    /// Before inverting, the machinings and cut classes are captured, because the chains are
    /// rebuilt and lose them.
    /// </summary>
    public void UpdateRoute(bool invert)
    {
      BarMachiningParameters machiningParams = invert ? this.GetMachiningParameters() : (BarMachiningParameters) null;
      CutClassList previousCutClasses = invert ? this.GetCutClasses() : (CutClassList) null;
      // The length is taken before the route changes and is used both for the rebuilt axis and for
      // mirroring split offsets.
      Millimeter length = new Centimeter(this.Route.Length).ToMillimeter();
      // A Static bar whose framework axis has disappeared becomes Error here and then also takes
      // the dynamic branch below in the same call.
      if (this.Status == BarStatus.Static || this.Status == BarStatus.Error)
      {
        Axis frameworkAxis = this.Parent.Framework?.GetAxis(this.AxisId);
        if (frameworkAxis != null)
          this.Route = frameworkAxis;
        this.Status = frameworkAxis == null ? BarStatus.Error : BarStatus.Static;
      }
      if (this.Status == BarStatus.Dynamic || this.Status == BarStatus.Error)
      {
        this.Route = BarImpl.CreateDynamicAxis(this.InvOccurence.NativeObj.Transformation, length);
        // Only dynamic and error bars have their route reversed here; a static bar keeps the
        // framework axis.
        if (invert)
        {
          this.Route = this.Route.InvertedCopy();
          this.SetTransformation(GeometryFactory.Create(this.Route.GetCoordinateSystem()));
        }
      }
      if (invert)
      {
        // Offsets are mirrored about the bar length; with a length of 2000 mm, a split at 500 mm
        // moves to 1500 mm.
        foreach (KeyValuePair<BarSplitSourceID, BarSplitData> keyValuePair in this._Splits.Data)
          keyValuePair.Value.OffsetFromStart = length - keyValuePair.Value.OffsetFromStart;
        this._SplitsChanged = true;
        IReadOnlyCollection<IBarPartDefinitionConstReference> parts = this.Definition.GetParts(this.PanelThickness, this._Variant);
        this.DeletePartChains((IReadOnlyCollection<IBarPartChain>) this.PartChains.ToList<IBarPartChain>());
        this.CreatePartChains(parts);
        // Replays the captured machinings onto the new chains, with plane cuts flipped between
        // start and end.
        this.ApplyMachinings(machiningParams, previousCutClasses, true);
        return;
      }
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.UpdateAxis();
    }

    /// <summary>
    /// Builds an axis from an occurrence transformation. The start is the origin, the direction is
    /// the negated Z axis, the length is converted from millimeters to centimeters, and the normal
    /// is the Y axis. Origin (0,0,0), Z (0,0,1) and 1000 mm give an end point of (0,0,-100).
    /// </summary>
    internal static Axis CreateDynamicAxis(
      global::Inventor.Matrix transformation,
      Millimeter barLength)
    {
      global::Inventor.Point origin;
      global::Inventor.Vector xAxis;
      global::Inventor.Vector yAxis;
      global::Inventor.Vector zAxis;
      transformation.GetCoordinateSystem(out origin, out xAxis, out yAxis, out zAxis);
      Vector3D direction = GeometryFactory.Create(zAxis);
      direction.Negate();
      direction.Normalize();
      Point3D start = GeometryFactory.Create(origin);
      Point3D end = start + direction * barLength.ToCentimeter().Value;
      UnitVector3D normal = GeometryFactory.CreateUnitVector(yAxis);
      return new Axis(start, end, normal, (ISurfaces) null, (ISurfaces) null);
    }

    /// <summary>
    /// True only when both references have exactly one profile or both have more than one; any
    /// zero-profile reference never matches.
    /// </summary>
    private bool Matches(
      IBarPartDefinitionConstReference occ,
      IBarPartDefinitionConstReference oldOccurrence)
    {
      return occ.PartDefinition.Profiles.Count > 1 && oldOccurrence.PartDefinition.Profiles.Count > 1 || occ.PartDefinition.Profiles.Count == 1 && oldOccurrence.PartDefinition.Profiles.Count == 1;
    }

    /// <summary>
    /// A segment whose parent is itself a segment is resolved to that parent first, so sub-segments
    /// map to the owning segment's chain. Returns null when no chain contains the segment.
    /// </summary>
    public IBarPartChain GetChainOf(IBarPartSegment part)
    {
      if (part.Parent is IBarPartSegment parent)
        part = parent;
      foreach (IBarPartChain partChain in this._PartChains)
      {
        if (partChain.Segments.Contains(part))
          return partChain;
      }
      return (IBarPartChain) null;
    }

    public bool IsDefinitionValid
    {
      get
      {
        // Valid only when a definition exists, the route's surface angle lies within [AngleMin,
        // AngleMax] and the panel thickness within [PanelThicknessMin, PanelThicknessMax], bounds
        // included.
        if (this.Definition == null || this.Route.SurfaceAngle > this.Definition.AngleMax || this.Route.SurfaceAngle < this.Definition.AngleMin || this.PanelThickness > this.Definition.PanelThicknessMax)
          return false;
        return this.PanelThickness >= this.Definition.PanelThicknessMin;
      }
    }

    public ReadOnlyCollection<IBarPartChain> PartChains
    {
      get
      {
        if (this._PartChains_RO == null)
        {
          // Instances is read only for its side effect of initializing the group's children before
          // the view is handed out.
          var _ = this.Instances;
          this._PartChains_RO = new ReadOnlyCollection<IBarPartChain>((IList<IBarPartChain>) this._PartChains);
        }
        return this._PartChains_RO;
      }
    }

    public bool HasSplit(BarSplitSourceID id) => this._Splits.Data.ContainsKey(id);

    public BarSplitData GetSplit(BarSplitSourceID id)
    {
      BarSplitData barSplitData;
      return this._Splits.Data.TryGetValue(id, out barSplitData) ? barSplitData : (BarSplitData) null;
    }

    /// <summary>
    /// Returns the live value collection of the split map, not a copy.
    /// </summary>
    public ICollection<BarSplitData> GetSplits() => (ICollection<BarSplitData>) this._Splits.Data.Values;

    /// <summary>
    /// Registers a plane split and applies it to the chains; a second split with the same source id
    /// throws before anything changes.
    /// </summary>
    public void Split(BarPlaneSplit split, Plane plane)
    {
      if (this._Splits.Data.ContainsKey(split.SourceId))
        throw new Exception("Double split source id");
      this._Splits.Data.Add(split.SourceId, (BarSplitData) split);
      this.SplitPrivate(split);
      this._SplitsChanged = true;
    }

    /// <summary>
    /// Splits only chains whose cut class has an entry in the split. The position is the split
    /// offset plus the per-class offset, or minus it when offsets are inverted. For example, 1000
    /// mm with a 20 mm offset gives 1020 mm, or 980 mm inverted.
    /// </summary>
    private void SplitPrivate(BarPlaneSplit split)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        OffsetAndGap offsetAndGap;
        if (split.OffsetsAndGaps.TryGetValue(partChain.CutClass, out offsetAndGap))
        {
          Millimeter barOffset = split.InvertOffsets ? split.OffsetFromStart - offsetAndGap.Offset : split.OffsetFromStart + offsetAndGap.Offset;
          partChain.Split(barOffset, offsetAndGap.Gap, split.SourceId, (PartCutParams) null);
        }
      }
    }

    /// <summary>
    /// Diffs the stored split against the new data. Added cut classes split their chains, removed
    /// ones delete the split from matching chains, and changed ones move existing splits. The
    /// stored entry is then replaced. A missing split or one that is not a plane split throws.
    /// </summary>
    public void UpdateSplit(BarPlaneSplit newSplitData)
    {
      BarPlaneSplit barPlaneSplit = this.GetSplit(newSplitData.SourceId) as BarPlaneSplit ?? throw new InvalidOperationException("current split is not a BarPlaneSplit");
      BarPlaneSplit addedData = barPlaneSplit.GetAddedData(newSplitData);
      if (addedData.OffsetsAndGaps.Count > 0)
        this.SplitPrivate(addedData);
      BarPlaneSplit deletedData = barPlaneSplit.GetDeletedData(newSplitData);
      if (deletedData.OffsetsAndGaps.Count > 0)
      {
        foreach (KeyValuePair<CutClassData, OffsetAndGap> keyValuePair in deletedData.OffsetsAndGaps)
        {
          foreach (IBarPartChain partChain in this.PartChains)
          {
            if (((object) keyValuePair.Key).Equals((object) partChain.CutClass))
              partChain.DeleteSplit(deletedData.SourceId);
          }
        }
      }
      BarPlaneSplit changedData = barPlaneSplit.GetChangedData(newSplitData);
      if (changedData.OffsetsAndGaps.Count > 0)
        this.UpdateChainSplits((BarSplitData) changedData);
      this._Splits.Data[newSplitData.SourceId] = (BarSplitData) newSplitData;
      this._SplitsChanged = true;
    }

    /// <summary>
    /// Moves a stored split. An unknown id is ignored. For an axis split, the source bar is looked
    /// up by the id's value; if that bar is gone, the split is deleted. Otherwise, cut classes the
    /// source bar no longer offers are reset through SetCut. The chains are moved only when the
    /// invert flag or the offset changes by more than 1e-6 mm.
    /// </summary>
    public void UpdateSplit(BarSplitSourceID id, Millimeter newOffsetFromStart, bool invertOffsets)
    {
      BarSplitData barSplitData = this.GetSplit(id);
      if (barSplitData == null)
        return;
      if (barSplitData is BarAxisSplit barAxisSplit)
      {
        IBar bar = this.Parent.GetBar(new BarID(id.Value));
        if (bar == null)
        {
          this.DeleteSplit(id);
          return;
        }
        CutClassList cutClasses = bar.GetCutClasses(this);
        BarCutParams barCutParams = (BarCutParams) null;
        foreach (KeyValuePair<CutClassData, PartCutParams> cutParam in barAxisSplit.CutParams)
        {
          if (!((HashSet<CutClassData>) cutClasses).Contains(cutParam.Key))
          {
            if (barCutParams == null)
              barCutParams = new BarCutParams((CutClassList) null);
            barCutParams.SetParams(cutParam.Key, new PartCutParams());
          }
        }
        if (barCutParams != null)
          this.SetCut(bar, barCutParams);
      }
      if (barSplitData.InvertOffsets == invertOffsets && barSplitData.OffsetFromStart.UnsignedDifference(newOffsetFromStart).Value <= 1E-06)
        return;
      barSplitData.OffsetFromStart = newOffsetFromStart;
      barSplitData.InvertOffsets = invertOffsets;
      this.UpdateChainSplits(barSplitData);
      this._SplitsChanged = true;
    }

    /// <summary>
    /// Pushes a stored split's offsets to the chains of its cut classes. Plane splits add or
    /// subtract the per-class offset and use the per-class gap, while axis splits use the split
    /// offset itself with a null gap.
    /// </summary>
    private void UpdateChainSplits(BarSplitData splitData)
    {
      if (splitData is BarPlaneSplit barPlaneSplit)
      {
        foreach (KeyValuePair<CutClassData, OffsetAndGap> offsetsAndGap in barPlaneSplit.OffsetsAndGaps)
        {
          foreach (IBarPartChain partChain in this.PartChains)
          {
            if (((object) offsetsAndGap.Key).Equals((object) partChain.CutClass))
            {
              Millimeter newOffsetFromStart = splitData.InvertOffsets ? splitData.OffsetFromStart - offsetsAndGap.Value.Offset : splitData.OffsetFromStart + offsetsAndGap.Value.Offset;
              partChain.UpdateSplit(newOffsetFromStart, offsetsAndGap.Value.Gap, splitData.SourceId);
            }
          }
        }
      }
      else if (splitData is BarAxisSplit barAxisSplit)
      {
        foreach (KeyValuePair<CutClassData, PartCutParams> cutParam in barAxisSplit.CutParams)
        {
          foreach (IBarPartChain partChain in this.PartChains)
          {
            if (((object) cutParam.Key).Equals((object) partChain.CutClass))
              partChain.UpdateSplit(splitData.OffsetFromStart, Millimeter.Null, splitData.SourceId);
          }
        }
      }
    }

    /// <summary>
    /// Removes the split from every chain of its cut classes, then from the map; an unknown id is
    /// ignored.
    /// </summary>
    public void DeleteSplit(BarSplitSourceID id)
    {
      BarSplitData barSplitData = this.GetSplit(id);
      if (barSplitData == null)
        return;
      foreach (CutClassData cutClass in (HashSet<CutClassData>) barSplitData.GetCutClasses())
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (((object) cutClass).Equals((object) partChain.CutClass))
            partChain.DeleteSplit(id);
        }
      }
      this._Splits.Data.Remove(id);
      this._SplitsChanged = true;
    }

    /// <summary>
    /// Removes every plane split from all chains, leaving axis splits in place.
    /// </summary>
    public void DeletePlaneSplits()
    {
      List<BarSplitSourceID> barSplitSourceIdList = new List<BarSplitSourceID>();
      foreach (KeyValuePair<BarSplitSourceID, BarSplitData> keyValuePair in this._Splits.Data)
      {
        if (keyValuePair.Value is BarPlaneSplit)
        {
          foreach (IBarPartChain partChain in this.PartChains)
            partChain.DeleteSplit(keyValuePair.Key);
          barSplitSourceIdList.Add(keyValuePair.Key);
        }
      }
      // Keys are removed after the loop, since a Dictionary cannot be modified while it is being
      // enumerated.
      foreach (BarSplitSourceID key in barSplitSourceIdList)
        this._Splits.Data.Remove(key);
      this._SplitsChanged = true;
    }

    /// <summary>
    /// Writes the splits under "BSPL" into the occurrence gen data, creating it when needed, only
    /// when they changed since the last write.
    /// </summary>
    private void PersistSplitData()
    {
      if (!this._SplitsChanged)
        return;
      BinaryDataFactory.WriteObject<CutClassLib>(this.OccGenData(true), "BSPL", (IBinaryDataObject<CutClassLib>) this._Splits);
      this._SplitsChanged = false;
    }

    /// <summary>
    /// Recomputes the panel thickness as the maximum along the route (default when none is found).
    /// Panel-dependent chains are then refreshed, and the cut classes whose segments changed are
    /// collected. Every bar of the parent then invalidates its cuts against this bar for those
    /// classes, and the segments are repositioned.
    /// </summary>
    public void UpdatePanelDependantChains(in IPanel panel)
    {
      this.PanelThickness = this.Parent.GetMaxPanelThickness(this.Route, GlassAlignment.ToSealingGap) ?? this.Definition.DefaultPanelThickness;
      CutClassList invalidCutClasses = new CutClassList();
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (partChain.Definition is BarPartDefinitionPanelDependantOccurence && partChain.UpdatePanelDependantSegments(panel))
          invalidCutClasses.Add(partChain.CutClass);
      }
      foreach (IBar bar in this.Parent.Bars)
        bar.InvalidateCut(this, invalidCutClasses);
      this.UpdateLocalTransformation();
    }

    /// <summary>
    /// Builds one chain per part reference whose alignment side has surfaces on the route,
    /// registers it, and reapplies the splits stored for that reference's cut class. Null initial
    /// axes make split restoring use the parent's current axes.
    /// </summary>
    private void CreatePartChains(
      IReadOnlyCollection<IBarPartDefinitionConstReference> partDefinitionRefs)
    {
      foreach (IBarPartDefinitionConstReference partDefinitionRef in (IEnumerable<IBarPartDefinitionConstReference>) partDefinitionRefs)
      {
        if (BarImpl.CheckAligment(this.Definition, this.Route, partDefinitionRef))
        {
          IBarPartChain barPartChain = ModelObjectFactory.CreateBarPartChain(partDefinitionRef, this);
          this._PartChains.Add(barPartChain);
          List<BarPartSplit> barPartSplits = this.RestoreBarPartSplits(partDefinitionRef.VariableOccurence, (Dictionary<BarID, Axis>) null);
          if (barPartSplits != null)
          {
            foreach (BarPartSplit barPartSplit in barPartSplits)
              barPartChain.Split(barPartSplit.Position, barPartSplit.Gap, barPartSplit.SourceId, barPartSplit.CutParams);
          }
        }
      }
    }

    /// <summary>
    /// Each segment is removed through this.Remove, which also detaches it from its chain;
    /// iterating a copy keeps that change from disturbing the loop.
    /// </summary>
    private void DeletePartChains(IReadOnlyCollection<IBarPartChain> chainsToDelete)
    {
      foreach (IBarPartChain barPartChain in (IEnumerable<IBarPartChain>) chainsToDelete)
      {
        foreach (IBarPartSegment barPartSegment in barPartChain.Segments.ToList<IBarPartSegment>())
          this.Remove((IInstance) barPartSegment);
        this._PartChains.Remove(barPartChain);
      }
    }

    /// <summary>
    /// Derives the chain-level splits for one part reference from _Splits. Returns null when there
    /// are no splits, and an empty list when none apply.
    /// </summary>
    private List<BarPartSplit> RestoreBarPartSplits(
      IBarPartDefinitionVariableReference variablePartRef,
      Dictionary<BarID, Axis> initialDynamicAxis)
    {
      if (this._Splits.Data.Count <= 0)
        return (List<BarPartSplit>) null;
      List<BarPartSplit> barPartSplits = (List<BarPartSplit>) null;
      // The cut class is the reference's panel side paired with its part's cut class; it is the
      // key both split kinds are looked up by.
      CutClassData cutClassData = new CutClassData(variablePartRef.PanelSide, variablePartRef.PartDefinition.CutClass);
      foreach (BarSplitData barSplitData in (IEnumerable<BarSplitData>) this._Splits.Data.Values)
      {
        barPartSplits = barPartSplits ?? new List<BarPartSplit>();
        if (barSplitData is BarPlaneSplit barPlaneSplit)
        {
          OffsetAndGap offsetAndGap;
          if (barPlaneSplit.OffsetsAndGaps.TryGetValue(cutClassData, out offsetAndGap))
          {
            // The position rule matches SplitPrivate: the split offset plus the per-class offset,
            // or minus it when offsets are inverted.
            Millimeter position = barSplitData.InvertOffsets ? barSplitData.OffsetFromStart - offsetAndGap.Offset : barSplitData.OffsetFromStart + offsetAndGap.Offset;
            barPartSplits.Add(new BarPartSplit(position, offsetAndGap.Gap, barSplitData.SourceId, (PartCutParams) null));
          }
        }
        else if (barSplitData is BarAxisSplit barAxisSplit)
        {
          PartCutParams partCutParams;
          if (barAxisSplit.CutParams.TryGetValue(cutClassData, out partCutParams))
          {
            Axis barAxis = (Axis) null;
            Axis sourceAxis = (Axis) null;
            // Without initial axes, both axes come from the parent's current axes, with this bar
            // looked up under a split source id carrying its own id value. Otherwise both are
            // taken from the initial dynamic axes keyed by bar id.
            if (initialDynamicAxis == null)
            {
              sourceAxis = (this.Parent as ElementImpl).FindAxis((ObjectID) barSplitData.SourceId);
              barAxis = (this.Parent as ElementImpl).FindAxis((ObjectID) new BarSplitSourceID(this.Id.Value));
            }
            else
            {
              initialDynamicAxis.TryGetValue(this.Id, out barAxis);
              initialDynamicAxis.TryGetValue(new BarID(barSplitData.SourceId.Value), out sourceAxis);
            }
            // An axis split applies to this chain only when the T-join side of the two axes equals
            // the chain's glass alignment; such splits have no gap.
            if (barAxis != null && sourceAxis != null && Axis.GetTJoinV_Aligment(barAxis, sourceAxis) == BarImpl.GetAlignment(this.Definition, variablePartRef))
            {
              Millimeter nullValue = Millimeter.Null;
              BarSplitSourceID sourceId = barSplitData.SourceId;
              PartCutParams cutParams = partCutParams;
              barPartSplits.Add(new BarPartSplit(barSplitData.OffsetFromStart, nullValue, sourceId, cutParams));
            }
          }
        }
      }
      return barPartSplits;
    }

    /// <summary>
    /// Typical bars take the alignment from the part reference; AxisLeft and AxisRight bars use a
    /// fixed side; other types give Default.
    /// </summary>
    internal static GlassAlignment GetAlignment(
      IBarDefinition barDefinition,
      IBarPartDefinitionVariableReference partRef)
    {
      switch (barDefinition.Type)
      {
        case BarDefinitionType.Typical:
          return partRef.Alignment;
        case BarDefinitionType.AxisLeft:
          return GlassAlignment.Left;
        case BarDefinitionType.AxisRight:
          return GlassAlignment.Right;
        default:
          return GlassAlignment.Default;
      }
    }

    /// <summary>
    /// Drops from each split the cut classes the bar no longer has; splits left with no data are
    /// removed after the loop.
    /// </summary>
    private void RemoveInactiveSplits()
    {
      if (this._Splits.Data.Count <= 0)
        return;
      List<BarSplitSourceID> barSplitSourceIdList = new List<BarSplitSourceID>();
      CutClassList cutClasses = this.GetCutClasses();
      foreach (BarSplitData barSplitData in (IEnumerable<BarSplitData>) this._Splits.Data.Values)
      {
        foreach (CutClassData cutClass in (HashSet<CutClassData>) barSplitData.GetCutClasses())
        {
          if (!((HashSet<CutClassData>) cutClasses).Contains(cutClass))
          {
            barSplitData.Remove(cutClass);
            this._SplitsChanged = true;
            if (barSplitData.DataCount <= 0)
              barSplitSourceIdList.Add(barSplitData.SourceId);
          }
        }
      }
      foreach (BarSplitSourceID key in barSplitSourceIdList)
        this._Splits.Data.Remove(key);
    }

    /// <summary>
    /// Segments are detached from their chain before the group removes them; a segment that belongs
    /// to no chain throws.
    /// </summary>
    public override void Remove(IInstance barPart)
    {
      if (barPart is IBarPartSegment part)
      {
        IBarPartChain chain = this.GetChainOf(part);
        if (chain == null)
          throw new Exception("Segmnt without chain");
        chain.Remove(part);
      }
      base.Remove(barPart);
    }

    /// <summary>
    /// Returns null when the bar has no instances; otherwise returns the set of cut classes of all
    /// chains.
    /// </summary>
    public CutClassList GetCutClasses(IBar neighbour)
    {
      if (base.Instances.Count == 0)
        return (CutClassList) null;
      CutClassList cutClassList = new CutClassList();
      foreach (IBarPartChain partChain in this.PartChains)
        cutClassList.Add(partChain.CutClass);
      return cutClassList;
    }

    public CutClassList GetCutClasses()
    {
      // Null when the bar has no instances, which callers such as RemoveInactiveSplits and
      // ApplyMachinings rely on being non-null after chains exist.
      if (base.Instances.Count == 0)
        return (CutClassList) null;
      CutClassList cutClasses = new CutClassList();
      foreach (IBarPartChain partChain in this.PartChains)
        cutClasses.Add(partChain.CutClass);
      return cutClasses;
    }

    /// <summary>
    /// For each chain that reaches the neighbour's route, takes the cut parameters that the first
    /// of the two segments around it holds for the neighbour. The result is keyed by the chain's
    /// cut class; chains that don't reach the route contribute nothing.
    /// </summary>
    public BarCutParams GetCutParams(IBar neighbour)
    {
      BarCutParams cutParams = new BarCutParams(this.GetCutClasses(neighbour));
      foreach (IBarPartChain partChain in this.PartChains)
      {
        Tuple<IBarPartSegment, IBarPartSegment> neighbours = partChain.GetNeighbours(neighbour.Route);
        if (neighbours != null)
        {
          PartCutParams partCutParams = neighbours.Item1.GetCutParams(neighbour.Id);
          if (partCutParams != (PartCutParams) null)
            cutParams.SetParams(partChain.CutClass, partCutParams);
        }
      }
      return cutParams;
    }

    /// <summary>
    /// Order matters: chain bodies first, then the bar placed on its route, then the segment
    /// offsets along it, then pending splits persisted and the hash saved. A missing route throws.
    /// </summary>
    public override void UpdateBody()
    {
      if (this.Route == null)
        throw new Exception("No bar route");
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.UpdateBodies();
      this.SetTransformation(GeometryFactory.Create(this.Route.GetCoordinateSystem()));
      this.UpdateLocalTransformation();
      this.PersistSplitData();
      this.SaveDefinitionHash();
    }

    public override void UpdateMachinings()
    {
      // A bar without a route skips machining updates instead of throwing.
      if (this.Route == null)
        return;
      foreach (IInstance instance in base.Instances)
        instance.UpdateMachinings();
    }

    /// <summary>
    /// Places each segment in the bar's frame. A frame face side of None counts as Outside, and
    /// Default alignment counts as ToSealingGap. Each segment uses the thickest panel along its own
    /// route, falling back to the bar's thickness.
    /// </summary>
    private void UpdateLocalTransformation()
    {
      PanelSide panelSide = this.Parent.FrameFaceSide;
      if (panelSide == PanelSide.None)
        panelSide = PanelSide.Outside;
      foreach (IBarPartChain partChain in this.PartChains)
      {
        GlassAlignment alignment = partChain.Alignment;
        if (alignment == GlassAlignment.Default)
          alignment = GlassAlignment.ToSealingGap;
        foreach (BarPartSegmentImpl segment in partChain.Segments.Cast<BarPartSegmentImpl>())
        {
          Millimeter millimeter = this.Parent.GetMaxPanelThickness(segment.Route, alignment) ?? this.PanelThickness;
          Matrix2D occurenceTransformation = this.Definition.GetOccurenceTransformation(partChain.Definition, panelSide, millimeter, this.Route.SurfaceAngle);
          // The offset is minus the distance from the bar start to the segment start, so a segment
          // starting 50 units along the route gets -50.
          segment.SetTransformation(GeometryFactory.Create(occurenceTransformation, -this.Route.Start.DistanceTo(segment.Route.Start)));
        }
      }
    }

    /// <summary>
    /// Replays machining parameters captured before the chains were rebuilt. Cuts are set against
    /// bars that still exist. Plane cuts are remapped per cut class, and notches are kept only for
    /// cut classes the bar still has. Finally every bar of the parent resets its cuts against this
    /// bar for cut classes that vanished.
    /// </summary>
    internal void ApplyMachinings(
      BarMachiningParameters machiningParams,
      CutClassList previousCutClasses,
      bool invertPlaneCuts)
    {
      CutClassList cutClasses = this.GetCutClasses();
      foreach (KeyValuePair<BarID, BarCutParams> cut in machiningParams.Cuts)
      {
        IBar bar = this.Parent.GetBar(cut.Key);
        if (bar != null)
          this.SetCut(bar, cut.Value);
      }
      new CutClassData(PanelSide.Outside, CutClass.Base);
      new CutClassData(PanelSide.Inside, CutClass.Base);
      foreach (KeyValuePair<CutPlaneID, List<BarCutPlaneData>> pair in machiningParams.PlaneCuts)
      {
        List<Millimeter> list1 = pair.Value.Select<BarCutPlaneData, Millimeter>((Func<BarCutPlaneData, Millimeter>) (data => data.Offset)).Distinct<Millimeter>().ToList<Millimeter>();
        // True when every previous cut class had an entry for this plane and all entries share one
        // offset. Only then do cut classes without an entry inherit that offset; with classes A
        // and B both at 10 mm, a new class C also gets 10 mm, but with 10 and 12 mm it gets none.
        bool flag = previousCutClasses.All<CutClassData>((Func<CutClassData, bool>) (cut => pair.Value.Find((Predicate<BarCutPlaneData>) (data => data.CutClass.Equals((object) cut))) != null)) && list1.Count == 1;
        Millimeter offset = list1.First<Millimeter>();
        bool cutOnEndOrStart = pair.Value.First<BarCutPlaneData>().OnEndOrStart;
        List<BarCutPlaneData> cutPlaneData = new List<BarCutPlaneData>();
        foreach (CutClassData cutClass in (HashSet<CutClassData>) cutClasses)
        {
          BarCutPlaneData barCutPlaneData = pair.Value.Find((Predicate<BarCutPlaneData>) (d => d.CutClass.Equals((object) cutClass)));
          if (barCutPlaneData != null)
            cutPlaneData.Add(new BarCutPlaneData(barCutPlaneData.CutClass, barCutPlaneData.Offset, invertPlaneCuts ^ barCutPlaneData.OnEndOrStart));
          else if (flag)
            cutPlaneData.Add(new BarCutPlaneData(cutClass, offset, invertPlaneCuts ^ cutOnEndOrStart));
        }
        this.SetCutPlane(pair.Key, cutPlaneData);
      }
      foreach (KeyValuePair<BarID, BarNotchParameters> notch in machiningParams.Notches)
      {
        IBar bar = this.Parent.GetBar(notch.Key);
        if (bar != null)
        {
          List<CutClassNotchParameters> notches = (List<CutClassNotchParameters>) null;
          foreach (CutClassNotchParameters cutClassNotchParameters in notch.Value.CutClassNotchParams)
          {
            // The chains of the other bar that take latches for this notch's contours; an empty
            // result drops the notch.
            ICollection<IBarPartChain> latchChains = BarNotchParameters.GetLatchChains(bar, cutClassNotchParameters.NotchContours);
            if (latchChains.Count != 0)
            {
              CutClassData cutClass = cutClassNotchParameters.CutClass;
              if (cutClasses.Contains(cutClass))
              {
                notches = notches ?? new List<CutClassNotchParameters>();
                notches.Add(cutClassNotchParameters);
              }
              else
              {
                // A cut class that no longer exists on this bar clears the latch the other bar's
                // chains held for it.
                foreach (IBarPartChain barPartChain in (IEnumerable<IBarPartChain>) latchChains)
                  barPartChain.SetLatch(this, (ChainLatchParameters) null);
              }
            }
          }
          if (notches != null)
            this.SetNotch(bar, new BarNotchParameters(notches));
        }
      }
      // Notches that other bars held against this bar's latches are cleared.
      foreach (BarID notchBarsOfLatch in machiningParams.NotchBarsOfLatches)
      {
        IBar bar = this.Parent.GetBar(notchBarsOfLatch);
        if (bar != null)
          bar.SetNotch(this, (BarNotchParameters) null);
      }
      foreach (IBar otherBar in this.Parent.Bars)
      {
        // Every bar of the parent invalidates its cuts against this bar. Any non-None cut it still
        // holds for a cut class this bar lost is then reset with empty parameters.
        otherBar.InvalidateCut(this);
        BarCutParams neighbourCutParams = otherBar.GetCutParams(this);
        BarCutParams removedCutParams = (BarCutParams) null;
        foreach (KeyValuePair<CutClassData, PartCutParams> keyValuePair in neighbourCutParams)
        {
          if (keyValuePair.Value.Kind != BarCutKind.None && !((HashSet<CutClassData>) cutClasses).Contains(keyValuePair.Key))
          {
            removedCutParams = removedCutParams ?? new BarCutParams((CutClassList) null);
            removedCutParams.SetParams(keyValuePair.Key, new PartCutParams());
          }
        }
        if (removedCutParams != null)
          otherBar.SetCut(this, removedCutParams);
      }
    }

    /// <summary>
    /// Applies cut parameters against a border bar per chain, looked up by the chain's sector and
    /// cut class. At a TeeUnder join where the chain sits on the T-join side, the chain is split by
    /// the border instead of cut. Splits created this way are recorded as one axis split keyed by
    /// the border's id, and cut classes reset to None are removed from it.
    /// </summary>
    public void SetCut(IBar border, BarCutParams cutParams)
    {
      AxisJoinType connectionType = Axis.GetConnectionType(this.Route, border.Route);
      Dictionary<CutClassData, PartCutParams> dictionary = (Dictionary<CutClassData, PartCutParams>) null;
      HashSet<CutClassData> cutClassDataSet = (HashSet<CutClassData>) null;
      foreach (IBarPartChain partChain in this.PartChains)
      {
        CutClass cutClass = partChain.Definition.PartDefinition.CutClass;
        PartCutParams paramsFromAxis = cutParams.GetParams(partChain.Sector, cutClass);
        if (paramsFromAxis != (PartCutParams) null)
        {
          bool flag = false;
          if (connectionType == AxisJoinType.TeeUnder)
            flag = Axis.GetTJoinV_Aligment(this.Route, border.Route) == partChain.Alignment;
          CutClassData key = new CutClassData(partChain.Sector, cutClass);
          // A None kind undoes earlier work: aligned chains lose the border's split, and the
          // others lose the cut machinings tied to the border's id.
          if (paramsFromAxis.Kind == BarCutKind.None)
          {
            if (flag)
            {
              cutClassDataSet = cutClassDataSet ?? new HashSet<CutClassData>();
              cutClassDataSet.Add(key);
              partChain.DeleteSplit(new BarSplitSourceID(border.Id.Value));
            }
            else
              partChain.RemoveMachinings<IPartCut>((ObjectID) border.Id);
          }
          else if (flag)
          {
            dictionary = dictionary ?? new Dictionary<CutClassData, PartCutParams>();
            // The first parameters recorded for a cut class are kept when several chains share it.
            if (!dictionary.ContainsKey(key))
              dictionary.Add(key, paramsFromAxis);
            partChain.Split(border, paramsFromAxis);
          }
          else
            partChain.SetCut(paramsFromAxis, border);
        }
      }
      BarSplitSourceID id = new BarSplitSourceID(border.Id.Value);
      BarSplitData barSplitData;
      this._Splits.Data.TryGetValue(id, out barSplitData);
      BarAxisSplit barAxisSplit = barSplitData as BarAxisSplit;
      if (dictionary != null)
      {
        this._SplitsChanged = true;
        if (barAxisSplit != null)
        {
          foreach (KeyValuePair<CutClassData, PartCutParams> keyValuePair in dictionary)
            barAxisSplit.CutParams[keyValuePair.Key] = keyValuePair.Value;
        }
        else
        {
          Point3D vertex = border.Route.GetConnectionVertex(this.Route);
          // A new axis split sits where the border meets this route; a vertex 120 cm from the
          // start gives an offset of 1200 mm.
          barAxisSplit = new BarAxisSplit(id, Centimeter.ToMillimeter(this.Route.Start.DistanceTo(vertex)), (IDictionary<CutClassData, PartCutParams>) dictionary);
          this._Splits.Data.Add(id, (BarSplitData) barAxisSplit);
        }
      }
      if (cutClassDataSet == null || barAxisSplit == null)
        return;
      this._SplitsChanged = true;
      foreach (CutClassData key in cutClassDataSet)
        barAxisSplit.CutParams.Remove(key);
      // An axis split left with no cut classes is removed entirely.
      if (barAxisSplit.CutParams.Count != 0)
        return;
      this._Splits.Data.Remove(id);
    }

    public IBarPartChain GetChain(BarPartDefinitionOccurenceID id)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (partChain.Definition.Id == id)
          return partChain;
      }
      return (IBarPartChain) null;
    }

    /// <summary>
    /// Collects the notch each chain holds for the latch bar; returns null when none has one.
    /// </summary>
    public BarNotchParameters GetNotch(IBar latchBar)
    {
      List<CutClassNotchParameters> notches = new List<CutClassNotchParameters>();
      foreach (IBarPartChain partChain in this.PartChains)
      {
        CutClassNotchParameters notch = partChain.GetNotch(latchBar);
        if (notch != null)
          notches.Add(notch);
      }
      return notches.Count > 0 ? new BarNotchParameters(notches) : (BarNotchParameters) null;
    }

    public void SetNotch(IBar latchBar, BarNotchParameters barNotchParameters)
    {
      // Null or empty parameters clear every notch tied to the latch bar; otherwise chains without
      // an entry for their cut class lose theirs.
      if (barNotchParameters == null || barNotchParameters.Empty)
      {
        foreach (IBarPartChain partChain in this.PartChains)
          partChain.RemoveMachinings<INotch>((ObjectID) latchBar.Id);
      }
      else
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (barNotchParameters.HasCutClass(partChain.CutClass))
            partChain.SetNotch(latchBar, barNotchParameters[partChain.CutClass]);
          else
            partChain.RemoveMachinings<INotch>((ObjectID) latchBar.Id);
        }
      }
    }

    public BarNotchParameters GetLatch(IBar notchBar) => (BarNotchParameters) null;

    /// <summary>
    /// Each chain's latch is taken from the notch parameters of its cut class, selected by the
    /// chain's definition id; chains whose cut class is absent lose their latch for that notch bar.
    /// </summary>
    public void SetLatch(IBar notchBar, BarNotchParameters barNotchParameters)
    {
      if (barNotchParameters == null || barNotchParameters.Empty)
      {
        foreach (IBarPartChain partChain in this.PartChains)
          partChain.RemoveMachinings<ILatch>((ObjectID) notchBar.Id);
      }
      else
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (barNotchParameters.HasCutClass(partChain.CutClass))
          {
            ChainLatchParameters latchParameters = barNotchParameters[partChain.CutClass].GetLatchParameters(partChain.Definition.Id);
            partChain.SetLatch(notchBar, latchParameters);
          }
          else
            partChain.RemoveMachinings<ILatch>((ObjectID) notchBar.Id);
        }
      }
    }

    /// <summary>
    /// Removes all machinings that any chain holds under the partner bar's id.
    /// </summary>
    public void RemoveMachinings(IBar partnerBar)
    {
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.RemoveMachinings((ObjectID) partnerBar.Id);
    }

    /// <summary>
    /// A null cutClasses invalidates every chain's segments against the border; otherwise only
    /// chains of the listed classes.
    /// </summary>
    public void InvalidateCut(IBar border, CutClassList cutClasses = null)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (cutClasses == null || cutClasses.Contains(partChain.CutClass))
        {
          foreach (IBarPartSegment segment in partChain.Segments)
            segment.InvalidateCut(border.Id);
        }
      }
    }

    /// <summary>
    /// Returns the first reference whose alignment side has surfaces on the route and whose profile
    /// multiplicity matches the old one, or null.
    /// </summary>
    private IBarPartDefinitionConstReference GetMatchingOccurrence(
      IReadOnlyCollection<IBarPartDefinitionConstReference> occurrences,
      IBarPartDefinitionConstReference oldOccurrence)
    {
      foreach (IBarPartDefinitionConstReference occurrence in (IEnumerable<IBarPartDefinitionConstReference>) occurrences)
      {
        if (BarImpl.CheckAligment(this.Definition, this.Route, occurrence) && this.Matches(occurrence, oldOccurrence))
          return occurrence;
      }
      return (IBarPartDefinitionConstReference) null;
    }

    /// <summary>
    /// Filters only Typical bar definitions. A Left reference needs a route with at least one left
    /// surface, and a Right one at least one right surface; a null route or surface list fails.
    /// Other alignments and definition types always pass.
    /// </summary>
    private static bool CheckAligment(
      IBarDefinition barDefinition,
      Axis route,
      IBarPartDefinitionConstReference occ)
    {
      if (barDefinition.Type == BarDefinitionType.Typical)
      {
        switch (occ.Alignment)
        {
          case GlassAlignment.Left:
            int? leftCount;
            if (route == null)
            {
              leftCount = new int?();
            }
            else
            {
              ICollection<ISurface> leftSurfaces = route.LeftSurfaces;
              leftCount = leftSurfaces != null ? new int?(leftSurfaces.Count) : new int?();
            }
            // The non-short-circuit & evaluates both sides; the result is true only for a count
            // above zero.
            return leftCount.GetValueOrDefault() > 0 & leftCount.HasValue;
          case GlassAlignment.Right:
            int? rightCount;
            if (route == null)
            {
              rightCount = new int?();
            }
            else
            {
              ICollection<ISurface> rightSurfaces = route.RightSurfaces;
              rightCount = rightSurfaces != null ? new int?(rightSurfaces.Count) : new int?();
            }
            return rightCount.GetValueOrDefault() > 0 & rightCount.HasValue;
        }
      }
      return true;
    }

    /// <summary>
    /// A null list removes the plane from every chain that has it. Otherwise cut classes that had
    /// the plane but are absent from the new list lose it, and each listed entry is applied to the
    /// chains of its cut class.
    /// </summary>
    public void SetCutPlane(CutPlaneID planeId, List<BarCutPlaneData> cutPlaneData)
    {
      if (cutPlaneData == null)
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (partChain.GetCutPlane(planeId) != null)
            partChain.RemoveMachinings((ObjectID) planeId);
        }
      }
      else
      {
        List<BarCutPlaneData> cutPlane = this.GetCutPlane(planeId);
        if (cutPlane != null)
        {
          foreach (BarCutPlaneData data in cutPlane)
          {
            if (cutPlaneData.Find((Predicate<BarCutPlaneData>) (pd => pd.CutClass.Equals((object) data.CutClass))) == null)
            {
              foreach (IBarPartChain partChain in this.PartChains)
              {
                if (partChain.CutClass.Equals((object) data.CutClass))
                  partChain.RemoveMachinings((ObjectID) planeId);
              }
            }
          }
        }
        foreach (BarCutPlaneData barCutPlaneData in cutPlaneData)
        {
          foreach (IBarPartChain partChain in this.PartChains)
          {
            if (partChain.CutClass.Equals((object) barCutPlaneData.CutClass))
              partChain.SetCutPlane(planeId, barCutPlaneData.Offset, barCutPlaneData.OnEndOrStart);
          }
        }
      }
    }

    /// <summary>
    /// One entry per cut class, taken from the first chain of that class that has the plane;
    /// returns null when no chain has it.
    /// </summary>
    public List<BarCutPlaneData> GetCutPlane(CutPlaneID planeId)
    {
      List<BarCutPlaneData> cutPlaneDataList = (List<BarCutPlaneData>) null;
      foreach (IBarPartChain partChain in this.PartChains)
      {
        IPartPlaneCut cutPlane = partChain.GetCutPlane(planeId);
        if (cutPlane != null)
        {
          if (cutPlaneDataList == null)
            cutPlaneDataList = new List<BarCutPlaneData>();
          CutClassData cutClass = partChain.CutClass;
          bool flag = false;
          foreach (BarCutPlaneData cutPlaneData in cutPlaneDataList)
          {
            if (cutPlaneData.CutClass.Equals((object) cutClass))
            {
              flag = true;
              break;
            }
          }
          if (!flag)
            cutPlaneDataList.Add(new BarCutPlaneData(cutClass, cutPlane.Offset, cutPlane.CutOnEndOrStart));
        }
      }
      return cutPlaneDataList;
    }

    public bool HasCutPlane()
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (partChain.HasMachining<IPartPlaneCut>())
          return true;
      }
      return false;
    }

    /// <summary>
    /// Snapshots cuts, notches, the notch bars of this bar's latches, and plane cuts so they can be
    /// replayed by ApplyMachinings after the chains change.
    /// </summary>
    public BarMachiningParameters GetMachiningParameters()
    {
      Dictionary<BarID, BarCutParams> cutParams = this.GetCutParams();
      Dictionary<BarID, BarNotchParameters> notchParams = this.GetNotchParams();
      ICollection<BarID> notchBarsOfLatches = this.GetNotchBarsOfLatches();
      Dictionary<CutPlaneID, List<BarCutPlaneData>> planeCutParams = this.GetPlaneCutParams();
      return new BarMachiningParameters((IReadOnlyDictionary<BarID, BarCutParams>) cutParams, (IReadOnlyDictionary<BarID, BarNotchParameters>) notchParams, notchBarsOfLatches, (IReadOnlyDictionary<CutPlaneID, List<BarCutPlaneData>>) planeCutParams);
    }

    /// <summary>
    /// Groups cut machinings by border bar id. SetParams is called once per segment, so several
    /// segments of one cut class report under the same key.
    /// </summary>
    private Dictionary<BarID, BarCutParams> GetCutParams()
    {
      Dictionary<BarID, BarCutParams> cutParams = new Dictionary<BarID, BarCutParams>();
      foreach (IBarPartSegment instance in base.Instances.Cast<IBarPartSegment>())
      {
        IBarPartSegment barPartSegment = instance;
        foreach (IPartCut machining in barPartSegment.GetMachinings<IPartCut>())
        {
          BarCutParams barCutParams;
          if (!cutParams.TryGetValue(machining.BorderBarId, out barCutParams))
          {
            barCutParams = new BarCutParams((CutClassList) null);
            cutParams.Add(machining.BorderBarId, barCutParams);
          }
          barCutParams.SetParams(barPartSegment.DefinitionOccurence.CutClass, machining.CutParams);
        }
      }
      return cutParams;
    }

    /// <summary>
    /// Records one notch entry per cut class per latch bar. The latch-side offset comes from the
    /// first corresponding latch on the latch bar, or repeats the notch's own offset when no latch
    /// is found.
    /// </summary>
    private Dictionary<BarID, BarNotchParameters> GetNotchParams()
    {
      Dictionary<BarID, BarNotchParameters> notchParams = new Dictionary<BarID, BarNotchParameters>();
      foreach (IBarPartSegment instance in base.Instances.Cast<IBarPartSegment>())
      {
        IBarPartSegment barPartSegment = instance;
        foreach (INotch machining in barPartSegment.GetMachinings<INotch>())
        {
          BarNotchParameters barNotchParameters;
          if (!notchParams.TryGetValue(machining.LatchBarID, out barNotchParameters))
          {
            barNotchParameters = new BarNotchParameters(new List<CutClassNotchParameters>());
            notchParams.Add(machining.LatchBarID, barNotchParameters);
          }
          if (!barNotchParameters.HasCutClass(barPartSegment.Chain.CutClass))
          {
            ILatch latch = BarImpl.GetCorrespondingLatches(this, machining)?.FirstOrDefault<ILatch>();
            CutClassNotchParameters notchParameters = new CutClassNotchParameters(barPartSegment.Chain.CutClass, machining.OffsetToAxis, latch == null ? machining.OffsetToAxis : latch.OffsetToAxis, machining.Contours);
            barNotchParameters.CutClassNotchParams.Add(notchParameters);
          }
        }
      }
      return notchParams;
    }

    /// <summary>
    /// Returns null when the notch is not on a segment or its latch bar is missing. Otherwise, for
    /// each distinct latch chain named by the contours, it finds the segment around the notch
    /// owner's route and collects its latch for the notch bar.
    /// </summary>
    internal static ICollection<ILatch> GetCorrespondingLatches(
      IBar notchBar,
      INotch notch)
    {
      if (!(notch.Owner is IBarPartSegment owner))
        return (ICollection<ILatch>) null;
      if (!(notchBar.Parent.GetBar(notch.LatchBarID) is IBar latchBar))
        return (ICollection<ILatch>) null;
      HashSet<BarPartDefinitionOccurenceID> occurenceIdSet = new HashSet<BarPartDefinitionOccurenceID>();
      foreach (NotchContourData contour in notch.Contours)
        occurenceIdSet.Add(contour.LatchChainId);
      List<ILatch> latchList = new List<ILatch>();
      foreach (BarPartDefinitionOccurenceID id in occurenceIdSet)
      {
        IBarPartSegment neighbourSegment = latchBar.GetChain(id).GetNeighbours(owner.Route)?.Item1;
        ILatch machining = neighbourSegment != null ? neighbourSegment.GetMachining<ILatch>((ObjectID) notchBar.Id) : (ILatch) null;
        if (machining != null)
          latchList.Add(machining);
      }
      return (ICollection<ILatch>) latchList;
    }

    /// <summary>
    /// The inverse lookup: returns the first notch that a segment of the notch bar, found around
    /// the latch owner's route, holds for the latch bar, or null.
    /// </summary>
    private static INotch GetCorrespondingNotch(
      IBar latchBar,
      ILatch latch)
    {
      if (!(latch.Owner is IBarPartSegment owner))
        return (INotch) null;
      if (!(latchBar.Parent.GetBar(latch.NotchBarId) is IBar notchBar))
        return (INotch) null;
      foreach (IBarPartChain partChain in notchBar.PartChains)
      {
        IBarPartSegment neighbourSegment = partChain.GetNeighbours(owner.Route)?.Item1;
        INotch notch = neighbourSegment != null ? neighbourSegment.GetMachining<INotch>((ObjectID) latchBar.Id) : (INotch) null;
        if (notch != null)
          return notch;
      }
      return (INotch) null;
    }

    /// <summary>
    /// Distinct ids of the bars that the latches on this bar's segments belong to.
    /// </summary>
    private ICollection<BarID> GetNotchBarsOfLatches()
    {
      HashSet<BarID> barIdSet = new HashSet<BarID>();
      foreach (IBarPartSegment instance in base.Instances.Cast<IBarPartSegment>())
      {
        IBarPartSegment barPartSegment = instance;
        foreach (ILatch machining in barPartSegment.GetMachinings<ILatch>())
          barIdSet.Add(machining.NotchBarId);
      }
      return (ICollection<BarID>) barIdSet;
    }

    /// <summary>
    /// Groups plane cuts by plane id; the first segment seen for a cut class supplies that class's
    /// offset and end/start flag.
    /// </summary>
    private Dictionary<CutPlaneID, List<BarCutPlaneData>> GetPlaneCutParams()
    {
      Dictionary<CutPlaneID, List<BarCutPlaneData>> planeCutParams = new Dictionary<CutPlaneID, List<BarCutPlaneData>>();
      foreach (IBarPartSegment instance in base.Instances.Cast<IBarPartSegment>())
      {
        IBarPartSegment barPartSegment = instance;
        foreach (IPartPlaneCut machining in barPartSegment.GetMachinings<IPartPlaneCut>())
        {
          List<BarCutPlaneData> cutPlaneDataList;
          if (!planeCutParams.TryGetValue(machining.CutPlaneID, out cutPlaneDataList))
          {
            cutPlaneDataList = new List<BarCutPlaneData>();
            planeCutParams.Add(machining.CutPlaneID, cutPlaneDataList);
          }
          CutClassData cutClass = barPartSegment.DefinitionOccurence.CutClass;
          if (cutPlaneDataList.All<BarCutPlaneData>((Func<BarCutPlaneData, bool>) (data => data.CutClass != cutClass)))
            cutPlaneDataList.Add(new BarCutPlaneData(cutClass, machining.Offset, machining.CutOnEndOrStart));
        }
      }
      return planeCutParams;
    }

    /// <summary>
    /// True when a panel-dependent segment was sized for a different thickness than a panel found
    /// on its route's surfaces. Left and Right alignments check one side; Default checks both
    /// sides, or whichever side is present. A side with no surface list is skipped, since the
    /// is-pattern fails on null.
    /// </summary>
    public bool HasOpenSealingGap()
    {
      IEnumerable<ISurface> GetSurfaces(Axis axis, GlassAlignment alignment)
      {
        if (alignment == GlassAlignment.Left)
          return axis.LeftSurfaces;
        if (alignment == GlassAlignment.Right)
          return axis.RightSurfaces;
        if (axis.LeftSurfaces == null)
          return axis.RightSurfaces;
        if (axis.RightSurfaces == null)
          return axis.LeftSurfaces;
        return axis.LeftSurfaces.Concat<ISurface>(axis.RightSurfaces);
      }

      foreach (IBarPartChain partChain in this._PartChains)
      {
        foreach (IBarPartSegment segment in partChain.Segments)
        {
          if (segment is IPanelDependantBarPartSegment dependantBarPartSegment && GetSurfaces(segment.Route, partChain.Alignment) is IEnumerable<ISurface> surfaces)
          {
            foreach (ISurface surface in surfaces)
            {
              if (this.Parent.GetPanel(surface) is IPanel panel && panel.Definition.Thickness != dependantBarPartSegment.PanelThickness)
                return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Typical bars need no group offset. Other types lift the main part's 2D transformation into
    /// 3D with a unit Z axis.
    /// </summary>
    public Matrix3D GetGroupTransformation()
    {
      if (this.Definition.Type == BarDefinitionType.Typical)
        return Matrix3D.Identity;
      Matrix2D partTransformationEf = (this.Definition as BarDefinition).GetMainPartTransformation_EF(PanelSide.None, this.Parent.FrameFaceSide, this.PanelThickness, this.Route.SurfaceAngle);
      return new Matrix3D((Point3D) partTransformationEf.Origin, (Vector3D) partTransformationEf.XAxis, (Vector3D) partTransformationEf.YAxis, new Vector3D(0.0, 0.0, 1.0));
    }

    /// <summary>
    /// Linear search over all segments of all chains; returns null when the id is not found.
    /// </summary>
    public IBarPartSegment GetSegment(BarSegmentID segmentId)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        foreach (IBarPartSegment segment in partChain.Segments)
        {
          if (segment.Id == segmentId)
            return segment;
        }
      }
      return (IBarPartSegment) null;
    }

    /// <summary>
    /// Explicit interface member that forwards to the public method, passing the panel by
    /// reference.
    /// </summary>
    void PRIBEREN.Model.IBar.UpdatePanelDependantChains(in IPanel panel) => this.UpdatePanelDependantChains(in panel);
  }
}
