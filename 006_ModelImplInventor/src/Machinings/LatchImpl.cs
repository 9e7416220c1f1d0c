/*
 * Adds latch machining to a bar segment by extruding cut profiles between two work planes in an
 * Inventor part. CalculationParams captures the geometry inputs taken from the latch segment and
 * the notch bar. Generate stores those inputs in the feature's gen data as a versioned binary
 * record. Create(owner, gen) reads that record back to rebuild the latch. GeometryValid compares a
 * freshly computed record with the stored one, so any change in the inputs marks the geometry
 * stale.
 */
using Inventor;

using Model.Impl.Inventor.Helpers;

using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ILatch=PRIBEREN.Model.Machinings.ILatch;

using Axis=PRIBEREN.Model.Axis;
using AxisPointType=PRIBEREN.Model.AxisPointType;

namespace Model.Impl.Inventor.Machinings
{
  internal class LatchImpl : Machining, ILatch
  {
    /// <summary>
    /// Snapshot of every input that shapes the latch feature. Two snapshots compare equal only when
    /// all fields and the contour sequence match exactly.
    /// </summary>
    private class CalculationParams : IBinaryDataObject
    {
      public string TypeId => "PLAP";

      private List<LatchContourParams> _Contours = new List<LatchContourParams>();

      /// <summary>
      /// Starts as identity, so records older than version 2, which lack this matrix, keep the
      /// identity transform.
      /// </summary>
      public Matrix3D BarDefGroupMtx { get; private set; } = Matrix3D.Identity;

      public CalculationParams()
      {
      }

      /// <summary>
      /// The notch bar is looked up in the latch bar's parent by id, and its route serves as the
      /// notch axis.
      /// </summary>
      internal CalculationParams(List<LatchContourParams> contours, IBarPartSegment latchPart, BarID notchBarId)
      {
        _Contours = contours;

        NotchBarId = notchBarId;

        var notchBar = latchPart.Bar.Parent?.GetBar(notchBarId);
        var notchAxis = notchBar.Route;

        LatchBasePoint = latchPart.Route.GetConnectionVertex(notchAxis);
        LatchAxNorm = latchPart.Route.Normal;
        LatchAxDir = latchPart.Route.Direction;

        NotchAxNorm = notchAxis.Normal;
        NotchAxDir = notchAxis.Direction;

        // Invalid if neither end of the latch route lies on the notch axis.
        LatchDir = GetLatchDir(latchPart.Route, notchAxis);

        var (latchWidMillimeter, notchWidMillimeter) = latchPart.Bar.GetChainOf(latchPart).GetSegmentGaps(latchPart);

        // Half the width difference, converted to centimetres. For example, gaps of 60 mm and 40
        // mm give (6 - 4) / 2 = 1. A route length of 10 then gives LatchLen = (10 - 1) / 2 = 4.5.
        double axisGap = (latchWidMillimeter.ToCentimeter().Value - notchWidMillimeter.ToCentimeter().Value) / 2;
        LatchLen = (latchPart.Route.Length - axisGap) / 2;

        // The segment's 2D local transformation is lifted to 3D with a Z axis of (0,0,1), combined
        // with the route's coordinate system and then inverted, giving OwnerPartMtx.
        Matrix2D inMtx = latchPart.GetLocalTransformation();
        Matrix3D transform = new Matrix3D(inMtx.Origin, inMtx.XAxis, inMtx.YAxis, new Vector3D(0,0 , 1));

        transform.Transform(latchPart.Route.GetCoordinateSystem());
        transform.Invert();

        OwnerPartMtx = transform;
        // The bar group transformation, conjugated by the notch axis coordinate system.
        BarDefGroupMtx = notchAxis.GetCoordinateSystem() * BarHelper.GetGroupTransformation(notchBar) * notchAxis.GetCoordinateSystem().Inverted();
      }

      internal BarID NotchBarId { get; private set; }
      internal IReadOnlyCollection<LatchContourParams> Contours
      {
        get => _Contours;
        // Copies the incoming sequence, so later changes to the caller's collection do not reach
        // this snapshot.
        set => _Contours = value.ToList();
      }
      internal Point3D LatchBasePoint { get; private set; }
      internal UnitVector3D LatchDir { get; private set; }
      internal double LatchLen { get; private set; }
      internal UnitVector3D LatchAxNorm { get; private set; }
      internal UnitVector3D LatchAxDir { get; private set; }
      internal UnitVector3D NotchAxNorm { get; private set; }
      internal UnitVector3D NotchAxDir { get; private set; }
      public Matrix3D OwnerPartMtx { get; private set; }

