/*
 * Builds a graph of nodes and edges from line and arc segments given as points, merging endpoints
 * that lie within a distance tolerance into one node. Every CreateEdge overload goes through
 * AddNodes, which finds or creates both end nodes and links them as neighbours. It then calls an
 * AddEdge overload, which reuses a matching edge or creates one with the next id. Edge ids start
 * at the value passed in and grow by one for each new edge. Loops starts as null and is not filled
 * here.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Common
{
    public class CommonMap
    {
        public CommonMap(double tolerancePointDistance, int startEdgeId)
        {
            Nodes = new List<CommonNode>();
            Edges = new List<CommonEdge>();
            Loops = null;
            _TolerancePointDistance = tolerancePointDistance;
            _EdgeIdValue = startEdgeId;
            // Resets the static node id counter shared by all CommonNode instances, so nodes
            // created afterwards are numbered from 0 again.
            CommonNode.ResetId();
        }

        public readonly IList<CommonNode> Nodes;
        public readonly IList<CommonEdge> Edges;
        public CommonLoops Loops;
        public readonly double _TolerancePointDistance;
        private int _EdgeIdValue;

        public CommonEdge CreateEdge(Point3D startPoint, Point3D endPoint, in SketchLineId sketchLineId)
        {
            return CreateEdge(startPoint.X, startPoint.Y, startPoint.Z, endPoint.X, endPoint.Y, endPoint.Z, in sketchLineId);
        }

        public CommonEdge CreateEdge(Point2D startPoint, Point2D endPoint, in SketchLineId sketchLineId)
        {
            // 2D points are placed in the plane z = 0.
            return this.CreateEdge(startPoint.X, startPoint.Y, 0.0, endPoint.X, endPoint.Y, 0.0, in sketchLineId);
        }

        public CommonEdge CreateEdge(Point3D startPoint, Point3D endPoint, in SketchArcId sketchArcId, in Arc3D arc)
        {
            var x0 = startPoint.X;
            var y0 = startPoint.Y;
            var z0 = startPoint.Z;
            var x1 = endPoint.X;
            var y1 = endPoint.Y;
            var z1 = endPoint.Z;

            // The coordinates are copied into locals because an argument passed with the in
            // modifier must be a variable, not a property.
            return CreateEdge(in x0, in y0, in z0, in x1, in y1, in z1, in sketchArcId, in arc);
        }

        public CommonEdge CreateEdge(double x0, double y0, double z0, double x1, double y1, double z1, in SketchLineId sketchLineId)
        {
            CommonNode nodeAtStart;
            CommonNode nodeAtEnd;

            AddNodes(in x0, in y0, in z0, in x1, in y1, in z1, out nodeAtStart, out nodeAtEnd);

            return AddEdge(nodeAtStart, nodeAtEnd, in sketchLineId);
        }

        public CommonEdge CreateEdge(in double x0, in double y0, in double z0, in double x1, in double y1, in double z1, in SketchArcId sketchArcId, in Arc3D arc)
        {
            CommonNode nodeAtStart;
            CommonNode nodeAtEnd;

            AddNodes(in x0, in y0, in z0, in x1, in y1, in z1, out nodeAtStart, out nodeAtEnd);

            return AddEdge(in nodeAtStart, in nodeAtEnd, in sketchArcId, in arc);
        }

        private void AddNodes(in double x0, in double y0, in double z0, in double x1, in double y1, in double z1, out CommonNode nodeAtStart, out CommonNode nodeAtEnd)
        {
            nodeAtStart = AddNode(x0, y0, z0);
            nodeAtEnd   = AddNode(x1, y1, z1);
            // Both directions are recorded, so each node lists the other among its Neighbours,
            // also when both nodes already existed.
            nodeAtStart.ConnectTo(nodeAtEnd);
            nodeAtEnd.ConnectTo(nodeAtStart);
        }

        private CommonNode AddNode(double x, double y, double z)
        {
            // A point near an existing node reuses that node, so the shared endpoint of two
            // consecutive segments becomes one node.
            var node = FindNode(x, y, z);
       
            if(node == null)
            {
                node = new CommonNode(x, y, z);
                Nodes.Add(node);
            }
            return node;
        }

        public CommonNode FindNode(double x, double y, double z)
        {
            foreach (var node in Nodes)
            {
                // The tolerance is checked per axis, forming a box rather than a sphere: with
                // tolerance 0.01, a node at (1, 1, 0) matches (1.005, 0.995, 0). The first
                // matching node in insertion order is returned, or null if none matches.
                if(node.Equals(x, y, z, _TolerancePointDistance))
                {
                    return node;
                }
            }

            return null;
        }

        private CommonEdge AddEdge(CommonNode startNode, CommonNode endNode, in SketchLineId sketchLineId)
        {
            // A line between the same two nodes, in either direction, returns the existing edge.
            // That edge keeps the SketchLineId of the first line, and no id is used up.
            foreach(var edge in Edges)
            {
                if(edge.Equals(startNode, endNode) && edge.Type == EdgeType.Line)
                {
                    return edge;
                }
            }

            // Post-increment: the edge gets the current value, so with startEdgeId 100 the first
            // edge gets 100 and the next gets 101.
            var newEdge = new CommonEdge(startNode, endNode, _EdgeIdValue++, in sketchLineId);
            Edges.Add(newEdge);
            return newEdge;
        }

        private CommonEdge AddEdge(in CommonNode startNode, in CommonNode endNode, in SketchArcId sketchArcId, in Arc3D arc)
        {
            foreach (var edge in Edges)
            {
                // Arcs are matched by their Arc3D geometry, not by their end nodes, so two arcs
                // with the same ends but different curvature stay separate edges.
                if (EdgeType.Arc == edge.Type && Functions.EdgeEqualsArc(edge, arc))
                {
                    return edge;
                }
            }

            var newEdge = new CommonEdge(startNode, endNode, _EdgeIdValue++, in sketchArcId, in arc);
            Edges.Add(newEdge);
            return newEdge;
        }

        public bool HasMoved()
        {
            // Reads the Moved flag of every node; nothing in this class sets that flag.
            foreach(var node in Nodes)
            {
                if(node.Moved)
                {
                    return true;
                }
            }

            return false;
         }

        public override string ToString()
        {
            var str = " Nodes:\n";
            foreach (var node in Nodes)
            {
                str +=  "  " + node;
                str += " " + node.Neighbours.Count + " neighbours: ";
                foreach(var neighbour in node.Neighbours)
                {
                    str += neighbour;
                    str += " ";
                }

                str += "\n";
            }

            str += " Edges:\n";
            foreach (var edge in Edges)
            {
                str +=  "  " + edge + "\n";
            }
            return str;
        }
    }
}
