/*
 * Lets the user pick a bar definition from a folder of one of two libraries, optionally for bars
 * that already exist, and shows the chosen definition's variant parts and a geometry preview. The
 * constructor starts on _ProfileCenterLibrary, reuses the static _Folder, builds BarDefinitions
 * and picks an initial ID. The SelectedDefinitionID setter rebuilds _VariantDefinition and the
 * VariantPartVM list. The Folder setter clears the selection, rebuilds the list and command sets,
 * then selects the first entry. Dialogs are delegated to MainVM. The import command fetches a
 * definition from _LogiApi, completes its sealing data, stores it in _LogiKalLibrary and selects
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DalreLor;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.CommandVMs.Bars;
using PRIBEREN.ViewModels.ControlVMs.Interfaces;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Properties;
using System.Drawing;
using PRIBEREN.ViewModels.Helpers;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class BarDefinitionSelectorVM : BaseVM, ILibraryFolderSelectorVM
    {
        /// <summary>
        /// Labels of the two secondary import entries; both use CmdLogiProfileImport, and only the
        /// attached LogiKalProfileType parameter tells which import runs.
        /// </summary>
        private static readonly Message _MessageImpLogiFacade = new Message("PLT_BarDefSelector_001", Text.DB["PLT_BarDefSelector_001", "Fassade..."]);
        private static readonly Message _MessageImpLogiSingle = new Message("PLT_BarDefSelector_003", Text.DB["PLT_BarDefSelector_003", "Einzelprofil..."]);

        private readonly BarDefLibrary _ProfileCenterLibrary;
        private readonly BarDefLibrary _LogiKalLibrary;

        private BarDefLibrary _ActiveLibrary;
        /// <summary>
        /// Static, so every instance shares the last chosen folder; the constructor keeps it only
        /// while MainFolder.Contains still finds it in the active library.
        /// </summary>
        internal static BarDefFolder _Folder;
        private readonly Theme _ActiveUITheme;
        /// <summary>
        /// Filled only in edit mode and null otherwise, which is why the code reaches it through ?.
        /// .
        /// </summary>
        protected readonly ObservableCollection<IBar> _SelectedBars;

        /// <summary>
        /// Built anew on each read from the current folder's full label, but SetIDCommands reads it
        /// only once, so the shown label changes only when SetIDCommands runs again.
        /// </summary>
        private Message MessageSelectFolder =>
            new Message("", "[" + _ActiveLibrary?.GetFolderFullLabel(Folder) + "]...");
        private readonly IPriviTia _LogiApi;
        /// <summary>
        /// Entry with the empty ID that stands for bars with mixed definitions;
        /// UpdateBarSelectionParameter adds and removes this one instance in BarDefinitions.
        /// </summary>
        private readonly Tuple<BarDefinitionID, string, IBarDefinition> _DifferentDefinition = Tuple.Create(BarDefinitionID.Empty, Text.Different, (IBarDefinition)null);
        private BarVariantDefinition _VariantDefinition;
        private IBarDefinition _SelectedDefinition;
        private List<VariantPartVM> _VariantPartVMs = new List<VariantPartVM>();
        private string _ActiveLibraryName;
        private ICommand _CmdSelectFolder;
        private ICommand _CmdLogiProfileImport;
        private ICommand _CmdCreateDefinition;
        private ICommand _CmdEditDefinition;

        public BarDefinitionSelectorVM(IBarDefinitionSelectorVM mainVM, BarDefLibrary activeLib, BarDefLibrary logiKalLib, IPriviTia logiApi, IEnumerable<IBar> preselection, bool isEditMode, Theme activeTheme)
        {
            _ProfileCenterLibrary = activeLib;
            _LogiKalLibrary = logiKalLib;
            _ActiveLibrary = _ProfileCenterLibrary;
            LibraryNames = new List<string> { _ProfileCenterLibrary.Name };
            if (_LogiKalLibrary != null) LibraryNames.Add(_LogiKalLibrary.Name);
            _ActiveLibraryName = _ProfileCenterLibrary.Name;
            MainVM = mainVM;
            _ActiveUITheme = activeTheme;

            // Falls back on the library's CurrentFolder when no folder is shared yet or the shared
            // one is outside the active library.
            if (_Folder == null || !_ActiveLibrary.MainFolder.Contains(_Folder, true))
                _Folder = _ActiveLibrary?.CurrentFolder;

            if (isEditMode)
            {
                _SelectedBars = preselection != null ? new ObservableCollection<IBar>(preselection) : new ObservableCollection<IBar>();
                UpdateBarSelectionParameter();
            }

            // Besides the folder's bars, the list gets the edited bars' own definitions when they
            // are not yet listed.
            BarDefinitions = CreateDefinitionSelectionList(_Folder, _SelectedBars?.Select(b => b.Definition));

            // Without preselection the first bar of the folder wins; an empty folder falls back on
            // the first list entry, which exists only in edit mode.
            if (preselection == null || preselection.Count() == 0)
            {
                if (_Folder?.Bars?.Count > 0)
                    SelectedDefinitionID = _Folder.Bars.First().Id;
                else
                {
                    SelectedDefinitionID = BarDefinitions.FirstOrDefault()?.Item1;
                }
            }
            else
            {
                // For mixed definitions GetBarDefinitionID yields Empty, and
                // UpdateBarVariantDefinition then leaves the variant and its part list empty.
                SelectedDefinitionID = GetBarDefinitionID(preselection);
                UpdateBarVariantDefinition(preselection);
            }
            _LogiApi = logiApi;
            // Runs after _LogiApi is assigned, because SetIDCommands adds the import entries only
            // when an API is present.
            SetIDCommands();
        }

        public IBarDefinitionSelectorVM MainVM { get; }

        public BarVariantDefinition BarVariantDefinition => _VariantDefinition;
        public IBarDefinition SelectedDefinition => _SelectedDefinition;

        /// <summary>
        /// Built fresh on each read and null when no variant is set. Each const part reference is
        /// placed at the center panel side with the definition's default panel thickness and
        /// default angle. Its profiles are added in that position, and its notch contours are drawn
        /// in opaque red with a translucent red fill.
        /// </summary>
        public ICollection<GeometryPreviewItem> PreviewItems
        {
            get
            {
                if (_VariantDefinition == null)
                    return null;

                List<GeometryPreviewItem> items = new List<GeometryPreviewItem>();

                // Prefers the selected definition and falls back on the one the variant refers to,
                // which covers mixed or unlisted definitions.
                IBarDefinition definition = _SelectedDefinition ?? _VariantDefinition.BarDefinition;
                foreach (IBarPartDefinitionConstReference reference in definition.GetConstPartReferences(definition.DefaultPanelThickness, _VariantDefinition))
                {
                    Matrix2D matrix = definition.GetOccurenceTransformation(reference, PanelSide.Center, definition.DefaultPanelThickness, definition.AngleDefault);
                    foreach (MaterialProfile profile in reference.PartDefinition.Profiles.GetTransformed(matrix))
                        items.Add(new GeometryPreviewItem(profile));
                    if (reference.PartDefinition.NotchContours != null)
                    {
                        foreach (var notchContour in reference.PartDefinition.NotchContours)
                        {
                            var notchContourTransformed = notchContour.Copy();
                            // Transform is applied to the result of Copy, not to the contour held
                            // by the part definition.
                            notchContourTransformed.Transform(matrix);
                            items.Add(new GeometryPreviewItem(notchContourTransformed,
                                System.Windows.Media.Color.FromArgb(255, 255, 0, 0),
                                System.Windows.Media.Color.FromArgb(100, 255, 0, 0),
                                GeometryPreviewItem.Dashtype.Solid));
                        }
                    }
                }

                return items;
            }
        }

        public IReadOnlyCollection<VariantPartVM> VariantParts => new ReadOnlyCollection<VariantPartVM>(_VariantPartVMs);
        /// <summary>
        /// Starts from a copy of the first bar's variant. For every bar, in order, each variant
        /// occurrence that has variants gets that bar's chosen part through UpdateSelection. Part
        /// VMs are then built from const references of the copy. With mixed or no bars, both stay
        /// empty, but both notifications are still raised.
        /// </summary>
        internal void UpdateBarVariantDefinition(IEnumerable<IBar> bars)
        {
            _VariantDefinition = null;
            _VariantPartVMs.Clear();
            if (GetBarDefinitionID(bars) != BarDefinitionID.Empty)
            {
                IBar first = bars.First();
                _VariantDefinition = first.Variant.Copy(null) as BarVariantDefinition;

                foreach (IBar bar in bars)
                    foreach (IBarPartDefinitionVariableReference reference in bar.Definition.PartReferences)
                        if (reference is BarPartDefinitionVariantOccurence occurence && occurence.Variants.Count > 0)
                            _VariantDefinition.UpdateSelection(reference, bar.Variant.GetConstReference(occurence).PartDefinition);

                if (_VariantDefinition.BarDefinition != null)
                    foreach (IBarPartDefinitionVariableReference referece in _VariantDefinition.BarDefinition.PartReferences)
                        if (referece is BarPartDefinitionVariantOccurence occurence && occurence.Variants.Count > 0)
                            _VariantPartVMs.Add(new VariantPartVM(this, referece.PartDefinition.Name, _VariantDefinition.GetConstReference(occurence)));
            }

            NotifyPropertyChanged("VariantParts");
            NotifyPropertyChanged("PreviewItems");
        }

        /// <summary>
        /// Returns the one definition ID all bars share, else Empty; for example IDs A, A give A,
        /// A, B give Empty, and null or no bars give Empty.
        /// </summary>
        private BarDefinitionID GetBarDefinitionID(IEnumerable<IBar> bars)
        {
            if (bars == null || bars.Any() == false)
                return BarDefinitionID.Empty;

            BarDefinitionID id = bars.First().Definition.Id;
            foreach (IBar bar in bars)
                if (bar.Definition.Id != id)
                    return BarDefinitionID.Empty;
            return id;
        }

        /// <summary>
        /// Raised after BarDefinitions is replaced so the bound lists reload.
        /// </summary>
        internal void RefreshProperties()
        {
            NotifyPropertyChanged("LibraryNames");
            NotifyPropertyChanged("BarDefinitions");
        }

        public string ActiveLibraryName
        {
            get => _ActiveLibraryName;
            set
            {
                if (_ActiveLibraryName != value)
                {
                    _ActiveLibraryName = value;
                    NotifyPropertyChanged("ActiveLibraryName");

                    // Any other name throws, so only the names placed in LibraryNames by the
                    // constructor can be set.
                    if (_ActiveLibraryName == _ProfileCenterLibrary.Name)
                        _ActiveLibrary = _ProfileCenterLibrary;
                    else if (_ActiveLibraryName == _LogiKalLibrary?.Name)
                        _ActiveLibrary = _LogiKalLibrary;
                    else
                        throw new Exception("Unknown library name");


                    // A library still sitting at its root with subfolders is moved to its first
                    // subfolder before the folder is shown.
                    if (_ActiveLibrary.MainFolder == _ActiveLibrary.CurrentFolder && _ActiveLibrary.MainFolder.Folders.Count > 0)
                        _ActiveLibrary.SetCurrentFolder(_ActiveLibrary.MainFolder.Folders.First());
                    // Goes through the Folder setter, which rebuilds the list and selects its
                    // first entry.
                    Folder = _ActiveLibrary.CurrentFolder;
                }
            }
        }

        public DateTime ActiveLibraryChangeDate => _ActiveLibrary.ChangeDate;

        public ICollection<string> LibraryNames { get; }
        public ISet<Tuple<Message, ICommand, object, Icon>> IDCommands { get; private set; }
        public ISet<Tuple<Message, ICommand, object>> SecondaryIDCommands { get; private set; }
        public DummyItem SecCmdDummy { get; private set; }
        public DummyItem CmdDummy { get; private set; }
        public ObservableCollection<Tuple<BarDefinitionID, string, IBarDefinition>> BarDefinitions { get; set; }

        /// <summary>
        /// Entries are (ID, display name, definition). Extra definitions get a "* " prefix and are
        /// skipped when they are norm bars, parametric profiles or already in res. Because the
        /// check runs against res as it grows, repeats among them are added once. Example: folder
        /// bars A, B and extra definitions B, C, C give A, B, "* C".
        /// </summary>
        internal static ObservableCollection<Tuple<BarDefinitionID, string, IBarDefinition>> CreateDefinitionSelectionList(BarDefFolder folder, IEnumerable<IBarDefinition> definitions)
        {
            ObservableCollection<Tuple<BarDefinitionID, string, IBarDefinition>> res = new ObservableCollection<Tuple<BarDefinitionID, string, IBarDefinition>>();
            if (folder?.Bars != null)
                foreach (BarDefinition bar in folder.Bars)
                    res.Add(Tuple.Create(bar.Id, bar.Name, (IBarDefinition)bar));
            if (definitions != null)
                foreach (IBarDefinition def in definitions)
                    if (!BarDefinition.IsNormBar(def) && !BarDefinition.IsParametricProfile(def) && !currentElementContains(def.Id))
                        res.Add(Tuple.Create(def.Id, "* " + def.Name, def));

            bool currentElementContains(BarDefinitionID id)
            {
                foreach (Tuple<BarDefinitionID, string, IBarDefinition> t in res)
                {
                    if (t.Item1 == id)
                    {
                        return true;
                    }
                }
                return false;
            }
            return res;
        }

        public BarDefinitionID SelectedDefinitionID
        {
            get
            {
                if (_SelectedDefinition != null)
                    return _SelectedDefinition.Id;
                return BarDefinitionID.Empty;
            }
            set
            {
                // Setting the current ID again does nothing, so variant choices made in the part
                // VMs are kept.
                if (SelectedDefinitionID != value)
                {
                    if (value == BarDefinitionID.Empty)
                        _SelectedDefinition = null;
                    else
                        _SelectedDefinition = BarDefinitions.Where(t => t.Item1 == value).FirstOrDefault()?.Item3;

                    NotifyPropertyChanged("SelectedDefinitionID");

                    // Each new selection starts from a fresh variant of the definition, and the
                    // part VMs are built on its occurrences directly.
                    _VariantDefinition = _SelectedDefinition == null ? null : new BarVariantDefinition(_SelectedDefinition);
                    _VariantPartVMs.Clear();
                    if (_SelectedDefinition != null)
                    {
                        foreach (IBarPartDefinitionVariableReference referece in _SelectedDefinition.PartReferences)
                        {
                            if (referece is BarPartDefinitionVariantOccurence occurence && occurence.Variants.Count > 0)
                            {
                                _VariantPartVMs.Add(new VariantPartVM(this, referece.PartDefinition.Name, occurence));
                            }
                        }
                    }
                    NotifyPropertyChanged("VariantParts");
                    NotifyPropertyChanged("PreviewItems");
                    NotifyPropertyChanged("IsStandardFassade");

                    // Only a CreateBarVM parent is told to refresh on a new selection.
                    if (MainVM is CreateBarVM)
                        MainVM.RefreshParent();
                }
            }
        }
        /// <summary>
        /// True while nothing is selected.
        /// </summary>
        public bool IsStandardFassade => _SelectedDefinition != null ? _SelectedDefinition.Type == BarDefinitionType.StandardFassade : true;

        /// <summary>
        /// Because the setter ignores an equal value, callers assign null and then the folder to
        /// force a rebuild. The order is: clear the selection, rebuild the list, notify, rebuild
        /// the commands so the folder label is current, then select the first entry. A null folder
        /// leaves only the edited bars' extra definitions in the list.
        /// </summary>
        private BarDefFolder Folder
        {
            get => _Folder;
            set
            {
                if (_Folder != value)
                {
                    _Folder = value;
                    SelectedDefinitionID = BarDefinitionID.Empty;
                    BarDefinitions = CreateDefinitionSelectionList(_Folder, _SelectedBars?.Select(b => b.Definition));
                    RefreshProperties();
                    SetIDCommands();

                    SelectedDefinitionID = BarDefinitions.FirstOrDefault()?.Item1;

                    NotifyPropertyChanged("SelectedDefinitionID");
                }
            }
        }

        public void UpdateBarSelectionParameter() //method to be called from outside
        {
            // Returns when the list is not built yet or no bars are being edited.
            if (BarDefinitions == null || _SelectedBars?.Count == 0)
                return;

            bool Different = false;
            foreach (IBar bar in _SelectedBars)
            {
                // Every bar is compared with the first one, and the first mismatch is enough.
                if (bar.Definition.Id != _SelectedBars.First().Definition.Id)
                {
                    if (!BarDefinitions.Contains(_DifferentDefinition))
                        BarDefinitions.Add(_DifferentDefinition);

                    // The placeholder's ID is Empty, so this clears the selection.
                    SelectedDefinitionID = _DifferentDefinition.Item1;
                    Different = true;
                    break;
                }
            }
            if (!Different)
            {
                // Selecting first and then loading the bars' variants matters: the setter installs
                // a fresh variant that UpdateBarVariantDefinition then replaces with the bars' own
                // choices.
                SelectedDefinitionID = _SelectedBars.First().Definition.Id;
                if (BarDefinitions.Contains(_DifferentDefinition))
                    BarDefinitions.Remove(_DifferentDefinition);

                UpdateBarVariantDefinition(_SelectedBars);
            }
        }

        /// <summary>
        /// Rebuilds the variant from scratch with each part VM's current choice and refreshes only
        /// the preview; the part VM list itself stays.
        /// </summary>
        internal void NotifyVariantChanged()
        {
            if (_SelectedDefinition != null)
            {
                _VariantDefinition = new BarVariantDefinition(_SelectedDefinition);
                foreach (VariantPartVM variantPart in _VariantPartVMs)
                    _VariantDefinition.AddSelection(variantPart.Reference, variantPart.SelectedVariant);
                NotifyPropertyChanged("PreviewItems");
            }
        }

        /// <summary>
        /// Replaces both command sets on every call. The secondary set and its button are made only
        /// when an API exists. A theme other than Dark or Light leaves SecCmdDummy as it was.
        /// </summary>
        private void SetIDCommands()
        {
            CmdDummy = new DummyItem(Text.DB["PLT_BarDefSelector_006", "Verzeichnis ändern"], false, Resources.OpenFolder);
            IDCommands = new HashSet<Tuple<Message, ICommand, object, Icon>>
            {
                new Tuple<Message, ICommand, object, Icon>(MessageSelectFolder, CmdSelectFolder, null, null)
            };


            if (_LogiApi != null)
            {
                switch (_ActiveUITheme)
                {
                    case Theme.Dark:
                        SecCmdDummy = new DummyItem(Text.DB["PLT_BarDefSelector_005", "Logikal-Import"], false, Resources.Logikal_Logo_dark);
                        break;
                    case Theme.Light:
                        SecCmdDummy = new DummyItem(Text.DB["PLT_BarDefSelector_005", "Logikal-Import"], false, Resources.Logikal_Logo_light);
                        break;
                }
                NotifyPropertyChanged("SecCmdDummy");
                SecondaryIDCommands = new HashSet<Tuple<Message, ICommand, object>>
                {
                    new Tuple<Message, ICommand, object>(_MessageImpLogiFacade, CmdLogiProfileImport, LogiKalProfileType.Facade),
                    new Tuple<Message, ICommand, object>(_MessageImpLogiSingle, CmdLogiProfileImport, LogiKalProfileType.Single)
                };
            }

            NotifyPropertyChanged("IDCommands");
            NotifyPropertyChanged("SecondaryIDCommands");
        }

        public ICommand CmdSelectFolder => _CmdSelectFolder ?? (_CmdSelectFolder = new RelayCommand(parameter =>
        {
            LibraryFolderSelectionVM vm = new LibraryFolderSelectionVM(_ActiveLibrary, _Folder, MainVM as ILibraryFolderSelectorVM, false);
            // The folder changes only when the dialog reports confirmation.
            if (MainVM.CallFolderSelectionCommand(vm))
                Folder = vm.CurrentFolderVM.ModelFolder;
        }, parameter => true));

        /// <summary>Opens the bar definition window on a new definition of the folder.</summary>
        public ICommand CmdCreateDefinition => _CmdCreateDefinition ?? (_CmdCreateDefinition = new RelayCommand(parameter =>
        {
            EditDefinition(null);
        }, parameter => Folder != null));

        /// <summary>Opens the bar definition window on the selected definition.</summary>
        public ICommand CmdEditDefinition => _CmdEditDefinition ?? (_CmdEditDefinition = new RelayCommand(parameter =>
        {
            EditDefinition(_SelectedDefinition);
        }, parameter => _SelectedDefinition != null && Folder?.Bars.Contains(_SelectedDefinition) == true));

        /// <summary>
        /// The window works in the folder shown here; the definition it adds or changes is
        /// selected once it is confirmed.
        /// </summary>
        private void EditDefinition(IBarDefinition definition)
        {
            // The library's current folder is set to the shown one, and the IDs the folder holds
            // before the window opens are recorded.
            var folder = Folder;
            _ActiveLibrary.SetCurrentFolder(folder);
            var known = folder.Bars.Select(b => b.Id).ToList();
            // A null definition is replaced by a new Standard definition of the active library; a
            // cancelled window changes nothing.
            if (!MainVM.CallBarDefinitionCommand(_ActiveLibrary, definition ?? new BarDefinition(BarDefinitionType.Standard, true, _ActiveLibrary)))
                return;
            // An edited definition keeps its own ID; for a new one the first ID not recorded
            // before is taken, e.g. known A, B and afterwards A, B, C give C.
            var id = definition?.Id ?? folder.Bars.Select(b => b.Id).FirstOrDefault(i => !known.Contains(i));
            // The null then folder pair forces the list to rebuild so the new or renamed entry
            // appears before it is selected.
            Folder = null;
            Folder = folder;
            if (id != null)
                SelectedDefinitionID = id;
        }

        public Visibility LogiInterfaceVisibility
        {
            get
            {
                return _LogiApi != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        public ICommand CmdLogiProfileImport => _CmdLogiProfileImport ?? (_CmdLogiProfileImport = new RelayCommand(parameter =>
        {
            // Authentication is tried once; if the session is still not logged in, an error box is
            // shown and the import stops.
            if (!_LogiApi.IsLoggedIn)
                MainVM.Authenticate(_LogiApi, _ActiveUITheme);

            LogiKalProfileType type;
            if (!_LogiApi.IsLoggedIn)
            {
                (MainVM as CommandVM)?.MessageBox(Text.DB["PLT_BarDefSelector_004", "Anmeldung bei LogiKal konnte nicht durchgeführt werden."], MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only a LogiKalProfileType parameter continues; the shown command sets pass Facade
            // and Single.
            if (parameter is LogiKalProfileType secondaryType)
                type = secondaryType;
            else
                return;

            IBarDefinition barDef = null;

            // Snapshot of every part already in _LogiKalLibrary, handed to the importer and used
            // below to tell new parts from known ones.
            ReadOnlyCollection<BarPartDefinition> library = new ReadOnlyCollection<BarPartDefinition>(_LogiKalLibrary.GetAllParts().ToList());
            switch (type)
            {
                case LogiKalProfileType.Single:
                    barDef = _LogiApi.ImportSingleProfile(library, null);
                    break;
                case LogiKalProfileType.Facade:
                    barDef = _LogiApi.ImportFacadeGroupProfile(library, null);
                    break;
                case LogiKalProfileType.Window:
                    barDef = _LogiApi.ImportWindowGroupProfile(library, null);
                    break;
            }

            // A cancelled or failed import returns null and ends the command here.
            if (barDef == null) return;

            List<IBarPartDefinitionVariableReference> nullDistanceParts = ModelRequester.GetNullDistanceParts(barDef);

            if (nullDistanceParts != null && nullDistanceParts.Count > 0)
            {
                List<ISealingPartDefinition> sealingParts = new List<ISealingPartDefinition>();
                // Collects the sealing parts not yet in the library, one per part ID, so each gap
                // is asked for once.
                foreach (IBarPartDefinitionVariableReference sealingRef in nullDistanceParts)
                {
                    if (!library.Any(p => p.Id == sealingRef.PartDefinition.Id) && !sealingParts.Any(p => p.Id == sealingRef.PartDefinition.Id))
                    {
                        sealingParts.Add(sealingRef.PartDefinition as ISealingPartDefinition);
                    }
                }

                IDictionary<ISealingPartDefinition, Millimeter> sealingGaps = GetSealingGapsUI(sealingParts);
                // Cancelling the gap dialog aborts the whole import before anything is stored.
                if (sealingGaps == null) return;
                foreach (KeyValuePair<ISealingPartDefinition, Millimeter> keyValue in sealingGaps)
                {
                    keyValue.Key.SealingGap = keyValue.Value;
                }

            }
            // On both sides, a new main part gets its orientation line moved by the largest
            // sealing gap of that sector, if there is one.
            List<IBarDefinitionSector> sectors = new List<IBarDefinitionSector> { barDef.WeatherSide, barDef.RoomSide };
            foreach (IBarDefinitionSector sector in sectors)
            {
                IBarPartDefinitionVariableReference mainPart = sector.MainPart;
                if (mainPart != null && !library.Contains<IBarPartDefinition>(mainPart.PartDefinition))
                {
                    Millimeter maxSealingGap = PRIBEREN.Model.Helpers.BarDefinitionHelper.MaxSealingGap(sector);
                    if (maxSealingGap != null)
                        PRIBEREN.Model.Helpers.BarDefinitionHelper.UpdateOrientationLine(mainPart, maxSealingGap);
                }
            }

            // Switching the active library also runs the Folder setter for that library's current
            // folder.
            ActiveLibraryName = _LogiKalLibrary.Name;
            BarDefFolder supplierFolder;
            // Definitions without a supplier go to the main folder; otherwise into a folder under
            // the main folder labelled with the supplier, created on first use.
            if (string.IsNullOrEmpty(barDef.Supplier))
                supplierFolder = _LogiKalLibrary.MainFolder;
            else
            {
              
                if (!_LogiKalLibrary.MainFolder.Folders.Any(f => f.Label == barDef.Supplier))
                    _LogiKalLibrary.CreateFolder(_LogiKalLibrary.MainFolder, barDef.Supplier);
                
                supplierFolder = _LogiKalLibrary.MainFolder.Folders.First(f => f.Label == barDef.Supplier);
            }
            
            // Imported only when no item with this ID exists yet, and saved in either case.
            if (_LogiKalLibrary.FindItem(barDef.Id) == null)
                _LogiKalLibrary.Import(barDef, supplierFolder, BarDefLibrary.ImportConflictBehavior.Copy);
            _LogiKalLibrary.Save("");

            // Forces the list to rebuild for the supplier folder so the imported ID can be
            // selected.
            Folder = null;
            Folder = supplierFolder;
            SelectedDefinitionID = barDef.Id;
        }, parameter => _LogiApi != null));
        public FolderSelectionType Type
        {
            get
            {
                return FolderSelectionType.Bar;
            }
        }
        #region SealingParts_StuffTransform

        /// <summary>
        /// Null input gives null and an empty input gives an empty dictionary without a dialog. A
        /// cancelled dialog gives null, which callers treat as abort. When a part definition
        /// appears twice, its first gap is kept.
        /// </summary>
        private IDictionary<ISealingPartDefinition, Millimeter> GetSealingGapsUI(IEnumerable<ISealingPartDefinition> parts)
        {
            if (parts == null)
                return null;
            if (!parts.Any())
                return new Dictionary<ISealingPartDefinition, Millimeter>();

            var vm = new SealingGapsVM(parts);
            if (MainVM.CallSealingGapsCommand(vm))
            {
                var dict = new Dictionary<ISealingPartDefinition, Millimeter>();
                foreach (var part in vm.Parts)
                {
                    if (!dict.ContainsKey(part.Definition))
                    {
                        dict.Add(part.Definition, part.SealingGap);
                    }
                }

                return dict;
            }
            return null;
        }
        #endregion
    }
}
