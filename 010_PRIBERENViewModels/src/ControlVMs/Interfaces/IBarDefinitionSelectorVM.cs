using PRIBEREN.Model.Interfaces;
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

        void RefreshParent();

        /// <summary>
        /// Takes the theme along with the logi connection.
        /// </summary>
        bool Authenticate(IPriviTia logi, Model.Theme theme);
    }
}
