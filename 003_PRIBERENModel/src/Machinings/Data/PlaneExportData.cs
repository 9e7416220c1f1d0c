/*
 * Carries two angles, a start-or-end flag and an optional offset (zero by default) for exporting a
 * plane cut, all fixed at construction.
 */
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Machinings.Data
{
    public class PlaneExportData: MachiningExportData
    {
        public double Angle1 { get; }
        public double Angle2 { get; }
        public bool IsStart { get; }
        public double Offset { get; }

        public PlaneExportData(double angle1, double angle2, bool isStart, double offset = 0)
        {
            Angle1 = angle1;
            Angle2 = angle2;

            IsStart = isStart;

            Offset = offset;
        }
    }
}
