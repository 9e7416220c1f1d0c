/*
 * Builds a parametric profile bar definition and places bars of it along axes picked in the model,
 * optionally cut at a plane. Setters for subtype, material, insert position, rotation and
 * parameters all lead to InvalidateDefinition. That method rebuilds SelectedDefinition, may sync
 * the item number from the item number database, and queues one preview refresh on the dispatcher.
 * Axis picking, plane-based axis regeneration and the preview graphic are virtual hooks that are
 * empty or minimal here, and derived classes keep _SelectedAxes current. Applying checks CanApply,
 * rebuilds the definition, confirms item number changes through message boxes, adds one bar per
 * selected axis and then registers or removes the item number.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Editors;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.Interaction;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PRIBEREN.ViewModels.CommandVMs.ParametricProfiles
{
    /// <summary>
    /// Keeps the selection mode, the to-plane state and the selected axes next to the profile
    /// settings inherited from ParametricProfileVM; ToPlaneActive sets IsDirectionEnabled to its
    /// negation.
    /// </summary>
    public class CreateParametricProfileVM : ParametricProfileVM, IAxisSelectionVM
    {
        /// <summary>
        /// 	Gets a value indicating whether directions are enabled.
        /// </summary>
        [Persistent]
        public bool IsDirectionEnabled { get; set; } = true;

        // Fields
        private readonly IGeometryEditor _Editor;
        /// <summary>
        /// Supplies the list items for the selection modes and the status text built from the mode
        /// and the axis count.
        /// </summary>
        private readonly AxisSelectionHelper _AxisSelectionHelper = new AxisSelectionHelper();

        private bool _IsToPlaneEnabled = true;
        private bool _IsCompleting;
        private bool _ToPlaneActive;

        /// <summary>
        /// Initial mode is assigned to the field, so construction starts no selection.
        /// </summary>
        private AxisSelectionMode _SelectionMode = AxisSelectionMode.LongEdge;

        /// <summary>
        /// Starts empty, so the Count checks in CanApply, UpdateSelection and SelectionText work
        /// before any pick; it is read-only through this type, so a new selection is stored by
        /// assigning a new collection.
        /// </summary>
        protected IReadOnlyCollection<Axis> _SelectedAxes = new List<Axis>();

        private ICommand _CmdMeasureToPlaneDistance;
        /// <summary>
        /// True when no preview refresh is queued; InvalidateDefinition clears it while a
        /// dispatcher callback is pending, so a burst of changes queues only one refresh.
        /// </summary>
        private bool _IsPreviewValid = true;

        // Constructors
        public CreateParametricProfileVM(IApplication application, IElementRef workElement, IGeometryEditor editor, ParametricProfileLib parametricProfileLib) : base(workElement, application.CurrentMaterialLib.BarMaterials, application.ItemNumbersManager, parametricProfileLib, application.Settings.ParametricProfileLibPath, application.ERPSystem)
        {
            _Editor = editor;

            // The order of this list is the order in which the modes are offered.
            SelectionModes = new ObservableCollection<ControlVMs.ListGridItemVM>()
            {
                _AxisSelectionHelper.ShortEdge,
                _AxisSelectionHelper.LongEdge,
                _AxisSelectionHelper.AdjacentEdges,
                _AxisSelectionHelper.Face,
                _AxisSelectionHelper.BorderFace
            };
        }

        // Properties
        public ObservableCollection<ControlVMs.ListGridItemVM> SelectionModes { get; }

        public override ParametricProfileSubType SelectedProfileSubType
        {
            get => base.SelectedProfileSubType;
            set
            {
                // Every assignment rebuilds the profile, even an unchanged value, and
                // CreateProfile then invalidates the definition.
                base.SelectedProfileSubType = value;
                CreateProfile();
            }
        }

        public override InsertPosition? SelectedInsertPosition
        {
            get { return base.SelectedInsertPosition; }
            set
            {
                if (base.SelectedInsertPosition != value)
                {
                    base.SelectedInsertPosition = value;
                    // Rebuilds the definition and the preview but keeps the current item number,
                    // unlike a material change.
                    InvalidateDefinition(false);
                }
            }
        }

        public override Material SelectedMaterial
        {
            get { return base.SelectedMaterial; }
            set
            {
                if (base.SelectedMaterial != value)
                {
                    base.SelectedMaterial = value;
                    // Uses the default argument, so the item number is re-read from the database
                    // for the new definition.
                    InvalidateDefinition();
                }
            }
        }

        /// <summary>
        /// 	Gets a value indicating whether toPlaneParameter selection is enabled.
        /// </summary>
        public Visibility PlaneSelectionVisibility => (SelectionMode == AxisSelectionMode.BorderFace) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// 	Gets the bar offset.
        /// </summary>
        public Millimeter BarOffset => Millimeter.Null;

        [Persistent]
        public override Millimeter PlaneBarLength
        {
            get { return base.PlaneBarLength; }
            set
            {
                // Millimeter.Null is ignored, so a null length never overwrites one that is set.
                if (base.PlaneBarLength != value && value != Millimeter.Null)
                {
                    base.PlaneBarLength = value;

                    // While to-plane mode is active the length comes from the picked axis in
                    // UpdateSelection, so no regeneration happens here.
                    if (!ToPlaneActive)
                    {
                        RegeneratePlaneBasedAxis();
                    }
                }
            }
        }

        public override Degree RotationAngle
        {
            get { return base.RotationAngle; }
            set
            {
                if (base.RotationAngle != value)
                {
                    base.RotationAngle = value;

                    InvalidateDefinition(false);
                }
            }
        }

        /// <summary>
        /// 	Gets a value indicating whether toPlaneParameter is enabled.
        /// </summary>
        [Persistent]
        public bool IsToPlaneEnabled
        {
            get => _IsToPlaneEnabled;
            set
            {
                if (_IsToPlaneEnabled != value)
                {
                    _IsToPlaneEnabled = value;

                    // Disabling the option also deactivates it, which in turn re-enables the
                    // direction input.
                    if (!value)
                    {
                        ToPlaneActive = false;
                    }

                    NotifyPropertyChanged(nameof(IsToPlaneEnabled));
                }
            }
        }

        /// <summary>
        /// 	Gets a value indicating whether toPlaneParameter is active.
        /// </summary>
        [Persistent]
        public bool ToPlaneActive
        {
            get => _ToPlaneActive;
            set
            {
                if (_ToPlaneActive != value)
                {
                    _ToPlaneActive = value;
                    // The direction input is locked while to-plane mode is active and unlocked
                    // when it ends.
                    IsDirectionEnabled = !value;

                    NotifyPropertyChanged(nameof(IsDirectionEnabled));
                    NotifyPropertyChanged(nameof(ToPlaneActive));
                }
            }
        }

        /// <summary>
        /// 	Gets or sets the selection mode.
        /// </summary>
        [Persistent]
        public AxisSelectionMode SelectionMode
        {
            get => _SelectionMode;
            set
            {
                if (_SelectionMode != value)
                {
                    _SelectionMode = value;
                    // Restarts picking in the new mode; the base StartSelection only stores the
                    // mode and refreshes the text.
                    StartSelection(_SelectionMode);

                    NotifyPropertyChanged(nameof(SelectionMode));
                    NotifyPropertyChanged(nameof(SelectionText));
                    // Plane selection is shown only in BorderFace mode, so its visibility changes
                    // with the mode.
                    NotifyPropertyChanged(nameof(PlaneSelectionVisibility));
                }
            }
        }

        /// <summary>
        /// Depends on both the mode and the number of selected axes, so it is re-notified whenever
        /// either one changes.
        /// </summary>
        public override string SelectionText => _AxisSelectionHelper.GetSelectionText(SelectionMode, _SelectedAxes.Count);

        public override bool InvertAxes
        {
            get => base.InvertAxes;
            set
            {
                if (base.InvertAxes != value)
                {
                    base.InvertAxes = value;
                    // Only the preview is redrawn; the stored axes keep their direction and are
                    // inverted when the bars are created.
                    UpdateSelectionGraphic();
                }
            }
        }

        public IBarDefinition SelectedDefinition { get; private set; }

        public override bool IsItemNumberValid
        {
            get
            {
                // Null and empty item numbers are never valid.
                if (ItemNumber == null || ItemNumber == ProfileItemNumber.Empty)
                {
                    return false;
                }

                // A number not yet in the database is free and therefore valid.
                if (!_ItemNumbersManager.Has(ItemNumber))
                {
                    return true;
                }

                // An item number already in the database is valid only if it is the one stored for
                // this exact part definition, meaning it is not taken by another profile. Without a
                // definition (invalid profile or no insert position) it is taken.
                return SelectedDefinition != null && _ItemNumbersManager.GetItemNumberValue(SelectedDefinition.PartReferences.First().PartDefinition) == ItemNumber.Value;
            }
        }

        public override ICommand CmdMeasureToPlaneDistance
        {
            get
            {
                // Created on first access and cached for later calls.
                return _CmdMeasureToPlaneDistance ??= new Core.RelayCommand(o =>
                    {
                        AxisSelectionMode mode = SelectionMode;
                        // Copies the axes before StopSelection, so the same mode and selection can
                        // be restored after measuring.
                        var savedAxes = new List<Axis>();

                        foreach (Axis ax in _SelectedAxes)
                        {
                            savedAxes.Add(ax);
                        }

                        StopSelection();
                        // Escape cancelling is off only while the distance query runs.
                        IsEscapeCancelActive = false;
                        Millimeter distance = _Editor.GetDistance();
                        IsEscapeCancelActive = true;

                        // A null distance, or completion of the command during the query
                        // (OnComplete sets _IsCompleting), leaves the selection stopped.
                        if (!_IsCompleting && distance != null)
                        {
                            StartSelection(mode, savedAxes);
                            RegeneratePlaneBasedAxis();

                            // Millimeter.Invalid restores the selection without changing the
                            // length; a measured 350 mm sets PlaneBarLength to 350 and raises its
                            // notification.
                            if (distance != Millimeter.Invalid)
                            {
                                PlaneBarLength = distance;
                                NotifyPropertyChanged(nameof(PlaneBarLength));
                            }
                        }
                    }
                );
            }
        }

        // Methods
        protected override void LoadLibEntry(ParametricProfileLibEntry entry)
        {
            base.LoadLibEntry(entry);
            // A library entry replaces the profile settings, so the definition and the item number
            // are rebuilt.
            InvalidateDefinition();
        }

        /// <summary>
        /// 	Starts the selection.
        /// </summary>
        protected virtual bool StartSelection(AxisSelectionMode selectionMode, IReadOnlyCollection<Axis> preselection = null)
        {
            // Writes the field, not the property, so being called from the SelectionMode setter
            // does not recurse; the preselection is not used here.
            _SelectionMode = selectionMode;

            NotifyPropertyChanged(nameof(SelectionText));
            return true;
        }

        /// <summary>
        /// 	Stops the selection.
        /// </summary>
        protected virtual void StopSelection()
        {
        }

        /// <summary>
        /// 	Refresh the Plane based bar. (PlaneBarLength != 0)
        /// </summary>
        protected virtual void RegeneratePlaneBasedAxis()
        {
        }

        /// <summary>
        /// Hook for redrawing the preview, called from InvertAxes and from the callback queued by
        /// InvalidateDefinition.
        /// </summary>
        protected virtual void UpdateSelectionGraphic()
        {
        }

        private void InvalidateDefinition(bool withItemNumber = true)
        {
            // Without a valid profile and an insert position no definition can be built, so
            // SelectedDefinition becomes null, and IsItemNumberValid then treats a number already
            // in the database as taken.
            if (CurrentProfile == null || !CurrentProfile.Validate() || !SelectedInsertPosition.HasValue)
            {
                SelectedDefinition = null;
                return;
            }

            SelectedDefinition = CreateCurrentBarDefinition();

            if (withItemNumber)
            {
                UpdateItemNumber();
            }

            // update preview next time UI is ready
            if (_IsPreviewValid)
            {
                // The flag is reset inside the callback, after the graphic is updated; changing
                // material, rotation and insert position in one pass queues a single callback that
                // draws the latest definition.
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    UpdateSelectionGraphic();
                    _IsPreviewValid = true;
                });
                _IsPreviewValid = false;
            }
        }

        private void UpdateItemNumber()
        {
            // The first part reference's part definition is the one whose item number is looked
            // up.
            IBarPartDefinition barPartDefinition = SelectedDefinition.PartReferences.First().PartDefinition;

            string number = _ItemNumbersManager.GetItemNumberValue(barPartDefinition);

            // No number is stored for this definition, so the current number is cleared only if
            // the database already holds it; a new number the user entered is kept.
            if (number == null)
            {
                if (_ItemNumbersManager.Has(ItemNumber))
                {
                    ItemNumber = ProfileItemNumber.Empty;
                    BarPartDefinition.ChangeItemNumber(barPartDefinition as BarPartDefinition, ProfileItemNumber.Empty);
                }
            }
            else
            {
                // A number stored for this definition is adopted and written onto the part
                // definition.
                ItemNumber = new ProfileItemNumber(number);
                BarPartDefinition.ChangeItemNumber(barPartDefinition as BarPartDefinition, ItemNumber);
            }

            NotifyPropertyChanged(nameof(IsItemNumberValid));
            NotifyPropertyChanged(nameof(ItemNumberEnabled));
        }

        /// <summary>
        /// 	Updates the selection.
        /// </summary>
        protected void UpdateSelection()
        {
            if (!ToPlaneActive)
            {
                // More than one selected axis disables the to-plane option, which matches
                // CreateBars accepting only one axis in cut plane mode.
                IsToPlaneEnabled = (_SelectedAxes.Count > 1) ? false : true;
            }
            else
            {
                if (_SelectedAxes.Count > 0)
                {
                    // Axis lengths are in centimetres; a 120 cm axis gives a PlaneBarLength of
                    // 1200 mm, and because to-plane mode is active the setter does not regenerate.
                    PlaneBarLength = new Centimeter(_SelectedAxes.First().Length).ToMillimeter();
                }
                IsToPlaneEnabled = true;
            }

            NotifyPropertyChanged(nameof(SelectionText));
            RefreshWindow();
        }

        /// <summary>
        /// 	Clears the selection.
        /// </summary>
        public override void ClearSelection() => IsToPlaneEnabled = true;

        /// <summary>
        /// 	Determines whether this instance has selection.
        /// </summary>
        public override bool HasSelection() => _SelectedAxes?.Count > 0;

        protected override void CreateProfile()
        {
            base.CreateProfile();
            InvalidateDefinition();
        }

        protected override void ChangeProfileParameters()
        {
            base.ChangeProfileParameters();
            InvalidateDefinition();
        }

        private bool ConfirmItemNumberOverwrite(ProfileItemNumber itemNumber)
        {
            // True only when the user confirms with OK; {0} is the item number and {1} a line
            // break used twice. It is passed to CanChangeItemNumber as a callback.
            return (MessageBoxResult.OK == MessageBox(
                string.Format(Core.Text.DB["PLT_FastenersMain_009", "Artikelnummer \"{0}\" ist bereits in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer neu zugewiesen werden?"], itemNumber.Value, Environment.NewLine), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk));
        }

        private bool ConfirmItemNumberDelete(ProfileItemNumber itemNumber)
        {
            return (MessageBoxResult.OK == MessageBox(
                string.Format(Core.Text.DB["PLT_FastenersMain_010", "Für diese Definition ist eine Artikelnummer in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer entfernt werden?"], itemNumber.Value, Environment.NewLine), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk));
        }

        protected override bool AddToDatabase()
        {
            // Rebuilds the definition from the current settings without resyncing the item number,
            // so the number in the input is the one stored.
            InvalidateDefinition(false);

            IBarPartDefinition barPart = SelectedDefinition.PartReferences.First().PartDefinition;
            // The item number manager may ask through the two confirmation callbacks, and a
            // refusal stops before anything is written.
            if (!_ItemNumbersManager.CanChangeItemNumber(barPart, ConfirmItemNumberOverwrite, ConfirmItemNumberDelete))
            {
                return false;
            }

            NotifyPropertyChanged(nameof(IsItemNumberValid));

            if (base.AddToDatabase())
            {
                // The item number is registered only after the base has stored the definition.
                _ItemNumbersManager.Add(barPart);

                // If there was an existing item number. Check again to refresh DB name.
                NotifyPropertyChanged(nameof(IsItemNumberValid));

                return true;
            }

            return false;
        }

        protected override ProfileProperties GetProfileProperties(MaterialProfiles profiles, Material material)
        {
            return null;
        }

        private BarDefinition CreateCurrentBarDefinition()
        {
            // Throws instead of returning null, so callers check validity first, as
            // InvalidateDefinition does.
            if (!CurrentProfile.Validate())
            {
                throw new InvalidOperationException("The current profile is not valid.");
            }

            // Name and ItemNumber are read at this moment, so later edits need a new definition.
            return BarDefinition.Create(CurrentProfile, SelectedInsertPosition.Value, RotationAngle, Name, ItemNumber, SelectedMaterial);
        }

        private bool CreateBars()
        {
            // One variant definition is shared by every bar created in this call.
            var definition = new BarVariantDefinition(SelectedDefinition);

            var bars = new List<IBar>();

            // Cut plane mode needs both BorderFace selection and an active to-plane option.
            bool iscutPlaneMode = SelectionMode == AxisSelectionMode.BorderFace && ToPlaneActive;

            ICutPlaneTool cutPlane = null;
            if (iscutPlaneMode)
            {
                // The cut plane belongs to a single picked face. The check runs before
                // BeginUpdate, so with several axes it throws before any bar is added.
                if (_SelectedAxes.Count != 1)
                    throw new Exception("Only one axis is possible for cutPlaneMode");

                cutPlane = GetLastSelectedCutTool();
            }

            // BeginUpdate and EndUpdate enclose all bar additions on the work element.
            _WorkElement.BeginUpdate();

            foreach (Axis ax in _SelectedAxes)
            {
                // An inverted copy is used, so the stored selection stays unchanged.
                Axis axReversed = InvertAxes ? ax.InvertedCopy() : ax;

                IBar bar = _WorkElement.Source.AddBar(axReversed, definition);

                if (iscutPlaneMode)
                {
                    // Adds one cut plane entry per cut class of the new bar, with zero offset and
                    // a flag that is the negation of InvertAxes.
                    var classes = BarHelper.GetCutClasses(bar);
                    var cutPlaneDatas = new List<BarCutPlaneData>();
                    foreach (var cl in classes)
                    {
                        cutPlaneDatas.Add(new BarCutPlaneData(cl, Millimeter.Null, !InvertAxes));
                    }

                    bar.SetCutPlane(cutPlane, cutPlaneDatas);
                }

                bars.Add(bar);
                // Pumps pending dispatcher events after each bar is added.
                Extensions.DispatcherHelper.DoEvents();
            }

            _WorkElement.EndUpdate(null);

            // ClearSelection here only re-enables the to-plane option.
            ClearSelection();

            return true;
        }

        public virtual ICutPlaneTool GetLastSelectedCutTool()
        {
            throw new NotImplementedException();
        }

        protected override bool CanApply(out string errorMessage)
        {
            if (!base.CanApply(out errorMessage))
            {
                return false;
            }

            // Returns without a message of its own, so errorMessage keeps whatever base.CanApply
            // left in it.
            if (HasValidationErrors)
            {
                return false;
            }

            // The checks run in this order, so the first one that fails supplies the message.
            if (_SelectedAxes.Count <= 0)
            {
                errorMessage = Core.Text.DB["PLT_CreateParametricProfile_008", "Keine Achse ausgewählt"];
                return false;
            }

            if (CurrentProfile == null)
            {
                errorMessage = Core.Text.DB["PLT_CreateParametricProfile_009", "Kein Profil ausgewählt"];
                return false;
            }

            if (!CurrentProfile.Validate())
            {
                errorMessage = Core.Text.DB["PLT_CreateParametricProfile_010", "Ungültiger Geometrie-Parameter"];
                return false;
            }

            if (SelectedMaterial == null)
            {
                errorMessage = Core.Text.DB["PLT_CreateParametricProfile_011", "Kein Material ausgewählt"];
                return false;
            }

            return true;
        }

        protected override bool OnApply()
        {
            // Rebuilt here so the definition reflects the name and item number at the moment of
            // applying.
            SelectedDefinition = CreateCurrentBarDefinition();

            IBarPartDefinition barPart = SelectedDefinition.PartReferences.First().PartDefinition;
            if (!_ItemNumbersManager.CanChangeItemNumber(barPart, ConfirmItemNumberOverwrite, ConfirmItemNumberDelete))
            {
                return false;
            }

            // After the bars are created, the database follows the part: a part with an item
            // number is added and a part without one is removed.
            if (CreateBars())
            {
                if (barPart.ItemNumber.HasValue)
                {
                    _ItemNumbersManager.Add(barPart);
                }
                else
                {
                    _ItemNumbersManager.Remove(barPart);
                }

                NotifyPropertyChanged(nameof(IsItemNumberValid));
                return true;
            }

            return false;
        }

        protected override void OnComplete()
        {
            // Set before the editor closes, so a distance query still running in
            // CmdMeasureToPlaneDistance does not restart selection afterwards.
            _IsCompleting = true;
            _Editor?.Close();
            base.OnComplete();
        }

        public Axis RefreshAxis(Axis ax)
        {
            if (SelectionMode == AxisSelectionMode.BorderFace)
            {
                // In BorderFace mode the axis keeps its start and normal, and its end lies
                // PlaneBarLength, converted to centimetres, along the direction; 500 mm moves the
                // end by Direction * 50. Other modes return the axis unchanged.
                return new Axis(ax.Start, ax.Start.Moved(ax.Direction * PlaneBarLength.ToCentimeter().Value), ax.Normal);
            }
            else
                return ax;
        }
    }
}
