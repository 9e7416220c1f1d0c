/*
 * Holds one machining operation on a bar. The three constructors fill different fields: the first
 * sets two points with a diameter and thread, the second sets four points with type "S", and the
 * third sets three points with width, height and corner radius. Fields a constructor does not set
 * keep their type's default value.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.NetMath;

namespace PRIBEREN.LogiKal.Utils
{
    public class LogiMachining : ILogiMachining
    {
        public LogiMachining(int id, string type, Point3D startPoint, Point3D endPoint, Millimeter diameter,
                             string thread = "M6", string barGuid = null )
        {
            _Id = id;
            _Type = type;
            _P0 = startPoint;
            _P1 = endPoint;
            _Diameter = diameter;
            _Thread = thread;
            _BarGuid = barGuid;
        }
        /// <summary>
        /// Always sets Type to "S" and leaves diameter, width, height and corner radius unset.
        /// </summary>
        public LogiMachining(int id, Point3D p0, Point3D p1, Point3D p2, Point3D p3, string barGuid = null)
        {
            _Id = id;
            _Type = "S";
            _P0 = p0;
            _P1 = p1;
            _P2 = p2;
            _P3 = p3;
            _BarGuid = barGuid;
        }

        /// <summary>
        /// Leaves P3, Diameter and Thread unset.
        /// </summary>
        public LogiMachining(int id, string type, Point3D P0, Point3D P1, Point3D P2, Millimeter width, Millimeter height, Millimeter cornerRadius, string barGuid = null)
        {
            _Id = id;
            _Type = type;
            _P0 = P0;
            _P1 = P1;
            _P2 = P2;
            _Width = width;
            _Height = height;
            _CornerRadius = cornerRadius;
            _BarGuid = barGuid;
        }

        public string BarGuid { get { return _BarGuid; }  }
        public int Id { get { return _Id; } }

        public string Type { get { return _Type; } }

        public Point3D P0 { get { return _P0; } }

        public Point3D P1 { get { return _P1; } }
        public Point3D P2 { get { return _P2; } }
        public Point3D P3 { get { return _P3; } }
        public Millimeter Diameter { get { return _Diameter; } }
        public Millimeter Width { get { return _Width; } }
        public Millimeter Height { get { return _Height; } }
        public Millimeter CornerRadius { get { return _CornerRadius; } }
        public string Thread { get { return _Thread; } }

        #region "Private Fields"

        string _BarGuid;
        int _Id;
        string _Type;
        Point3D _P0;
        Point3D _P1;
        Point3D _P2;
        Point3D _P3;
        Millimeter _Diameter;
        Millimeter _Width;
        Millimeter _Height;
        Millimeter _CornerRadius;
        string _Thread;

        #endregion

    }
}
