// Stand-in for the Autodesk Inventor API: picking in the model (CommandManager.Pick), where the user's picks are queued in advance.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Inventor
{
    public enum SelectionFilterEnum { kAssemblyOccurrenceFilter, kAssemblyLeafOccurrenceFilter, kPartFaceFilter, kPartEdgeFilter, kWorkPlaneFilter, kAllPlanarEntities, kAllPointEntities }

    /// <summary>
    /// The user's picks: Pick hands out the next queued entity, or null (the user ended the
    /// picking) when none is left.
    /// </summary>
    public static class Picking
    {
        static readonly ConditionalWeakTable<CommandManager, Queue<object>> _Picks = new ConditionalWeakTable<CommandManager, Queue<object>>();

        /// <summary>The entities the user will pick, in order.</summary>
        public static Queue<object> PendingPicks(this CommandManager manager) => _Picks.GetOrCreateValue(manager);

        public static object Pick(this CommandManager manager, SelectionFilterEnum Filter, string Prompt)
        {
            var picks = manager.PendingPicks();
            return picks.Count > 0 ? picks.Dequeue() : null;
        }
    }
}
