/*
 * Lets the user pick an IFC file, a target drawing path, an optional template drawing and a set of
 * IFC object types, then reads the file and builds drawing entities from the chosen objects. The
 * checked state of the types lives in IfcTypeList; SelectAll pushes one value to every entry, and
 * RefreshSelectAllStatus works out the tri-state value from the entries. ErrorMessage reruns
 * CanApply each time it is read, which is why most setters raise a change for it. OnApply calls
 * ReadIFC, keeps its result in _SurfaceData, and then GenerateEntities runs the generator on a
 * worker task while polling for cancel and progress. Loading, saving and deleting templates go
 * through virtual hooks that do nothing here, so derived view models supply the storage.
 */
using DalreLor;
using PRIBEREN.GeometryModel.Geometry;
using PRIBEREN.GeometryModel.ObjectGenerator;
using PRIBEREN.GeometryModel.Reader;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace PRIBEREN.ViewModels.CommandVMs
{

    /// <summary>
    /// Builds on CommandVM and overrides its OnApply, CanApply and OnCancel; the import itself runs
    /// only through OnApply.
    /// </summary>
    public class IfcImportVM : CommandVM
    {
        #region private Felder

        private readonly IIfcReader _IfcReader;
        private readonly IEntityGenerator _Generator;
        /// <summary>
        /// Result of the last ReadIFC call; null until the first apply. CanApply looks at it only
        /// while ProgressState is non-empty.
        /// </summary>
        private SurfaceData _SurfaceData;
        private string _ImportFullFileName;
        private string _ExportFullFileName;
        private string _ExportTemplateFullFileName;

        private Visibility _ErrorMessageVisibility;
        private string _ErrorMessage;

        private ICommand _OpenFileCmd;
        private ICommand _UseTemplateCmd;
        private ICommand _SaveTemplateCmd;
        private ICommand _DeleteTemplateCmd;
        /// <summary>
        /// Tri-state value behind the select-all checkbox: true when every entry is checked, false
        /// when none is, null when mixed. It starts false because every entry is created unchecked.
        /// </summary>
        private bool? _SelectAll = false;
        public List<IfcType> IfcTypeList { get; set; } = new List<IfcType>();
        /// <summary>
        /// Set to false for the length of OnApply. While it is false, CanApply fails with an empty
        /// message, so the warning is hidden during an import.
        /// </summary>
        private bool _IsGUIEnabled = true;

        /// <summary>
        /// Set to a progress text when ReadIFC or GenerateEntities starts and cleared by
        /// RefreshSelectAllStatus. CanApply treats a non-empty value as a sign that an import has
        /// run, and only then requires _SurfaceData to hold objects.
        /// </summary>
        protected String ProgressState { get; set; } = string.Empty;
        #endregion

        #region Konstruktoren

        public IfcImportVM(IIfcReader ifcReader, IEntityGenerator generator)
        {
            HelpTopic = "~_IFC_IMPORT";
            WindowTitle = (string)new Message("ATH_IFC_IMPORT_009", "IFC Datei in neue Zeichnung importieren");

            _IfcReader = ifcReader;
            _Generator = generator;

            // The type list is filled here so that it already holds every entry before any binding
            // reads SelectAll or ErrorMessage.
            InitIfcObjectTypeList();
        }


        #endregion

        #region Eigenschaften

        public bool? SelectAll
        {
            get
            {
                return _SelectAll;
            }
            set
            {
                // A null value leaves the entries alone; only true or false is copied to every
                // entry. ErrorMessage is raised because the number of checked types is one of the
                // CanApply checks.
                if (_SelectAll != value)
                {
                    _SelectAll = value;

                    if (_SelectAll != null)
                    {
                        UpdateIsCheckedIfcType(_SelectAll.Value);
                    }

                    NotifyPropertyChanged("SelectAll");
                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }

        private void InitIfcObjectTypeList()
        {
            // The order of these 23 entries sets the display order and the order in which checked
            // types are saved. Each entry starts unchecked and gets a reference to this view
            // model.
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_010", "Abdeckung"], IfcObjectType.Covering, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_011", "Ausrichtung"], IfcObjectType.Alignment, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_012", "Dach"], IfcObjectType.Roof, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_013", "Decke"], IfcObjectType.Slab, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_014", "Elementkomponente"], IfcObjectType.ElementComponent, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_015", "Fassade"], IfcObjectType.CurtainWall, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_016", "Fenster"], IfcObjectType.Window, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_017", "Fundament"], IfcObjectType.Footing, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_018", "Gebäudeelement-Proxy"], IfcObjectType.BuildingElementProxy, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_019", "Geländer"], IfcObjectType.Railing, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_020", "Pfahl"], IfcObjectType.Pile, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_021", "Platte"], IfcObjectType.Plate, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_022", "Rampe"], IfcObjectType.Ramp, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_023", "Raum"], IfcObjectType.Space, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_024", "Stütze"], IfcObjectType.Column, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_025", "Träger"], IfcObjectType.Beam, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_026", "Tragwerkskomponente"], IfcObjectType.StructuralMember, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_027", "Transportelement"], IfcObjectType.TransportElement, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_028", "Treppe"], IfcObjectType.Stair, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_029", "Tür"], IfcObjectType.Door, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_030", "Verkleidung"], IfcObjectType.Furnishing, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_031", "Verteilungselement"], IfcObjectType.DistributionElement, this));
            IfcTypeList.Add(new IfcType(false, PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_032", "Wand"], IfcObjectType.Wall, this));
        }

        private void UpdateIsCheckedIfcType(bool isChecked)
        {
            // Sets every entry to the same value. SelectAll calls this only with a non-null value.
            foreach (IfcType it in IfcTypeList)
            {
                it.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Works out SelectAll from the entries and writes the field directly, not the property, so
        /// the entries are not overwritten again. Example: with 3 of the 23 entries checked,
        /// neither All test passes and the value becomes null.
        /// </summary>
        public void RefreshSelectAllStatus()
        {
            if (IfcTypeList.All(o => o.IsChecked))
            {
                _SelectAll = true;
            }
            else if (IfcTypeList.All(o => !o.IsChecked))
            {
                _SelectAll = false;
            }
            else
            {
                _SelectAll = null;
            }

            NotifyPropertyChanged("SelectAll");
            // Clearing ProgressState turns off the surface-data check in CanApply, so changing the
            // selection after an empty import no longer shows the missing-objects warning.
            ProgressState = string.Empty; // nur beim ersten durchlauf via Template setzen 
            NotifyPropertyChanged("ErrorMessage");
        }

        public string ImportFullFileName
        {
            get
            {
                return _ImportFullFileName;
            }
            set
            {
                if (_ImportFullFileName != value)
                {
                    _ImportFullFileName = value;

                    // Suggestion
                    if (File.Exists(value) && string.IsNullOrWhiteSpace(ExportFullFileName))
                    {
                        // Suggests an export path only when the import file exists and no export
                        // path is set yet. Example: C:\data\house.ifc gives C:\data\house.dwg. The
                        // value goes through the property, so its own change notifications fire.
                        string dir = System.IO.Path.GetDirectoryName(value);
                        string file = System.IO.Path.GetFileNameWithoutExtension(value);
                        ExportFullFileName = System.IO.Path.Combine(dir, file + ".dwg");
                    }

                    NotifyPropertyChanged("ImportFullFileName");
                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }

        public string ExportFullFileName
        {
            get
            {
                return _ExportFullFileName;
            }
            set
            {
                // Raises ErrorMessage as well, because CanApply checks that the directory of this
                // path exists.
                if (_ExportFullFileName != value)
                {
                    _ExportFullFileName = value;

                    NotifyPropertyChanged("ExportFullFileName");
                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }

        public string ExportTemplateFullFileName
        {
            get
            {
                return _ExportTemplateFullFileName;
            }
            set
            {
                // Raises ErrorMessage like the other path setters, although CanApply does not
                // check this path.
                if (_ExportTemplateFullFileName != value)
                {
                    _ExportTemplateFullFileName = value;

                    NotifyPropertyChanged("ExportTemplateFullFileName");
                    NotifyPropertyChanged("ErrorMessage");
                }
            }
        }


        public String ErrorImagePath
        {
            get
            {
                // Pack URI of an icon resource in the Ath_CSharp assembly, shown next to the
                // warning text.
                return "pack://application:,,,/Ath_CSharp;component/Resources/attention.ico";
            }
        }

        public Visibility ErrorMessageVisibility
        {
            get
            {
                // Not set anywhere except the ErrorMessage getter, which recalculates it on every
                // read.
                return this._ErrorMessageVisibility;
            }
            set
            {
                if (this._ErrorMessageVisibility != value)
                {
                    this._ErrorMessageVisibility = value;
                    this.NotifyPropertyChanged("ErrorMessageVisibility");
                }
            }
        }

        public String ErrorMessage
        {
            get
            {
                // Warnung
                CanApply(out _ErrorMessage);
                ErrorMessageVisibility = string.IsNullOrEmpty(_ErrorMessage) ? Visibility.Collapsed : Visibility.Visible;

                // Meldung anzeigen
                return this._ErrorMessage;
            }
        }

        protected enum FileType { ifc, dwg, dwt };

        /// <summary>
        /// Opens a single-selection file dialog filtered by fileType; an enum value outside the
        /// three cases throws. It is virtual, so a derived view model can replace the dialog.
        /// </summary>
        protected virtual String OpenFile(string initFileName, FileType fileType, bool checkFileExists)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            switch (fileType)
            {
                case FileType.ifc:
                    ofd.Filter = "IFC (*.ifc;*ifczip)|*.ifc;*.ifczip";
                    break;
                case FileType.dwg:
                    ofd.Filter = "Drawings (*.dwg)|*.dwg";
                    break;
                case FileType.dwt:
                    ofd.Filter = "Templates (*.dwt)|*.dwt";
                    break;
                default:
                    throw new Exception("Unknown file type");
            }

            string initDir = "";
            string initFile = "";
            if (!string.IsNullOrEmpty(initFileName))
            {
                // Splits the start path at the last backslash. Example: "C:\" has its backslash at
                // index 2, so initDir is "C:" and initFile is ""; "D:\proj\a.ifc" gives "D:\proj"
                // and "a.ifc". A path with no backslash is used whole as the file name.
                int iPos = initFileName.LastIndexOf("\\");
                if (iPos >= 0)
                {
                    initDir = initFileName.Remove(iPos);
                    initFile = initFileName.Remove(0, initDir.Length + 1);
                }
                else
                {
                    initFile = initFileName;
                }
            }

            ofd.InitialDirectory = initDir;
            ofd.FileName = initFile;
            ofd.CheckFileExists = checkFileExists;
            ofd.Multiselect = false;

            if (ofd.ShowDialog() == true)
            {
                return ofd.FileName;
            }
            else
            {
                // When the dialog is cancelled, the method returns the property's current value
                // instead of the start path. The caller then assigns that value back, so the
                // property stays unchanged, for example keeping it empty instead of setting it to
                // "C:\".
                if (fileType == FileType.ifc)
                {
                    initFileName = ImportFullFileName;
                }
                else if (fileType == FileType.dwg)
                {
                    initFileName = ExportFullFileName;
                }
                else if (fileType == FileType.dwt)
                {
                    initFileName = ExportTemplateFullFileName;
                }
            }
            return initFileName;
        }




        /// <summary>
        /// Created once and cached. The command parameter string picks which path to browse for;
        /// any other value does nothing.
        /// </summary>
        public ICommand OpenFileCmd
        {
            get
            {
                if (this._OpenFileCmd == null)
                {
                    this._OpenFileCmd = new RelayCommand(o =>
                    {
                        switch (o as String)
                        {
                            case "ifc":
                                if (string.IsNullOrEmpty(ImportFullFileName))
                                {
                                    // An empty import path starts the dialog at the root of drive
                                    // C.
                                    string initFileName = "C:\\";
                                    ImportFullFileName = OpenFile(initFileName, FileType.ifc, true);
                                }
                                else
                                {
                                    ImportFullFileName = OpenFile(ImportFullFileName, FileType.ifc, true);
                                }
                                break;
                            case "dwg":
                                if (string.IsNullOrEmpty(ExportFullFileName))
                                {
                                    // With no export path yet, the dialog starts from the value of
                                    // the dwgprefix variable returned by DalreLor.Main.acadGetVar.
                                    // File existence is not checked for drawings because the
                                    // target file may not exist yet.
                                    string initFileName = (string)DalreLor.Main.acadGetVar("dwgprefix");
                                    ExportFullFileName = OpenFile(initFileName, FileType.dwg, false);
                                }
                                else
                                {
                                    ExportFullFileName = OpenFile(ExportFullFileName, FileType.dwg, false);
                                }
                                break;
                            case "dwt":
                                // The template path is passed as it is, even when empty, and the
                                // chosen file must exist.
                                ExportTemplateFullFileName = OpenFile(ExportTemplateFullFileName, FileType.dwt, true);
                                break;
                            default:
                                break;
                        }
                    }
                    );
                }

                return this._OpenFileCmd;
            }
        }

        /// <summary>
        /// Returns null here, so UseTemplateCmd then only clears the selection and leaves the paths
        /// alone.
        /// </summary>
        protected virtual DataItem UseTemplate()
        {
            return null;
        }

        protected virtual void SaveTemplate(DataItem item)
        {
            //In apps abhängigen viewmodels definieren!
        }

        protected virtual void DeleteTemplate()
        {
            //In apps abhängigen viewmodels definieren!
        }

        public ICommand UseTemplateCmd
        {
            get
            {
                if (this._UseTemplateCmd == null)
                {
                    // Applies a stored template. The three paths are set through their properties,
                    // and the suggestion made by the ImportFullFileName setter is then replaced by
                    // the stored EXPORT_FILE value.
                    this._UseTemplateCmd = new RelayCommand(o =>
                        {
                            // Template lesen
                            DataItem item = UseTemplate();
                            // Stays empty when no template is returned, so the selection loop
                            // below does not run.
                            string[] selectedItems = new string[0];
                            if (item != null)
                            {
                                string importFile = "";
                                item.get("IMPORT_FILE", ref importFile);
                                ImportFullFileName = importFile;

                                string exportFile = "";
                                item.get("EXPORT_FILE", ref exportFile);
                                ExportFullFileName = exportFile;

                                string templateFile = "";
                                item.get("TEMPLATE_FILE", ref templateFile);
                                ExportTemplateFullFileName = templateFile;

                                item.get("SELECTED_TYPES", ref selectedItems);
                            }

                            // deselect all
                            SelectAll = false;

                            // Auswahl vom Template setzen
                            for (int i = 0; i < selectedItems.Length; i++)
                            {
                                // The stored names are turned back into enum values through
                                // StringToIfcObjectType, so an unknown name checks the Covering
                                // entry.
                                IfcTypeList.Find(k => k.IfcObjType == StringToIfcObjectType(selectedItems[i])).IsChecked = true;
                            }

                            // Checking entries one by one may leave SelectAll out of step, so only
                            // ErrorMessage is refreshed here.
                            NotifyPropertyChanged("ErrorMessage");
                        }
                    );
                }

                return this._UseTemplateCmd;
            }
        }

        public ICommand SaveTemplateCmd
        {
            get
            {
                if (this._SaveTemplateCmd == null)
                {
                    // Saves under the same keys that UseTemplateCmd reads, plus a TYPE marker.
                    // Checked types are stored by their enum names in list order, and these are
                    // exactly the strings StringToIfcObjectType maps back.
                    this._SaveTemplateCmd = new RelayCommand(o =>
                        {
                            DataItem item = new DataItem();
                            item.set("TYPE", "IFC_IMPORT");

                            // die generellen Daten speichern 
                            item.set("IMPORT_FILE", ImportFullFileName);
                            item.set("EXPORT_FILE", ExportFullFileName);
                            item.set("TEMPLATE_FILE", ExportTemplateFullFileName);

                            // die gesetzten Objekttypen speichern
                            List<IfcObjectType> types = IfcTypeList.Where(i => i.IsChecked).Select(i => i.IfcObjType).ToList();
                            string[] selectedItems = new string[types.Count];
                            for (int i = 0; i < types.Count; i++)
                            {
                                selectedItems[i] = types[i].ToString();
                            }
                            item.set("SELECTED_TYPES", selectedItems);

                            // Aufruf des Exports für das konkrete VM 
                            SaveTemplate(item);
                        }
                    );
                }

                return this._SaveTemplateCmd;
            }
        }

        public ICommand DeleteTemplateCmd
        {
            get
            {
                if (this._DeleteTemplateCmd == null)
                {
                    // Calls the delete hook first and then clears the form. Setting
                    // ImportFullFileName to "" fails File.Exists, so no export path is suggested.
                    this._DeleteTemplateCmd = new RelayCommand(o =>
                        {
                            // Aufruf des Templatelöschens für das konkrete VM 
                            DeleteTemplate();

                            // deselect all
                            ImportFullFileName = "";
                            ExportFullFileName = "";
                            ExportTemplateFullFileName = "";
                            SelectAll = false;
                        }
                    );
                }

                return this._DeleteTemplateCmd;
            }
        }


        /// <summary>
        /// Maps the 23 enum names used by SaveTemplateCmd back to values. Matching is
        /// case-sensitive, and any other string, including null, returns Covering.
        /// </summary>
        private static IfcObjectType StringToIfcObjectType(String s)
        {
            switch (s)
            {
                case "Covering":
                    return IfcObjectType.Covering;
                case "Alignment":
                    return IfcObjectType.Alignment;
                case "Roof":
                    return IfcObjectType.Roof;
                case "Slab":
                    return IfcObjectType.Slab;
                case "ElementComponent":
                    return IfcObjectType.ElementComponent;
                case "CurtainWall":
                    return IfcObjectType.CurtainWall;
                case "Window":
                    return IfcObjectType.Window;
                case "Footing":
                    return IfcObjectType.Footing;
                case "BuildingElementProxy":
                    return IfcObjectType.BuildingElementProxy;
                case "Railing":
                    return IfcObjectType.Railing;
                case "Pile":
                    return IfcObjectType.Pile;
                case "Plate":
                    return IfcObjectType.Plate;
                case "Ramp":
                    return IfcObjectType.Ramp;
                case "Space":
                    return IfcObjectType.Space;
                case "Column":
                    return IfcObjectType.Column;
                case "Beam":
                    return IfcObjectType.Beam;
                case "StructuralMember":
                    return IfcObjectType.StructuralMember;
                case "TransportElement":
                    return IfcObjectType.TransportElement;
                case "Stair":
                    return IfcObjectType.Stair;
                case "Door":
                    return IfcObjectType.Door;
                case "Furnishing":
                    return IfcObjectType.Furnishing;
                case "DistributionElement":
                    return IfcObjectType.DistributionElement;
                case "Wall":
                    return IfcObjectType.Wall;
                default:
                    return IfcObjectType.Covering; // der erste
            }
        }


        public bool IsGUIEnabled
        {
            get
            {
                return _IsGUIEnabled;
            }
            set
            {
                if (_IsGUIEnabled != value)
                {
                    _IsGUIEnabled = value;
                    NotifyPropertyChanged("IsGUIEnabled");
                }
            }
        }

        /// <summary>
        /// Passed unchanged to the generator on each apply.
        /// </summary>
        public bool TryCreateSolid { get; set; }

        /// <summary>
        /// Set by OnCancel, cleared at the start of OnApply and polled by the GenerateEntities
        /// loop.
        /// </summary>
        public bool IsCancellationRequested { get; private set; }

        #endregion

        #region Methoden


        /// <summary>
        /// Hook for reader progress: it is wrapped in an IfcProgress delegate and handed to the
        /// reader. It is empty here.
        /// </summary>
        protected virtual void ShowProgress(int percentProgress, object userState)
        {
        }

        /// <summary>
        /// Hook for generator progress. GenerateEntities passes the number of meshes added since
        /// the last call, not a running total.
        /// </summary>
        protected virtual void ShowProgress(int value, int maximum)
        {
        }

        protected virtual void StopProgress()
        {
        }



        /// <summary>
        /// Runs on the calling thread and passes only the checked types. ProgressState is set
        /// first, and this also switches on the surface-data check in CanApply.
        /// </summary>
        private SurfaceData ReadIFC()
        {
            ProgressState = PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_036", "IFC-Datei einlesen"];

            List<IfcObjectType> objTypes = IfcTypeList.Where(o => o.IsChecked).Select(o => o.IfcObjType).ToList();

            SurfaceData result = _IfcReader.ReadObjects(ImportFullFileName, objTypes, new IfcProgress(ShowProgress));

            return result;
        }

        private bool GenerateEntities()
        {
            ProgressState = PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_037", "Objekte generieren"];
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken cancelToken = cts.Token;
            // The generator works on a thread-pool task. It gets the same token that is cancelled
            // from the loop below, and also the surface data read earlier.
            Task t = Task.Run(() => _Generator.GenerateEntities(_SurfaceData, ExportFullFileName, ExportTemplateFullFileName, TryCreateSolid, cancelToken), cancelToken);

            int processedMeshCount = 0;
            while (!t.IsCompleted)
            {
                // Yields to the current dispatcher at Input priority on each pass, so pending
                // input can be handled between polls. This is how OnCancel can set
                // IsCancellationRequested while the loop runs.
                Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.Input);

                if (IsCancellationRequested)
                {
                    // Signals the token and returns false at once, without waiting for the task to
                    // finish.
                    cts.Cancel();
                    StopProgress();
                    return false;
                }

                // Reports only the increase. Example: if the last count was 40 and it is now 55,
                // ShowProgress gets 15 with the maximum, and 55 is remembered.
                int meshCount = _Generator.CurrentMeshCount;
                if (processedMeshCount < meshCount)
                {
                    ShowProgress(meshCount - processedMeshCount, _Generator.MaximumMeshCount);
                    processedMeshCount = meshCount;
                }
            }

            // This line is reached only after the task has completed. An exception in the task is
            // rethrown here, so a faulted run does not report success.
            if (t.IsFaulted)
            {
                StopProgress();
                // GetResult rethrows the task's own exception rather than an AggregateException.
                t.GetAwaiter().GetResult();
            }
            return true;
        }

        #endregion

        #region Überschriebene Methoden

        protected override void OnCancel()
        {
            // The flag is set before the base handling runs, so the polling loop sees it on its
            // next pass.
            IsCancellationRequested = true;

            base.OnCancel();
        }


        /// <summary>
        /// Checks run in a fixed order and the first failure sets the message. Example: an export
        /// name with no directory, such as "out.dwg", gives an empty directory name,
        /// Directory.Exists fails, and the export-directory message is shown.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";
            if (!IsGUIEnabled)
            {
                return false;
            }

            // Importdatei
            if (!File.Exists(ImportFullFileName))
            {
                errorMessage = PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_033", "Import-Datei existiert nicht"];
                return false;
            }

            if (string.IsNullOrWhiteSpace(ExportFullFileName) || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ExportFullFileName)))
            {
                errorMessage = PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_035", "Export-Verzeichnis existiert nicht"];
                return false;
            }

            // Objekttyp
            List<IfcObjectType> objTypes = IfcTypeList.Where(o => o.IsChecked).Select(o => o.IfcObjType).ToList();
            if (objTypes.Count == 0)
            {
                errorMessage = PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_034", "Kein Objekttyp ausgewählt"];
                return false;
            }

            // Objekte im _SurfaceData Feld 
            if (ProgressState != string.Empty) //GUI wurden schon Berührt!
            {
                // Applies only after an import has set ProgressState. An empty read then blocks
                // Apply until RefreshSelectAllStatus clears the state.
                if (_SurfaceData == null || _SurfaceData.Empty)
                {
                    errorMessage = PRIBEREN.ViewModels.Core.Text.DB["ATH_IFC_IMPORT_040", "Selektierten Objekte nicht vorhanden, Import nicht möglich"];
                    return false;
                }
            }

            // Referenzen
            if (_IfcReader == null || _Generator == null)
            {
                return false;
            }

            return true;
        }

        protected override bool OnApply()
        {
            // Without a reader or generator, the import returns false before the GUI is disabled.
            if (_IfcReader == null || _Generator == null)
            {
                return false;
            }

            IsGUIEnabled = false;
            // Cleared before reading, so a cancel from an earlier run does not stop this one.
            IsCancellationRequested = false;

            _SurfaceData = ReadIFC();

            if (_SurfaceData == null || _SurfaceData.Empty)
            {
                // ProgressState is now set, so this refresh makes CanApply report that the
                // selected objects were not found.
                NotifyPropertyChanged("ErrorMessage");
                IsGUIEnabled = true;
                return false;
            }

            bool erg;
            // The finally block enables the GUI again even when generation throws or is cancelled.
            try
            {
                erg = GenerateEntities();
            }
            finally
            {
                IsGUIEnabled = true;
            }
            return erg;
        }

        #endregion
    }
}
