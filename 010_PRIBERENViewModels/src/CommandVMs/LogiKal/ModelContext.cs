namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    /// <summary>
    /// Defines the behavior for parametrization model.
    /// </summary>
    public enum ModelContext
    {
        /// <summary>
        /// For Logikal element <see cref="PRIBEREN.Model.IElementRef"/>
        /// </summary>
        Element,

        /// <summary>
        /// For Logikal facade <see cref="PRIBEREN.Model.IFacadeRef"/>
        /// </summary>
        Facade
    }
}
