// Stand-in for the window-construction program's database: project centres, projects, phases and elevations kept in a plain folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Shared;

namespace Ofcas.Lk.Api.Client.Local
{
    /// <summary>
    /// The data folder: LogiKalData.xml lists the project centres (nested), their projects, the
    /// phases and the elevations as elements and attributes; each elevation's 3D data is an XML
    /// file (attribute File, by default elevations/&lt;Guid&gt;.xml); programs/&lt;id&gt;.xml is
    /// what the runnable program with that id writes. Changes are written back at once.
    /// </summary>
    internal class LogiKalData
    {
        internal const string IndexFileName = "LogiKalData.xml";

        private readonly XDocument _Document;

        /// <summary>
        /// Throws when the folder holds no LogiKalData.xml or it can't be read.
        /// </summary>
        internal LogiKalData(string folder)
        {
            Folder = folder;
            _Document = XDocument.Load(Path.Combine(folder, IndexFileName));
            ProjectCenters.AddRange(_Document.Root.Elements("ProjectCenter").Select(c => new ProjectCenterData(c)));
        }

        internal string Folder { get; }

        internal List<ProjectCenterData> ProjectCenters { get; } = new List<ProjectCenterData>();

        internal string PathOf(string relativePath)
        {
            return Path.Combine(Folder, relativePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
        }

        internal IEnumerable<ProjectCenterData> AllProjectCenters()
        {
            return ProjectCenters.SelectMany(c => c.WithDescendants());
        }

        internal IEnumerable<ProjectData> AllProjects()
        {
            return AllProjectCenters().SelectMany(c => c.Projects);
        }

        internal IEnumerable<ElevationData> AllElevations()
        {
            return AllProjects().SelectMany(p => p.Phases).SelectMany(p => p.Elevations);
        }

        internal void Save()
        {
            _Document.Save(Path.Combine(Folder, IndexFileName));
        }
    }

    /// <summary>
    /// An object of LogiKalData.xml: its values are the attributes of its element, which gets a new
    /// Guid when it has none.
    /// </summary>
    internal abstract class DataElement
    {
        protected DataElement(XElement element)
        {
            Element = element;
            NewGuidUnlessSet("Guid");
        }

        internal XElement Element { get; }

        public Guid Guid
        {
            get { return Guid.Parse(Get("Guid")); }
        }

        protected void NewGuidUnlessSet(string name)
        {
            Guid guid;
            if (!Guid.TryParse(Get(name), out guid))
                Set(name, Guid.NewGuid());
        }

        protected string Get(string name)
        {
            return (string)Element.Attribute(name) ?? string.Empty;
        }

        protected bool GetBool(string name)
        {
            return string.Equals(Get(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        protected DateTime GetDate(string name)
        {
            DateTime date;
            return DateTime.TryParse(Get(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? date : DateTime.MinValue;
        }

        protected void Set(string name, object value)
        {
            Element.SetAttributeValue(name, value);
        }
    }

    internal class ProjectCenterData : DataElement, IProjectCenterInfo
    {
        internal ProjectCenterData(XElement e) : base(e)
        {
            Children.AddRange(e.Elements("ProjectCenter").Select(c => new ProjectCenterData(c)));
            Projects.AddRange(e.Elements("Project").Select(p => new ProjectData(p)));
        }

        public string DirectoryName { get { return Get("DirectoryName"); } }
        public bool IsRecycleBin { get { return GetBool("IsRecycleBin"); } }
        internal List<ProjectCenterData> Children { get; } = new List<ProjectCenterData>();
        internal List<ProjectData> Projects { get; } = new List<ProjectData>();

        internal IEnumerable<ProjectCenterData> WithDescendants()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.WithDescendants()));
        }
    }

    internal class ProjectData : DataElement, IProjectInfo
    {
        internal ProjectData(XElement e) : base(e)
        {
            Phases.AddRange(e.Elements("Phase").Select(p => new PhaseData(p, this)));
        }

        public string Name { get { return Get("Name"); } }
        public DateTime CreatedDateTime { get { return GetDate("Created"); } }
        public DateTime LastChangedDateTime { get { return GetDate("LastChanged"); } }
        public string JobNumber { get { return Get("JobNumber"); } }
        public string OfferNumber { get { return Get("OfferNumber"); } }
        public bool IsCalculated { get { return GetBool("IsCalculated"); } }
        public string CustomerName { get { return Get("CustomerName"); } }
        internal List<PhaseData> Phases { get; } = new List<PhaseData>();

        public IProjectInfo AsProjectInfo()
        {
            return this;
        }
    }

    internal class PhaseData : DataElement, IPhaseInfo
    {
        internal PhaseData(XElement e, ProjectData project) : base(e)
        {
            Project = project;
            Elevations.AddRange(e.Elements("Elevation").Select(el => new ElevationData(el, this)));
        }

        public string Name { get { return Get("Name"); } }
        public string Description { get { return Get("Description"); } }
        internal ProjectData Project { get; }
        internal List<ElevationData> Elevations { get; } = new List<ElevationData>();
    }

    internal class ElevationData : DataElement, IElevationInfo
    {
        internal ElevationData(XElement e, PhaseData phase) : base(e)
        {
            Phase = phase;
            NewGuidUnlessSet("VersionGuid");
        }

        public Guid VersionGuid { get { return Guid.Parse(Get("VersionGuid")); } set { Set("VersionGuid", value); } }
        public string Name { get { return Get("Name"); } set { Set("Name", value); } }
        public ElevationProcessingStatus ProcessingStatus { get { return new ElevationProcessingStatus((int?)Element.Attribute("ProcessingStatus") ?? 0); } set { Set("ProcessingStatus", value.Id); } }
        public DateTime CreatedDateTime { get { return GetDate("Created"); } set { Set("Created", value); } }
        public DateTime LastChangedDateTime { get { return GetDate("LastChanged"); } set { Set("LastChanged", value); } }
        public string ChangedByUser { get { return Get("ChangedByUser"); } set { Set("ChangedByUser", value); } }
        public ElevationState State { get { return new ElevationState((int?)Element.Attribute("State") ?? 1); } }
        public string UserDescription { get { return Get("UserDescription"); } set { Set("UserDescription", value); } }
        public string ModelDescription { get { return Get("ModelDescription"); } }
        public string AutomaticDescription { get { return Get("AutomaticDescription"); } }
        public string SystemDescription { get { return Get("SystemDescription"); } }
        public double Amount { get { return (double?)Element.Attribute("Amount") ?? 1; } set { Set("Amount", value); } }
        public bool IsInRecycleBin { get { return GetBool("IsInRecycleBin"); } }
        /// <summary>
        /// The elevation SelectElevation picks: the one the user has marked.
        /// </summary>
        internal bool IsSelected { get { return GetBool("Selected"); } }
        /// <summary>
        /// The 3D data file, relative to the data folder.
        /// </summary>
        internal string File { get { return (string)Element.Attribute("File") ?? "elevations/" + Guid + ".xml"; } }
        internal PhaseData Phase { get; }
    }
}
