/*
 * Holds the most recent selection as settable properties that callers read instead of gathering
 * the data again: two bars with their axis segments, planar surfaces, axes, a panel and base
 * elements.
 */
namespace PRIBEREN.Model.Helpers
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using PRIBEREN.NetMath;

    /// <summary>
    /// Helper class.
    /// Stores local last selection to speed up data gathering. 
    /// </summary>
    public class SelectionCache
    {
        public IBar Bar0 { get; set; }

        public IBar Bar1 { get; set; }

        public LineSegment3D AxisBar0 { get; set; }

        public LineSegment3D AxisBar1 { get; set; }

        public IReadOnlyCollection<IPlanarSurface> SelectedSurfaces { get; set; } = new List<IPlanarSurface>();

        public IElement SelectedBaseElement { get; set; }

        public IReadOnlyCollection<Axis> SelectedAxes { get; set; } = new List<Axis>();

        public IPanel SelectedPanel { get; set; }

        public ReadOnlyCollection<IElement> BaseElements { get; set; }

        /// <summary>
        /// Each CleanCache method resets one group, putting collections back to new empty lists and
        /// single references to null.
        /// </summary>
        public void CleanCache_Surface()
        {
            SelectedSurfaces = new List<IPlanarSurface>();
        }

        public void CleanCache_Axis()
        {
            AxisBar0 = null;
            AxisBar1 = null;
            SelectedAxes = new List<Axis>();
        }

        public void CleanCache_Bar()
        {
            Bar0 = null;
            Bar1 = null;
        }

        public void CleanCache_BaseElement()
        {
            SelectedBaseElement = null;
            // Unlike the other collections, BaseElements is reset to null rather than to an empty
            // list.
            BaseElements = null;
        }

        public void CleanCache_Panel()
        {
            SelectedPanel = null;
        }

        /// <summary>
        /// Resets all nine properties by running the five group clean methods.
        /// </summary>
        public void CleanAllCache()
        {
            CleanCache_Surface();
            CleanCache_Axis();
            CleanCache_Bar();
            CleanCache_BaseElement();
            CleanCache_Panel();
        }
    }
}
