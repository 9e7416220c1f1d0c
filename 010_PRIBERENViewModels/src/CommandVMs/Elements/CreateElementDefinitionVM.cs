using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms.Topology;

namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
    /// <summary>
    /// Element definitions made from an existing element.
    /// </summary>
    public class CreateElementDefinitionVM
    {
        /// <summary>
        /// Fills a new element like the element the map starts from: every bar of it is added
        /// with its variant along the new element's own framework axis where the map's axis lies
        /// (so its framework reads its axes back), every panel with its definition on the
        /// new element's own surface where the map gives one outside it (a facade's surface).
        /// </summary>
        public static void CreateElemenByModelMap(IElement newElement, TopologicalModelMap map)
        {
            newElement.BeginUpdate();
            foreach (var entry in map.BarAxisMap)
                newElement.AddBar(newElement.Framework?.AddCorrespondingAxis(entry.Value, 0.05) ?? entry.Value, entry.Key.Variant);
            foreach (var entry in map.PanelSurfaceMap)
                newElement.AddPanel(newElement.Framework?.FindSurface(entry.Value) ?? entry.Value, entry.Key.Definition);
            newElement.EndUpdate();
        }
    }
}
