/*
 * Collects a set of bars and joins them in the edited element with a single ConnectBars call. In
 * this class the selection hooks only refresh the prompt text; the bar set is held in
 * _SelectedBars, and UpdateSelection tracks whether the chosen bars share a definition. CanApply
 * requires an element and at least two bars. OnApply asks the user to confirm before connecting
 * bars whose variants were found to differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Structure.Design;
using PRIBEREN.Resources;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.ControlVMs;
using Button = System.Windows.Controls.Button;
using CommandVM = PRIBEREN.ViewModels.Core.CommandVM;
using MessageBox = System.Windows.MessageBox;
using PRIBEREN.Model.Prefab;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// ViewModel für das Verbinden von Stäben.
    /// </summary>
    public class ConnectBarsVM : CommandVM
    {


        #region Properties

        /// <summary>
        /// Eine Menge ausgewählter Stäbe (Werkzeug: Verbinden).
        /// </summary>
        protected IReadOnlyCollection<IBar> _SelectedBars;

        /// <summary>
        /// Element that receives ConnectBars; a null element is reported by CanApply.
        /// </summary>
        protected readonly IElement _WorkElement;
        private ICommand _CmdSelectBars;
        private ICommand _CmdRemoveBars;

        /// <summary>
        /// Starts true and is reset to true after each apply; while it is false, OnApply asks for
        /// confirmation before connecting.
        /// </summary>
        protected bool _IsDefinitionIdOfSelectedBarsEqual = true;

        #endregion

        #region Events

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="model">Das zu bearbeitende Modell oder null, wenn ein neues Element erzeugt werden soll.</param>
        public ConnectBarsVM(IElement model)
        {
            _WorkElement = model;
        }

        #endregion

        #region Implementation commons

        public string SelectionText
        {
            get
            {
                // Chooses the singular or plural prompt; a null or empty set falls through to the
                // select-bars prompt.
                if (_SelectedBars?.Count == 1) return Text.DB["PLT_CreateBar_013", "1 Stab ausgewählt"];
                if (_SelectedBars?.Count > 1) return string.Format(Text.DB["PLT_ConnectBars_001", "{0} Stäbe ausgewählt"], _SelectedBars?.Count);

                return Text.DB["PLT_CreateBar_039", "Stäbe auswählen"];
            }
        }

        #endregion

        #region Protected Methods

        protected virtual void StartSelection(IReadOnlyCollection<IBar> preselectedBars)
        {
            NotifyPropertyChanged("SelectionText");
        }

        protected virtual void ClearSelection()
        {
            NotifyPropertyChanged("SelectionText");
        }

        #endregion

        #region Implementation of CommandVM

        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            if (HasValidationErrors)
            {
                errorMessage = Text.DB["PLT_CreatePanel_027", "Einige Parameter sind ungültig."];
                return false;
            }
            if (_WorkElement == null)
            {
                errorMessage = Text.DB["PLT_CreatePanel_028", "Element ist nicht initialisiert."];
                return false;
            }
            // Connecting needs at least two bars; a single selected bar fails here with the
            // at-least-two message.
            if (_SelectedBars == null || _SelectedBars.Count < 2)
            {
                errorMessage = Text.DB["PLT_ConnectBars_002", "Mindestens zwei Stäbe auswählen."];
                return false;
            }

            return true;
        }

        protected override bool OnApply()
        {
            // If the user declines the question, the method returns false before anything changes.
            if (!_IsDefinitionIdOfSelectedBarsEqual)
            {
                var text = Text.DB["PLT_ConnectBars_003", "Stäbe mit unterschiedlichen Definitionen verbinden?"];

                if (MessageBox(text, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    return false;
            }

            if (_SelectedBars?.Count > 0)
            {
                _WorkElement.BeginUpdate();

                // A new list is built from the selection, so the element receives its own list of
                // the selected bars.
                _WorkElement.ConnectBars(new List<IBar>(_SelectedBars));
            
                _WorkElement.EndUpdate();

                // Clears the selection after connecting, so the next apply starts with no bars
                // selected.
                ClearSelection();


            }

            // The flag is reset even when no bars were connected.
            _IsDefinitionIdOfSelectedBarsEqual = true;

            return true;
        }

        /// <summary>
        /// Start Selection.
        /// </summary>
        public ICommand CmdSelectBars =>
            _CmdSelectBars ?? (_CmdSelectBars = new RelayCommand(param => StartSelection(null), param => true));

        /// <summary>
        /// Entfernt alle ausgewählten Stäbe.
        /// </summary>
        public ICommand CmdRemoveBars =>
            _CmdRemoveBars ?? (_CmdRemoveBars = new RelayCommand(param => ClearSelection(),
                param => _SelectedBars?.Count > 0));

        #endregion

        #region Protected Methods

        protected virtual void UpdateSelection()
        {
            // Only the first and last bar are compared, and only while the flag is still true.
            // Once the flag turns false, it stays false until the selection drops to one bar or
            // fewer or an apply resets it. For example, bars A, B, A, where A and B have different
            // variants, leave the flag true.
            if (_SelectedBars?.Count > 1 && _IsDefinitionIdOfSelectedBarsEqual)
            {
                _IsDefinitionIdOfSelectedBarsEqual = ModelRequester.AreBarVariantsEqual(_SelectedBars.First(),
                _SelectedBars.Last());
            }
            else if (_SelectedBars == null || _SelectedBars?.Count <= 1)
            {
                _IsDefinitionIdOfSelectedBarsEqual = true;
            }

            NotifyPropertyChanged("SelectionText");
            // After the prompt notification, the window is refreshed.
            RefreshWindow();
        }

        #endregion
    }
}
