/*
 * Base view model for a dialog that exports bars, panels and whole elements of one elevation to a
 * project in an external system through IPriviTia. The constructor calls Authenticate, loads the
 * project list, collects the visible instances and builds the command set; the user then picks a
 * project, a label, a count and a selection mode. SelectedMode switches between exporting every
 * visible instance and an interactive selection that derived classes drive through the abstract
 * Start, Clear and Stop methods, which also fill SelectedInstances and SelectedElements. CanApply
 * checks for a project, something to export and the Changed flag; OnApply sends the instances and
 * then each element type; OnComplete ends selection and logs out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Model.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PRIBEREN.Model;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Properties;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    /// <summary>
    /// Derived classes own the selection handling and may override Authenticate, IsVisible,
    /// ContainsInvisibleParts and ConfirmInvisibleParts; the base keeps the state, checks input and
    /// makes the export calls.
    /// </summary>
    public abstract class LogiExportVM : CommandVM
    {
        #region Constructor:
        /// <summary>
        /// The elevation whose bars and panels are listed and whose display name is the default
        /// position label; the constructor rejects null, so it is never null afterwards.
        /// </summary>
        protected IElementRef Elevation { get; }

        protected LogiExportVM(IPriviTia logiApi, IElementRef elevation)
        {
            if (elevation == null)
            {
                throw new ArgumentNullException("elevation");
            }
            // Stored before UpdateVisibleInstances and the label assignment below, both of which
            // read it.
            Elevation = elevation;
            if (logiApi == null)
            {
                throw new ArgumentNullException("logiApi");
            }
            _LogiApi = logiApi;
             
            
            // The project list is read in the constructor, so building the dialog already calls
            // the external system, logged in first. The first project is preselected, and the
            // selection stays null when the list is empty, which CanApply rejects.
            Authenticate(_LogiApi, Theme.Light);
            foreach (var item in _LogiApi.GetProjectsList())
            {
                LogiProjectNames.Add(new LogiProjectDataVM(item));
            }
            SelectedProjectName = LogiProjectNames.FirstOrDefault();

            // Written to the field rather than the property, so neither Changed nor a notification
            // is raised here; Changed already starts as true.
            _PositionLabel = Elevation.DisplayName;
            SetLogiCommands();
            // Fills VisibleInstances at once, so CanApply in Visibility mode has something to
            // check right after the dialog opens.
            UpdateVisibleInstances();

            // The element selection controls show only for facade elevations; the property is
            // get-only, so this stays fixed for the dialog's lifetime.
            this.ElementSelectionVisibility = elevation is IFacadeRef
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        

        #endregion Constructor

        #region Private Attributes:
        /// <summary>
        /// Used for the project list, both exports and the logout in OnComplete.
        /// </summary>
        private readonly IPriviTia _LogiApi;
        #endregion Private Attributes:

        #region Public Properties:
        /// <summary>
        /// Projektname
        /// </summary>
        private LogiProjectDataVM _SelectedProjectName;
        /// <summary>
        /// Null when the project list is empty; both export methods read ProjGuid from it, so
        /// CanApply must reject null before OnApply runs.
        /// </summary>
        public LogiProjectDataVM SelectedProjectName
        {
            set
            {
                if (_SelectedProjectName != value)
                {
                    _SelectedProjectName = value;
                    Changed = true;
                    NotifyPropertyChanged("SelectedProjectName");
                }
            }
            get
            {
                return _SelectedProjectName;
            }
        }
        /// <summary>
        /// Starts at 1 and is passed unchanged to the bar and panel export; element exports compute
        /// their own count per element type instead.
        /// </summary>
        private int _PositionCount = 1;        
        public int PositionCount
        {
            set
            {
                if (_PositionCount != value)
                {
                    _PositionCount = value;
                    Changed = true;
                    NotifyPropertyChanged("PositionCount");
                }
            }
            get
            {
                return _PositionCount;
            }
        }

        /// <summary>
        /// Used as the label only for the bar and panel export; each element export uses its
        /// definition's DisplayNameOriginal.
        /// </summary>
        private string _PositionLabel = string.Empty;
        /// <summary>
        /// Positionsbezeichnung
        /// </summary>
        public string PositionLabel
        {
            get
            {
                return _PositionLabel;
            }
            set
            {
                if (_PositionLabel != value)
                {
                    _PositionLabel = value;
                    Changed = true;
                    NotifyPropertyChanged(nameof(PositionLabel));
                }
            }
        }

        /// <summary>
        /// SelectionMode: die Liste der ProjectNames
        /// </summary>
        public ObservableCollection<LogiProjectDataVM> LogiProjectNames { get; private set; } = new ObservableCollection<LogiProjectDataVM>();

        /// <summary>
        /// Verfügbare SelectionModes
        /// </summary>
        public List<LogiExportSelectionMode> SelectionModes { get; } = new List<LogiExportSelectionMode>
        {
            LogiExportSelectionMode.Visibility,
            LogiExportSelectionMode.ObjectSelection
        };

        /// <summary>
        /// Replaced as a whole by UpdateVisibleInstances rather than changed in place, so bindings
        /// learn of it through the property notification.
        /// </summary>
        public IReadOnlyCollection<ContextDependentInstance> VisibleInstances { get; private set; } = new List<ContextDependentInstance>();

        /// <summary>
        /// Filled by derived classes during instance selection; in ObjectSelection mode these are
        /// exported instead of VisibleInstances.
        /// </summary>
        protected IReadOnlyCollection<ContextDependentInstance> SelectedInstances { get; set; } = new List<ContextDependentInstance>();

        /// <summary>
        /// Exported in both modes by ExportElements, grouped by each element's Source.
        /// </summary>
        protected IReadOnlyCollection<IElementRef> SelectedElements { get; set; } = new List<IElementRef>();

        /// <summary>
        /// Ausgewählter SelectionMode
        /// </summary>
        private LogiExportSelectionMode _SelectedMode;

        public LogiExportSelectionMode SelectedMode
        {
            get
            {
                return _SelectedMode;
            }
            set
            {
                if (_SelectedMode != value)
                {
                    _SelectedMode = value;
                    // If the list is empty the list panel keeps the value UpdateVisibleInstances
                    // last set, which is Collapsed for an empty list.
                    if (value == LogiExportSelectionMode.Visibility)
                    {
                        if (VisibleInstances.Any())
                            VisibleInstancesVisbility = Visibility.Visible;
                        InstanceSelectionVisbility = Visibility.Collapsed;
                        StopInstanceSelection();
                    }
                    else
                    {
                        // Any mode other than Visibility hides the list and starts the derived
                        // class's interactive selection at once.
                        VisibleInstancesVisbility = Visibility.Collapsed;
                        InstanceSelectionVisbility = Visibility.Visible;
                        StartInstanceSelection();
                    }

                    // A mode switch counts as a change because the set of instances to export
                    // differs between the modes.
                    Changed = true;
                    NotifyPropertyChanged("SelectedMode");
                }
            }
        }

        /// <summary>
        /// Set when a value of the export changed since the last export (and at the start), so
        /// the same export is not sent twice. Derived classes set it when the selection changes.
        /// </summary>
        protected bool Changed { get; set; } = true;

        /// <summary>
        /// Menge der Commands für LogiKal-Export
        /// </summary>
        public ISet<Tuple<DalreLor.Message, ICommand, object, Icon>> LogiCommands { get; private set; }

        /// <summary>
        /// Command Projektliste aktualisieren
        /// </summary>
        private ICommand _CmdSelectFolder;

        /// <summary>
        /// Each run calls Authenticate again and reloads the projects; the command can always
        /// execute. SelectedProjectName is not touched here and keeps the object chosen earlier.
        /// </summary>
        public ICommand CmdSelectFolder
        {
            get
            {
                if (_CmdSelectFolder == null)
                {
                    // Created on first read and cached, so SetLogiCommands and the view share one
                    // instance.
                    _CmdSelectFolder = new RelayCommand(
                        parameter =>
                        {
                            Authenticate(_LogiApi, Theme.Light);
                            var projectNames = _LogiApi.GetProjectsList();
                            // Cleared and refilled in place so bindings to the
                            // ObservableCollection see the new list without a property
                            // notification.
                            LogiProjectNames.Clear();

                            foreach (var item in projectNames)
                            {
                                LogiProjectNames.Add(new LogiProjectDataVM(item));
                            }
                        },
                        parameter => true );
                }
                return _CmdSelectFolder;
            }
        }

        /// <summary>
        /// Command Teileauswahl starten
        /// </summary>
        private ICommand _CmdSelectInstances;

        /// <summary>
        /// Starts instance picking again without changing SelectedMode.
        /// </summary>
        public ICommand CmdSelectInstances
        {
            get
            {
                if (_CmdSelectInstances == null)
                {
                    _CmdSelectInstances = new RelayCommand(o =>
                    {
                        StartInstanceSelection();
                    });
                }
                return _CmdSelectInstances;
            }
        }

        /// <summary>
        /// Command Teileauswahl leeren
        /// </summary>
        private ICommand _CmdRemoveInstances;

        /// <summary>
        /// Clearing goes to the derived class, which sets SelectedInstances.
        /// </summary>
        public ICommand CmdRemoveInstances
        {
            get
            {
                if (_CmdRemoveInstances == null)
                {
                    _CmdRemoveInstances = new RelayCommand(o =>
                    {
                        ClearInstanceSelection();
                    });
                }
                return _CmdRemoveInstances;
            }
        }

        /// <summary>
        /// Used by the element selection controls, which show only for facade elevations; same lazy
        /// caching as the other commands.
        /// </summary>
        public ICommand CmdSelectElements
        {
            get
            {
                if (_CmdSelectElements == null)
                {
                    _CmdSelectElements = new RelayCommand(o =>
                    {
                        StartElementSelection();
                    });
                }
                return _CmdSelectElements;
            }
        }

        public ICommand CmdRemoveElements
        {
            get
            {
                if (_CmdRemoveElements == null)
                {
                    _CmdRemoveElements = new RelayCommand(o =>
                    {
                        ClearElementSelection();
                    });
                }
                return _CmdRemoveElements;
            }
        }

        /// <summary>
        /// Kann bzw wie kann die Applicaion das Logon syncronisieren
        /// </summary>
        /// <param name="logiApi"></param>
        /// <param name="theme"></param>
        /// <returns></returns>
        protected virtual bool Authenticate(IPriviTia logiApi, Theme theme) { return false; }
        #endregion Public Properties:

        #region Private Methodes:
        private ICommand _CmdSelectElements;
        private ICommand _CmdRemoveElements;

        /// <summary>
        /// Commands für LogiKal-Export setzen
        /// </summary>
        private void SetLogiCommands()
        {
            //Command Set Project
            var cmbA = new DalreLor.Message("PLT_LogikalExport_001", "Projektliste aktualisieren...");

            // Holds one entry: the message key with its default text, the command, a null command
            // parameter and the icon.
            LogiCommands = new HashSet<Tuple<DalreLor.Message, ICommand, object, Icon>>
            {
                new Tuple<DalreLor.Message, ICommand, object,  Icon>(cmbA, CmdSelectFolder, null, Resources.OpenFolder),
            };
            NotifyPropertyChanged("LogiCommands");
        }

        /// <summary>
        /// Keeps bars whose definition data source is "LogiKal" and all panels, both filtered by
        /// IsVisible, and wraps each with the elevation as context. Example: 3 bars of which 1 is
        /// from LogiKal and 2 panels give 3 instances with the base IsVisible.
        /// </summary>
        protected void UpdateVisibleInstances()
        {
            var instanceList = new List<ContextDependentInstance>();

            var bars = Elevation.Bars;
            foreach (var bar in bars)
            {
                if (bar.Definition.DataSource != "LogiKal" || !IsVisible(Elevation, bar))
                {
                    continue;
                }
                var barInstance = ContextDependentInstance.Create(bar, Elevation);
                instanceList.Add(barInstance);
            }

            var panels = Elevation.Panels;
            foreach (var panel in panels)
            {
                if (!IsVisible(Elevation, panel))
                {
                    continue;
                }
                var panelInstance = ContextDependentInstance.Create(panel, Elevation);
                instanceList.Add(panelInstance);
            }

            VisibleInstances = instanceList;
            // Visible exactly when at least one instance was found; derived classes can call this
            // again after visibility changes.
            VisibleInstancesVisbility = VisibleInstances.Any() ? Visibility.Visible : Visibility.Collapsed;

            NotifyPropertyChanged(nameof(VisibleInstances));
        }

        /// <summary>
        /// The base treats every instance as visible; derived classes narrow the list.
        /// </summary>
        protected virtual bool IsVisible(IElementRef elementRef, IInstanceRef instanceRef)
        {
            return true;
        }

        private void ExportBarsAndPanels()
        {
            IEnumerable<IInstanceRef> selectedInstanceRefs;

            // The mode picks the source; an empty source returns without calling the external
            // system, while ExportElements in OnApply still runs.
            if (SelectedMode == LogiExportSelectionMode.Visibility)
            {
                if (!VisibleInstances.Any())
                {
                    return;
                }
                selectedInstanceRefs = VisibleInstances.Select(instance => instance.Reference);
            }
            else
            {
                if (!SelectedInstances.Any())
                {
                    return;
                }
                selectedInstanceRefs = SelectedInstances.Select(instance => instance.Reference);
            }

            // Split by interface type; a reference that is neither IBar nor IPanel is dropped from
            // the export.
            var selectedBars = selectedInstanceRefs.OfType<IBar>().ToList();
            var selectedPanels = selectedInstanceRefs.OfType<IPanel>().ToList();

            // One call for all bars and panels together, with Guid.Empty as the second identifier
            // and the user's label and count.
            _LogiApi.ExportGroupProfile(selectedBars, selectedPanels, SelectedProjectName.ProjGuid, Guid.Empty, PositionLabel, PositionCount);
        }

        private void ExportElements()
        {
            if (!SelectedElements.Any())
            {
                return;
            }

            // Each distinct definition is exported once, with the number of selected elements
            // sharing it as count. Example: 5 selected elements, 3 on definition A and 2 on B,
            // give two calls with counts 3 and 2.
            var elementTypes = SelectedElements.Select(item => item.Source).Distinct();

            foreach (var definition in elementTypes)
            {
                // Bars and panels come from the definition, not the elevation, so IsVisible does
                // not filter them; this is why OnApply asks when ContainsInvisibleParts is true.
                var bars = definition.Bars.ToList();                
                var panels = definition.Panels.ToList();
                var elementLabel = definition.DisplayNameOriginal;
                var positionCount = SelectedElements.Where(item => item.Source.Equals(definition)).Count();

                _LogiApi.ExportGroupProfile(bars, panels, SelectedProjectName.ProjGuid, Guid.Empty, elementLabel, positionCount);
            }
        }

        /// <summary>
        /// Checks in order: interface, project, something to export for the mode (selected elements
        /// count in both modes), then Changed. After a successful apply Changed is false, so this
        /// returns false with an empty message until a value changes.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";
            if (_LogiApi == null)
            {
                errorMessage = Core.Text.DB["PLT_LogikalExport_002", "Logikal-Interface ist nicht vorhanden."];
                return false;
            }
            if (this.SelectedProjectName == null)
            {
                errorMessage = Core.Text.DB["PLT_LogikalExport_019", "Kein Projekt ausgewählt."];
                return false;
            }
            if (this.SelectedMode == LogiExportSelectionMode.Visibility)
            {
                if (!VisibleInstances.Any() && !SelectedElements.Any())
                {
                    errorMessage = Core.Text.DB["PLT_LogikalExport_027", "Kein Objekt vorhanden."];
                    return false;
                }
                
            }
            else if (this.SelectedMode == LogiExportSelectionMode.ObjectSelection)
            {
                if (!SelectedInstances.Any() && !SelectedElements.Any())
                {
                    errorMessage = Core.Text.DB["PLT_LogikalExport_027", "Kein Objekt vorhanden."];
                    return false;
                }
            }
            if (Changed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The question comes first, so declining exports nothing and leaves Changed true.
        /// </summary>
        protected override bool OnApply()
        {
            if (ContainsInvisibleParts(SelectedElements) && !ConfirmInvisibleParts(_VisibilityMessage))
            {
                return false;
            }

            // Bars and panels go before elements; each method returns early on its own empty
            // input.
            ExportBarsAndPanels();
            ExportElements();
            // Reset only after both exports return; an exception leaves Changed true so the export
            // can be tried again.
            Changed = false;

            return true;
        }

        /// <summary>
        /// Selection ends before the logout so no selection still runs against a closed session.
        /// </summary>
        protected override void OnComplete()
        {
            base.OnComplete();
            StopSelection();
            _LogiApi.LogOut();
        }
        #endregion Private Methodes:

        #region Settings
        /// <summary>
        /// Bereit danach lesbares Property obwohl sich _Selectedmode nicht ändert    
        /// </summary>
        public Visibility InstanceSelectionVisbility
        {
            get
            {
                return _InstanceSelectionVisbility;
            }
            set
            {
                if (_InstanceSelectionVisbility != value)
                {
                    _InstanceSelectionVisbility = value;
                    NotifyPropertyChanged(nameof(InstanceSelectionVisbility));
                }
            }
        }

        /// <summary>
        /// Set once in the constructor from the elevation type.
        /// </summary>
        public Visibility ElementSelectionVisibility { get; } = Visibility.Collapsed;

        /// <summary>
        /// Bereit danach lesbares Property obwohl sich _Selectedmode nicht ändert    
        /// </summary>
        public Visibility VisibleInstancesVisbility
        {
            get
            {
                return _VisibleInstancesVisbility;
            }
            set
            {
                if (_VisibleInstancesVisbility != value)
                {
                    _VisibleInstancesVisbility = value;
                    NotifyPropertyChanged(nameof(VisibleInstancesVisbility));
                }
            }
        }

        /// <summary>
        /// Called from the SelectedMode setter and from CmdSelectInstances, so it may run more than
        /// once.
        /// </summary>
        protected abstract void StartInstanceSelection();

        protected abstract void ClearInstanceSelection();

        protected abstract void StopInstanceSelection();

        protected abstract void StartElementSelection();

        protected abstract void ClearElementSelection();

        protected abstract void StopElementSelection();

        /// <summary>
        /// Called only from OnComplete, before the logout.
        /// </summary>
        protected abstract void StopSelection();
        #endregion
        
        #region Data
        private Visibility _InstanceSelectionVisbility = Visibility.Collapsed;

        private Visibility _VisibleInstancesVisbility = Visibility.Collapsed;

        /// <summary>
        /// Computed on each read; the base never raises a change notification for this property or
        /// ElementsText.
        /// </summary>
        public string InstancesText
        {
            get
            {
                if (!SelectedInstances.Any())
                {
                    return Core.Text.DB["PLT_LogikalExport_023", "Keine Teile ausgewählt"];
                }
                return string.Format(Core.Text.DB["PLT_LogikalExport_024", "{0} Teile ausgewählt"], SelectedInstances.Count);
            }
        }
        public string ElementsText
        {
            get
            {
                if (!SelectedElements.Any())
                {
                    return Core.Text.DB["PLT_DetachFromSurfaceVM_001", "Keine Elemente ausgewählt"];
                }
                return string.Format(Core.Text.DB["PLT_LogikalExport_025", "{0} Elemente ausgewählt"], SelectedElements.Count);
            }
        }

        /// <summary>
        /// The text is looked up once per instance, when the field initializer runs before the
        /// constructor body.
        /// </summary>
        private readonly string _VisibilityMessage =
            Core.Text.DB["PLT_LogikalExport_028", "Logikal Export unterstützt keine Sichtbarkeiten innerhalb von Elementen. Möchten Sie fortfahren und dabei die Elemente vollständig übertragen?"];

        /// <summary>
        /// The base returns false, so OnApply asks nothing and exports at once.
        /// </summary>
        protected virtual bool ContainsInvisibleParts(IEnumerable<IElementRef> elements)
        {
            return false;
        }

        /// <summary>
        /// Asks whether the elements go whole although they hide parts; the base asks with a
        /// message box, derived classes may show their own warning.
        /// </summary>
        protected virtual bool ConfirmInvisibleParts(string message)
        {
            // Only an explicit No cancels; any other result of the box counts as consent.
            return MessageBox(message, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.No;
        }

        #endregion
    }
}
