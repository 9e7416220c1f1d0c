/*
 * Immutable data object carrying a project's name, order number, offer number and GUID, all set
 * once in the constructor.
 */
using System;

namespace PRIBEREN.Model.Interfaces
{
    /// <summary>
    /// DTO for project
    /// </summary>
    public class ProjectData
    {
        public ProjectData(string name, string orderNumber, string offerNumber, Guid projGuid)
        {
            Name = name;
            OrderNumber = orderNumber;
            OfferNumber = offerNumber;
            ProjGuid = projGuid;
        }

        public string Name { get; }
        public string OrderNumber { get; }
        public string OfferNumber { get; }
        public Guid ProjGuid { get; }
    }
}
