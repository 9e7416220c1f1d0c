/*
 * Supplies a placeholder ILogiElevationInfo that keeps only the elevation Guid it is built with,
 * while every other member returns a fixed value such as an empty string, the calculation status,
 * the being-created state or an amount of 3. VersionGuid is drawn once per instance, but both
 * dates read the current UTC clock on each access, so two reads can differ.
 */
using PRIBEREN.LogiKal.Interfaces;
using System;

namespace PRIBEREN.LogiKal.ApiV3
{
    internal class ElevationInfoDummy : ILogiElevationInfo
    {
        public Guid VersionGuid { get; } = Guid.NewGuid();

        public ElevationInfoDummy(Guid elevationId)
        {
            Guid = elevationId;
        }

        public Guid Guid { get; }

        public string Name => string.Empty;

        public LogiElevationProcessingStatus ProcessingStatus => LogiElevationProcessingStatus.Calculation;

        public DateTime CreatedDate => DateTime.UtcNow;

        public DateTime ChangedDate => DateTime.UtcNow;

        public string ChangedByUser => string.Empty;

        public LogiElevationFinishedState State => LogiElevationFinishedState.BeingCreated;

        public string UserDescription => string.Empty;

        public string ModelDescription => string.Empty;

        public string AutomaticDescription => string.Empty;

        public string SystemDescription => string.Empty;

        public double Amount => 3;
    }
}
