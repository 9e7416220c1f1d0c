using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIBEREN.Model.Algorithms.Topology;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms
{
    using Region3D = PRIBEREN.Model.Geometry.Region3D;
    public class TopologyAnalysis
    {
        // smallest distance between 2 points, which we can be sure these points are really different (double) //
        private const float _NeighbouringTolerance = 0.01f;

        // tolerance for comparing distances and directions of edges and vertices //
        private const double _DistanceTolerance = 0.01;


        #region maethods for building a graph

        /// <summary>
        /// This method builds a breadth-first layered graph. generations must already hold one
        /// generation containing the start vertex index, and vertices must hold that vertex at
        /// index 0. Edges are modified in place: alreadyProcessed, startIndex and endIndex are set.
        /// </summary>
        private static void BuildGraphWithBreadthFirstSearchAndAdjacency(List<GraphEdge> edges, 
            List<GraphVertex> vertices, List<Generation> generations, VertexOrientation vertexOrientation)
        {
            // This tolerance hides the class constant of 0.01 inside this method, so the graph
            // search matches points only within 0.000001. Edge ends must therefore share
            // coordinates almost exactly. Splitting copies the split point from the other edge, so
            // split ends meet exactly.
            double _NeighbouringTolerance = 0.000001;

            do
            {
                int index = (generations.Count() - 1);

                List<int> previouslyProcessedVertices = generations[index].vertexIndices;

                Generation newGeneration = new Generation();

                //foreach every vertex in the last gen //
                foreach (int v in previouslyProcessedVertices)
                {
                    GraphVertex currentVertex = vertices[v];

                    List<NewVertices> newVertices = new List<NewVertices>();

                    // is vertex of v (current graph node) a start, or end vertex of edge e (all other graph nodes, which do not have any neighbors) // 
                    //if start or end vertex of edge e is current node -> new neighbor and belongs to the new vertices //
                    foreach (GraphEdge e in edges)
                    {
                        //visits a node only once, so during processing we will not fall back into a circle; //
                        if (!e.alreadyProcessed)
                        {
                            if (currentVertex.p.Equals(e.start, _NeighbouringTolerance))
                            {
                                e.alreadyProcessed = true;

                                //Adds the graph edge to the graph, so the visited edges are saved //	
                                vertices[v].adjacentEdges.Add(e);

                                //stores start index, so we know wich bar is connected to our current node //
                                e.startIndex = v;

                                //now with our found directed edge, we try to find a vertex neighbor, which is processed before //
                                bool foundExistingNeighbor = false;

                                // loops for every node in graph //
                                foreach (GraphVertex pv in vertices)
                                {
                                    //is this node the start or end node of edge e
                                    if (pv.p.Equals(e.end, _NeighbouringTolerance))
                                    {
                                        pv.adjacentEdges.Add(e);
                                        int pvIndex = pv.index;
                                        e.endIndex = pvIndex;
                                        foundExistingNeighbor = true;
                                        break;
                                    }
                                }

                                //--> only 'new' vertices, which are not already processed will go into the new vertices list // 
                                if (!foundExistingNeighbor)
                                {
                                    newVertices.Add(new NewVertices(v, e, true, currentVertex.p, e.start, e.end));
                                }
                            }

                            //now we do the same for edges, ale search for the end point of the grapg edge //
                            if (currentVertex.p.Equals(e.end, _NeighbouringTolerance))
                            {
                                e.alreadyProcessed = true;
                                vertices[v].adjacentEdges.Add(e);
                                e.endIndex = v;
                                bool foundExistingNeighbor = false;
                                foreach (GraphVertex pv in vertices)
                                {
                                    if (pv.p.Equals(e.start, _NeighbouringTolerance))
                                    {
                                        pv.adjacentEdges.Add(e);
                                        int pvIndex = pv.index;
                                        e.startIndex = pvIndex;
                                        foundExistingNeighbor = true;
                                        break;
                                    }
                                }

                                if (!foundExistingNeighbor)
                                {
                                    newVertices.Add(new NewVertices(v, e, false, currentVertex.p, e.end, e.start));
                                }
                            }
                        }
                    }


                    /// >> deal with the new vertices! ///

                    // when vertex has a graph edge and the graph edge was not connected with an node before
                    if (newVertices.Count >= 1)
                    {
                        //while loop for all the new vertices, because in the near future up to 4 more bars / nodes are connected at this point //
                        while (newVertices.Count > 0)
                        {
                            // 100 serves as a ceiling. Only ranks below it can be chosen, and if
                            // every rank is 100 or more, index3 stays 0 and the first candidate is
                            // taken.
                            int minPosition = 100;
                            int index3 = 0;
                            // New neighbours are created in ascending FindPosition order, so
                            // vertex indices within a generation follow the rotation round the
                            // parent vertex, starting from the direction the parent was reached
                            // from.
                            for (int j = 0; j < newVertices.Count; j++)
                            {
                                int thisPosition = vertexOrientation.FindPosition(newVertices[j].start, newVertices[j].end, currentVertex.incoming);
                                if (thisPosition < minPosition)
                                {
                                    minPosition = thisPosition;
                                    index3 = j;
                                }
                            }

                            // The new vertex takes the next list position as its index. This keeps
                            // the invariant vertices[i].index == i that the neighbour lookup
                            // through pv.index relies on.
                            int nextIndex = vertices.Count();
                            newGeneration.vertexIndices.Add(nextIndex);

                            //create the graph node with the 'new' coordinates from the new node with adjacency //
                            vertices.Add(new GraphVertex(newVertices[index3].end, new List<GraphEdge> { newVertices[index3].graphEdgeRef }, nextIndex, newVertices[index3].incoming));

                            //differatiate between direction of the edge // 
                            if (newVertices[index3].isPointingTowardsNewVertex)
                            {
                                newVertices[index3].graphEdgeRef.endIndex = nextIndex;
                            }
                            else
                            {
                                newVertices[index3].graphEdgeRef.startIndex = nextIndex;
                            }

                            //remove vertex from the list, which was proceed //
                            newVertices.RemoveAt(index3);
                        }
                    }
                }

                //check if we found vertices in this generation //
                if (newGeneration.vertexIndices.Count == 0)
                {
                    break;
                }
                else
                {
                    //write all indexes of vertexes into the generations list //
                    generations.Add(newGeneration);

                    //loops until no new vertices are found //
                }
            } while (true);
        }

        #endregion


        #region methods for preprocessing of 3D model

        /// <summary>
        /// Same as a Euclidean distance, but it uses Math.Pow rather than a product.
        /// </summary>
        private static double distance(Point3D A, Point3D B)
        {
            double exponential = 2;
            return Math.Sqrt(Math.Pow(A.X - B.X, exponential) + Math.Pow(A.Y - B.Y, exponential) + Math.Pow(A.Z - B.Z, exponential));
        }


        /// <summary>
        /// This returns true only if C lies strictly between A and B and is at least 0.01 from both
        /// ends. The test is on summed distances, not on distance to the line. Worked example:
        /// A=(0,0,0), B=(10,0,0), C=(4,0.1,0) gives 4.00125 + 6.00083 - 10 = 0.0021, which is below
        /// 0.01. So a point 0.1 off the line still counts as on it.
        /// </summary>
        private static bool IsOnLine(Point3D A, Point3D B, Point3D C)
        {
            // distance(A, C) != 0 == C is not pointing on A //
            // distance(A, B) > distance (B, C) == C should not be on the left side of the line and B should not be between A and C //
            // distance(A, B) > distance (A, C) == B should not be between A and C //
            // Math.Abs(distance(A, C) + distance(B, C) - distance(A, B)) ~ 0 == C is on the line between A and B //

            if (distance(A, C) < TopologyAnalysis._NeighbouringTolerance || distance(B, C) < TopologyAnalysis._NeighbouringTolerance)
            {
                return false;
            }
            else if (distance(A, B) <= distance(B, C))
            {
                return false;
            }
            else if (distance(A, B) <= distance(A, C))
            {
                return false;
            }
            else if (Math.Abs(distance(A, C) + distance(B, C) - distance(A, B)) < TopologyAnalysis._NeighbouringTolerance)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// At most one split is made per call, and the tests are tried in a fixed order. The edge
        /// that is cut keeps its start and is shortened to the split point. e3 receives the
        /// remaining part up to the old end, plus the references and surface data of the edge that
        /// was cut.
        /// </summary>
        private static bool SplitEdgeIfVertexOfOtherEdgeIsOnConnectingLine(GraphEdge e1, GraphEdge e2, GraphEdge e3)
        {
            if (IsOnLine(e2.start, e2.end, e1.start))
            {
                // The original extent is saved only on the first split. Later splits of the pieces
                // still record the full original start and end.
                if (!e2.alreadySplit)
                {
                    e2.startBeforeSplit = e2.start;
                    e2.endBeforeSplit = e2.end;
                    e2.alreadySplit = true;
                }

                e3.startBeforeSplit = e2.startBeforeSplit;
                e3.endBeforeSplit = e2.endBeforeSplit;
                e3.alreadySplit = true;
                e3.start = e1.start;
                e3.end = e2.end;
                // CopyEdgeRefFrom appends to lists, so it is meant for a fresh edge such as e3.
                e3.CopyEdgeRefFrom(e2);
                e2.end = e1.start;

                return true;
            }
            else if (IsOnLine(e2.start, e2.end, e1.end))
            {
                if (!e2.alreadySplit)
                {
                    e2.startBeforeSplit = e2.start;
                    e2.endBeforeSplit = e2.end;
                    e2.alreadySplit = true;
                }

                e3.startBeforeSplit = e2.startBeforeSplit;
                e3.endBeforeSplit = e2.endBeforeSplit;
                e3.alreadySplit = true;
                e3.start = e1.end;
                e3.end = e2.end;
                e3.CopyEdgeRefFrom(e2);
                e2.end = e1.end;

                return true;
            }
            else if (IsOnLine(e1.start, e1.end, e2.start))
            {
                if (!e1.alreadySplit)
                {
                    e1.startBeforeSplit = e1.start;
                    e1.endBeforeSplit = e1.end;
                    e1.alreadySplit = true;
                }

                e3.startBeforeSplit = e1.startBeforeSplit;
                e3.endBeforeSplit = e1.endBeforeSplit;
                e3.alreadySplit = true;
                e3.start = e2.start;
                e3.end = e1.end;
                e3.CopyEdgeRefFrom(e1);
                e1.end = e2.start;

                return true;
            }
            else if (IsOnLine(e1.start, e1.end, e2.end))
            {
                if (!e1.alreadySplit)
                {
                    e1.startBeforeSplit = e1.start;
                    e1.endBeforeSplit = e1.end;
                    e1.alreadySplit = true;
                }

                e3.startBeforeSplit = e1.startBeforeSplit;
                e3.endBeforeSplit = e1.endBeforeSplit;
                e3.alreadySplit = true;
                e3.start = e2.end;
                e3.end = e1.end;
                e3.CopyEdgeRefFrom(e1);
                e1.end = e2.end;

                return true;
            }

            return false;
        }


        /// <summary>
        /// This repeatedly removes every edge with an end that no other edge touches, within 0.01.
        /// Removing one such edge can leave its neighbour dangling, so the loop runs until a pass
        /// removes nothing. Open chains disappear entirely and closed loops remain.
        /// </summary>
        public static void RemoveDetachedEdges(List<GraphEdge> edges)
        {
            bool needsToLoop;
            do
            {
                bool removedEdge = false;
                // Iterating backwards keeps RemoveAt from shifting edges that have not been
                // visited yet.
                for (int i = edges.Count - 1; i >= 0; i--)
                {
                    GraphEdge current = edges[i];
                    // edgesWithoutCurrent is evaluated lazily against the current list, so edges
                    // removed earlier in this pass are already excluded.
                    var edgesWithoutCurrent = edges.Where(e => e != current);
                    if (!IsConnectedToEdge(edgesWithoutCurrent, current.start) || !IsConnectedToEdge(edgesWithoutCurrent, current.end))
                    {
                        edges.RemoveAt(i);
                        removedEdge = true;
                    }
                }

                needsToLoop = removedEdge;
            } while (needsToLoop);
        }

        private static bool IsConnectedToEdge(IEnumerable<GraphEdge> edges, Point3D p)
        {
            foreach (GraphEdge e in edges)
            {
                if (e.start.Equals(p, TopologyAnalysis._NeighbouringTolerance) || e.end.Equals(p, TopologyAnalysis._NeighbouringTolerance))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// After each split the scan restarts, because the list has grown and the edge just cut may
        /// be cut again at another point. The loop ends once no pair can be split. Each split
        /// therefore costs a new quadratic scan.
        /// </summary>
        public static void SplitEdges(List<GraphEdge> edges)
        {
            bool needsToLoop = true;
            while (needsToLoop)
            {
                needsToLoop = false;

                // Only the edges present at the start of this pass are compared. This holds within
                // a pass because every split immediately breaks out of both loops.
                int upperBound = edges.Count;

                for (int i = 0; i < upperBound - 1; i++)
                {
                    for (int j = i + 1; j < upperBound; j++)
                    {
                        GraphEdge e3 = new GraphEdge();

                        if (SplitEdgeIfVertexOfOtherEdgeIsOnConnectingLine(edges[i], edges[j], e3))
                        {
                            edges.Add(e3);
                            needsToLoop = true;
                            break;
                        }
                    }

                    if (needsToLoop)
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Wählt alle gleichen graph edges in einer gegebenen Menge aus, um diese im File (TopologyAnalysis.cs) richtig zu verarbeiten
        /// aus der Eingabemenge edges wird die Menge edgeDuplicates gefüllt
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="edgeDuplicates"></param>
        private void FindDuplicates(List<GraphEdge> edges, List<GraphEdge> edgeDuplicates)
        {
            if (edges.Count < 2)
                return;
            for (int i = 0; i < edges.Count - 1; i++)
            {
                for (int j = i + 1; j < edges.Count; j++)
                {
                    if (((edges[i].start.DistanceTo(edges[j].start) < _DistanceTolerance) && (edges[i].end.DistanceTo(edges[j].end) < _DistanceTolerance)) ||
                    ((edges[i].start.DistanceTo(edges[j].end) < _DistanceTolerance) && (edges[i].end.DistanceTo(edges[j].start) < _DistanceTolerance)))
                    {
                        edgeDuplicates.Add(edges[i]);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Every id in an edge's surfaceIDs must lie in the range [0, surfaceNormals.Count). The
        /// list at index i holds private copies of the edges of surface i, because
        /// SurfaceOrientation reverses and consumes the list it is given.
        /// </summary>
        private static void CreateSurfaceOrientationFromEdges(in List<GraphEdge> edges, in List<UnitVector3D> surfaceNormals,
            out List<SurfaceOrientation> surfaceOrientations, bool userWantsToInvertOrientation = false)
        {
            // creatint a seperate neighborhood edge set by copying all edges with surface id 0.. n //
            List<List<GraphEdge>> edgesForOrientations = new List<List<GraphEdge>>();

            // create two dimensional list by using a one dimensional and integrate it in the other one //
            for (int i = 0; i < surfaceNormals.Count; i++)
            {
                edgesForOrientations.Add(new List<GraphEdge>());
            }

            // copy every edge into the edge list of each of its surfaces //
            foreach (GraphEdge e in edges)
            {
                foreach (int i in e.surfaceIDs)
                {
                    GraphEdge copiedEdge = new GraphEdge(e.start, e.end);
                    // Each copy carries only the one surface id it is filed under.
                    copiedEdge.surfaceIDs.AddRange(new List<int> { i });
                    edgesForOrientations[i].Add(copiedEdge);
                }
            }

            // now we create a surface orientation for every surface //
            surfaceOrientations = new List<SurfaceOrientation>();

            for (int index = 0; index < edgesForOrientations.Count; index++)
            {
                surfaceOrientations.Add(new SurfaceOrientation(edgesForOrientations[index], surfaceNormals[index], userWantsToInvertOrientation));
            }
        }

        #endregion


        #region methods for extracting the graph information from data points form Bars and Panels

        public static void ExtractGraphEdgesFromBars(in ReadOnlyCollection<IBar> bars, List<GraphEdge> edges)
        {
            // testModel is always false here, so every bar becomes an edge.
            bool testModel = false;

            int barCounter = 0;
            foreach (var bar in bars)
            {
                //in test mode, we ignore the first bar //
                if (barCounter == 0 && testModel)
                    barCounter++;
                else
                {
                    edges.Add(new GraphEdge(new Point3D(bar.Route.Start.X, bar.Route.Start.Y, bar.Route.Start.Z), new Point3D(bar.Route.End.X, bar.Route.End.Y, bar.Route.End.Z), bar));
                    barCounter++;
                }
            }
        }

        private void CollectAllGraphEdgesOfPanels(in ReadOnlyCollection<IPanel> panels, List<UnitVector3D> surfaceNormals, List<GraphEdge> panelEdges)
        {
            int s = 0;
            foreach (IPanel iPanel in panels)
            {
                IPlanarSurface planarSurface = iPanel.Surface;
                surfaceNormals.Add(planarSurface.Normal);
                foreach (LineSegment3D lsa in planarSurface.Geometry.GetSegments())
                {
                    panelEdges.Add(new GraphEdge(lsa.StartPoint, lsa.EndPoint, s, iPanel, planarSurface.Normal, lsa));
                }
                s++;
            }
        }


        /// <summary>
        /// Panel segments with no matching edge in either direction become IS_SEGMENT_ON_ELEMENT
        /// edges so the outline stays closed. Their panel data is cleared here and added back once
        /// by AddSurfaceInformationToGraphEdge.
        /// </summary>
        private void AddDummyGraphEdgesForDeletedBars(List<GraphEdge> edges, List<GraphEdge> panelEdges)
        {
            for (int i = 0; i < panelEdges.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < edges.Count; j++)
                {
                    if (((panelEdges[i].start.DistanceTo(edges[j].start) < _DistanceTolerance) && (panelEdges[i].end.DistanceTo(edges[j].end) < _DistanceTolerance)) ||
                        ((panelEdges[i].start.DistanceTo(edges[j].end) < _DistanceTolerance) && (panelEdges[i].end.DistanceTo(edges[j].start) < _DistanceTolerance)))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // We need this g child object to set graph edge type to "IS_SEGMENT_ON_ELEMENT" //
                    // to distinguish between both cases 'IS_GRAPH_EDGE_ON_ELEMENT & IS_SEGMENT_ON_SURFACE', //
                    // when a graph edge is a seperation line between two bars.
                    edges.Add(GraphEdge.CopyFrom(panelEdges[i]));
                    edges[edges.Count - 1].graphEdgeType = GraphEdge.GraphEdgeType.IS_SEGMENT_ON_ELEMENT;

                    // empty panel information //
                    edges[edges.Count - 1].panelRefs.Clear();
                    edges[edges.Count - 1].surfaceIDs.Clear();
                    edges[edges.Count - 1].surfaceNormals.Clear();
                }
            }

            // The new edges can overlap bar edges or each other, so splitting again can create new
            // duplicates. The loop below removes them.
            SplitEdges(edges);

            // check for duplicates in edges and remove item which has IS_SEGMENT_ON_ELEMENT edge type; otherwise remove second item of two duplicates //
            bool alreadyRemoved;
            do
            {
                alreadyRemoved = false;
                for (int i = 0; i < edges.Count - 1; i++)
                {
                    for (int j = i + 1; j < edges.Count; j++)
                    {
                        if (((edges[i].start.DistanceTo(edges[j].start) < _DistanceTolerance) && (edges[i].end.DistanceTo(edges[j].end) < _DistanceTolerance)) ||
                            ((edges[i].start.DistanceTo(edges[j].end) < _DistanceTolerance) && (edges[i].end.DistanceTo(edges[j].start) < _DistanceTolerance)))
                        {
                            // When two edges coincide, a bar edge is kept in preference to a
                            // segment edge. If neither is a segment edge, the later one is
                            // dropped. The scan restarts after every removal because indices have
                            // shifted.
                            if (edges[i].graphEdgeType == GraphEdge.GraphEdgeType.IS_SEGMENT_ON_ELEMENT)
                            {
                                edges.RemoveAt(i);
                                alreadyRemoved = true;
                                break;
                            }
                            else
                            {
                                edges.RemoveAt(j);
                                alreadyRemoved = true;
                                break;
                            }
                        }
                    }
                    if (alreadyRemoved)
                    {
                        break;
                    }
                }
            } while (alreadyRemoved);
        }

        /// <summary>
        /// An edge that coincides with a segment shared by two or more panels is marked internal.
        /// This is what later makes vertices internal or external.
        /// </summary>
        private void DetectInternalEdges(List<GraphEdge> edges, List<GraphEdge> panelEdges)
        {
            List<GraphEdge> edgeDuplicates = new List<GraphEdge>();
            FindDuplicates(panelEdges, edgeDuplicates);
            for (int i = 0; i < edges.Count; i++)
            {
                for (int j = 0; j < edgeDuplicates.Count; j++)
                {
                    if (((edges[i].start.DistanceTo(edgeDuplicates[j].start) < _DistanceTolerance) && (edges[i].end.DistanceTo(edgeDuplicates[j].end) < _DistanceTolerance)) ||
                        ((edges[i].start.DistanceTo(edgeDuplicates[j].end) < _DistanceTolerance) && (edges[i].end.DistanceTo(edgeDuplicates[j].start) < _DistanceTolerance)))
                    {
                        edges[i].isInternalEdge = true;
                        break;
                    }
                }
            }
        }

        private void AddSurfaceInformationToGraphEdge(List<GraphEdge> edges, List<GraphEdge> panelEdges)
        {
            for (int i = 0; i < panelEdges.Count; i++)
            {
                for (int j = 0; j < edges.Count; j++)
                {
                    if (((panelEdges[i].start.DistanceTo(edges[j].start) < _DistanceTolerance) && (panelEdges[i].end.DistanceTo(edges[j].end) < _DistanceTolerance)) ||
                        ((panelEdges[i].start.DistanceTo(edges[j].end) < _DistanceTolerance) && (panelEdges[i].end.DistanceTo(edges[j].start) < _DistanceTolerance)))
                    {
                        // Each panel segment adds its surface data only to the first matching
                        // edge. A shared segment therefore gives that edge one entry per panel.
                        edges[j].surfaceIDs.AddRange(panelEdges[i].surfaceIDs);
                        edges[j].panelRefs.AddRange(panelEdges[i].panelRefs);
                        edges[j].surfaceNormals.AddRange(panelEdges[i].surfaceNormals);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. Panel segments are split before the comparisons so pieces match bar
        /// pieces. Dummies are added before surface data so that they receive it too. Detached
        /// edges are removed last, after every edge is present.
        /// </summary>
        private void PostProcessingGraphEdgesFromElement(in ReadOnlyCollection<IPanel> panels, List<UnitVector3D> surfaceNormals, List<GraphEdge> edges, bool addDummies)
        {
            List<GraphEdge> panelEdges = new List<GraphEdge>();

            CollectAllGraphEdgesOfPanels(panels, surfaceNormals, panelEdges);

            // Panel segments are split among themselves only. Matching against bar edges relies on
            // both sides having been split at the same points.
            SplitEdges(panelEdges);

            if (addDummies)
            {
                AddDummyGraphEdgesForDeletedBars(edges, panelEdges);
            }

            DetectInternalEdges(edges, panelEdges);

            AddSurfaceInformationToGraphEdge(edges, panelEdges);

            RemoveDetachedEdges(edges);
        }

        /// <summary>
        /// Create new topology of a Bar Group from an IElement (Element or Geometry object).
        /// </summary>
        /// <param name="element"></param>
        /// <param name="bar1"></param>
        /// <param name="bar2"></param>
        /// <returns></returns>
        public TopologicalModel GetTopologyFromElement(IElement element, IBar bar1, IBar bar2)
        {
            List<GraphEdge> edges = new List<GraphEdge>();

            // determine graph edges from the bars //
            ExtractGraphEdgesFromBars(element.Bars, edges);

            // reorder edges - edges which crosses each other and vertices on lines should be splitted //
            SplitEdges(edges);

            List<UnitVector3D> surfaceNormals = new List<UnitVector3D>();

            bool addDummies = true;

            PostProcessingGraphEdgesFromElement(element.Panels, surfaceNormals, edges, addDummies);


            // creating a surface orientation //
            CreateSurfaceOrientationFromEdges(in edges, in surfaceNormals, out List<SurfaceOrientation> edgesForSurfaceOrientations);


            ////////////////////////////////// Determine start vertex and edge ///////////////////////////////////////

            // working with an orientation, and the logic of two boolean vectors //
            IReadOnlyList<GraphEdge> newEdges = new ReadOnlyCollection<GraphEdge>(edges);
            VertexOrientation vertexOrientation = new VertexOrientation(in newEdges, in edgesForSurfaceOrientations);

            // 'flipOrientation' flips the whole orientation if true //
            bool flipOrientation = false;

            //-----> No start edge given? <------//
            // Start search -> Finde Start vertex of third bar and get the direction  //
            // Then find indice of the start edge of the graph with the help of the neighbor vertex // 

            Point3D? startPointOfThirdBar = null;

            //-----> Start edge given? <-----//
            // Start search -> Start vertex is get by getting the end point of the first bar c //
            // Then find indice of the start edge of the graph with the help of the start vertex and indice of the first bar //

            // Needed to check if bars (both end vertexes) are geometrically connected at all!
            if (bar1 != null && bar2 != null)
            {
                startPointOfThirdBar = bar1.Route.GetConnectionVertex(bar2.Route);

                if (startPointOfThirdBar.Value.IsNull())
                {
                    return null;
                }

                // Start process for new start edge! New start edge is needed to CheckValidityToDetermineOrientation! //

                LineSegment3D startEdge3D;

                // The start edge is oriented away from the connection point, because
                // FindDirectedEdge compares directions.
                if (startPointOfThirdBar.Value.Equals(bar1.Route.Start, 0.000001))
                {
                    startEdge3D = new LineSegment3D(bar1.Route.Start, bar1.Route.End);
                }
                else
                {
                    startEdge3D = new LineSegment3D(bar1.Route.End, bar1.Route.Start);
                }

                if (!vertexOrientation.CheckValidityToDetermineOrientation(startEdge3D))
                {
                    // Start edge is not valid to analyse topology! //
                    return null;
                }
                else
                {
                    // if the start edge direction differs from the right-handled-rule (which means when the surface normal vector is not equal
                    // to the corss-product of the edge direction (starts from the start vertex) and the direction of the second edge),
                    // we know that the whole orientation should be flip
                    flipOrientation = vertexOrientation.FlipOrientation(startEdge3D);

                    if (flipOrientation)
                    {
                        // Inverting rebuilds the surface orientations with negated normals, and
                        // then the vertex orientation, because the sorted edge order round each
                        // vertex depends on them.
                        CreateSurfaceOrientationFromEdges(in edges, in surfaceNormals, out edgesForSurfaceOrientations, flipOrientation);

                        // Updating vertex orientation, too! //
                        newEdges = new ReadOnlyCollection<GraphEdge>(edges);
                        vertexOrientation = new VertexOrientation(in newEdges, in edgesForSurfaceOrientations);
                    }
                }
            }

            // collecting the vertices which will be inside of the graph and should be proceed //
            List<GraphVertex> vertices = new List<GraphVertex>();

            // List with all indices for building nodes with a breath first search //
            List<Generation> generations = new List<Generation>();

            GraphVertex start = null;

            foreach (VertexWithAllEdges currentVertex in vertexOrientation.uniqueVertices)
            {
                if (!currentVertex.isInternalVertex)
                {
                    //when range is small enough, we add the new vertex into the orientation //
                    if (!startPointOfThirdBar.HasValue || currentVertex.position.DistanceTo(startPointOfThirdBar.Value) < _DistanceTolerance)
                    {
                        var pos = currentVertex.position;
                        var graph = new List<GraphEdge>();
                        var index = 0;
                        var move = new Point3D();
                        start = new GraphVertex(pos, graph, index, move);
                        break;
                    }
                }
            }

            if (start == null)
            {
                return null;
            }

            // add the vertex into the graph //
            vertices.Add(start);

            //list of all generations - is a Generation object and will stored the 'Index' //
            generations.Add(new Generation(new List<int> { start.index }));

            BuildGraphWithBreadthFirstSearchAndAdjacency(edges, vertices, generations, vertexOrientation);
            
            // edges is passed on after the graph search has set alreadyProcessed and the end
            // indices on it.
            return new TopologicalModel(element.Bars.ToList(), edges, vertices, generations, flipOrientation);
        }
        #endregion

        #region methods for building a topologic model with surfaces / regions


        private static void ExtractGraphEdgesFromSurfaces(List<IPlanarSurface> surfaces ,List<UnitVector3D> surfaceNormals, List<GraphEdge> edges)
        {
            int surfaceId = 0;
            foreach (IPlanarSurface planarSurface in surfaces)
            {
                Region3D region = planarSurface.Geometry;
                surfaceNormals.Add(planarSurface.Normal);
                // get all border segments //
                foreach (LineSegment3D lsa in region.GetSegments())
                {
                    edges.Add(new GraphEdge(lsa.StartPoint, lsa.EndPoint, surfaceId, planarSurface.Normal, lsa));
                }

                surfaceId++;
            }
        }


        private void ExtractGraphEdgesFromRegions(List<Region3D> regions, List<UnitVector3D> surfaceNormals, List<GraphEdge> edges)
        {
            int surfaceId = 0;
            foreach (Region3D r in regions)
            {
                // store every normal with the same index as the edge //
                surfaceNormals.Add(r.Normal);

                // get all border segments //
                foreach (LineSegment3D lsa in r.GetSegments())
                {
                    edges.Add(new GraphEdge(lsa.StartPoint, lsa.EndPoint, surfaceId, r.Normal, lsa));
                }

                surfaceId++;
            }
        }

        /// <summary>
        /// Merging leaves one edge per position, marked internal, holding the surface ids and
        /// normals of both. The scan restarts after each merge so that indices stay valid. A third
        /// coincident edge is merged in a later pass.
        /// </summary>
        private static void RemoveEdgeDuplicatesFromSurfaceEdgesByMerging(List<GraphEdge> edges)
        {
            bool alreadyRemoved = true;
            while (alreadyRemoved)
            {
                int upperBound = edges.Count();
                alreadyRemoved = false;
                for (int i = 0; i < upperBound - 1; i++)
                {
                    for (int j = i + 1; j < upperBound; j++)
                    {
                        if (((edges[i].start.DistanceTo(edges[j].start) < _DistanceTolerance) && (edges[i].end.DistanceTo(edges[j].end) < _DistanceTolerance)) ||
                        ((edges[i].start.DistanceTo(edges[j].end) < _DistanceTolerance) && (edges[i].end.DistanceTo(edges[j].start) < _DistanceTolerance)))
                        {
                            alreadyRemoved = true;
                            edges[i].isInternalEdge = true;
                            edges[i].surfaceIDs.AddRange(edges[j].surfaceIDs);
                            edges[i].surfaceNormals.AddRange(edges[j].surfaceNormals);
                            edges.Remove(edges[j]);
                            break;
                        }
                    }
                    if (alreadyRemoved)
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Edges are split before merging so that partly overlapping borders of adjacent surfaces
        /// become identical pieces that can be merged.
        /// </summary>
        private static (List<GraphEdge> edges, List<UnitVector3D> surfaceNormals) PrepareEdgesAndNormals(List<IPlanarSurface> surfaces)
        {
            List<GraphEdge> edges = new List<GraphEdge>();
            List<UnitVector3D> surfaceNormals = new List<UnitVector3D>();

            // collect all outer graph edges from the surfaces, which we need for topological model //
            ExtractGraphEdgesFromSurfaces(surfaces, surfaceNormals ,edges);

            // reorder graph edges - edges which crosses each other and vertices on lines should be splitted //
            SplitEdges(edges);

            // merging duplicate edges and set isInternalEdge to true //
            RemoveEdgeDuplicatesFromSurfaceEdgesByMerging(edges);

            return (edges, surfaceNormals);
        }

        private static VertexOrientation CreateVertexOrientation(List<GraphEdge> edges, List<UnitVector3D> surfaceNormals, bool invertOrientation)
        {
            CreateSurfaceOrientationFromEdges(in edges, in surfaceNormals,
                out List<SurfaceOrientation> edgesForSurfaceOrientations, userWantsToInvertOrientation: invertOrientation);

            IReadOnlyList<GraphEdge> newEdges = new ReadOnlyCollection<GraphEdge>(edges);
            return new VertexOrientation(in newEdges, in edgesForSurfaceOrientations);
        }

        /// <summary>
        /// The start vertex gets index 0 and an incoming point at the origin. Each call needs its
        /// own edge list, because the search changes the edges.
        /// </summary>
        private TopologicalModel CreateTopologicalModel(Point3D startPoint, List<IPlanarSurface> surfaces, List<GraphEdge> edges, VertexOrientation vertexOrientation, bool invertOrientation)
        {
            GraphVertex start = new GraphVertex(startPoint, new List<GraphEdge>(), 0, new Point3D());

            // collecting the vertices which will be inside of the graph and should be proceed //
            List<GraphVertex> vertices = new List<GraphVertex>();

            // add the vertex into the graph //
            vertices.Add(start);

            // List with all indices for building nodes with a breath first search //
            List<Generation> generations = new List<Generation>();

            // list of all generations - is a Generation object and will stored the 'Index' //
            generations.Add(new Generation(new List<int> { start.index }));

            BuildGraphWithBreadthFirstSearchAndAdjacency(edges, vertices, generations, vertexOrientation);

            return new TopologicalModel(surfaces, edges, vertices, generations, invertOrientation);
        }

        /// <summary>
        /// This method moves startway through all possible vertices and tries to create topology with all geometries, what we need
        /// to create the model.In this way user can come to the model and decide which one is right, or because of graphics we can
        /// display every possivle topology and let user leave the topologies he do not want.
        /// </summary>
        /// <param name="surfaces"></param>
        /// <param name="invertOrientation"></param>
        /// <returns></returns>
        public List<TopologicalModel> GetTopologiesFromSurfaces(List<IPlanarSurface> surfaces, bool invertOrientation)
        {
            var (edges, surfaceNormals) = PrepareEdgesAndNormals(surfaces);

            // creating a surface orientation //
            VertexOrientation vertexOrientation = CreateVertexOrientation(edges, surfaceNormals, invertOrientation);

            List<TopologicalModel> outlineTopologies = new List<TopologicalModel>();

            // One model is built per external vertex, each on its own copy of the edges. The
            // shared vertexOrientation is only read by the search.
            foreach (VertexWithAllEdges start in vertexOrientation.uniqueVertices)
            {
                if (!start.isInternalVertex)
                {
                    List<GraphEdge> edgesCopy = new List<GraphEdge>();

                    foreach (GraphEdge e in edges)
                    {
                        // We need a copy of every edge, because we differentiate between algorithm analysis //
                        // and the real geometry edges //
                        edgesCopy.Add(GraphEdge.CopyFrom(e));
                    }

                    TopologicalModel outlineTopology = CreateTopologicalModel(start.position, surfaces, edgesCopy, vertexOrientation, invertOrientation);

                    outlineTopologies.Add(outlineTopology);
                }
            }

            return outlineTopologies;
        }
        
        public TopologicalModel GetTopologyFromSurfaces(List<IPlanarSurface> surfaces, LineSegment3D startEdge)
        {
            if (startEdge is null)
                throw new ArgumentNullException(nameof(startEdge));

            var (edges, surfaceNormals) = PrepareEdgesAndNormals(surfaces);

            // creating a surface orientation //
            VertexOrientation vertexOrientation = CreateVertexOrientation(edges, surfaceNormals, false);

            bool invertOrientation;

            // working with an orientation, and the logic of two boolean vectors //
            if (!vertexOrientation.CheckValidityToDetermineOrientation(startEdge))
            {
                // Start edge is not valid to analyse topology! //
                return null;
            }
            else
            {
                // if the start edge direction differs from the right-handled-rule (which means when the surface normal vector is not equal
                // to the corss-product of the edge direction (starts from the start vertex) and the direction of the second edge),
                // we know that the whole orientation should be flip
                invertOrientation = vertexOrientation.FlipOrientation(startEdge);
                // Inverting recreates the orientation from the same edges with negated normals.
                // The edges themselves are not reordered.
                if (invertOrientation)
                {
                    // Updating vertex orientation, do be inverted topologies //
                    vertexOrientation = CreateVertexOrientation(edges, surfaceNormals, true);
                }
            }

            // Here the search runs on edges directly, not on a copy, so they carry its results
            // afterwards.
            return CreateTopologicalModel(startEdge.StartPoint, surfaces, edges, vertexOrientation, invertOrientation);
        }

        /// <summary>
        /// This returns null rather than an empty list when the input is missing or empty, or when
        /// nothing matches.
        /// </summary>
        public List<TopologicalModel> FindSimilar(TopologicalModel referenceModel, ICollection<TopologicalModel> models)
        {
            if (referenceModel == null || models == null || models.Count == 0)
            {
                return null;
            }

            var similarModels = new List<TopologicalModel>();
            foreach (TopologicalModel model in models)
            {
                if (model.IsEqual(referenceModel))
                {
                    similarModels.Add(model);
                }
            }

            if (similarModels.Count == 0)
            {
                return null;
            }

            return similarModels;
        }    


        public TopologicalModel GetTopologyFromRegions(List<Region3D> regions)
        {
            List<GraphEdge> edges = new List<GraphEdge>();
            List<UnitVector3D> surfaceNormals = new List<UnitVector3D>();

            // collect all outer graph edges from the regions, which we need for topological model //
            ExtractGraphEdgesFromRegions(regions, surfaceNormals, edges);

            // reorder graph edges - edges which crosses each other and vertices on lines should be splitted //
            SplitEdges(edges);

            // merging duplicate edges and set isInternalEdge to true //
            RemoveEdgeDuplicatesFromSurfaceEdgesByMerging(edges);


            // creating a surface orientation //
            CreateSurfaceOrientationFromEdges(in edges, in surfaceNormals, out var edgesForSurfaceOrientations);

            
            /////////////////////////////// Initialize vertexes and find start vertex ////////////////////////////


            // working with an orientation, and the logic of two boolean vectors //
            IReadOnlyList<GraphEdge> newEdges = new ReadOnlyCollection<GraphEdge>(edges);
            VertexOrientation vertexOrientation = new VertexOrientation(in newEdges, in edgesForSurfaceOrientations);


            // Only the first external vertex is used, and the method returns on it. If every
            // vertex is internal, the exception below is thrown.
            foreach (VertexWithAllEdges start in vertexOrientation.uniqueVertices)
            {
                if (!start.isInternalVertex)
                {
                    List<GraphEdge> edgesCopy = new List<GraphEdge>();

                    foreach (GraphEdge e in edges)
                    {
                        // We need a copy of every edge, because we differentiate between algorithm analysis //
                        // and the real geometry edges //
                        edgesCopy.Add(GraphEdge.CopyFrom(e));
                    }

                    // collecting the vertices which will be inside of the graph and should be proceed //
                    List<GraphVertex> vertices = new List<GraphVertex>();

                    GraphVertex startGraph = new GraphVertex(start.position, new List<GraphEdge>(), 0, new Point3D());

                    // add the vertex into the graph //
                    vertices.Add(startGraph);

                    // List with all indices for building nodes with a breath first search //
                    List<Generation> generations = new List<Generation>();

                    // list of all generations - is a Generation object and will stored the 'Index' //
                    generations.Add(new Generation(new List<int> { startGraph.index }));

                    BuildGraphWithBreadthFirstSearchAndAdjacency(edgesCopy, vertices, generations, vertexOrientation);

                    return new TopologicalModel(regions, edgesCopy, vertices, generations, false);
                }
            }

            throw new Exception("Couldn't create topological model");
        }
        #endregion

        #region Classes for Neighborhood
        public class GraphEdge
        {
            public IBar referencedBar;
            public ISegment3D referencedSegment;
            public List<int> surfaceIDs = new List<int>();
            public List<IPanel> panelRefs = new List<IPanel>();
            private LineSegment3D _Segment = null;
            public Point3D start;
            public int startIndex;
            public Point3D end;
            public int endIndex;
            public bool alreadyProcessed;
            public GraphEdgeType graphEdgeType = GraphEdgeType.NONE;
            public List<UnitVector3D> surfaceNormals = new List<UnitVector3D>();
            public bool isInternalEdge;
            public bool alreadySplit;
            public Point3D startBeforeSplit;
            public Point3D endBeforeSplit;
            public GraphEdge() { }

            public GraphEdge(Point3D start, Point3D end)
            {
                this.start = start;
                this.end = end;
            }

            public GraphEdge(Point3D start, Point3D end, IBar referencedBar)
            {
                this.start = start;
                this.end = end;
                this.referencedBar = referencedBar;
                graphEdgeType = GraphEdgeType.IS_BAR_ON_ELEMENT;
            }

            public GraphEdge(Point3D start, Point3D end, int surfaceID, IPanel iPanel, UnitVector3D surfaceNormal, ISegment3D referencedSegment)
            {
                this.start = start;
                this.end = end;
                surfaceIDs.Add(surfaceID);
                panelRefs.Add(iPanel);
                surfaceNormals.Add(surfaceNormal);
                this.referencedSegment = referencedSegment;
                graphEdgeType = GraphEdgeType.IS_SEGMENT_ON_ELEMENT;
            }

            public GraphEdge(Point3D start, Point3D end, int surfaceID, UnitVector3D surfaceNormal, ISegment3D referencedSegment)
            {
                this.start = start;
                this.end = end;
                surfaceIDs.Add(surfaceID);
                surfaceNormals.Add(surfaceNormal);
                this.referencedSegment = referencedSegment;
                graphEdgeType = GraphEdgeType.IS_SEGMENT_ON_SURFACE;
            }
            /// <summary>
            /// The segment is created on the first call only, from the start and end at that time.
            /// </summary>
            internal LineSegment3D AsLineSegment()
            {
                if (_Segment is null)
                {
                    _Segment = new LineSegment3D(start, end);
                }
                return _Segment;
            }

            // only for performance! //

            public static GraphEdge CopyFrom(GraphEdge other)
            {
                GraphEdge copy = new GraphEdge(new Point3D(other.start.X, other.start.Y, other.start.Z), new Point3D(other.end.X, other.end.Y, other.end.Z));
                copy.alreadySplit = other.alreadySplit;
                copy.surfaceIDs.AddRange(other.surfaceIDs);
                copy.surfaceNormals.AddRange(other.surfaceNormals);
                copy.panelRefs.AddRange(other.panelRefs);
                copy.referencedSegment = other.referencedSegment;
                copy.graphEdgeType = other.graphEdgeType;
                copy.isInternalEdge = other.isInternalEdge;

                if (other.alreadySplit)
                {
                    copy.startBeforeSplit = new Point3D(other.startBeforeSplit.X, other.startBeforeSplit.Y, other.startBeforeSplit.Z);
                    copy.endBeforeSplit = new Point3D(other.endBeforeSplit.X, other.endBeforeSplit.Y, other.endBeforeSplit.Z);
                }
                return copy;
            }

            /// <summary>
            /// The lists are appended, not replaced, so calling this twice on one edge duplicates
            /// entries.
            /// </summary>
            public void CopyEdgeRefFrom(GraphEdge other)
            {
                this.alreadySplit = other.alreadySplit;
                this.graphEdgeType = other.graphEdgeType;
                this.surfaceNormals.AddRange(other.surfaceNormals);
                this.surfaceIDs.AddRange(other.surfaceIDs);
                if (other.graphEdgeType == GraphEdgeType.IS_BAR_ON_ELEMENT)
                {
                    this.referencedBar = other.referencedBar;
                    this.panelRefs.AddRange(other.panelRefs);
                }
                if (other.graphEdgeType == GraphEdgeType.IS_SEGMENT_ON_ELEMENT)
                {
                    this.referencedSegment = other.referencedSegment;
                    this.panelRefs.AddRange(other.panelRefs);
                }
                if (other.graphEdgeType == GraphEdgeType.IS_SEGMENT_ON_SURFACE)
                {
                    this.referencedSegment = other.referencedSegment;
                }
            }
            public enum GraphEdgeType
            {
                IS_BAR_ON_ELEMENT,
                IS_SEGMENT_ON_ELEMENT,
                IS_SEGMENT_ON_SURFACE,
                NONE
            }
        }

        public class GraphVertex
        {
            public List<GraphEdge> adjacentEdges { get; } = new List<GraphEdge>();

            public GraphVertex(Point3D p, List<GraphEdge> adjacentEdges, int index, Point3D incoming)
            {
                this.p = p;
                // The list passed in is stored, not copied. The caller's list and adjacentEdges
                // are the same object.
                this.adjacentEdges = adjacentEdges;
                this.index = index;
                this.incoming = incoming;
            }

            public Point3D p { get; }

            public int index { get; }
            public Point3D incoming { get; }
        }

        /// <summary>
        /// The entries are indices into the vertices list built by the search. Generation n holds
        /// the vertices first reached in n steps.
        /// </summary>
        public class Generation
        {
            public List<int> vertexIndices = new List<int>();

            public Generation() { }

            public Generation(List<int> vertexIndices)
            {
                this.vertexIndices = vertexIndices;
            }
        }

        /// <summary>
        /// The first constructor argument receives the index of the vertex that found the edge.
        /// incoming is that vertex's position and becomes the new vertex's incoming point, which
        /// FindPosition uses as the reference direction.
        /// </summary>
        public class NewVertices
        {
            public int processedGenerationIndex;
            public GraphEdge graphEdgeRef;
            public bool isPointingTowardsNewVertex;
            public Point3D incoming;
            public Point3D start;
            public Point3D end;
            public NewVertices(int processedGenerationIndex, GraphEdge graphEdgeRef, bool isPointingTowardsNewVertex, Point3D incoming, Point3D start, Point3D end)
            {
                this.processedGenerationIndex = processedGenerationIndex;
                this.graphEdgeRef = graphEdgeRef;
                this.isPointingTowardsNewVertex = isPointingTowardsNewVertex;
                this.incoming = incoming;
                this.start = start;
                this.end = end;
            }
        }
        #endregion

        #region Classes for Surfaces
        public class SurfaceOrientation
        {
            private List<Tuple<GraphEdge, GraphEdge>> surfaceEdgeNeighbors; // save the two directed edges for every surface normal //
            private Tuple<GraphEdge, GraphEdge> needsToBeFlipped; // one rule does not match with right-hand-rule //
            private UnitVector3D Normal { get; }
            public SurfaceOrientation(List<GraphEdge> surfaceEdges, UnitVector3D normal, bool userWantsToInvertOrientation)
            {

                if (userWantsToInvertOrientation)
                {
                    // Negating the normal reverses the sign of every right-hand-rule test below,
                    // so the whole chain orientation of this surface is mirrored.
                    Vector3D invertedNormal = -1 * normal;
                    Normal = new UnitVector3D(invertedNormal.X, invertedNormal.Y, invertedNormal.Z);
                }
                else
                {
                    Normal = normal;
                }

                // create a closed chain: at the end edges of orientaion loop has to be in right direction //
                // Choose right directions for all edges in this chain //
                // Saving all neighbor edges in a list //

                // List with all edges in chain order //
                List<GraphEdge> orientation = new List<GraphEdge>();

                //start with first index - point a //
                GraphEdge currentEdge = surfaceEdges[0];
                orientation.Add(currentEdge);
                surfaceEdges.RemoveAt(0);

                // Precondition: the edges of one surface must form a single chain that continues
                // from the current end. If no remaining edge touches currentEdge.end, the for loop
                // removes nothing and the remaining edges are left out of the chain.
                while (surfaceEdges.Count > 0)
                {
                    int edgesLeft = surfaceEdges.Count;
                    for (int j = 0; j < surfaceEdges.Count; j++)
                    {
                        //compare all edges with the current one to decide if they can be chained, or if they need to be fliped! //

                        // both edges have the same orientation; the next edge is taken as it is //
                        if (currentEdge.end.DistanceTo(surfaceEdges[j].start) < _DistanceTolerance)
                        {
                            currentEdge = surfaceEdges[j];
                            orientation.Add(currentEdge);
                            surfaceEdges.RemoveAt(j);
                            break;
                        }
                        // both edges are differently orientated; the next edge is flipped //
                        else if (currentEdge.end.DistanceTo(surfaceEdges[j].end) < _DistanceTolerance)
                        {
                            currentEdge = surfaceEdges[j];
                            Point3D store = currentEdge.start;
                            Point3D store2 = currentEdge.end;
                            currentEdge.end = store;
                            currentEdge.start = store2;
                            orientation.Add(currentEdge);
                            surfaceEdges.RemoveAt(j);
                            break;
                        }
                    }

                    if (surfaceEdges.Count == edgesLeft)
                    {
                        break;
                    }
                }


                //write neighbors in list surfaceEdgeNeighbors//
                surfaceEdgeNeighbors = new List<Tuple<GraphEdge, GraphEdge>>();

                for (int k = 0; k < orientation.Count; k++)
                {
                    if (k == orientation.Count - 1)
                    {
                        // Both edges of each tuple start at the shared corner. Item1 is edge k
                        // reversed so that it runs from its end back to its start, and Item2 is
                        // the following edge as chained. The last tuple wraps round to edge 0, so
                        // the chain is treated as a closed loop.
                        surfaceEdgeNeighbors.Add(new Tuple<GraphEdge, GraphEdge>(new GraphEdge(orientation[k].end, orientation[k].start, null), new GraphEdge(orientation[0].start, orientation[0].end, null)));
                    }
                    else
                    {
                        surfaceEdgeNeighbors.Add(new Tuple<GraphEdge, GraphEdge>(new GraphEdge(orientation[k].end, orientation[k].start, null), new GraphEdge(orientation[k + 1].start, orientation[k + 1].end, null)));
                    }
                }

                //check the neighbors if arrows are pointing towards same direction //
                int validation = 0;
                double turning = 0;
                foreach (Tuple<GraphEdge, GraphEdge> edges in surfaceEdgeNeighbors)
                {
                    var _Vector = edges.Item1.start.VectorTo(edges.Item1.end);
                    UnitVector3D normVector = _Vector.AsUnitVector();

                    // 2.  Vector //
                    _Vector = edges.Item2.start.VectorTo(edges.Item2.end);
                    UnitVector3D normVector2 = _Vector.AsUnitVector();


                    // The absolute value makes opposite directions count as parallel too. A
                    // validator near 1 means the two edges at a corner are collinear, for example
                    // two halves of a split edge, and their cross product would give no usable
                    // turn direction.
                    double validator = Math.Abs(normVector.ScalarProduct(normVector2)); // if validator equal to 1, both edges are parallel //

                    if (Math.Abs(1 - validator) < _DistanceTolerance)
                    {
                        continue;
                    }
                    else
                    {
                        // rule about right-hand-rule: (cross product of the next edge start and edge end with the surface normal should be equal to the first one calculated with the start-end vertexes fo the edge) //

                        UnitVector3D surfaceEdgesVectorProduct = normVector.VectorProduct(normVector2);

                        // Worked example: a unit square in the XY plane with normal +Z, chained
                        // counterclockwise. At corner (1,0) Item1 points back along (-1,0,0) and
                        // Item2 points along (0,1,0). The cross product is (0,0,-1), and its
                        // scalar product with +Z is -1, so this corner counts as wrong. All four
                        // corners count the same way.
                        double turn = Math.Acos(Math.Max(-1.0, Math.Min(1.0, -normVector.ScalarProduct(normVector2))));
                        if (surfaceEdgesVectorProduct.ScalarProduct(Normal) < 0)
                        {
                            validation++; // for every wrong orientation //
                            turning += turn;
                        }
                        else
                        {
                            turning -= turn;
                        }
                    }
                }

                //needsToBeFlipped //
                if (turning > 0)
                {
                    List<Tuple<GraphEdge, GraphEdge>> storeNeighbours = new List<Tuple<GraphEdge, GraphEdge>>();
                    foreach (var edge in surfaceEdgeNeighbors)
                    {
                        storeNeighbours.Add(new Tuple<GraphEdge, GraphEdge>(edge.Item2, edge.Item1));
                    }

                    surfaceEdgeNeighbors = storeNeighbours;
                }


                // Check that is every surface edge is valid! --> equals surfaceEdgeNeighbors.count() //
                if (validation != 0 || validation != surfaceEdgeNeighbors.Count())
                {
                    foreach (Tuple<GraphEdge, GraphEdge> edges in surfaceEdgeNeighbors)
                    {
                        var _Vector_A = edges.Item1.end - edges.Item1.start;
                        UnitVector3D _VectorA = _Vector_A.AsUnitVector();

                        // 2.  Vector //
                        var _Vector_B = edges.Item2.end - edges.Item2.start;
                        UnitVector3D _VectorB = _Vector_B.AsUnitVector();

                        if (_VectorA.VectorProduct(_VectorB).ScalarProduct(Normal) < 0)
                        {

                            needsToBeFlipped = edges;
                        }
                    }
                }
            }

            public List<Tuple<GraphEdge, GraphEdge>> SurfaceEdgeNeighbors { get => surfaceEdgeNeighbors; private set { } }
        }
        #endregion


        #region orientation vertices

        public class VertexWithAllEdges
        {
            public Point3D position;
            public List<GraphEdge> directedGraphEdges;
            public bool isInternalVertex;

            public VertexWithAllEdges(Point3D position)
            {
                this.position = position;
                this.directedGraphEdges = new List<GraphEdge>();
                // Every vertex starts as internal. The constructor of VertexOrientation clears the
                // flag when any edge at the vertex is not internal.
                this.isInternalVertex = true;
            }
            /// <summary>
            /// The stored edge always starts at this vertex, so every entry points outward. Only
            /// the surface ids and the internal flag are carried over.
            /// </summary>
            public void AddAsDirectedEdges(in GraphEdge graphEdge)
            {
                GraphEdge edge = new GraphEdge();

                //get plus minus direction of edge; start is always the setted start vertex setted //

                if (graphEdge.end.DistanceTo(this.position) < _DistanceTolerance)
                {
                    edge.start = new Point3D(graphEdge.end.X, graphEdge.end.Y, graphEdge.end.Z);
                    edge.end = new Point3D(graphEdge.start.X, graphEdge.start.Y, graphEdge.start.Z);
                }
                else
                {
                    edge.start = new Point3D(graphEdge.start.X, graphEdge.start.Y, graphEdge.start.Z);
                    edge.end = new Point3D(graphEdge.end.X, graphEdge.end.Y, graphEdge.end.Z);
                }
                // saving information parameters of the edge //

                edge.surfaceIDs.AddRange(graphEdge.surfaceIDs);
                edge.isInternalEdge = graphEdge.isInternalEdge;

                this.directedGraphEdges.Add(edge);
            }

        }

        public class VertexOrientation
        {
            public List<VertexWithAllEdges> uniqueVertices;

            public VertexOrientation()
            {
                uniqueVertices = new List<VertexWithAllEdges>();
            }

            public VertexOrientation(in IReadOnlyList<GraphEdge> edges, in List<SurfaceOrientation> surfaceOrientations)
            {
                uniqueVertices = new List<VertexWithAllEdges>();

                // start points of edges with all different vertex coodinates (float comparing not possible) and adding them to vertices list //
                foreach (GraphEdge edge in edges)
                {
                    // Points within 0.01 of an existing vertex are merged into it, so the first
                    // position seen represents the cluster.
                    if (this.uniqueVertices.TrueForAll(x => edge.start.DistanceTo(x.position) > _DistanceTolerance))
                    {
                        VertexWithAllEdges startVertex = new VertexWithAllEdges(edge.start);
                        this.uniqueVertices.Add(startVertex);
                    }

                    // end points of edges with all different vertex coodinates (float comparing not possible) and adding them to vertices list //
                    if (this.uniqueVertices.TrueForAll(x => edge.end.DistanceTo(x.position) > _DistanceTolerance))
                    {
                        VertexWithAllEdges endVertex = new VertexWithAllEdges(edge.end);
                        this.uniqueVertices.Add(endVertex);
                    }
                }

                foreach (VertexWithAllEdges currentVertex in uniqueVertices)
                {
                    foreach (GraphEdge edge in edges)
                    {
                        if (edge.start.DistanceTo(currentVertex.position) < _DistanceTolerance || edge.end.DistanceTo(currentVertex.position) < _DistanceTolerance)
                        {
                            currentVertex.AddAsDirectedEdges(in edge);
                        }
                    }
                }

                foreach (VertexWithAllEdges vertex in uniqueVertices)
                {
                    //detect internalVertex --> if Externaledge is not true for any directedGraphEdge //
                    if (vertex.directedGraphEdges.Any(x => x.isInternalEdge == false))
                    {
                        vertex.isInternalVertex = false;
                    }
                }

                // Sort or order every vertex in its positive mathematic orientation order to make detecting neighbors of edges easier (every vertex know
                // around edge order for whole model) //
                foreach (VertexWithAllEdges currentVertex in uniqueVertices)
                {
                    List<GraphEdge> directedEdgesCopy = new List<GraphEdge>();

                    GraphEdge current = null;
                    Tuple<GraphEdge, GraphEdge> currentTuple = null;

                    // Sorting rule: the edges round a vertex are reordered by walking from one
                    // surface tuple to the next. An internal vertex has no boundary to start from,
                    // so it starts at its first edge. An external vertex starts at its first
                    // non-internal edge that is found in a surface tuple, so the order begins at
                    // the boundary.
                    if (currentVertex.isInternalVertex)
                    {
                        // for the first directed edge this edge will be add! //
                        var firstDirectedEdge = currentVertex.directedGraphEdges[0];
                        // If the first edge is not found in any surface tuple, current stays null.
                        // The lookup in the while loop then uses null.
                        if (FindEdgeInSurfaceTuples(firstDirectedEdge, surfaceOrientations, out current, out currentTuple))
                        {
                            directedEdgesCopy.Add(current);
                            currentVertex.directedGraphEdges.RemoveAt(0); // remove first one //
                        }
                    }
                    else
                    {
                        var directedGraphEdges = currentVertex.directedGraphEdges;
                        for (int j = 0; j < directedGraphEdges.Count; j++)
                        {
                            // if the edge is no internal edge - continue from this edge and see if there are any unsorted edges left! //
                            if (!directedGraphEdges[j].isInternalEdge)
                            {
                                var directedEdge = directedGraphEdges[j];
                                if (FindEdgeInSurfaceTuples(directedEdge, surfaceOrientations, out current, out currentTuple))
                                {
                                    directedEdgesCopy.Add(current);
                                    directedGraphEdges.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }

                    // tries to find the neighbor of a given edge and will added, if found, in the directed graph edges copy list //
                    while (currentVertex.directedGraphEdges.Count > 0)
                    {
                        // Find second triangle edge //
                        // tuple is not NULL for the most cases - otherwise the other part of this code will be procceded //
                        if (currentTuple != null)
                        {
                            for (int i = 0; i < currentVertex.directedGraphEdges.Count; i++)
                            {
                                if (currentVertex.directedGraphEdges[i].start.DistanceTo(currentTuple.Item2.start) < _DistanceTolerance && currentVertex.directedGraphEdges[i].end.DistanceTo(currentTuple.Item2.end) < _DistanceTolerance)
                                {
                                    current = currentVertex.directedGraphEdges[i];
                                    directedEdgesCopy.Add(current);
                                    currentTuple = null;
                                    currentVertex.directedGraphEdges.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        // for the first edge we have no neighbor stored, so this will be procceded //
                        else
                        {
                            // If no surface tuple starts with the current edge, the rotation
                            // cannot continue and construction fails with an exception. A vertex
                            // whose edges do not close round it through shared surfaces ends here.
                            if (!FindEdgeInSurfaceTuples(current, surfaceOrientations, out current, out currentTuple))
                            {
                                // The exception aborts the whole VertexOrientation, not just this
                                // vertex.
                                throw new Exception("Couldn't find matching edge");
                            }
                        }
                    }

                    // From here on directedGraphEdges holds the rotational order. FindPosition,
                    // CheckValidityToDetermineOrientation and FlipOrientation depend on this
                    // order.
                    currentVertex.directedGraphEdges = directedEdgesCopy;
                }
            }

            private bool FindEdgeInSurfaceTuples(in GraphEdge directedGraphEdge, in List<SurfaceOrientation> surfaceOrientations, out GraphEdge current, out Tuple<GraphEdge, GraphEdge> currentTuple)
            {
                var ids = directedGraphEdge.surfaceIDs;
                for (int i = 0; i < ids.Count; i++)
                {
                    var sp = ids[i];
                    for (int p = 0; p < surfaceOrientations[sp].SurfaceEdgeNeighbors.Count; p++) // sp is the referenced surface //
                    {
                        if (directedGraphEdge.start.DistanceTo(surfaceOrientations[sp].SurfaceEdgeNeighbors[p].Item1.start) < _DistanceTolerance && directedGraphEdge.end.DistanceTo(surfaceOrientations[sp].SurfaceEdgeNeighbors[p].Item1.end) < _DistanceTolerance)
                        {
                            current = directedGraphEdge;
                            currentTuple = surfaceOrientations[sp].SurfaceEdgeNeighbors[p];
                            return true;
                        }
                    }
                }

                current = null;
                currentTuple = null;
                return false;
            }

            /// <summary>
            /// This returns a rank used to order the new neighbours of a vertex during the graph
            /// search; a lower rank is handled first. It returns 0 when the start vertex is unknown
            /// or no branch returns.
            /// </summary>
            public int FindPosition(in Point3D start, in Point3D end, in Point3D incoming)
            {
                foreach (var currentVertex in uniqueVertices)
                {
                    if (currentVertex.position.DistanceTo(start) < _DistanceTolerance)
                    {
                        //if the vertex is internal create a direction orientation for positive mathematic order of edges //
                        if (currentVertex.isInternalVertex)
                        {
                            // Both positions default to 0 when nothing matches, so an unmatched
                            // end or incoming point behaves like index 0.
                            int startPosition = 0;
                            int endPosition = 0;
                            //find next edge after i bzw. counter//

                            for (int j = 0; j < currentVertex.directedGraphEdges.Count; j++)
                            {
                                if (currentVertex.directedGraphEdges[j].end.DistanceTo(end) < _DistanceTolerance)
                                {
                                    endPosition = j;
                                }
                                if (currentVertex.directedGraphEdges[j].end.DistanceTo(incoming) < _DistanceTolerance)
                                {
                                    startPosition = j;
                                }
                            }
                            //if the start position is reached before the end position we use normal strides //
                            if (startPosition < endPosition && endPosition < currentVertex.directedGraphEdges.Count)
                            {
                                return endPosition - startPosition;
                                //if the start position is greater then the end position we know that we already have gone around the whole circle //
                            }
                            else if (endPosition < startPosition)
                            {
                                // Worked example for the wrap-around: with 5 edges, incoming at
                                // index 3 and the candidate at index 1, amountLeftToFill is 2 and
                                // the rank is 3 + 2 + 1 = 6. Equal indices fall through both
                                // branches.
                                int amountLeftToFill = currentVertex.directedGraphEdges.Count - startPosition;
                                return startPosition + amountLeftToFill + endPosition;
                            }

                        }
                        //if the vertex isn't internal just go one step into the List of DirectedGraphEdges //
                        else
                        {
                            for (int i = 0; i < currentVertex.directedGraphEdges.Count; i++)
                            {
                                if (currentVertex.directedGraphEdges[i].end.DistanceTo(end) < _DistanceTolerance)
                                {
                                    return i;
                                }
                            }
                        }
                    }
                }
                return (0);
            }

            /// <summary>
            /// A start edge is valid only if it leaves a boundary vertex in the same direction,
            /// within 0.01, as the first or last edge of the sorted order. Vertices within
            /// tolerance of the start point are checked in turn.
            /// </summary>
            public bool CheckValidityToDetermineOrientation(in LineSegment3D startEdge)
            {
                foreach (var currentVertex in uniqueVertices)
                {
                    if (currentVertex.position.DistanceTo(startEdge.StartPoint) < _DistanceTolerance)
                    {
                        // internal vertex has not a start direction! Start edge forwards is needed to detect orientation of whole model //
                        if (currentVertex.isInternalVertex)
                        {
                            return false;
                        }
                        // external vertex has a start direction; we need it to determine orientation //
                        int foundIndice = FindDirectedEdge(currentVertex, startEdge);

                        if (foundIndice == 0 || foundIndice == currentVertex.directedGraphEdges.Count - 1)
                        {
                            // start edge is valid only if it is the first or the last graph edge //
                            return true;
                        }
                    }
                }
                return false;
            }

            public bool FlipOrientation(in LineSegment3D startEdge)
            {
                foreach (var currentVertex in uniqueVertices)
                {
                    if (currentVertex.position.DistanceTo(startEdge.StartPoint) < _DistanceTolerance)
                    {
                        if (currentVertex.isInternalVertex)
                        {
                            throw new NotSupportedException("call CheckValidityToDetermineOrientation to check validation");
                        }

                        // external vertex has a start direction; we need it to determine orientation //
                        int foundIndice = FindDirectedEdge(currentVertex, startEdge);
                        // Index 0 wins when the vertex has a single edge, which is both first and
                        // last.
                        if (foundIndice == 0)
                        {
                            return true;
                        }

                        if (foundIndice == currentVertex.directedGraphEdges.Count - 1)
                        {
                            return false;
                        }
                    }
                }

                // This is reached when no matching external vertex has the start edge first or
                // last, the case CheckValidityToDetermineOrientation rejects.
                throw new NotSupportedException("call CheckValidityToDetermineOrientation to check validation");
            }

            private int FindDirectedEdge(VertexWithAllEdges vertex, LineSegment3D startEdge)
            {
                for (int i = 0; i < vertex.directedGraphEdges.Count; i++)
                {
                    // search for same start edge - an we also should check the orientation of the edge! //
                    var directedEdge = vertex.directedGraphEdges[i];
                    UnitVector3D _Vector = directedEdge.start.VectorTo(directedEdge.end).AsUnitVector();
                    // Only unit directions are compared, so an edge in the opposite direction
                    // gives -1.
                    if (startEdge.Direction.Equals(_Vector, _DistanceTolerance))
                    {
                        return i;
                    }
                }

                // didn't find an edge with required orientation! //
                return -1;
            }

        }
    }
    #endregion
}
