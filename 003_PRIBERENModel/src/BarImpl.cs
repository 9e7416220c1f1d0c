/*
 * Models a bar: a group of part chains, each an ordered run of part segments, laid along an axis
 * route and mirrored into a platform object. A bar is built either from a variant definition and
 * an axis, or from an existing platform object. ConnectPlatformObject then either creates chains
 * and writes definition data, or reads definition, variant, splits and route back from stored
 * data. Setting the route drives base length, axis id, transformation and status. Machinings and
 * splits are set per cut class and passed to the matching chains, and GetMachiningParameters with
 * ApplyMachinings captures and replays them around variant changes and route inversion.
 */
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIBEREN.Model
{
  /// <summary>
  /// Bar implementation; part chains and bar-level split records are kept here, while geometry and
  /// machining details live in the chains and segments.
  /// </summary>
  internal class BarImpl : GroupUnique, IBar, IGroup, IInstance, IGroupRef, IInstanceRef
  {
    private const string PN_BarStatus = "BarStatus";
    private const string PN_ProfileTransformation = "ProfileTransformation";
    private const string PN_PanelThickness = "PanelThickness";
    private const string PN_BaseLength = "BaseLength";
    private const string PN_ProfileTransformationParams = "ProfileTransformationParams";
    /// <summary>
    /// Split records are stored under this key; ConnectPlatformObject reads it from definition
    /// generic data first, then from occurrence generic data.
    /// </summary>
    private const string PN_Splits = "BSPL";
    private const string PN_SourceLibName = "SourceLibName";
    private const string PN_SourceLibLastChangeDate = "SourceLibLastChangeDate";
    private ModelProperty<BarStatus> _Status;
    private ModelPropertyMatrix2D _ProfileTransformation;
    private BarTransformationParameters _ProfileTransformationParams;
    /// <summary>
    /// Bar-level split records keyed by split source id; a chain split is derived from each record
    /// per cut class, and UpdateBody writes the set back to definition generic data.
    /// </summary>
    private BarSplitsList _Splits = new BarSplitsList();
    /// <summary>
    /// Owned chain list; PartChains exposes it read-only, and chains are added or removed only
    /// through CreatePartChains, CompleteCreating and DeletePartChains.
    /// </summary>
    private readonly List<IBarPartChain> _PartChains = new List<IBarPartChain>();
    private IBarVariantDefinition _Variant;
    private Axis _Route;
    private ModelPropertyAxisID _AxisID;
    private BarID _Id;
    private ModelPropertyMM _PanelThickness;
    private ModelPropertyMM _BaseLength;
    /// <summary>
    /// Created lazily by PartChains; it wraps _PartChains, so later additions and removals show
    /// through without rebuilding it.
    /// </summary>
    private ReadOnlyCollection<IBarPartChain> _PartChains_RO;
    private string _SourceLibName;
    private IPlatformObjectStringProperty _SourceLibNameProp;
    /// <summary>
    /// DateTime.MinValue stands for "no source library date", both when nothing was set and when
    /// the stored text cannot be parsed.
    /// </summary>
    private DateTime _SourceLibDate = DateTime.MinValue;
    private IPlatformObjectStringProperty _SourceLibDateProp;

    /// <summary>
    /// Creates the backing model properties; the status starts as Managed and the base length as
    /// invalid until a route or stored data supplies one.
    /// </summary>
    private void CreateProperties(Millimeter defaultPanelThickness)
    {
      // The axis id property gets no name or flag here, unlike the others created in this method.
      this._Status = this.CreateProperty<BarStatus>("BarStatus", BarStatus.Managed, true);
      this._ProfileTransformation = this.CreateProperty("ProfileTransformation", Matrix2D.Identity, true);
      this._AxisID = this.CreateProperty((AxisID) null, false);
      this._PanelThickness = this.CreateProperty("PanelThickness", defaultPanelThickness, true);
      this._BaseLength = this.CreateProperty("BaseLength", Millimeter.Invalid, true);
    }

    /// <summary>
    /// Builds a new bar for an axis; the variant is cloned so later edits to the caller's variant
    /// do not reach this bar.
    /// </summary>
    internal BarImpl(IBarVariantDefinition variantDefinition, Axis axis, IElement owner)
      : base(variantDefinition.BarDefinition, owner)
    {
      // Uses the definition's default panel thickness until UpdatePanelDependantChains can measure
      // neighbouring panels.
      this.CreateProperties(this.Definition.DefaultPanelThickness);
      this._Variant = variantDefinition.Clone();
      // A null or static axis gives a fresh BarID; otherwise the bar id takes the axis id's value,
      // tying the bar to that framework axis.
      this._Id = axis == null || axis.IsStatic ? new BarID() : new BarID(axis.Id.Value);
      // Assigning Route also sets BaseLength, AxisId, Transformation and Status through the Route
      // setter.
      this.Route = axis;
    }

    /// <summary>
    /// Reads an existing bar back from its platform object; definition, variant and route come from
    /// the stored data.
    /// </summary>
    internal BarImpl(IBarPlatformObject platformObject, IElement owner)
      : base(null, owner)
    {
      // No definition is known yet, so panel thickness starts as Millimeter.Invalid rather than a
      // definition default.
      this.CreateProperties(Millimeter.Invalid);
      this.InitializeFrom(platformObject);
    }

    /// <summary>
    /// In the initialization branch a new bar writes its state to the platform object; otherwise
    /// the bar state is rebuilt from what the platform object and its generic data hold.
    /// </summary>
    public override void ConnectPlatformObject(bool initialization)
    {
      base.ConnectPlatformObject(initialization);
      if (initialization)
      {
        // Chains are built before the hash, because CalculateDefinitionHash walks the segments.
        this.CreatePartChains();
        this.UpdateDefinitionHash();
        // The variant is saved to definition generic data so the reading branch can recreate it
        // with BarVariantDefinition.Create.
        this._Variant.Save(this.DefinitionGenData);
        this.PlatformObject.DefinitionId = this.Definition.Id;
        this.PlatformObject.DefinitionVersionId = this.Definition.VersionId;
        this.Transformation = this.Route.GetCoordinateSystem();
        // Source library values set before connection were only cached in fields; they are written
        // to the platform object here.
        if (this._SourceLibName != null)
          this._SourceLibNameProp = this.PlatformObject.InitPropStr("SourceLibName", this._SourceLibName);
        // The date property is written only when a real date was set; MinValue means none.
        if (!(this._SourceLibDate != DateTime.MinValue))
          return;
        this.PlatformObject.InitPropStr("SourceLibLastChangeDate", this._SourceLibDate.ToString());
      }
      else
      {
        // An invalid stored base length means the segments have not been generated yet; the flag
        // also decides whether CompleteCreating runs at the end.
        bool flag1 = this._BaseLength == Millimeter.Invalid;
        if (flag1)
        {
          this.ForceChildrenInitializing();
          // The length is obtained by forcing segment generation and is then stored on both the
          // model property and the platform object.
          this._BaseLength.Value = BarImplHelper.ForceSegmentsGenerating(this);
          this.PlatformObject.BaseLength = this._BaseLength.Value;
        }
        this._Id = this.PlatformObject.BarId;
        // Definition and variant must be restored before splits and route, because the later steps
        // read the definition and generic data.
        base.Definition = this.Parent.GetDefinition(this.PlatformObject);
        this._Variant = BarVariantDefinition.Create(this.DefinitionGenData, this.Definition);
        // Stored data without a bar id falls back to the axis id value, matching how the
        // constructor derives ids from non-static axes.
        if (this._Id == null && this.AxisId != null)
          this._Id = new BarID(this.AxisId.Value);
        this._ProfileTransformationParams = BarTransformationParameters.Read(this.DefinitionGenData, "ProfileTransformationParams");
        // Definition data is tried first, then occurrence data; an empty list is used when neither
        // holds the key.
        this._Splits = BarSplitsList.Read(this.DefinitionGenData, "BSPL", this.Parent.CutClassLib) ?? BarSplitsList.Read(this.OccurrenceGenData, "BSPL", this.Parent.CutClassLib) ?? new BarSplitsList();
        // The route is rebuilt from the stored transformation and base length, not from the
        // framework axis.
        this._Route = new Axis(this.Transformation, this.BaseLength);
        this._SourceLibNameProp = this.PlatformObject.InitPropStr("SourceLibName");
        this._SourceLibDateProp = this.PlatformObject.InitPropStr("SourceLibLastChangeDate");
        this._SourceLibName = this._SourceLibNameProp.Value;
        DateTime result;
        // An unparsable or empty stored date resets the field to MinValue instead of throwing.
        if (DateTime.TryParse(this._SourceLibDateProp.Value, out result))
          this._SourceLibDate = result;
        else
          this._SourceLibDate = DateTime.MinValue;
        // CompleteCreating only runs when the segments were generated above, so chains are built
        // once those segments exist.
        if (!flag1)
          return;
        this.CompleteCreating();
      }
    }

    /// <summary>
    /// After a successful base insert, the bar id is written and the platform object is fixed for
    /// Managed bars and unfixed for any other status.
    /// </summary>
    public override bool Insert()
    {
      if (!base.Insert())
        return false;
      this.PlatformObject.BarId = this._Id;
      if (this.Status == BarStatus.Managed)
        this.PlatformObject.Fix();
      else
        this.PlatformObject.Unfix();
      return true;
    }

    IGroup IGroupRef.Source => this.Source as IGroup;

    internal IBarPlatformObject PlatformObject => base.PlatformObject as IBarPlatformObject;

    /// <summary>
    /// Groups existing segments into chains by their variable occurrence, so segments that share
    /// one occurrence become one chain; splits are restored for each chain.
    /// </summary>
    public override void CompleteCreating()
    {
      Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>> dictionary = new Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>>();
      foreach (IBarPartSegment barPartSegment in BarHelper.Segments(this))
      {
        IBarPartDefinitionVariableReference key = barPartSegment.DefinitionOccurence.VariableOccurence;
        ICollection<IBarPartSegment> barPartSegments;
        if (!dictionary.TryGetValue(key, out barPartSegments))
        {
          barPartSegments = new List<IBarPartSegment>();
          dictionary.Add(key, barPartSegments);
        }
        barPartSegments.Add(barPartSegment);
      }
      foreach (KeyValuePair<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>> keyValuePair in dictionary)
      {
        // InitialDynamicAxis may be null when there is no framework; RestoreBarPartSplits then
        // looks axes up through the parent.
        IDictionary<BarID, Axis> initialDynamicAxis = this.Parent.Framework?.InitialDynamicAxis;
        List<BarPartSplit> barPartSplits = this.RestoreBarPartSplits(keyValuePair.Key, initialDynamicAxis);
        this._PartChains.Add(new BarPartChainImpl(keyValuePair.Value, barPartSplits));
      }
    }

    /// <summary>
    /// Status mirrors into the platform object: Managed fixes it, any other status unfixes it;
    /// before connection the null-conditional calls do nothing.
    /// </summary>
    public BarStatus Status
    {
      get => this._Status.Value;
      set
      {
        this._Status.Value = value;
        IBarPlatformObject platformObject = this.PlatformObject;
        if (this.Status == BarStatus.Managed)
          platformObject?.Fix();
        else
          platformObject?.Unfix();
      }
    }

    public Matrix2D ProfileTransformation
    {
      get => this._ProfileTransformation.Value;
      set => this._ProfileTransformation.Value = value;
    }

    /// <summary>
    /// Setting a different instance writes it into definition generic data; assigning the same
    /// instance again does nothing.
    /// </summary>
    private BarTransformationParameters ProfileTransformationParams
    {
      get => this._ProfileTransformationParams;
      set
      {
        if (object.ReferenceEquals(this._ProfileTransformationParams, value))
          return;
        this._ProfileTransformationParams = value;
        this._ProfileTransformationParams.Write(this.DefinitionGenData, "ProfileTransformationParams");
      }
    }

    /// <summary>
    /// Builds a string from the definition version id and every segment's definition id by adding
    /// characters position by position. Example: version "12", one segment id "345": '1'+'3' and
    /// '2'+'4' give the characters with codes 100 and 102, so the string becomes "df", which is
    /// then padded with spaces to "df " to match the longer id.
    /// </summary>
    public override string CalculateDefinitionHash()
    {
      string str = this.Definition.VersionId.Value.ToString();
      foreach (IBarPartSegment barPartSegment in BarHelper.Segments(this))
      {
        char[] charArray1 = str.ToCharArray();
        char[] charArray2 = barPartSegment.Definition.Id.Value.ToString().ToCharArray();
        // Only as many characters as both the current string and the segment id string hold are
        // added.
        for (int index = 0; index < charArray1.Length && index < charArray2.Length; ++index)
          charArray1[index] += charArray2[index];
        // Pads with spaces so the running string is at least as long as the segment id string,
        // letting the next segment add over every position of that id.
        for (str = new string(charArray1); str.Length < charArray2.Length; str += " ")
        {
        }
      }
      return str;
    }

    /// <summary>
    /// Changing the variant keeps matching chains, updating or replacing their segments, deletes
    /// chains no longer referenced, creates missing ones, and then replays machinings or
    /// invalidates cuts.
    /// </summary>
    public IBarVariantDefinition Variant
    {
      get => this._Variant;
      set
      {
        // Machining parameters and cut classes are captured before any chain changes, so
        // ApplyMachinings can replay them on the new chain set.
        BarMachiningParameters machiningParameters = this.GetMachiningParameters();
        CutClassList cutClasses = BarHelper.GetCutClasses(this);
        this._Variant = value.Clone();
        base.Definition = this._Variant.BarDefinition;
        if (this.PlatformObject != null)
        {
          this.PlatformObject.DefinitionId = this.Definition.Id;
          this.PlatformObject.DefinitionVersionId = this.Definition.VersionId;
        }
        IReadOnlyCollection<IBarPartDefinitionConstReference> definitionReferences = this.Definition.GetConstPartReferences(this.PanelThickness, this._Variant);
        // A working copy of the current chains; each chain matched to a reference is removed from
        // it, so what remains is deleted afterwards.
        List<IBarPartChain> list = this.PartChains.ToList<IBarPartChain>();
        List<IBarPartDefinitionConstReference> toCreate = new List<IBarPartDefinitionConstReference>();
        foreach (IBarPartDefinitionConstReference constRef in definitionReferences)
        {
          // Horizontal bars skip references whose alignment side has no neighbouring surface, so
          // those chains are neither kept nor created.
          if (this.Definition.Type != BarDefinitionType.Horizontal || this.HasNeighbourSurface(constRef.Alignment))
          {
            IBarPartChain barPartChain = BarImpl.FindMatchingChain(list, constRef);
            if (barPartChain == null)
            {
              toCreate.Add(constRef);
            }
            else
            {
              list.Remove(barPartChain);
              foreach (IBarPartSegment part in barPartChain.Segments)
              {
                // A segment whose part kind is compatible is updated in place; an incompatible one
                // is replaced by a new segment built from the reference.
                if (this.PartTypeMatches(constRef, part.DefinitionOccurence))
                {
                  IBarPartDefinitionConstReference occurrence = constRef;
                  // Panel-dependent references are resolved to the segment's own panel thickness,
                  // so an updated segment keeps its current thickness.
                  if (constRef.VariableOccurence is BarPartDefinitionPanelDependantOccurence && part is IPanelDependantBarPartSegment panelDependantBarPartSegment)
                    occurrence = this.Definition.GetConstPartReference((BarPartDefinitionPanelDependantOccurence) constRef.VariableOccurence, panelDependantBarPartSegment.PanelThickness);
                  part.UpdateDefinition(occurrence);
                }
                else
                {
                  IBarPartSegment replacement = ModelFactory.Create(constRef, this, null) as IBarPartSegment;
                  barPartChain.Replace(part, replacement);
                }
              }
            }
          }
        }
        this.DeletePartChains(list);
        this.CreatePartChains(toCreate);
        // Split records for cut classes that no longer exist on the bar are removed after the
        // chain set has changed.
        this.RemoveInactiveSplits();
        this.UpdateLocalTransformation();
        this.UpdateDefinitionHash();
        // New chains have no machinings yet, so all captured machinings are replayed; otherwise
        // other bars only re-evaluate their cuts against this bar.
        if (toCreate.Count > 0)
        {
          this.ApplyMachinings(machiningParameters, cutClasses, false, true);
        }
        else
        {
          foreach (IBar bar in this.Parent.Bars)
            bar.InvalidateCut(this);
        }
        this._Variant.Save(this.DefinitionGenData);
      }
    }

    /// <summary>
    /// Finds an existing chain for a reference, trying in order: same occurrence id; same alignment
    /// with same part definition id (no profile key) or same profile key; then any chain whose
    /// profile key is compatible with a parametric key. The first match in list order wins, and
    /// null means a new chain is needed.
    /// </summary>
    private static IBarPartChain FindMatchingChain(
      List<IBarPartChain> currentChains,
      IBarPartDefinitionConstReference constRef)
    {
      foreach (IBarPartChain currentChain in currentChains)
      {
        if (constRef.VariableOccurence.Id == currentChain.Definition.Id)
          return currentChain;
      }
      if (constRef.PartDefinition.ProfileDefinitionKey == null)
      {
        foreach (IBarPartChain currentChain in currentChains)
        {
          if (constRef.Alignment == currentChain.Alignment && constRef.VariableOccurence.PartDefinition.Id == currentChain.Definition.PartDefinition.Id)
            return currentChain;
        }
      }
      else
      {
        foreach (IBarPartChain currentChain in currentChains)
        {
          if (constRef.Alignment == currentChain.Alignment && constRef.PartDefinition.ProfileDefinitionKey == currentChain.Definition.PartDefinition.ProfileDefinitionKey)
            return currentChain;
        }
      }
      // This last pass ignores alignment, so a parametric profile can take over a chain on a
      // different side.
      if (constRef.PartDefinition.ProfileDefinitionKey is ParametricProfileDefinitionKey profileDefinitionKey && profileDefinitionKey != null)
      {
        foreach (IBarPartChain currentChain in currentChains)
        {
          if (profileDefinitionKey.IsCompatibleTo(currentChain.Definition.PartDefinition.ProfileDefinitionKey))
            return currentChain;
        }
      }
      return null;
    }

    public IBarDefinition Definition => base.Definition as IBarDefinition;

    /// <summary>
    /// The setter only recomputes derived values when the route really changes. Example: a
    /// non-static 250 cm axis gives BaseLength 2500 mm, its axis id and status Managed; a static
    /// axis gives no axis id and status Dynamic; null gives an invalid length, identity
    /// transformation and status Disconnected.
    /// </summary>
    public Axis Route
    {
      get => this._Route;
      private set
      {
        // A null previous route always counts as a change.
        bool flag = this._Route == null || !this._Route.IsEqualTo(value);
        this._Route = value;
        if (!flag)
          return;
        this.BaseLength = this._Route == null ? Millimeter.Invalid : Centimeter.ToMillimeter(this._Route.Length);
        this.AxisId = this._Route == null || this._Route.IsStatic ? null : this._Route.Id;
        this.Transformation = this.Route == null ? Matrix3D.Identity : this.Route.GetCoordinateSystem();
        if (this._Route == null)
          this.Status = BarStatus.Disconnected;
        else
          this.Status = this._Route.IsStatic ? BarStatus.Dynamic : BarStatus.Managed;
      }
    }

    public AxisID AxisId
    {
      get => this._AxisID.Value;
      private set => this._AxisID.Value = value;
    }

    public BarID Id => this._Id;

    public IElement Parent => base.Parent as IElement;

    public Millimeter PanelThickness
    {
      get => this._PanelThickness.Value;
      set => this._PanelThickness.Value = value;
    }

    public Millimeter BaseLength
    {
      get => this._BaseLength.Value;
      set => this._BaseLength.Value = value;
    }

    /// <summary>
    /// Builds a segment's profile placement: an undefined frame side falls back to Inside and an
    /// undefined alignment to BOTH, the panel thickness comes from the thickest neighbouring panel
    /// or else the bar's own thickness, and the bar's profile transformation is applied on top.
    /// </summary>
    public Matrix2D GetSegmentTransformation(IBarPartSegment child)
    {
      PanelSide side = this.Parent.FrameFaceSide;
      if (side == PanelSide.Undefined)
        side = PanelSide.Inside;
      GlassAlignment alignment = child.Alignment;
      if (alignment == GlassAlignment.UNDEFINED)
        alignment = GlassAlignment.BOTH;
      Millimeter thickness = this.Parent.GetMaxPanelThickness(child.Route, alignment) ?? this.PanelThickness;
      Matrix2D matrix2D = this.Definition.GetOccurenceTransformation(child.DefinitionOccurence, side, thickness, this.Route.SurfaceAngle);
      matrix2D.Transform(this.ProfileTransformation);
      return matrix2D;
    }

    /// <summary>
    /// Segments are removed from their chain before the base removal; a segment without a chain
    /// throws.
    /// </summary>
    public override void Remove(IInstanceRef barPart)
    {
      if (barPart is IBarPartSegment seg)
      {
        IBarPartChain chainOf = this.GetChainOf(seg);
        if (chainOf == null)
          throw new Exception("Segmnt without chain");
        chainOf.Remove(seg);
      }
      base.Remove(barPart);
    }

    /// <summary>
    /// Requires a route; child instances are inserted and chain bodies rebuilt before the border
    /// and transformations are refreshed, and the split records and hash are written last.
    /// </summary>
    public override void UpdateBody()
    {
      if (this.Route == null)
        throw new Exception("No bar route");
      foreach (IInstanceRef instance in this.GetInstances())
        instance.Insert();
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.UpdateBodies();
      this.PlatformObject.AddBorder();
      this.Transformation = this.Route.GetCoordinateSystem();
      this.UpdateLocalTransformation();
      this._Splits.Write(this.DefinitionGenData, "BSPL");
      this.UpdateDefinitionHash();
    }

    /// <summary>
    /// Without a route the call is skipped rather than throwing, unlike UpdateBody.
    /// </summary>
    public override void UpdateMachinings()
    {
      if (this.Route == null)
        return;
      foreach (IBarPartSegment barPartSegment in BarHelper.Segments(this))
        barPartSegment.Source.UpdateMachinings();
    }

    /// <summary>
    /// Recomputes every segment's transformation into bar coordinates; called after route, profile
    /// or chain changes.
    /// </summary>
    private void UpdateLocalTransformation()
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        foreach (IBarPartSegment segment in partChain.Segments)
          segment.Transformation = BarHelper.SegmentCsToBarCs(segment);
      }
    }

    /// <summary>
    /// Moves the route end so the route has the requested length, measured from the unchanged
    /// start; only Dynamic bars may change length, and an equal length returns before the status
    /// check.
    /// </summary>
    public void SetLength(Millimeter newLen)
    {
      // oldLen holds the requested length converted to centimeters, the unit of Route.Length.
      double oldLen = newLen.ToCentimeter().Value;
      if (this.Route.Length == oldLen)
        return;
      if (this.Status != BarStatus.Dynamic)
        throw new Exception("Wrong status");
      Vector3D delta = this.Route.Direction * oldLen;
      this.Route = new Axis(this.Route.Start, this.Route.Start.Moved(delta), this.Route.Normal);
      // With a negative length the end lies behind the start, and every split offset changes sign
      // to match, e.g. 120 mm becomes -120 mm.
      if (oldLen < 0.0)
      {
        foreach (KeyValuePair<BarSplitSourceID, BarSplitData> datum in this._Splits.Data)
          datum.Value.OffsetFromStart = -datum.Value.OffsetFromStart;
        this._Splits.Changed = true;
      }
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.UpdateAxis();
    }

    /// <summary>
    /// Refreshes the route from the framework axis or from the stored transformation; invert
    /// additionally reverses the route and mirrors splits and machinings onto it.
    /// </summary>
    public void UpdateRoute(bool invert)
    {
      // Machinings are captured before the route changes only when inverting, since only that path
      // rebuilds the chains.
      BarMachiningParameters oldParams = invert ? this.GetMachiningParameters() : null;
      CutClassList oldCutClasses = invert ? BarHelper.GetCutClasses(this) : null;
      Millimeter oldLength = new Centimeter(this.Route.Length).ToMillimeter();
      // Managed and Disconnected bars look up their framework axis; if it is found, the Route
      // setter may change Status, which the next check then reads.
      if (this.Status == BarStatus.Managed || this.Status == BarStatus.Disconnected)
      {
        Axis axis = this.Parent.Framework?.GetAxis(this.AxisId);
        if (axis != null)
          this.Route = axis;
      }
      // A Disconnected bar whose axis was not found, or that became Dynamic from a static axis, is
      // rebuilt from its transformation and previous length.
      if (this.Status == BarStatus.Dynamic || this.Status == BarStatus.Disconnected)
      {
        this.Route = new Axis(this.Transformation, oldLength);
        if (invert)
          this.Route = this.Route.InvertedCopy();
      }
      this.UpdateProfileTransformation();
      if (invert)
      {
        // Offsets are mirrored about the old length, e.g. with 2000 mm a split at 500 mm moves to
        // 1500 mm.
        foreach (KeyValuePair<BarSplitSourceID, BarSplitData> datum in this._Splits.Data)
          datum.Value.OffsetFromStart = oldLength - datum.Value.OffsetFromStart;
        this._Splits.Changed = true;
        // Chains are rebuilt from scratch so segments follow the inverted direction; machinings
        // are then replayed with plane cut ends swapped.
        this.DeletePartChains(this.PartChains.ToList<IBarPartChain>());
        this.CreatePartChains();
        this.ApplyMachinings(oldParams, oldCutClasses, true, false);
      }
      else
      {
        foreach (IBarPartChain partChain in this.PartChains)
          partChain.UpdateAxis();
      }
    }

    /// <summary>
    /// Null is rejected; an equal route leaves the derived values untouched through the Route
    /// setter.
    /// </summary>
    public void UpdateRoute(Axis newRoute) => this.Route = newRoute ?? throw new ArgumentNullException(nameof (newRoute));

    /// <summary>
    /// Replays captured machinings onto the current chains: cuts, plane cuts, notches, latches (or
    /// removal of partner notches), cleanup of partner cuts for vanished cut classes, and plane
    /// splits. Partner bars that no longer exist are skipped.
    /// </summary>
    public void ApplyMachinings(
      BarMachiningParameters machiningParams,
      CutClassList previousCutClasses,
      bool invertPlaneCuts,
      bool removeNotchesOfLatches)
    {
      CutClassList cutClasses = BarHelper.GetCutClasses(this);
      foreach (KeyValuePair<BarID, BarCutParams> cut in machiningParams.Cuts)
      {
        IBar bar = this.Parent.GetBar(cut.Key);
        if (bar != null)
          this.SetCut(bar, cut.Value);
      }
      foreach (KeyValuePair<CutPlaneID, List<BarCutPlaneData>> planeCut1 in machiningParams.PlaneCuts)
      {
        KeyValuePair<CutPlaneID, List<BarCutPlaneData>> pair = planeCut1;
        // Collects the distinct offsets of this plane; a single offset means all cut classes were
        // cut at the same place.
        List<Millimeter> list = pair.Value.Select<BarCutPlaneData, Millimeter>(data => data.Offset).Distinct<Millimeter>().ToList<Millimeter>();
        // flag1 is true when every previous cut class had data on this plane and all share one
        // offset; only then do new cut classes inherit it. Example: previous {A,B} both at 10 mm
        // and current {A,C} give C an entry at 10 mm; if B were at 15 mm, C gets none.
        bool flag1 = previousCutClasses.All<CutClassData>(cut => pair.Value.Find(data => data.CutClass.Equals(cut)) != null) && list.Count == 1;
        Millimeter millimeter = list.First<Millimeter>();
        bool flag2 = pair.Value.First<BarCutPlaneData>().OnEndOrStart;
        List<BarCutPlaneData> planeCut2 = new List<BarCutPlaneData>();
        using (HashSet<CutClassData>.Enumerator enumerator = cutClasses.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            CutClassData cutClass = enumerator.Current;
            BarCutPlaneData barCutPlaneData = pair.Value.Find(d => d.CutClass.Equals(cutClass));
            if (barCutPlaneData != null)
              planeCut2.Add(new BarCutPlaneData(barCutPlaneData.CutClass, barCutPlaneData.Offset, invertPlaneCuts ^ barCutPlaneData.OnEndOrStart));
            else if (flag1)
              planeCut2.Add(new BarCutPlaneData(cutClass, millimeter, invertPlaneCuts ^ flag2));
          }
        }
        this.SetCutPlane(pair.Key, planeCut2);
      }
      foreach (KeyValuePair<BarID, BarNotchParameters> notch in machiningParams.Notches)
      {
        IBar bar = this.Parent.GetBar(notch.Key);
        if (bar != null)
        {
          Dictionary<CutClassData, CutClassNotchParameters> cutClassNotchParametersDictionary = null;
          foreach (CutClassNotchParameters cutClassParam in notch.Value.CutClassParams)
          {
            // Only parameters whose latch chains still exist on the partner bar are considered.
            ICollection<IBarPartChain> latchChains = BarLNWorkParameters.GetLatchChains(bar, cutClassParam);
            if (latchChains.Count != 0)
            {
              CutClassData cutClass = cutClassParam.CutClass;
              // Parameters for a cut class still on this bar are merged per class; for a vanished
              // class the partner's latch against this bar is cleared.
              if (cutClasses.Contains(cutClass))
              {
                cutClassNotchParametersDictionary = cutClassNotchParametersDictionary ?? new Dictionary<CutClassData, CutClassNotchParameters>();
                CutClassNotchParameters classNotchParameters;
                if (cutClassNotchParametersDictionary.TryGetValue(cutClass, out classNotchParameters))
                  classNotchParameters.Add(cutClassParam);
                else
                  cutClassNotchParametersDictionary.Add(cutClass, cutClassParam);
              }
              else
              {
                foreach (IBarPartChain barPartChain in latchChains)
                  barPartChain.SetLatch(this, null);
              }
            }
          }
          if (cutClassNotchParametersDictionary != null)
            this.SetNotch(bar, new BarNotchParameters(cutClassNotchParametersDictionary));
        }
      }
      // When removing notches of latches, each latching partner drops its notch against this bar
      // instead of the latch being re-set.
      if (removeNotchesOfLatches)
      {
        foreach (BarID id in machiningParams.Latches.Keys)
        {
          IBar bar = this.Parent.GetBar(id);
          if (bar != null)
            bar.SetNotch(this, null);
        }
      }
      else
      {
        foreach (KeyValuePair<BarID, BarLatchParameters> latch in machiningParams.Latches)
        {
          IBar bar = this.Parent.GetBar(latch.Key);
          if (bar != null)
            this.SetLatch(bar, latch.Value);
        }
      }
      // Every bar re-evaluates its cut against this one, and cut kinds other than NONE that target
      // a cut class this bar no longer has are reset to empty parameters.
      foreach (IBar bar in this.Parent.Bars)
      {
        bar.InvalidateCut(this);
        BarCutParams barCutParams1 = BarHelper.GetCutParams(bar, this);
        BarCutParams barCutParams2 = null;
        foreach (KeyValuePair<CutClassData, PartCutParams> keyValuePair in barCutParams1)
        {
          if (keyValuePair.Value.Kind != BarCutKind.NONE && !cutClasses.Contains(keyValuePair.Key))
          {
            barCutParams2 = barCutParams2 ?? new BarCutParams();
            barCutParams2.SetParams(keyValuePair.Key, new PartCutParams());
          }
        }
        if (barCutParams2 != null)
          bar.SetCut(this, barCutParams2);
      }
      // A plane split already recorded is updated; otherwise it is applied only if the parent
      // still has the split tool.
      foreach (BarPlaneSplit planeSplit in machiningParams.PlaneSplits)
      {
        if (this.HasSplit(planeSplit.SourceId))
        {
          this.UpdateSplit(planeSplit);
        }
        else
        {
          ISplitTool splitTool = this.Parent.GetSplitTool(planeSplit.SourceId);
          if (splitTool != null)
            this.Split(planeSplit, splitTool.Geometry);
        }
      }
    }

    /// <summary>
    /// Applies cut parameters from a border bar. On a horizontal T-join, chains aligned with the
    /// join are split at the border instead of cut; chains on the other side get nothing unless
    /// their alignment is UNDEFINED. Bar-level axis split records are then updated to match.
    /// </summary>
    public void SetCut(IBar border, BarCutParams cutParams)
    {
      bool lateralSplit = Axis.GetConnectionType(this.Route, border.Route) == AxisJoinType.TJoinH;
      GlassAlignment alignment = Axis.GetTJoinV_Aligment(this.Route, border.Route);
      Dictionary<CutClassData, PartCutParams> dictionary = null;
      HashSet<CutClassData> cutClassDataSet = null;
      foreach (IBarPartChain partChain in this.PartChains)
      {
        CutClass cutClass = partChain.Definition.PartDefinition.CutClass;
        PartCutParams partCutParams = cutParams.GetParams(partChain.Sector, cutClass);
        if (partCutParams != null)
        {
          // flag marks chains that take a lateral split rather than a cut.
          bool flag = lateralSplit && alignment == partChain.Alignment;
          CutClassData cutClassData = new CutClassData(partChain.Sector, cutClass);
          if (partCutParams.Kind == BarCutKind.NONE)
          {
            // A NONE kind removes what was there: the lateral split for flagged chains, otherwise
            // cut machinings from this border.
            if (flag)
            {
              cutClassDataSet = cutClassDataSet ?? new HashSet<CutClassData>();
              cutClassDataSet.Add(cutClassData);
              partChain.DeleteSplit(new BarSplitSourceID(border.Id.Value));
            }
            else
              partChain.RemoveMachinings<IPartCut>(border.Id);
          }
          else if (flag)
          {
            dictionary = dictionary ?? new Dictionary<CutClassData, PartCutParams>();
            // Only the first parameters per cut class are kept in the record, though every
            // matching chain is split.
            if (!dictionary.ContainsKey(cutClassData))
              dictionary.Add(cutClassData, partCutParams);
            partChain.Split(border, partCutParams);
          }
          else if (!lateralSplit || partChain.Alignment == GlassAlignment.UNDEFINED)
            partChain.SetCut(partCutParams, border);
        }
      }
      BarSplitSourceID id1 = new BarSplitSourceID(border.Id.Value);
      BarSplitData barSplitData;
      this._Splits.Data.TryGetValue(id1, out barSplitData);
      BarAxisSplit barAxisSplit1 = barSplitData as BarAxisSplit;
      if (dictionary != null)
      {
        this._Splits.Changed = true;
        if (barAxisSplit1 != null)
        {
          foreach (KeyValuePair<CutClassData, PartCutParams> keyValuePair in dictionary)
            barAxisSplit1.CutParams[keyValuePair.Key] = keyValuePair.Value;
        }
        else
        {
          // A new axis split is placed at the distance from route start to the connection vertex,
          // converted from centimeters, e.g. 42.5 cm gives 425 mm.
          Point3D connectionVertex = border.Route.GetConnectionVertex(this.Route);
          Millimeter top = Centimeter.ToMillimeter(this.Route.Start.DistanceTo(connectionVertex));
          barAxisSplit1 = new BarAxisSplit(id1, top, dictionary);
          this._Splits.Data.Add(id1, barAxisSplit1);
        }
      }
      // Removed cut classes are taken out of an existing record, and a record with no cut classes
      // left is deleted.
      if (cutClassDataSet == null || barAxisSplit1 == null)
        return;
      this._Splits.Changed = true;
      foreach (CutClassData key in cutClassDataSet)
        barAxisSplit1.CutParams.Remove(key);
      if (barAxisSplit1.CutParams.Count != 0)
        return;
      this._Splits.Data.Remove(id1);
    }

    /// <summary>
    /// Returns the first chain built from the given occurrence id, or null.
    /// </summary>
    public IBarPartChain GetChain(BarPartDefinitionOccurenceID id)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (partChain.Definition.Id == id)
          return partChain;
      }
      return null;
    }

    /// <summary>
    /// Collects notch parameters against a latch bar per cut class; only the first chain per cut
    /// class counts, and null is returned when no chain has a notch.
    /// </summary>
    public BarNotchParameters GetNotch(IBar latchBar)
    {
      Dictionary<CutClassData, CutClassNotchParameters> paramsDictionary = new Dictionary<CutClassData, CutClassNotchParameters>();
      foreach (IBarPartChain partChain in this.PartChains)
      {
        CutClassNotchParameters notchParameters = partChain.GetNotchParameters(latchBar);
        CutClassNotchParameters classNotchParameters;
        if (notchParameters != null && !paramsDictionary.TryGetValue(partChain.CutClass, out classNotchParameters))
          paramsDictionary.Add(partChain.CutClass, notchParameters);
      }
      return paramsDictionary.Count <= 0 ? null : new BarNotchParameters(paramsDictionary);
    }

    /// <summary>
    /// Null or empty parameters remove this latch bar's notches from every chain; otherwise chains
    /// of a listed cut class get the notch and the rest lose it.
    /// </summary>
    public void SetNotch(IBar latchBar, BarNotchParameters barNotchParameters)
    {
      if (barNotchParameters == null || barNotchParameters.Empty)
      {
        foreach (IBarPartChain partChain in this.PartChains)
          partChain.RemoveMachinings<INotch>(latchBar.Id);
      }
      else
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (barNotchParameters.HasCutClass(partChain.CutClass))
            partChain.SetNotch(latchBar, barNotchParameters[partChain.CutClass]);
          else
            partChain.RemoveMachinings<INotch>(latchBar.Id);
        }
      }
    }

    /// <summary>
    /// Only chains of a listed cut class are changed; others keep their notches.
    /// </summary>
    public void SetNotch(BarNotchSimpleParameters barNotchParameters)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (barNotchParameters.HasCutClass(partChain.CutClass))
        {
          CutClassNotchSimpleParameters notchSimpleParameters = barNotchParameters[partChain.CutClass];
          partChain.SetNotch(notchSimpleParameters.Position, notchSimpleParameters.Geometry, notchSimpleParameters.Length);
        }
      }
    }

    /// <summary>
    /// Unlike GetNotch, latch parameters from several chains of one cut class are merged; null when
    /// no chain has a latch.
    /// </summary>
    public BarLatchParameters GetLatch(IBar notchBar)
    {
      Dictionary<CutClassData, CutClassLatchParameters> paramsDictionary = new Dictionary<CutClassData, CutClassLatchParameters>();
      foreach (IBarPartChain partChain in this.PartChains)
      {
        CutClassLatchParameters latchParameters = partChain.GetLatchParameters(notchBar);
        if (latchParameters != null)
        {
          CutClassLatchParameters classLatchParameters;
          if (paramsDictionary.TryGetValue(partChain.CutClass, out classLatchParameters))
            classLatchParameters.Add(latchParameters);
          else
            paramsDictionary.Add(partChain.CutClass, latchParameters);
        }
      }
      return paramsDictionary.Count <= 0 ? null : new BarLatchParameters(paramsDictionary);
    }

    /// <summary>
    /// Same pattern as SetNotch: null or empty clears latches against the notch bar, otherwise each
    /// chain is set or cleared by its cut class.
    /// </summary>
    public void SetLatch(IBar notchBar, BarLatchParameters barLatchParameters)
    {
      if (barLatchParameters == null || barLatchParameters.Empty)
      {
        foreach (IBarPartChain partChain in this.PartChains)
          partChain.RemoveMachinings<ILatch>(notchBar.Id);
      }
      else
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (barLatchParameters.HasCutClass(partChain.CutClass))
          {
            CutClassLatchParameters cutClassParam = barLatchParameters[partChain.CutClass];
            partChain.SetLatch(notchBar, cutClassParam);
          }
          else
            partChain.RemoveMachinings<ILatch>(notchBar.Id);
        }
      }
    }

    public void RemoveMachinings()
    {
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.RemoveMachinings();
    }

    public void RemoveMachinings(IBar partnerBar)
    {
      foreach (IBarPartChain partChain in this.PartChains)
        partChain.RemoveMachinings(partnerBar.Id);
    }

    /// <summary>
    /// A null cut class list invalidates cuts against the border on every chain.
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
    /// Two references match when both or neither are panel-dependent and both have more than one
    /// profile or both exactly one. Example: two profiles against one gives false; zero profiles on
    /// both sides also gives false.
    /// </summary>
    private bool PartTypeMatches(
      IBarPartDefinitionConstReference occ,
      IBarPartDefinitionConstReference oldOccurrence)
    {
      if (occ.VariableOccurence is BarPartDefinitionPanelDependantOccurence ^ oldOccurrence.VariableOccurence is BarPartDefinitionPanelDependantOccurence)
        return false;
      return occ.PartDefinition.Profiles.Count > 1 && oldOccurrence.PartDefinition.Profiles.Count > 1 || occ.PartDefinition.Profiles.Count == 1 && oldOccurrence.PartDefinition.Profiles.Count == 1;
    }

    /// <summary>
    /// A nested segment is resolved to its parent segment first, since chains list only top-level
    /// segments.
    /// </summary>
    public IBarPartChain GetChainOf(IBarPartSegment part)
    {
      if (part.Parent is IBarPartSegment parent)
        part = parent;
      foreach (IBarPartChain part1 in this._PartChains)
      {
        if (part1.Segments.Contains(part))
          return part1;
      }
      return null;
    }

    /// <summary>
    /// BarHelper.Segments is called once before the wrapper is first created; its return value is
    /// not used.
    /// </summary>
    public ReadOnlyCollection<IBarPartChain> PartChains
    {
      get
      {
        if (this._PartChains_RO == null)
        {
          BarHelper.Segments(this);
          this._PartChains_RO = new ReadOnlyCollection<IBarPartChain>(this._PartChains);
        }
        return this._PartChains_RO;
      }
    }

    public bool HasSplit(BarSplitSourceID id) => this._Splits.Data.ContainsKey(id);

    /// <summary>
    /// Returns null when no split has this source id.
    /// </summary>
    public BarSplitData GetSplit(BarSplitSourceID id) => !this._Splits.Data.TryGetValue(id, out BarSplitData barSplitData) ? null : barSplitData;

    /// <summary>
    /// The returned collection is the live value collection of the split dictionary.
    /// </summary>
    public ICollection<BarSplitData> GetSplits() => this._Splits.Data.Values;

    /// <summary>
    /// A source id may be recorded only once; the record is stored before the chains are split.
    /// </summary>
    public void Split(BarPlaneSplit split, Plane plane)
    {
      if (this._Splits.Data.ContainsKey(split.SourceId))
        throw new Exception("Double split source id");
      this._Splits.Data.Add(split.SourceId, split);
      this.SplitPrivate(split);
      this._Splits.Changed = true;
    }

    /// <summary>
    /// Each chain with a cut class in the split is split at the base offset plus its class offset,
    /// or minus when offsets are inverted. Example: base 800 mm with class offset 20 mm gives 820
    /// mm, or 780 mm inverted.
    /// </summary>
    private void SplitPrivate(BarPlaneSplit split)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        OffsetAndGap o;
        if (split.OffsetsAndGaps.TryGetValue(partChain.CutClass, out o))
        {
          Millimeter position = split.InvertOffsets ? split.OffsetFromStart - o.Offset : split.OffsetFromStart + o.Offset;
          partChain.Split(position, o.Gap, split.SourceId, null);
        }
      }
    }

    /// <summary>
    /// Compares the stored plane split with the new one: added cut classes are split, removed ones
    /// deleted from matching chains, changed ones moved, then the new record replaces the old one.
    /// A missing or non-plane record throws.
    /// </summary>
    public void UpdateSplit(BarPlaneSplit newSplitData)
    {
      BarPlaneSplit barSplit = this.GetSplit(newSplitData.SourceId) as BarPlaneSplit ?? throw new InvalidOperationException("current split is not a BarPlaneSplit");
      BarPlaneSplit addedData = barSplit.GetAddedData(newSplitData);
      if (addedData.OffsetsAndGaps.Count > 0)
        this.SplitPrivate(addedData);
      BarPlaneSplit deletedData = barSplit.GetDeletedData(newSplitData);
      if (deletedData.OffsetsAndGaps.Count > 0)
      {
        foreach (KeyValuePair<CutClassData, OffsetAndGap> offsetsAndGap in deletedData.OffsetsAndGaps)
        {
          foreach (IBarPartChain partChain in this.PartChains)
          {
            if (offsetsAndGap.Key.Equals(partChain.CutClass))
              partChain.DeleteSplit(deletedData.SourceId);
          }
        }
      }
      BarPlaneSplit changedData = barSplit.GetChangedData(newSplitData);
      if (changedData.OffsetsAndGaps.Count > 0)
        this.UpdateChainSplits(changedData);
      this._Splits.Data[newSplitData.SourceId] = newSplitData;
      this._Splits.Changed = true;
    }

    /// <summary>
    /// Moves a split to a new base offset. For an axis split whose partner bar is gone, the split
    /// is deleted; cut classes the partner no longer has are reset through SetCut first.
    /// </summary>
    public void UpdateSplit(BarSplitSourceID id, Millimeter newOffsetFromStart, bool invertOffsets)
    {
      BarSplitData split = this.GetSplit(id);
      if (split == null)
        return;
      if (split is BarAxisSplit barAxisSplit)
      {
        IBar bar = this.Parent.GetBar(new BarID(id.Value));
        if (bar == null)
        {
          this.DeleteSplit(id);
          return;
        }
        CutClassList cutClasses = BarHelper.GetCutClasses(bar);
        BarCutParams barCutParams = null;
        foreach (KeyValuePair<CutClassData, PartCutParams> cutParam in barAxisSplit.CutParams)
        {
          if (!cutClasses.Contains(cutParam.Key))
          {
            barCutParams = barCutParams ?? new BarCutParams();
            barCutParams.SetParams(cutParam.Key, new PartCutParams());
          }
        }
        if (barCutParams != null)
          this.SetCut(bar, barCutParams);
      }
      // Nothing changes when the invert flag is equal and the offset differs by at most 1E-06 mm.
      if (split.InvertOffsets == invertOffsets && split.OffsetFromStart.UnsignedDifference(newOffsetFromStart).Value <= 1E-06)
        return;
      split.OffsetFromStart = newOffsetFromStart;
      split.InvertOffsets = invertOffsets;
      this.UpdateChainSplits(split);
      this._Splits.Changed = true;
    }

    /// <summary>
    /// Plane splits move each matching chain split by the base offset with its class offset and
    /// gap; axis splits use the base offset directly with a null gap. Other split types throw
    /// NotSupportedException.
    /// </summary>
    private void UpdateChainSplits(BarSplitData splitData)
    {
      switch (splitData)
      {
        case BarPlaneSplit _:
          BarPlaneSplit barPlaneSplit = (BarPlaneSplit) splitData;
          foreach (KeyValuePair<CutClassData, OffsetAndGap> offsetsAndGap in barPlaneSplit.OffsetsAndGaps)
          {
            foreach (IBarPartChain partChain in this.PartChains)
            {
              if (offsetsAndGap.Key.Equals(partChain.CutClass))
              {
                Millimeter position = splitData.InvertOffsets ? splitData.OffsetFromStart - offsetsAndGap.Value.Offset : splitData.OffsetFromStart + offsetsAndGap.Value.Offset;
                partChain.UpdateSplit(position, offsetsAndGap.Value.Gap, splitData.SourceId);
              }
            }
          }
          break;
        case BarAxisSplit _:
          BarAxisSplit barAxisSplit = (BarAxisSplit) splitData;
          foreach (KeyValuePair<CutClassData, PartCutParams> cutParam in barAxisSplit.CutParams)
          {
            foreach (IBarPartChain partChain in this.PartChains)
            {
              if (cutParam.Key.Equals(partChain.CutClass))
                partChain.UpdateSplit(barAxisSplit.OffsetFromStart, Millimeter.Null, barAxisSplit.SourceId);
            }
          }
          break;
        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// An unknown id is ignored; otherwise the split is removed from every chain of its cut classes
    /// and then from the records.
    /// </summary>
    public void DeleteSplit(BarSplitSourceID id)
    {
      BarSplitData split = this.GetSplit(id);
      if (split == null)
        return;
      foreach (CutClassData cutClass in split.GetCutClasses())
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (cutClass.Equals(partChain.CutClass))
            partChain.DeleteSplit(id);
        }
      }
      this._Splits.Data.Remove(id);
      this._Splits.Changed = true;
    }

    /// <summary>
    /// Ids are gathered first and removed after the loop, because a Dictionary cannot be modified
    /// while it is being enumerated.
    /// </summary>
    public void DeletePlaneSplits()
    {
      List<BarSplitSourceID> barSplitSourceIDList = new List<BarSplitSourceID>();
      foreach (KeyValuePair<BarSplitSourceID, BarSplitData> keyValuePair in this._Splits.Data)
      {
        if (keyValuePair.Value is BarPlaneSplit)
        {
          // Every chain is asked to delete the split, whatever its cut class.
          foreach (IBarPartChain partChain in this.PartChains)
            partChain.DeleteSplit(keyValuePair.Key);
          barSplitSourceIDList.Add(keyValuePair.Key);
        }
      }
      foreach (BarSplitSourceID key in barSplitSourceIDList)
        this._Splits.Data.Remove(key);
      this._Splits.Changed = true;
    }

    /// <summary>
    /// Bars without a panel thickness restriction are left unchanged. Otherwise the thickness
    /// follows the thickest neighbouring panel (or the definition default), and cut classes of
    /// chains whose panel-dependent segments changed are invalidated on all bars.
    /// </summary>
    public void UpdatePanelDependantChains(in IPanel panel)
    {
      if (!Definitions.BarDefinitionHelper.HasPanelThicknessRestriction(this.Definition))
        return;
      this.PanelThickness = this.Parent.GetMaxPanelThickness(this.Route, GlassAlignment.BOTH) ?? this.Definition.DefaultPanelThickness;
      CutClassList toInvalidate = new CutClassList();
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (partChain.Definition is BarPartDefinitionPanelDependantOccurence && partChain.UpdatePanelDependantSegments(panel))
          toInvalidate.Add(partChain.CutClass);
      }
      foreach (IBar bar in this.Parent.Bars)
        bar.InvalidateCut(this, toInvalidate);
      this.UpdateLocalTransformation();
    }

    /// <summary>
    /// With no list given, creates chains for every reference that has no chain with the same id
    /// yet (horizontal bars only where a neighbour surface exists); each new chain starts with one
    /// segment and gets its stored splits restored.
    /// </summary>
    private void CreatePartChains(
      IReadOnlyCollection<IBarPartDefinitionConstReference> partsToCreate = null)
    {
      if (partsToCreate == null)
      {
        List<IBarPartDefinitionConstReference> partDefinitionConstReferenceList = new List<IBarPartDefinitionConstReference>();
        foreach (IBarPartDefinitionConstReference constRef in this.Definition.GetConstPartReferences(this.PanelThickness, this._Variant))
        {
          IBarPartDefinitionConstReference p = constRef;
          if (!this._PartChains.Any<IBarPartChain>(c => c.Definition.Id == p.Id) && (this.Definition.Type != BarDefinitionType.Horizontal || this.HasNeighbourSurface(constRef.Alignment)))
            partDefinitionConstReferenceList.Add(constRef);
        }
        partsToCreate = partDefinitionConstReferenceList;
      }
      foreach (IBarPartDefinitionConstReference constRef in (IEnumerable<IBarPartDefinitionConstReference>) partsToCreate)
      {
        BarPartChainImpl barPartChainImpl = new BarPartChainImpl(ModelFactory.Create(constRef, this, null) as IBarPartSegment);
        this._PartChains.Add(barPartChainImpl);
        // A null axis map makes RestoreBarPartSplits look axes up through the parent.
        List<BarPartSplit> barPartSplitList = this.RestoreBarPartSplits(constRef.VariableOccurence, null);
        if (barPartSplitList != null)
        {
          foreach (BarPartSplit barPartSplit in barPartSplitList)
            barPartChainImpl.Split(barPartSplit.Position, barPartSplit.Gap, barPartSplit.SourceId, barPartSplit.CutParams);
        }
      }
    }

    /// <summary>
    /// BOTH, UNDEFINED or an axis without alignment always count as having a surface. Otherwise
    /// glass LEFT needs a Right-aligned axis and glass RIGHT a Left-aligned one; any other glass
    /// alignment throws.
    /// </summary>
    private bool HasNeighbourSurface(GlassAlignment al)
    {
      if (al == GlassAlignment.BOTH || al == GlassAlignment.UNDEFINED || this.Route.Alignment == AxisAlignment.None)
        return true;
      switch (al)
      {
        case GlassAlignment.LEFT:
          return this.Route.Alignment == AxisAlignment.Right;
        case GlassAlignment.RIGHT:
          return this.Route.Alignment == AxisAlignment.Left;
        default:
          throw new ArgumentException("unknown glass alignment");
      }
    }

    private void DeletePartChains(IReadOnlyCollection<IBarPartChain> chainsToDelete)
    {
      foreach (IBarPartChain barPartChain in (IEnumerable<IBarPartChain>) chainsToDelete)
      {
        // The segment list is copied because Remove takes each segment out of its chain while the
        // loop runs.
        foreach (IBarPartSegment part in barPartChain.Segments.ToList<IBarPartSegment>())
          this.Remove(part);
        this._PartChains.Remove(barPartChain);
      }
    }

    /// <summary>
    /// Rebuilds one chain's splits from the bar-level records for the chain's panel side and cut
    /// class. Returns null when there are no records; otherwise a list, which may be empty.
    /// </summary>
    private List<BarPartSplit> RestoreBarPartSplits(
      IBarPartDefinitionVariableReference variablePartRef,
      IDictionary<BarID, Axis> initialDynamicAxis)
    {
      if (this._Splits.Data.Count <= 0)
        return null;
      List<BarPartSplit> barPartSplits = null;
      CutClassData key = new CutClassData(variablePartRef.PanelSide, variablePartRef.PartDefinition.CutClass);
      foreach (BarSplitData barSplitData in (IEnumerable<BarSplitData>) this.GetSplits())
      {
        barPartSplits = barPartSplits ?? new List<BarPartSplit>();
        // Plane splits place the chain split at the base offset plus or minus the class offset,
        // with the class gap.
        if (barSplitData is BarPlaneSplit barPlaneSplit && barPlaneSplit.OffsetsAndGaps.TryGetValue(key, out OffsetAndGap o))
        {
          Millimeter position = barSplitData.InvertOffsets ? barSplitData.OffsetFromStart - o.Offset : barSplitData.OffsetFromStart + o.Offset;
          barPartSplits.Add(new BarPartSplit(position, o.Gap, barSplitData.SourceId, null));
        }
        else if (barSplitData is BarAxisSplit barAxisSplit && barAxisSplit.CutParams.TryGetValue(key, out PartCutParams p))
        {
          Axis axis1 = null;
          Axis axis2 = null;
          // Without an initial axis map both axes are found through the parent by split source id;
          // with one, they are taken from the map by bar id.
          if (initialDynamicAxis == null)
          {
            axis2 = this.Parent.FindAxis(barSplitData.SourceId);
            axis1 = this.Parent.FindAxis(new BarSplitSourceID(this.Id.Value));
          }
          else
          {
            if (initialDynamicAxis != null)
              initialDynamicAxis.TryGetValue(this.Id, out axis1);
            if (initialDynamicAxis != null)
              initialDynamicAxis.TryGetValue(new BarID(barSplitData.SourceId.Value), out axis2);
          }
          // An axis split applies only when both axes are known and their T-join alignment equals
          // this part's alignment; it has no gap and carries the cut parameters.
          if (axis1 != null && axis2 != null && Axis.GetTJoinV_Aligment(axis1, axis2) == this.Definition.GetAlignment(variablePartRef))
            barPartSplits.Add(new BarPartSplit(barSplitData.OffsetFromStart, Millimeter.Null, barSplitData.SourceId, p));
        }
      }
      return barPartSplits;
    }

    /// <summary>
    /// A non-null id makes the bar Managed and a null id Dynamic before the route is refreshed;
    /// horizontal bars then drop chains without a neighbour surface, and missing chains are
    /// created.
    /// </summary>
    public void SetAxis(AxisID newId)
    {
      this.AxisId = newId;
      this.Status = (object) this.AxisId != null ? BarStatus.Managed : BarStatus.Dynamic;
      this.UpdateRoute(false);
      if (this.Definition.Type == BarDefinitionType.Horizontal)
      {
        List<IBarPartChain> chainsToDelete = new List<IBarPartChain>();
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (!this.HasNeighbourSurface(partChain.Definition.Alignment))
            chainsToDelete.Add(partChain);
        }
        this.DeletePartChains(chainsToDelete);
      }
      this.CreatePartChains();
    }

    /// <summary>
    /// Strips cut classes the bar no longer has from every split record and drops records left with
    /// no data.
    /// </summary>
    private void RemoveInactiveSplits()
    {
      if (this._Splits.Data.Count <= 0)
        return;
      List<BarSplitSourceID> barSplitSourceIDList = new List<BarSplitSourceID>();
      CutClassList cutClasses = BarHelper.GetCutClasses(this);
      foreach (BarSplitData barSplitData in (IEnumerable<BarSplitData>) this.GetSplits())
      {
        foreach (CutClassData cutClass in barSplitData.GetCutClasses())
        {
          if (!cutClasses.Contains(cutClass))
          {
            barSplitData.Remove(cutClass);
            this._Splits.Changed = true;
            if (barSplitData.DataCount <= 0)
              barSplitSourceIDList.Add(barSplitData.SourceId);
          }
        }
      }
      foreach (BarSplitSourceID key in barSplitSourceIDList)
        this._Splits.Data.Remove(key);
    }

    /// <summary>
    /// Removes the cut plane only from chains that currently carry it.
    /// </summary>
    public void ClearCutPlane(CutPlaneID id)
    {
      foreach (IBarPartChain partChain in this.PartChains)
      {
        if (partChain.GetCutPlane(id) != null)
          partChain.RemoveMachinings(id);
      }
    }

    public void SetCutPlane(ICutPlaneTool tool, List<BarCutPlaneData> cutPlaneData) => this.SetCutPlane(tool.Id, cutPlaneData);

    /// <summary>
    /// Chains whose cut class had data on this plane but is absent from the new data lose the
    /// plane; then every chain of each listed cut class gets the new offset and end/start flag. A
    /// null list throws.
    /// </summary>
    private void SetCutPlane(CutPlaneID planeId, List<BarCutPlaneData> cutPlaneData)
    {
      if (cutPlaneData == null)
        throw new Exception("no cutPlaneData");
      List<BarCutPlaneData> cutPlane1 = this.GetCutPlane(planeId);
      if (cutPlane1 != null)
      {
        foreach (BarCutPlaneData data in cutPlane1)
        {
          if (cutPlaneData.Find(pd => pd.CutClass.Equals(data.CutClass)) == null)
          {
            foreach (IBarPartChain partChain in this.PartChains)
            {
              if (partChain.CutClass.Equals(data.CutClass))
                partChain.RemoveMachinings(planeId);
            }
          }
        }
      }
      foreach (BarCutPlaneData cutPlaneDatum in cutPlaneData)
      {
        foreach (IBarPartChain partChain in this.PartChains)
        {
          if (partChain.CutClass.Equals(cutPlaneDatum.CutClass))
            partChain.SetCutPlane(planeId, cutPlaneDatum.Offset, cutPlaneDatum.OnEndOrStart);
        }
      }
    }

    /// <summary>
    /// Returns one entry per cut class, taken from the first chain of that class carrying the
    /// plane, or null when no chain has it.
    /// </summary>
    public List<BarCutPlaneData> GetCutPlane(CutPlaneID planeId)
    {
      List<BarCutPlaneData> cutPlaneDataList = null;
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
            if (cutPlaneData.CutClass.Equals(cutClass))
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

    /// <summary>
    /// Without a partner, all partner bars and all plane cuts are captured; with one, only that bar
    /// and no plane cuts. Plane splits are always included.
    /// </summary>
    public BarMachiningParameters GetMachiningParameters(IBar partnerBar = null)
    {
      ISet<IBar> partnerBars = partnerBar == null ? this.GetPartnerBars() : new HashSet<IBar>() { partnerBar };
      Dictionary<BarID, BarCutParams> cutParams = this.GetCutParams(partnerBars);
      Dictionary<BarID, BarNotchParameters> notches = this.GetNotchParams(partnerBars);
      Dictionary<BarID, BarLatchParameters> latches = this.GetLatchParams(partnerBars);
      Dictionary<CutPlaneID, List<BarCutPlaneData>> planeCuts = partnerBar == null ? this.GetPlaneCutParams() : new Dictionary<CutPlaneID, List<BarCutPlaneData>>();
      List<BarPlaneSplit> list = this.GetSplits().OfType<BarPlaneSplit>().ToList<BarPlaneSplit>();
      return new BarMachiningParameters(cutParams, notches, latches, planeCuts, list);
    }

    private Dictionary<BarID, BarCutParams> GetCutParams(ISet<IBar> partnerBars)
    {
      Dictionary<BarID, BarCutParams> cutParams = new Dictionary<BarID, BarCutParams>();
      foreach (IBar partnerBar in (IEnumerable<IBar>) partnerBars)
      {
        BarCutParams barCutParams = BarHelper.GetCutParams(this, partnerBar);
        if (barCutParams != null)
          cutParams.Add(partnerBar.Id, barCutParams);
      }
      return cutParams;
    }

    private Dictionary<BarID, BarNotchParameters> GetNotchParams(ISet<IBar> partnerBars)
    {
      Dictionary<BarID, BarNotchParameters> notchParams = new Dictionary<BarID, BarNotchParameters>();
      foreach (IBar partnerBar in (IEnumerable<IBar>) partnerBars)
      {
        BarNotchParameters notch = this.GetNotch(partnerBar);
        if (notch != null)
          notchParams.Add(partnerBar.Id, notch);
      }
      return notchParams;
    }

    private Dictionary<BarID, BarLatchParameters> GetLatchParams(
      ISet<IBar> partnerBars)
    {
      Dictionary<BarID, BarLatchParameters> latchParams = new Dictionary<BarID, BarLatchParameters>();
      foreach (IBar partnerBar in (IEnumerable<IBar>) partnerBars)
      {
        BarLatchParameters latch = this.GetLatch(partnerBar);
        if (latch != null)
          latchParams.Add(partnerBar.Id, latch);
      }
      return latchParams;
    }

    /// <summary>
    /// First collects bars named as partner by this bar's machinings, then adds connected bars
    /// whose own machinings refer back to this bar.
    /// </summary>
    public ISet<IBar> GetPartnerBars()
    {
      HashSet<IBar> partnerBars = new HashSet<IBar>();
      foreach (IBarPartSegment barPartSegment in BarHelper.Segments(this))
      {
        foreach (IMachining machining in barPartSegment.GetMachinings())
        {
          if (machining.PartnerObjectId is BarID partnerObjectId)
          {
            IBar bar = this.Parent.GetBar(partnerObjectId);
            if (bar != null)
              partnerBars.Add(bar);
          }
        }
      }
      foreach (IBar bar1 in this.Parent.Bars)
      {
        // Only bars whose route actually joins this route are scanned, which keeps the reverse
        // search to neighbours.
        if (bar1 != this && !partnerBars.Contains(bar1) && Axis.GetConnectionType(this.Route, bar1.Route) != AxisJoinType.None)
        {
          foreach (IBarPartSegment barPartSegment in BarHelper.Segments(bar1))
          {
            if (barPartSegment.GetMachinings().Any<IMachining>(m => m.PartnerObjectId == this.Id))
            {
              partnerBars.Add(bar1);
              break;
            }
          }
        }
      }
      return partnerBars;
    }

    /// <summary>
    /// Groups plane cuts by plane id, keeping the first entry seen for each cut class.
    /// </summary>
    private Dictionary<CutPlaneID, List<BarCutPlaneData>> GetPlaneCutParams()
    {
      Dictionary<CutPlaneID, List<BarCutPlaneData>> planeCutParams = new Dictionary<CutPlaneID, List<BarCutPlaneData>>();
      foreach (IBarPartSegment barPartSegment in BarHelper.Segments(this))
      {
        foreach (IPartPlaneCut partPlaneCut in barPartSegment.GetMachinings<IPartPlaneCut>())
        {
          List<BarCutPlaneData> barCutPlaneDataList;
          if (!planeCutParams.TryGetValue(partPlaneCut.CutPlaneID, out barCutPlaneDataList))
          {
            barCutPlaneDataList = new List<BarCutPlaneData>();
            planeCutParams.Add(partPlaneCut.CutPlaneID, barCutPlaneDataList);
          }
          CutClassData cutClass = barPartSegment.DefinitionOccurence.CutClass;
          if (barCutPlaneDataList.All<BarCutPlaneData>(data => data.CutClass != cutClass))
            barCutPlaneDataList.Add(new BarCutPlaneData(cutClass, partPlaneCut.Offset, partPlaneCut.CutOnEndOrStart));
        }
      }
      return planeCutParams;
    }

    /// <summary>
    /// True when any panel-dependent segment's panel thickness differs from a neighbouring panel
    /// along its route on the chain's side.
    /// </summary>
    public bool HasOpenSealingGap()
    {
      foreach (IBarPartChain part in this._PartChains)
      {
        foreach (IBarPartSegment segment in part.Segments)
        {
          if (segment is IPanelDependantBarPartSegment barPartSegment)
          {
            foreach (IPanel neighbourPanel in this.Parent.GetNeighbourPanels(segment.Route, part.Alignment))
            {
              if (neighbourPanel.Definition.Thickness != barPartSegment.PanelThickness)
                return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Linear search over all chains; null when no segment has the id.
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
      return null;
    }

    /// <summary>
    /// Computes the profile matrix from the given offsets and rotation; an identity result clears
    /// the stored parameters, so a later UpdateProfileTransformation resets to identity.
    /// </summary>
    public void SetTransformation(
      AxisTransformOrientation orientation,
      Millimeter planarOffset,
      Millimeter alignmentNormalOffset,
      Radian rotation,
      BarRotationAlignment rotationAlignment)
    {
      GlassAlignment alignment = ModelRequester.GetAlignment(this, orientation);
      Matrix2D profileTransformation = ModelRequester.GetProfileTransformation(this, alignment, planarOffset, alignmentNormalOffset, rotation);
      if (profileTransformation == Matrix2D.Identity)
        this.ProfileTransformationParams = null;
      else
        this.ProfileTransformationParams = new BarTransformationParameters(alignment, planarOffset, alignmentNormalOffset, rotation, rotationAlignment);
      this.ProfileTransformation = profileTransformation;
      this.UpdateLocalTransformation();
    }

    public BarTransformationParameters GetTransformation() => this.ProfileTransformationParams;

    public Matrix2D RouteTransformation => this.ProfileTransformation;

    /// <summary>
    /// Recomputes the profile matrix from the stored parameters after the route changes, since the
    /// result depends on the bar geometry.
    /// </summary>
    private void UpdateProfileTransformation()
    {
      if (this.ProfileTransformationParams == null)
      {
        this.ProfileTransformation = Matrix2D.Identity;
      }
      else
      {
        Matrix2D profileTransformation = ModelRequester.GetProfileTransformation(this, this.ProfileTransformationParams.Alignment, this.ProfileTransformationParams.PlanarOffset, this.ProfileTransformationParams.NormalOffset, this.ProfileTransformationParams.Rotation);
        if (profileTransformation == null)
          return;
        this.ProfileTransformation = profileTransformation;
      }
    }

    /// <summary>
    /// Before the platform object is connected the name is only cached; the property is created
    /// lazily once a platform object exists.
    /// </summary>
    public string SourceLibName
    {
      get => this._SourceLibName;
      set
      {
        if (this._SourceLibName == value)
          return;
        this._SourceLibName = value;
        if (this._SourceLibNameProp == null)
          this._SourceLibNameProp = ((IPlatformObject) this.PlatformObject)?.InitPropStr("SourceLibName");
        if (this._SourceLibNameProp == null)
          return;
        this._SourceLibNameProp.Value = this._SourceLibName;
      }
    }

    /// <summary>
    /// The date is stored as DateTime.ToString() text and read back with DateTime.TryParse in
    /// ConnectPlatformObject.
    /// </summary>
    public DateTime SourceLibDate
    {
      get => this._SourceLibDate;
      set
      {
        if (this._SourceLibDate == value)
          return;
        this._SourceLibDate = value;
        if (this._SourceLibDateProp == null)
          this._SourceLibDateProp = ((IPlatformObject) this.PlatformObject)?.InitPropStr("SourceLibLastChangeDate");
        if (this._SourceLibDateProp == null)
          return;
        this._SourceLibDateProp.Value = this._SourceLibDate.ToString();
      }
    }

    /// <summary>
    /// The explicit interface member forwards to the public method with the same in-argument.
    /// </summary>
    void IBar.UpdatePanelDependantChains(in IPanel panel) => this.UpdatePanelDependantChains(in panel);
  }
}
