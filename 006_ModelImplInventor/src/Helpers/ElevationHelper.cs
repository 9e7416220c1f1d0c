/*
 * Adds a check of whether any visible segment of a given cut class exists under an element, based
 * on the visibility of the native objects in each bar's own context.
 */
namespace Model.Impl.Inventor.Helpers
{
    using Machinings;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Definitions.Properties;
    using PRIBEREN.Model.Helpers;

    public class ElevationHelper : PRIBEREN.Model.Helpers.ElevationHelper
    {
        /// <summary>
        /// A bar whose own occurrence is hidden is skipped, even if some of its segments are
        /// visible. The method returns true at the first visible segment in a chain whose cut class
        /// matches, and false if there is none or there are no bars.
        /// </summary>
        internal static bool HasVisibleSegmentsOfCutClass(IElementRef elementRef, CutClass cutClass)
        {
            foreach (var bar in ModelRequester.GetBars(elementRef))
            {
                var b = bar.Reference;
                if (!bar.Context.GetNativeObjectOrProxy(b).Visible)
                {
                    continue;
                }

                foreach (var chain in b.PartChains)
                {
                    if (!chain.CutClass.CutClass.Equals(cutClass))
                    {
                        continue;
                    }

                    foreach (var segment in chain.Segments)
                    {
                        if (bar.Context.GetNativeObjectOrProxy(segment).Visible)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
