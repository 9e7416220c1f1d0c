/*
 * Immutable records that carry the geometry of three kinds of machining as MachiningExportData: a
 * round hole, a slotted hole and a rectangular pocket. Each class only stores the points and
 * Millimeter sizes given to its constructor. The properties are getter-only, so the values cannot
 * change after creation.
 */
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Machinings;

namespace PRIBEREN.Model.Machinings.Data
{
    public class HoleMachiningExportData : MachiningExportData
    {
        public HoleMachiningExportData( Point3D startPoint, Point3D endPoint, Millimeter diameter )
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            this.Diameter = diameter;
        }
        
        public Point3D StartPoint { get; }
        public Point3D EndPoint { get; }
        public Millimeter Diameter { get; }
    }

    public class SlottedHoleExportData : MachiningExportData
    {
        public SlottedHoleExportData( Point3D centerPointTop, Point3D centerPointBottom, Point3D startPointTop, Millimeter width, Millimeter height )
        {
            this.CenterPointTop = centerPointTop;
            this.CenterPointBottom = centerPointBottom;
            this.StartPointTop = startPointTop;
            this.Width = width;
            this.Height = height;
        }

        public Point3D CenterPointTop { get; }
        public Point3D CenterPointBottom { get; }
        public Point3D StartPointTop { get; }
        public Millimeter Width { get; }
        public Millimeter Height { get; }
    }

    /// <summary>
    /// Same point layout as the slotted hole, plus a corner radius.
    /// </summary>
    public class RectangularPocketExportData : MachiningExportData
    {
        public RectangularPocketExportData( Point3D centerPointTop, Point3D centerPointBottom, Point3D startPointTop, Millimeter width, Millimeter height, Millimeter cornerRadius)
        {
            this.CenterPointTop = centerPointTop;
            this.CenterPointBottom = centerPointBottom;
            this.StartPointTop = startPointTop;
            this.Width = width;
            this.Height = height;
            this.CornerRadius = cornerRadius;
        }

        public Point3D CenterPointTop { get; }
        public Point3D CenterPointBottom { get; }
        public Point3D StartPointTop { get; }
        public Millimeter Width { get; }
        public Millimeter Height { get; }
        public Millimeter CornerRadius { get; }
    }
}
