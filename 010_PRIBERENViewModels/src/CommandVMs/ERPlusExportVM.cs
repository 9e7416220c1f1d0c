/*
 * Builds an ERP order from the bars, panels and fasteners of one elevation and sends it through an
 * IERPSystem. The constructor collects the elevation's instances. CmdGetErpProjectNames connects
 * if needed and fills ERPProjectNames, and the user then picks SelectedProject. OnApply runs
 * Export, which turns each bar segment, fastener group and panel that passes the Components filter
 * into a profile, piece or plate of a new Project. That project is validated, labelled and sent,
 * and the outcome is handed as an ERplusExportedDataVM to ExcecuteSendCommand. Subclasses fill
 * Components through RefreshComponents and act on the result by overriding ExcecuteSendCommand.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ERPSystems;
using PRIBEREN.ERPSystems.Implementations;
using PRIBEREN.ERPSystems.Implementations.ERPlusData;
using System.Windows;
using PRIBEREN.Model.DB;


namespace PRIBEREN.ViewModels.CommandVMs
{
    public class ERPlusExportVM : CommandVM
    {
        #region Fields

        private readonly IERPSystem _ERPSystem;
        protected readonly IElementRef _Elevation;
        private ERPProjectDataVM _SelectedProject;
        private readonly ModelRequester _ModelRequester;
        /// <summary>
        /// Bar segments and fasteners read their item numbers through this manager, while panels
        /// read the number straight from their definition.
        /// </summary>
        private IItemNumbersManager _ItemNumberManager;
        private ICommand _CmdGetErpProjectNames;

        #endregion

        #region Constructors

        public ERPlusExportVM(IERPSystem ERPSystem, IElementRef elevation, ModelRequester modelRequester, IItemNumbersManager itemNumberManager)
        {
            _ERPSystem = ERPSystem;
            _Elevation = elevation;
            _ModelRequester = modelRequester;
            _ItemNumberManager = itemNumberManager;
            // Get filtered instances for the elevation
            Bars = ModelRequester.GetBars(elevation);
            Panels = ModelRequester.GetPanels(elevation);
            Fasteners = ModelRequester.GetFasteners(elevation);

            // Item numbers can only be checked against a connected ERP, so without a connection
            // HasInvalidItemNumbers stays false until GetERPProjectNames connects and recomputes
            // it.
            if (ERPSystem.IsConnected())
            {
                HasInvalidItemNumbers = HasAnyItemWithInvalidArticleNumber();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both missing-interface cases give the same message. With the interface available, the
        /// command is enabled only once a project is selected, and errorMsg is then empty.
        /// </summary>
        protected override bool CanApply(out string errorMsg)
        {
            errorMsg = string.Empty;
            if (_ERPSystem == null)
            {
                errorMsg = Text.DB["PLT_ERPlusExport_001", "ERP - Interface ist nicht vorhanden."];
                return false;
            }
            if (!ERPFactory.IsERPAvailable)
            {
                errorMsg = Text.DB["PLT_ERPlusExport_001", "ERP - Interface ist nicht vorhanden."];
                return false;
            }
            return SelectedProject != null;
        }
        protected IERPSystem ERPSystem => _ERPSystem;

        protected IItemNumbersManager ItemNumbersManager => _ItemNumberManager;
        /// <summary>
        /// Connects on first use and then recomputes HasInvalidItemNumbers; the explicit
        /// notification is needed because that property's setter raises none. On a failed connect
        /// the error is shown and the project list is left as it was.
        /// </summary>
        private void GetERPProjectNames()
        {
            if (_ERPSystem != null && !_ERPSystem.IsConnected())
            {
                string errorMsg;
                if (!_ERPSystem.Connect(out errorMsg))
                {
                    MessageBox(errorMsg, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                HasInvalidItemNumbers = HasAnyItemWithInvalidArticleNumber();
                NotifyPropertyChanged(nameof(HasInvalidItemNumbers));
            }
            // The list is filled only while it is empty, so running the command again adds no
            // duplicates; ClearExportProjectsData empties it after a successful send so the next
            // run reloads it.
            if (ERPProjectNames.Count == 0)
            {
                foreach (var erpProjectName in _ERPSystem?.GetProjectNames())
                {
                    // Each project gets its own copy of Components as it is right now, so a later
                    // change of selection mode does not alter projects already listed.
                    ERPProjectNames.Add(new ERPProjectDataVM(erpProjectName, Components.ToList()));
                }
            }
        }
        public ICommand CmdGetErpProjectNames
        {
            get
            {
                if (_CmdGetErpProjectNames == null)
                {
                    // The command can always execute; connection problems are reported inside
                    // GetERPProjectNames.
                    _CmdGetErpProjectNames = new RelayCommand((param) =>
                    {
                        {
                            GetERPProjectNames();
                        }
                    }, (param) => { return true; });
                }
                return _CmdGetErpProjectNames;
            }
        }

        public ERPProjectDataVM SelectedProject
        {
            get { return _SelectedProject; }
            set
            {
                if (_SelectedProject != value)
                {
                    _SelectedProject = value;
                    NotifyPropertyChanged(nameof(SelectedProject));
                }
            }
        }

        /// <summary>
        /// Handed to the ERP validation in Export together with the exported project.
        /// </summary>
        private bool _AreInvalidItemsExporting;
        public bool AreInvalidItemsExporting
        {
            get { return _AreInvalidItemsExporting; }
            set
            {
                if (_AreInvalidItemsExporting != value)
                {
                    _AreInvalidItemsExporting = value;
                    NotifyPropertyChanged(nameof(AreInvalidItemsExporting));
                }
            }
        }

        /// <summary>
        /// Set in the constructor and in GetERPProjectNames; the property itself raises no change
        /// notification.
        /// </summary>
        public bool HasInvalidItemNumbers { get; private set; }

        /// <summary>
        /// Returns true at the first bar segment, panel or fastener whose item number is non-empty
        /// but unknown to the ERP. Items without a number do not count as invalid, and with no
        /// items the result is false. Bars are checked segment by segment.
        /// </summary>
        private bool HasAnyItemWithInvalidArticleNumber()
        {
            foreach (var barCD in Bars)
                foreach (var segment in BarHelper.Segments(barCD.Reference))
                {
                    if (!String.IsNullOrEmpty(_ItemNumberManager.GetItemNumberValue(segment.Definition)) 
                        && !ERPSystem.HasItemNumber(_ItemNumberManager.GetItemNumberValue(segment.Definition)))
                        return true;
                }

            foreach (var panelCD in Panels)
                if (!String.IsNullOrEmpty(panelCD.Reference.Definition.ItemNumber.Value) &&
                    !ERPSystem.HasItemNumber(panelCD.Reference.Definition.ItemNumber.Value))
                    return true;

            foreach (var fastenerCD in Fasteners)
                if (!String.IsNullOrEmpty(_ItemNumberManager.GetItemNumberValue(fastenerCD.Reference.Definition))
                    && !ERPSystem.HasItemNumber(_ItemNumberManager.GetItemNumberValue(fastenerCD.Reference.Definition)))
                    return true;

            return false;
        }

        /// <summary>
        /// Filled once in the constructor and read by both Export and the item-number check.
        /// </summary>
        public IReadOnlyCollection<ContextDependentInstance<IBar>> Bars { get; } = new List<ContextDependentInstance<IBar>>();
        public IReadOnlyCollection<ContextDependentInstance<IPanel>> Panels { get; } = new List<ContextDependentInstance<IPanel>>();
        public IReadOnlyCollection<ContextDependentInstance<IFastener>> Fasteners { get; } = new List<ContextDependentInstance<IFastener>>();

        public ObservableCollection<ERPProjectDataVM> ERPProjectNames { get; private set; } = new ObservableCollection<ERPProjectDataVM>();

        /// <summary>
        /// A new list is built on every read and offers exactly two modes.
        /// </summary>
        public List<SelectionModeERP> SelectionModes
        {
            get
            {
                return new List<SelectionModeERP> {
                    SelectionModeERP.Visibility, SelectionModeERP.All
                };
            }
        }

        SelectionModeERP _SelectionMode = SelectionModeERP.Visibility;
        /// <summary>
        /// Acts as the export filter: Export only takes segments, fasteners and panels found in
        /// this collection.
        /// </summary>
        public ObservableCollection<IPart> Components { get; private set; } = new ObservableCollection<IPart>();

        public SelectionModeERP SelectionMode
        {
            get { return _SelectionMode; }

            set
            {
                if (_SelectionMode != value)
                {
                    _SelectionMode = value;
                    // Components is rebuilt before SelectionMode is announced as changed.
                    RefreshComponents(_SelectionMode);
                    NotifyPropertyChanged(nameof(SelectionMode));
                }
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to fill Components for the given mode.
        /// </summary>
        protected virtual void RefreshComponents(SelectionModeERP selectionMode)
        {
        }
        protected void ClearExportProjectsData()
        {
            SelectedProject = null;
            ERPProjectNames.Clear();
        }

        /// <summary>
        /// Returns UnknowError when no project name is available or sending fails, and otherwise
        /// the validation status. Only an OK validation leads to labels being assigned and the
        /// order being sent.
        /// </summary>
        protected ResultStatus Export()
        {
            // A null selection gives a null name, which CreateERPlusProject turns into null and
            // which is reported below.
            var erpProject = CreateERPlusProject(SelectedProject?.Name);
            if (erpProject == null)
            {
                MessageBox(Text.DB["PLT_ERPlusExport_002", "Fehler beim Erstellen eines ERP-Projekts."], MessageBoxButton.OK, MessageBoxImage.Error);
                return ResultStatus.UnknowError;
            }
             
            // Enumerate over all known bars and get the ERP Bar elements from it
            foreach (var barCD in Bars)
            {
                foreach (var segment in BarHelper.Segments(barCD.Reference))
                {
                    // Segments outside Components are skipped; each exported segment becomes one
                    // profile with quantity 1 and its own cut length.
                    if (!Components.Contains(segment)) continue;
                    var part = segment.DisplayName;
                    var articleDescription = string.Empty;
                    var number = _ItemNumberManager.GetItemNumberValue(segment.Definition);

                    var cutLength = segment.CutLength;
                    //Get Profile Data
                    var weight = _ModelRequester.GetWeight(segment);

                    var material = segment.Definition.Material.InternalName;

                    var profile = ERPItemFactory.CreateERPlusProfile(1, cutLength, articleDescription, number, 
                        part, drawing: null, weight, material, segment);

                    // Get BarSegment Cuts
                    var cuts = _ModelRequester.GetCuts(segment);
                    
                    // Each profile gets four machinings, the cut and tilt angles at the start
                    // (left) and end (right) of the segment.
                    ERPItemFactory.AddBarCut(profile.Machinings, "CUT_LEFT", cuts.StartCutAngle);
                    ERPItemFactory.AddBarCut(profile.Machinings, "TILT_LEFT", cuts.StartTiltAngle);
                    ERPItemFactory.AddBarCut(profile.Machinings, "CUT_RIGHT", cuts.EndCutAngle);
                    ERPItemFactory.AddBarCut(profile.Machinings, "TILT_RIGHT", cuts.EndTiltAngle);
                    erpProject.Profiles.Add(profile);
                }
            }

            // Enumerate over all known fasteners and get the ERP fastener elements  from it. 
            // Fasteners should be grouped if possible.
            foreach (var fastenerPair in (from item in Fasteners group item by item.Reference.Definition into grp select grp).ToDictionary((grp) => grp.Key, (grp) => grp.ToList()))
            {

                // get reference to the fastener for calculation
                var fastenerReference = fastenerPair.Value.Find((o) => o.Reference.Definition == fastenerPair.Key);

                // Amount of fasteners 
                var count = fastenerPair.Value.Count;
                var unit = PIECEUnit.piece;
                var articleDescription = string.Empty;
                var number = _ItemNumberManager.GetItemNumberValue(fastenerReference.Reference.Definition);
                var part = fastenerReference.Reference.DisplayName;
                //Get Fastener Data
                var weight = _ModelRequester.GetWeight(fastenerReference.Reference);
                var material = fastenerReference.Reference.Definition.Material.InternalName;

                // For a single fastener, the whole group's count is exported only when this first
                // element is in Components.
                if (fastenerReference.Reference is ISingleFastener singleFastener)
                {
                    if(Components.Contains(singleFastener))
                        erpProject.Pieces.Add(ERPItemFactory.AddERPlusPiece(unit, count, articleDescription, number,
                       fastenerReference.Reference.DisplayName, drawing: null, weight, material, singleFastener));
                }
                else if(fastenerReference.Reference is IMultiFastener multiFastener)
                {
                    bool containsComponent = multiFastener.GetInstances().Any((ins) => Components.Contains<IInstanceRef>(ins));
                    if (!containsComponent)
                        erpProject.Pieces.Add(ERPItemFactory.AddERPlusPiece(unit, count, articleDescription, number,
                        part, drawing: null, weight, material, null));
                }
            }

            // Enumerate over all known panels and get the ERP plate elements  from it
            foreach (var panelCD in Panels.Where(_=> Components.Contains(_.Reference)))
            {
                var weight = _ModelRequester.GetWeight(panelCD.Reference);
                // Width, height and area come from the oriented minimal 2D bounding box, read as
                // centimetres and converted to millimetres and square metres. A non-rectangular
                // panel is therefore exported with the size of its enclosing rectangle.
                var minimalBBox = panelCD.Reference.Surface.Geometry.OrientedMinimalBoundingBox2D;
                var width = Centimeter.Create(minimalBBox.Width);
                var height = Centimeter.Create(minimalBBox.Height);
                var thickness = panelCD.Reference.Definition.Thickness;
                var area = Centimeter2.Create(minimalBBox.Area);
                var approvalNumber = string.Empty;
                var number = panelCD.Reference.Definition.ItemNumber.Value;
                var description = $"{PanelDefinitionHelper.Description(panelCD.Reference.Definition, 
                    PanelDefinition.DefaultTripleGlass.Parts.Count)} {panelCD.Reference.Definition.Name}";
                // Non-rectangular panels get the localized marker text in front of their
                // description.
                if (!Helper.IsRectangle(panelCD.Reference.Surface.Geometry))
                    description = $"{Text.DB["PLT_ERPlusExport_035", "MODELLSCHEIBE!"]} {description}";
                var material = panelCD.Reference.Definition.Material.InternalName;

                erpProject.Plates.Add(ERPItemFactory.CreateERPlusPlate(1,
                width.ToMillimeter(), height.ToMillimeter(), thickness, weight,
                area.ToMeter2(), approvalNumber, number, description, string.Empty, material, panelCD.Reference));
            }

            // The selected project's PROJECTS is rebuilt on each export, so repeated exports to
            // the same selection replace what was there before.
            SelectedProject.ExportedProject = new PROJECTS();
            SelectedProject.ExportedProject.Items.Add(erpProject);
            // The result is stored on the project so the result view can list per-item errors.
            SelectedProject.ERPValidationResult = _ERPSystem.Validate(SelectedProject.ExportedProject, AreInvalidItemsExporting);
            var status = SelectedProject.ERPValidationResult;
            // Any status other than OK is returned unchanged and nothing is sent.
            if (status.Status == ResultStatus.OK)
            {
                CheckAndAssignERPlusLabels(SelectedProject.ExportedProject);
                int orderID;
                // On success the order id from the ERP is kept on the selected project, where
                // ERplusExportedDataVM reads it.
                if (_ERPSystem.SendOrder(SelectedProject.ExportedProject, out orderID))
                {
                    SelectedProject.OrderID = orderID;
                    return ResultStatus.OK;
                }
                else
                {
                    MessageBox(Text.DB["PLT_ERPlusExport_021", "Unerwarteter Fehler ist aufgetreten"], MessageBoxButton.OK, MessageBoxImage.Warning);
                    return ResultStatus.UnknowError;
                }
            }
            return status.Status;
        }

        /// <summary>
        /// For every piece, plate and profile whose item is not "0" and is known to the ERP, the
        /// label is replaced with the ERP's article label; all other elements keep their label.
        /// </summary>
        private void CheckAndAssignERPlusLabels(PROJECTS erpProjects)
        {

            foreach (Project project in erpProjects.Items)
            {
                foreach (var element in project.Pieces)
                {
                    if (element.item != "0" && _ERPSystem.HasItemNumber(element.item))
                    {
                        element.label = _ERPSystem.GetArticleLabel(element.item);
                    }
                }

                foreach (var element in project.Plates)
                {
                    if (element.item != "0" && _ERPSystem.HasItemNumber(element.item))
                    {
                        element.label = _ERPSystem.GetArticleLabel(element.item);
                    }
                }

                foreach (var element in project.Profiles)
                {
                    if (element.item != "0" && _ERPSystem.HasItemNumber(element.item))
                    {
                        element.label = _ERPSystem.GetArticleLabel(element.item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, which Export reports as an error; otherwise
        /// returns a Project labelled with that name.
        /// </summary>
        public Project CreateERPlusProject(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
                return null;
            return new Project() { label = projectName };
        }

        /// <summary>
        /// Without a connection nothing is exported. Every status except UnknowError, including
        /// failed validations, is passed to ExcecuteSendCommand with a result view model. The
        /// selection and project list are cleared only when that call returns true.
        /// </summary>
        protected override bool OnApply()
        {
            if (!_ERPSystem.IsConnected())
            {
                MessageBox(Text.DB["PLT_ERPlusExport_034", "Keine Verbindung zu ERPlus."], 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            var status = Export();
            if (status == ResultStatus.UnknowError)
                return false;
            else if (ExcecuteSendCommand(new ERplusExportedDataVM(SelectedProject, status, ItemNumbersManager), status))
            {
                ClearExportProjectsData();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false in this class, so OnApply here never reports success. Subclasses override
        /// it to handle the result view model and receive the export status as contextParams.
        /// </summary>
        protected virtual bool ExcecuteSendCommand(CommandVM vm, object contextParams)
        {
            // no need to implement it here
            return false;
        }

        #endregion
    }

    /// <summary>
    /// An ERP project offered for export. It carries the parts snapshot it was created with and the
    /// outcome of the last export to it: the validation result, the sent PROJECTS and the order id.
    /// </summary>
    public class ERPProjectDataVM
    {
        public string Name { get; }

        public int OrderID { get; set; }

        public List<IPart> ItemsExporting { get; }

        public ValidationResult ERPValidationResult { get; set; }

        public PROJECTS ExportedProject { get; set; } = new PROJECTS();

        public ERPProjectDataVM(string name, List<IPart> exportingItems)
        {
            Name = name;
            ItemsExporting = exportingItems;
        }
    }
}
