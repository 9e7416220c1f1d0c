/*
 * Collects the options for generating manufacturing drawings, checks them, and turns the chosen
 * element's bar segments into one or more drawings. Changing CurrentFolder rescans it for .dwg and
 * .idw templates and picks one, and the persisted template name is checked against that list once
 * it is loaded. On apply, CanApply must pass first. OnApply then copies the options into
 * _Settings, works out the drawing view style from the two radio flags plus IsShaded, and passes
 * everything to CreateManufacturingDrawings. That method counts how often each segment occurs and
 * builds a single drawing or one drawing per cut class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DalreLor;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public partial class CreateManufacturingDrawingVM : CommandVM
    {
        #region Members and properties

        #region constants

        /// <summary>
        /// Element whose bars are collected in CreateManufacturingDrawings; it is only read, never
        /// replaced.
        /// </summary>
        protected readonly IElementRef _ElementRef;

        private readonly IPlatformObjectsFactory _PlatformObjectsFactory;

        /// <summary>
        /// A single settings object reused for every apply; OnApply overwrites each of its fields
        /// before it is passed on.
        /// </summary>
        protected readonly ManufacturingDrawingSettings _Settings = new ManufacturingDrawingSettings();

        private readonly ModelRequester _ModelRequester;

        /// <summary>
        /// Result of the last OnApply; null when per-cut-class mode produced no drawing.
        /// </summary>
        protected IReadOnlyCollection<IManufacturingDrawing> _CreatedDwgs;

        /// <summary>
        /// Every use goes through the null-conditional operator, so drawings are also created when
        /// no reporter is set.
        /// </summary>
        protected IProgressReporter _ProgressReporter;

        /// <summary>
        /// One template found in CurrentFolder: Filename is the name shown and compared against
        /// SelectedTemplate, and Path is the full path handed to the settings.
        /// </summary>
        public class TemplateFileInfo
        {
            public string Filename { get; set; }
            public string Path;
        }

        public ObservableCollection<TemplateFileInfo> Templates { get; } = new ObservableCollection<CreateManufacturingDrawingVM.TemplateFileInfo>();

        /// <summary>
        /// Computed from Templates, so FindAndSetTemplates raises its change notification by hand
        /// after each rescan.
        /// </summary>
        public bool HasTemplates => Templates is { Count: > 0 };

        /// <summary>
        /// Pairs each filter value with a display text looked up by key in Text.DB; only these two
        /// values are accepted later by CreateManufacturingDrawings.
        /// </summary>
        public IReadOnlyCollection<Tuple<ManufacturingDrawingObjectsFilter, string>> ObjectsFilters { get; } = new List<Tuple<ManufacturingDrawingObjectsFilter, string>>
                                                                                                               {
                                                                                                                   new Tuple<ManufacturingDrawingObjectsFilter, string>(ManufacturingDrawingObjectsFilter.Visible, Text.DB["PLT_CreateManufacturingDrawing_001", "Sichtbarkeitsfilter"]),
                                                                                                                   new Tuple<ManufacturingDrawingObjectsFilter, string>(ManufacturingDrawingObjectsFilter.All, Text.DB["PLT_CreateCncExport_006", "All"])
                                                                                                               };
        private ManufacturingDrawingObjectsFilter _SelectedObjectsFilter;

        /// <summary>
        /// Visible keeps only segments that the model requester reports as visible in their bar's
        /// context; All counts every segment.
        /// </summary>
        [Persistent]
        public ManufacturingDrawingObjectsFilter SelectedObjectsFilter
        {
            get => _SelectedObjectsFilter;
            set
            {
                if (_SelectedObjectsFilter != value)
                {
                    _SelectedObjectsFilter = value;
                    NotifyPropertyChanged(nameof(SelectedObjectsFilter));
                }
            }
        }

        /// <summary>
        /// False means one document for all segments and true means one document per cut class,
        /// which matches the meaning of OwnDrawingPerCutClass.
        /// </summary>
        public List<Tuple<Boolean, String >> Distribution
        {
            get;
        } = new List<Tuple<Boolean, String >>{
                                                Tuple.Create(false,Text.DB["PLT_CreateManufacturingDrawing_036", "Ein Dokument"]), Tuple.Create(true, Text.DB["PLT_CreateManufacturingDrawing_002", "Je Zuschnittsklasse"])
                                             };

        private Boolean _OwnDrawingPerCutClass;

        [Persistent]
        public Boolean OwnDrawingPerCutClass
        {
            get => _OwnDrawingPerCutClass;
            set
            {
                if (_OwnDrawingPerCutClass != value)
                {
                    _OwnDrawingPerCutClass = value;
                    NotifyPropertyChanged(nameof(OwnDrawingPerCutClass));
                }
            }
        }

        private String _Name = string.Empty;

        /// <summary>
        /// Not marked Persistent, so it starts empty each time and CanApply blocks apply until it
        /// is filled.
        /// </summary>
        public String Name
        {
            get => _Name;
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        public List<Tuple<ManufacturingDrawingSheetSize, string>> SheetSizes { get; } = new List<Tuple<ManufacturingDrawingSheetSize, string>>
                                                                                        {
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.Default, Text.DB["PLT_CreateManufacturingDrawing_003", "Standard"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.A, Text.DB["PLT_CreateManufacturingDrawing_004", "A"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.B, Text.DB["PLT_CreateManufacturingDrawing_005", "B"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.C, Text.DB["PLT_CreateManufacturingDrawing_006", "C"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.D, Text.DB["PLT_CreateManufacturingDrawing_007", "D"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.E, Text.DB["PLT_CreateManufacturingDrawing_008", "E"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.F, Text.DB["PLT_CreateManufacturingDrawing_009", "F"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.A0, Text.DB["PLT_CreateManufacturingDrawing_010", "A0"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.A1, Text.DB["PLT_CreateManufacturingDrawing_011", "A1"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.A2, Text.DB["PLT_CreateManufacturingDrawing_012", "A2"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.A3, Text.DB["PLT_CreateManufacturingDrawing_013", "A3"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.A4, Text.DB["PLT_CreateManufacturingDrawing_014", "A4"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.NinexTwelve, Text.DB["PLT_CreateManufacturingDrawing_015", "9 in x 12 in"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.TwelvexEighteen, Text.DB["PLT_CreateManufacturingDrawing_016", "12 in x 18 in"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.EighteenxTwentyfour, Text.DB["PLT_CreateManufacturingDrawing_017", "18 in x 24 in"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.TwentyfourxThirtySix, Text.DB["PLT_CreateManufacturingDrawing_018", "24 in x 36 in"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.ThirtyxFourTwo, Text.DB["PLT_CreateManufacturingDrawing_019", "36 in x 48 in"]),
                                                                                            new Tuple<ManufacturingDrawingSheetSize, string>(ManufacturingDrawingSheetSize.FourtyTwoxThirty, Text.DB["PLT_CreateManufacturingDrawing_020", "30 in x 42 in"]),
                                                                                        };

        private ManufacturingDrawingSheetSize _SelectedSheetSize;

        [Persistent]
        public ManufacturingDrawingSheetSize SelectedSheetSize
        {
            get => _SelectedSheetSize;
            set
            {
                if (_SelectedSheetSize != value)
                {
                    _SelectedSheetSize = value;
                    NotifyPropertyChanged(nameof(SelectedSheetSize));
                }
            }
        }

        public List<Tuple<ManufacturingDrawingAlignment, string>> Alignments { get; } = new List<Tuple<ManufacturingDrawingAlignment, string>>
                                                                                        {
                                                                                            new Tuple<ManufacturingDrawingAlignment, string>(ManufacturingDrawingAlignment.Landscape, Text.DB["PLT_CreateManufacturingDrawing_021", "Querformat"]),
                                                                                            new Tuple<ManufacturingDrawingAlignment, string>(ManufacturingDrawingAlignment.Portrait, Text.DB["PLT_CreateManufacturingDrawing_022", "Hochformat"]),
                                                                                        };

        private ManufacturingDrawingAlignment _SelectedAlignment;

        [Persistent]
        public ManufacturingDrawingAlignment SelectedAlignment
        {
            get => _SelectedAlignment;
            set
            {
                if (_SelectedAlignment != value)
                {
                    _SelectedAlignment = value;
                    NotifyPropertyChanged(nameof(SelectedAlignment));
                }
            }
        }

        /// <summary>
        /// True and false here feed SelectedBreakMode, which OnApply copies into UseBreaks for
        /// GenerateSheets.
        /// </summary>
        public List<Tuple<Boolean, string >>  BreakModes { get; } = new List<Tuple<Boolean, string >>
                                                                    {
                                                                        Tuple.Create(true ,    Text.DB["PLT_CreateManufacturingDrawing_042", "Ja"]),
                                                                        Tuple.Create(false ,   Text.DB["PLT_CreateManufacturingDrawing_043", "Nein"]),
                                                                    };
        private Boolean _SelectedBreakMode;

        /// <summary>
        /// Not marked Persistent, so the constructor default of true applies on every run.
        /// </summary>
        public Boolean SelectedBreakMode
        {
            get => _SelectedBreakMode;
            set
            {
                if (_SelectedBreakMode != value)
                {
                    _SelectedBreakMode = value;
                    NotifyPropertyChanged(nameof(SelectedBreakMode));
                }
            }
        }

        private ManufacturingDrawingTextPosition _TextPosition = ManufacturingDrawingTextPosition.DimensionLine;

        [Persistent]
        public ManufacturingDrawingTextPosition TextPosition
        {
            get => _TextPosition;
            set
            {
                if (_TextPosition != value)
                {
                    _TextPosition = value;
                    NotifyPropertyChanged(nameof(TextPosition));
                }
            }
        }

        private String _CurrentFolder = string.Empty;

        /// <summary>
        /// Setting a different folder also updates the static LastFolder and triggers a full rescan
        /// that replaces Templates and SelectedTemplate; setting the same value does nothing.
        /// </summary>
        [Persistent]
        public string CurrentFolder
        {
            get => _CurrentFolder;
            set
            {
                if (_CurrentFolder != value)
                {
                    _CurrentFolder = value;
                    NotifyPropertyChanged(nameof(CurrentFolder));

                    LastFolder = value;

                    // May show a message box when the new folder holds no supported templates.
                    FindAndSetTemplates();
                }
            }
        }

        /// <summary>
        /// Holds a file name only, not a path; OnApply resolves it to a path through Templates, so
        /// it must match exactly one entry there.
        /// </summary>
        private String _SelectedTemplate = string.Empty;

        [Persistent]
        public string SelectedTemplate
        {
            get => _SelectedTemplate;
            set
            {
                if (_SelectedTemplate != value)
                {
                    _SelectedTemplate = value;
                    NotifyPropertyChanged(nameof(SelectedTemplate));
                }
            }
        }

        /// <summary>
        /// Tracks which of IsHiddenLine and IsHiddenLineRemoved is active; it starts as
        /// HiddenLineRemoved, matching the initial flags true and false.
        /// </summary>
        DrawingViewStyle _SelectedStyle = DrawingViewStyle.HiddenLineRemoved;

        private Boolean _IsShaded = true;

        [Persistent]
        public Boolean IsShaded
        {
            get => _IsShaded;
            set
            {
                if (_IsShaded != value)
                {
                    _IsShaded = value;
                    NotifyPropertyChanged(nameof(IsShaded));
                }
            }
        }

        /// <summary>
        /// Starts true together with _SelectedStyle HiddenLineRemoved, so the initial state is
        /// consistent.
        /// </summary>
        private Boolean _IsHiddenLineRemoved = true;

        /// <summary>
        /// The two flags act as a radio pair that always hold opposite values.
        /// </summary>
        [Persistent]
        public Boolean IsHiddenLine
        {
            get => _IsHiddenLine;
            set
            {
                // This setter only acts while the style is not yet HiddenLine, so it can only
                // switch towards HiddenLine. For example, from the start state, setting true gives
                // IsHiddenLine true, IsHiddenLineRemoved false and style HiddenLine. A later echo
                // that sets false on the other flag finds no change and is ignored.
                if ( _IsHiddenLine != value      // property changed
                  && _SelectedStyle != DrawingViewStyle.HiddenLine) // only allow change, if not selected yet!
                {
                    _IsHiddenLine        = value;
                    _IsHiddenLineRemoved = ! _IsHiddenLine;
                    _SelectedStyle       = DrawingViewStyle.HiddenLine;

                    NotifyPropertyChanged(nameof(IsHiddenLine));
                    NotifyPropertyChanged(nameof(IsHiddenLineRemoved));
                }
            }
        }
        private Boolean _IsHiddenLine;

        /// <summary>
        /// Mirror of IsHiddenLine: it only acts while the style is HiddenLine, so it can only
        /// switch back to HiddenLineRemoved, updating both flags and the style together.
        /// </summary>
        [Persistent]
        public Boolean IsHiddenLineRemoved
        {
            get => _IsHiddenLineRemoved;
            set
            {
                if (    _IsHiddenLineRemoved != value             // property changed
                     && _SelectedStyle       == DrawingViewStyle.HiddenLine) // only allow change, if not selected yet!
                {
                    _IsHiddenLineRemoved = value;
                    _IsHiddenLine        = ! _IsHiddenLineRemoved;
                    _SelectedStyle       = DrawingViewStyle.HiddenLineRemoved;

                    NotifyPropertyChanged(nameof(IsHiddenLine));
                    NotifyPropertyChanged(nameof(IsHiddenLineRemoved));
                }
            }
        }

        /// <summary>
        /// Internal choice between the two line modes; DetermineDrawingViewStyle combines it with
        /// IsShaded into the model's view style.
        /// </summary>
        private enum DrawingViewStyle
        {
            HiddenLine,
            HiddenLineRemoved,
        }

        /// <summary>
        /// Static, so it is shared by all instances and keeps the most recently set folder after
        /// this view model is gone.
        /// </summary>
        protected static String LastFolder = string.Empty;

        #endregion constants

        #endregion Members and properties

        #region constructors

        /// <summary>
        /// Defaults are assigned through the property setters, so change notifications fire.
        /// CurrentFolder triggers a template scan when templateDir differs from the empty initial
        /// value.
        /// </summary>
        protected CreateManufacturingDrawingVM(IElementRef elementRef, IPlatformObjectsFactory factory, ModelRequester modelRequester, String templateDir)
        {
            _ElementRef      = elementRef;
            _ModelRequester  = modelRequester;
            _PlatformObjectsFactory = factory;

            // selection dialog default values:
            SelectedObjectsFilter   = ManufacturingDrawingObjectsFilter.Visible;
            OwnDrawingPerCutClass   = false;
            Name                  = string.Empty;
            SelectedSheetSize       = ManufacturingDrawingSheetSize.A2;
            SelectedAlignment       = ManufacturingDrawingAlignment.Landscape;
            SelectedBreakMode       = true;
            TextPosition            = ManufacturingDrawingTextPosition.DimensionLine;
            CurrentFolder           = templateDir;

            // The loaded-handler compares against Templates, so it depends on the folder scan
            // having run through CurrentFolder.
            PersistentPropertyVM = new PersistentPropertyVM(this, nameof(CreateManufacturingDrawingVM));
            PersistentPropertyVM.PropertyGroupLoadedEventHandler += PersistentPropertiesLoaded;
        }

        #endregion constructors

        #region functions

        /// <summary>
        /// Checks the template before the name, so only the first missing item is reported; a null
        /// SelectedTemplate left by PersistentPropertiesLoaded also fails here.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            if (string.IsNullOrEmpty(SelectedTemplate))
            {
                errorMessage = Text.DB["PLT_CreateManufacturingDrawing_023", "Keine Vorlage gewählt."];
            }
            else if (string.IsNullOrEmpty(Name))
            {
                errorMessage = Text.DB["PLT_CreateManufacturingDrawing_024", "Kein Name vergeben."];
            }

            // Valid exactly when neither check set a message.
            return string.IsNullOrEmpty(errorMessage);
        }

        protected override bool OnApply()
        {
            // Single throws if no entry or more than one entry has this file name, so
            // SelectedTemplate must match an entry of the current Templates list.
            _Settings.TemplateFilePath       = Templates.Single(item => item.Filename == SelectedTemplate).Path;
            _Settings.ObjectsFilter          = SelectedObjectsFilter;
            _Settings.OwnDrawingPerCutClass  = OwnDrawingPerCutClass;
            _Settings.Name                   = Name;
            _Settings.Alignment              = SelectedAlignment;
            _Settings.UseBreaks              = SelectedBreakMode;
            _Settings.SheetSize              = SelectedSheetSize;
            _Settings.TextPosition           = TextPosition;
            // The shading flag is combined with the active line mode here, not stored on its own.
            _Settings.DrawingViewStyle       = DetermineDrawingViewStyle(_SelectedStyle, IsShaded);

            // The whole generation runs synchronously inside apply, and the result is kept in
            // _CreatedDwgs.
            _CreatedDwgs = CreateManufacturingDrawings(_ElementRef, _Settings, _ProgressReporter);
            // Returns true even when per-cut-class mode produced no drawing and the result is
            // null.
            return true;
        }

        /// <summary>
        /// Maps the two line modes times shaded or not onto four view styles; for example,
        /// HiddenLine with isShaded false gives HiddenLineNoShade.
        /// </summary>
        private static ManufacturingDrawingViewStyle DetermineDrawingViewStyle(DrawingViewStyle selectedDrawingViewStyle, Boolean isShaded)
        {
            switch (selectedDrawingViewStyle)
            {
                case DrawingViewStyle.HiddenLine:
                    return isShaded ? ManufacturingDrawingViewStyle.HiddenLineShade : ManufacturingDrawingViewStyle.HiddenLineNoShade;
                case DrawingViewStyle.HiddenLineRemoved:
                    return isShaded ? ManufacturingDrawingViewStyle.HiddenLineRemovedShade : ManufacturingDrawingViewStyle.HiddenLineRemovedNoShade;
                // Only reached for values outside the two named members.
                default:
                    return ManufacturingDrawingViewStyle.HiddenLineRemovedShade;
            }
        }

        public ICommand CmdOpenTemplateFiles
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                return _CmdOpenTemplateFiles ?? (_CmdOpenTemplateFiles = new RelayCommand(o =>
                {
                    OpenTemplateFiles();
                }));
            }
        }
        private ICommand _CmdOpenTemplateFiles;

        /// <summary>
        /// Replaces the contents of Templates with the matching files of CurrentFolder, in the
        /// order GetFiles returns them.
        /// </summary>
        protected void FindAllTemplatesInFolder()
        {
            // Cleared first, so a missing or empty folder leaves no stale entries from the
            // previous folder.
            Templates.Clear();

            if (string.IsNullOrEmpty(CurrentFolder))
                return;

            if (!Directory.Exists(CurrentFolder)) return;

            try
            {
                var myDir = new DirectoryInfo(CurrentFolder);

                foreach (var file in myDir.GetFiles())
                {
                    // EndsWith with a string argument is case-sensitive, so only lower-case .dwg
                    // and .idw extensions are listed.
                    if (file.Name.EndsWith(".dwg") || file.Name.EndsWith(".idw"))
                    {
                        Templates.Add(new TemplateFileInfo {Path = file.FullName, Filename = file.Name});
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, entries added before the exception stay in Templates.
                ExceptionLogger.logException(ex);

                MessageBox(Text.DB["PLT_CreateManufacturingDrawing_025", "Fehler beim Einlesen des Ordners."], MessageBoxButton.OK,
                           MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// TryGetFolder starts from the current folder; a null or empty result is treated as no
        /// choice and leaves everything unchanged.
        /// </summary>
        private void OpenTemplateFiles()
        {
            var folder = TryGetFolder(CurrentFolder);
            if (!string.IsNullOrEmpty(folder))
                CurrentFolder = folder;
        }

        /// <summary>
        /// Rescans the folder and picks a selection, so SelectedTemplate always names a listed file
        /// or is empty afterwards.
        /// </summary>
        protected void FindAndSetTemplates()
        {
            FindAllTemplatesInFolder();

            // Picks the last file in enumeration order, so with a.dwg and b.idw listed in that
            // order b.idw is selected.
            if (Templates.Count > 0)
                SelectedTemplate = Templates.Last().Filename;
            else
            {
                SelectedTemplate = string.Empty;

                MessageBox(Text.DB["PLT_CreateManufacturingDrawing_026", "Dieser Ordner enthält keine unterstützten Vorlagen."],
                           MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Sent in both branches, because the entry count changed either way.
            NotifyPropertyChanged(nameof(HasTemplates));
        }

        #region MVVM
        /// <summary>
        /// Runs when a persisted property group is loaded and checks that the stored template name
        /// still exists among the scanned files.
        /// </summary>
        public void PersistentPropertiesLoaded(PersistentPropertyGroup group)
        {
            // When the group has no SelectedTemplate entry, the current selection stays untouched.
            var sTemplateFile = group.FirstOrDefault(item => item.Name == nameof(SelectedTemplate));
            if (sTemplateFile != null)
            {
                var value = sTemplateFile.Value;

                // A stored name that is no longer in Templates, or a value that is not a string,
                // clears the selection to null, and CanApply then asks for a template.
                if (value is string strValue && Templates.Any(item => item.Filename == strValue))
                    SelectedTemplate = strValue;
                else // set to null if template not available anymore!
                    SelectedTemplate = null;
            }
        }

        /// <summary>
        /// Base completion runs first, then the handler is removed so later group loads no longer
        /// reach this instance.
        /// </summary>
        protected override void OnComplete()
        {
            base.OnComplete();

            PersistentPropertyVM.PropertyGroupLoadedEventHandler -= PersistentPropertiesLoaded;
        }
        #endregion MVVM
        /// <summary>
        /// Counts how often each segment occurs across all bars, applying the visibility filter,
        /// and hands these counts to one drawing or to one drawing per cut class.
        /// </summary>
        private IReadOnlyCollection<IManufacturingDrawing> CreateManufacturingDrawings(IElementRef elementRef, ManufacturingDrawingSettings settings, IProgressReporter progressReporter)
        {
            // Only the two values offered in ObjectsFilters are accepted; any other value throws
            // before the model is read.
            if (settings.ObjectsFilter != ManufacturingDrawingObjectsFilter.All && settings.ObjectsFilter != ManufacturingDrawingObjectsFilter.Visible)
            {
                throw new Exception("Invalid filter value"); // this should never happen
            }

            // Called on the type rather than on the _ModelRequester field; visibility checks below
            // use the field.
            var bars = ModelRequester.GetBars(elementRef);
            // count how often each segment occurs in the superstructure
            var occ = new Dictionary<IBarPartSegment, Int32>();
            // The same segment reached through several bars is counted once per bar. For example,
            // segment S visible in two bars gives occ[S] = 2, while a hidden third occurrence
            // under Visible is not counted.
            foreach (var bar in bars)
            {
                foreach (var segment in bar.Reference.Segments())
                {
                    if (settings.ObjectsFilter == ManufacturingDrawingObjectsFilter.All || _ModelRequester.IsVisible(segment, bar.Context))
                    {
                        // A segment is a key only when at least one occurrence passed the filter,
                        // so occ never holds a zero count.
                        if (occ.TryGetValue(segment, out var openCount))
                        {
                            occ[segment] = openCount + 1;
                        }
                        else
                        {
                            occ[segment] = 1;
                        }
                    }
                }
            }

            // Groups the counted segments by the cut class of their definition, keeping each
            // segment's count.
            if (settings.OwnDrawingPerCutClass)
            {
                var segmentsPerCutClass = new Dictionary<CutClass, List<KeyValuePair<IBarPartSegment, Int32>>>();
                foreach (var pair in occ)
                {
                    CutClass cutClass = pair.Key.Definition.CutClass;
                    if (segmentsPerCutClass.TryGetValue(cutClass, out var segmentList))
                    {
                        segmentList.Add(pair);
                    }
                    else
                    {
                        segmentsPerCutClass[cutClass] = new List<KeyValuePair<IBarPartSegment, Int32>> {pair};
                    }
                }

                // Progress total is segments plus cut classes; for example, 5 segments in 2 cut
                // classes start the reporter at 7.
                progressReporter?.Start(occ.Count + segmentsPerCutClass.Count);

                var res = new List<IManufacturingDrawing>();
                foreach (var cutClassPair in segmentsPerCutClass)
                {
                    // Each drawing receives only its own class's segments and counts as a fresh
                    // dictionary.
                    var cutClassPaintItems = cutClassPair.Value.ToDictionary(item => item.Key, item => item.Value);
                    // The cut class is passed to the factory, whereas the single-document branch
                    // passes null.
                    var drawing = _PlatformObjectsFactory.CreateManufacturingDrawing(settings, cutClassPair.Key);
                    // Added before its sheets are generated, so the drawing stays in the result
                    // even if the loop stops right after it.
                    res.Add(drawing);
                    drawing.GenerateSheets(cutClassPaintItems, settings.UseBreaks, progressReporter);
                    var msg = string.Empty;
                    // A true result stops the loop, so later cut classes get no drawing; Finish
                    // still runs afterwards.
                    if (progressReporter?.StepWithCheck(ref msg) == true)
                        break;
                }

                progressReporter?.Finish();

                // No counted segments means no cut classes and no drawings, which yields null
                // instead of an empty list.
                return res.Count > 0 ? res : null;
            }
            else
            {
                // Here the total is just the number of distinct segments, since there is no
                // per-class step.
                progressReporter?.Start(occ.Count);
                var drawing = _PlatformObjectsFactory.CreateManufacturingDrawing(settings, null);
                // All counted segments go to one drawing; the reporter is passed on to
                // GenerateSheets.
                drawing.GenerateSheets(occ, settings.UseBreaks, progressReporter);
                progressReporter?.Finish();
                // Always a one-element list, even when no segment was counted.
                return new List<IManufacturingDrawing> { drawing };
            }
        }

        #endregion functions
    }
}
