// Stand-in for the window-construction program's client API: the infos describing its objects (Ofcas.Lk.Api.Client.Core).
using System;
using Ofcas.Lk.Api.Shared;

namespace Ofcas.Lk.Api.Client.Core
{
    public interface IProjectCenterInfo
    {
        string DirectoryName { get; }
        bool IsRecycleBin { get; }
    }

    public interface IBaseProjectInfo
    {
        Guid Guid { get; }
        string Name { get; }
        DateTime CreatedDateTime { get; }
        DateTime LastChangedDateTime { get; }
        IProjectInfo AsProjectInfo();
    }

    public interface IProjectInfo : IBaseProjectInfo
    {
        string JobNumber { get; }
        string OfferNumber { get; }
        bool IsCalculated { get; }
        string CustomerName { get; }
    }

    public interface IPhaseInfo
    {
        Guid Guid { get; }
        string Name { get; }
        string Description { get; }
    }

    public interface IElevationInfo
    {
        Guid Guid { get; }
        /// <summary>
        /// Changes with every change of the elevation.
        /// </summary>
        Guid VersionGuid { get; }
        /// <summary>
        /// The elevation's position.
        /// </summary>
        string Name { get; }
        ElevationProcessingStatus ProcessingStatus { get; }
        DateTime CreatedDateTime { get; }
        DateTime LastChangedDateTime { get; }
        string ChangedByUser { get; }
        ElevationState State { get; }
        string UserDescription { get; }
        string ModelDescription { get; }
        string AutomaticDescription { get; }
        string SystemDescription { get; }
        double Amount { get; }
        bool IsInRecycleBin { get; }
    }
}