      /// <summary>
      /// Unit vector from the latch route end that lies on the notch axis toward the other end. The
      /// start point is checked first.
      /// </summary>
      private static UnitVector3D GetLatchDir(Axis latchAxis, Axis notchAxis)
      {
        Point3D commonPoint;
        if (notchAxis.ContainsPoint(latchAxis.Start))
          commonPoint = latchAxis.Start;
        else if (notchAxis.ContainsPoint(latchAxis.End))
          commonPoint = latchAxis.End;
        else
          return UnitVector3D.Invalid;

        Point3D otherPoint =  (commonPoint == latchAxis.Start ? latchAxis.End : latchAxis.Start);
        return commonPoint.VectorTo(otherPoint).AsUnitVector();
      }

      /// <summary>
      /// Field order here must match InitFrom exactly for the current version. Each contour is
      /// written as its active flag followed by its raw gap value.
      /// </summary>
      public byte[] ToBytes()
      {
        var ms = new MemoryStream();
        var writer = new BinaryWriter(ms);

        writer.Write(TypeId);
        writer.Write(version);

        BinaryDataFactory.Write(writer, NotchBarId);

        BinaryDataFactory.Write(writer, LatchBasePoint);
        BinaryDataFactory.Write(writer, LatchDir);
        writer.Write(LatchLen);

        BinaryDataFactory.Write(writer, LatchAxNorm);
        BinaryDataFactory.Write(writer, LatchAxDir);

        BinaryDataFactory.Write(writer, NotchAxNorm);
        BinaryDataFactory.Write(writer, NotchAxDir);

        BinaryDataFactory.Write(writer, OwnerPartMtx);
        BinaryDataFactory.Write(writer, BarDefGroupMtx);

        writer.Write(Contours.Count);

        foreach (LatchContourParams contourParams in Contours)
        {
          writer.Write(contourParams.IsActive);
          writer.Write(contourParams.AxisGapLatch.Value);
        }
        return ms.ToArray();
      }

      public void InitFrom(byte[] bytes)
      {
        if (bytes == null || bytes.Length == 0)
          throw new Exception("bytes == null || bytes.Length == 0");

        var reader = new BinaryReader(new MemoryStream(bytes));
        if (reader == null)
          throw new Exception("reader is null");

        if (reader.ReadString() != TypeId)
          throw new Exception("Wrong type");

        // Only versions newer than the current one are rejected. Older records are read with the
        // fallbacks below.
        int verId = reader.ReadInt32();
        if (verId > version)
          throw new Exception("Wrong version");

        NotchBarId = BinaryDataFactory.ReadBarID(reader);

        // Records before version 4 store one shared gap right after the bar id. Every contour then
        // uses that gap.
        Millimeter genAxisGap = Millimeter.Null;
        if (verId < 4)
          genAxisGap = new Millimeter(reader.ReadDouble());

        LatchBasePoint = BinaryDataFactory.ReadPoint3D(reader);
        LatchDir = BinaryDataFactory.ReadUnitVector3D(reader);
        LatchLen = reader.ReadDouble();

        LatchAxNorm = BinaryDataFactory.ReadUnitVector3D(reader);
        LatchAxDir = BinaryDataFactory.ReadUnitVector3D(reader);

        NotchAxNorm = BinaryDataFactory.ReadUnitVector3D(reader);
        NotchAxDir = BinaryDataFactory.ReadUnitVector3D(reader);

        OwnerPartMtx = BinaryDataFactory.ReadMatrix3D(reader);

        // Older records have no group matrix and keep their current value.
        if (verId >= 2)
          BarDefGroupMtx = BinaryDataFactory.ReadMatrix3D(reader);

        _Contours.Clear();

        // Version 3 and later store a contour list. Version 4 adds a gap for each contour.
        if (verId >= 3)
        {
          int count = reader.ReadInt32();
          for (int i = 0; i < count; i++)
          {
            bool active = reader.ReadBoolean();
            Millimeter axisGap =
              verId >= 4
              ? new Millimeter(reader.ReadDouble())
              : genAxisGap;
            _Contours.Add(new LatchContourParams(active, axisGap));
          }
        }
        else
        {
          // Records before version 3 become a single active contour that uses the shared gap.
          _Contours.Add(new LatchContourParams(active: true, genAxisGap));
        }
      }

