using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.ParametricProfiles
{
    public abstract partial class ParametricProfileVM
    {
        /// <summary>
        /// Shows the parametric profile database as a dialog of its own. The window layer
        /// overrides this; without a window nothing is shown.
        /// </summary>
        protected virtual void OpenDatabase(CommandVM databaseVM)
        {
        }
    }
}
