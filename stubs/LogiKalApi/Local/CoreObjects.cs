// Stand-in for the window-construction program's client API: project centres, projects, phases and elevations as the client sees them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Client.Ui;
using Ofcas.Lk.Api.Shared;

namespace Ofcas.Lk.Api.Client.Local
{
    internal class ProjectCenterUi : IProjectCenterUi, IProjectCenterContainerUi
    {
        private readonly LoginScopeUi _Scope;
        private readonly ProjectCenterData _Center;

        internal ProjectCenterUi(LoginScopeUi scope, ProjectCenterData center)
        {
            _Scope = scope;
            _Center = center;
        }

        public IProjectCenterInfo Info
        {
            get { return _Center; }
        }

        IList<IBaseProjectInfo> IProjectCenterUi.ChildrenInfos
        {
            get { return _Center.Projects.Cast<IBaseProjectInfo>().ToList().AsReadOnly(); }
        }

        public ICoreObjectResult<IProjectUi> GetChild(IBaseProjectInfo projectInfo)
        {
            return _Scope.Find(_Center.Projects, p => p == projectInfo, p => new ProjectUi(_Scope, p));
        }

        public IProjectCenterContainerUi ProjectCenterContainer
        {
            get { return this; }
        }

        IList<IProjectCenterInfo> IProjectCenterContainerUi.ChildrenInfos
        {
            get { return _Center.Children.Cast<IProjectCenterInfo>().ToList().AsReadOnly(); }
        }

        public ICoreObjectResult<IProjectCenterUi> GetChild(IProjectCenterInfo projectCenterInfo)
        {
            return _Scope.Find(_Center.Children, c => c == projectCenterInfo, c => new ProjectCenterUi(_Scope, c));
        }
    }

    internal class ProjectUi : IProjectUi
    {
        private readonly LoginScopeUi _Scope;
        private readonly ProjectData _Project;

        internal ProjectUi(LoginScopeUi scope, ProjectData project)
        {
            _Scope = scope;
            _Project = project;
        }

        public IBaseProjectInfo Info
        {
            get { return _Project; }
        }

        public IList<IPhaseInfo> ChildrenInfos
        {
            get { return _Project.Phases.Cast<IPhaseInfo>().ToList().AsReadOnly(); }
        }

        public ICoreObjectResult<IPhaseUi> GetChild(IPhaseInfo phaseInfo)
        {
            return _Scope.Find(_Project.Phases, p => p == phaseInfo, p => new PhaseUi(_Scope, p));
        }

        public ICoreObjectsResult<IPhaseUi> GetChildren()
        {
            return new CoreObjectsResult<IPhaseUi>(_Scope.IsLoggedIn, _Scope.IsLoggedIn ? _Project.Phases.Select(p => new PhaseUi(_Scope, p)) : Enumerable.Empty<PhaseUi>());
        }

        public IOperationInfo CanGetNextPositionNumber()
        {
            return Result.Of(_Scope.IsLoggedIn);
        }

        /// <summary>
        /// One past the highest numeric position (elevation name) in the project, 1 for none.
        /// </summary>
        public IValueResult<string> GetNextPositionNumber()
        {
            if (!_Scope.IsLoggedIn)
                return new ValueResult<string>(OperationCode.Error, null);
            return new ValueResult<string>(OperationCode.Success, NextPositionNumber(_Project));
        }

