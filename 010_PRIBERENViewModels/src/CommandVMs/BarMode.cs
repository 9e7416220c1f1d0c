namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// Defines the bar modes.
    /// </summary>
    public enum BarMode
    {
        /// <summary>
        /// Use the bar definition.
        /// </summary>
        BarDefinition,
        /// <summary>
        /// Use all possible infills.
        /// </summary>
        Infill,
        /// <summary>
        /// These two values have no description.
        /// </summary>
        LogiKalNew,
        BasisElement
    }
}
