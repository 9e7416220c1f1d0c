/*
 * Drives a command that connects several selected panels of the work element into one operation.
 * The selection is held in _SelectedPanels and summarized by SelectionText; UpdateSelection
 * recomputes a flag that records whether the selected panels share the same definition. OnApply
 * uses that flag to ask the user before connecting panels with different definitions, then runs
 * ConnectPanels inside a BeginUpdate/EndUpdate bracket, clears the selection and resets the flag.
 * Start, Clear and Update are virtual hooks for derived classes that perform the picking.
 */
using PRIBEREN.GeometryModel;
using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public class ConnectPanelsVM : CommandVM
    {
        protected ICollection<IPanel> _SelectedPanels;
        protected readonly IElementRef _WorkElement;
        private ICommand _CmdSelectEntities;
        private ICommand _CmdRemovePanels;
        protected readonly ICollection<IBar> _NeighbourBars = new HashSet<IBar>();
        /// <summary>
        /// Starts true and is reset to true after each apply, so a fresh selection is assumed
        /// compatible until UpdateSelection finds otherwise.
        /// </summary>
        protected bool _AreDefinitionOfSelectedPanelsEqual = true;

        public ConnectPanelsVM(IElementRef model)
        {
            _WorkElement = model;
        }

        public string SelectionText
        {
            get
            {
                // With a null collection the null-conditional counts compare false, so the prompt
                // text is shown; e.g. three panels yield the formatted text with 0 replaced by 3.
                if (_SelectedPanels?.Count == 1)
                {
                    return Text.DB["PLT_CreatePanel_008", "1 Füllung ausgewählt"];
                }
                else if (_SelectedPanels?.Count > 1)
                {
                    return string.Format(Text.DB["PLT_CreatePanel_025", "{0} Füllungen ausgewählt"], _SelectedPanels?.Count);
                }
                else
                {
                    return Text.DB["PLT_CreatePanel_009", "Füllung selektieren"];
                }
            }
        }

        protected virtual void StartSelection()
        {
            NotifyPropertyChanged("SelectionText");
        }

        protected virtual void ClearSelection()
        {
            // Expects _SelectedPanels to be assigned, since it is dereferenced without a null
            // check.
            _SelectedPanels.Clear();
            NotifyPropertyChanged("SelectionText");
        }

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

            if (_SelectedPanels == null || _SelectedPanels.Count == 0)
            {
                errorMessage = Text.DB["PLT_CreatePanel_029", "Keine Füllung selektiert."];
                return false;
            }

            return true;
        }
        protected override bool OnApply()
        {
            // Mixed definitions require a Yes from the user; No aborts with false and leaves the
            // selection and the flag unchanged.
            if (!_AreDefinitionOfSelectedPanelsEqual)
            {
                string msg = Text.DB["PLT_ConnectPanel_001", "Paneelen mit unterschiedlichen Definitionen verbinden?"];
                var res = MessageBox(msg, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                if (res == MessageBoxResult.No) 
                {
                    return false;
                }

            }

            // With an empty selection nothing is connected, yet the method still resets the flag
            // and returns true.
            if (_SelectedPanels?.Count > 0)
            {
                _WorkElement.BeginUpdate();
                _WorkElement.Source.ConnectPanels(_SelectedPanels);
                _WorkElement.EndUpdate();

                ClearSelection();
            }

            _AreDefinitionOfSelectedPanelsEqual = true;
            return true;
        }

        public ICommand CmdSelectEntities
        {
            get
            {
                if (_CmdSelectEntities == null)
                {
                    _CmdSelectEntities = new RelayCommand(param => StartSelection(),
                                                       param => true);
                }
                return _CmdSelectEntities;
            }
        }

        public ICommand CmdRemovePanels
        {
            get
            {
                if (_CmdRemovePanels == null)
                {
                    _CmdRemovePanels = new RelayCommand(param => ClearSelection(),
                                                       param => _SelectedPanels?.Count > 0);
                }
                return _CmdRemovePanels;
            }
        }

        protected virtual void UpdateSelection()
        {
            // Only the first and last panels are compared, and only while the flag is still true,
            // so once a mismatch is found it stays false until the selection drops to one panel or
            // fewer, e.g. A and B differ, and adding C does not re-check.
            if (_SelectedPanels.Count > 1 && _AreDefinitionOfSelectedPanelsEqual) 
            { 
                _AreDefinitionOfSelectedPanelsEqual = AreDefinitionOfPanelsEqual(_SelectedPanels.First(), _SelectedPanels.Last());
            }
            else if (_SelectedPanels.Count <= 1) 
            { 
                _AreDefinitionOfSelectedPanelsEqual = true;
            }

            NotifyPropertyChanged("SelectionText");
            RefreshWindow();
        }

        protected virtual void UpdateSelectionGraphic()
        {

        }

        private bool AreDefinitionOfPanelsEqual(IPanel panel1, IPanel panel2)
        {
            // Equality is decided by the definitions' IsEqualTo, not by reference.
            return panel1.Definition.IsEqualTo(panel2.Definition);
        }
    }
}
