/*
 * Base view model for the split-intersections command. It holds the selected mode, the counter
 * text, the current-intersection input and the progress and visibility flags. Apply first removes
 * graphics, then fixes either all intersections or only the current one. The analysis, navigation,
 * fix and highlight steps are virtual and do nothing in this class, so derived classes give them
 * behavior. Analysis runs from CmdAnalyzeIntersections; after the first run, changing
 * IsIgnoreConstraints re-runs it.
 */
using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class SplitIntersectionsVM : CommandVM
    {
        // Constants -----------------------------
        protected static string _CurrentIntersectionNone = Text.DB["LORVOFEN_SplitIntersections_004", "Keine"];
        // ---------------------------------------
        public enum SplitMode
        {
            All,
            Single
        }
        protected enum Separability
        {
            CROSS_NONE,
            CROSS_ONE,
            CROSS_BOTH,
            T_SHAPE,
            T_SHAPE_NOT
        }
        protected SplitMode _SelectedSplitMode;
        /// <summary>
        /// Set only by the analyze command; until then, toggling IsIgnoreConstraints just stores
        /// the value.
        /// </summary>
        private bool _HasBeenAnalysedAtLeastOnce = false;
        private bool _IsIgnoreConstraints = false;

        /// <summary>
        /// Pairs each mode with its localized label, for a selector bound to SelectedSplitMode.
        /// </summary>
        public List<Tuple<SplitMode, string>> SplitModes { get; } = new List<Tuple<SplitMode, string>> {
            Tuple.Create(SplitMode.All, Text.DB["LORVOFEN_SplitIntersections_001", "Alle auftrennen"]),
            Tuple.Create(SplitMode.Single, Text.DB["LORVOFEN_SplitIntersections_002", "Einzeln auftrennen"])
        };
        public virtual string StrNrIntersections { get; set; } = Text.DB["LORVOFEN_SplitIntersections_003", "Nicht analysiert"];
        /// <summary>
        /// Starts as the localized "none" text, matching the -1 start value of _IntersectionIdx.
        /// </summary>
        protected string _CurrentIntersectionNr = _CurrentIntersectionNone;
        protected int _IntersectionIdx = -1; // ableitende VM muss das umsetzen (-1 entspricht der Keine Option)

        public Visibility ProgressBarVisibility { get; protected set; } = Visibility.Collapsed;
        public Visibility SingleModeVisibility { get; protected set; } = Visibility.Collapsed;
        public Visibility DebugColorsVisibility { get; protected set; } = Visibility.Collapsed;
        public SplitMode SelectedSplitMode
        {
            get => _SelectedSplitMode;
            // Only SingleModeVisibility is announced here; a change to SelectedSplitMode itself
            // raises no notification. Switching to All also clears any single-mode highlights
            // through the hook.
            set
            {
                _SelectedSplitMode = value;
                SingleModeVisibility = _SelectedSplitMode == SplitMode.Single ? Visibility.Visible : Visibility.Collapsed;
                if(_SelectedSplitMode == SplitMode.All)
                {
                    RemoveHighlightsOfSingleMode();
                }
                NotifyPropertyChanged(nameof(SingleModeVisibility));
            }
        }
        /// <summary>
        /// Hook for derived classes; empty here.
        /// </summary>
        protected virtual void RemoveHighlightsOfSingleMode()
        {
        }
        public SplitIntersectionsVM()
        {
        }

        /// <summary>
        /// Apply is allowed whenever there are no validation errors; no analysis is required first.
        /// </summary>
        protected override bool CanApply()
        {
            return !HasValidationErrors;
        }
        /// <summary>
        /// Graphics are removed before fixing. The results of the fix methods are discarded, so
        /// Apply reports success either way.
        /// </summary>
        protected override bool OnApply()
        {
            RemoveGraphics();
            Fix(SelectedSplitMode);
            return true; 
        }

        // Properties ---------------------------------------------------------------------------------------------------------------------

        public string CurrentIntersectionNr
        {
            get => _CurrentIntersectionNr;
            // The raw text is stored as entered and passed on unchanged. The base hook does
            // nothing, so any parsing or range check belongs to the derived class. No change
            // notification is raised.
            set
            {
                _CurrentIntersectionNr = value;
                TrySetCurrentIntersectionInput(_CurrentIntersectionNr);
            }
        }

        protected virtual void TrySetCurrentIntersectionInput(string value)
        {
        }

        public bool CurrentIntersectionNrEnabled { get; set; }
        public bool IsUseDebugColors { get; set; }
        public int ProgressValue { get; protected set; } = 0;
        public int ProgressMax { get; protected set; } = 0;
        /// <summary>
        /// After the first analysis, each assignment re-runs the analysis and resets the current
        /// index to -1, even if the value did not change.
        /// </summary>
        public bool IsIgnoreConstraints { get => _IsIgnoreConstraints; set { _IsIgnoreConstraints = value; if (_HasBeenAnalysedAtLeastOnce) { AnalyzeIntersections(); ResetCurrentIntersectionIdx(-1); } } }

        // Commands ---------------------------------------------------------------------------------------------------------------------------------
        ICommand _CmdAnalyzeIntersections;
        public ICommand CmdAnalyzeIntersections
        {
            get
            {
                // Created lazily on first access and reused afterwards; it can always execute.
                if (_CmdAnalyzeIntersections == null)
                    _CmdAnalyzeIntersections = new RelayCommand(
                        param =>
                        {
                            // Order: analyze, reset the index, then mark the analysis as done, so
                            // later IsIgnoreConstraints changes re-analyze. The -1 passed in is
                            // the old index argument, which the base reset ignores.
                            AnalyzeIntersections();
                            ResetCurrentIntersectionIdx(-1);
                            _HasBeenAnalysedAtLeastOnce = true;
                        },
                        p => true);
                return _CmdAnalyzeIntersections;
            }
        }

        protected bool CmdShowNextIntersectionEnabled { get; set; }
        ICommand _CmdShowNextIntersection;
        public ICommand CmdShowNextIntersection
        {
            get
            {
                if (_CmdShowNextIntersection == null)
                    _CmdShowNextIntersection = new RelayCommand(
                        param =>
                        {
                            ShowNextIntersection();
                        },
                        p => CmdShowNextIntersectionEnabled);
                return _CmdShowNextIntersection;
            }
        }

        protected bool CmdShowPrevIntersectionEnabled { get; set; }
        ICommand _CmdShowPrevIntersection;
        public ICommand CmdShowPrevIntersection
        {
            get
            {
                if (_CmdShowPrevIntersection == null)
                    _CmdShowPrevIntersection = new RelayCommand(
                        param =>
                        {
                            ShowPrevIntersection();
                        },
                        p => CmdShowPrevIntersectionEnabled);
                return _CmdShowPrevIntersection;
            }
        }

        // --------------------------------------------Methods----------------------------------------------------------
        protected virtual bool AnalyzeIntersections()
        { return true; }
        /// <summary>
        /// Default implementations do nothing and return true.
        /// </summary>
        protected virtual bool FixAll()
        { return true; }
        protected virtual bool ShowNextIntersection()
        { return true; }
        protected virtual bool ShowPrevIntersection()
        { return true;}
        protected virtual bool FixCurrentIntersection()
        { return true;}
        /// <summary>
        /// Formats the counter text. For 0 the zero text alone is shown with no number. For 1 it is
        /// "1 " followed by the singular text, and for 5 it is "5 " followed by the plural text.
        /// Negative values also take the plural branch.
        /// </summary>
        protected void UpdateNrIntersections(int nrIntersections)
        {
            string intersectionOrIntersections;
            switch (nrIntersections)
            {
                case (0): intersectionOrIntersections = Text.DB["LORVOFEN_SplitIntersections_005", "Keine Schnittpunkte"]; break;
                case (1): intersectionOrIntersections = Text.DB["LORVOFEN_SplitIntersections_006", "Schnittpunkt"]; break;
                default: intersectionOrIntersections = Text.DB["LORVOFEN_SplitIntersections_007", "Schnittpunkte"]; break;
            }
            StrNrIntersections = nrIntersections == 0 ? intersectionOrIntersections : nrIntersections.ToString() + " " + intersectionOrIntersections;
            NotifyPropertyChanged(nameof(StrNrIntersections));
        }
        /// <summary>
        /// Only the two SplitMode values exist; each maps to exactly one fix method.
        /// </summary>
        private void Fix(SplitMode splitMode)
        {
            switch (splitMode)
            {
                case SplitMode.All:
                    FixAll();
                    break;
                case SplitMode.Single:
                    FixCurrentIntersection();
                    break;
            }
        }
        /// <summary>
        /// The base version ignores its argument and always returns to -1, the "none" position.
        /// </summary>
        protected virtual void ResetCurrentIntersectionIdx(int oldIntersectionIdx)
        {
            _IntersectionIdx = -1;
        }

        /// <summary>
        /// Hook run at the start of Apply; empty here.
        /// </summary>
        protected virtual void RemoveGraphics()
        {
        }
    }
}
