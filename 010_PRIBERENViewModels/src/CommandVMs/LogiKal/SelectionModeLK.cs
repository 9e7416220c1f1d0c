using PRIBEREN.Model;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    /// <summary>
    /// Defines the modes for the selection.
    /// </summary>
    public enum SelectionModeLK
    {
        #pragma warning disable CA1707

        /// <summary>
        /// No selection.
        /// </summary>
        None,

        /// <summary>
        /// Make some things visible to be able to select.
        /// </summary>
        Visibility,

        /// <summary>
        /// Selection of objects.
        /// </summary>
        ObjectSelection,
        #pragma warning restore CA1707 
    }
}
