using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.ControlVMs.Interfaces
{
    public interface IBarDefinitionSelectorVM
    {
        /// <summary>
        /// Returns whether the command on the given view model ran.
        /// </summary>
        bool CallFolderSelectionCommand(CommandVM vm);

        bool CallSealingGapsCommand(CommandVM vm);

        /// <summary>
        /// Shows the bar definition window on a new definition, or on one of the library's
        /// current folder, and returns whether it was confirmed.
        /// </summary>
        bool CallBarDefinitionCommand(BarDefLibrary library, IBarDefinition definition);

        void RefreshParent();

        /// <summary>
        /// Takes the theme along with the logi connection.
        /// </summary>
        bool Authenticate(IPriviTia logi, Model.Theme theme);
    }
}
