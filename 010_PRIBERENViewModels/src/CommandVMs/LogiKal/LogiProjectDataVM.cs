/*
 * Exposes a ProjectData object read-only for binding, passing its name, order number, offer number
 * and project Guid straight through.
 */
using PRIBEREN.Model.Interfaces;
using PRIBEREN.ViewModels.Core;
using System;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    public class LogiProjectDataVM : BaseVM
    {
        public LogiProjectDataVM(ProjectData projectData)
        {
            LogiData = projectData;
        }

        ProjectData LogiData { get; }
        public string Name
        {
            get { return LogiData.Name; }
        }

        public string OrderNumber
        {
            get { return LogiData.OrderNumber; }
        }

        public string OfferNumber
        {
            get { return LogiData.OfferNumber; }
        }

        public Guid ProjGuid
        {
            get { return LogiData.ProjGuid; }
        }

        /// <summary>
        /// Compares only Name, so projects with equal names but different Guids count as equal; a
        /// null argument gives false.
        /// </summary>
        public bool Equals(LogiProjectDataVM other)
        {
            return other != null && Name == other.Name;
        }
    }
}