      public override bool Equals(object obj)
      {
        if (!(obj is CalculationParams p))
          return false;

        if (NotchBarId != p.NotchBarId)
          return false;
        if (LatchBasePoint != p.LatchBasePoint)
          return false;
        if (LatchDir != p.LatchDir)
          return false;
        if (LatchLen != p.LatchLen)
          return false;
        if (LatchAxNorm != p.LatchAxNorm)
          return false;
        if (LatchAxDir != p.LatchAxDir)
          return false;
        if (NotchAxNorm != p.NotchAxNorm)
          return false;
        if (NotchAxDir != p.NotchAxDir)
          return false;

        if (OwnerPartMtx != p.OwnerPartMtx)
          return false;
        if (BarDefGroupMtx != p.BarDefGroupMtx)
          return false;

        if (!Contours.SequenceEqual(p.Contours))
          return false;

        return true;
      }

      /// <summary>
      /// Two nulls are equal. A null and a non-null value are never equal.
      /// </summary>
      public static bool operator == (CalculationParams p1, CalculationParams p2)
      {
        if (p1 is not null)
          return p1.Equals(p2);
        return p2 is null;
      }

      public static bool operator != (CalculationParams p1, CalculationParams p2) => !(p1 == p2);

      /// <summary>
      /// Hashes only the notch bar id. This stays consistent with Equals, because equal snapshots
      /// share that id.
      /// </summary>
      public override int GetHashCode() => NotchBarId.GetHashCode();
    }

    /// <summary>
    /// Snapshot used for the last generation, or read from gen data. It is null until then.
    /// </summary>
    private CalculationParams _AppliedParams;

    private List<LatchContourParams> _Contours = null;

    /// <summary>
    /// Replaces the contours with those that the parameters hold for this owner's chain definition.
    /// </summary>
    public void Update(CutClassLatchParameters latchParameters) => _Contours = latchParameters.GetContours(Owner.Chain.Definition.Id);

    internal static ILatch Create(SimpleBarPartSegmentImpl owner, CutClassLatchParameters latchParameters, IBar notchBar)
    {
      return new LatchImpl(owner, latchParameters.GetContours(owner.Chain.Definition.Id), notchBar.Id);
    }

    /// <summary>
    /// Returns null when the gen data holds no record or the record has no notch bar id. Otherwise
    /// the read record becomes the applied snapshot.
    /// </summary>
    internal static ILatch Create(SimpleBarPartSegmentImpl owner, IGenData gen)
    {
      var parameters = BinaryDataFactory.ReadObject<CalculationParams>(gen, Machining.AppliedParams);
      if (parameters?.NotchBarId == null)
        return null;

      return new LatchImpl(owner, parameters.Contours.ToList(), parameters.NotchBarId)
      {
        _AppliedParams = parameters
      };
    }

    private LatchImpl(SimpleBarPartSegmentImpl owner, List<LatchContourParams> contours, BarID notchBarId) : base(owner, notchBarId, genDependency: true)
    {
      NotchBarId = notchBarId;
      _Contours = contours;
    }

    /// <summary>
    /// The clone gets its own copy of the contour list but no applied snapshot, so it reports
    /// invalid geometry until generated.
    /// </summary>
    public override IMachining Clone(IPart newOwner)
    {
      return new LatchImpl(newOwner as SimpleBarPartSegmentImpl, _Contours.ToList(), NotchBarId);
    }

    public override bool EqualsTo(IMachining machining)
    {
      return
        machining is ILatch latch &&
        _Contours.SequenceEqual(latch.Contours) &&
        NotchBarId == latch.NotchBarId;
    }

    public new SimpleBarPartSegmentImpl Owner => base.Owner as SimpleBarPartSegmentImpl;

    /// <summary>
    /// Invalid whenever the current inputs differ from the applied snapshot, including when there
    /// is no snapshot yet.
    /// </summary>
    public override bool GeometryValid
    {
      get
      {
        CalculationParams pars = new CalculationParams(_Contours, Owner, NotchBarId);

        if (pars != _AppliedParams)
          return false;

        return true;
      }
    }

    public IReadOnlyList<LatchContourParams> Contours => _Contours;
    public BarID NotchBarId { get; }

    public override AxisPointType Position
    {
      get
      {
        // Ungenerated latches, and latches whose notch bar or route is missing, report Default.
        if (_AppliedParams == null)
          return AxisPointType.Default;

        var notchBar = Owner.Bar.Parent.GetBar(NotchBarId);
        if (notchBar != null && Owner.Route != null)
          return Owner.Route.GetConnectionVertexType(notchBar.Route);

        return AxisPointType.Default;
      }
    }

