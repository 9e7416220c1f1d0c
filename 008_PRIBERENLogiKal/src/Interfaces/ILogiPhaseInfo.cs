/*
 * Read-only contract for a phase's Guid, name and description.
 */
namespace PRIBEREN.LogiKal.Interfaces
{
    using System;

    public interface ILogiPhaseInfo
    {
        Guid Guid { get; }
        String Description { get; }
        String Name { get; }
    }
}
