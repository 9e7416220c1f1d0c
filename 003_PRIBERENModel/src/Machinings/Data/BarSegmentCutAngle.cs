/*
 * Holds the cut and tilt angles at a bar segment's start and end as read-only values that are
 * fixed when the object is constructed.
 */
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Machinings.Data
{
    public class BarSegmentCutAngle
    {
        public Degree StartCutAngle { get; } = Degree.D90;
        public Degree StartTiltAngle { get; } = Degree.D90;
        public Degree EndCutAngle { get; } = Degree.D90;
        public Degree EndTiltAngle { get; } = Degree.D90;

        /// <summary>
        /// The parameterless constructor keeps all four angles at Degree.D90, which the property
        /// initializers set.
        /// </summary>
        public BarSegmentCutAngle()
        { }

        public BarSegmentCutAngle(Degree startCutAngle, Degree startTiltAngle,
                                  Degree endCutAngle, Degree endTiltAngle)
        {
            StartCutAngle = startCutAngle;
            StartTiltAngle = startTiltAngle;
            EndCutAngle = endCutAngle;
            EndTiltAngle = endTiltAngle;
        }
    }
}
