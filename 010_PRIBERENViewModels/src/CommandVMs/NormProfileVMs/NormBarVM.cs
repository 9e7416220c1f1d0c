/*
 * Backs a WPF picker for standard bar profiles: it builds a tree of profile families from the norm
 * parts library, tracks the selected family, material, rotation, insertion point and item number,
 * and turns them into an IBarDefinition with preview geometry and section values. Most setters
 * funnel into UpdateDefinition, which rebuilds SelectedDefinition, then refreshes physical values
 * and preview, while UpdateItemNumber syncs the item number with the item numbers manager. The
 * profile tree can be searched on a background OneTaskProcessor and filtered by NORM_FILTER
 * categories. The previous selection and the filter settings sit in static fields, so every
 * instance and subclass shares them. Subclasses supply the selection handling and the profile
 * property calculation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DalreLor;
using BRAVATEC.Wrappers;
using PRIBEREN.NetMath;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.ViewModels.Tasks;

// ReSharper disable once CheckNamespace

namespace PRIBEREN.ViewModels.CommandVMs.NormProfileVMs
{
    /// <summary>
    /// Base view model for commands that place standard bar profiles; subclasses decide what the
    /// selection is and how profile properties are computed for a material.
    /// </summary>
    public abstract class NormBarVM : CommandVM
    {
        /// <summary>
        /// Runs the search work so that PerformSearch is called with a cancellation token per
        /// request; disposed in Dispose(true).
        /// </summary>
        private readonly OneTaskProcessor _Procesor;

        private bool _Disposed;
        /// <summary>
        /// Static, so a profile remembered by SetPreSelectedDefinition on one instance is restored
        /// by Restoreselection on the next.
        /// </summary>
        private static NormProfileDefinition _PreviousSelection;
        protected readonly IItemNumbersManager _ItemNumbersManager;
        private readonly IERPSystem _ErplusSystem;
        private NormProfileTreeVM _LastSelectedProfile;
        private NormProfileTreeVM _SelectedNormProfileVM;
        private NormBarInsertPosition _SelectedInsertPosition;
        private bool _IsPreviewValid = true;
        /// <summary>
        /// Set while OnSelectedProfileChanged assigns SelectedNormProfileVM itself, so the setter
        /// does not call back into OnSelectedProfileChanged a second time.
        /// </summary>
        private bool _IsUpdatedInVM = false;
        private IBarDefinition _SelectedDefinition;
        private bool _RotationButtonsEnabled;
        private Degree _RotationAngle;
        private Material _SelectedMaterial;
        private ProfileItemNumber _ItemNumber;
        private ICommand _CmdGetItemNumber;
        private ICommand _CmdTurnClockwise, _CmdTurnCounterclockwise, _CmdRemoveSelection;
        private bool _InvertAxes;
        private string _SearchText;
        private ICommand _CmdSearch;
        private ICommand _CmdFilter;
        /// <summary>
        /// The filter fields are static, so the filter switch, the chosen categories and the
        /// obsolete option carry over between instances.
        /// </summary>
        private static bool _IsFilterChecked = false;
        private static HashSet<NORM_FILTER> _FilterType = new HashSet<NORM_FILTER>()
            { NORM_FILTER.NORMAL_TRAGPROFIL, NORM_FILTER.LAGENPROFIL, NORM_FILTER.STUETZENPROFIL, NORM_FILTER.RINNENPROFIL, NORM_FILTER.SONDERPROFIL, NORM_FILTER.TRAPEZBLECHPROFIL, NORM_FILTER.ZUBEHOER };
        private static bool _AddObsoleteDefinitions = false;
        private HashSet<NORM_FILTER> _OldFilterType;

        public abstract string SelectionText { get; }
        protected abstract ProfileProperties GetProfileProperties(MaterialProfiles profiles, Material material);
        protected abstract bool HasSelection();
        public abstract void UpdateSelection();
        public abstract void ClearSelection();
        /// <summary>
        /// Fills Materials from the bar materials of the current material library, then adds
        /// Material.Multi as the last entry.
        /// </summary>
        public NormBarVM(IApplication application, IERPSystem ERPSystem)
        {
            _ItemNumbersManager = application.ItemNumbersManager;
            foreach (Material mat in application.CurrentMaterialLib.BarMaterials)
            {
                Materials.Add(new Tuple<Material, string>(mat, mat.DisplayName));
            }

            Materials.Add(new Tuple<Material, string>(Material.Multi, Material.Multi.DisplayName));
            // Profile definitions are looked up in the current UI language; a null result leaves
            // NormProfileRoot unset and skips filtering.
            List<ProfileDataTree> nodes = NormPartsLibrary.GetProfileDefinitions(application.Settings.CurrentLanguage.ConvertToString())?.Nodes;
            _Procesor = new OneTaskProcessor();
            if (nodes != null)
            {
                // Each node replaces NormProfileRoot, so the root that stays wraps the last node
                // in the list.
                foreach (ProfileDataTree node in nodes)
                {
                    NormProfileRoot = new NormProfileTreeRootVM(node, this);
                }

                // Because _IsFilterChecked is static, the setter does nothing when it is already
                // true, so the stored filter is also applied explicitly to the freshly built tree.
                IsFilterChecked = true;
                if (IsFilterChecked)
                {
                    FilterItems(FilterType, AddObsoleteDefinitions);
                }
            }

            _ErplusSystem = ERPSystem;
            // ERPVisibility depends only on whether an ERP system was passed in, so it is raised
            // once here after assignment.
            NotifyPropertyChanged(nameof(ERPVisibility));
            PersistentPropertyVM = new PersistentPropertyVM(this, "NormBarVM");
        }

        /// <summary>
        /// Stores the current definition in the shared static field for a later Restoreselection
        /// call.
        /// </summary>
        protected void SetPreSelectedDefinition()
        {
            _PreviousSelection = SelectedNormProfileVM?.GetSelectedProfileDefinition();
        }

        /// <summary>
        /// Depth-first walk that returns the first node without children; a null tree yields null.
        /// </summary>
        private static NormProfileTreeVM GetFirstItem(NormProfileTreeVM tree)
        {
            if (tree?.Children == null || tree.Children.Count == 0)
            {
                return tree;
            }

            foreach (NormProfileTreeVM item in tree.Children)
            {
                NormProfileTreeVM i = GetFirstItem(item);
                if (i != null)
                {
                    return i;
                }
            }

            return null;
        }

        #region Properties

        #region NormProfiles

        public NormProfileTreeRootVM NormProfileRoot { get; set; }

        /// <summary>
        /// Changes are ignored while the root is searching, so tree updates during a search cannot
        /// replace the selection. A non-null value is marked selected and remembered in
        /// _LastSelectedProfile for re-selection after a search.
        /// </summary>
        public NormProfileTreeVM SelectedNormProfileVM
        {
            get => _SelectedNormProfileVM;
            set
            {
                if (_SelectedNormProfileVM != value && !NormProfileRoot.IsSearching)
                {
                    _SelectedNormProfileVM = value;
                    if (_SelectedNormProfileVM != null)
                    {
                        _SelectedNormProfileVM.IsSelected = true;
                        _LastSelectedProfile = _SelectedNormProfileVM;
                    }

                    if (!_IsUpdatedInVM)
                    {
                        // Passes false so material, rotation and insertion point are kept when the
                        // user picks another tree node.
                        OnSelectedProfileChanged(_SelectedNormProfileVM?.GetSelectedProfileDefinition(), false);
                    }

                    NotifyPropertyChanged(nameof(SelectedNormProfileVM));
                }
            }
        }

        public Visibility ERPVisibility
        {
            get
            {
                if (_ErplusSystem == null)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }


        /// <summary>
        /// Visible only when the selected node has at least one variant; a null Variants list
        /// counts as zero.
        /// </summary>
        public Visibility VariantsVisibility
        {
            get
            {
                if (SelectedNormProfileVM != null && (SelectedNormProfileVM.Variants?.Count ?? 0) > 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility NominalDimensionsVisibility
        {
            get { return SelectedNormProfileVM != null ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Shown only when the nominal dimension allows a radius range; with no nominal dimension
        /// both sides are null and equal, so it stays collapsed.
        /// </summary>
        public Visibility RadiusVisibility
        {
            get
            {
                if (SelectedNormProfileVM != null && SelectedNormProfileVM.SelectedNomDimension?.RadiusMin != SelectedNormProfileVM.SelectedNomDimension?.RadiusMax)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
        #endregion

        #region Previewfields
        /// <summary>
        /// Built fresh on each read from the profiles of the first part reference only; null when
        /// there is no definition, an empty list when that part is missing.
        /// </summary>
        public ICollection<GeometryPreviewItem> PreviewItems
        {
            get
            {
                if (SelectedDefinition == null)
                {
                    return null;
                }

                List<GeometryPreviewItem> retVal = new List<GeometryPreviewItem>();
                IBarPartDefinition netProfile = SelectedDefinition.PartReferences?.FirstOrDefault()?.PartDefinition;
                if (netProfile != null)
                {
                    foreach (MaterialProfile profile in netProfile.Profiles)
                    {
                        retVal.Add(new GeometryPreviewItem(profile));
                    }
                }

                return retVal;
            }
        }

        public Dictionary<NormBarInsertPosition, Point2D> InsertionPoints { get; protected set; }

        public ObservableCollection<Tuple<NormBarInsertPosition, string>> AvailableInsertPositions { get; set; } = new ObservableCollection<Tuple<NormBarInsertPosition, string>>();

        /// <summary>
        /// A value not present in AvailableInsertPositions, for example a persisted one that the
        /// current profile lacks, falls back to NullPoint before the definition is rebuilt.
        /// </summary>
        [Persistent]
        public NormBarInsertPosition SelectedInsertPosition
        {
            get => _SelectedInsertPosition;

            set
            {
                if (_SelectedInsertPosition != value)
                {
                    _SelectedInsertPosition = AvailableInsertPositions.Any(item => item.Item1 == value) ? value : NormBarInsertPosition.NullPoint;
                    NotifyPropertyChanged(nameof(SelectedInsertPosition));
                    UpdateDefinition();
                }
            }
        }

        protected virtual void UpdateSelectionGraphic()
        {
        }

        /// <summary>
        /// Rebuilds SelectedDefinition from the current profile, angle, item number, material and
        /// insert position; the Different item number is passed as Empty.
        /// </summary>
        protected void UpdateDefinition()
        {
            ProfileItemNumber itemNumber = ItemNumber == ProfileItemNumber.Different ? ProfileItemNumber.Empty : ItemNumber;
            SelectedDefinition = BarDefinition.Create(SelectedProfileDefinition, RotationAngle, itemNumber,
                SelectedMaterial, _SelectedInsertPosition, InsertionPoints);
            // The first change queues one deferred redraw and marks the preview invalid, so the
            // immediate UpdatePreview below and any further changes skip notifying until the
            // queued callback restores the flag and raises PreviewItems once.
            if (SelectedDefinition != null && _IsPreviewValid)
            {
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    UpdateSelectionGraphic();
                    _IsPreviewValid = true;
                    UpdatePreview();
                });
                _IsPreviewValid = false;
            }

            UpdatePhysicalValues();
            UpdatePreview();
        }

        protected NormProfileDefinition SelectedProfileDefinition => SelectedNormProfileVM?.GetSelectedProfileDefinition();

        /// <summary>
        /// With useDefaultValues true the tree selection, nominal dimension, variant, radius and
        /// default material are taken from newProfile; with false only the dependent state is
        /// refreshed.
        /// </summary>
        public void OnSelectedProfileChanged(NormProfileDefinition newProfile, bool useDefaultValues = true)
        {
            if (useDefaultValues)
            {
                _IsUpdatedInVM = true;
                // FindDefinitionFamily locates the family node by key; the flag keeps the setter
                // from re-entering this method with useDefaultValues false.
                SelectedNormProfileVM = NormProfileRoot.FindDefinitionFamily(newProfile?.Key);
                _IsUpdatedInVM = false;
                if (SelectedNormProfileVM != null && SelectedNormProfileVM.IsNormPart)
                {
                    // First has no fallback, so newProfile's NominalSize must match one nominal
                    // dimension label of the found family.
                    SelectedNormProfileVM.SelectedNomDimension = SelectedNormProfileVM.NominalDimensions.First(d => d.Label == newProfile.NominalSize);
                    SelectedNormProfileVM.SelectedVariant = SelectedNormProfileVM.Variants?.Find(v => v.InternalName == newProfile.Variant);
                    SelectedNormProfileVM.UpdateRadius(newProfile.Radius);
                }

                // The field is written directly to avoid the setter's UpdateDefinition and
                // UpdateItemNumber calls, which run once at the end of this method.
                _SelectedMaterial = newProfile?.Family?.DefaultMaterial;
            }

            NotifyPropertyChanged(nameof(SelectedMaterial));
            RefreshItemVisibility();
            // Order matters: insertion points must exist before ReinitInsertPositions lists them,
            // the definition needs the reset position and angle, and UpdateItemNumber reads the
            // new SelectedDefinition.
            InsertionPoints = GenerateInsertPositions(newProfile);
            ReinitInsertPositions(useDefaultValues);
            UpdateDefinition();
            UpdateItemNumber();
        }

        internal void RefreshItemVisibility()
        {
            NotifyPropertyChanged(nameof(VariantsVisibility));
            NotifyPropertyChanged(nameof(NominalDimensionsVisibility));
            NotifyPropertyChanged(nameof(RadiusVisibility));
        }

        public ICollection<GeometryPreviewItem> CurrentPreviewItems { get; private set; }

        public IBarDefinition SelectedDefinition
        {
            get => _SelectedDefinition;

            protected set
            {
                if (_SelectedDefinition != value)
                {
                    _SelectedDefinition = value;
                    NotifyPropertyChanged(nameof(SelectedDefinition));
                }
            }
        }

        /// <summary>
        /// The getter recomputes the flag from the angle and raises a change when it differs from
        /// the stored value, so reading it can notify; it is false only while the angle is
        /// Degree.Different.
        /// </summary>
        public bool RotationButtonsEnabled
        {
            get
            {
                bool result = _RotationAngle == Degree.Different ? false : true;
                if (result != _RotationButtonsEnabled)
                {
                    _RotationButtonsEnabled = result;
                    NotifyPropertyChanged(nameof(RotationButtonsEnabled));
                }

                return _RotationButtonsEnabled;
            }
            set
            {
                if (_RotationButtonsEnabled != value)
                {
                    _RotationButtonsEnabled = value;
                    NotifyPropertyChanged(nameof(RotationButtonsEnabled));
                }
            }
        }

        [Persistent]
        public Degree RotationAngle
        {
            get => _RotationAngle;
            // Values are brought into 0 to below 360: for example -90 is not reduced by the modulo
            // step and then becomes 360 - 90 = 270.
            set
            {
                if (value.Value >= 360 || value.Value <= -360)
                {
                    value %= 360;
                }

                if (value.Value < 0)
                {
                    value = new Degree(360 - (value.Value * -1));
                }

                if (_RotationAngle != value)
                {
                    _RotationAngle = value;
                    NotifyPropertyChanged(nameof(RotationAngle));
                    RotationButtonsEnabled = _RotationAngle == Degree.Different ? false : true;
                    UpdateDefinition();
                }
            }
        }

        /// <summary>
        /// Skipped while a deferred redraw from UpdateDefinition is pending, so PreviewItems is
        /// raised once after the graphic update.
        /// </summary>
        protected virtual void UpdatePreview()
        {
            if (_IsPreviewValid)
            {
                NotifyPropertyChanged(nameof(PreviewItems));
            }
        }

        /// <summary>
        /// Re-applies the shared previous selection when it is still valid; otherwise descends
        /// through first children, expanding each, until it reaches a norm part and selects that
        /// one. The fallback needs a non-empty tree whose first branch ends in a norm part.
        /// </summary>
        protected void Restoreselection()
        {
            if (_PreviousSelection?.Valid ?? false)
            {
                OnSelectedProfileChanged(_PreviousSelection, true);
            }
            else
            {
                NormProfileTreeVM profileTreeVM = NormProfileRoot.NormProfiles.First();

                while (!profileTreeVM.IsNormPart)
                {
                    profileTreeVM.IsExpanded = true;
                    profileTreeVM = profileTreeVM.Children.First();
                }

                OnSelectedProfileChanged(profileTreeVM.GetSelectedProfileDefinition(), true);
            }
        }
        #endregion

        #region Material

        public ICollection<Tuple<Material, string>> Materials { get; } = new List<Tuple<Material, string>>();

        /// <summary>
        /// A new material rebuilds the definition first, because UpdateItemNumber reads the part of
        /// the new definition.
        /// </summary>
        public Material SelectedMaterial
        {
            get => _SelectedMaterial;
            set
            {
                if (_SelectedMaterial != value)
                {
                    _SelectedMaterial = value;
                    UpdateDefinition();
                    UpdateItemNumber();
                    NotifyPropertyChanged(nameof(SelectedMaterial));
                }
            }
        }
        #endregion

        #region ItemNumber

        public ProfileItemNumber ItemNumber
        {
            get => _ItemNumber;
            set
            {
                if (_ItemNumber != value)
                {
                    _ItemNumber = value;
                    NotifyPropertyChanged(nameof(ItemNumber));
                    NotifyPropertyChanged(nameof(IsItemNumberValid));
                }
            }
        }

        /// <summary>
        /// Item numbers can be edited only for a valid profile with one concrete material;
        /// Material.Multi disables them.
        /// </summary>
        public bool ItemNumberEnabled
        {
            get => (SelectedProfileDefinition?.Valid ?? false) && SelectedMaterial != null && SelectedMaterial != Material.Multi;
        }

        /// <summary>
        /// Null counts as invalid. Otherwise valid when the number is blank, no definition exists,
        /// the manager does not know it, or the manager's value for this part equals it; a number
        /// already registered for another part is invalid.
        /// </summary>
        public bool IsItemNumberValid => ItemNumber != null && (!ItemNumber.HasValue || SelectedDefinition == null || !_ItemNumbersManager.Has(ItemNumber) ||
                                         _ItemNumbersManager.GetItemNumberValue(SelectedDefinition.PartReferences.First().PartDefinition) == ItemNumber.Value);

        public ICommand CmdGetItemNumber
        {
            get { return _CmdGetItemNumber ?? (_CmdGetItemNumber = new RelayCommand(o => { ReadItemNumberFromERP(); })); }
        }

        /// <summary>
        /// Looks the selected node's label up in the ERP system and accepts only a
        /// ProfileItemNumber; any other item type shows a message and leaves ItemNumber unchanged.
        /// </summary>
        private void ReadItemNumberFromERP()
        {
            if (_ErplusSystem == null)
                return;

            if (!_ErplusSystem.Connect(out string msg))
            {
                MessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            var item = _ErplusSystem.FindItem(SelectedNormProfileVM.Label, string.Empty);
            if (item != PRIBEREN.Model.Definitions.Properties.ItemNumber.Empty)
            {
                if (item is ProfileItemNumber profileItemNumber)
                {
                    ItemNumber = profileItemNumber;
                }
                else
                {
                    string text = Text.DB["PLT_NormBar_002", "Ausgewählte Artikelnummer ist nicht vom PROFILE Typ"];
                    MessageBox(text, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Syncs ItemNumber with the manager for the first part of the definition and also writes
        /// it onto that part.
        /// </summary>
        protected void UpdateItemNumber()
        {
            if (SelectedDefinition == null)
            {
                ItemNumber = null;
            }
            else
            {
                IBarPartDefinition part = SelectedDefinition.PartReferences.First().PartDefinition;

                string newItemNumber = _ItemNumbersManager.GetItemNumberValue(part);
                // The manager has no number for this part: a null number becomes Empty, a number
                // the manager knows is cleared because it belongs elsewhere, and any other typed
                // number is kept.
                if (newItemNumber == null)
                {
                    if (ItemNumber == null)
                    {
                        ItemNumber = ProfileItemNumber.Empty;
                    }
                    else if (_ItemNumbersManager.Has(ItemNumber))
                    {
                        ItemNumber = ProfileItemNumber.Empty;
                        BarPartDefinition.ChangeItemNumber(part as BarPartDefinition, ProfileItemNumber.Empty);
                    }
                }
                else
                {
                    // The manager's number wins and is written back to the part definition.
                    ItemNumber = new ProfileItemNumber(newItemNumber);
                    BarPartDefinition.ChangeItemNumber(part as BarPartDefinition, ItemNumber);
                }
            }
            NotifyPropertyChanged(nameof(IsItemNumberValid));
            NotifyPropertyChanged(nameof(ItemNumberEnabled));
        }
        #endregion



        #region Commands

        /// <summary>
        /// Subtracting 90 goes through the RotationAngle setter, so 0 turns into -90 and is
        /// normalised to 270.
        /// </summary>
        public ICommand CmdTurnClockwise => _CmdTurnClockwise ?? (_CmdTurnClockwise = new RelayCommand(o =>
        {
            RotationAngle -= new Degree(90);
        }));

        public ICommand CmdTurnCounterclockwise => _CmdTurnCounterclockwise ?? (_CmdTurnCounterclockwise = new RelayCommand(o =>
        {
            RotationAngle += new Degree(90);
        }));

        /// <summary>
        /// Enabled only while the subclass reports a selection.
        /// </summary>
        public ICommand CmdRemoveSelection => _CmdRemoveSelection ?? (_CmdRemoveSelection = new RelayCommand((param) =>
        {
            ClearSelection();
        }, (param) =>
        {
            return HasSelection();
        }
        ));

        /// <summary>
        /// Only the selection graphic is redrawn; the definition is not rebuilt.
        /// </summary>
        public bool InvertAxes
        {
            get => _InvertAxes;

            set
            {
                if (_InvertAxes != value)
                {
                    _InvertAxes = value;
                    UpdateSelectionGraphic();
                }
            }
        }

        public string StaticValues { get; private set; }
        public string Weight { get; private set; }
        public string Perimeter { get; private set; }
        public string Area { get; private set; }
        #endregion
        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Guarded by _Disposed, so repeated calls do nothing; the processor is released only on
        /// the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_Disposed)
            {
                if (disposing)
                {
                    _Procesor.Dispose();
                }
                _Disposed = true;
            }
        }
        #endregion

        #region Search

        /// <summary>
        /// When non-empty text is entered, the current selection is remembered so
        /// ExpandSelectedItem can re-select it after the search.
        /// </summary>
        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                if (_SearchText != value)
                {
                    if (!string.IsNullOrEmpty(value) && SelectedNormProfileVM != null)
                    {
                        _LastSelectedProfile = SelectedNormProfileVM;
                    }

                    _SearchText = value;
                    NotifyPropertyChanged(nameof(SearchText));
                }
            }
        }

        /// <summary>
        /// Deselects the tree, runs the search, then expands and re-selects the remembered profile;
        /// the two UI steps are queued at idle priorities so they run after pending dispatcher
        /// work. Enabled only while the root holds backed-up profiles.
        /// </summary>
        public ICommand CmdSearch => _CmdSearch ?? (_CmdSearch = new RelayCommand(async (param) =>
        {
            if (!(param is string searchString))
                return;

            await Dispatcher.CurrentDispatcher.InvokeAsync(
                new Action(() =>
                {
                    DeselectAllItems();
                }), DispatcherPriority.ContextIdle);

            await SearchCommandAsync(searchString);
            

            await Dispatcher.CurrentDispatcher.InvokeAsync(
                new Action(() =>
                {
                    ExpandSelectedItem();
                }), DispatcherPriority.ApplicationIdle);
        }, (param) => { return NormProfileRoot.BackupProfilesCount != 0; }));

        /// <summary>
        /// ToList copies the top-level nodes before the loop, so changes to NormProfiles while
        /// items are deselected do not disturb iteration.
        /// </summary>
        private void DeselectAllItems()
        {
            foreach (NormProfileTreeVM item in NormProfileRoot.NormProfiles.ToList())
            {
                item.DeSelectTillEnd();
            }
        }

        /// <summary>
        /// Expands the path to the remembered profile and re-selects it only if it still lies under
        /// one of the current top-level nodes after the search.
        /// </summary>
        private void ExpandSelectedItem()
        {
            if (_LastSelectedProfile != null)
            {
                _LastSelectedProfile.ExpandTillRoot();
                foreach (NormProfileTreeVM item in NormProfileRoot.NormProfiles.ToList())
                {
                    if (IsItemVisibleInView(item, _LastSelectedProfile))
                    {
                        SelectedNormProfileVM = _LastSelectedProfile;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recursive reference-equality search of toCompare in the subtree rooted at normProfile.
        /// </summary>
        private bool IsItemVisibleInView(NormProfileTreeVM normProfile, NormProfileTreeVM toCompare)
        {
            if (normProfile == toCompare)
            {
                return true;
            }

            foreach (NormProfileTreeVM item in normProfile.Children)
            {
                if (IsItemVisibleInView(item, toCompare))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each call gets its own CancellationTokenSource handed to the processor with the search;
        /// returns the int from PerformSearch, or -1 after logging an exception.
        /// </summary>
        protected async Task<int> SearchCommandAsync(string searchString)
        {
            try
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                Func<int> action = () =>
                {
                    return NormProfileRoot.PerformSearch(searchString, cts.Token);
                };

                return await _Procesor.ExecuteOneTask(action, cts);
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }

            return -1;
        }
        #endregion

        #region Filter
        /// <summary>
        /// Switching on re-applies the stored categories, switching off applies an empty set;
        /// FilterType itself is left untouched either way.
        /// </summary>
        public bool IsFilterChecked
        {
            get => _IsFilterChecked;
            set
            {
                if (_IsFilterChecked != value)
                {

                    _IsFilterChecked = value;
                    if (_IsFilterChecked)
                    {
                        FilterItems(FilterType, AddObsoleteDefinitions);
                    }
                    else
                    {
                        FilterItems(new HashSet<NORM_FILTER>(), AddObsoleteDefinitions);
                    }

                    NotifyPropertyChanged(nameof(IsFilterChecked));


                }
            }
        }

        /// <summary>
        /// Toggles one category in a copy of the set, so FilterType's reference check sees a change
        /// and OldFilterType keeps the previous set. For example, removing the last category leaves
        /// Count 0 and turns the filter switch off.
        /// </summary>
        public ICommand CmdFilter => _CmdFilter ?? (_CmdFilter = new RelayCommand((param) =>
        {
            if (param is NORM_FILTER criterion)
            {
                HashSet<NORM_FILTER> criterias = new HashSet<NORM_FILTER>(FilterType);
                if (criterias.Contains(criterion))
                {
                    criterias.Remove(criterion);
                }
                else
                {
                    criterias.Add(criterion);
                }

                FilterType = criterias;
                FilterItems(criterias, AddObsoleteDefinitions);
                IsFilterChecked = FilterType.Count == 0 ? false : true;
            }
        }, (param) => { return true; }));

        /// <summary>
        /// After the tree is re-filtered, the current node's IsSelected is cleared.
        /// </summary>
        private void FilterItems(HashSet<NORM_FILTER> type, bool withObsoleteDefinitions)
        {
            NormProfileRoot.ApplyCriteria(type, withObsoleteDefinitions);
            if (SelectedNormProfileVM != null)
                SelectedNormProfileVM.IsSelected = false;
        }

        /// <summary>
        /// The setter compares by reference, so only a new set instance counts as a change; the
        /// replaced set is kept in OldFilterType.
        /// </summary>
        [Persistent(IsGroupable = false)]
        public HashSet<NORM_FILTER> FilterType
        {
            get => _FilterType;

            set
            {
                if (_FilterType != value)
                {
                    OldFilterType = _FilterType;
                    _FilterType = value;
                    NotifyPropertyChanged(nameof(FilterType));
                    NotifyPropertyChanged(nameof(FilterTypeEmpty));
                }
            }
        }

        /// <summary>
        /// Changing the option re-applies the current categories at once, whether or not the filter
        /// switch is on.
        /// </summary>
        [Persistent(IsGroupable = false)]
        public bool AddObsoleteDefinitions
        {
            get => _AddObsoleteDefinitions;
            set
            {
                if (_AddObsoleteDefinitions != value)
                {
                    _AddObsoleteDefinitions = value;
                    FilterItems(FilterType, AddObsoleteDefinitions);
                    NotifyPropertyChanged(nameof(AddObsoleteDefinitions));
                }
            }
        }

        public bool FilterTypeEmpty => FilterType.Count == 0 ? true : false;

        public HashSet<NORM_FILTER> OldFilterType
        {
            get => _OldFilterType;

            set
            {
                if (_OldFilterType != value)
                {
                    _OldFilterType = value;
                    NotifyPropertyChanged(nameof(OldFilterType));
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Releases the profile tree before the base completion runs.
        /// </summary>
        protected override void OnComplete()
        {
            NormProfileRoot?.Release();
            base.OnComplete();
        }

        /// <summary>
        /// Returns early without touching the last shown values when the definition, material, part
        /// or properties are missing.
        /// </summary>
        protected void UpdatePhysicalValues()
        {
            if (SelectedDefinition == null || SelectedMaterial == null)
            {
                return;
            }

            IBarPartDefinition part = SelectedDefinition.PartReferences.FirstOrDefault().PartDefinition;
            if (part == null)
            {
                return;
            }

            ProfileProperties properties = GetProfileProperties(part.Profiles, SelectedMaterial);
            if (properties == null)
            {
                return;
            }

            // Uses the document decimal format for all four values, adding cm⁴, kg/m, mm and mm²
            // units.
            string format = DocumentSettingsVM.Instance.DecimalStringFormat;
            StaticValues = "lx: " + properties.Ix.ToString(format) + " cm⁴ ly: " + properties.Iy.ToString(format) + " cm⁴";
            Weight = properties.Weight.Value.ToString(format) + " kg/m";
            Perimeter = properties.Perimeter.Value.ToString(format) + " mm";
            Area = properties.Area.ToString(format) + " mm²";
            NotifyPropertyChanged(nameof(StaticValues));
            NotifyPropertyChanged(nameof(Weight));
            NotifyPropertyChanged(nameof(Perimeter));
            NotifyPropertyChanged(nameof(Area));
        }

        /// <summary>
        /// Pairs each insertion point with the insert position at the same index; null when the
        /// library has no geometry data for the profile. Duplicate positions would make
        /// Dictionary.Add throw.
        /// </summary>
        protected static Dictionary<NormBarInsertPosition, Point2D> GenerateInsertPositions(NormProfileDefinition normProfile)
        {
            var geometryData = NormPartsLibrary.GetGeometryData(normProfile);
            if (geometryData == null)
                return null;

            Dictionary<NormBarInsertPosition, Point2D> dictionary = new Dictionary<NormBarInsertPosition, Point2D>();
            int i = 0;
            foreach (Point2D insertPoint in geometryData.InsertionPoints)
            {
                dictionary.Add(geometryData.InsertPositions[i++], insertPoint);
            }

            return dictionary;
        }

        /// <summary>
        /// Different is always listed first, followed by the positions of the current profile in
        /// dictionary order.
        /// </summary>
        protected void ReinitInsertPositions(bool useDefaultValues)
        {
            AvailableInsertPositions.Clear();
            AvailableInsertPositions.Add(new Tuple<NormBarInsertPosition, string>(NormBarInsertPosition.Different, Core.Text.Different));
            if (InsertionPoints != null)
            {
                foreach (KeyValuePair<NormBarInsertPosition, Point2D> position in InsertionPoints)
                {
                    AvailableInsertPositions.Add(new Tuple<NormBarInsertPosition, string>(position.Key, ConvertNormBarInsertPositionEnumToString(position.Key)));
                }
            }

            // The fields are set directly so no extra UpdateDefinition runs; the caller rebuilds
            // the definition afterwards.
            if (useDefaultValues)
            {
                _RotationAngle = new Degree(0);
                NotifyPropertyChanged(nameof(RotationAngle));
                _SelectedInsertPosition = NormBarInsertPosition.NullPoint;
            }

            NotifyPropertyChanged(nameof(SelectedInsertPosition));
        }

        /// <summary>
        /// Returns localized labels from the text database with the given fallback; Different and
        /// unknown values return the literal "Different".
        /// </summary>
        private static string ConvertNormBarInsertPositionEnumToString(NormBarInsertPosition normBarInsertPosition)
        {
            switch (normBarInsertPosition)
            {
                case NormBarInsertPosition.NullPoint: return Core.Text.DB["PLT_NormBar_001", "Mittelpunkt"];
                case NormBarInsertPosition.BottomLeft: return Core.Text.DB["PLT_ParametricProfile_020", "Unten Links"];
                case NormBarInsertPosition.CenterLeft: return Core.Text.DB["PLT_ParametricProfile_017", "Mitte Links"];
                case NormBarInsertPosition.TopLeft: return Core.Text.DB["PLT_ParametricProfile_014", "Oben Links"];
                case NormBarInsertPosition.BottomCenter: return Core.Text.DB["PLT_ParametricProfile_021", "Unten Mitte"];
                case NormBarInsertPosition.Center: return Core.Text.DB["PLT_ParametricProfile_018", "Mittelpunkt"];
                case NormBarInsertPosition.TopCenter: return Core.Text.DB["PLT_ParametricProfile_015", "Oben Mitte"];
                case NormBarInsertPosition.BottomRight: return Core.Text.DB["PLT_ParametricProfile_022", "Unten Rechts"];
                case NormBarInsertPosition.CenterRight: return Core.Text.DB["PLT_ParametricProfile_019", "Mitte Rechts"];
                case NormBarInsertPosition.TopRight: return Core.Text.DB["PLT_ParametricProfile_016", "Oben Rechts"];
                case NormBarInsertPosition.Different: return "Different";
                default: return "Different";
            }
        }

        /// <summary>
        /// Builds a matrix from a translation by the negated position and a rotation by the angle
        /// converted to radians.
        /// </summary>
        private static Matrix2D GetProfileTransformation(Point2D position, Degree rotationAngle)
        {
            if (rotationAngle == null)
                throw new ArgumentNullException($"{rotationAngle} cannot be null.");

            Matrix2D translation = Matrix2D.CreateTranslation(new Vector2D(-position.X, -position.Y));
            return Matrix2D.CreateRotation(rotationAngle.ToRadian().Value) * translation;
        }

        /// <summary>
        /// True only when the user confirms with OK; {0} is the item number and {1} a line break
        /// used twice.
        /// </summary>
        protected bool ConfirmItemNumberOverwrite(ProfileItemNumber itemNumber)
        {
            return MessageBoxResult.OK == MessageBox
                (
                    string.Format(Core.Text.DB["PLT_FastenersMain_009", "Artikelnummer \"{0}\" ist bereits in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer neu zugewiesen werden?"],
                        itemNumber.Value,
                        Environment.NewLine),
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Asterisk
                );
        }

        /// <summary>
        /// Same dialog pattern as ConfirmItemNumberOverwrite, returning true only on OK.
        /// </summary>
        protected bool ConfirmItemNumberDelete(ProfileItemNumber itemNumber)
        {
            return MessageBoxResult.OK == MessageBox
                (
                    string.Format(Core.Text.DB["PLT_FastenersMain_010", "Für diese Definition ist eine Artikelnummer in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer entfernt werden?"],
                        itemNumber.Value,
                        Environment.NewLine),
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Asterisk
                );
        }
        #endregion
    }
}
