/*
 * Abstract view model for a bar-editing command that either splits bars with a plane or attaches
 * cut planes to them, fixed once by the Feature passed to the constructor. The user picks a first
 * bar, then a plane, then optionally more bars. Each change rebuilds the BarEditData list in Bars,
 * resyncs the deleter for the active feature, and derives a merged GUI list in CutClasses from
 * SelectedBars. Values edited in that list flow back through OnCutClassValueChanged into every
 * selected bar's cut classes. CanApply gates OnApply, which writes plane splits to the work
 * element inside BeginUpdate/EndUpdate and clears the selection if the first bar lost its split.
 * Subclasses supply picking, previews, plane text and tool handling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.CommandVMs.BarEdit;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;

namespace PRIBEREN.ViewModels.CommandVMs.SplitBar
{
    /// <summary>
    /// Exactly one deleter exists, matching _CurrentFeature. The first bar always lives at Bars[0],
    /// so most members treat an empty Bars as "no first bar chosen".
    /// </summary>
    public abstract class SplitBarVM : CommandVM
    {
        #region Public Enums

        /// <summary>
        /// Chosen for the lifetime of the instance. Split works with SplitSource and SplitDeleter.
        /// BarCutPlane works with _CutPlaneTool and BarCutPlaneDeleter, hides the gap input and
        /// negates loaded offsets.
        /// </summary>
        public enum Feature
        {
            Split,
            BarCutPlane,
        }

        public enum SelectionMode
        {
            /// <summary>
            /// Mode for selecting bar in model
            /// </summary>
            Bar,

            /// <summary>
            /// Mode for selecting face and plane in model
            /// </summary>
            FaceAndPlane,

            /// <summary>
            /// Mode for selecting bars in column
            /// </summary>
            Bars,
        }

        #endregion

        #region Constructor

        public SplitBarVM(IElementRef element, Feature feature)
        {
            _WorkElement = element;
            _CurrentFeature = feature;

            // SelectedBars and SelectedCutClasses are assigned through their property setters, so
            // their CollectionChanged handlers are attached from the start. Bars and CutClasses
            // are plain auto-properties.
            Bars = new ObservableCollection<BarEditData>();
            SelectedBars = new ObservableCollection<BarEditData>();
            CutClasses = new ObservableCollection<BarEditCutClassGui>();
            SelectedCutClasses = new ObservableCollection<BarEditCutClass>();
            _PreviousNewCutClasses = new List<BarEditCutClass>();
            _BarCutPlanesOfFirstBar = new ObservableCollection<CutPlaneID>();

            // Only the deleter for the active feature is built; the other stays null, which is why
            // most calls reach the deleters with ?. . They are handed the getter methods rather
            // than the tool itself, since SplitSource and _CutPlaneTool change during the command.
            if (_CurrentFeature == Feature.Split)
            {
                _SplitDeleter = new SplitDeleter(_WorkElement.Source, GetSplit);
            }
            else
            {
                _BarCutPlaneDeleter = new BarCutPlaneDeleter(_WorkElement.Source, GetCutPlane);
            }
        }

        #endregion

        #region public Properties

        #region GapAvailable

        public Visibility GapAvailable
        {
            // A gap only applies to splits, so the gap input is hidden for cut planes.
            get => _CurrentFeature == Feature.BarCutPlane ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        #region SplitPlane

        public Plane SplitPlane
        {
            get { return _SplitPlane; }
            set
            {
                // Reassigning an equal plane returns early, so the tool update, preview rebuild
                // and notifications below do not run again.
                if (_SplitPlane == value)
                {
                    return;
                }

                _SplitPlane = value;

                // The subclass tool is updated before the plane text is re-read and before the
                // preview is rebuilt or removed; subclasses can rely on that order.
                UpdateSplitTool();

                NotifyPropertyChanged("SelectionTextPlane");

                if (_SplitPlane != null)
                {
                    CreateOrUpdateSplitPreview();
                }
                else
                {
                    RemoveSplitPreview();
                }

                // Applies only to a cut plane with a single bar whose direction was not loaded.
                // The initial direction is derived from the new plane and mirrored into
                // OnEndOrStart, whose setter also pushes it to the selected bars.
                if (_CurrentFeature == Feature.BarCutPlane
                    && Bars.Count == 1
                    && Bars[0].OnEndOrStart_IsLoaded == false
                    && _SplitPlane != null)
                {
                    Bars[0].SetOnEndOrStart_Initial(DetermineEndOrStart(Bars[0].Bar, _SplitPlane));
                    OnEndOrStart = Bars[0].OnEndOrStart;
                }

                NotifyPropertyChanged("BarsListEnabled");
            }
        }

        protected abstract void UpdateSplitTool();

        protected abstract void CreateOrUpdateSplitPreview();

        protected abstract void UpdateSplitGraphics();

        protected virtual void RemoveSplitPreview()
        {
            ReportSplit(false);
        }

        protected void ReportSplit(bool splittable)
        {
            CutClassesEnabled = splittable;
        }

        protected ISplitTool SplitSource { get; set; }

        internal ISplitTool GetSplit()
        {
            return SplitSource;
        }

        internal ICutPlaneTool GetCutPlane()
        {
            return _CutPlaneTool;
        }

        public Visibility BarCutPlaneDirectionVisibility
        {
            get { return _BarCutPlaneDirectionVisibility; }
            protected set
            {
                if (_BarCutPlaneDirectionVisibility == value)
                {
                    return;
                }

                _BarCutPlaneDirectionVisibility = value;
                NotifyPropertyChanged("BarCutPlaneDirectionVisibility");
            }
        }

        #endregion

        #region OnEndOrStart

        [Persistent(LoadIfNull = false)]
        public bool? OnEndOrStart
        {
            get => _OnEndOrStart;
            set
            {
                // Nullable Equals treats null and null as equal, so reassigning the current state,
                // including the mixed null state, changes nothing.
                if (_OnEndOrStart.Equals(value))
                {
                    return;
                }

                // Null is accepted only while UpdateOnEndOrStart raises the flag for a mixed
                // selection. Any other null is turned into false, so the property is never left
                // undetermined by an outside assignment.
                if (OnEndOrStart_ThirdStateAllowed)
                {
                    _OnEndOrStart = value;
                }
                else
                {
                    if (value == null) _OnEndOrStart = false;
                    else _OnEndOrStart = value;
                }

                // A concrete value is copied to every selected bar. Null leaves the bars' own,
                // differing values as they are.
                if (_OnEndOrStart.HasValue)
                {
                    foreach (var bar in SelectedBars)
                    {
                        bar.SetOnEndOrStart(_OnEndOrStart.Value);
                    }
                }

                NotifyPropertyChanged("OnEndOrStart");
                OnStartOrEndChanged();
            }
        }

        protected abstract void OnStartOrEndChanged();

        #endregion

        #region Bar0

        public string SelectionTextBar
        {
            get
            {
                // Falls back to a localized prompt until a first bar with a model bar exists.
                if (Bars != null && Bars.Count > 0 && Bars[0].Bar != null)
                {
                    return Bars[0].Bar.DisplayName;
                }

                return Text.DB["PLT_SplitBar_001", "Zu trennenden Stab auswählen"];
            }
        }

        public ICommand CmdSelectBar
        {
            get
            {
                _CmdSelectBar ??= new RelayCommand(
                    o =>
                    {
                        // Clearing goes through the Bar0 setter, which empties Bars, removes the
                        // preview and drops SplitSource before a new pick starts.
                        ClearBar0Selection();
                        StartBarSelection();
                    },
                    o => true);

                return _CmdSelectBar;
            }
        }

        public ICommand CmdSelectBars
        {
            get
            {
                _CmdSelectBars ??= new RelayCommand(
                    o => StartBarsSelection(),
                    o => true);

                return _CmdSelectBars;
            }
        }

        /// <summary>
        /// The bar through which the split is guided
        /// </summary>
        public IBar Bar0
        {
            // The first bar is not stored separately; it is whatever sits at Bars[0].
            get => Bars?.Count > 0 ? Bars[0].Bar : null;
            set
            {
                // InitFirstBar rebuilds Bars around the new bar, so any previously added bars are
                // dropped.
                InitFirstBar(value);

                if (value != null)
                {
                    CreateOrUpdateSplitPreview();
                }
                else
                {
                    RemoveSplitPreview();
                    // Without a first bar no split tool is kept.
                    SplitSource = null;
                }

                UpdateBarPreviewTooltip();

                NotifyPropertyChanged("SelectionTextBar");
                NotifyPropertyChanged("Bars");
                NotifyPropertyChanged("BarsListEnabled");

                // Clearing fires SelectedCutClassesChanged, which clears every bar's own cut class
                // selection; that handler does nothing while Bars is empty.
                SelectedCutClasses.Clear();
            }
        }

        private void InitFirstBar(IBar bar)
        {
            // Always starts from an empty list. With a null bar it stops after the highlight
            // refresh, leaving the deleters and SelectedBars untouched.
            Bars.Clear();
            if (bar == null)
            {
                HighlightUsedEditTools();
                return;
            }

            if (_CurrentFeature == Feature.Split)
            {
                // Both branches add the bar in the same way. Only when the bar already carries
                // plane splits are they kept in _SplitsOfFirstBar for subclasses.
                ICollection<BarPlaneSplit> splits = _WorkElement.Source.GetPlaneSplits(bar);
                if (splits == null || splits.Count == 0)
                {
                    Bars.Add(new BarEditData(bar, RemoveBar));
                }
                else
                {
                    _SplitsOfFirstBar = splits;
                    Bars.Add(new BarEditData(bar, RemoveBar));
                }
            }
            else if (_CurrentFeature == Feature.BarCutPlane)
            {
                // Records which cut plane ids already hold data on this bar. Subclasses using this
                // feature must override GetAllCutPlaneIds, because the loop enumerates its result
                // and the base returns null.
                _BarCutPlanesOfFirstBar.Clear();

                foreach (var cutPlaneId in GetAllCutPlaneIds())
                {
                    List<BarCutPlaneData> tempData = bar.GetCutPlane(cutPlaneId);
                    if (tempData != null && tempData.Count > 0)
                    {
                        _BarCutPlanesOfFirstBar.Add(cutPlaneId);
                    }
                }

                // Without a plane the direction defaults to true. The SplitPlane setter can
                // replace it once a plane is chosen while the bar is still the only one.
                bool onEndOrStart = true;
                if (SplitPlane != null && bar != null) onEndOrStart = DetermineEndOrStart(bar, SplitPlane);

                Bars.Add(new BarEditData(bar, RemoveBar, onEndOrStart: onEndOrStart));
            }

            // Once Bars holds the new first bar, the subclass check, the deleter sync and the
            // selection run in that order. SelectAllBars ends by rebuilding CutClasses.
            CheckBar0WithEditTool();

            _SplitDeleter?.Update(Bars);
            _BarCutPlaneDeleter?.Update(Bars);

            SelectAllBars();
        }

        protected abstract void CheckBar0WithEditTool();

        protected abstract void HighlightUsedEditTools();

        /// <summary>
        /// The base knows no cut plane ids; subclasses that use Feature.BarCutPlane provide them.
        /// </summary>
        protected virtual IList<CutPlaneID> GetAllCutPlaneIds()
        {
            return null;
        }

        public ObservableCollection<BarEditCutClass> SelectedCutClasses
        {
            get => _SelectedCutClasses;
            set
            {
                // Moves the CollectionChanged handler from the old collection to the new one, so
                // only the current collection drives the per-bar updates.
                if (_SelectedCutClasses != value)
                {
                    if (_SelectedCutClasses != null)
                    {
                        _SelectedCutClasses.CollectionChanged -= SelectedCutClassesChanged;
                    }

                    _SelectedCutClasses = value;

                    if (_SelectedCutClasses != null)
                    {
                        _SelectedCutClasses.CollectionChanged += SelectedCutClassesChanged;
                    }

                    NotifyPropertyChanged("SelectedCutClasses");
                }
            }
        }

        private void SelectedCutClassesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no bars there is nothing to sync.
            if (Bars == null || Bars.Count == 0)
            {
                return;
            }

            // The cut class selection is one shared set. Every bar's selection is cleared, then
            // only the selected bars receive the shared classes, so unselected bars end up with
            // none.
            foreach (BarEditData barData in Bars)
            {
                barData.SelectedCutClasses.Clear();
            }

            foreach (BarEditData barData in SelectedBars)
            {
                foreach (BarEditCutClass selectedCutClass in SelectedCutClasses)
                {
                    barData.SelectedCutClasses.Add(selectedCutClass);
                }
            }

            // Graphics are refreshed only after all bars reflect the new selection.
            UpdateSplitGraphics();
        }

        #endregion

        #region PreviewTooltipMainData

        /// <summary>
        /// Replaced with fresh items when a first bar is set and emptied in place when it is
        /// cleared; see UpdateBarPreviewTooltip.
        /// </summary>
        public ICollection<GeometryPreviewItem> BarPreviews { get; private set; } = new List<GeometryPreviewItem>();

        public Visibility BarToolTipVisibility { get; private set; } = Visibility.Collapsed;

        #endregion

        #region IsPlaneSelectionEnabled

        public bool IsPlaneSelectionEnabled { get; set; } = true;

        #endregion PlaneSelectionEnabled

        #region SelectionTextPlane

        public string SelectionTextPlane
        {
            get
            {
                // Plane text comes from the subclass only while a plane is set; otherwise a
                // localized prompt is shown.
                if (_SplitPlane != null)
                {
                    return GetSelectionTextPlane();
                }

                return Text.DB["PLT_SplitBar_002", "Trennebene auswählen"];
            }
        }

        protected abstract string GetSelectionTextPlane();

        public ICommand CmdSelectPlane
        {
            get
            {
                // The plane is cleared first, which also drops extra bars. Re-initialising the
                // first bar rebuilds Bars, the deleters and the selection from the model. Then the
                // plane at the clicked point is reloaded and a new face/plane pick begins.
                _CmdSelectPlane ??= new RelayCommand(
                    param =>
                    {
                        ClearPlaneSelection();
                        if (Bar0 != null)
                        {
                            InitFirstBar(Bar0);
                            ReloadPlaneAtClicktPoint();
                            HighlightUsedEditTools();
                        }

                        StartFaceAndPlaneSelection();
                    },
                    param => true);

                return _CmdSelectPlane;
            }
        }

        protected abstract void ReloadPlaneAtClicktPoint();

        #endregion

        #region CutClasses

        /// <summary>
        /// Persisted. UpdateCutClassesGui rebuilds it from the selected bars, with one entry per
        /// distinct cut class, sorted by panel side and then by name.
        /// </summary>
        [Persistent]
        public ObservableCollection<BarEditCutClassGui> CutClasses { get; set; }

        #endregion

        #region BarsListEnabled

        public bool BarsListEnabled
        {
            // Extra bars can only be managed once both a first bar and a plane are set.
            get => Bar0 != null && SplitPlane != null;
        }

        #endregion BarListEnabled

        #region Bars

        /// <summary>
        /// Bars[0] is the first bar (Bar0), and later entries are added bars. Every method here
        /// that changes the list then resyncs the active deleter; changes made elsewhere should do
        /// the same.
        /// </summary>
        public ObservableCollection<BarEditData> Bars { get; set; }

        #endregion

        #region SelectedBars

        public ObservableCollection<BarEditData> SelectedBars
        {
            get => _SelectedBars;
            set
            {
                // Moves the CollectionChanged handler to the new collection, as SelectedCutClasses
                // does.
                if (_SelectedBars != value)
                {
                    if (_SelectedBars != null)
                    {
                        _SelectedBars.CollectionChanged -= SelectedBarsChanged;
                    }

                    _SelectedBars = value;

                    if (_SelectedBars != null)
                    {
                        _SelectedBars.CollectionChanged += SelectedBarsChanged;
                    }

                    NotifyPropertyChanged("SelectedBars");
                }
            }
        }

        private void SelectedBarsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The dirty flag is captured before the rebuild, so the decision at the end reflects
            // the state before this selection change.
            bool isDirty = false;
            if (PersistentPropertyVM != null)
            {
                isDirty = PersistentPropertyVM.IsDirty;
            }

            // Cleared completely so UpdateCutClassesGui recreates the entries for the new
            // selection only.
            CutClasses.Clear();
            UpdateCutClassesGui(true);

            // The start/end direction only matters for cut planes.
            if (_CurrentFeature == Feature.BarCutPlane)
            {
                UpdateOnEndOrStart();
            }

            // A clean, non-default property group is reapplied over the rebuilt entries, and the
            // dirty flag is reset so that reapplying does not count as a user edit.
            if (PersistentPropertyVM != null && !isDirty && !PersistentPropertyVM.IsDefaultSelected)
            {
                PersistentPropertiesLoaded(PersistentPropertyVM.SelectedPropertyGroup);
                PersistentPropertyVM.IsDirty = false;
            }
        }

        private void UpdateCutClassesGui(bool barsChanged = false)
        {
            // Difference markers are reset so the checks below compare only the currently selected
            // bars.
            foreach (BarEditCutClassGui gui in CutClasses)
            {
                gui.ResetDifferences();
            }

            foreach (BarEditData barData in _SelectedBars)
            {
                foreach (BarEditCutClass cutClassData in barData.SplitCutClassData)
                {
                    // Entries are shared across bars by cut class data. The first bar that has a
                    // class creates its entry; later bars with that class are passed to
                    // CheckDifferences against it.
                    BarEditCutClassGui cutClassGui = Find(CutClasses, cutClassData);
                    if (cutClassGui == null)
                    {
                        CutClasses.Add(new BarEditCutClassGui(
                            cutClassData, OnDoSplitChanged, OnOffsetChanged, OnGapChanged, _CurrentFeature));
                        // The new entry is added at the end, so Last returns it.
                        cutClassGui = CutClasses.Last();
                    }
                    else
                    {
                        cutClassGui.CheckDifferences(cutClassData);
                    }

                    // Offset and gap are checked against each bar's own limits, so one shared
                    // entry is validated against the range of every selected bar.
                    cutClassGui.CheckOffset(cutClassData, barData.MinOffset, barData.MaxOffset);
                    cutClassGui.CheckGap(cutClassData, barData.MinGap, barData.MaxGap);
                }
            }

            // Sorting happens after all entries exist, because new entries were appended at the
            // end.
            SortIfNecessary(CutClasses);

            // Only after a change of the bar set are the IsNew flags saved by
            // StoreCutClassesNewState reapplied to the freshly created entries.
            if (barsChanged)
            {
                RestoreCutClassesNewState();
            }

            NotifyPropertyChanged("CutClasses");
        }

        private static void SortIfNecessary(ObservableCollection<BarEditCutClassGui> cutClasses)
        {
            // only sort once except for changed sorting-criteria
            IOrderedEnumerable<BarEditCutClassGui> sortedCutClasses = cutClasses
                        .OrderBy(item => item.CutClassData.PanelSide)
                        .ThenBy(item => item.CutClassData.DisplayName);

            // Compares the sorted order with the current one and stops at the first mismatch.
            // Rebuilding only then avoids Clear/Add notifications when the list is already in
            // order. Example: current (side 1, "B"), (side 0, "A") sorts to (0, "A"), (1, "B");
            // index 0 differs, so the list is rebuilt.
            bool needSorting = false;
            int index = 0;
            foreach (var item in sortedCutClasses)
            {
                var cc = cutClasses[index];
                if ((item.CutClassData.PanelSide != cc.CutClassData.PanelSide)
                    || !item.CutClassData.DisplayName.Equals(cc.CutClassData.DisplayName))
                {
                    needSorting = true;
                    break;
                }

                index++;
            }

            if (needSorting)
            {
                // The LINQ query is lazy and reads the collection being cleared, so it is
                // materialised before Clear.
                List<BarEditCutClassGui> sorted = sortedCutClasses.ToList();
                cutClasses.Clear();
                foreach (var item in sorted)
                {
                    cutClasses.Add(item);
                }
            }
        }

        /// <summary>
        /// Matches by the wrapped cut class data rather than by the edit object, so classes coming
        /// from different bars map to one GUI entry.
        /// </summary>
        private BarEditCutClassGui Find(ObservableCollection<BarEditCutClassGui> cutClassesTemp, BarEditCutClass cutClassData)
        {
            foreach (BarEditCutClassGui barEditCutClassGui in cutClassesTemp)
            {
                if (barEditCutClassGui.CutClassData.Equals(cutClassData.CutClassData))
                {
                    return barEditCutClassGui;
                }
            }

            return null;
        }

        /// <summary>
        /// ReportSplit sets this, and RemoveSplitPreview in the base reports false.
        /// </summary>
        public bool CutClassesEnabled
        {
            get => _CutClassesEnabled;
            set
            {
                if (_CutClassesEnabled != value)
                {
                    _CutClassesEnabled = value;
                    NotifyPropertyChanged("CutClassesEnabled");
                }
            }
        }

        #endregion

        public bool IsOnEndOrStartEnabled
        {
            get => _IsOnEndOrStartEnabled;
            // Set only by UpdateOnEndOrStart, which enables it whenever at least one bar is
            // selected.
            private set
            {
                if (_IsOnEndOrStartEnabled == value)
                {
                    return;
                }

                _IsOnEndOrStartEnabled = value;
                NotifyPropertyChanged("IsOnEndOrStartEnabled");
            }
        }

        #endregion

        #region protected Methods

        protected virtual void ClearSelection()
        {
            // Setting SplitPlane to null runs the full setter and removes the preview; clearing
            // Bar0 empties Bars and drops the tool.
            SplitPlane = null;
            ClearBar0Selection();

            _SplitsOfFirstBar = null;
            SplitSource = null;

            _SplitsOfFirstBar = null;
            // The backing collections are cleared in place, which raises SelectedBarsChanged and
            // SelectedCutClassesChanged.
            _SelectedBars.Clear();
            _SelectedCutClasses.Clear();
        }

        protected virtual void ClearAdditionalBarsSelection()
        {
            // With zero or one bar there is nothing to drop.
            if (Bars == null || Bars.Count <= 1)
            {
                return;
            }

            // The first bar's BarEditData object itself is kept, so its edited values survive.
            BarEditData firstBar = Bars[0];
            Bars.Clear();
            Bars.Add(firstBar);

            _SplitDeleter?.Update(Bars);
            _BarCutPlaneDeleter?.Update(Bars);

            NotifyPropertyChanged("Bars");
        }

        #endregion

        #region protected Commands

        protected override void OnComplete()
        {
            base.OnComplete();
            // Picking in the model ends once the command completes.
            StopSelection();
        }

        protected abstract void StopSelection();

        protected override bool CanApply(out string errorMessage)
        {
            // Checks run in order, and a later message overwrites an earlier one. The result is
            // true exactly when no message is left, apart from the early return below.
            errorMessage = "";

            if (HasNewCutClasses())
            {
                errorMessage = Text.DB["PLT_SplitBar_003", "Alle neuen Zuschnittsklassen müssen bearbeitet werden"];
            }

            // Pending deletions alone make the command applicable. This return comes before the
            // first-bar and change checks and ignores any message set above.
            if ((_SplitDeleter != null && _SplitDeleter.HasChanges())
                || (_BarCutPlaneDeleter != null && _BarCutPlaneDeleter.HasChanges()))
            {
                return true;
            }

            if (Bars == null || Bars.Count == 0 || Bars[0].Bar == null)
            {
                errorMessage = Text.DB["PLT_CutBars_014", "Bitte einen Stab für den Zuschnitt auswählen"];
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                bool hasChanges = false;
                bool invalidOffsetFound = false;
                // Only changed bars are checked for offsets, and the loop stops at the first
                // changed bar with an invalid offset.
                foreach (BarEditData barData in Bars)
                {
                    if (barData.HasChanges())
                    {
                        hasChanges = true;
                        if (barData.HasInvalidOffset())
                        {
                            invalidOffsetFound = true;
                            break;
                        }
                    }
                }

                if (invalidOffsetFound)
                {
                    errorMessage = Text.DB["PLT_SplitBar_004", "Ungültiger Abstand"];
                }

                // An invalid offset implies a changed bar, so "no changes" never overwrites the
                // offset message.
                if (!hasChanges)
                {
                    errorMessage = Text.DB["PLT_SplitBar_005", "Keine Änderungen"];
                }
            }

            return string.IsNullOrEmpty(errorMessage);
        }

        protected override bool OnApply()
        {
            // Reset so that only this apply decides whether the first bar lost its split.
            _Bar0Deleted = false;

            // The deleter is synced with the final bar list before the model is touched.
            _SplitDeleter.Update(Bars);

            // All split writes and deletions happen between BeginUpdate and EndUpdate.
            _WorkElement.BeginUpdate();

            // Without a plane no split is written, but deletions still run.
            if (_SplitPlane != null)
            {
                foreach (BarEditData barData in Bars)
                {
                    if (barData.HasChanges())
                    {
                        // The split is built from the current tool id, the plane, the bar's route
                        // and its active per-class offsets. It replaces a split the bar already
                        // has from the same tool, or otherwise splits the bar anew.
                        BarPlaneSplit newSplit = BarPlaneSplit.Create(SplitSource.Id, _SplitPlane, barData.Bar.Route,
                            barData.GetActiveCutClassOffsets());

                        if (barData.Bar.HasSplit(SplitSource.Id))
                        {
                            _WorkElement.Source.UpdateSplit(barData.Bar, newSplit);
                        }
                        else
                        {
                            _WorkElement.Source.SplitBar(barData.Bar, _SplitPlane, newSplit);
                        }
                    }
                }
            }

            bool wasDeleted = _SplitDeleter.Delete();

            _WorkElement.EndUpdate();

            // After a deletion the tool is dropped and the first bar counts as gone.
            if (wasDeleted)
            {
                SplitSource = null;
                _Bar0Deleted = true;
            }

            StopSelection();

            // The first bar counts as gone unless the model still lists a plane split on it from
            // the current tool; with SplitSource null, no split can match.
            if (Bar0 != null)
            {
                _Bar0Deleted = true;
                foreach (BarPlaneSplit barPlaneSplit in _WorkElement.Source.GetPlaneSplits(Bar0))
                {
                    if (SplitSource != null && barPlaneSplit.SourceId == SplitSource.Id)
                    {
                        _Bar0Deleted = false;
                        break;
                    }
                }
            }

            // A first bar without a split from this tool means the whole selection is reset.
            if (_Bar0Deleted)
            {
                ClearSelection();
            }

            return true;
        }

        /// <summary>
        /// Relies on _Bar0Deleted from the last OnApply. A lost first bar empties the list;
        /// otherwise only the first bar is kept. The list is then refilled from the model for the
        /// active feature, and the preview is rebuilt.
        /// </summary>
        protected virtual void Reload()
        {
            if (_Bar0Deleted)
            {
                Bars.Clear();
            }
            else
            {
                ClearAdditionalBarsSelection();
            }
            RemoveSplitPreview();

            if (_CurrentFeature == Feature.Split)
            {
                AccumulateBarsOfSplit();
            }
            else if (_CurrentFeature == Feature.BarCutPlane)
            {
                AccumulateBarsOfBarCutPlane();
            }

            CreateOrUpdateSplitPreview();
        }

        protected void Add(IBar bar)
        {
            // Extra bars are only added next to an existing first bar, and a bar already in the
            // list is ignored.
            if (Bars == null || Bars.Count == 0)
            {
                return;
            }

            if (Bars.Any(item => item.Bar.Equals(bar)))
            {
                return;
            }

            BarEditData barData;

            if (_CurrentFeature == Feature.Split)
            {
                barData = new BarEditData(bar, RemoveBar);
            }
            else
            {
                // For cut planes the new bar's direction is derived from the current plane.
                barData = new BarEditData(bar, RemoveBar, onEndOrStart: DetermineEndOrStart(bar, SplitPlane));
            }

            // The following re-calculation of the offsets is not necessary in case of BarCutPlaneFeature
            // because the default offsets are recalculated correctly later on.
            barData.SetFrom(Bars[0]);

            // The cut classes before and after the addition are compared so that classes the new
            // bar brings in get marked IsNew. The IsNew state is saved before the change and again
            // after marking, so a later rebuild of CutClasses can restore it.
            ISet<BarEditCutClass> cutClassesOld = AccumulateCutClasses(Bars);
            StoreCutClassesNewState();

            Bars.Add(barData);
            ISet<BarEditCutClass> cutClassesNew = AccumulateCutClasses(Bars);

            _SplitDeleter?.Update(Bars);
            _BarCutPlaneDeleter?.Update(Bars);

            NotifyPropertyChanged("Bars");
            CreateOrUpdateSplitPreview();

            CheckForNewCutClasses(cutClassesOld, cutClassesNew);
            StoreCutClassesNewState();
        }

        public void Remove(IBar bar)
        {
            if (Bars == null || Bars.Count == 0)
            {
                return;
            }

            BarEditData removedBar = null;

            // Scans from the end and removes at most one entry, matched by reference to the model
            // bar.
            for (int i = Bars.Count - 1; i >= 0; i--)
            {
                BarEditData element = Bars[i];
                if (element.Bar == bar)
                {
                    removedBar = element;
                    Bars.RemoveAt(i);
                    break;
                }
            }

            _SplitDeleter?.Update(Bars);
            _BarCutPlaneDeleter?.Update(Bars);

            NotifyPropertyChanged("Bars");

            // The preview is removed only for an entry that was actually found.
            if (removedBar != null)
            {
                RemoveSplitPreview(removedBar);
            }

            // With no bars left, picking a first bar starts again.
            if (Bars.Count == 0)
            {
                StartBarSelection();
            }
        }

        /// <summary>
        /// Passed to every BarEditData created here as its remove callback.
        /// </summary>
        protected internal virtual void RemoveBar(BarEditData barToRemove)
        {
            // Whether the first bar is the one removed is recorded before the list changes, since
            // Bar0 reads Bars[0].
            bool barRemoved = barToRemove.Bar == Bar0;

            foreach (BarEditData ebd in Bars)
            {
                if (ebd == barToRemove)
                {
                    // The loop breaks right after Remove, because continuing to enumerate the
                    // modified collection would throw.
                    Bars.Remove(ebd);
                    RemoveSplitPreview(ebd);
                    break;
                }
            }

            _SplitDeleter?.Update(Bars);
            _BarCutPlaneDeleter?.Update(Bars);

            NotifyPropertyChanged("Bars");

            if (barRemoved)
            {
                NotifyPropertyChanged("SelectionTextBar");
            }

            // An empty list clears the tooltip data and restarts bar picking.
            if (Bars.Count == 0)
            {
                UpdateBarPreviewTooltip();
                StartBarSelection();
            }

            NotifyPropertyChanged("BarsListEnabled");
        }

        protected abstract void RemoveSplitPreview(BarEditData bar);

        /// <summary>
        /// Collects every bar in the model that carries a split from the current tool. The first
        /// bar's data is refreshed from its split, other bars not yet listed are added with their
        /// split data, and then all bars are selected.
        /// </summary>
        protected void AccumulateBarsOfSplit()
        {
            if (SplitSource == null)
            {
                return;
            }

            IDictionary<IBar, BarPlaneSplit> splits = _WorkElement.Source.GetPlaneSplits(SplitSource.Id);
            if (splits != null)
            {
                if (Bar0 != null)
                {
                    UpdateFirstBar(splits);
                }

                foreach (KeyValuePair<IBar, BarPlaneSplit> split in splits)
                {
                    if (!Bars.Any(bar => bar.Bar == split.Key))
                    {
                        Bars.Add(new BarEditData(split.Key, RemoveBar, split.Value));
                    }
                }
            }

            _SplitDeleter.Update(Bars);
            NotifyPropertyChanged("Bars");
            NotifyPropertyChanged("SelectionTextBar");
            NotifyPropertyChanged("SelectionTextPlane");

            SelectAllBars();
        }

        /// <summary>
        /// Scans all bars of the work element for data of the current cut plane tool.
        /// CalcPlaneForBarCutPlane is called first, so subclasses that reach this must override it,
        /// because the base throws.
        /// </summary>
        protected void AccumulateBarsOfBarCutPlane()
        {
            if (_CutPlaneTool == null)
            {
                return;
            }

            Plane splitPlane = CalcPlaneForBarCutPlane();
            foreach (IBar bar in _WorkElement.Bars)
            {
                List<BarCutPlaneData> tempData = bar.GetCutPlane(_CutPlaneTool.Id);
                if (tempData != null && tempData.Count > 0)
                {
                    // The first bar is updated in place, keeping its object. Other bars not yet
                    // listed are added with a direction derived from the computed plane.
                    if (Bars.Count > 0 && bar == Bars[0].Bar)
                    {
                        Bars[0].Update(tempData);
                    }
                    else if (!Bars.Any(usedBar => usedBar.Bar == bar))
                    {
                        bool onEndOrStart = DetermineEndOrStart(bar, splitPlane);
                        Bars.Add(new BarEditData(bar, RemoveBar, tempData, onEndOrStart));
                    }
                }
            }

            _BarCutPlaneDeleter.Update(Bars);
            NotifyPropertyChanged("Bars");
            NotifyPropertyChanged("SelectionTextBar");
            NotifyPropertyChanged("SelectionTextPlane");

            SelectAllBars();
        }

        protected void SelectAllBars()
        {
            // Assigning a new collection moves the handler but raises no CollectionChanged, so the
            // handler is called directly. It does not read its arguments, so nulls are passed.
            SelectedBars = new ObservableCollection<BarEditData>(this.Bars);
            SelectedBarsChanged(null, null);
        }

        internal void OnDoSplitChanged(BarEditCutClass editedCutClass, bool doSplit)
        {
            // The deleters are resynced with the bar list before the new split flag is applied.
            _SplitDeleter?.Update(Bars);
            _BarCutPlaneDeleter?.Update(Bars);

            OnCutClassValueChanged(editedCutClass, CutClassValueType.DoSplit, null, null, doSplit);
        }

        internal void OnOffsetChanged(BarEditCutClass editedCutClass, Millimeter offset)
        {
            OnCutClassValueChanged(editedCutClass, CutClassValueType.Offset, offset, null, false);
        }

        internal void OnGapChanged(BarEditCutClass editedCutClass, Millimeter gap)
        {
            OnCutClassValueChanged(editedCutClass, CutClassValueType.Gap, null, gap, false);
        }

        enum CutClassValueType
        {
            Offset,
            DoSplit,
            Gap
        };

        private void OnCutClassValueChanged(BarEditCutClass editedCutClass, CutClassValueType type, Millimeter offset, Millimeter gap, bool doSplit)
        {
            // Applies only the one value named by type. Offset and gap arrive as null when they
            // are not the value being changed.
            void change(BarEditCutClass cutClass)
            {
                switch (type)
                {
                    case CutClassValueType.Offset:
                        cutClass.Offset = offset;
                        break;

                    case CutClassValueType.DoSplit:
                        cutClass.DoSplit = doSplit;
                        break;

                    case CutClassValueType.Gap:
                        cutClass.Gap = gap;
                        break;

                    default:
                        throw new InvalidOperationException("This CutClassValueType is not yet handled");
                }
            }

            if (Bars == null
            || Bars.Count == 0
            || _SelectedCutClasses == null)
            {
                return;
            }

            // The value first goes to GUI entries in the cut class selection. It then goes to each
            // selected bar's classes that are selected or match the edited class, so a class
            // edited without being selected still changes on the selected bars.
            foreach (BarEditCutClassGui cutClass in CutClasses)
            {
                if (Contains(_SelectedCutClasses, cutClass))
                {
                    change(cutClass);
                }
            }

            foreach (BarEditData barData in _SelectedBars)
            {
                foreach (BarEditCutClass cutClass in barData.SplitCutClassData)
                {
                    if (Contains(_SelectedCutClasses, cutClass)
                          || cutClass.CutClassData.Equals(editedCutClass.CutClassData))
                    {
                        change(cutClass);
                    }
                }
            }

            // _EditedCutClass is set only around UpdateSplitGraphics, so IsEdited answers true
            // solely during that refresh.
            UpdateCutClassesGui();
            _EditedCutClass = editedCutClass;

            UpdateSplitGraphics();
            _EditedCutClass = null;
        }

        /// <summary>
        /// Matches by wrapped cut class data, the same rule Find and IsEdited use.
        /// </summary>
        private static bool Contains(ObservableCollection<BarEditCutClass> splits,
            BarEditCutClass inSplit)
        {
            foreach (BarEditCutClass asplit in splits)
            {
                if (asplit.CutClassData.Equals(inSplit.CutClassData))
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateFirstBar(IDictionary<IBar, BarPlaneSplit> splits)
        {
            // Callers must ensure a first bar exists. If splits holds no entry for it, Bars[0] is
            // left unchanged.
            if (Bar0 == null)
            {
                throw new InvalidOperationException();
            }

            BarEditData barData = Bars[0];

            foreach (KeyValuePair<IBar, BarPlaneSplit> kvp in splits)
            {
                if (kvp.Key == barData.Bar)
                {
                    barData.Update(kvp.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Classes present after a change but not before are flagged IsNew on matching GUI entries,
        /// and CanApply refuses while any entry stays new. Membership in the old set uses the set's
        /// own equality, while matching to GUI entries uses EqualsCutClassData.
        /// </summary>
        private void CheckForNewCutClasses(ISet<BarEditCutClass> oldCutClasses, ISet<BarEditCutClass> newCutClasses)
        {
            List<BarEditCutClass> addedCutClasses = new List<BarEditCutClass>();
            foreach (BarEditCutClass cutClass in newCutClasses)
            {
                if (!oldCutClasses.Contains(cutClass))
                {
                    addedCutClasses.Add(cutClass);
                }
            }

            if (addedCutClasses.Count == 0) // no new cut class added
            {
                return;
            }

            foreach (BarEditCutClassGui cutClassGui in CutClasses)
            {
                foreach (BarEditCutClass addedCutClass in addedCutClasses)
                {
                    if (cutClassGui.EqualsCutClassData(addedCutClass))
                    {
                        cutClassGui.IsNew = true;
                    }
                }
            }
        }

        /// <summary>
        /// Deduplicates by cut class data with a linear scan instead of the set's own equality, so
        /// equal classes from different bars count once and the first bar's instance is kept.
        /// </summary>
        private static ISet<BarEditCutClass> AccumulateCutClasses(ObservableCollection<BarEditData> bars)
        {
            ISet<BarEditCutClass> result = new HashSet<BarEditCutClass>();
            foreach (BarEditData barEditData in bars)
            {
                foreach (BarEditCutClass cutClass in barEditData.SplitCutClassData)
                {
                    bool foundCutClass = false;
                    foreach (BarEditCutClass resultClass in result)
                    {
                        if (cutClass.EqualsCutClassData(resultClass))
                        {
                            foundCutClass = true;
                            break;
                        }
                    }
                    if (!foundCutClass)
                    {
                        result.Add(cutClass);
                    }
                }
            }

            return result;
        }

        private bool HasNewCutClasses()
        {
            foreach (BarEditCutClassGui cutClassGui in CutClasses)
            {
                if (cutClassGui.IsNew)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only while OnCutClassValueChanged refreshes graphics, for a bar that is selected
        /// and a class whose data equals the edited one.
        /// </summary>
        public bool IsEdited(BarEditData splitBar, BarEditCutClass splitCutClass)
        {
            if (_EditedCutClass == null)
            {
                return false;
            }

            if (!SelectedBars.Any(selBar => selBar == splitBar))
            {
                return false;
            }

            if (!splitCutClass.CutClassData.Equals(_EditedCutClass.CutClassData))
            {
                return false;
            }

            return true;
        }

        private void StoreCutClassesNewState()
        {
            // Snapshot of the entries currently flagged IsNew, which RestoreCutClassesNewState
            // reapplies after CutClasses is rebuilt.
            _PreviousNewCutClasses.Clear();
            foreach (var cutClassGui in CutClasses)
            {
                if (cutClassGui.IsNew)
                {
                    _PreviousNewCutClasses.Add(cutClassGui);
                }
            }
        }

        private void RestoreCutClassesNewState()
        {
            // Only sets IsNew. Entries missing from the snapshot keep their current flag.
            foreach (var cutClassGui in CutClasses)
            {
                foreach (var previousNewCutClasse in _PreviousNewCutClasses)
                {
                    if (cutClassGui.EqualsCutClassData(previousNewCutClasse))
                    {
                        cutClassGui.IsNew = true;
                    }
                }
            }
        }

        private void UpdateBarPreviewTooltip()
        {
            if (Bar0 != null)
            {
                // A new preview list replaces the old one, while clearing empties the existing
                // list in place.
                BarPreviews = BarPreviewCreator.GetBarPreviewItems(Bar0);
                BarToolTipVisibility = Visibility.Visible;
            }
            else
            {
                BarPreviews.Clear();
                BarToolTipVisibility = Visibility.Collapsed;
            }

            NotifyPropertyChanged("BarPreviews");
            NotifyPropertyChanged("BarToolTipVisibility");
        }

        protected Point3D CalcSplitPoint(IBar bar, out Millimeter minOffset, out Millimeter maxOffset, out Millimeter maxGap)
        {
            // Without a bar or a plane, all limits are null and the point is Point3D.Null.
            if (bar == null || SplitPlane == null)
            {
                minOffset = null;
                maxOffset = null;
                maxGap = null;
                return Point3D.Null;
            }

            Point3D pointOnSplit = Helper.GetSplitPoint(bar.Route, SplitPlane);

            Point3D newStart, newEnd;
            UnitVector3D direction = bar.Route.Direction;
            // The plane normal decides which route end counts as the start for offsets. With
            // direction·normal <= 0 the route keeps its orientation; otherwise start and end swap.
            bool clickedPointIsOnEnd = direction.ScalarProduct(SplitPlane.Normal.AsUnitVector()) <= 0;
            newStart = clickedPointIsOnEnd ? bar.Route.Start : bar.Route.End;
            newEnd = clickedPointIsOnEnd ? bar.Route.End : bar.Route.Start;

            // Distances are taken as centimetres and converted. Example: route from 0 to 100 cm
            // along x, split at 30 cm, normal along -x: the product is -1, so newStart is the
            // route start, minOffset -700 mm, maxOffset 300 mm, and maxGap 700 mm, the larger
            // magnitude.
            minOffset = new Centimeter(-1d * newEnd.DistanceTo(pointOnSplit)).ToMillimeter();
            maxOffset = new Centimeter(newStart.DistanceTo(pointOnSplit)).ToMillimeter();
            maxGap = new Millimeter(Math.Max(maxOffset.Value, Math.Abs(minOffset.Value)));

            return pointOnSplit;
        }

        protected Point3D CalcBarCutPlanePoint(IBar bar)
        {
            if (bar == null || SplitPlane == null)
            {
                // Without a bar or a plane the point is Point3D.Null.
                return Point3D.Null;
            }

            // Intersects the line through the route start along its direction with the plane.
            return Helper.LinePlaneIntersection(bar.Route.Start, bar.Route.Direction, SplitPlane);
        }

        protected virtual void ClearPlaneSelection()
        {
            // Drops the plane, both tools and the extra bars, while keeping the first bar.
            SplitPlane = null;
            SplitSource = null;
            _CutPlaneTool = null;
            ClearAdditionalBarsSelection();
        }

        protected virtual void ClearBar0Selection()
        {
            // Goes through the Bar0 setter, which empties Bars and removes the preview.
            Bar0 = null;
        }

        protected abstract void StartBarSelection();

        protected abstract void StartFaceAndPlaneSelection();

        protected abstract void StartBarsSelection();

        /// <summary>
        /// Default direction for bars when a subclass does not derive one from the plane.
        /// </summary>
        protected virtual bool DetermineEndOrStart(IBar bar, Plane plane)
        {
            return true;
        }

        private void UpdateOnEndOrStart()
        {
            // With nothing selected, the direction input is disabled and OnEndOrStart is left as
            // it is.
            if (SelectedBars.Count == 0)
            {
                IsOnEndOrStartEnabled = false;
                return;
            }

            IsOnEndOrStartEnabled = true;

            // All selected bars agreeing yields their common value. Any mismatch sets the mixed
            // null state, briefly allowing null. Example: directions true, true, false stop at the
            // third bar and give null.
            bool? newOnEndOrStart = SelectedBars[0].OnEndOrStart;
            for (int i = 1; i < SelectedBars.Count; i++)
            {
                BarEditData selectedBar = SelectedBars[i];
                if (newOnEndOrStart != selectedBar.OnEndOrStart)
                {
                    OnEndOrStart_ThirdStateAllowed = true;
                    OnEndOrStart = null;
                    OnEndOrStart_ThirdStateAllowed = false;
                    return;
                }
            }

            OnEndOrStart = newOnEndOrStart;
        }

        protected virtual Plane CalcPlaneForBarCutPlane()
        {
            // Subclasses that collect cut plane bars must override this; the base throws.
            throw new InvalidOperationException("Override this function, if you want to use it.");
        }

        #endregion

        #region Implementation of IPersistent

        public void PersistentPropertiesLoaded(PersistentPropertyGroup group)
        {
            // Without selected bars, no entries are shown and nothing is loaded.
            if (SelectedBars == null || SelectedBars.Count == 0)
            {
                CutClasses.Clear();
                return;
            }

            // Entries are rebuilt from the selected bars first, so the loaded values are applied
            // on top of the current data.
            CutClasses.Clear();
            UpdateCutClassesGui(barsChanged: true);
            ObservableCollection<BarEditCutClassGui> loadedCutClasses = new ObservableCollection<BarEditCutClassGui>();
            // Only the first cut class collection found in the group is used.
            foreach (var item in group)
            {
                if (item.Value is ObservableCollection<BarEditCutClassGui> loadedClasses)
                {
                    loadedCutClasses = loadedClasses;
                    break;
                }
            }

            // A group without stored cut classes leaves the rebuilt entries as they are.
            if (loadedCutClasses.Count == 0) return;

            foreach (var cutClass in CutClasses)
            {
                BarEditCutClassGui loaded = null;
                foreach (var loadedCutClass in loadedCutClasses)
                {
                    // Matched with ==, unlike the Equals comparisons used elsewhere in this class.
                    if(cutClass.CutClassData == loadedCutClass.CutClassData)
                    {
                        loaded = loadedCutClass;
                        break;
                    }
                }
                if (loaded != null)
                {
                    // Null or NaN offsets and gaps are skipped, keeping the values derived from
                    // the bars.
                    if(loaded.Offset != null 
                        && !double.IsNaN(loaded.Offset.Value))
                    {
                        // For cut planes the stored offset is applied with the opposite sign; for
                        // example, a stored 50 mm becomes -50 mm in the GUI.
                        cutClass.OffsetGui = _CurrentFeature == Feature.Split
                            ? loaded.Offset
                            : -loaded.Offset;
                    }
                    if (loaded.Gap != null
                        && !double.IsNaN(loaded.Gap.Value))
                    {
                        cutClass.GapGui = loaded.Gap;
                    }
                    cutClass.DoSplitTri = loaded.DoSplit;
                }
            }

            // Difference markers are cleared on every entry once the loaded values are in place.
            foreach (var cutClass in CutClasses)
            {
                cutClass.ResetDifferences();
            }
        }

        #endregion

        #region protected Fields

        /// <summary>
        /// Fixed at construction. It selects the deleter, the tool, gap visibility and the offset
        /// sign on load.
        /// </summary>
        protected readonly Feature _CurrentFeature;

        #region Deleters

        private readonly SplitDeleter _SplitDeleter;
        public readonly BarCutPlaneDeleter _BarCutPlaneDeleter;

        #endregion

        #region Plane

        /// <summary>
        /// Writing the field directly skips the SplitPlane setter's tool, preview and notification
        /// steps.
        /// </summary>
        protected Plane _SplitPlane;

        #endregion

        /// <summary>
        /// IsNew entries saved by StoreCutClassesNewState for RestoreCutClassesNewState.
        /// </summary>
        private readonly IList<BarEditCutClass> _PreviousNewCutClasses;

        #endregion

        #region private Fields

        /// <summary>
        /// Non-null only during UpdateSplitGraphics inside OnCutClassValueChanged.
        /// </summary>
        private BarEditCutClass _EditedCutClass;

        /// <summary>
        /// Set by OnApply and read by Reload to decide whether the whole list is dropped.
        /// </summary>
        protected bool _Bar0Deleted;

        #region Trennung

        protected ICutPlaneTool _CutPlaneTool;
        /// <summary>
        /// Raised only inside UpdateOnEndOrStart, so that OnEndOrStart accepts null.
        /// </summary>
        private bool OnEndOrStart_ThirdStateAllowed = false;
        private bool? _OnEndOrStart;
        private ICommand _CmdSelectBar;
        private ICommand _CmdSelectBars;
        private ObservableCollection<BarEditCutClass> _SelectedCutClasses;

        #endregion

        protected readonly IElementRef _WorkElement;
        private ICommand _CmdSelectPlane;
        private ObservableCollection<BarEditData> _SelectedBars;
        private bool _CutClassesEnabled;
        /// <summary>
        /// Assigned when the first bar already had plane splits, and reset by ClearSelection.
        /// </summary>
        protected ICollection<BarPlaneSplit> _SplitsOfFirstBar;
        /// <summary>
        /// Ids of cut planes already present on the first bar, refilled by InitFirstBar.
        /// </summary>
        protected readonly ICollection<CutPlaneID> _BarCutPlanesOfFirstBar;
        private Visibility _BarCutPlaneDirectionVisibility = Visibility.Collapsed;
        private bool _IsOnEndOrStartEnabled;

        #endregion
    }
}
