/*
 * Wraps a CommonEdge with the two Node objects at its ends and precomputes the vector from the
 * start node to the end node. It carries an Active flag that internal code can switch off. The
 * other members compare edges either by their nodes, in both directions, or by the CommonEdge id,
 * and report the edge type.
 */
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.NetMath;
using System;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction
{
    public class EdgeVector
    {
        public readonly CommonEdge CommonEdge;
        public Arc3D Arc3D => CommonEdge.Arc3D; // Result is in globalCoordinates
        public EdgeId ID => CommonEdge.Id;

        public readonly Vector3D Vector3d; // Result is in local coordinates
        public readonly Node StartNode;
        public readonly Node EndNode;

        public EdgeVector(CommonEdge edge, Node startNode, Node endNode)
        {
            CommonEdge = edge;
            StartNode = startNode;
            EndNode = endNode;
            
            // Calculate the edge vector
            Vector3D globalStartNodeCoord = new Vector3D(StartNode.X, StartNode.Y, StartNode.Z);
            Vector3D globalEndNodeCoord = new Vector3D(EndNode.X, EndNode.Y, EndNode.Z);
            // The vector is the end coordinates minus the start coordinates, so it points along
            // the edge; a start at (1, 2, 0) and an end at (4, 6, 0) give (3, 4, 0).
            Vector3d = globalEndNodeCoord - globalStartNodeCoord;
        }

        /// <summary>
        /// Starts true and is cleared through Deactivate or the internal setter.
        /// </summary>
        public bool Active { get; internal set; } = true;

        internal void Deactivate()
        {
            Active = false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the CommonEdge's start and end nodes rather than this object's StartNode
                // and EndNode fields; the combination depends on order, so reversed nodes usually
                // give a different hash.
                int hashCode = -307843816;
                hashCode = hashCode * -1521134295 + CommonEdge.StartNode.GetHashCode();
                hashCode = hashCode * -1521134295 + CommonEdge.EndNode.GetHashCode(); ;
                return hashCode;
            }
        }

        public override string ToString()
        {
            return CommonEdge.ToString();
        }

        internal bool HasNode(Node node)
        {
            return node == StartNode || node == EndNode;
        }

        /// <summary>
        /// Checks the stored nodes against a node pair in either direction with Node's == operator;
        /// throws if either stored node or either argument is null.
        /// </summary>
        public bool Equals(Node node1, Node node2)
        {
            if (StartNode == null || EndNode == null)
                throw new NullReferenceException("StartNode or EndNodeis null.");
            
            if (node1 == null || node2 == null)
                throw new ArgumentNullException();
            
            return (StartNode == node1 && EndNode == node2) || (StartNode == node2 && EndNode == node1);
        }

        /// <summary>
        /// Matches on CommonNode ids instead of Node instances and accepts the other edge in either
        /// direction, so an edge and its reversed copy count as the same.
        /// </summary>
        internal bool HasSameNodes(in EdgeVector otherEdge)
        {
            NodeId p1EdgeStartNode = StartNode.CommonNode.Id;
            NodeId p1EdgeEndNode = EndNode.CommonNode.Id;
            NodeId p2EdgeStartNode = otherEdge.StartNode.CommonNode.Id;
            NodeId p2EdgeEndNode = otherEdge.EndNode.CommonNode.Id;
            bool firstTwoNodesEqualP2 = p1EdgeStartNode == p2EdgeStartNode && p1EdgeEndNode == p2EdgeEndNode;
            bool firstTwoNodesEqualP2Inv = p1EdgeEndNode == p2EdgeStartNode && p1EdgeStartNode == p2EdgeEndNode;
            return firstTwoNodesEqualP2 || firstTwoNodesEqualP2Inv;
        }

        internal bool DiffersInId(in EdgeVector otherEdge)
        {
            // It must certainly be another EdgeVector.
            if (CommonEdge.Id != otherEdge.CommonEdge.Id)
                return true;

            return false;
        }

        internal bool IsArc()
        {
            return CommonEdge.Type == EdgeType.Arc;
        }

        internal bool IsLine()
        {
            return CommonEdge.Type == EdgeType.Line;
        }
    }
}
