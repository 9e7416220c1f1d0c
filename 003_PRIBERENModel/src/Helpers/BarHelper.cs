/*
 * Extension and static helpers that read and adjust bars: checking definitions, cut classes, cut
 * parameters, trim gaps and item numbers, moving between segment, bar and element coordinate
 * systems, and copying machinings between paired bars. Cut classes and cut parameters are
 * collected per part chain. The coordinate helpers build 3D matrices from 2D profile
 * transformations by adding a unit Z axis. The item-number methods change definitions in place
 * through BarPartDefinition and then refresh the affected segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Helpers
{
    public static class BarHelper
    {
        public static void UpdateStatus(this IBar bar, BarStatus barStatus)
        {
            // Only the concrete BarImpl type holds a settable status, so any other IBar
            // implementation throws.
            if (bar is BarImpl barImpl)
            {
                barImpl.Status = barStatus;
            }
            else
            {
                throw new System.Exception("Unknown bar impl");
            }
        }

        public static bool IsDefinitionValid(this IBar bar)
        {
            if (bar.Definition == null)
            {
                return false;
            }
            // Both angle limits are inclusive: an angle equal to AngleMax or AngleMin is still
            // valid.
            if (bar.Route.SurfaceAngle > bar.Definition.AngleMax)
            {
                return false;
            }
            if (bar.Route.SurfaceAngle < bar.Definition.AngleMin)
            {
                return false;
            }

            // Without a thickness restriction, the angle checks alone decide the result.
            if (!Definitions.BarDefinitionHelper.HasPanelThicknessRestriction(bar.Definition))
            {
                return true;
            }

            if (bar.PanelThickness > bar.Definition.PanelThicknessMax)
            {
                return false;
            }
            if (bar.PanelThickness < bar.Definition.PanelThicknessMin)
            {
                return false;
            }
            return true;
        }

        public static Definitions.Properties.CutClassList GetCutClasses(this IBar bar)
        {
            // A bar without segments gets null rather than an empty list.
            if (bar.Segments().Count() == 0)
            {
                return null;
            }
            Definitions.Properties.CutClassList cutClassList = new Definitions.Properties.CutClassList();
            foreach (var chain in bar.PartChains)
            {
                cutClassList.Add(chain.CutClass);
            }
            return cutClassList;
        }

        public static BarCutParams GetCutParams(this IBar bar, IBar neighbour)
        {
            BarCutParams barCutParams = new BarCutParams(bar.GetCutClasses());

            foreach (var chain in bar.PartChains)
            {
                // For each chain, the first item of the neighbour tuple supplies the cut
                // parameters keyed by the neighbour's id. Chains with no neighbour or no
                // parameters keep whatever BarCutParams was built with.
                var neighbours = chain.GetNeighbours(neighbour.Route);
                if (neighbours != null)
                {
                    var cutParam = neighbours.Item1.GetCutParams(neighbour.Id);
                    if (cutParam != null)
                    {
                        barCutParams.SetParams(chain.CutClass, cutParam);
                    }
                }
            }

            return barCutParams;
        }

        public static bool HasCutPlane(this IBar bar)
        {
            // Returns true as soon as any chain carries a plane-cut machining.
            foreach (var chain in bar.PartChains)
            {
                if (chain.HasMachining<IPartPlaneCut>())
                {
                    return true;
                }
            }
            return false;
        }

        public static Millimeter GetTrimGap(this IBar bar, IPanel panel)
        {
            // Parametric profiles and norm bars have no trim gap.
            if (BarDefinition.IsParametricProfile(bar.Definition) || BarDefinition.IsNormBar(bar.Definition))
            {
                return Millimeter.Null;
            }
            double num = 0;
            // The sign is +1 when the shift goes towards the material, -1 when it goes outside,
            // and 0 for any other direction, which drops the X term below.
            switch (ModelRequester.GetBarShiftDirection(panel.Surface, bar))
            {
                case PlanarDirection.Material:
                    num = 1;
                    break;
                case PlanarDirection.Outside:
                    num = -1;
                    break;
            }
            // Gap = dynamic trim gap + |origin X| × sin(angle/2) × sign − origin Y × cos(angle/2),
            // with origin values converted from cm to mm. If half the surface angle is a right
            // angle, the sine is 1 and the cosine 0, so an origin X of 1 cm with sign +1 adds 10
            // mm and origin Y has no effect.
            return bar.Definition.GetDynamicPanelTrimGap(bar.Route.SurfaceAngle, bar.Parent.FrameFaceSide, panel.Definition.Thickness) + Centimeter.ToMillimeter(Math.Abs(bar.ProfileTransformation.Origin.X)) * UnitOperations.Sin(bar.Route.SurfaceAngle / 2.0) * num - Centimeter.ToMillimeter(bar.ProfileTransformation.Origin.Y) * UnitOperations.Cos(bar.Route.SurfaceAngle / 2.0);
        }

        public static IEnumerable<IBarPartSegment> Segments(this IBar bar)
        {
            // Cast is deferred, so an instance of another type throws only when the sequence is
            // enumerated.
            return bar.GetInstances().Cast<IBarPartSegment>();
        }

        public static IEnumerable<IPanelPart> Parts(this IPanel panel)
        {
            return panel.GetInstances().Cast<IPanelPart>();
        }

        public static IEnumerable<IBar> GetNeighbours(this IBar bar)
        {
            // A lazy iterator over the parent's bars. The bar itself is skipped by reference, and
            // a bar counts as a neighbour when its route reports the two routes as neighbours.
            foreach (var temp in bar.Parent.Bars)
            {
                if (temp == bar)
                {
                    continue;
                }
                if (temp.Route.IsNeighbour(bar.Route))
                {
                    yield return temp;
                }
            }
        }

        internal static void ClearItemNumbers(this IBar bar, DB.IProfileItemNumbersDBReader db, bool strict)
        {
            foreach (var chain in bar.PartChains)
            {
                foreach (var segment in chain.Segments)
                {
                    // In strict mode an item number is cleared when the database lacks it or
                    // rejects it for the definition. In non-strict mode it is cleared only when
                    // the database knows it but rejects it, so unknown numbers are kept.
                    if ((strict && (!db.Has(segment.Definition.ProfileItemNumber) || !db.IsItemNumberValid(segment.Definition))) || (!strict && db.Has(segment.Definition.ProfileItemNumber) && !db.IsItemNumberValid(segment.Definition)))
                    {
                        BarPartDefinition.ChangeItemNumber(segment.Definition as BarPartDefinition, Definitions.Properties.ProfileItemNumber.Empty);
                        // The segment caches its item number, so it is refreshed after its
                        // definition changes.
                        segment.RefreshItemNumber();
                    }
                }
                // Definitions that the chain uses but that are not segments get the same test;
                // they have no segment to refresh.
                foreach (var definition in chain.Definition.GetUsedDefinitions())
                {
                    if ((strict && (!db.Has(definition.ProfileItemNumber) || !db.IsItemNumberValid(definition))) || (!strict && db.Has(definition.ProfileItemNumber) && !db.IsItemNumberValid(definition)))
                    {
                        BarPartDefinition.ChangeItemNumber(definition as BarPartDefinition, Definitions.Properties.ProfileItemNumber.Empty);
                    }
                }
            }
        }

        internal static void UpdateItemNumbers(this IBar bar, DB.IProfileItemNumbersDBReader db)
        {
            foreach (var chain in bar.PartChains)
            {
                foreach (var segment in chain.Segments)
                {
                    // Segments take whatever value the database returns and are left untouched
                    // when it returns null.
                    var id = db.GetItemNumberValue(segment.Definition);
                    if (id != null)
                    {
                        var itemNumber = new Definitions.Properties.ProfileItemNumber(id);
                        BarPartDefinition.ChangeItemNumber(segment.Definition as BarPartDefinition, itemNumber);
                        segment.RefreshItemNumber();
                    }
                }
                foreach (var definition in chain.Definition.GetUsedDefinitions())
                {
                    // Used definitions, unlike segments, are rewritten only when their current
                    // number is known to the database but not valid for them.
                    if (db.Has(definition.ProfileItemNumber) && !db.IsItemNumberValid(definition))
                    {
                        var itemNumber = new Definitions.Properties.ProfileItemNumber(db.GetItemNumberValue(definition));
                        BarPartDefinition.ChangeItemNumber(definition as BarPartDefinition, itemNumber);
                    }
                }
            }
        }

        public static Matrix3D GetGroupTransformation(this IBar bar)
        {
            Matrix2D mD;
            // Only element-facade bars have a main-part transformation; the others use only the profile transformation.
            if (bar.Definition.Type != BarDefinitionType.ElementFassadeLeft && bar.Definition.Type != BarDefinitionType.ElementFassadeRight)
            {
                mD = Matrix2D.Identity;
            }
            else
            {
                var barDefinition = bar.Definition as BarDefinition;

                mD = barDefinition.GetMainPartTransformation_EF(PanelSide.None, bar.Parent.FrameFaceSide, bar.PanelThickness, bar.Route.SurfaceAngle);
            }

            // The profile transformation is applied after the main-part transformation, or alone
            // when the main-part transformation is the identity.
            mD.Transform(bar.ProfileTransformation);
            return new Matrix3D(mD.Origin, mD.XAxis, mD.YAxis, new Vector3D(0, 0, 1));
        }

        public static Matrix3D SegmentCsToElementCs(IBarPartSegment segment)
        {
            Matrix2D localTransformation = segment.GetLocalTransformation();
            // The 2D local frame is lifted to 3D with Z as the bar axis and then placed by the
            // segment route's coordinate system.
            Matrix3D matrix3D = new Matrix3D(localTransformation.Origin, localTransformation.XAxis, localTransformation.YAxis, new Vector3D(0, 0, 1));
            matrix3D.Transform(segment.Route.GetCoordinateSystem());
            return matrix3D;
        }

        public static Matrix3D ElementCsToSegmentCs(IBarPartSegment segment)
        {
            Matrix3D matrix3D = SegmentCsToElementCs(segment);
            // The exact inverse of SegmentCsToElementCs, which maps element coordinates into the
            // segment's local frame.
            matrix3D.Invert();
            return matrix3D;
        }

        public static Matrix3D ElementCsToBarCs(IBarPartSegment segment)
        {
            Matrix3D matrix = segment.Route.GetCoordinateSystem();
            matrix.Invert();
            // After undoing the route frame, Z is shifted by the distance from the bar's start to
            // the segment's start, so Z counts from the bar start: a segment starting 50 units
            // along the bar gives a translation of (0, 0, -50).
            return Matrix3D.CreateTranslation(new Vector3D(0, 0, -segment.Bar.Route.Start.DistanceTo(segment.Route.Start))) * matrix;
        }

        public static Matrix3D SegmentCsToBarCs(IBarPartSegment segment)
        {
            IBar bar = segment.Bar;
            // The bar supplies the 2D placement of the segment in its profile, and the Z
            // translation then accounts for where the segment starts along the bar.
            Matrix2D segmentTransformation = bar.GetSegmentTransformation(segment);
            Matrix3D result = new Matrix3D(segmentTransformation.Origin, segmentTransformation.XAxis, segmentTransformation.YAxis, Vector3D.ZAxis);
            result.Transform(Matrix3D.CreateTranslation(new Vector3D(0, 0, -bar.Route.Start.DistanceTo(segment.Route.Start))));
            return result;
        }

        public static void TransferMachinings(List<Tuple<IBar, IBar>> barPairs)
        {
            foreach (var pair in barPairs)
            {
                IBar sourceBar = pair.Item1;
                IBar targetBar = pair.Item2;
                // Splits and plane cuts are dropped from the copied parameters, so only the other
                // machinings reach the target.
                BarMachiningParameters parameters = sourceBar.GetMachiningParameters(null);
                parameters.RemoveSplitsAndPlaneCuts();
                // Every pair's old id is replaced by its new id, so machinings on the source that
                // refer to any bar in the list then refer to that bar's counterpart among the
                // targets.
                foreach (var otherPair in barPairs)
                {
                    otherPair.Deconstruct(out IBar oldBar, out IBar newBar);
                    parameters.Replace(oldBar.Id, newBar.Id);
                }

                var cutClasses = targetBar.GetCutClasses();
                // The machinings use the target's own cut classes, not the source's.
                targetBar.ApplyMachinings(parameters, cutClasses, false, false);
                BarTransformationParameters transformation = sourceBar.GetTransformation();
                if (transformation != null)
                {
                    // The source's offsets and rotation are reused, with the orientation
                    // recomputed for the source and the alignment always set to Middle.
                    targetBar.SetTransformation(ModelRequester.GetTransformOrientation(sourceBar, transformation), transformation.PlanarOffset, transformation.NormalOffset, transformation.Rotation, BarRotationAlignment.Middle);
                }
            }
        }

        public static bool ConnectsWith(this IBar bar, AxisPointType connection, IBar other)
        {
            if (bar == null || other == null)
            {
                return false;
            }
            Point3D point;
            switch (connection)
            {
                // Only Start and End are accepted; any other value throws.
                case AxisPointType.Start:
                    point = bar.Route.Start;
                    break;
                case AxisPointType.End:
                    point = bar.Route.End;
                    break;
                default:
                    throw new Exception("unexpected connection point");
            }
            LineSegment3D lineSegment = other.Route.AsLineSegment();
            // The chosen end point matches when it lies within 1e-06 of either end of the other
            // bar's route.
            if (!lineSegment.StartPoint.Equals(point, 1e-06))
            {
                return lineSegment.EndPoint.Equals(point, 1e-06);
            }
            return true;
        }

        public static Millimeter GetSharedBarLength(IEnumerable<ContextDependentInstance<IBar>> bars)
        {
            // Null or empty input gives null.
            if (bars == null || !bars.Any())
            {
                return null;
            }
            // Any bar that is not Dynamic, or any bar with a plane cut, makes the result null.
            if (!bars.All(b => b.Reference.Status == BarStatus.Dynamic))
            {
                return null;
            }
            Millimeter held = null;
            foreach (var item in bars)
            {
                if (item.Reference.HasCutPlane())
                {
                    return null;
                }
                // Route lengths are taken as centimetres and compared in millimetres: lengths of
                // 100 and 100 give 1000 mm, while 100 and 120 give Millimeter.Different.
                Millimeter millimeter = new Centimeter(item.Reference.Route.Length).ToMillimeter();
                if (held == null)
                {
                    held = millimeter;
                }
                else if (held != millimeter)
                {
                    held = Millimeter.Different;
                }
            }
            return held;
        }
    }
}
