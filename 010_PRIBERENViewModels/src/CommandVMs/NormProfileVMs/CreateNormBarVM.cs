/*
 * Drives the creation of bars along selected axes on a work element, with an optional to-plane
 * mode in which each new bar gets a cut plane and the bar length comes from a measured or typed
 * distance. Changing SelectionMode restarts selection through the overridable StartSelection,
 * StopSelection, RegeneratePlaneBasedAxis and GetLastSelectedCutTool hooks. These hooks are empty
 * or throw here. Applying first runs CanApply, then OnApply, which rebuilds the bar definition,
 * checks the item number, adds the bars inside one BeginUpdate/EndUpdate bracket and clears the
 * selection. The measure command pauses selection around the editor's distance query, and
 * OnComplete sets a flag so that this selection is not restored once the editor is closing.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Editors;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.CommandVMs.NormProfileVMs;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Helpers;
using PRIBEREN.ViewModels.Interaction;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIBEREN.Model.DB;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace PRIBEREN.ViewModels.CommandVMs.NormProfileVMs
{
    public class CreateNormBarVM : NormBarVM, IAxisSelectionVM
    {
        private readonly AxisSelectionHelper _AxisSelectionHelper = new AxisSelectionHelper();

        [Persistent] public bool IsDirectionEnabled { get; set; } = true;

        private bool _IsCompleting;

        #region Fields

        protected readonly IElement _WorkElement;
        private bool _ToPlaneActive;
        private ICommand _CmdMeasureToPlaneDistance;

        private Millimeter _PlaneBarLength = new Millimeter(100);
        private bool _IsToPlaneEnabled = true;
        private readonly IGeometryEditor _Editor;

        private AxisSelectionMode _SelectionMode = AxisSelectionMode.LongEdge;

        #endregion

        #region Inits

        public CreateNormBarVM(IApplication application, IGeometryEditor editor, IElement element) :
            base(application, application.ERPSystem)
        {
            _Editor = editor;
            _WorkElement = element;
            // The null-conditional calls let construction pass with a null element or framework.
            _WorkElement?.Framework?.UpdateCache();
            SelectionModes = new ObservableCollection<ListGridItemVM>()
            {
                _AxisSelectionHelper.ShortEdge,
                _AxisSelectionHelper.LongEdge,
                _AxisSelectionHelper.AdjacentEdges,
                _AxisSelectionHelper.Face,
                _AxisSelectionHelper.BorderFace,
            };

            Restoreselection();
        }

        /// <summary>
        /// This view model supplies no profile properties to the base class.
        /// </summary>
        protected override ProfileProperties GetProfileProperties(MaterialProfiles profiles, Material material)
        {
            return null;
        }

        public ObservableCollection<ListGridItemVM> SelectionModes { get; }

        #endregion

        #region Properties

        [Persistent]
        public virtual Millimeter PlaneBarLength
        {
            get => _PlaneBarLength;
            set
            {
                // Unchanged values and Millimeter.Null are ignored. The plane-based axis is
                // regenerated only while to-plane mode is off.
                if (_PlaneBarLength != value && value != Millimeter.Null)
                {
                    _PlaneBarLength = value;
                    if (!ToPlaneActive)
                    {
                        RegeneratePlaneBasedAxis();
                    }
                    NotifyPropertyChanged(nameof(PlaneBarLength));
                }
            }
        }

        [Persistent]
        public bool IsToPlaneEnabled
        {
            get => _IsToPlaneEnabled;
            set
            {
                if (_IsToPlaneEnabled != value)
                {
                    _IsToPlaneEnabled = value;
                    // Disabling to-plane also switches it off, which in turn re-enables the
                    // direction option.
                    if (!value)
                    {
                        ToPlaneActive = false;
                    }
                    NotifyPropertyChanged(nameof(IsToPlaneEnabled));
                }
            }
        }

        [Persistent]
        public bool ToPlaneActive
        {
            get => _ToPlaneActive;
            set
            {
                if (_ToPlaneActive != value)
                {
                    _ToPlaneActive = value;
                    // Direction and to-plane mode exclude each other: turning one on turns the
                    // other off.
                    IsDirectionEnabled = !value;
                    NotifyPropertyChanged(nameof(IsDirectionEnabled));
                    NotifyPropertyChanged(nameof(ToPlaneActive));
                }
            }
        }


        #endregion

        #region Selection

        /// <summary>
        /// HasSelection, SelectionText and CanApply treat null as an empty selection.
        /// </summary>
        protected IReadOnlyCollection<Axis> SelectedAxes { get; set; }

        [Persistent]
        public AxisSelectionMode SelectionMode
        {
            get => _SelectionMode;
            set
            {
                if (_SelectionMode != value)
                {
                    // The field is assigned before StartSelection runs, so the base
                    // StartSelection, which assigns SelectionMode again, finds the value unchanged
                    // and does not recurse.
                    _SelectionMode = value;
                    StartSelection(_SelectionMode);
                    NotifyPropertyChanged(nameof(SelectionMode));
                    NotifyPropertyChanged(nameof(SelectionText));
                    NotifyPropertyChanged(nameof(PlaneSelectionVisibility));
                }
            }
        }

        public Visibility PlaneSelectionVisibility => SelectionMode == AxisSelectionMode.BorderFace ? Visibility.Visible : Visibility.Collapsed;

        public ICommand CmdMeasureToPlaneDistance
        {
            get
            {
                if (_CmdMeasureToPlaneDistance == null)
                {
                    _CmdMeasureToPlaneDistance = new RelayCommand(o =>
                    {
                        // Mode and axes are copied before StopSelection so the same selection can
                        // be passed back to StartSelection after measuring.
                        var selection = SelectionMode;
                        List<Axis> lastSelection = new List<Axis>();
                        foreach (var axis in SelectedAxes)
                        {
                            lastSelection.Add(axis);
                        }

                        StopSelection();
                        // Escape-cancel is switched off only for the duration of the GetDistance
                        // call.
                        IsEscapeCancelActive = false;
                        var d = _Editor.GetDistance();
                        IsEscapeCancelActive = true;
                        // A null distance, or completion having started, leaves selection stopped.
                        // Millimeter.Invalid restores selection and the axis but keeps the old
                        // length.
                        if (!_IsCompleting && d != null)
                        {
                            StartSelection(selection, lastSelection);
                            RegeneratePlaneBasedAxis();

                            if (d != Millimeter.Invalid)
                            {
                                PlaneBarLength = d;
                                NotifyPropertyChanged(nameof(PlaneBarLength));
                            }
                        }
                    });
                }
                return _CmdMeasureToPlaneDistance;
            }
        }

        /// <summary>
        /// A null selection counts as zero axes.
        /// </summary>
        public override string SelectionText => _AxisSelectionHelper.GetSelectionText(SelectionMode, (SelectedAxes == null) ? 0 : SelectedAxes.Count);

        /// <summary>
        /// The base version only records the mode and refreshes the text. The preselection argument
        /// is ignored here.
        /// </summary>
        protected virtual bool StartSelection(AxisSelectionMode selectionMode, IReadOnlyCollection<Axis> preselection = null)
        {
            SelectionMode = selectionMode;
            NotifyPropertyChanged(nameof(SelectionText));
            return true;
        }

        protected virtual void StopSelection()
        {
        }

        protected virtual void RegeneratePlaneBasedAxis()
        {
        }

        /// <summary>
        /// Null or empty SelectedAxes both yield false.
        /// </summary>
        protected override bool HasSelection()
        {
            return SelectedAxes?.Count > 0;
        }

        public override void UpdateSelection()
        {
            if (!ToPlaneActive)
            {
                // Outside plane mode, to-plane stays available only for zero or one axis. With two
                // selected axes, for example, it becomes disabled.
                IsToPlaneEnabled = SelectedAxes.Count <= 1;
            }
            else
            {
                if (SelectedAxes.Count > 0)
                    PlaneBarLength = new Centimeter(SelectedAxes.First().Length).ToMillimeter();
                IsToPlaneEnabled = true;
            }
            NotifyPropertyChanged(nameof(SelectionText));
            RefreshWindow();
        }

        /// <summary>
        /// The offset is always Millimeter.Null.
        /// </summary>
        public Millimeter BarOffset => Millimeter.Null;
        public virtual ICutPlaneTool GetLastSelectedCutTool()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Only re-enables to-plane mode. SelectedAxes is not reset here.
        /// </summary>
        public override void ClearSelection()
        {
            IsToPlaneEnabled = true;
        }

        #endregion

        #region Create Element

        protected override bool CanApply(out string errorMessage)
        {
            // The checks run in order: base rules, then at least one axis, then a definition. The
            // first failure supplies the message.
            if (!base.CanApply(out errorMessage))
            {
                return false;
            }

            if (SelectedAxes == null || SelectedAxes.Count <= 0)
            {
                errorMessage = Text.DB["PLT_CreateParametricProfile_008", "Keine Achse ausgewählt"];
                return false;
            }

            if (SelectedDefinition == null)
            {
                errorMessage = "Profilselektion ist nicht vorhanden";
                return false;
            }

            return true;
        }

        protected override bool OnApply()
        {
            // The definition is rebuilt from the current profile, rotation, item number, material
            // and insert settings on every apply.
            SelectedDefinition = BarDefinition.Create(SelectedProfileDefinition,
                RotationAngle, ItemNumber, SelectedMaterial,
                SelectedInsertPosition, InsertionPoints);

            var partDefinition = SelectedDefinition.PartReferences.First().PartDefinition;
            // If the item number change is refused, apply stops before the element is touched.
            if (!_ItemNumbersManager.CanChangeItemNumber(partDefinition, ConfirmItemNumberOverwrite, ConfirmItemNumberDelete))
            {
                return false;
            }

            // A single variant definition is shared by all bars created in this apply.
            var oneTimeDefinition =
                new BarVariantDefinition(SelectedDefinition);

            var lastBars = new List<IBar>();
            // Cut planes are added only when both BorderFace mode and to-plane mode are active.
            bool toPlane = SelectionMode == AxisSelectionMode.BorderFace && ToPlaneActive;

            ICutPlaneTool cutPlaneTool = null;
            if (toPlane)
            {
                // Plane mode supports exactly one axis, so this throws before BeginUpdate and
                // before any bar is added.
                if (SelectedAxes.Count != 1)
                    throw new Exception("Only one axis is possible for cutPlaneMode");
                cutPlaneTool = GetLastSelectedCutTool();
            }

            // All AddBar and SetCutPlane calls run between BeginUpdate and EndUpdate.
            _WorkElement.BeginUpdate();

            foreach (var axis in SelectedAxes)
            {
                // InvertAxes uses an inverted copy of each axis, and the selected axis itself is
                // left as it is.
                var ax = InvertAxes ? axis.InvertedCopy() : axis;
                var bar = _WorkElement.AddBar(ax, oneTimeDefinition);

                if (toPlane)
                {
                    var cutClasses = BarHelper.GetCutClasses(bar);
                    List<BarCutPlaneData> barCutPlaneData = new List<BarCutPlaneData>();
                    foreach (var cutClass in cutClasses)
                    {
                        // Every cut class of the bar gets a zero offset, and its flag is the
                        // inverse of InvertAxes.
                        barCutPlaneData.Add(new BarCutPlaneData(cutClass, Millimeter.Null, !InvertAxes));
                    }

                    bar.SetCutPlane(cutPlaneTool, barCutPlaneData);
                }
                lastBars.Add(bar);
      
            }
            _WorkElement.EndUpdate();

            // A non-null item number is registered with the manager. A null one is removed from
            // it.
            if (partDefinition.ItemNumber != null)
            {
                _ItemNumbersManager.Add(partDefinition);
            }
            else
            {
                _ItemNumbersManager.Remove(partDefinition);
            }

            NotifyPropertyChanged(nameof(IsItemNumberValid));

            ClearSelection();
            return true;
        }

        #endregion

        #region Complete + Close

        protected override void OnComplete()
        {
            // The flag is set before the editor closes, so a measure command still waiting on
            // GetDistance skips restoring the selection.
            _IsCompleting = true;
            _Editor?.Close();
            SetPreSelectedDefinition();
            base.OnComplete();
        }

        public Axis RefreshAxis(Axis ax)
        {
            // In BorderFace mode the axis keeps its start and normal, and its end moves along
            // Direction scaled by PlaneBarLength in centimetres. For 100 mm, the end is Start
            // moved by Direction × 10. Other modes return the axis unchanged.
            if (SelectionMode == AxisSelectionMode.BorderFace)
            {
                return new Axis(ax.Start, ax.Start.Moved(ax.Direction * PlaneBarLength.ToCentimeter().Value), ax.Normal);
            }
            else
            {
                return ax;
            }
        }
        #endregion
    }
}
