using PRIBEREN.Model;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// Defines the modes for the selection.
    /// </summary>
    public enum AxisSelectionMode
    {
        #pragma warning disable CA1707

        /// <summary>
        /// No selection.
        /// </summary>
        None,

        /// <summary>
        /// One Edge should be selected.
        /// </summary>
        Edge,

        /// <summary>
        /// Two long edges should be selected.
        /// </summary>
        LongEdge,

        /// <summary>
        /// One face should be selected.
        /// </summary>
        Face,

        /// <summary>
        /// Border line of the selected element should be found.
        /// </summary>
        BorderFace,

        /// <summary>
        /// Edges adjacent to each other should be selected.
        /// </summary>
        AdjacentEdges,
        #pragma warning restore CA1707 

    }
}
