// Stand-in for the window-construction program's client API: the service proxy, started from the program's starter, and the login scope.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Client.Ui;

namespace Ofcas.Lk.Api.Client.Local
{
    internal class ServiceProxyUiResult : Result, IServiceProxyUiResult
    {
        internal ServiceProxyUiResult(OperationCode operationCode, IServiceProxyUi serviceProxyUi) : base(operationCode)
        {
            ServiceProxyUi = serviceProxyUi;
        }

        public IServiceProxyUi ServiceProxyUi { get; }
    }

    internal class ServiceProxyUi : IServiceProxyUi
    {
        private readonly string _LauncherPath;
        private LogiKalData _Data;
        private bool _IsDisposed;

        internal ServiceProxyUi(string launcherPath)
        {
            _LauncherPath = launcherPath;
        }

        /// <summary>
        /// Reads the data folder; throws when the proxy is disposed or the folder holds no data.
        /// </summary>
        public void Start()
        {
            if (_IsDisposed)
                throw new ObjectDisposedException(nameof(ServiceProxyUi));
            _Data = new LogiKalData(Path.GetDirectoryName(Path.GetFullPath(_LauncherPath)));
        }

        public void Stop()
        {
            _Data = null;
        }

        public IProgramInformationResult GetProgramInformation()
        {
            return Result.Of(_Data != null);
        }

        public ICoreObjectResult<ILoginScopeUi> Login(IDictionary<string, object> loginParameters)
        {
            if (_Data == null)
                return new CoreObjectResult<ILoginScopeUi>(null, OperationCode.FailedWithException);

            object programMode;
            if (loginParameters == null || !loginParameters.TryGetValue("PROGRAM_MODE", out programMode) || string.IsNullOrEmpty(programMode as string))
                return new CoreObjectResult<ILoginScopeUi>(null);

            object eventSynchronization;
            bool enableEvents = loginParameters.TryGetValue("ENABLE_EVENT_SYNCHRONIZATION", out eventSynchronization) && eventSynchronization is bool && (bool)eventSynchronization;
            return new CoreObjectResult<ILoginScopeUi>(new LoginScopeUi(_Data, enableEvents));
        }

        public void Dispose()
        {
            Stop();
            _IsDisposed = true;
        }
    }

    internal class RunnableProgram : IRunnableProgram
    {
        internal RunnableProgram(int id, string file)
        {
            Id = id;
            File = file;
        }

        public int Id { get; }

        internal string File { get; }
    }

    internal class RunnableProgramsResult : Result, IRunnableProgramsResult
    {
        internal RunnableProgramsResult(OperationCode operationCode, IList<IRunnableProgram> programs) : base(operationCode)
        {
            LoginRunnablePrograms = programs.ToList().AsReadOnly();
        }

        public IReadOnlyList<IRunnableProgram> LoginRunnablePrograms { get; }
    }

    /// <summary>
    /// What a login sees; after Logout every call fails and the phases' synchronisation
    /// containers are disposed.
    /// </summary>
    internal class LoginScopeUi : ILoginScopeUi
    {
        private readonly bool _EnableEvents;
        private readonly Dictionary<PhaseData, SynchronizationContainer> _Containers = new Dictionary<PhaseData, SynchronizationContainer>();

        internal LoginScopeUi(LogiKalData data, bool enableEvents)
        {
            Data = data;
            _EnableEvents = enableEvents;
            IsLoggedIn = true;
        }

        internal LogiKalData Data { get; }

        internal bool IsLoggedIn { get; private set; }

        public void Logout()
        {
            IsLoggedIn = false;
            foreach (var container in _Containers.Values)
                container.Dispose();
            _Containers.Clear();
        }

        internal SynchronizationContainer ContainerOf(PhaseData phase)
        {
            SynchronizationContainer container;
            if (!_Containers.TryGetValue(phase, out container))
            {
                container = new SynchronizationContainer(_EnableEvents);
                if (!IsLoggedIn)
                    container.Dispose();
                else
                    _Containers.Add(phase, container);
            }
            return container;
        }

        /// <summary>
        /// The object of the first item that matches; a failed result when none does or after Logout.
        /// </summary>
        internal CoreObjectResult<TUi> Find<TData, TUi>(IEnumerable<TData> items, Func<TData, bool> match, Func<TData, TUi> make)
            where TData : class where TUi : class, ICoreObject
        {
            var item = IsLoggedIn ? items.FirstOrDefault(match) : null;
            return new CoreObjectResult<TUi>(item != null ? make(item) : null);
        }

        /// <summary>
        /// Writes the data back and tells the elevation's phase.
        /// </summary>
        internal void Changed(ElevationData elevation, SynchronizedAction action)
        {
            Data.Save();
            ContainerOf(elevation.Phase).Add(action, elevation);
        }

        public IList<IProjectCenterInfo> ProjectCenterInfos
        {
            get { return Data.ProjectCenters.Cast<IProjectCenterInfo>().ToList().AsReadOnly(); }
        }

        public ICoreObjectResult<IProjectCenterUi> GetProjectCenter(IProjectCenterInfo projectCenterInfo)
        {
            return Find(Data.AllProjectCenters(), c => c == projectCenterInfo, c => new ProjectCenterUi(this, c));
        }

        public ICoreObjectHierarchyResult<IProjectUi> GetProjectByGuid(Guid projectGuid)
        {
            return Find(Data.AllProjects(), p => p.Guid == projectGuid, p => new ProjectUi(this, p));
        }

        public ICoreObjectResult<IElevationUi> SelectElevation()
        {
            return Find(Data.AllElevations(), e => e.IsSelected && !e.IsInRecycleBin, e => new ElevationUi(this, e));
        }

        /// <summary>
        /// The programs are the files programs/&lt;id&gt;.xml of the data folder.
        /// </summary>
        public IRunnableProgramsResult GetRunnablePrograms()
        {
            var programs = new List<IRunnableProgram>();
            string folder = Data.PathOf("programs");
            if (IsLoggedIn && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
                {
                    int id;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                        programs.Add(new RunnableProgram(id, file));
                }
            }
            return new RunnableProgramsResult(IsLoggedIn ? OperationCode.Success : OperationCode.Error, programs);
        }

        /// <summary>
        /// Runs the program: it writes its result to LOGIN_SCOPE_PROGRAM_FILE_NAME.
        /// </summary>
        public ISynchronizedOperationResult BeginShow(IRunnableProgram program, IDictionary<string, object> options)
        {
            object target;
            var runnable = program as RunnableProgram;
            if (!IsLoggedIn || runnable == null || options == null ||
                !options.TryGetValue("LOGIN_SCOPE_PROGRAM_FILE_NAME", out target) || string.IsNullOrEmpty(target as string))
            {
                return new SynchronizedOperationResult(null);
            }

            File.Copy(runnable.File, (string)target, true);
            return new SynchronizedOperationResult(new ProgramRun());
        }

        private class ProgramRun : ISynchronizedOperation
        {
        }
    }
}
