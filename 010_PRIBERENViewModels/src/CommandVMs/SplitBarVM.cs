/*
 * Holds the shared state and logic of a view model for two bar tools: splitting bars along a
 * plane, and placing cut planes on bars. The Feature passed to the constructor picks one tool for
 * the life of the instance. Derived classes supply selection, previews and graphics through the
 * abstract members. This base keeps the bar list, whose first entry (Bar0) is the bar the user
 * picked, along with the chosen plane, the selected bars and one merged cut class row per class
 * across them. Picking Bar0 and a plane, then calling Reload, gathers bars sharing the current
 * split source id or cut plane id. Row edits flow through OnCutClassValueChanged into the selected
 * bars, and OnApply writes splits to the element between BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.BarEdit;
namespace PRIBEREN.ViewModels.CommandVMs {
	public abstract class SplitBarVM : CommandVM {
		/// <summary>
		/// Fixed per instance by the constructor; it decides which deleter exists, how
		/// InitFirstBar, Reload and Add build bar entries, and whether the start-or-end choice is
		/// tracked.
		/// </summary>
		public enum Feature {
			/// <summary>
			/// Components to split.
			/// </summary>
			Split,
			/// <summary>
			/// Components to cut
			/// </summary>
			BarCutPlane
		}

		public enum SelectionMode {
			/// <summary>
			/// Selecting a bar to split.
			/// </summary>
			Bar,
			/// <summary>
			/// Selecting a face and a plane of a bar to split.
			/// </summary>
			FaceAndPlane,
			/// <summary>
			/// Selecting the bars to split.
			/// </summary>
			Bars
		}

		/// <summary>
		/// Tells OnCutClassValueChanged which single property to set, so the three change callbacks
		/// share one propagation routine.
		/// </summary>
		private enum CutClassValueType {
			Offset,
			DoSplit,
			Gap
		}

		protected readonly Feature _CurrentFeature;

		/// <summary>
		/// Only one of the two deleters is created, depending on the feature, and the other stays
		/// null, hence the null-conditional calls. Each deleter is handed the current Bars after
		/// every change to the list.
		/// </summary>
		private readonly BarEdit.SplitDeleter _SplitDeleter;
		public readonly BarEdit.BarCutPlaneDeleter _BarCutPlaneDeleter;

		/// <summary>
		/// Snapshot of rows flagged IsNew. SelectedBarsChanged clears and rebuilds CutClasses, so
		/// without this snapshot the flags would be lost on every selection change.
		/// </summary>
		private readonly IList<BarEditCutClass> _PreviousNewCutClasses;

		protected NetMath.Plane _SplitPlane;

		/// <summary>
		/// Set only while UpdateSplitGraphics runs inside OnCutClassValueChanged, so IsEdited can
		/// name the class that triggered the redraw; it is null at all other times.
		/// </summary>
		private BarEditCutClass _EditedCutClass;

		/// <summary>
		/// Set by OnApply when Bar0 no longer carries the current split source; Reload then empties
		/// the list instead of keeping Bar0.
		/// </summary>
		protected bool _Bar0Deleted;

		private BarSplitSourceID _SplitSourceID;

		/// <summary>
		/// Id of a plane to be cut along.
		/// Can not be assigned along with <see cref="_SplitSourceID"/>.
		/// </summary>
		protected CutPlaneID _CutPlaneID;

		/// <summary>
		/// True only briefly inside UpdateOnEndOrStart, letting OnEndOrStart hold null to show that
		/// the selected bars disagree; at other times a null assignment becomes false.
		/// </summary>
		private bool OnEndOrStart_ThirdStateAllowed;
		private bool? _OnEndOrStart;

		private ICommand _CmdSelectBar;
		private ICommand _CmdSelectBars;

		/// <summary>
		/// The setter moves the CollectionChanged handler along with the collection, so replacing
		/// it keeps one subscription.
		/// </summary>
		private ObservableCollection<BarEditCutClass> _SelectedCutClasses;

		protected readonly IElement _WorkElement;

		protected SelectionMode _SelectedMode;

		private ICommand _CmdSelectPlane;

		private ObservableCollection<BarEditData> _SelectedBars;

		private bool _CutClassesEnabled;

		/// <summary>
		/// Collection of splits of bar 0, if they exist.
		/// This variable is used when creating the bar list since
		/// we need the bar planes for each bar
		/// </summary>
		protected ICollection<BarPlaneSplit> _SplitsOfFirstBar;
		/// <summary>
		/// Readonly, so InitFirstBar clears and refills it. In the cut plane feature it holds the
		/// ids from GetAllCutPlaneIds for which Bar0 already has cut plane data.
		/// </summary>
		protected readonly ICollection<CutPlaneID> _BarCutPlanesOfFirstBar;

		private bool _IsOnEndOrStartEnabled;

		protected abstract void UpdateSplitTool();
		/// <summary>
		/// Create or update preview, if a bar is selected.
		/// </summary>
		protected abstract void CreateOrUpdateSplitPreview();

		/// <summary>
		/// Just update the graphics.
		/// </summary>
		protected abstract void UpdateSplitGraphics();

		protected abstract void StopSelection();

		protected abstract void StartBarSelection();

		protected abstract void StartFaceAndPlaneSelection();

		protected abstract void StartBarsSelection();

		protected abstract void RemoveSplitPreview(BarEditData bar);

		protected abstract string GetSelectionTextPlane();

		protected abstract void HighlightUsedEditTools();

		protected abstract void OnStartOrEndChanged();

		protected abstract void ReloadPlaneAtClicktPoint();

		protected abstract void CheckBar0WithEditTool();

		/// <summary>
		/// Matches by CutClassData equality rather than by reference, so a GUI row and a per-bar
		/// cut class describing the same class are treated as equal.
		/// </summary>
		private static bool Contains(ObservableCollection<BarEditCutClass> splits, BarEditCutClass inSplit) {
			foreach (BarEditCutClass editSplit in splits) {
				if (editSplit.CutClassData.Equals(inSplit.CutClassData)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The gap field is shown only for splitting; the cut plane feature collapses it.
		/// </summary>
		public Visibility GapAvailable => _CurrentFeature != Feature.BarCutPlane ? Visibility.Visible : Visibility.Collapsed;

		public NetMath.Plane SplitPlane {
			get {
				return _SplitPlane;
			}
			set {
				// Assigning the same plane again is a no-op, so no tool update or preview rebuild
				// happens.
				if (_SplitPlane == value) {
					return;
				}
				_SplitPlane = value;

				// The tool is updated before the preview is built, so the preview uses the new
				// plane. A null plane removes the preview instead, which in the base also disables
				// the cut class rows.
				UpdateSplitTool();

				NotifyPropertyChanged("SelectionTextPlane");
				if (_SplitPlane != null) {
					CreateOrUpdateSplitPreview();
				} else {
					RemoveSplitPreview();
				}

				// In the cut plane feature, a single bar whose side was not loaded from existing
				// data gets its side derived from the new plane. That side is copied into
				// OnEndOrStart, which pushes it on to the selected bars.
				if (Feature.BarCutPlane == _CurrentFeature && Bars.Count == 1 && !Bars[0].OnEndOrStart_IsLoaded && _SplitPlane != null) {
					Bars[0].SetOnEndOrStart_Initial(DetermineEndOrStart(Bars[0].Bar, _SplitPlane));
					OnEndOrStart = Bars[0].OnEndOrStart;
				}

				NotifyPropertyChanged("BarsListEnabled");
			}
		}

		/// <summary>
		/// The base version only reports the bars as not splittable; overrides may also remove
		/// graphics.
		/// </summary>
		protected virtual void RemoveSplitPreview() {
			ReportSplit(false);
		}

		protected void ReportSplit(bool splittable) {
			CutClassesEnabled = splittable;
		}

		protected BarSplitSourceID SplitSourceID {
			get {
				return _SplitSourceID;
			}
			set {
				if (_SplitSourceID != value) {
					_SplitSourceID = value;
				}
			}
		}

		/// <summary>
		/// Gets the current split id.
		/// </summary>
		/// <returns>The  id.</returns>
		internal BarSplitSourceID GetSplitId() {
			// Passed as a delegate to SplitDeleter, so each call returns the id current at that
			// moment rather than the id at construction.
			return SplitSourceID;
		}

		/// <summary>
		/// Gets the current cut plane id.
		/// </summary>
		/// <returns>The  id.</returns>
		internal CutPlaneID GetCutPlaneID() {
			return _CutPlaneID;
		}

		private Visibility _BarCutPlaneDirectionVisibility = Visibility.Collapsed;

		public Visibility BarCutPlaneDirectionVisibility {
			get {
				return _BarCutPlaneDirectionVisibility;
			}
			protected set {
				if (_BarCutPlaneDirectionVisibility == value) {
					return;
				}
				_BarCutPlaneDirectionVisibility = value;
				NotifyPropertyChanged("BarCutPlaneDirectionVisibility");
			}
		}

		public bool? OnEndOrStart {
			get {
				return _OnEndOrStart;
			}
			set {
				// A null value is kept only while the third state is allowed; otherwise null is
				// stored as false.
				if (_OnEndOrStart.Equals(value)) {
					return;
				}
				if (OnEndOrStart_ThirdStateAllowed) {
					_OnEndOrStart = value;
				} else {
					if (!value.HasValue) {
						_OnEndOrStart = false;
					} else {
						_OnEndOrStart = value;
					}
				}
				// A concrete value is written to every selected bar, while null leaves each bar's
				// own side untouched. Example: two selected bars on start and end lead
				// UpdateOnEndOrStart to set null, and both bars keep their sides.
				if (_OnEndOrStart.HasValue) {
					foreach (BarEdit.BarEditData bar in SelectedBars) {
						bar.SetOnEndOrStart(_OnEndOrStart.Value);
					}
				}
				NotifyPropertyChanged("OnEndOrStart");
				OnStartOrEndChanged();
			}
		}

		#region Bars

		public string SelectionTextBar {
			get {
				// Shows Bar0's display name, or the localized prompt when no bar is picked.
				if (Bars != null && Bars.Count != 0 && Bars[0].Bar != null) {
					return Bars[0].Bar.GetDisplayName();
				}
				return PRIBEREN.ViewModels.Core.Text.DB["PLT_SplitBar_001", "Zu trennenden Stab auswählen"];
			}
		}

		public ICommand CmdSelectBar {
			get {
				if (_CmdSelectBar == null) {
					_CmdSelectBar = new RelayCommand(
						(object o) => {
							// Clearing Bar0 empties Bars, removes the preview and drops the split
							// source id before the new pick starts.
							ClearBar0Selection();
							StartBarSelection();
						},
						(object o) => {
							return true;
						}
					);
				}
				return _CmdSelectBar;
			}
		}

		public ICommand CmdSelectBars {
			get {
				if (_CmdSelectBars == null) {
					_CmdSelectBars = new RelayCommand(
						(object o) => {
							StartBarsSelection();
						},
						(object o) => {
							return true;
						}
					);
				}
				return _CmdSelectBars;
			}
		}

		/// <summary>
		/// Bar0 is simply the first entry of Bars, and is null when the list is empty.
		/// </summary>
		public IBar Bar0 {
			get {
				if (Bars == null || Bars.Count <= 0) {
					return null;
				}
				return Bars[0].Bar;
			}
			set {
				// InitFirstBar replaces the whole list with this single bar. A null value also
				// drops the split source id. Selected cut classes are cleared last, after the list
				// and preview are rebuilt.
				InitFirstBar(value);

				if (value != null) {
					CreateOrUpdateSplitPreview();
				} else {
					RemoveSplitPreview();
					SplitSourceID = null;
				}
				UpdateBarPreviewTooltip();
				NotifyPropertyChanged("SelectionTextBar");
				NotifyPropertyChanged("Bars");
				NotifyPropertyChanged("BarsListEnabled");
				SelectedCutClasses.Clear();
			}
		}

		private void InitFirstBar(IBar bar) {
			// Rebuilds Bars from scratch with the given bar as its only entry, then hands the list
			// to the active deleter and selects it.
			Bars.Clear();
			if (bar == null) {
				HighlightUsedEditTools();
				return;
			}
			if (_CurrentFeature == Feature.Split) {
				// Existing plane splits are stored in _SplitsOfFirstBar only when there are any;
				// otherwise the previous value is left in place.
				ICollection<BarPlaneSplit> splits = _WorkElement.GetPlaneSplits(bar);
				if (splits == null || splits.Count == 0) {
					Bars.Add(new BarEditData(bar, RemoveBar));
				} else {
					_SplitsOfFirstBar = splits;
					Bars.Add(new BarEditData(bar, RemoveBar));
				}
			} else if (Feature.BarCutPlane == _CurrentFeature) {
				// Records which of the known cut plane ids already has data on this bar.
				_BarCutPlanesOfFirstBar.Clear();
				foreach (CutPlaneID guid in GetAllCutPlaneIds()) {
					List<BarCutPlaneData> cutPlanes = bar.GetCutPlane(guid);
					if (cutPlanes != null && cutPlanes.Count > 0) {
						_BarCutPlanesOfFirstBar.Add(guid);
					}
				}
				// Without a plane, the side defaults to start (true).
				bool onStart;
				if (SplitPlane != null && bar != null) {
					onStart = DetermineEndOrStart(bar, SplitPlane);
				} else {
					onStart = true;
				}
				Bars.Add(new BarEditData(bar, RemoveBar, null, onStart));
			}
			CheckBar0WithEditTool();
			_SplitDeleter?.Update(Bars);
			_BarCutPlaneDeleter?.Update(Bars);
			// Selecting the bars fires SelectedBarsChanged, which rebuilds the cut class rows for
			// the new entry.
			SelectAllBars();
		}

		/// <summary>
		/// Overridden to list candidate cut plane ids; in the cut plane feature InitFirstBar
		/// enumerates the result.
		/// </summary>
		protected virtual IList<CutPlaneID> GetAllCutPlaneIds() {
			return null;
		}

		public ObservableCollection<BarEditCutClass> SelectedCutClasses {
			get {
				return _SelectedCutClasses;
			}
			set {
				if (_SelectedCutClasses != value) {
					if (_SelectedCutClasses != null) {
						_SelectedCutClasses.CollectionChanged -= SelectedCutClassesChanged;
					}
					_SelectedCutClasses = value;
					if (_SelectedCutClasses != null) {
						_SelectedCutClasses.CollectionChanged += SelectedCutClassesChanged;
					}
					NotifyPropertyChanged("SelectedCutClasses");
				}
			}
		}

		private void SelectedCutClassesChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// With no bars, nothing is copied.
			if (Bars == null || Bars.Count == 0) {
				return;
			}

			// Every bar's own selection is cleared, then each selected bar receives the full set
			// of selected rows, so unselected bars end up with none. Graphics are redrawn
			// afterwards.
			foreach (BarEditData item in Bars) {
				item.SelectedCutClasses.Clear();
			}

			foreach (BarEditData bar in SelectedBars) {
				foreach (var s in SelectedCutClasses) {
					bar.SelectedCutClasses.Add(s);
				}
			}
			UpdateSplitGraphics();
		}

		#endregion

		/// <summary>
		/// UpdateBarPreviewTooltip replaces this list when Bar0 exists, or clears it otherwise.
		/// </summary>
		public ICollection<GeometryPreviewItem> BarPreviews {
			get;
			private set;
		} = new List<GeometryPreviewItem>();

		public Visibility BarToolTipVisibility {
			get;
			private set;
		} = Visibility.Collapsed;

		public bool IsPlaneSelectionEnabled {
			get;
			set;
		} = true;

		public SplitBarVM(IElement element, Feature feature) {
			_WorkElement = element;
			_CurrentFeature = feature;
			// Collections are created before the deleter is built. Assigning SelectedBars and
			// SelectedCutClasses through their setters also attaches their change handlers.
			Bars = new ObservableCollection<BarEditData>();
			SelectedBars = new ObservableCollection<BarEditData>();
			CutClasses = new ObservableCollection<BarEditCutClassGui>();
			SelectedCutClasses = new ObservableCollection<BarEditCutClass>();
			_PreviousNewCutClasses = new List<BarEditCutClass>();
			_BarCutPlanesOfFirstBar = new ObservableCollection<CutPlaneID>();
			if (_CurrentFeature == Feature.Split) {
				_SplitDeleter = new BarEdit.SplitDeleter(_WorkElement, GetSplitId);
			} else {
				_BarCutPlaneDeleter = new BarEdit.BarCutPlaneDeleter(_WorkElement, GetCutPlaneID);
			}
		}

		#region Split

		public string SelectionTextPlane {
			get {
				// Shows the derived class's plane text, or the localized prompt when no plane is
				// set.
				if (_SplitPlane != null) {
					return GetSelectionTextPlane();
				}
				return PRIBEREN.ViewModels.Core.Text.DB["PLT_SplitBar_002", "Trennebene auswählen"];
			}
		}

		public ICommand CmdSelectPlane {
			get {
				if (_CmdSelectPlane == null) {
					_CmdSelectPlane = new RelayCommand(
						(object param) => {
							// Clearing the plane drops both ids and all bars except Bar0. Bar0's
							// entry is then rebuilt fresh, the plane at the click point is
							// reloaded and the used edit tools are highlighted before a new face
							// and plane pick starts.
							ClearPlaneSelection();
							if (Bar0 != null) {
								InitFirstBar(Bar0);
								ReloadPlaneAtClicktPoint();
								HighlightUsedEditTools();
							}
							StartFaceAndPlaneSelection();
						},
						(object param) => {
							return true;
						}
					);
				}
				return _CmdSelectPlane;
			}
		}

		#endregion

		#region Bars to be split

		public ObservableCollection<BarEditCutClassGui> CutClasses {
			get;
			set;
		}

		public bool BarsListEnabled {
			get {
				// Both a bar and a plane are needed. Both setters raise the change notification
				// for this property.
				return Bar0 != null && SplitPlane != null;
			}
		}

		public ObservableCollection<BarEditData> Bars {
			get;
			set;
		}

		public ObservableCollection<BarEditData> SelectedBars {
			get {
				return _SelectedBars;
			}
			set {
				if (_SelectedBars != value) {
					if (_SelectedBars != null) {
						_SelectedBars.CollectionChanged -= SelectedBarsChanged;
					}
					_SelectedBars = value;
					if (_SelectedBars != null) {
						_SelectedBars.CollectionChanged += SelectedBarsChanged;
					}
					NotifyPropertyChanged("SelectedBars");
				}
			}
		}

		/// <summary>
		/// Something changed in the collection
		/// </summary>
		private void SelectedBarsChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Rows are rebuilt from empty, which loses the IsNew flags; passing true restores them
			// from the snapshot. Only the cut plane feature re-evaluates the start-or-end choice.
			CutClasses.Clear();
			UpdateCutClassesGui(true);

			if (Feature.BarCutPlane == _CurrentFeature) {
				UpdateOnEndOrStart();
			}
		}

		private void UpdateCutClassesGui(bool barsChanged = false) {
			// Difference marks are reset first because rows persist when this is called from
			// OnCutClassValueChanged without clearing.
			foreach (BarEditCutClassGui item in CutClasses) {
				item.ResetDifferences();
			}
			// Merges the cut classes of every selected bar into one row per class. The first bar
			// to show a class creates its row, later bars mark differences, and each bar's offset
			// and gap limits are checked against the row.
			foreach (BarEditData bar in _SelectedBars) {
				foreach (BarEditCutClass splitClass in bar.SplitCutClassData) {
					BarEditCutClassGui foundClass = Find(CutClasses, splitClass);
					if (foundClass == null) {
						CutClasses.Add(new BarEditCutClassGui(splitClass, OnDoSplitChanged,
							OnOffsetChanged, OnGapChanged, _CurrentFeature));
						foundClass = CutClasses.Last();
					}
					else {
						foundClass.CheckDifferences(splitClass);
					}
					foundClass.CheckOffset(splitClass, bar.MinOffset, bar.MaxOffset);
					foundClass.CheckGap(splitClass, bar.MinGap, bar.MaxGap);
				}
			}
			SortIfNecessary(CutClasses);
			if (barsChanged) {
				RestoreCutClassesNewState();
			}
			NotifyPropertyChanged("CutClasses");
		}

		private static void SortIfNecessary(ObservableCollection<BarEditCutClassGui> cutClasses) {
			// Orders by panel side, then display name. The sequence is lazy over the same
			// collection, so it is materialized with ToList before Clear; enumerating it after
			// Clear would yield nothing.
			IOrderedEnumerable<BarEditCutClassGui> sortedList = cutClasses.OrderBy(item => item.CutClassData.PanelSide)
				.ThenBy(item => item.CutClassData.DisplayName);
			bool needsSorting = false;
			int counter = 0;
			// The collection is rebuilt only when some position differs, avoiding needless clear
			// and re-add notifications. Example: rows [B, A] on one side differ at position 0, so
			// the list is refilled as [A, B].
			foreach (BarEditCutClassGui newItem in sortedList) {
				BarEditCutClassGui oldItem = cutClasses[counter];
				if (newItem.CutClassData.PanelSide != oldItem.CutClassData.PanelSide ||
				    newItem.CutClassData.DisplayName.Equals(oldItem.CutClassData.DisplayName) == false) {
					needsSorting = true;
					break;
				}
				counter++;
			}
			if (needsSorting) {
				List<BarEditCutClassGui> sortedItems = sortedList.ToList();
				cutClasses.Clear();
				foreach (BarEditCutClassGui item in sortedItems) {
					cutClasses.Add(item);
				}
			}
		}

		private BarEditCutClassGui Find(ObservableCollection<BarEditCutClassGui> cutClassesTemp,
			BarEditCutClass cutClassData) {
			foreach (var cutClass in cutClassesTemp) {
				if (cutClass.CutClassData.Equals(cutClassData.CutClassData)) {
					return cutClass;
				}
			}
			return null;
		}

		public bool CutClassesEnabled {
			get {
				return _CutClassesEnabled;
			}
			set {
				if (_CutClassesEnabled != value) {
					_CutClassesEnabled = value;
					NotifyPropertyChanged("CutClassesEnabled");
				}
			}
		}

		public bool IsOnEndOrStartEnabled {
			get {
				return _IsOnEndOrStartEnabled;
			}
			private set {
				if (_IsOnEndOrStartEnabled == value) {
					return;
				}
				_IsOnEndOrStartEnabled = value;
				NotifyPropertyChanged("IsOnEndOrStartEnabled");
			}
		}
		#endregion

		#region Logic

		protected virtual void StartSelection() {
			NotifyPropertyChanged("SelectionTextPlane");
		}

		protected virtual void ClearSelection() {
			// The plane is cleared first, so the preview is removed while the bars still exist;
			// clearing Bar0 then empties the list.
			SplitPlane = null;
			ClearBar0Selection();
			_SplitsOfFirstBar = null;
			_SplitSourceID = null;
			_SplitsOfFirstBar = null;
			_SelectedBars.Clear();
			_SelectedCutClasses.Clear();
		}

		protected virtual void ClearAdditionalBarsSelection() {
			// Keeps only Bar0; with one bar or none, nothing changes.
			if (Bars == null || Bars.Count <= 1) {
				return;
			}
			BarEditData bar0 = Bars[0];
			Bars.Clear();
			Bars.Add(bar0);
			_SplitDeleter?.Update(Bars);
			_BarCutPlaneDeleter?.Update(Bars);
			NotifyPropertyChanged("Bars");
		}

		protected override void OnComplete() {
			StopSelection();
		}

		protected override bool CanApply(out string errorMessage) {
			// A pending new cut class message blocks applying unless a deleter has changes,
			// because pending deletions return true before any other check.
			errorMessage = "";

			if (HasNewCutClasses()) {
				errorMessage = PRIBEREN.ViewModels.Core.Text.DB["PLT_SplitBar_003", "Alle neuen Zuschnittsklassen müssen bearbeitet werden"];
			}

			// for both features, deleting is possible
			if (_SplitDeleter != null && _SplitDeleter.HasChanges() || _BarCutPlaneDeleter != null && _BarCutPlaneDeleter.HasChanges()) {
				return true;
			}

			if (Bars == null || Bars.Count == 0 || Bars[0].Bar == null) {
				errorMessage = PRIBEREN.ViewModels.Core.Text.DB["PLT_CutBars_014", "Bitte einen Stab für den Zuschnitt auswählen"];
			}

			// Later checks run only while no message is set. Example: a changed bar with an
			// invalid offset gives 'Ungültiger Abstand'; no changed bar gives 'Keine Änderungen'.
			if (string.IsNullOrEmpty(errorMessage)) {
				bool hasChanges = false;
				bool hasInvalidOffsets = false;
				// The loop stops at the first changed bar with an invalid offset.
				foreach (BarEditData bar in Bars) {
					if (bar.HasChanges()) {
						hasChanges = true;
						if (bar.HasInvalidOffset()) {
							hasInvalidOffsets = true;
							break;
						}
					}
				}
				if (hasInvalidOffsets) {
					errorMessage = PRIBEREN.ViewModels.Core.Text.DB["PLT_SplitBar_004", "Ungültiger Abstand"];
				}

				if (!hasChanges) {
					errorMessage = PRIBEREN.ViewModels.Core.Text.DB["PLT_SplitBar_005", "Keine Änderungen"];
				}
			}

			return string.IsNullOrEmpty(errorMessage);
		}

		protected override bool OnApply() {
			_Bar0Deleted = false;
			// The deleter gets the final bar list before Delete runs inside the same update.
			_SplitDeleter.Update(Bars);

			_WorkElement.BeginUpdate();

			if(_SplitPlane != null) {
				foreach(BarEditData bar in Bars) {
					if(bar.HasChanges()) {
						// Each changed bar gets a split built from the source id, plane, route and
						// active offsets. A bar that already has a split with this source id is
						// updated; any other bar is newly split.
						BarPlaneSplit newSplit = BarPlaneSplit.Create(_SplitSourceID, _SplitPlane, bar.Bar.Route, bar.GetActiveCutClassOffsets());
						if(bar.Bar.HasSplit(_SplitSourceID)) {
							_WorkElement.UpdateSplit(bar.Bar, newSplit);
						} else {
							_WorkElement.SplitBar(bar.Bar, _SplitPlane, newSplit);
						}
					}
				}
			}

			bool deleted = _SplitDeleter.Delete();

			_WorkElement.EndUpdate();

			if (deleted) {
				_SplitSourceID = null;
				_Bar0Deleted = true;
			}

			StopSelection();

			// if no longer splitting bar 0 with the same sourceID
			if (Bar0 != null) {
				_Bar0Deleted = true;
				foreach (BarPlaneSplit split in _WorkElement.GetPlaneSplits(Bar0)) {
					if (split.SourceId == _SplitSourceID) {
						_Bar0Deleted = false;
						break;
					}
				}
			}
			if (_Bar0Deleted) {
				ClearSelection();
			}

			return true;
		}

		/// <summary>
		/// Clears deleted elements, collects all bars from the current split,
		/// checks for changes and updates the preview
		/// </summary>
		protected virtual void Reload() {
			// After a deletion the list starts empty; otherwise only Bar0 is kept before bars are
			// gathered again.
			if (_Bar0Deleted) {
				Bars.Clear();
			} else {
				ClearAdditionalBarsSelection();
			}
			RemoveSplitPreview();

			if(_CurrentFeature == Feature.Split) {
				AccumulateBarsOfSplit();
			} else if(Feature.BarCutPlane == _CurrentFeature) {
				AccumulateBarsOfBarCutPlane();
			}

			CreateOrUpdateSplitPreview();
		}

		/// <summary>
		/// Adds a bar to an existing split.
		/// </summary>
		protected void Add(IBar bar) {
			// Needs Bar0 to exist, and a bar already listed is ignored. The new entry copies its
			// settings from Bar0.
			if (Bars == null || Bars.Count == 0) {
				return;
			}
			if (Bars.Any(item => item.Bar.Equals(bar))) {
				return;
			}
			BarEditData newItem;
			if (_CurrentFeature == Feature.Split) {
				newItem = new BarEditData(bar, RemoveBar);
			} else {
				newItem = new BarEditData(bar, RemoveBar, null, DetermineEndOrStart(bar, SplitPlane));
			}
			newItem.SetFrom(Bars[0]);

			// Cut classes before and after adding are compared, so classes brought in only by the
			// new bar are flagged IsNew.
			ISet<BarEditCutClass> oldCutClasses = AccumulateCutClasses(Bars);
			// Taken before SelectAllBars rebuilds the rows, since that rebuild restores flags from
			// this snapshot.
			StoreCutClassesNewState();
			Bars.Add(newItem);
			ISet<BarEditCutClass> newCutClasses = AccumulateCutClasses(Bars);
			_SplitDeleter?.Update(Bars);
			_BarCutPlaneDeleter?.Update(Bars);

			NotifyPropertyChanged("Bars");
			CreateOrUpdateSplitPreview();
			SelectAllBars();
			CheckForNewCutClasses(oldCutClasses, newCutClasses);
			// Stored again so the next row rebuild also keeps the marks just added.
			StoreCutClassesNewState();
		}

		/// <summary>
		/// Removes a bar from an existing split.
		/// </summary>
		public void Remove(IBar bar) {
			if (Bars == null || Bars.Count == 0) {
				return;
			}

			BarEditData itemToRemove = null;
			// Searches backwards and removes the first match found, compared by reference.
			for (int i = Bars.Count - 1; i >= 0; i--) {
				BarEditData item = Bars[i];
				if (item.Bar == bar) {
					itemToRemove = item;
					Bars.RemoveAt(i);
					break;
				}
			}
			
			_SplitDeleter?.Update(Bars);
			_BarCutPlaneDeleter?.Update(Bars);
			NotifyPropertyChanged("Bars");
			if (itemToRemove != null) {
				RemoveSplitPreview(itemToRemove);
			}
			// An empty list restarts bar picking.
			if (Bars.Count == 0) {
				StartBarSelection();
			}
		}

		protected internal virtual void RemoveBar(BarEditData barToRemove) {
			// Checked before removal, because removing index 0 changes Bar0.
			bool barIsBar0 = barToRemove.Bar == Bar0;
			foreach(BarEditData bar in Bars) {
				if(bar == barToRemove) {
					Bars.Remove(bar);
					RemoveSplitPreview(bar);
					// Enumeration stops right after Remove, since continuing over a modified
					// ObservableCollection throws.
					break;
				}
			}
			_SplitDeleter?.Update(Bars);
			_BarCutPlaneDeleter?.Update(Bars);
			NotifyPropertyChanged("Bars");
			if (barIsBar0) {
				NotifyPropertyChanged("SelectionTextBar");
			}

			// if the last bar gets removed, we should start bar selection
			if (Bars.Count == 0) {
				UpdateBarPreviewTooltip();
				StartBarSelection();
			}
		}

		/// <summary>
		/// Appends bars to the current bar list, which belong to the current split.
		/// </summary>
		protected void AccumulateBarsOfSplit() {
			// Without a source id, nothing is gathered.
			if(_SplitSourceID == null) {
				return;
			}

			IDictionary<IBar, BarPlaneSplit> bars = _WorkElement.GetPlaneSplits(_SplitSourceID);
			if (bars != null) {
				// Bar0's entry is refreshed with its split data rather than added again; other
				// bars are appended only if not already listed.
				if (Bar0 != null) {
					UpdateFirstBar(bars);
				}
				foreach (KeyValuePair<IBar, BarPlaneSplit> split in bars) {
					if(Bars.Any(bar => bar.Bar == split.Key)) {
						continue;
					}
					Bars.Add(new BarEditData(split.Key, RemoveBar, split.Value));
				}
			}
			_SplitDeleter.Update(Bars);
			NotifyPropertyChanged("Bars");
			NotifyPropertyChanged("SelectionTextBar");
			NotifyPropertyChanged("SelectionTextPlane");
			SelectAllBars();
		}


		/// <summary>
		/// Appends bars to the current bar list, which belong to the current cut plane
		/// </summary>
		protected void AccumulateBarsOfBarCutPlane() {
			// Without a cut plane id, nothing is gathered.
			if (_CutPlaneID == null) {
				return;
			}
			NetMath.Plane cutPlane = CalcPlaneForBarCutPlane();
			// Scans every bar of the element for data under the current cut plane id. Bar0 is
			// updated in place, and others are appended with a side derived from the override
			// plane.
			foreach (IBar bar in _WorkElement.Bars) {
				List<BarCutPlaneData> data = bar.GetCutPlane(_CutPlaneID);
				if (data == null || data.Count <= 0) {
					continue;
				}
				if (Bars.Count > 0 && bar == Bars[0].Bar) {
					Bars[0].Update(data);
					continue;
				}
				if (Bars.Any(usedBar => usedBar.Bar == bar)) {
					continue;
				}
				bool onStart = DetermineEndOrStart(bar, cutPlane);
				Bars.Add(new BarEditData(bar, RemoveBar, data, onStart));
			}
			_BarCutPlaneDeleter.Update(Bars);
			NotifyPropertyChanged("Bars");
			NotifyPropertyChanged("SelectionTextBar");
			NotifyPropertyChanged("SelectionTextPlane");
			SelectAllBars();
		}

		private void SelectAllBars() {
			// Clear and each Add fire SelectedBarsChanged, so rows are rebuilt per event; the
			// final rebuild covers all bars.
			SelectedBars.Clear();
			foreach (BarEditData item in Bars) {
				SelectedBars.Add(item);
			}
			NotifyPropertyChanged("SelectedBars");
		}

		internal void OnDoSplitChanged(BarEditCutClass editedCutClass, bool doSplit) {
			// Deleters see the bars before the doSplit value is propagated.
			_SplitDeleter?.Update(Bars);
			_BarCutPlaneDeleter?.Update(Bars);
			OnCutClassValueChanged(editedCutClass, CutClassValueType.DoSplit, null, null, doSplit);
		}

		internal void OnOffsetChanged(BarEditCutClass editedCutClass, Millimeter offset) {
			OnCutClassValueChanged(editedCutClass, CutClassValueType.Offset, offset, null, false);
		}

		internal void OnGapChanged(BarEditCutClass editedCutClass, Millimeter gap) {
			OnCutClassValueChanged(editedCutClass, CutClassValueType.Gap, null, gap, false);
		}

		private void OnCutClassValueChanged(BarEditCutClass editedCutClass, CutClassValueType type,
			Millimeter offset, Millimeter gap, bool doSplit) {

			// Applies only the value matching the type; the other arguments are ignored.
			void change(BarEditCutClass cutClass) {
				switch (type) {
					case CutClassValueType.Offset:
						cutClass.Offset = offset;
						break;
					case CutClassValueType.DoSplit:
						cutClass.DoSplit = doSplit;
						break;
					case CutClassValueType.Gap:
						cutClass.Gap = gap;
						break;
					default: throw new InvalidOperationException("This CutClassValueType is not yet handled");
				}
			}

			// With no bars or no selection collection, nothing changes.
			if (Bars == null || Bars.Count == 0 || _SelectedCutClasses == null) {
				return;
			}

			foreach (BarEditCutClass cutClassGui in CutClasses)
			{
				if (Contains(_SelectedCutClasses, cutClassGui)) {
					change(cutClassGui);
				}
			}

			// Within selected bars, a class is changed if it is selected or is the edited one. So
			// editing a row with nothing selected still changes that class in every selected bar.
			foreach (BarEditData bar in _SelectedBars) {
				foreach (BarEditCutClass splitClass in bar.SplitCutClassData) {
					if (Contains(_SelectedCutClasses, splitClass) ||
					    splitClass.CutClassData.Equals(editedCutClass.CutClassData)) {
						change(splitClass);
					}
				}
			}

			// Rows are refreshed without clearing. Graphics then redraw with _EditedCutClass set
			// so IsEdited can find it, and it is reset afterwards.
			UpdateCutClassesGui();
			_EditedCutClass = editedCutClass;
			UpdateSplitGraphics();
			_EditedCutClass = null;
		}

		private void UpdateFirstBar(IDictionary<IBar, BarPlaneSplit> splits) {
			// Requires Bar0. Bar0's entry is refreshed only if it appears among the splits.
			if (Bar0 == null) {
				throw new InvalidOperationException();
			}
			BarEditData firstBar = Bars[0];
			foreach (var split in splits) {
				if (split.Key == firstBar.Bar) {
					firstBar.Update(split.Value);
					return;
				}
			}
		}

		private void CheckForNewCutClasses(ISet<BarEditCutClass> oldCutClasses, ISet<BarEditCutClass> newCutClasses)
		{
			List<BarEditCutClass> difference = new List<BarEditCutClass>();
			// Classes in the new set that are absent from the old set mark their matching rows
			// IsNew; CanApply refuses while any row stays new.
			foreach (BarEditCutClass newClass in newCutClasses) {
				if(oldCutClasses.Contains(newClass) == false) {
					difference.Add(newClass);
				}
			}
			if(difference.Count == 0) {
				return;
			}
			foreach (BarEditCutClassGui cutClassGui in CutClasses) {
				foreach (BarEditCutClass newClass in difference) {
					if (cutClassGui.EqualsCutClassData(newClass)) {
						cutClassGui.IsNew = true;
					}
				}
			}
		}

		private static ISet<BarEditCutClass> AccumulateCutClasses(ObservableCollection<BarEditData> bars)
		{
			HashSet<BarEditCutClass> hashSet = new HashSet<BarEditCutClass>();
			foreach (BarEditData bar in bars) {
				// Deduplicates with a linear scan using EqualsCutClassData rather than the set's
				// own lookup; the first bar's instance of each class is kept.
				foreach (BarEditCutClass cutClass in bar.SplitCutClassData) {
					bool found = false;
					foreach (BarEditCutClass presentClass in hashSet) {
						if (cutClass.EqualsCutClassData(presentClass)) {
							found = true;
							break;
						}
					}
					if(!found) {
						hashSet.Add(cutClass);
					}
				}
			}
			return hashSet;
		}

		private bool HasNewCutClasses() {
			foreach (BarEditCutClassGui cutClassGui in CutClasses) {
				if (cutClassGui.IsNew) {
					return true;
				}
			}
			return false;
		}

		public bool IsEdited(BarEditData splitBar, BarEditCutClass splitCutClass) {
			// True only during the redraw in OnCutClassValueChanged, for a selected bar and the
			// class being edited.
			if (_EditedCutClass == null) {
				return false;
			}
			if (!SelectedBars.Any(selBar => selBar == splitBar)) {
				return false;
			}
			if (splitCutClass.CutClassData.Equals(_EditedCutClass.CutClassData)) {
				return true;
			}
			return false;
		}

		private void StoreCutClassesNewState() {
			_PreviousNewCutClasses.Clear();
			foreach (BarEditCutClassGui cutClassGui in CutClasses) {
				if (cutClassGui.IsNew) {
					_PreviousNewCutClasses.Add(cutClassGui);
				}
			}
		}

		private void RestoreCutClassesNewState() {
			foreach (BarEditCutClassGui cutClassGui in CutClasses) {
				foreach (BarEditCutClass oldNewClass in _PreviousNewCutClasses) {
					if (cutClassGui.EqualsCutClassData(oldNewClass)) {
						cutClassGui.IsNew = true;
					}
				}
			}
		}

		private void UpdateBarPreviewTooltip() {
			// Builds fresh preview items for Bar0, or clears the existing list and hides the
			// tooltip.
			if(Bar0 != null) {
				BarPreviews = BarPreviewCreator.GetBarPreviewItems(Bar0);
				BarToolTipVisibility = Visibility.Visible;
			} else {
				BarPreviews.Clear();
				BarToolTipVisibility = Visibility.Collapsed;
			}

			NotifyPropertyChanged("BarPreviews");
			NotifyPropertyChanged("BarToolTipVisibility");
		}

		/// <summary>
		/// Calculates the split point for splitting.
		/// </summary>
		/// <param name="bar">The bar.</param>
		/// <param name="minOffset">The min offset.</param>
		/// <param name="maxOffset">The max offset.</param>
		/// <param name="maxGap">The maximum gap.</param>
		protected Point3D CalcSplitPoint(IBar bar, out Millimeter minOffset, out Millimeter maxOffset, out Millimeter maxGap) {
			// Without a bar or a plane, returns Point3D.Null with null limits.
			if(bar == null || SplitPlane == null) {
				minOffset = null;
				maxOffset = null;
				maxGap = null;
				return Point3D.Null;
			}
			
			Point3D splitPoint = Helper.GetSplitPoint(bar.Route, SplitPlane);

			Point3D startPoint;
			Point3D endPoint;
			UnitVector3D splitDirection = bar.Route.Direction;
			// A dot product of zero or less means the route runs against or across the plane
			// normal, so the route start counts as the start side.
			bool startSide = splitDirection.ScalarProduct(SplitPlane.Normal.AsUnitVector()) <= 0;
			startPoint = startSide ? bar.Route.Start : bar.Route.End;
			endPoint = startSide ? bar.Route.End : bar.Route.Start;

			// Distances are treated as centimeters and converted. Example: a split 30 cm from
			// start and 70 cm from end, on the start side, gives minOffset −700 mm, maxOffset 300
			// mm and maxGap 700 mm.
			minOffset = new Centimeter(-1 * endPoint.DistanceTo(splitPoint)).ToMillimeter();
			maxOffset = new Centimeter(startPoint.DistanceTo(splitPoint)).ToMillimeter();
			maxGap = new Millimeter(Math.Max(maxOffset.Value, Math.Abs(minOffset.Value)));
			return splitPoint;
		}

		/// <summary>
		/// Calculates the point where a plane should be set in order to cut a bar.
		/// </summary>
		/// <param name="bar">The bar.</param>
		protected Point3D CalcBarCutPlanePoint(IBar bar) {
			if (bar == null || SplitPlane == null) {
				return Point3D.Null;
			}
			// Intersects the line through the route start along its direction with the plane.
			return Helper.LinePlaneIntersection(bar.Route.Start, bar.Route.Direction, SplitPlane);
		}

		protected virtual void ClearPlaneSelection() {
			// Dropping the plane also removes the preview, then both ids and every bar except Bar0
			// are cleared.
			SplitPlane = null;
			SplitSourceID = null;
			_CutPlaneID = null;
			ClearAdditionalBarsSelection();
		}

		protected virtual void ClearBar0Selection() {
			Bar0 = null;
		}

		/// <summary>
		/// true = start, false = end
		/// </summary>
		protected virtual bool DetermineEndOrStart(IBar bar, NetMath.Plane plane) {
			// The base always answers start.
			return true;
		}

		private void UpdateOnEndOrStart() {
			// With nothing selected, the choice is disabled.
			if (SelectedBars.Count == 0) {
				IsOnEndOrStartEnabled = false;
				return;
			}
			IsOnEndOrStartEnabled = true;
			bool onStart = SelectedBars[0].OnEndOrStart;
			// On the first mismatch, the third state is allowed just long enough to set null for
			// mixed sides; otherwise the shared side is set.
			for (int i = 1; i < SelectedBars.Count; i++) {
				BarEditData bar = SelectedBars[i];
				if(onStart != bar.OnEndOrStart) {
					OnEndOrStart_ThirdStateAllowed = true;
					OnEndOrStart = null;
					OnEndOrStart_ThirdStateAllowed = false;
					return;
				}
			}
			OnEndOrStart = onStart;
		}

		protected virtual NetMath.Plane CalcPlaneForBarCutPlane() {
			// The base throws; AccumulateBarsOfBarCutPlane calls this to get the plane used for
			// each bar's side.
			throw new InvalidOperationException("Override this function, if you want to use it.");
		}

		#endregion
	}
}
