/*
 * A point of the CommonMap graph, holding its coordinates and the list of nodes it is connected
 * to. Ids come from a static counter that each constructor increments and CommonMap resets. Ids
 * are therefore unique only among nodes created since the last reset, and they follow creation
 * order from 0.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Common
{
    public class CommonNode
    {
        public CommonNode(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;

            Neighbours = new List<CommonNode>();

            Id = (NodeId)_IdStart;
            _IdStart++;
        }

        private static int _IdStart;
        /// <summary>
        /// Set from outside; CommonMap.HasMoved reports whether any node has it set.
        /// </summary>
        public bool Moved;

        internal static void ResetId()
        {
            _IdStart = 0;
        }

        public NodeId Id { get; }

        /// <summary>
        /// Access X,Y,Z...
        /// </summary>
        public Point3D Geometry
        {
            // Returns a new Point3D on each call, so changing the returned value does not change
            // the node; use the setter to move the node.
            get
            {
                return new Point3D(X, Y, Z);
            }

            set
            {
                X = value.X;
                Y = value.Y;
                Z = value.Z;
            }
        }

        public double X { get; internal set; }

        public double Y { get; internal set; }

        public double Z { get; internal set; }

        public IList<CommonNode> Neighbours { get; }

        internal void ConnectTo(CommonNode otherNode)
        {
            Neighbours.Add(otherNode);
        }

        public  bool Equals (double x, double y, double z, double tolerancePointDistance)
        {
            // Each axis is compared with an inclusive bound, so a difference exactly equal to the
            // tolerance still counts as equal.
            return  (Math.Abs(X - x) <= tolerancePointDistance) &&
                    (Math.Abs(Y - y) <= tolerancePointDistance) &&
                    (Math.Abs(Z - z) <= tolerancePointDistance);
        }

        public override int GetHashCode()
        {
            var hashCode = -307843816;
            // The hash uses the exact coordinates, unlike the tolerance-based Equals overload
            // above.
            hashCode = (hashCode * -1521134295) + X.GetHashCode();
            hashCode = (hashCode * -1521134295) + Y.GetHashCode();
            hashCode = (hashCode * -1521134295) + Z.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Prints three decimals, e.g. n2(1.000, 0.250, 0.000); string.Format uses the current
            // culture's decimal separator.
            return "n" + Id + "(" + string.Format("{0:0.000}", X) + ", " + string.Format("{0:0.000}", Y) + ", " + string.Format("{0:0.000}", Z) + ")";
        }
    }
}
