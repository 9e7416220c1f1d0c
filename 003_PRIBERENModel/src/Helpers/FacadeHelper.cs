using System.Linq;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Helpers {
    public static class FacadeHelper {
        public const double _ConnectorTolerance = 0.05;

        /// <summary>
        /// Setting the orientation of the kit in relation to the correct quads of the LK elements of the base bar and the Start or End point of the bar given by BarStartOrEnd parameter.
        /// The orientation is done by applying Framework restrictions on the surface of quad to set the correct positions of connections and then setting the rotation by AxisStartOrEnd parameter.
        /// </summary>
        public static void SetOrientation(this IFacade facade, IElementRef elemRef, IBar baseBar, ElementSurface surface, Axis ax, bool barStartOrEnd, bool axisStartOrEnd) {
            // The finally block always clears the Framework restriction, even on the early return
            // when no axis matches or when attaching throws, so later callers never see these
            // surfaces still restricted.
            try {
                facade.Framework.SetRestriction( surface.PlanarSurfaces.Select(s => s.Item1), false);

                foreach(var s in surface.PlanarSurfaces) {
                    facade.Framework.AddSurface(s.Item1);
                }

                // The axis is replaced by the Framework's matching axis within
                // _ConnectorTolerance; null means no match and the kit is left unattached.
                ax = facade.Framework.AddCorrespondingAxis(ax, _ConnectorTolerance);

                if(ax == null) {
                    return;
                }

                // Attaching must come after the surfaces and axis are registered, because it uses
                // the Framework state built above.
                elemRef.AttachSurface(facade.Framework, surface, baseBar, barStartOrEnd, ax, axisStartOrEnd);
            } finally {
                facade.Framework.ClearRestriction(true);
            }
        }
    }
}
