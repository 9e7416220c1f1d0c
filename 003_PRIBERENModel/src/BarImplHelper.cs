/*
 * Works out a bar's length from its child platform objects: each child is initialized through the
 * shared platform factory, and only those that become segments are kept. The segments are grouped
 * by the variable occurrence of their definition occurrence, and the base lengths in the largest
 * group are summed. Grouping has to cover every child before the largest group is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
    {
    internal static class BarImplHelper
        {
        internal static Millimeter ForceSegmentsGenerating(this IBar bar)
            {
            // The lists are keyed by variable occurrence, so segments whose occurrences compare
            // equal share one list.
            Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>> seg_per_vars = new Dictionary<IBarPartDefinitionVariableReference, ICollection<IBarPartSegment>>();
            foreach (IPlatformObject curobj in bar.PlatformObject.Children)
                {
                // The `as` cast gives null for children the factory does not turn into a segment,
                // and those are skipped.
                IBarPartSegment seg = InstanceHelper.PlatformFactory.InitializeObject(curobj, bar) as IBarPartSegment;
                if (seg != null)
                    {
                    var o_var = seg.DefinitionOccurence.VariableOccurence;
                    ICollection<IBarPartSegment> seg_coll;
                    if (!seg_per_vars.TryGetValue(o_var, out seg_coll))
                        {
                        seg_coll = new List<IBarPartSegment>();
                        seg_per_vars.Add(o_var, seg_coll);
                        }
                    seg_coll.Add(seg);
                    }
                }
            // First() throws InvalidOperationException when no child initializes as a segment, and
            // only the group with the most segments is summed.
            ICollection<IBarPartSegment> max_collection = seg_per_vars.Values.OrderByDescending(c => c.Count).First();

            // A bar whose largest group sums to zero still returns a zero length.
            Millimeter total_length = new Millimeter(0.0);

            foreach (IBarPartSegment seg in max_collection)
                {
                // Example: with groups of three and two segments, the three-segment group with
                // base lengths 100, 200 and 300 gives 600 millimetres through Millimeter's
                // addition.
                total_length += seg.BaseLength;
                }
            return total_length;
            }
        }
    }
