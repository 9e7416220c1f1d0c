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

        private LogiKalData(string folder)
        {
            Folder = folder;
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

        /// <summary>
        /// Throws when the folder holds no LogiKalData.xml or it can't be read.
        /// </summary>
        internal static LogiKalData Load(string folder)
        {
            var data = new LogiKalData(folder);
            var root = XDocument.Load(Path.Combine(folder, IndexFileName)).Root;
            foreach (var center in root.Elements("ProjectCenter"))
                data.ProjectCenters.Add(ProjectCenterData.Read(center));
            return data;
        }

        internal void Save()
        {
            new XDocument(new XElement("LogiKal", ProjectCenters.Select(c => c.ToXml())))
                .Save(Path.Combine(Folder, IndexFileName));
        }

        internal static Guid ReadGuid(XElement e, string name)
        {
            Guid guid;
            return Guid.TryParse((string)e.Attribute(name), out guid) ? guid : Guid.NewGuid();
        }

        internal static DateTime ReadDate(XElement e, string name)
        {
            DateTime date;
            return DateTime.TryParse((string)e.Attribute(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date) ? date : DateTime.MinValue;
        }

        internal static bool ReadBool(XElement e, string name)
        {
            return string.Equals((string)e.Attribute(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        internal static string ReadString(XElement e, string name)
        {
            return (string)e.Attribute(name) ?? string.Empty;
        }
    }

    internal class ProjectCenterData : IProjectCenterInfo
    {
        public string DirectoryName { get; set; }
        public bool IsRecycleBin { get; set; }
        internal List<ProjectCenterData> Children { get; } = new List<ProjectCenterData>();
        internal List<ProjectData> Projects { get; } = new List<ProjectData>();

        internal IEnumerable<ProjectCenterData> WithDescendants()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.WithDescendants()));
        }

        internal static ProjectCenterData Read(XElement e)
        {
            var center = new ProjectCenterData
            {
                DirectoryName = LogiKalData.ReadString(e, "DirectoryName"),
                IsRecycleBin = LogiKalData.ReadBool(e, "IsRecycleBin"),
            };
            center.Children.AddRange(e.Elements("ProjectCenter").Select(Read));
            center.Projects.AddRange(e.Elements("Project").Select(ProjectData.Read));
            return center;
        }

        internal XElement ToXml()
        {
            return new XElement("ProjectCenter",
                new XAttribute("DirectoryName", DirectoryName),
                new XAttribute("IsRecycleBin", IsRecycleBin),
                Children.Select(c => c.ToXml()),
                Projects.Select(p => p.ToXml()));
        }
    }

    internal class ProjectData : IProjectInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastChangedDateTime { get; set; }
        public string JobNumber { get; set; }
        public string OfferNumber { get; set; }
        public bool IsCalculated { get; set; }
        public string CustomerName { get; set; }
        internal List<PhaseData> Phases { get; } = new List<PhaseData>();

        public IProjectInfo AsProjectInfo()
        {
            return this;
        }

        internal static ProjectData Read(XElement e)
        {
            var project = new ProjectData
            {
                Guid = LogiKalData.ReadGuid(e, "Guid"),
                Name = LogiKalData.ReadString(e, "Name"),
                CreatedDateTime = LogiKalData.ReadDate(e, "Created"),
                LastChangedDateTime = LogiKalData.ReadDate(e, "LastChanged"),
                JobNumber = LogiKalData.ReadString(e, "JobNumber"),
                OfferNumber = LogiKalData.ReadString(e, "OfferNumber"),
                IsCalculated = LogiKalData.ReadBool(e, "IsCalculated"),
                CustomerName = LogiKalData.ReadString(e, "CustomerName"),
            };
            foreach (var phase in e.Elements("Phase"))
                project.Phases.Add(PhaseData.Read(phase, project));
            return project;
        }

        internal XElement ToXml()
        {
            return new XElement("Project",
                new XAttribute("Guid", Guid),
                new XAttribute("Name", Name),
                new XAttribute("Created", CreatedDateTime),
                new XAttribute("LastChanged", LastChangedDateTime),
                new XAttribute("JobNumber", JobNumber),
                new XAttribute("OfferNumber", OfferNumber),
                new XAttribute("IsCalculated", IsCalculated),
                new XAttribute("CustomerName", CustomerName),
                Phases.Select(p => p.ToXml()));
        }
    }

    internal class PhaseData : IPhaseInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        internal ProjectData Project { get; set; }
        internal List<ElevationData> Elevations { get; } = new List<ElevationData>();

        internal static PhaseData Read(XElement e, ProjectData project)
        {
            var phase = new PhaseData
            {
                Guid = LogiKalData.ReadGuid(e, "Guid"),
                Name = LogiKalData.ReadString(e, "Name"),
                Description = LogiKalData.ReadString(e, "Description"),
                Project = project,
            };
            foreach (var elevation in e.Elements("Elevation"))
                phase.Elevations.Add(ElevationData.Read(elevation, phase));
            return phase;
        }

        internal XElement ToXml()
        {
            return new XElement("Phase",
                new XAttribute("Guid", Guid),
                new XAttribute("Name", Name),
                new XAttribute("Description", Description),
                Elevations.Select(el => el.ToXml()));
        }
    }

    internal class ElevationData : IElevationInfo
    {
        public Guid Guid { get; set; }
        public Guid VersionGuid { get; set; }
        public string Name { get; set; }
        public ElevationProcessingStatus ProcessingStatus { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastChangedDateTime { get; set; }
        public string ChangedByUser { get; set; }
        public ElevationState State { get; set; }
        public string UserDescription { get; set; }
        public string ModelDescription { get; set; }
        public string AutomaticDescription { get; set; }
        public string SystemDescription { get; set; }
        public double Amount { get; set; }
        public bool IsInRecycleBin { get; set; }
        /// <summary>
        /// The elevation SelectElevation picks: the one the user has marked.
        /// </summary>
        internal bool IsSelected { get; set; }
        /// <summary>
        /// The 3D data file, relative to the data folder.
        /// </summary>
        internal string File { get; set; }
        internal PhaseData Phase { get; set; }

        internal static ElevationData Read(XElement e, PhaseData phase)
        {
            var elevation = new ElevationData
            {
                Guid = LogiKalData.ReadGuid(e, "Guid"),
                VersionGuid = LogiKalData.ReadGuid(e, "VersionGuid"),
                Name = LogiKalData.ReadString(e, "Name"),
                ProcessingStatus = new ElevationProcessingStatus((int?)e.Attribute("ProcessingStatus") ?? 0),
                CreatedDateTime = LogiKalData.ReadDate(e, "Created"),
                LastChangedDateTime = LogiKalData.ReadDate(e, "LastChanged"),
                ChangedByUser = LogiKalData.ReadString(e, "ChangedByUser"),
                State = new ElevationState((int?)e.Attribute("State") ?? 1),
                UserDescription = LogiKalData.ReadString(e, "UserDescription"),
                ModelDescription = LogiKalData.ReadString(e, "ModelDescription"),
                AutomaticDescription = LogiKalData.ReadString(e, "AutomaticDescription"),
                SystemDescription = LogiKalData.ReadString(e, "SystemDescription"),
                Amount = (double?)e.Attribute("Amount") ?? 1,
                IsInRecycleBin = LogiKalData.ReadBool(e, "IsInRecycleBin"),
                IsSelected = LogiKalData.ReadBool(e, "Selected"),
                Phase = phase,
            };
            elevation.File = (string)e.Attribute("File") ?? "elevations/" + elevation.Guid + ".xml";
            return elevation;
        }

        internal XElement ToXml()
        {
            return new XElement("Elevation",
                new XAttribute("Guid", Guid),
                new XAttribute("VersionGuid", VersionGuid),
                new XAttribute("Name", Name),
                new XAttribute("ProcessingStatus", ProcessingStatus.Id),
                new XAttribute("Created", CreatedDateTime),
                new XAttribute("LastChanged", LastChangedDateTime),
                new XAttribute("ChangedByUser", ChangedByUser),
                new XAttribute("State", State.Id),
                new XAttribute("UserDescription", UserDescription),
                new XAttribute("ModelDescription", ModelDescription),
                new XAttribute("AutomaticDescription", AutomaticDescription),
                new XAttribute("SystemDescription", SystemDescription),
                new XAttribute("Amount", Amount),
                new XAttribute("IsInRecycleBin", IsInRecycleBin),
                new XAttribute("Selected", IsSelected),
                new XAttribute("File", File));
        }
    }
}
