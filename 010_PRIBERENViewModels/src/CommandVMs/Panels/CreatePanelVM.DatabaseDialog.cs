using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public partial class CreatePanelVM
    {
        /// <summary>
        /// Shows the panel definition database as a dialog of its own. The window layer overrides
        /// this; without a window nothing is shown.
        /// </summary>
        protected virtual void OpenDatabase(CommandVM databaseVM)
        {
        }
    }
}
