/*
 * Declares a class with an empty constructor and a nested Plane type that stores three points as
 * given, without checking that they span a plane.
 */
using PRIBEREN.NetMath;
using static BRAVATEC.Wrappers.IntefaceBarCuts;

namespace BRAVATEC.Wrappers
{
    public partial class IntefaceBarCuts
    {
        public IntefaceBarCuts() 
        {
        }

        public class Plane
        {
            public Plane(Point3D p0, Point3D p1, Point3D p2)
            {
                P0 = p0;
                P1 = p1;
                P2 = p2;
            }

            public Point3D P0;
            public Point3D P1;
            public Point3D P2;
        }
    }
}
