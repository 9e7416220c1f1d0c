using PRIBEREN.NetMath;
using static BRAVATEC.Wrappers.IntefaceBarCuts;

namespace BRAVATEC.Wrappers
{
    public class IntefaceBarCuts
    {
        public IntefaceBarCuts() 
        {
        }

        /// <summary>
        /// A plane given by three points; the points are expected not to be collinear.
        /// </summary>
        public class Plane
        {
            public Point3D P0;
            public Point3D P1;
            public Point3D P2;
        }
    }
}
