/*
 * Drives a two-step command that assigns a chosen planar surface to a chosen panel of the work
 * element. The user picks a panel, which enables surface picking, then picks a surface; the two
 * selected properties feed the status texts and the command enablement. CanApply reports which
 * prerequisite is missing, and OnApply performs the change inside a BeginUpdate/EndUpdate bracket
 * on the element and then resets both selections. The Start, Stop, Clear and UpdateSelection
 * methods are virtual hooks that here only refresh bound texts, so derived classes supply the
 * actual picking.
 */
using PRIBEREN.GeometryModel;
using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;


namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public class ChangePanelSurfaceVM : CommandVM
    {
        private IPlanarSurface _SelectedSurface;
        protected readonly IElementRef _WorkElement;
        private IPanel _SelectedPanel;

        private ICommand _CmdSelectPanel;
        private ICommand _CmdRemovePanel;
        private ICommand _CmdSelectSurface;
        private ICommand _CmdRemoveSurface;

        public IPlanarSurface SelectedSurface
        {
            get
            {
                return _SelectedSurface;
            }
            set
            {
                // The setter notifies only on a real change, and it raises the text property
                // rather than SelectedSurface itself, because the bound label is what depends on
                // it.
                if (_SelectedSurface != value)
                {
                    _SelectedSurface = value;
                    NotifyPropertyChanged("SelectionTextSurface");
                }
            }
        }

        public IPanel SelectedPanel
        {
            get
            {
                return _SelectedPanel;
            }
            set
            {
                // Changing the panel also raises IsSurfaceSelectionEnabled, so surface picking is
                // enabled as soon as a panel is set and disabled again when it becomes null.
                if (_SelectedPanel != value)
                {
                    _SelectedPanel = value;
                    NotifyPropertyChanged("SelectionTextPanel");

                    NotifyPropertyChanged("IsSurfaceSelectionEnabled");
                }
            }
        }

        public bool IsSurfaceSelectionEnabled
        {
            get
            {
                // Surface picking depends only on the panel: a surface may stay selected after the
                // panel is cleared, since ClearPanelSelection leaves SelectedSurface alone.
                return SelectedPanel != null;
            }
        }

        protected readonly ICollection<IBar> _NeighbourBars = new HashSet<IBar>();

        public ChangePanelSurfaceVM(IElementRef model)
        {
            _WorkElement = model;
        }

        public string SelectionTextPanel
        {
            get
            {
                // Only one panel can be held, so the text is either the single-selection message
                // or the prompt; Text.DB looks up a key and falls back to the German default given
                // as the second index.
                if (SelectedPanel != null)
                {
                    return Text.DB["PLT_CreatePanel_008", "1 Füllung ausgewählt"];
                }
                else
                {
                    return Text.DB["PLT_CreatePanel_009", "Füllung selektieren"];
                }
            }
        }

        public string SelectionTextSurface
        {
            get
            {
                if (SelectedSurface != null)
                {
                    return Text.DB["PLT_CreatePanel_010", "1 Fläche ausgewählt"];
                }
                else
                {
                    return Text.DB["PLT_CreatePanel_011", "Fläche selektieren"];
                }
            }
        }

        protected virtual void StartPanelSelection()
        {
            NotifyPropertyChanged("SelectionTextPanel");
        }

        protected virtual void ClearPanelSelection()
        {
            // Setting null notifies only if a panel was set, so the explicit notification below
            // refreshes the text even when the selection was already empty.
            SelectedPanel = null;
            NotifyPropertyChanged("SelectionTextPanel");
        }

        protected virtual void StopPanelSelection()
        {
            NotifyPropertyChanged("SelectionTextPanel");
        }

        protected virtual void StartSurfaceSelection()
        {
            NotifyPropertyChanged("SelectionTextSurface");
            NotifyPropertyChanged("IsSurfaceSelectionEnabled");
        }

        /// <summary>
        /// Like ClearPanelSelection, this clears SelectedSurface and refreshes the text.
        /// </summary>
        protected virtual void ClearSurfaceSelection()
        {
            SelectedSurface = null;
            NotifyPropertyChanged("SelectionTextSurface");
        }

        protected virtual void StopSurfaceSelection()
        {
            NotifyPropertyChanged("SelectionTextSurface");
        }

        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            // Checks run in a fixed order and stop at the first failure, so the message names the
            // earliest missing prerequisite, e.g. no panel reports the panel message even when the
            // surface is also missing.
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

            if (SelectedPanel == null)
            {
                errorMessage = Text.DB["PLT_CreatePanel_029", "Keine Füllung selektiert."];
                return false;
            }

            if (SelectedSurface == null)
            {
                errorMessage = Text.DB["PLT_CreatePanel_030", "Keine Fläche selektiert."];
                return false;
            }

            return true;
        }
        protected override bool OnApply()
        {
            // Re-checks the same two selections that CanApply requires, and returns false without
            // touching the element if either is null.
            if (SelectedPanel != null && SelectedSurface != null)
            {
                // ChangeSurface runs between BeginUpdate and EndUpdate on the element so the
                // source is modified as one update.
                _WorkElement.BeginUpdate();
                _WorkElement.Source.ChangeSurface(SelectedPanel, SelectedSurface);
                _WorkElement.EndUpdate();

                // Both selections are cleared only after the change, so the next run starts from
                // an empty selection; clearing the panel also disables surface picking again.
                ClearPanelSelection();
                ClearSurfaceSelection();

                return true;
            }

            return false;
        }

        public ICommand CmdSelectPanel
        {
            get
            {
                if (_CmdSelectPanel == null)
                {
                    _CmdSelectPanel = new RelayCommand(param => StartPanelSelection(),
                                                       param => true);
                }
                return _CmdSelectPanel;
            }
        }

        public ICommand CmdRemovePanel
        {
            get
            {
                if (_CmdRemovePanel == null)
                {
                    // The remove command can execute only while a panel is selected, which lets
                    // bound buttons grey out when there is nothing to remove.
                    _CmdRemovePanel = new RelayCommand(param => ClearPanelSelection(),
                                                       param => SelectedPanel != null);
                }
                return _CmdRemovePanel;
            }
        }

        public ICommand CmdSelectSurface
        {
            get
            {
                if (_CmdSelectSurface == null)
                {
                    _CmdSelectSurface = new RelayCommand(param => StartSurfaceSelection(),
                                                       param => true);
                }
                return _CmdSelectSurface;
            }
        }

        public ICommand CmdRemoveSurface
        {
            get
            {
                if (_CmdRemoveSurface == null)
                {
                    _CmdRemoveSurface = new RelayCommand(param => ClearSurfaceSelection(),
                                                       param => SelectedSurface != null);
                }
                return _CmdRemoveSurface;
            }
        }

        /// <summary>
        /// Set to true by ConfirmOk before the base confirmation runs, so derived code can tell a
        /// confirmed close from other exits.
        /// </summary>
        protected bool IsConfirmOk { get; set; }

        protected virtual void UpdateSelection()
        {
            // Refreshes both status texts and the window, then calls the graphic hook last so it
            // sees the updated selection.
            NotifyPropertyChanged("SelectionTextPanel");
            NotifyPropertyChanged("SelectionTextSurface");
            RefreshWindow();

            UpdateSelectionGraphic();

        }

        /// <summary>
        /// Empty hook for derived classes to redraw the selection highlight.
        /// </summary>
        protected virtual void UpdateSelectionGraphic()
        {

        }

        protected override bool ConfirmOk()
        {
            IsConfirmOk = true;
            return base.ConfirmOk();
        }

    }
}
