/*
 * A dialog view model that lets the user pick one bar and one axis, then applies that axis to the
 * bar in the edited element. The base selection hooks only raise change notifications for the
 * prompt texts; the picking itself comes from overrides that set SelectedBar, SelectedAxis and
 * SelectedAxes. Setting SelectedBar re-evaluates IsAxisSelectionEnabled, and switching
 * SelectionMode to anything other than None starts axis selection once a bar is chosen. CanApply
 * checks the element, the bar and the axis, and OnApply wraps a single ChangeAxis call in
 * BeginUpdate and EndUpdate on the element.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Bravatec;
using PRIBEREN.Model;
using PRIBEREN.Model.Creation.Implementation;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.NetMath;
using PRIBEREN.Resources;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.Model.Infrastructure;
using PRIBEREN.Model.LineEntities;
using PRIBEREN.Model.Structure.Panels;
using PRIBEREN.Model.AreaEntities;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.Model.Creation;
using PRIBEREN.ViewModels.Interaction;
using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Structure.Design;
using PRIBEREN.Model.Prefab;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// ViewModel für das Ändern der Achse eines Stabs.
    /// </summary>
    public class ChangeBarAxisVM : CommandVM, IAxisSelectionVM
    {
        /// <summary>
        /// Bar whose axis is to be changed; while it is null, axis selection is disabled and
        /// CanApply fails.
        /// </summary>
        private IBar _SelectedBar;
        /// <summary>
        /// Axis passed to ChangeAxis in OnApply; while it is null, CanApply fails.
        /// </summary>
        private Axis _SelectedAxis;
        /// <summary>
        /// Element reference whose Source receives the axis change; a null reference is reported by
        /// CanApply as an uninitialised element.
        /// </summary>
        protected readonly IElementRef _WorkElement;
        protected bool _IsCompleting;
        /// <summary>
        /// Backing fields for the commands; each command is created on the first access of its
        /// property and reused after that.
        /// </summary>
        private ICommand _CmdSelectBar;
        private ICommand _CmdRemoveBarSelection;
        private ICommand _CmdRemoveSelection;
        private IBarDefinition _SelectedDefinition;

        #region Properties

        /// <summary>
        /// Ausgewählter Stab
        /// </summary>
        public IBar SelectedBar
        {
            get { return _SelectedBar; }
            set
            {
                if (_SelectedBar != value)
                {
                    _SelectedBar = value;

                    // A new bar also changes the bar prompt and whether axis selection is enabled,
                    // so all three dependent properties are notified.
                    NotifyPropertyChanged("SelectedBar");
                    NotifyPropertyChanged("SelectionTextBar");
                    NotifyPropertyChanged("IsAxisSelectionEnabled");
                }
            }
        }

        public Axis SelectedAxis
        {
            get { return _SelectedAxis; }
            set
            {
                if (_SelectedAxis != value)
                {
                    _SelectedAxis = value;
                    NotifyPropertyChanged("SelectedAxis");
                }
            }
        }

        /// <summary>
        /// Derived from SelectedBar, so bindings learn of changes only through the notification
        /// raised in the SelectedBar setter.
        /// </summary>
        public bool IsAxisSelectionEnabled => SelectedBar != null;

        /// <summary>
        /// Liste der ausgewählten Achsen.
        /// </summary>
        protected IReadOnlyCollection<Axis> SelectedAxes { get; set; } = null;

        /// <summary>
        /// Starts at LongEdge, which is one of the three entries offered in SelectionModes.
        /// </summary>
        private AxisSelectionMode _SelectionMode = AxisSelectionMode.LongEdge;

        [Persistent]
        public AxisSelectionMode SelectionMode
        {
            get => _SelectionMode;
            set
            {
                if (_SelectionMode != value)
                {
                    _SelectionMode = value;
                    

                    // Selection restarts only when a bar is already chosen. StopAxisSelection sets
                    // None through this setter, so stopping records the mode without starting
                    // selection again.
                    if (_SelectionMode != AxisSelectionMode.None && IsAxisSelectionEnabled)
                    {
                        StartAxisSelection(_SelectionMode);
                    }

                    // Raised after StartAxisSelection has run, so listeners see the new mode only
                    // once selection has been started.
                    NotifyPropertyChanged("SelectionMode");
                }
            }
        }

        public ObservableCollection<ListGridItemVM> SelectionModes { get; private set; }

        /// <summary>
        /// Always collapsed, because this command offers no plane selection.
        /// </summary>
        public Visibility PlaneSelectionVisibility  => Visibility.Collapsed;

        /// <summary>
        /// Supplies both the items in the mode list and the axis prompt text.
        /// </summary>
        private readonly AxisSelectionHelper _AxisSelectionHelper = new AxisSelectionHelper();

        public bool InvertAxes { get; set; } = true;

        public bool ToPlaneActive { get; set; } = true;

        public bool IsToPlaneEnabled { get; set; } = true;

        public bool IsDirectionEnabled { get; set; } = true;

        #endregion

        #region Events

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="model">Das zu bearbeitende Modell oder null, wenn ein neues Element erzeugt werden soll.</param>
        public ChangeBarAxisVM(IElementRef model)
        {
            _WorkElement = model;
            // Only these three modes are listed; None and BorderFace are handled by the setter and
            // by RefreshAxis but are not offered here.
            SelectionModes = new ObservableCollection<ListGridItemVM>
            {
                _AxisSelectionHelper.ShortEdge,
                _AxisSelectionHelper.LongEdge,
                _AxisSelectionHelper.AdjacentEdges,
            };

        }

        #endregion

        #region Implementation commons

        public string SelectionTextBar 
        {
            get
            {
                // Shows only whether a bar is chosen, not which bar.
                return SelectedBar == null ? Text.DB["PLT_ChangeBarAxis_004", "Stab auswählen"] : Text.DB["PLT_ChangeBarAxis_003", "Stab ausgewählt"];
            }
        }

        /// <summary>
        /// The count falls back to 0 while SelectedAxes is null, for example before any axis has
        /// been collected, and the helper receives 0.
        /// </summary>
        public string SelectionText => _AxisSelectionHelper.GetSelectionText(SelectionMode, SelectedAxes?.Count ?? 0);

        #endregion

        #region Implementation of CommandVM

        /// <summary>
        /// Liefert mit true, heraus, wenn das Schließen aktuell ohne Abbruchdialog erfolgen kann.
        /// </summary>
        protected bool IsConfirmOk { get; set; } = false;

        /// <summary>
        /// The base implementation only refreshes the bar prompt; any interactive picking comes
        /// from overrides.
        /// </summary>
        protected virtual void StartBarSelection()
        {
            NotifyPropertyChanged("SelectionTextBar");
        }

        protected virtual void StopBarSelection()
        {
            NotifyPropertyChanged("SelectionTextBar");
        }

        protected virtual void ClearBarSelection()
        {
            NotifyPropertyChanged("SelectionTextBar");

            // Clearing the bar also clears the axis selection, because axis selection is only
            // enabled while a bar is chosen.
            ClearAxisSelection();
        }

        protected virtual void StartAxisSelection(AxisSelectionMode selectionMode)
        {
            NotifyPropertyChanged("SelectionText");
        }

        protected virtual void StopAxisSelection()
        {
            // Goes through the SelectionMode setter, which raises a notification for SelectionMode
            // but does not restart selection for None.
            SelectionMode = AxisSelectionMode.None;

            NotifyPropertyChanged("SelectionText");
        }

        protected virtual void ClearAxisSelection()
        {
            NotifyPropertyChanged("SelectionText");
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure decides the message; for example, with
        /// neither a bar nor an axis chosen, the no-bar message is returned.
        /// </summary>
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
            if (SelectedBar == null)
            {
                errorMessage = Text.DB["PLT_CutBars_012", "Kein Stab ausgewählt"];
                return false;
            }

            if (SelectedAxis == null)
            {
                errorMessage = Text.DB["PLT_CreateParametricProfile_008", "Keine Achse ausgewählt"];
                return false;
            }
            return true;
        }

        protected override bool OnApply()
        {
            // Repeats the null checks from CanApply, so with missing input the method returns
            // false instead of calling ChangeAxis.
            if (SelectedBar != null && SelectedAxis!=null)
            {
                // BeginUpdate and EndUpdate bracket the single ChangeAxis call on the element.
                _WorkElement.BeginUpdate();
                _WorkElement.Source.ChangeAxis(SelectedBar, SelectedAxis);

                _WorkElement.EndUpdate();

                return true;
            }

            return false;
        }

       /// <summary>
       /// Always executable; it starts picking a bar.
       /// </summary>
       public ICommand CmdSelectBar => _CmdSelectBar ?? (_CmdSelectBar = new RelayCommand(param => StartBarSelection(), param => true));

        /// <summary>
        /// Enabled only while a bar is chosen.
        /// </summary>
        public ICommand CmdRemoveBarSelection => _CmdRemoveBarSelection ?? (_CmdRemoveBarSelection = new RelayCommand(param => ClearBarSelection(), param => SelectedBar != null));

        /// <summary>
        /// Enabled only while an axis is set; executing it runs ClearAxisSelection.
        /// </summary>
        public ICommand CmdRemoveSelection => _CmdRemoveSelection ?? (_CmdRemoveSelection = new RelayCommand(param => ClearAxisSelection(), param => SelectedAxis != null));

        /// <summary>
        /// Both lengths are fixed at Millimeter.Null, and the PlaneBarLength setter ignores any
        /// assigned value.
        /// </summary>
        public Millimeter BarOffset => Millimeter.Null;

        public Millimeter PlaneBarLength
        {
            get => Millimeter.Null;
            set { }
        }

        public IBarDefinition SelectedDefinition => _SelectedDefinition;

       


        /// <summary>
        /// Refreshes both prompts after the selection has changed.
        /// </summary>
        protected virtual void UpdateSelection()
        {
            NotifyPropertyChanged("SelectionText");
            NotifyPropertyChanged("SelectionTextBar");
        }

        protected virtual void UpdateSelectionGraphic()
        {
        }
        #endregion

        #region IAxisSelectionVM
        void IAxisSelectionVM.ClearSelection()
        {

        }

        #endregion

        #region IAxisSelectionVM implementation

        /// <summary>
        /// Records that closing may proceed without the cancel dialog, then runs the base
        /// confirmation.
        /// </summary>
        protected override bool ConfirmOk()
        {
            IsConfirmOk = true;
            return base.ConfirmOk();
        }

        /// <summary>
        /// Only BorderFace changes the axis: the result keeps the start point and the normal, and
        /// its end is the start moved along Direction by PlaneBarLength converted to centimetres.
        /// Every other mode returns the given axis unchanged.
        /// </summary>
        public Axis RefreshAxis(Axis ax)
        {
            if (SelectionMode == AxisSelectionMode.BorderFace)
            {
                return new Axis(ax.Start, ax.Start.Moved(ax.Direction * PlaneBarLength.ToCentimeter().Value), ax.Normal);
            }

            return ax;
        }
        #endregion
    }
}