    /// <summary>
    /// Returns true without work if already generated. Returns false if the owner body is invalid
    /// or the definition has no notch contours.
    /// </summary>
    public override bool Generate()
    {
      if (IsGenerated)
        return true;

      if (!Owner.IsBodyValid)
        return false;

      var notchContours = Owner?.Definition?.NotchContours;
      if (notchContours == null)
        return false;

      _AppliedParams = new CalculationParams(_Contours, Owner, NotchBarId);

      List<MaterialProfiles> resultVertices = new List<MaterialProfiles>();
      MaterialProfile barProfile = Owner.GetMaterialProfile();

      // Adds exactly one entry per contour, using null for inactive contours and empty
      // intersections. This keeps entries index-aligned with Contours for CreateFeature.
      for (int i = 0; i < _Contours.Count; i++)
      {
        if (_Contours[i].IsActive)
        {
          var intersection = NotchCalculator.Intersection(barProfile, Owner.GetNotchContour(i));
          if (intersection != null && intersection.Count > 0)
          {
            resultVertices.Add(intersection);
          }
          else
          {
            resultVertices.Add(null);
          }
        }
        else
          resultVertices.Add(null);
      }

      // Zero only when there are no contours at all.
      if (resultVertices.Count == 0)
        return false;

      // The snapshot is persisted only if a feature was created. The method still returns true
      // either way.
      ClientFeature = CreateFeature(ComponentDefinition, resultVertices, _AppliedParams);
      if (ClientFeature != null)
        BinaryDataFactory.WriteObject(ClientFeature.GetGenData(true), AppliedParams, _AppliedParams);

      return true;
    }

    /// <summary>
    /// Each active, non-empty profile is sketched on a plane set 1000 back from the base point,
    /// against LatchDir. It is then joined by an extrusion between two planes.
    /// </summary>
    private static ClientFeature CreateFeature(PartComponentDefinition compDef, List<MaterialProfiles> latchProfiles, CalculationParams calcParams)
    {
      Matrix3D ownerPartMtx = calcParams.OwnerPartMtx;
      var latchAxNorm = calcParams.LatchAxNorm;

      WorkPlane workPlaneLatch = compDef.WorkPlanes.CreatePlane(calcParams.LatchBasePoint.Moved(calcParams.LatchDir * -1000), calcParams.LatchAxDir.VectorProduct(latchAxNorm), latchAxNorm, ownerPartMtx, true);
      // Perpendicular to the notch axis in its own plane, flipped if needed so it points to the
      // same side as LatchDir.
      var notchStartForLatchSide = calcParams.NotchAxDir.VectorProduct(calcParams.NotchAxNorm);
      if (notchStartForLatchSide.ScalarProduct(calcParams.LatchDir) < 0)
        notchStartForLatchSide.Negate();

      List<ExtrudeFeature> resList = new List<ExtrudeFeature>();
      int idx = 0;
      foreach (var vertices in latchProfiles)
      {
        // idx follows the position in latchProfiles, which matches the contour order.
        LatchContourParams of = calcParams.Contours.ElementAt(idx);
        if (of.IsActive && vertices != null && vertices.Count > 0)
        {
          // Start plane of the extrusion, LatchLen along LatchDir from the base point.
          var plane2global = compDef.WorkPlanes.CreatePlane(calcParams.LatchBasePoint.Moved(calcParams.LatchDir * calcParams.LatchLen), calcParams.LatchAxDir.VectorProduct(latchAxNorm), latchAxNorm, ownerPartMtx, true);
          var sketch = compDef.Sketches.Add(workPlaneLatch, false);
          sketch.Visible = false;
          sketch.DeferUpdates = true;
          var lines = sketch.SketchLines;
          var arcs = sketch.SketchArcs;

          SketchBlockHelper.ImportProfiles(lines, arcs, vertices);

          Profile profile = sketch.Profiles.AddForSolid(true);
          // End plane, offset from the base point by this contour's gap along the latch side. It
          // is oriented by the notch axes under the group matrix transformed by OwnerPartMtx.
          WorkPlane workPlaneNotch = compDef.WorkPlanes.CreatePlane(calcParams.LatchBasePoint.Moved(notchStartForLatchSide * of.AxisGapLatch.ToCentimeter().Value), 
              calcParams.NotchAxDir, calcParams.NotchAxNorm, calcParams.BarDefGroupMtx.Transformed(ownerPartMtx), true);

          var extrDef = compDef.Features.ExtrudeFeatures.CreateExtrudeDefinition(profile, PartFeatureOperationEnum.kJoinOperation);
          extrDef.SetFromToExtent(plane2global, true, workPlaneNotch, true);
          var extrFeat = compDef.Features.ExtrudeFeatures.Add(extrDef);
          resList.Add(extrFeat);
        }
        ++idx;
      }
      return LatchFeature.Factory.Create(resList);
    }
    /// <summary>
    /// Current record version. ToBytes writes it, and InitFrom rejects anything above it.
    /// </summary>
    private static int version = 4;
  }
}
