/*
 * Holds a fixed 3D position together with two settable counts of incoming and continuous axes
 * there.
 */
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Topology
{
    public class Node3D
    {
        public Node3D(Point3D point)
        {
            Position = point;
        }

        public Point3D Position { get; }
        public int IncomingAxisCount { get; set; }
        public int ContinuousAxisCount { get; set; }
    }
}
