/*
 * Declares enums for an elevation's processing status, its finished state and a project type, plus
 * a read-only interface that exposes an elevation's identifiers, name, dates, descriptions and
 * amount as getters.
 */
namespace PRIBEREN.LogiKal.Interfaces
{
    using System;
    using Ofcas.Lk.Api.Shared;

    public enum LogiElevationProcessingStatus
    {
        /// <summary>
        /// First member with value zero, so a default-initialized status reads as Unknown.
        /// </summary>
        Unknown,
        Calculation,
        Offer,
        Planing,
        Order,
        Fabrication,
        Frozen,
    }

    public enum LogiElevationFinishedState
    {
        /// <summary>
        /// As the zero member, this is the default state, so an uninitialized field reads as
        /// Invalid.
        /// </summary>
        Invalid,
        Valid,
        Unfinished,
        BeingCreated,
        EmptyCreated
    }

    public enum LogiProjectType
    {
        /// <summary>
        /// Zero member, so a default LogiProjectType is Project.
        /// </summary>
        Project,
        FabricationLot,
        ResellerOrder
    }

    public interface ILogiElevationInfo
    {
        Guid Guid { get; }
        Guid VersionGuid { get; }
        String Name { get; }
        LogiElevationProcessingStatus ProcessingStatus { get; }
        DateTime CreatedDate { get; }
        DateTime ChangedDate { get; }
        String ChangedByUser { get; }
        LogiElevationFinishedState State { get; }
        String UserDescription { get; }
        String ModelDescription { get; }
        String AutomaticDescription { get; }
        String SystemDescription { get; }
        Double Amount { get; }
    }
}
