/*
 * Read-only contract for a project's identity, job and offer numbers, dates, customer name and
 * calculation flag.
 */
namespace PRIBEREN.LogiKal.Interfaces
{
    using System;

    public interface ILogiProjectInfo
    {
        Guid Guid { get; }
        String Name { get; }
        String JobNumber { get; }
        String OfferNumber { get; }
        DateTime CreatedDate { get; }
        DateTime LastChangeDate { get; }
        bool IsCalculated { get; }
        String CustomerName { get; }
    }
}
