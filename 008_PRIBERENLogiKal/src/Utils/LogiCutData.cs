/*
 * Read-only holder for the cut segments at a profile's start and end and four cut angles. It
 * stores constructor values as given, with no checks or unit conversion.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiCutData : ILogiCutData
    {
        /// <summary>
        /// Parameters map in order: leftAngle1 to Left1Angle, leftAngle2 to Left2Angle, rightAngle1
        /// to Right1Angle and rightAngle2 to Right2Angle. The two segment lists are kept by
        /// reference.
        /// </summary>
        public LogiCutData(List<ISegment3D> startCuts, List<ISegment3D> endCuts, double leftAngle1, double leftAngle2,
                           double rightAngle1, double rightAngle2 )
        {
            _StartCuts = startCuts;
            _EndCuts = endCuts;
            _Left1Angle = leftAngle1;
            _Left2Angle = leftAngle2;
            _Right1Angle = rightAngle1;
            _Right2Angle = rightAngle2;
        }

        public List<ISegment3D> StartCuts
        {
            get { return _StartCuts; }
        }

        public List<ISegment3D> EndCuts
        {
            get { return _EndCuts; }
        }

        public double Left1Angle 
        {
            get { return _Left1Angle; }
        }

        public double Left2Angle
        {
            get { return _Left2Angle; }
        }

        public double Right1Angle
        {
            get { return _Right1Angle; }
        }

        public double Right2Angle
        {
            get { return _Right2Angle; }
        }

        #region "Private Fields"

        List<ISegment3D> _StartCuts;
        List<ISegment3D> _EndCuts;
        double _Left1Angle;
        double _Left2Angle;
        double _Right1Angle;
        double _Right2Angle;

        #endregion
    }
}
