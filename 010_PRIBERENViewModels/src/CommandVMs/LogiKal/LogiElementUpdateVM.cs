/*
 * Shows, for the definition elements attached to the current object, whether each is up to date,
 * out of date or deleted compared with the external side reached through _LogiKal, and lets the
 * user update or remove them one by one or all at once on apply. The constructor logs in, loads
 * the project list, adds a sentinel "deleted projects" entry when some definitions point at
 * projects that are no longer listed, and then selects a starting project. Setting SelectedProject
 * rebuilds SelectedLogiKalDefinitions as rows of LogiKalDefinitionVM. Each row calls back into
 * UpdateElevation or RemoveElevation, and both of those rebuild the rows afterwards. OnComplete
 * logs out again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    public class LogiElementUpdateVM : CommandVM
    {
        /// <summary>
        /// Supplies the project list, the version GUIDs, the elevation updates and the login state
        /// that the rest of the class relies on.
        /// </summary>
        private readonly IPriviTia _LogiKal;
        private readonly BarDefLibrary _LogiKalLibrary;

        private ProjectData _SelectedProject;
        private string _SelectedOrderNumber;
        /// <summary>
        /// Sentinel pseudo-project with an empty GUID and localized display text. It collects
        /// definitions whose project is missing from Projects, is recognised by reference in
        /// GetLogiKalDefinitions, and is taken out of Projects once no such definitions remain.
        /// </summary>
        private readonly ProjectData _DeletedProjects = new ProjectData(Text.DB["PLT_LogiElementUpdate_007", "<Gelöschte Projekte>"], string.Empty, string.Empty, System.Guid.Empty);

        public IList<ProjectData> Projects { get; set; } = new List<ProjectData>();

        private IList<LogiKalDefinitionVM> _SelectedLogiKalDefinitions = new List<LogiKalDefinitionVM>();

        public LogiElementUpdateVM(IPriviTia logiKal, IElementRef currentObject, BarDefLibrary logiKalLibrary)
        {
            _LogiKal = logiKal;
            _LogiKalLibrary = logiKalLibrary;

            // Login must run before GetProjectsList so that the project list is read from a
            // logged-in connection.
            Login(logiKal);

            CurrentObject = currentObject;

            Projects = logiKal.GetProjectsList();

            // This check runs before the sentinel is inserted, so it compares definitions only
            // against the real projects just loaded.
            if (GetDeletedLogikalDefinitions().Any())
            {
                Projects.Insert(0, _DeletedProjects);
            }

            // Assigning through the property, not the field, makes the setter load the rows and
            // raise the change notifications.
            SelectedProject = GetFirstProject();
        }

        protected IElementRef CurrentObject { get; }

        public ProjectData SelectedProject
        {
            get
            {
                return _SelectedProject;
            }
            set
            {
                // Compares by reference, so assigning the already selected project does not
                // rebuild the rows. A null value only clears the selection and leaves the order
                // number and the rows as they were.
                if (_SelectedProject != value)
                {
                    _SelectedProject = value;

                    if (value != null)
                    {
                        SelectedOrderNumber = value.OrderNumber;

                        SelectedLogiKalDefinitions = GetLogiKalDefinitions(value);
                    }

                    NotifyPropertyChanged(nameof(SelectedProject));
                }
            }
        }

        public string SelectedOrderNumber
        {
            get
            {
                return _SelectedOrderNumber;
            }
            set
            {
                if (_SelectedOrderNumber != value)
                {
                    _SelectedOrderNumber = value;
                    NotifyPropertyChanged(nameof(SelectedOrderNumber));
                }
            }
        }

        public IList<LogiKalDefinitionVM> SelectedLogiKalDefinitions
        {
            get
            {
                return _SelectedLogiKalDefinitions;
            }
            set
            {
                if (_SelectedLogiKalDefinitions != value)
                {
                    _SelectedLogiKalDefinitions = value;
                    NotifyPropertyChanged(nameof(SelectedLogiKalDefinitions));
                    // DefinitionsVisibility is computed from this list, so bound views must be
                    // told it may have changed too.
                    NotifyPropertyChanged(nameof(DefinitionsVisibility));
                }
            }
        }

        public Visibility DefinitionsVisibility
        {
            get
            {
                // An empty row list hides the definitions area entirely.
                if (!SelectedLogiKalDefinitions.Any())
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns without logging in when there is no connection, when the version is not
        /// compatible, or when a session already exists. The splash hooks are empty here and exist
        /// for derived classes to override.
        /// </summary>
        private void Login(IPriviTia logiKal)
        {
            if (logiKal == null)
            {
                return;
            }

            if (!logiKal.IsCompatibleLogiKalVersion)
            {
                return;
            }

            if (logiKal.IsLoggedIn)
            {
                return;
            }
            ShowSplashScreen();
            logiKal.LogIn();
            HideSplashScreen();
        }

        /// <summary>
        /// Only ends a session that is actually open, so calling it twice is harmless.
        /// </summary>
        private void Logout(IPriviTia logiKal)
        {
            if (logiKal == null)
            {
                return;
            }

            if (!logiKal.IsLoggedIn)
            {
                return;
            }

            logiKal.LogOut();
        }
        /// <summary>
        /// Picks the starting project in priority order: the sentinel if present, so deleted
        /// definitions are shown first; otherwise the project of the first definition; otherwise
        /// the first listed project. For example, with definitions on P2 then P1 and no sentinel,
        /// P2 is chosen. It can return null when Projects is empty.
        /// </summary>
        private ProjectData GetFirstProject()
        {
            var logikalDefinition = CurrentObject.GetLogiKalDefinitions().FirstOrDefault();

            if (Projects.Contains(_DeletedProjects))
            {
                return _DeletedProjects;
            }

            if (logikalDefinition?.ExternalData is LogiElementDefinitionData data)
            {
                return Projects.FirstOrDefault(project => project.ProjGuid == data.ProjectID.Value);
            }
            return Projects.FirstOrDefault();
        }
        protected virtual void ShowSplashScreen()
        {
        }

        protected virtual void HideSplashScreen()
        {
        }

        /// <summary>
        /// Keeps only definitions whose ProjectID matches the given project and classifies each
        /// one. The sentinel is routed to the deleted-definition builder instead.
        /// </summary>
        private IList<LogiKalDefinitionVM> GetLogiKalDefinitions(ProjectData project)
        {
            if (project == null)
            {
                return new List<LogiKalDefinitionVM>();
            }

            if (project == _DeletedProjects)
            {
                return GetDeletedLogikalDefinitions();
            }

            var definitions = CurrentObject.GetLogiKalDefinitions();

            var items = new List<LogiKalDefinitionVM>();

            foreach (var definition in definitions)
            {
                LogiKalDefinitionVM logiKalDefinition = GetLogiKalDefinition(definition, project);

                if (logiKalDefinition != null)
                {
                    items.Add(logiKalDefinition);
                }
            }

            return items;
        }
        /// <summary>
        /// Builds Deleted rows for definitions whose ProjectID matches no entry in Projects.
        /// Elements without LogiElementDefinitionData are ignored.
        /// </summary>
        private IList<LogiKalDefinitionVM> GetDeletedLogikalDefinitions()
        {
            var definitions = CurrentObject.GetLogiKalDefinitions();

            var items = new List<LogiKalDefinitionVM>();

            foreach (var definition in definitions)
            {
                if (definition.ExternalData is LogiElementDefinitionData data)
                {
                    if (!Projects.Any(project => project.ProjGuid == data.ProjectID.Value))
                    {
                        LogiKalDefinitionVM logiKalDefinition = new LogiKalDefinitionVM(definition, data.Position, data.Amount, data.LastChangedDate, LogiKalDefinitionState.Deleted, UpdateElevation, RemoveElevation);

                        items.Add(logiKalDefinition);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Returns null for elements without definition data or belonging to another project. A row
        /// is Deleted when either the element Id or the remote version GUID is empty, and OutOfDate
        /// when the local VersionId is missing or differs. For example, remote A against local B
        /// gives OutOfDate, and remote A against local A gives UpToDate.
        /// </summary>
        private LogiKalDefinitionVM GetLogiKalDefinition(IElement element, ProjectData project)
        {
            var definitionData = element.ExternalData as LogiElementDefinitionData;

            if (definitionData == null)
            {
                return null;
            }

            if (project.ProjGuid != definitionData.ProjectID.Value)
            {
                return null;
            }

            var versionsGuid = _LogiKal.GetElevationVersionGUID(project.ProjGuid, element.Id.Value);

            var state = LogiKalDefinitionState.UpToDate;

            if (element.Id.Value == System.Guid.Empty || versionsGuid == System.Guid.Empty)
            {
                state = LogiKalDefinitionState.Deleted;
            }
            else if (element.VersionId == null || versionsGuid != element.VersionId.Value)
            {
                state = LogiKalDefinitionState.OutOfDate;
            }

            // The definition's Position is what the row shows as its DisplayName.
            var logiKalDefinition = new LogiKalDefinitionVM(element, definitionData.Position, definitionData.Amount, definitionData.LastChangedDate, state, UpdateElevation, RemoveElevation);

            return logiKalDefinition;
        }

        /// <summary>
        /// The source is saved only when the update reports a change, but the rows are always
        /// rebuilt so that states reflect the result.
        /// </summary>
        protected virtual void UpdateElevation(IElement definition)
        {
            if (UpdateFromLogiKal(definition))
            {
                CurrentObject.Source.Update();
            }

            SelectedLogiKalDefinitions = GetLogiKalDefinitions(SelectedProject);
        }

        /// <summary>
        /// Updates the element from LogiKal as LogiElementImport imports it: matched to the parts of
        /// the LogiKal library, which takes its new ones.
        /// </summary>
        private bool UpdateFromLogiKal(IElement element)
        {
            bool updated = _LogiKal.UpdateElevation(element, _LogiKalLibrary.GetAllParts());
            // Parts are added to the library whether or not the update reported a change.
            LogiElementImportVM.AddPartsToLibrary(_LogiKalLibrary, element);
            return updated;
        }

        /// <summary>
        /// Rebuilding afterwards matters because the removed element's row would otherwise stay
        /// listed with its stale Deleted state.
        /// </summary>
        protected virtual void RemoveElevation(LogiKalDefinitionVM logiKalDefinitionVM)
        {
            RemoveInstance(logiKalDefinitionVM);

            SelectedLogiKalDefinitions = GetLogiKalDefinitions(SelectedProject);
        }

        private void RemoveInstance(LogiKalDefinitionVM logiKalDefinitionVM)
        {
            var title = $"{logiKalDefinitionVM.DisplayName}{System.Environment.NewLine}{System.Environment.NewLine}{Text.DB["PLT_LogiElementUpdate_005", "Soll dieses Element gelöscht werden?"]}";

            // Any answer other than No goes on to delete the instances.
            if(MessageBox(title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // Collects every instance whose Source is this definition's element. ToList
            // materialises the matches before removal, because removing from the collection while
            // it is being enumerated would break the enumeration.
            var instances = CurrentObject.Source.GetInstances().Where(item => item.Source.Equals(logiKalDefinitionVM.LogiKalElement)).Distinct().ToList();

            foreach (var instance in instances)
            {
                CurrentObject.Source.Remove(instance);
            }

            // Once no deleted definitions remain, the sentinel is dropped. Projects is replaced by
            // a new list instance and announced explicitly, since its auto-property raises no
            // notification itself, and the selection is then moved to a real project.
            if (!GetDeletedLogikalDefinitions().Any())
            {
                Projects.Remove(_DeletedProjects);
                Projects = Projects.ToList();
                NotifyPropertyChanged(nameof(Projects));
                SelectedProject = GetFirstProject();
            }
        }

        protected override bool CanApply(out string errorMessage)
        {
            // Apply is refused when there are no rows, or when every row is already UpToDate.
            if (!SelectedLogiKalDefinitions.Any() || SelectedLogiKalDefinitions.All(item => item.State == LogiKalDefinitionState.UpToDate))
            {
                errorMessage = Text.DB["PLT_LogiElementUpdate_006", "Keine Elemente zum Updaten im ausgewählten Projekt."];
                return false;
            }

            return base.CanApply(out errorMessage);
        }

        protected override bool OnApply()
        {
            bool save = false;

            // foreach keeps enumerating the list it started with, even though RemoveInstance may
            // reassign SelectedLogiKalDefinitions through a new selection. Each Deleted row asks
            // for its own confirmation.
            foreach (var item in SelectedLogiKalDefinitions)
            {
                switch (item.State)
                {
                    case LogiKalDefinitionState.OutOfDate:
                        {
                            UpdateFromLogiKal(item.LogiKalElement);

                            save = true;
                        }
                        break;
                    case LogiKalDefinitionState.Deleted:
                        {
                            RemoveInstance(item);

                            save = true;
                        }
                        break;
                }
            }

            // Unlike UpdateElevation, the source is saved once after the loop instead of per item,
            // and apply always reports success.
            SelectedLogiKalDefinitions = GetLogiKalDefinitions(SelectedProject);

            if (save)
            {
                CurrentObject.Source.Update();
            }

            return true;
        }

        protected override void OnComplete()
        {
            base.OnComplete();

            // The session is closed after the base completion logic has run.
            Logout(_LogiKal);
        }

        /// <summary>
        /// Immutable snapshot of one definition row. Its state never changes, so the parent
        /// refreshes it by building new rows rather than editing this one.
        /// </summary>
        public class LogiKalDefinitionVM : BaseVM
        {
            /// <summary>
            /// Callbacks into the owning view model, which are invoked only after the state check
            /// in the command.
            /// </summary>
            private readonly System.Action<IElement> _UpdateElevation;
            private readonly System.Action<LogiKalDefinitionVM> _RemoveElevation;

            private ICommand _CmdUpdateDefinition;

            public LogiKalDefinitionVM(IElement logiKalElement, string displayName, int amount, System.DateTime lastChangedDate, LogiKalDefinitionState state, 
                System.Action<IElement> updateElevation, System.Action<LogiKalDefinitionVM> removeElevation)
            {
                LogiKalElement = logiKalElement;

                DisplayName = displayName;

                Amount = amount;

                LastChangedDate = lastChangedDate;

                State = state;

                _UpdateElevation = updateElevation;
                _RemoveElevation = removeElevation;
            }

            public IElement LogiKalElement { get; }

            public string DisplayName { get; }

            public int Amount { get; }

            public System.DateTime LastChangedDate { get; }

            public LogiKalDefinitionState State { get; }

            public bool IsUpdateEnabled
            {
                get
                {
                    // Both OutOfDate and Deleted rows offer an action.
                    return State != LogiKalDefinitionState.UpToDate;
                }
            }

            public ICommand CmdUpdateDefinition
            {
                get
                {
                    // The command is created once, on first access, and then reused.
                    if (_CmdUpdateDefinition == null)
                    {
                        _CmdUpdateDefinition = new RelayCommand(o =>
                        {
                            switch (State)
                            {
                                // An UpToDate row does nothing, even if the command is executed.
                                case LogiKalDefinitionState.UpToDate:
                                    {
                                        return;
                                    }
                                case LogiKalDefinitionState.OutOfDate:
                                    {
                                        // The callbacks are null-checked, so a row built without
                                        // them simply does nothing.
                                        _UpdateElevation?.Invoke(LogiKalElement);
                                    }
                                    break;
                                case LogiKalDefinitionState.Deleted:
                                    {
                                        _RemoveElevation?.Invoke(this);
                                    }
                                    break;
                            }
                        });
                    }
                    return _CmdUpdateDefinition;
                }
            }
        }
    }
}