        internal static string NextPositionNumber(ProjectData project)
        {
            int last = 0;
            foreach (var elevation in project.Phases.SelectMany(p => p.Elevations))
            {
                int position;
                if (int.TryParse(elevation.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out position) && position > last)
                    last = position;
            }
            return (last + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    internal class PhaseUi : IPhaseUi
    {
        private readonly LoginScopeUi _Scope;
        private readonly PhaseData _Phase;

        internal PhaseUi(LoginScopeUi scope, PhaseData phase)
        {
            _Scope = scope;
            _Phase = phase;
        }

        public IPhaseInfo Info
        {
            get { return _Phase; }
        }

        public IProjectUi Parent
        {
            get { return new ProjectUi(_Scope, _Phase.Project); }
        }

        public IList<IElevationInfo> ChildrenInfos
        {
            get { return _Phase.Elevations.Cast<IElevationInfo>().ToList().AsReadOnly(); }
        }

        public ICoreObjectResult<IElevationUi> GetChild(IElevationInfo elevationInfo)
        {
            return _Scope.Find(_Phase.Elevations, e => e == elevationInfo, e => new ElevationUi(_Scope, e));
        }

        public ICoreObjectsResult<IElevationUi> GetChildren()
        {
            return new CoreObjectsResult<IElevationUi>(_Scope.IsLoggedIn, _Scope.IsLoggedIn ? _Phase.Elevations.Select(e => new ElevationUi(_Scope, e)) : Enumerable.Empty<ElevationUi>());
        }

        public ISynchronizationContainer SynchronizationContainer
        {
            get { return _Scope.ContainerOf(_Phase); }
        }

        public IOperationInfo CanBeginCreateChild(IDictionary<string, object> options)
        {
            return Result.Of(CheckCreateOptions(options) == null);
        }

        /// <summary>
        /// Null when the options allow a new elevation: a name not used by another elevation of the
        /// project, an amount above 0, an existing FILEPATH_STREAM file.
        /// </summary>
        private string CheckCreateOptions(IDictionary<string, object> options)
        {
            if (!_Scope.IsLoggedIn)
                return "Not logged in";
            if (options == null)
                return null;

            object value;
            if (options.TryGetValue("ELEVATION_NAME", out value))
            {
                string name = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(name))
                    return "Empty elevation name";
                if (_Phase.Project.Phases.SelectMany(p => p.Elevations).Any(e => !e.IsInRecycleBin && e.Name == name))
                    return "The position " + name + " exists";
            }
            if (options.TryGetValue("ELEVATION_AMOUNT", out value) && Convert.ToDouble(value, CultureInfo.InvariantCulture) <= 0)
                return "Amount not above 0";
            if (options.TryGetValue("FILEPATH_STREAM", out value) && !File.Exists(value as string))
                return "No file " + value;
            return null;
        }

        public ISynchronizedOperation BeginCreateChild(IDictionary<string, object> options, Stream elevationData)
        {
            var operation = new CreateChildOperation(_Phase, options);
            operation.Error = CheckCreateOptions(options);
            if (operation.Error == null)
            {
                operation.Data = ReadXml(elevationData);
                if (operation.Data == null)
                    operation.Error = "The elevation data is no XML";
            }
            return operation;
        }

        /// <summary>
        /// Creates the elevation with the data read by BeginCreateChild as its 3D data; without an
        /// ELEVATION_NAME it gets the project's next position number.
        /// </summary>
        public ICoreInfoResult<IElevationInfo> EndCreateChild(ISynchronizedOperation operation)
        {
            var create = operation as CreateChildOperation;
            if (create == null || create.Phase != _Phase || create.Error != null || create.IsDone || !_Scope.IsLoggedIn)
                return new CoreInfoResult<IElevationInfo>(null);
            create.IsDone = true;

            object value;
            var now = DateTime.Now;
            var elevation = new ElevationData(new XElement("Elevation"), _Phase)
            {
                Name = create.Options.TryGetValue("ELEVATION_NAME", out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : ProjectUi.NextPositionNumber(_Phase.Project),
                ProcessingStatus = new ElevationProcessingStatus(1),
                CreatedDateTime = now,
                LastChangedDateTime = now,
                ChangedByUser = Environment.UserName,
                UserDescription = create.Options.TryGetValue("ELEVATION_USERDESCRIPTION", out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty,
                Amount = create.Options.TryGetValue("ELEVATION_AMOUNT", out value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 1,
            };

            string path = _Scope.Data.PathOf(elevation.File);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, create.Data);
            _Phase.Element.Add(elevation.Element);
            _Phase.Elevations.Add(elevation);
            _Scope.Changed(elevation, SynchronizedAction.Created);
            return new CoreInfoResult<IElevationInfo>(elevation);
        }

        /// <summary>
        /// The rest of the stream when it is well-formed XML, else null; the stream stays open.
        /// </summary>
        internal static byte[] ReadXml(Stream stream)
        {
            if (stream == null)
                return null;
            try
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                byte[] xml = copy.ToArray();
                XDocument.Load(new MemoryStream(xml));
                return xml;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private class CreateChildOperation : ISynchronizedOperation
        {
            internal CreateChildOperation(PhaseData phase, IDictionary<string, object> options)
            {
                Phase = phase;
                Options = options != null ? new Dictionary<string, object>(options) : new Dictionary<string, object>();
            }

            internal PhaseData Phase { get; }
            internal Dictionary<string, object> Options { get; }
            internal byte[] Data { get; set; }
            internal string Error { get; set; }
            internal bool IsDone { get; set; }
        }
    }

    internal class ElevationUi : IElevationUi
    {
        private readonly LoginScopeUi _Scope;
        private readonly ElevationData _Elevation;

        internal ElevationUi(LoginScopeUi scope, ElevationData elevation)
        {
            _Scope = scope;
            _Elevation = elevation;
        }

        public IElevationInfo Info
        {
            get { return _Elevation; }
        }

        public IPhaseUi Parent
        {
            get { return new PhaseUi(_Scope, _Elevation.Phase); }
        }

        private bool IsUsable
        {
            get { return _Scope.IsLoggedIn && !_Elevation.IsInRecycleBin; }
        }

        private string DataPath
        {
            get { return _Scope.Data.PathOf(_Elevation.File); }
        }

        public IOperationInfo CanGet3D(IDictionary<string, object> options)
        {
            return Result.Of(IsUsable && File.Exists(DataPath));
        }

        /// <summary>
        /// The elevation's 3D data as XML.
        /// </summary>
        public IStreamResult Get3D(IDictionary<string, object> options)
        {
            if (!IsUsable || !File.Exists(DataPath))
                return new StreamResult(null);
            return new StreamResult(new MemoryStream(File.ReadAllBytes(DataPath)));
        }

        public IOperationInfo CanShow()
        {
            return Result.Of(IsUsable);
        }

        /// <summary>
        /// Reads the bounds (XML) from the stream; the caller rewinds it before BeginShow.
        /// </summary>
        public IOperationInfo CanShow(Stream bounds)
        {
            return Result.Of(IsUsable && PhaseUi.ReadXml(bounds) != null);
        }

        public ISynchronizedOperationResult BeginShow()
        {
            return new SynchronizedOperationResult(IsUsable ? new ShowOperation(_Elevation, null) : null);
        }

        public ISynchronizedOperationResult BeginShow(Stream bounds)
        {
            byte[] xml = PhaseUi.ReadXml(bounds);
            return new SynchronizedOperationResult(IsUsable && xml != null ? new ShowOperation(_Elevation, xml) : null);
        }

        /// <summary>
        /// A show with bounds stores them as the elevation's new outline
        /// (elevations/&lt;Guid&gt;.bounds.xml); a show without counts as an edit when the 3D data
        /// file was written after the elevation's last change. Either makes a new version.
        /// </summary>
        public IOperationInfo EndShow(ISynchronizedOperation operation)
        {
            var show = operation as ShowOperation;
            if (show == null || show.Elevation != _Elevation || show.IsDone || !IsUsable)
                return Result.Of(false);
            show.IsDone = true;

            if (show.Bounds != null)
            {
                string boundsPath = _Scope.Data.PathOf("elevations/" + _Elevation.Guid + ".bounds.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(boundsPath));
                File.WriteAllBytes(boundsPath, show.Bounds);
                NewVersion();
            }
            else if (File.Exists(DataPath) && File.GetLastWriteTime(DataPath) > _Elevation.LastChangedDateTime)
            {
                NewVersion();
            }
            return Result.Of(true);
        }

        public IOperationInfo Edit(string key, object value)
        {
            if (!IsUsable || key != "ELEVATION_AMOUNT")
                return Result.Of(false);
            double amount = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (amount <= 0)
                return Result.Of(false);

            _Elevation.Amount = amount;
            NewVersion();
            return Result.Of(true);
        }

        private void NewVersion()
        {
            _Elevation.VersionGuid = Guid.NewGuid();
            _Elevation.LastChangedDateTime = DateTime.Now;
            _Elevation.ChangedByUser = Environment.UserName;
            _Scope.Changed(_Elevation, SynchronizedAction.Changed);
        }

        private class ShowOperation : ISynchronizedOperation
        {
            internal ShowOperation(ElevationData elevation, byte[] bounds)
            {
                Elevation = elevation;
                Bounds = bounds;
            }

            internal ElevationData Elevation { get; }
            internal byte[] Bounds { get; }
            internal bool IsDone { get; set; }
        }
    }
}
