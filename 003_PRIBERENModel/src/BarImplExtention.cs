/*
 * Bar helpers that check the definition's limits, collect cut classes and cut parameters per part
 * chain, and compute the panel trim gap from the profile offset and the surface angle.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Helpers;
using System;

namespace PRIBEREN.Model
{
    public static class BarImplExtention
    {

        public static bool IsDefinitionValid(this IBar bar)
        {
            // Both limits are inclusive, so values equal to AngleMin, AngleMax, PanelThicknessMin
            // or PanelThicknessMax count as valid.
            if (bar.Definition == null)
                return false;
            if (bar.Route.SurfaceAngle > bar.Definition.AngleMax)
                return false;
            if (bar.Route.SurfaceAngle < bar.Definition.AngleMin)
                return false;
            if (bar.PanelThickness > bar.Definition.PanelThicknessMax)
                return false;
            if (bar.PanelThickness < bar.Definition.PanelThicknessMin)
                return false;
            return true;
        }

        public static CutClassList GetCutClasses(this IBar bar)
        {
            // A bar with no instances has no cut classes and returns null rather than an empty
            // list.
            if (bar.GetInstances().Count == 0)
                return null;
            CutClassList cutClasses = new CutClassList();
            foreach (IBarPartChain partChain in bar.PartChains)
                cutClasses.Add(partChain.CutClass);
            return cutClasses;
        }

        public static BarCutParams GetCutParams(this IBar bar, IBar neighbour)
        {
            BarCutParams res = new BarCutParams(bar.GetCutClasses());
            foreach (var chain in bar.PartChains)
            {
                // Each chain looks for neighbours along the neighbour's route, and only the first
                // item's cut parameters toward that neighbour's Id are recorded.
                var s = chain.GetNeighbours(neighbour.Route);
                if (s != null)
                {
                    PartCutParams p = s.Item1.GetCutParams(neighbour.Id);

                    if (p != null)
                        res.SetParams(chain.CutClass, p);
                }

            }
            return res;
        }

        public static bool HasCutPlane(this IBar bar)
        {
            foreach (var chain in bar.PartChains)
            {
                if (chain.HasMachining<Machinings.IPartPlaneCut>())
                    return true;
            }
            return false;
        }

        public static Millimeter GetTrimGap(this IBar bar, IPanel panel)
        {
            // The sign depends on which way the bar shifts against the panel surface: +1 toward
            // the material, -1 to the outside, and 0 otherwise, which drops the X term.
            double t = 0;
            switch (ModelRequester.GetBarShiftDirection(panel.Surface, bar))
            {
                case Enums.PlanarDirection.Material:
                    t = 1;
                    break;
                case Enums.PlanarDirection.Outside:
                    t = -1;
                    break;
            }
            // The result is the definition's dynamic gap, plus |X| in millimetres times
            // sin(angle/2) times the sign, minus Y in millimetres times cos(angle/2). Both offsets
            // come from the profile transformation origin in centimetres.
            return bar.Definition.GetDynamicPanelTrimGap(bar.Route.SurfaceAngle, bar.Parent.FrameFaceSide, panel.Definition.Thickness) +
                (Centimeter.ToMillimeter(Math.Abs(bar.ProfileTransformation.Origin.X)) * UnitOperations.Sin(bar.Route.SurfaceAngle / 2.0) * t) -
                Centimeter.ToMillimeter(bar.ProfileTransformation.Origin.Y) * UnitOperations.Cos(bar.Route.SurfaceAngle / 2.0);
        }
    }
}
