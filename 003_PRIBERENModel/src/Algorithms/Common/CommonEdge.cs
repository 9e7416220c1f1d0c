/*
 * Represents one connection between two CommonNode instances: either a straight line tagged with a
 * SketchLineId, or an arc that also carries its Arc3D geometry. The constructor that is called
 * sets Type and fills only the matching sketch id field; the other id stays unset. Edges cannot
 * change once built, and CommonMap creates them and supplies the unique id.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Common
{
    public class CommonEdge
    {
        public CommonEdge(CommonNode startNode, CommonNode endNode, int uniqueId, in SketchLineId sketchLineId)
        {
            StartNode = startNode;
            EndNode = endNode;
            // The int converts to EdgeId through EdgeId's implicit operator.
            Id = (EdgeId)uniqueId;
            SketchLineId = sketchLineId;
            Type = EdgeType.Line;
        }

        public CommonEdge(CommonNode startNode, CommonNode endNode, int uniqueId, in SketchArcId sketchArcId, in Arc3D arc)
        {
            StartNode = startNode;
            EndNode = endNode;
            Id = (EdgeId)uniqueId;
            SketchArcId = sketchArcId;
            Type = EdgeType.Arc;
            Arc3D = arc;
        }

        public readonly EdgeId Id;
        public readonly SketchLineId SketchLineId;
        public readonly SketchArcId SketchArcId;
        public readonly EdgeType Type;
        public readonly CommonNode StartNode;
        public readonly CommonNode EndNode;
        public readonly Arc3D Arc3D;

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is CommonEdge other))
            {
                return false;
            }

            // Equality here depends on direction: an edge from A to B and one from B to A with the
            // same id are not equal, while the two-node overload below ignores direction.
            // CommonNode does not override Equals(object), so nodes are matched by identity, not
            // by position.
            return StartNode.Equals(other.StartNode) && EndNode.Equals(other.EndNode) && Id == other.Id;
        }

        /// <summary>
        /// Tests only whether the edge joins the two given nodes in either direction, comparing
        /// them by reference; id and type are ignored.
        /// </summary>
        public bool Equals(CommonNode node1, CommonNode node2)
        {
            return ((StartNode == node1) && (EndNode == node2))
                || ((StartNode == node2) && (EndNode == node1));
        }

        public override int GetHashCode()
        {
            var hashCode = -1698247811;
            hashCode = hashCode * -1521134295 + EqualityComparer<EdgeId>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + EqualityComparer<CommonNode>.Default.GetHashCode(StartNode);
            hashCode = hashCode * -1521134295 + EqualityComparer<CommonNode>.Default.GetHashCode(EndNode);
            return hashCode;
        }

        public override string ToString()
        {
            // Lines get one space after the type name and arcs get two, e.g. "e4 Line n0(...)
            // n1(...)".
            var type = (Type == EdgeType.Line) ? " " : "  ";
            return "e" + Id + " " + Type + type + StartNode + " " + EndNode;
        }
    }
}
