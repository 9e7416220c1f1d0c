/*
 * Drives a dialog that sets how one bar is cut against a second bar (the border), either for a
 * single pair or by replaying the last pair's settings over many selected bars. Setting Bar or
 * Border rebuilds the notch view model, the per-cut-class list, a copy of the stored cut
 * parameters and the join type, and the join type in turn picks the offered cut kinds and
 * validates the mutual flag. Edits go through CutClassParams for the currently selected cut
 * classes. OnApply writes cuts and notches into the element between BeginUpdate and EndUpdate,
 * remembers the pair, and switches to multiple mode, where the next apply reuses the remembered
 * values. Saved property groups are merged onto the rebuilt cut classes and parameters when
 * loaded.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Enums = PRIBEREN.Model.Enums;

namespace PRIBEREN.ViewModels.CommandVMs.CutBar {
    /// <summary>
    /// ViewModel for cutting bars.
    /// </summary>
    public class CutBarsVM : CommandVM {

        /// <summary>
        /// Pair edits one bar against one border with all settings available; Multiple replays the
        /// remembered pair settings over every pair in _SelectedBars, with settings and notch
        /// toggles disabled.
        /// </summary>
        public enum SelectionMode {
            Pair,
            Multiple
        }

        /// <summary>
        /// Element whose Source receives SetCut and SetNotch, and whose BeginUpdate and EndUpdate
        /// bracket every apply; CanApply reports an error in pair mode when it is null.
        /// </summary>
        protected IElementRef _Element;

        private IBar _Bar;
        /// <summary>
        /// Bars chosen for multiple mode. The CollectionChanged handler is attached in the
        /// constructor and detached in OnComplete, so each add, remove or clear in between reloads
        /// persistent properties and refreshes the window.
        /// </summary>
        protected readonly ObservableCollection<IBar> _SelectedBars = new ObservableCollection<IBar>();
        private IBar _Border;

        /// <summary>
        /// Cut-kind lists offered per join type. UpdateAvailableCutKinds copies one of them into
        /// BarCutKinds according to _BarJoinType, and CheckDifferentCutClasses can substitute the
        /// axis-only list or an empty one. The item objects are shared between the arrays, so
        /// marking an item shows in every list that holds it.
        /// </summary>
        private readonly ListGridItemVM[] _CutKinds_LJoin;
        private readonly ListGridItemVM[] _CutKinds_TJoinV;
        private readonly ListGridItemVM[] _CutKinds_TJoinH;
        private readonly ListGridItemVM[] _CutKinds_CrossJoin;
        private readonly ListGridItemVM[] _CutKinds_AxisOnly;

        private readonly ListGridItemVM _ProfiledButt = new ListGridItemVM(Enums.BarCutKind.PROFILED_BUTT, "../Resources/CutKinds/ProfiledButt.ico", Text.DB["PLT_CutBars_001", "Stoß profiliert"]);
        private readonly ListGridItemVM _PlainButt = new ListGridItemVM(Enums.BarCutKind.PLAIN_BUTT, "../Resources/CutKinds/PlainButt.ico", Text.DB["PLT_CutBars_002", "Stoß glatt"]);
        private readonly ListGridItemVM _PlainButtAxis = new ListGridItemVM(Enums.BarCutKind.PLAIN_BUTT_AXIS, "../Resources/CutKinds/PlainButtAxis.ico", Text.DB["PLT_CutBars_003", "Stoßachse"]);
        private readonly ListGridItemVM _Mittered = new ListGridItemVM(Enums.BarCutKind.MITERED, "../Resources/CutKinds/Mittered.ico", Text.DB["PLT_CutBars_004", "Gehrung"]);
        private readonly ListGridItemVM _Diagonal = new ListGridItemVM(Enums.BarCutKind.DIAGONAL, "../Resources/CutKinds/Diagonal.ico", Text.DB["PLT_CutBars_005", "Schräg"]);
        private readonly ListGridItemVM _ContinuousProfiled = new ListGridItemVM(Enums.BarCutKind.CONTINUOUS_PROFILED, "../Resources/CutKinds/ContinuousProfiled.ico", Text.DB["PLT_CutBars_006", "Durchlaufend profiliert"]);
        private readonly ListGridItemVM _ContinuousPlain = new ListGridItemVM(Enums.BarCutKind.CONTINUOUS_PLAIN, "../Resources/CutKinds/ContinuousPlain.ico", Text.DB["PLT_CutBars_007", "Durchlaufend glatt"]);
        private readonly ListGridItemVM _ClinchedThroughout = new ListGridItemVM(Enums.BarCutKind.CLINCHED_THROUGHOUT, "../Resources/CutKinds/ClinchedThroughout.ico", Text.DB["PLT_CutBars_008", "Durchlaufend geklinkt"]);
        /// <summary>
        /// The two clinched T-join entries reuse the icon and text of the clinched-throughout
        /// entry; only their enum value differs, so the T-join lists look the same to the user but
        /// store the T-join specific kind.
        /// </summary>
        private readonly ListGridItemVM _ClinchedTJoinH = new ListGridItemVM(Enums.BarCutKind.CLINCHED_T_JOIN_H, "../Resources/CutKinds/ClinchedThroughout.ico", Text.DB["PLT_CutBars_008", "Durchlaufend geklinkt"]);
        private readonly ListGridItemVM _ClinchedTJoinV = new ListGridItemVM(Enums.BarCutKind.CLINCHED_T_JOIN_V, "../Resources/CutKinds/ClinchedThroughout.ico", Text.DB["PLT_CutBars_008", "Durchlaufend geklinkt"]);
        private readonly ListGridItemVM _None = new ListGridItemVM(Enums.BarCutKind.NONE, "../Resources/CutKinds/NoCut.ico", Text.DB["PLT_CutBars_009", "Kein Zuschnitt"]);

        /// <summary>
        /// Preview geometry for the bar and the border; the Bar and Border setters replace these
        /// with new collections when a value is set and clear them in place when reset to null.
        /// </summary>
        public ICollection<GeometryPreviewItem> BarPreviews { get; private set; } = new List<GeometryPreviewItem>();
        public ICollection<GeometryPreviewItem> BorderPreviews { get; private set; } = new List<GeometryPreviewItem>();

        public Visibility BarToolTipVisibility { get; private set; } = Visibility.Collapsed;
        public Visibility BorderToolTipVisibility { get; private set; } = Visibility.Collapsed;

        public Visibility PairSelectionVisibility { get; private set; }
        public Visibility MultiSelectionVisibility { get; private set; } = Visibility.Collapsed;

        /// <summary>
        /// Properties are hidden when no cut class is selected or when the common kind of the
        /// selection is null or NONE, since there is then no cut whose offset or flags could be
        /// edited.
        /// </summary>
        public Visibility PropertiesVisibility {
            get {
                if (SelectedCutClasses == null || !SelectedCutClasses.Any()) {
                    return Visibility.Collapsed;
                }
                if (SelectedCutKind == null || SelectedCutKind == Enums.BarCutKind.NONE) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public bool IsSettingsEnabled { get; private set; } = true;

        /// <summary>
        /// Editing buffer for the selected cut classes. SelectedCutClassesChanged rebuilds it from
        /// CutParams, and SelectedCutKind, Offset, Mutual, IsShadow and IsFirstCutOthogonal all
        /// read and write through it.
        /// </summary>
        public PartCutParamsVM CutClassParams { get; } = new PartCutParamsVM();

        /// <summary>
        /// PersistentPropertiesLoaded merges a saved CutParams entry by entry into the current
        /// parameters rather than replacing this object as a whole.
        /// </summary>
        [PRIBEREN.ViewModels.Persistence.Persistent(LoadValue = false)]
        public BarCutParams CutParams { get; set; }

        private Visibility _ProgressBarVisibility = Visibility.Collapsed;
        public Visibility ProgressBarVisibility {
            get {
                return _ProgressBarVisibility;
            }
            set {
                if (_ProgressBarVisibility != value) {
                    _ProgressBarVisibility = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Plain auto-properties; OnApply raises their change notifications by name after each
        /// update.
        /// </summary>
        public int TargetProgress { get; set; }
        public int CurrentProgress { get; set; }

        /// <summary>
        /// Bar is assigned before the cut-kind arrays exist. With no border yet, UpdateCutParameter
        /// takes its clearing branch, and BarJoinType stays None without rebuilding the kind list,
        /// because its setter only acts on a change. PersistentPropertyVM is still null at that
        /// point, so the reload in the Bar setter returns early.
        /// </summary>
        public CutBarsVM(IElementRef element, IBar bar) {
            _Element = element;
            Bar = bar;

            _CutKinds_LJoin = new ListGridItemVM[] { _ProfiledButt, _PlainButt, _PlainButtAxis, _Mittered, _Diagonal, _ContinuousProfiled, _ContinuousPlain, _None };
            _CutKinds_TJoinV = new ListGridItemVM[] { _ProfiledButt, _PlainButt, _PlainButtAxis, _ClinchedTJoinV, _None };
            _CutKinds_TJoinH = new ListGridItemVM[] { _ClinchedTJoinH, _None };
            _CutKinds_CrossJoin = new ListGridItemVM[] { _ClinchedThroughout, _None };
            _CutKinds_AxisOnly = new ListGridItemVM[] { _PlainButtAxis, _None };
            // Starts with the L-join list because BarJoinType starts at None and
            // UpdateAvailableCutKinds has not run yet.
            BarCutKinds = new ObservableCollection<ListGridItemVM>(_CutKinds_LJoin);
            _SelectedBars.CollectionChanged += SelectedBarsChanged;

            // Loading a property group reapplies it through PersistentPropertiesLoaded; OnComplete
            // removes this subscription again.
            PersistentPropertyVM = new PRIBEREN.ViewModels.ControlVMs.PersistentPropertyVM(this, "CutBarsVM");
            PersistentPropertyVM.PropertyGroupLoadedEventHandler += PersistentPropertiesLoaded;
        }

        private SelectionMode _SelectedMode = SelectionMode.Pair;
        /// <summary>
        /// Switching to Multiple disables settings and the notch toggle on every cut class, and
        /// switching back to Pair re-enables them. SelectBar runs after the state is updated, so it
        /// sees the new mode and visibilities, and the change notifications follow last.
        /// </summary>
        public SelectionMode SelectedMode {
            get { return _SelectedMode; }
            set {
                if (_SelectedMode != value) {
                    _SelectedMode = value;

                    switch (_SelectedMode) {
                        case SelectionMode.Pair:
                            IsSettingsEnabled = true;
                            if (CutClasses != null) {
                                foreach (CutClassWithNotch item in CutClasses) {
                                    item.IsNotchEnabled = true;
                                }
                            }
                            PairSelectionVisibility = Visibility.Visible;
                            MultiSelectionVisibility = Visibility.Collapsed;
                            break;
                        case SelectionMode.Multiple:
                            IsSettingsEnabled = false;
                            if (CutClasses != null) {
                                foreach (CutClassWithNotch item in CutClasses) {
                                    item.IsNotchEnabled = false;
                                }
                            }
                            PairSelectionVisibility = Visibility.Collapsed;
                            MultiSelectionVisibility = Visibility.Visible;
                            break;
                        default:
                            // Reached only for a value outside the two declared members, for
                            // example an integer cast to SelectionMode.
                            throw new NotImplementedException("The selection mode is not implemented.");
                    }

                    SelectBar();

                    NotifyPropertyChanged("IsSettingsEnabled");
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("PairSelectionVisibility");
                    NotifyPropertyChanged("MultiSelectionVisibility");
                }
            }
        }

        private ICommand _CmdStopMultiSelection;
        public ICommand CmdStopMultiSelection {
            get {
                if (_CmdStopMultiSelection == null) {
                    // Resets Bar before Border and then returns to pair mode. Each setter rebuilds
                    // the cut parameters, so afterwards CutClasses, CutParams and NotchesVM are
                    // null. _SelectedBars is left as it is.
                    _CmdStopMultiSelection = new RelayCommand(
                        o => {
                            Bar = null;
                            Border = null;
                            SelectedMode = SelectionMode.Pair;
                        }
                        );
                }
                return _CmdStopMultiSelection;
            }
        }

        /// <summary>
        /// For example, three selected bars produce "3 " followed by the localized plural text; one
        /// bar and zero bars each have their own text.
        /// </summary>
        public string SelectedBarsText {
            get {
                if (_SelectedBars.Count == 1) {
                    return Text.DB["PLT_CutBars_010", "1 Stab ausgewählt"];
                } else if (_SelectedBars.Count > 1) {
                    return string.Format("{0} {1}", _SelectedBars.Count, Text.DB["PLT_CutBars_011", "Stäbe ausgewählt"]);
                } else {
                    return Text.DB["PLT_CutBars_012", "Kein Stab ausgewählt"];
                }
            }
        }

        private bool _IsBarCutEnabled;
        public bool IsBarCutEnabled {
            get {
                return _IsBarCutEnabled;
            }
            set {
                _IsBarCutEnabled = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Virtual hook called after a mode change, after each apply and by the selection commands;
        /// the base version only disables the cut-kind picker.
        /// </summary>
        protected virtual void SelectBar() {
            IsBarCutEnabled = false;
        }

        /// <summary>
        /// Runs for every change of _SelectedBars, including a single Clear from
        /// CmdRemoveSelectedBars.
        /// </summary>
        private void SelectedBarsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            ReloadPersistentProperties();

            NotifyPropertyChanged("SelectedBarsText");
            RefreshWindow();
        }

        /// <summary>
        /// Snapshot of the most recent pair apply. Multiple mode replays _LastCutParams on the
        /// other pairs, compares their join type against _LastSingleJoinType and skips the exact
        /// (_LastBar, _LastBorder) pair that was already cut. Because it reads _LastBar.Definition
        /// and _LastCutParams, multiple mode relies on a pair apply having run earlier in this
        /// dialog. OnComplete clears the snapshot.
        /// </summary>
        private IBar _LastBar = null;
        private IBar _LastBorder = null;
        private BarCutParams _LastCutParams = null;
        private AxisJoinType _LastSingleJoinType = AxisJoinType.None;

        /// <summary>
        /// Progress is shown for the whole apply and hidden again at the end, after which the
        /// dialog always stays in multiple mode.
        /// </summary>
        protected override bool OnApply() {
            ProgressBarVisibility = Visibility.Visible;

            CurrentProgress = 0;
            NotifyPropertyChanged("CurrentProgress");

            if (SelectedMode == SelectionMode.Pair) {

                // In pair mode the progress has one step per cut class.
                TargetProgress = CutClasses.Count();
                NotifyPropertyChanged("TargetProgress");

                _Element.BeginUpdate();

                // The cut for the bar against the border is set first; then the pair, a separate
                // copy of the parameters and the join type, computed with the split-cut downgrade,
                // are remembered for a later multiple-mode apply.
                _Element.Source.SetCut(_Bar, _Border, CutParams.Copy());
                _LastSingleJoinType = GetConnectionTypeCutClass(_Bar, _Border);
                _LastCutParams = CutParams.Copy();
                _LastBar = _Bar;
                _LastBorder = _Border;
                foreach (CutClassWithNotch cutClass in CutClasses) {
                    PartCutParams cutParams = CutParams.GetParams(cutClass.CutClassData);
                    // For a mutual cut class the border also receives a cut against the bar: a
                    // single-class BarCutParams with the same offset, shadow, orthogonal flag and
                    // mod, but with the inverted kind.
                    if (cutParams.IsMutual) {
                        CutClassList list = new CutClassList();
                        list.Add(cutClass.CutClassData);
                        BarCutParams bpcParams = new BarCutParams(list);
                        bpcParams.GetParams(cutClass.CutClassData).Offset = cutParams.Offset;
                        bpcParams.GetParams(cutClass.CutClassData).IsShadow = cutParams.IsShadow;
                        bpcParams.GetParams(cutClass.CutClassData).IsFirstCutOthogonal = cutParams.IsFirstCutOthogonal;
                        bpcParams.GetParams(cutClass.CutClassData).Mod = cutParams.Mod;
                        bpcParams.GetParams(cutClass.CutClassData).Kind = cutParams.Kind.Invert();
                        bpcParams.GetParams(cutClass.CutClassData).IsMutual = cutParams.IsMutual;

                        _Border.SetCut(_Bar, bpcParams.Copy());
                    }
                    CurrentProgress++;
                    NotifyPropertyChanged("CurrentProgress");
                    DispatcherHelper.DoEvents();
                }
                // Notches are set once for the pair after all cuts; NotchesVM?.Parameters passes
                // null when there is no notch view model.
                _Element.Source.SetNotch(_Bar, _Border, NotchesVM?.Parameters);

                _Element.EndUpdate(null);
            } else {
                // Two progress steps per selected bar, one in the pairing loop and one in the body
                // update loop; for example four bars give a target of 8.
                TargetProgress = _SelectedBars.Count * 2;
                NotifyPropertyChanged("TargetProgress");

                // Whether the remembered bar and border share a variant; used below to decide
                // whether an ambiguous join may copy an asymmetric cut.
                bool equalVariants = Model.Helpers.ModelRequester.AreBarVariantsEqual(_LastBar, _LastBorder);
                // Unordered record of handled pairs: a pair is skipped when it is stored in either
                // order. Pairs without a join are recorded at once, joined pairs only when a
                // non-NONE cut was set, so a pair where nothing was set is tried again in reverse
                // order. For bars A and B with A giving a cut against B, (A, B) is recorded and
                // the later B-against-A round is skipped.
                List<(IBar, IBar)> applied = new List<(IBar, IBar)>();

                _Element.BeginUpdate();

                foreach (IBar bar in _SelectedBars) {
                    foreach (IBar border in _SelectedBars) {
                        // Every ordered pair of distinct selected bars is tried, except the
                        // remembered pair itself and pairs already handled in either order.
                        if (bar != border && (bar != _LastBar || border != _LastBorder) && !applied.Contains((bar, border)) && !applied.Contains((border, bar))) {
                            // Wenn beide Segmenten zusammengestoßt werden, werden  die Zuschnittparameter eingestellt
                            AxisJoinType joinType = GetConnectionTypeCutClass(bar, border);

                            // A notch is only set where the bar sharing _LastBar's definition id
                            // is the notched one. For Axis this is whichever of the two shares the
                            // id, provided the other does not; TJoinV only allows the bar and
                            // TJoinH only the border, with the arguments swapped. Example:
                            // _LastBar has definition X, this bar X and the border Y, Axis join:
                            // SetNotch(bar, border); with both X, no notch is set.
                            switch (joinType) {
                                case AxisJoinType.None:
                                    // Es existiert keine Verbindung
                                    applied.Add((bar, border));
                                    continue;
                                case AxisJoinType.Axis:
                                    if (_LastBar.Definition.Id == bar.Definition.Id && _LastBar.Definition.Id != border.Definition.Id) {
                                        _Element.Source.SetNotch(bar, border, NotchesVM?.Parameters);
                                    } else if (_LastBar.Definition.Id != bar.Definition.Id && _LastBar.Definition.Id == border.Definition.Id) {
                                        _Element.Source.SetNotch(border, bar, NotchesVM?.Parameters);
                                    }
                                    break;
                                case AxisJoinType.TJoinV:
                                    if (_LastBar.Definition.Id == bar.Definition.Id) {
                                        _Element.Source.SetNotch(bar, border, NotchesVM?.Parameters);
                                    }
                                    break;
                                case AxisJoinType.TJoinH:
                                    if (_LastBar.Definition.Id == border.Definition.Id) {
                                        _Element.Source.SetNotch(border, bar, NotchesVM?.Parameters);
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Becomes true only when at least one cut class received a kind other
                            // than NONE.
                            bool hasApplied = false;
                            foreach (CutClassData cutClass in bar.GetCutClasses()) {
                                // Cut classes for which the remembered parameters give null are
                                // skipped.
                                PartCutParams cutParams = _LastCutParams.GetParams(cutClass);
                                if (cutParams != null) {
                                    // A mutual class is skipped when this pair is the reverse of
                                    // the remembered pair, since the pair apply already gave the
                                    // border its inverted cut.
                                    if (!cutParams.IsMutual || border != _LastBar || bar != _LastBorder) {
                                        // A class is replayed only to clear it (NONE) or when this
                                        // pair has the same join type as the remembered one; for
                                        // example a remembered TJoinV with MITERED is not copied
                                        // onto a CrossJoin pair.
                                        if (cutParams.Kind == Enums.BarCutKind.NONE || joinType == _LastSingleJoinType) {
                                            // An ambiguous join accepts the cut only when the
                                            // parameters are symmetric, or when the remembered bar
                                            // and border differ in variant and this bar and border
                                            // match them in the same order, so that the
                                            // orientation carries over.
                                            if (!joinType.IsAmbiguous() || cutParams.IsSymmetric() ||
                                                (!equalVariants && Model.Helpers.ModelRequester.AreBarVariantsEqual(_LastBar, bar) && Model.Helpers.ModelRequester.AreBarVariantsEqual(_LastBorder, border))) {
                                                CutClassList list = new CutClassList();
                                                list.Add(cutClass);
                                                BarCutParams bpcParams = new BarCutParams(list);
                                                bpcParams.GetParams(cutClass).Offset = cutParams.Offset;
                                                bpcParams.GetParams(cutClass).IsShadow = cutParams.IsShadow;
                                                bpcParams.GetParams(cutClass).IsFirstCutOthogonal = cutParams.IsFirstCutOthogonal;
                                                bpcParams.GetParams(cutClass).Mod = cutParams.Mod;
                                                bpcParams.GetParams(cutClass).Kind = cutParams.Kind;
                                                bpcParams.GetParams(cutClass).IsMutual = cutParams.IsMutual;

                                                // A NONE kind is still written, which clears the cut
                                                // for this class, but it does not count as applied.
                                                bar.SetCut(border, bpcParams.Copy());
                                                if (cutParams.Kind != Enums.BarCutKind.NONE) {
                                                    hasApplied = true;
                                                }

                                                // The same single-class parameters are reused with
                                                // the inverted kind, so the border gets the matching
                                                // cut against the bar.
                                                if (cutParams.IsMutual) {
                                                    bpcParams.GetParams(cutClass).Kind = cutParams.Kind.Invert();
                                                    border.SetCut(bar, bpcParams.Copy());
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            if (hasApplied) {
                                applied.Add((bar, border));
                            }
                        }
                    }
                    CurrentProgress++;
                    NotifyPropertyChanged("CurrentProgress");
                    DispatcherHelper.DoEvents();
                }

                // Bodies and machinings are rebuilt for every selected bar once, after all cuts
                // and notches are set, with one progress step each.
                foreach (IBar bar in _SelectedBars) {
                    bar.UpdateBody();
                    bar.UpdateMachinings();
                    CurrentProgress++;
                    NotifyPropertyChanged("CurrentProgress");
                    DispatcherHelper.DoEvents();
                }

                _Element.EndUpdate(null);
            }

            // After the first pair apply this setter changes the mode and already calls SelectBar;
            // the explicit call after it makes sure SelectBar also runs when the dialog was
            // already in multiple mode.
            ProgressBarVisibility = Visibility.Collapsed;
            SelectedMode = SelectionMode.Multiple;
            SelectBar();

            return true;
        }

        /// <summary>
        /// Validation errors return false with an empty message. In pair mode only the first
        /// failing check sets the message; the null bar and border checks come before the CutParams
        /// checks, since CutParams is null while either is missing. A negative offset is accepted
        /// only for PLAIN_BUTT_AXIS: -5 with MITERED is rejected, -5 with PLAIN_BUTT_AXIS passes.
        /// Multiple mode only needs one selected bar.
        /// </summary>
        protected override bool CanApply(out string errorMessage) {
            errorMessage = "";
            if (this.HasValidationErrors) {
                return false;
            }
            if (SelectedMode == SelectionMode.Pair) {
                if (_Element == null) {
                    errorMessage = Text.DB["PLT_CutBars_013", "Kein Element selektiert"];
                } else if (_Bar == null) {
                    errorMessage = Text.DB["PLT_CutBars_014", "Bitte einen Stab für den Zuschnitt auswählen"];
                } else if (_Border == null) {
                    errorMessage = Text.DB["PLT_CutBars_015", "Bitte ein Grenzobjekt auswählen"];
                } else if (CutParams.Any(item => item.Value.Offset == null)) {
                    errorMessage = Text.DB["PLT_CutBars_017", "Kein gültiger Wert für den Abstand"];
                } else if (CutParams.Any(item => item.Value.Offset.Value < 0 && item.Value.Kind != Enums.BarCutKind.PLAIN_BUTT_AXIS)) {
                    errorMessage = Text.DB["PLT_CutBars_018", "Negativer Abstand ist nur für \"Stoßachse\" gültig"];
                }
            } else {
                if (_SelectedBars == null || _SelectedBars.Count == 0) {
                    errorMessage = Text.DB["PLT_CutBars_019", "Keine Stäbe ausgewählt"];
                }
            }
            return string.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor and drops the remembered pair, so the
        /// next dialog starts without a previous apply.
        /// </summary>
        protected override void OnComplete() {
            base.OnComplete();

            _SelectedBars.CollectionChanged -= SelectedBarsChanged;
            _LastBar = null;
            _LastBorder = null;
            _LastCutParams = null;

            PersistentPropertyVM.PropertyGroupLoadedEventHandler -= PersistentPropertiesLoaded;
        }

        /// <summary>
        /// The saved value is only read in PersistentPropertiesLoaded to compare with the current
        /// join type. On a change the setter first adjusts the mutual flags and then rebuilds the
        /// offered cut kinds.
        /// </summary>
        private AxisJoinType _BarJoinType = AxisJoinType.None;
        [PRIBEREN.ViewModels.Persistence.Persistent(LoadValue = false, CompareValue = false)]
        public AxisJoinType BarJoinType {
            get {
                return _BarJoinType;
            }
            protected set {
                if (_BarJoinType != value) {
                    _BarJoinType = value;

                    this.ValidateMutual();
                    this.UpdateAvailableCutKinds();

                    NotifyPropertyChanged("BarJoinType");
                    NotifyPropertyChanged("IsMutualEnabled");
                }
            }
        }

        private ICollection<CutClassWithNotch> _CutClasses;
        [PRIBEREN.ViewModels.Persistence.Persistent]
        public ICollection<CutClassWithNotch> CutClasses {
            get {
                return _CutClasses;
            }
            set {
                _CutClasses = value;

                if (_CutClasses != null) {
                    var ordered = _CutClasses
                        .OrderBy(cc => cc.CutClassData.PanelSide)
                        .ThenByDescending(cc => cc.CutClassData.Item2 == CutClass.Base)
                        .ThenByDescending(cc => cc.CutClassData.Item2 == CutClass.Sealing)
                        .ThenBy(cc => cc.CutClassData.DisplayName);
                    _CutClasses = ordered.ToList();
                }

                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<CutClassWithNotch> _SelectedCutClasses;
        /// <summary>
        /// The change handler is moved from the old collection to the new one, so only the current
        /// collection triggers SelectedCutClassesChanged.
        /// </summary>
        public ObservableCollection<CutClassWithNotch> SelectedCutClasses {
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

                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gate for the deferred check: while it is true, the first change with both bars present
        /// queues CheckDifferentCutClasses on the dispatcher and sets it to false, later changes
        /// queue nothing, and the queued action sets it back to true. A burst of selection changes
        /// thus leads to one check after the burst.
        /// </summary>
        private bool _IsSelectedCutClassesChecked = true;
        private void SelectedCutClassesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (Bar != null && Border != null) {
                if (_IsSelectedCutClassesChecked) {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                        CheckDifferentCutClasses();
                        _IsSelectedCutClassesChecked = true;
                    }));
                    _IsSelectedCutClassesChecked = false;
                }
            }

            // CutClassParams is rebuilt from CutParams for the current selection on every change,
            // and the kind marks follow: null Kinds clears them, otherwise they are recomputed.
            CutClassParams.InitFrom(CutParams, SelectedCutClasses.Select(item => item.CutClassData).ToList());

            if (CutClassParams.Kinds == null) {
                ClearLabels();
            } else {
                MarkBarCutKinds();
            }

            NotifyPropertyChanged("CutClassParams");
            NotifyPropertyChanged("SelectedCutKind");
            NotifyPropertyChanged("Offset");
            NotifyPropertyChanged("Mutual");
            NotifyPropertyChanged("IsShadow");
            NotifyPropertyChanged("IsFirstCutOthogonal");
            NotifyPropertyChanged("PropertiesVisibility");
        }

        /// <summary>
        /// Returns None when either bar is null or the routes do not intersect. A T join is
        /// reported as Axis when a split cut is possible for every entry in CutClasses; one class
        /// without a split cut keeps the T join.
        /// </summary>
        private AxisJoinType GetConnectionTypeCutClass(IBar bar, IBar border) {

            if (bar == null || border == null) {
                return AxisJoinType.None;
            }

            var interPt = bar.Route.IntersectWith(border.Route);

            if (interPt.IsNull()) {
                return AxisJoinType.None;
            }

            AxisJoinType joinType = Model.Axis.GetConnectionType(bar.Route, border.Route);

            if (joinType == AxisJoinType.TJoinV || joinType == AxisJoinType.TJoinH) {
                bool canSplitCut = true;
                foreach (CutClassWithNotch cutClass in CutClasses) {
                    if (!bar.Definition.IsSplitcutPossible(border.Definition, cutClass.CutClassData)) {
                        canSplitCut = false;
                        break;
                    }
                }

                if (canSplitCut) {
                    joinType = AxisJoinType.Axis;
                }

            }

            return joinType;
        }

        /// <summary>
        /// Prüft, ob die ausgewählten Funktionsklassen vorhanden sind. Falls nicht,
        /// wird BarCutKinds, SelectedCutKind und Mutual angeglichen.
        /// </summary>
        private void CheckDifferentCutClasses() {
            // Unlike GetConnectionTypeCutClass this checks only the selected cut classes for the
            // split-cut downgrade and does not test for an intersection.
            if (Bar == null || Border == null) {
                return;
            }

            AxisJoinType joinType = Model.Axis.GetConnectionType(Bar.Route, Border.Route);

            if (joinType == AxisJoinType.TJoinV || joinType == AxisJoinType.TJoinH) {
                bool canSplitCut = true;
                foreach (CutClassWithNotch cutClass in SelectedCutClasses) {
                    if (!Bar.Definition.IsSplitcutPossible(Border.Definition, cutClass.CutClassData)) {
                        canSplitCut = false;
                        break;
                    }
                }

                if (canSplitCut) {
                    joinType = AxisJoinType.Axis;
                }

            }

            BarJoinType = joinType;

            // Cut classes present on the border; a selected class missing there limits which cut
            // kinds can be offered.
            CutClassList cuttedBorderCutClasses = Model.Helpers.BarHelper.GetCutClasses(Border);

            bool isCutClassExisting = true;
            // The loop body runs at most once: the first selected class missing on the border
            // restricts the list to nothing for TJoinH and CrossJoin, or to the axis-only kinds
            // otherwise. This overrides any list already built by the BarJoinType setter above.
            foreach (CutClassWithNotch selectedCutClass in SelectedCutClasses.Where(item => !cuttedBorderCutClasses.Contains(item.CutClassData))) {
                BarCutKinds = (BarJoinType == AxisJoinType.TJoinH || BarJoinType == AxisJoinType.CrossJoin) ? new ObservableCollection<ListGridItemVM>() : new ObservableCollection<ListGridItemVM>(_CutKinds_AxisOnly);
                NotifyPropertyChanged("BarCutKinds");
                isCutClassExisting = false;
                break;
            }
            if (isCutClassExisting) {
                UpdateAvailableCutKinds();
            }

            NotifyPropertyChanged("SelectedCutKind");
            NotifyPropertyChanged("IsMutualEnabled");
        }

        /// <summary>
        /// For T joins with a real kind other than the clinched T kinds, the mutual flag is cleared
        /// in each parameter whose cut class cannot be split-cut. Afterwards Mutual is cleared for
        /// the whole selection when any selected class is missing on the border.
        /// </summary>
        private void ValidateMutual() {
            if (_BarJoinType == AxisJoinType.TJoinH || _BarJoinType == AxisJoinType.TJoinV) {
                if (SelectedCutKind != Enums.BarCutKind.NONE && SelectedCutKind != Enums.BarCutKind.CLINCHED_T_JOIN_H && SelectedCutKind != Enums.BarCutKind.CLINCHED_T_JOIN_V) {
                    foreach (KeyValuePair<CutClassData, PartCutParams> item in CutClassParams.Params) {
                        if (!Bar.Definition.IsSplitcutPossible(Border.Definition, item.Key)) {
                            item.Value.IsMutual = false;
                        }
                    }
                }
            }

            if (Border != null) {
                if (SelectedCutClasses?.Count > 0) {
                    CutClassList cuttedBorderCutClasses = Model.Helpers.BarHelper.GetCutClasses(Border);

                    foreach (CutClassWithNotch selectedCutClass in SelectedCutClasses.Where(item => !cuttedBorderCutClasses.Contains(item.CutClassData))) {
                        Mutual = false;
                    }
                }
            }
            NotifyPropertyChanged("Mutual");
        }

        /// <summary>
        /// Axis and None both fall through to the L-join list.
        /// </summary>
        private void UpdateAvailableCutKinds() {
            if (_BarJoinType == AxisJoinType.TJoinH) {
                BarCutKinds = new ObservableCollection<ListGridItemVM>(_CutKinds_TJoinH);
            } else if (_BarJoinType == AxisJoinType.TJoinV) {
                BarCutKinds = new ObservableCollection<ListGridItemVM>(_CutKinds_TJoinV);
            } else if (_BarJoinType == AxisJoinType.CrossJoin) {
                BarCutKinds = new ObservableCollection<ListGridItemVM>(_CutKinds_CrossJoin);
            } else {
                BarCutKinds = new ObservableCollection<ListGridItemVM>(_CutKinds_LJoin);
            }
            NotifyPropertyChanged("BarCutKinds");
        }

        /// <summary>
        /// Replaced rather than edited in place, so each join type change gives the view a new
        /// collection.
        /// </summary>
        public ObservableCollection<ListGridItemVM> BarCutKinds { get; private set; }

        private void ClearLabels() {
            // Leaves every entry of BarCutKinds unmarked before marks are set again.
            foreach (ListGridItemVM item in BarCutKinds?.Where(item => item.IsMarked = true)) {
                item.IsMarked = false;
            }
        }

        /// <summary>
        /// No kind in the selection disables the picker; one common kind enables it without marks;
        /// several kinds enable it and mark each kind in use. For example a selection holding
        /// MITERED and NONE marks those two entries.
        /// </summary>
        private void MarkBarCutKinds() {
            ClearLabels();

            if (CutClassParams.Kinds.Count == 0) {
                IsBarCutEnabled = false;
                return;
            }

            if (CutClassParams.Kinds.Count == 1) {
                IsBarCutEnabled = true;
                return;
            }

            IsBarCutEnabled = true;
            foreach (ListGridItemVM item in BarCutKinds.Where(item => CutClassParams.Kinds.Contains((Enums.BarCutKind)item.EnumValue))) {
                item.IsMarked = true;
            }
        }

        /// <summary>
        /// The setter writes the kind into CutClassParams and refreshes the marks. It defaults
        /// Mutual to true for MITERED, DIAGONAL, NONE and the clinched T kinds and to false
        /// otherwise; ValidateMutual then may clear it again, so the order matters. Finally each
        /// selected cut class takes the new kind.
        /// </summary>
        public Enums.BarCutKind? SelectedCutKind {
            get {
                return CutClassParams.Kind;
            }
            set {
                if (SelectedCutKind != value) {
                    CutClassParams.Kind = value;
                    NotifyPropertyChanged("CutClassParams");
                    if (CutClassParams.Kinds == null) {
                        ClearLabels();
                    } else {
                        MarkBarCutKinds();
                    }

                    if (SelectedCutKind == Enums.BarCutKind.MITERED || SelectedCutKind == Enums.BarCutKind.DIAGONAL || SelectedCutKind == Enums.BarCutKind.NONE || SelectedCutKind == Enums.BarCutKind.CLINCHED_T_JOIN_H || SelectedCutKind == Enums.BarCutKind.CLINCHED_T_JOIN_V) {
                        Mutual = true;
                    } else {
                        Mutual = false;
                    }

                    ValidateMutual();

                    foreach (CutClassWithNotch selectedCutClass in SelectedCutClasses) {
                        selectedCutClass.SelectedCutKind = value;
                    }

                    NotifyPropertyChanged();
                    NotifyPropertyChanged("IsMutualEnabled");
                    NotifyPropertyChanged("PropertiesVisibility");
                }
            }
        }

        /// <summary>
        /// Mutual can't be edited for T joins, when any selected class is missing on the border,
        /// when the kind is null or NONE, or when the kind inverts to NONE.
        /// </summary>
        public bool IsMutualEnabled {
            get {
                if (BarJoinType == AxisJoinType.TJoinH || BarJoinType == AxisJoinType.TJoinV) {
                    return false;
                }

                if (Border != null) {
                    if (SelectedCutClasses?.Count > 0) {
                        CutClassList cuttedBorderCutClasses = Model.Helpers.BarHelper.GetCutClasses(Border);

                        foreach (CutClassWithNotch selectedCutClass in SelectedCutClasses.Where(item => !cuttedBorderCutClasses.Contains(item.CutClassData))) {
                            return false;
                        }
                    }
                }

                if (SelectedCutKind == null) {
                    return false;
                }
                if (SelectedCutKind == Enums.BarCutKind.NONE) {
                    return false;
                }
                if (SelectedCutKind.Value.Invert() == Enums.BarCutKind.NONE) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Offset, Mutual, IsShadow and IsFirstCutOthogonal forward to CutClassParams; reading
        /// gives null while it is null. Each setter also raises a change for CutParams.
        /// </summary>
        public Millimeter Offset {
            get {
                return CutClassParams?.Offset;
            }
            set {
                if (Offset != value) {
                    CutClassParams.Offset = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("CutParams");
                }
            }
        }

        public bool? Mutual {
            get {
                return CutClassParams?.Mutual;
            }
            set {
                if (Mutual != value) {
                    CutClassParams.Mutual = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("CutParams");
                }
            }
        }

        public bool? IsShadow {
            get {
                return CutClassParams?.IsShadow;
            }
            set {
                if (IsShadow != value) {
                    CutClassParams.IsShadow = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("CutParams");
                }
            }
        }

        public bool? IsFirstCutOthogonal {
            get {
                return CutClassParams?.IsFirstCutOthogonal;
            }
            set {
                if (IsFirstCutOthogonal != value) {
                    CutClassParams.IsFirstCutOthogonal = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("CutParams");
                }
            }
        }

        /// <summary>
        /// The cut state is rebuilt before the previews and the reload, so a reapplied property
        /// group works on the new bar's cut classes. A null value clears the previews in place.
        /// </summary>
        public IBar Bar {
            get {
                return _Bar;
            }
            set {
                if (_Bar != value) {
                    _Bar = value;
                    UpdateCutParameter();
                    if (value != null) {
                        BarPreviews = BarPreviewCreator.GetBarPreviewItems(value);
                        BarToolTipVisibility = Visibility.Visible;
                    } else {
                        BarPreviews.Clear();
                        BarToolTipVisibility = Visibility.Collapsed;
                    }

                    ReloadPersistentProperties();

                    NotifyPropertyChanged();
                    NotifyPropertyChanged("BarName");
                    NotifyPropertyChanged("BarPreviews");
                    NotifyPropertyChanged("BarToolTipVisibility");
                }
            }
        }

        /// <summary>
        /// Same order as the Bar setter: cut state first, then previews, then the persistent
        /// reload.
        /// </summary>
        public IBar Border {
            get {
                return _Border;
            }
            set {
                if (_Border != value) {
                    _Border = value;
                    UpdateCutParameter();
                    if (value != null) {
                        BorderPreviews = BarPreviewCreator.GetBarPreviewItems(value);
                        BorderToolTipVisibility = Visibility.Visible;
                    } else {
                        BorderPreviews.Clear();
                        BorderToolTipVisibility = Visibility.Collapsed;
                    }

                    ReloadPersistentProperties();

                    NotifyPropertyChanged();
                    NotifyPropertyChanged("BorderName");
                    NotifyPropertyChanged("BorderPreviews");
                    NotifyPropertyChanged("BorderToolTipVisibility");
                }
            }
        }

        /// <summary>
        /// With isNewNotch false, as from PersistentPropertiesLoaded, the existing NotchesVM is
        /// kept. Otherwise a new one is created for border and bar before the cut classes, since
        /// each cut class receives it. Without both bars every derived value is reset. In either
        /// case the dirty flag is cleared and an empty selection is set.
        /// </summary>
        private void UpdateCutParameter(bool isNewNotch = true) {
            if (Bar != null && Border != null) {
                if (isNewNotch) {
                    NotchesVM = new NotchesVM(Border, Bar);
                }

                List<CutClassWithNotch> cutClasses = new List<CutClassWithNotch>();
                AxisPointType connection = Bar.Route.GetConnectionVertexType(Border.Route);
                BarCutParams cutParams = Model.Helpers.BarHelper.GetCutParams(Bar, Border);
                foreach (CutClassData cutClass in Bar.GetCutClasses()) {

                    // Stays null when no matching part chain of this class on its panel side has
                    // notch contours on the end segment at the connection.
                    bool? hasNotch = null;
                    foreach (IBarPartChain partChain in Bar.PartChains.Where(item => item.Sector == cutClass.PanelSide)) {
                        if (cutClass.CutClass == partChain.CutClass.CutClass) {
                            // The segment at the connection: the first one when the border meets
                            // the bar's start, otherwise the last.
                            IBarPartSegment cutSegment = connection == AxisPointType.Start ? partChain.Segments.First() : partChain.Segments.Last();
                            if (cutSegment.Definition.NotchContours != null) {
                                hasNotch = NotchesVM.HasNotch(cutClass.CutClass);
                            }
                        }
                    }

                    // Each entry gets the stored kind, the notch view model, OpenNotch for opening
                    // notch editing and a callback that raises a change for CutClasses.
                    cutClasses.Add(new CutClassWithNotch(cutClass,
                        cutParams.GetParams(cutClass).Kind, NotchesVM, OpenNotch,
                        () => {
                            NotifyPropertyChanged("CutClasses");
                        }, hasNotch));
                }
                CutParams = cutParams.Copy();
                CutClasses = cutClasses;
                // Set from the plain connection type, without the split-cut downgrade;
                // CheckDifferentCutClasses applies that once cut classes are selected.
                BarJoinType = Model.Axis.GetConnectionType(Bar.Route, Border.Route);
            } else {
                NotchesVM = null;
                CutClasses = null;
                CutParams = null;
                BarJoinType = AxisJoinType.None;
            }

            if (PersistentPropertyVM != null) {
                // Cleared so that the reload following this rebuild can apply the selected
                // property group.
                PersistentPropertyVM.IsDirty = false;
            }

            SelectedCutClasses = new ObservableCollection<CutClassWithNotch>();
        }

        private NotchesVM _NotchesVM;
        public NotchesVM NotchesVM {
            get {
                return _NotchesVM;
            }
            set {
                if (_NotchesVM != value) {
                    _NotchesVM = value;
                    NotifyPropertyChanged();
                }
            }
        }
        protected virtual void OpenNotch(NotchesVM notchesVM) {
            throw new NotImplementedException();
        }

        public string BarName {
            get {
                if (_Bar != null) {
                    return _Bar.DisplayName;
                }
                return "";
            }
        }

        public string BorderName {
            get {
                if (_Border != null) {
                    return _Border.DisplayName;
                }
                return "";
            }
        }

        private ICommand _CmdSelectBar;
        /// <summary>
        /// "Bar" resets both bar and border, "Border" resets only the border, and any other string
        /// only calls SelectBar; a non-string parameter does nothing.
        /// </summary>
        public ICommand CmdSelectBar {
            get {
                if (_CmdSelectBar == null) {
                    _CmdSelectBar = new RelayCommand(
                        param => {
                            if (param is string s) {

                                switch (s) {
                                    case "Bar":
                                        Bar = null;
                                        Border = null;
                                        break;
                                    case "Border":
                                        Border = null;
                                        break;
                                    default:
                                        break;
                                }

                                SelectBar();
                            }
                        },
                        o => { return true; }
                        );
                }
                return _CmdSelectBar;
            }
        }

        private ICommand _CmdRemoveSelectedBars;
        /// <summary>
        /// Clear raises one collection change, so the persistent reload and window refresh run
        /// once.
        /// </summary>
        public virtual ICommand CmdRemoveSelectedBars {
            get {
                if (_CmdRemoveSelectedBars == null) {
                    _CmdRemoveSelectedBars = new RelayCommand(
                        o => {
                            _SelectedBars.Clear();
                            SelectBar();
                        }
                    );
                }
                return _CmdRemoveSelectedBars;
            }
        }

        /// <summary>
        /// No reload without a persistent view model, while unsaved edits are pending, or when the
        /// default group is selected.
        /// </summary>
        private void ReloadPersistentProperties() {
            if (PersistentPropertyVM == null) {
                return;
            }
            if (PersistentPropertyVM.IsDirty) {
                return;
            }
            if (PersistentPropertyVM.IsDefaultSelected) {
                return;
            }

            PersistentPropertiesLoaded(PersistentPropertyVM.SelectedPropertyGroup);
        }

        /// <summary>
        /// Rebuilds the cut classes and parameters while keeping the notch view model, then needs
        /// both bars plus a saved join type and saved cut classes; otherwise it stops after the
        /// rebuild.
        /// </summary>
        public void PersistentPropertiesLoaded(Persistence.PersistentPropertyGroup group) {
            UpdateCutParameter(false);

            if (Bar == null || Border == null) {
                return;
            }

            var joinTypeProperty = group.FirstOrDefault(item => item.Name == "BarJoinType");
            AxisJoinType barJoinType;
            if (joinTypeProperty != null && joinTypeProperty.Value is AxisJoinType e) {
                barJoinType = e;
            } else {
                return;
            }

            var cutClassesProperty = group.FirstOrDefault(item => item.Name == "CutClasses");
            ICollection<CutClassWithNotch> cutClassesBuffer;
            if (CutClasses != null && cutClassesProperty != null && cutClassesProperty.Value is ICollection<CutClassWithNotch> buffer) {
                cutClassesBuffer = buffer;
            } else {
                return;
            }

            foreach (var cutClass in CutClasses) {
                // A saved entry is matched by == on CutClassData. Its kind is copied when the
                // saved join type equals the current one, otherwise only for classes that allow a
                // split cut.
                var cutClassBuffer = cutClassesBuffer.FirstOrDefault(item => item.CutClassData == cutClass.CutClassData);
                if (cutClassBuffer != null) {
                    if (BarJoinType == barJoinType) {
                        cutClass.SelectedCutKind = cutClassBuffer.SelectedCutKind;
                    } else {
                        if (Bar.Definition.IsSplitcutPossible(Border.Definition, cutClass.CutClassData)) {
                            cutClass.SelectedCutKind = cutClassBuffer.SelectedCutKind;
                        }
                    }
                    
                    // The notch flag is copied only when both the current and the saved entry have
                    // one.
                    if (cutClass.IsNotch != null) {
                        if (cutClassBuffer.IsNotch != null) {
                            cutClass.IsNotch = cutClassBuffer.IsNotch;
                        }
                    }
                }
            }

            var cutParamsProperty = group.FirstOrDefault(item => item.Name == "CutParams");
            if (cutParamsProperty != null && cutParamsProperty.Value is BarCutParams cutParamsBuffer) {
                foreach (var item in cutParamsBuffer) {                    
                    // Each saved entry replaces the current parameters under a key built anew from
                    // its panel side and cut class, with a copy of its values.
                    KeyValuePair<CutClassData, PartCutParams> cutPair = new KeyValuePair<CutClassData, PartCutParams>(
                        new CutClassData(item.Key.PanelSide, item.Key.CutClass), item.Value.Copy());
                    CutParams.SetParams(cutPair.Key, cutPair.Value);
                }
            }

            // Recomputes the dirty state after the merge.
            PersistentPropertyVM?.UpdateIsDirty();
        }
    }
}
