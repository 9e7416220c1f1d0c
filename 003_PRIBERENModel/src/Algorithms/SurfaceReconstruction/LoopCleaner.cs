/*
 * Filters a set of candidate loops (closed chains of edges) in place, dropping those that fail a
 * series of heuristics, and returns the same collection. Cleanup runs the filters in a fixed
 * order. First it removes loops with too many edges. Next it repeatedly removes the loop with the
 * most over-shared edges until no edge is shared by too many loops. If a direction is set, it may
 * remove one loop lying at the extreme in that direction. Last, it removes loops whose polygon
 * covers another coplanar loop's polygon. The covering tests share one path that turns each loop
 * without arc edges into a 3D polygon and its fitted plane.
 */
using DalreLor;
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using Plane = PRIBEREN.NetMath.Plane;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction
{
    /// <summary>
    /// Holds the filter limits given at construction; the static helpers can also be called on
    /// their own with explicit arguments.
    /// </summary>
    public class LoopCleaner
    {
        private readonly Map _Map;
        private readonly CommonLoops _Loops;
        private readonly int _MaxFacesPerEdge;
        private readonly double _Tolerance;
        private readonly double _MaxAngleForPlaneRemoval;
        private readonly double _MaxPerpendicularDistanceInLoop;

        /// <summary>
        /// A maximum edge count equal to this value disables the edge-count filter, so zero means
        /// "no limit" rather than "no edges allowed".
        /// </summary>
        private const int _DefaultMaxEdgesInLoop = 0;

        /// <summary>
        /// Collinearity tolerance handed to Helper.PlaneFromPoints when a plane is fitted through a
        /// loop's points.
        /// </summary>
        static PRIBEREN.Model.Data.Units.Millimeter _ToleranceEdgeCollinearity = new PRIBEREN.Model.Data.Units.Millimeter(0.2);

        /// <summary>
        /// Fixed plane-equality tolerance used by FindLoopCoveringOtherLoop; it is converted to
        /// centimetres there, so 0.2 mm becomes 0.02.
        /// </summary>
        static PRIBEREN.Model.Data.Units.Millimeter _TolerancePlaneDistance = new PRIBEREN.Model.Data.Units.Millimeter(0.2);

        private readonly int _MaxEdgesInFace;
        /// <summary>
        /// When null, Cleanup skips the farthest-plane step entirely.
        /// </summary>
        private readonly Vector3D? _RemovePlaneInDirection;

        public LoopCleaner(
            Map map,
            CommonLoops loops,
            in int maxEdgesInFace,
            in int maxFacesPerEdge,
            in Vector3D? removePlaneInDirection,
            in double toleranceCompareDouble,
            in double maxAngleForPlaneRemoval,
            in double maxPerpendicularDistanceInLoop)
        {
            // Only the map, the loops and the angle range are validated; the counts and tolerances
            // are stored as given.
            if (map == null || loops == null)
            {
                throw new ArgumentNullException();
            }
            double minAngleForPlaneRemoval = 0.0;
            double maxAngleForPlaneRemovalinDegrees = 90.0;
            if (maxAngleForPlaneRemoval < minAngleForPlaneRemoval ||
                maxAngleForPlaneRemoval > maxAngleForPlaneRemovalinDegrees)
            {
                throw new ArgumentException(
                    $"The value of 'maxAngleForPlaneRemoval' for plane removal must be between {minAngleForPlaneRemoval} and {maxAngleForPlaneRemovalinDegrees} degrees.");
            }
            _Map = map;
            _Loops = loops;
            _MaxEdgesInFace = maxEdgesInFace;
            _MaxFacesPerEdge = maxFacesPerEdge;
            _RemovePlaneInDirection = removePlaneInDirection;
            _Tolerance = toleranceCompareDouble;
            _MaxAngleForPlaneRemoval = maxAngleForPlaneRemoval;
            _MaxPerpendicularDistanceInLoop = maxPerpendicularDistanceInLoop;
        }

        public CommonLoops Cleanup()
        {
            // No copy is made, so Cleanup changes the collection passed to the constructor, and a
            // second call works on the already-cleaned set.
            CommonLoops result = _Loops;
            // Each step sees the survivors of the previous one, so the per-edge counts in the next
            // step ignore loops already dropped for being too long.
            RemoveByMaxEdgesPerLoop(result, _MaxEdgesInFace);
            RemoveByLoopCountPerEdge(result, _MaxFacesPerEdge);
            if (_RemovePlaneInDirection != null)
            {
                // The constructor's maximum angle becomes the threshold here. A loop is removed
                // only when the angle between its oriented normal and the direction is below that
                // value plus the tolerance.
                RemoveFarthestPlaneInDirection(result, _RemovePlaneInDirection.Value, _Map, _Tolerance, _MaxAngleForPlaneRemoval);
            }

            // Runs last, so it only compares loops that survived the edge-count and plane filters,
            // and it uses the general comparison tolerance.
            RemoveLoopsSurroundingOtherLoops(result, _Tolerance);

            return result;
        }


        // Wenn der eine Loop größer/umfangreicher ist als der andere
        internal static void RemoveLoopsSurroundingOtherLoops(CommonLoops loops, double tolerance)
        {
            // Polygone erstellen (aus Loops)
            List<PolygonAndPlane> polygonsAndPlanes = CreatePolygonsAndPlanesFromLoops(loops);

            // Zwischen äußeren Polygonen vergleichen (sind die inneren Polygone "im Bereich" der äußeren?)
            for (int i = polygonsAndPlanes.Count - 1; i >= 0; i--)
            {
                // The polygon list is built once and is not updated on removal. A loop already
                // removed from loops can therefore still act as the covered polygon for a later
                // index.
                Polygon3D polygon0 = polygonsAndPlanes.ElementAt(i).Polygon;
                Plane plane = polygonsAndPlanes.ElementAt(i).Plane;
                CommonLoop loop = polygonsAndPlanes.ElementAt(i).Loop;
                for (int j = polygonsAndPlanes.Count - 1; j >= 0; j--)
                {
                    if (i != j)
                    {
                        Polygon3D polygon1 = polygonsAndPlanes.ElementAt(j).Polygon;
                        Plane otherPlane = polygonsAndPlanes.ElementAt(j).Plane;
                        // Only coplanar pairs are compared, within the caller's tolerance.
                        if (otherPlane.IsGeometricallyEqualTo(plane, tolerance)) // Ebenen müssen gleich sein!
                        {
                            // If polygon1 lies inside polygon0, then polygon0 surrounds another
                            // loop and is the one removed.
                            if (polygon1.CoveredBy(polygon0, otherPlane))
                            {
                                // remove (polygon0)
                                loops.Remove(loop);

                                // next outer polygon
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loops containing an arc edge are skipped, so the result can be shorter than loops and
        /// its indices do not line up with the loop collection.
        /// </summary>
        internal static List<PolygonAndPlane> CreatePolygonsAndPlanesFromLoops(CommonLoops loops)
        {
            List<PolygonAndPlane> polygonsAndPlanes = new List<PolygonAndPlane>(loops.Count);

            CommonLoops nonarcLoops = new CommonLoops();

            foreach (CommonLoop loop in loops)
            {
                if (!loop.ContainsEdgeType(EdgeType.Arc))
                {
                    nonarcLoops.Add(loop);
                }
            }

            foreach (CommonLoop currentLoop in nonarcLoops)
            {
                // Convert to polygon
                Point3D[] nodes = LoopToPoint3dArray(currentLoop);
                Polygon3D currentPolygon = new Polygon3D(nodes);

                // Any non-arc loop whose points yield no plane makes the whole cleanup throw,
                // rather than that loop being skipped.
                Plane currentPlane = Helper.PlaneFromPoints(nodes, _ToleranceEdgeCollinearity.Value);
                if (currentPlane == null)
                {
                    throw new InvalidOperationException("There should be a plane. Programmer's mistake");
                }

                polygonsAndPlanes.Add(new PolygonAndPlane(currentPolygon, currentPlane, currentLoop));
            }

            return polygonsAndPlanes;
        }

        /// <summary>
        /// Keeps the source loop next to its polygon and plane, so a geometric test can remove the
        /// right loop afterwards.
        /// </summary>
        internal struct PolygonAndPlane
        {
            public Polygon3D Polygon { get; }
            public Plane Plane { get; }
            public CommonLoop Loop { get; }

            public PolygonAndPlane(Polygon3D polygon, Plane plane, CommonLoop loop)
            {
                this.Polygon = polygon;
                this.Plane = plane;
                this.Loop = loop;
            }
        }

        /// <summary>
        /// Produces one point per edge by walking the edges in stored order, so consecutive edges
        /// must share a node. For the triangle edges A-B, B-C, C-A, the start is B (shared by the
        /// first two edges), and the walk yields B, C, A.
        /// </summary>
        internal static Point3D[] LoopToPoint3dArray(in CommonLoop loop)
        {
            Point3D[] points = new Point3D[loop.Count];
            List<NodeId> addedNodeIds = new List<NodeId>();

            void addPoint(int idx, CommonNode node)
            {
                points[idx] = new Point3D(node.X, node.Y, node.Z);
                addedNodeIds.Add(node.Id);
            }

            // First point
            CommonNode startNode;
            // Indexing the second edge requires the loop to have at least two edges.
            CommonEdge firstEdge = loop.ElementAt(0);
            CommonEdge secondEdge = loop.ElementAt(1);
            // Picks the node the first edge shares with the second. The walk then continues from
            // that node along the second edge.
            if (firstEdge.StartNode == secondEdge.StartNode || firstEdge.StartNode == secondEdge.EndNode)
            {
                startNode = firstEdge.StartNode;
            }
            else
            {
                startNode = firstEdge.EndNode;
            }
            addPoint(0, startNode);

            // The rest of the points
            for (int i = 1; i < loop.Count; i++)
            {
                CommonEdge edge = loop.ElementAt(i);
                // Matching is by node Id against the previously added node; the other end of the
                // edge becomes the next point.
                if (addedNodeIds[i - 1] == edge.StartNode.Id)
                {
                    startNode = edge.EndNode;
                }
                else
                {
                    startNode = edge.StartNode;
                }
                addPoint(i, startNode);
            }

            return points;
        }


        /// <summary>
        /// Finds the node lying farthest along the direction and collects the loops touching it.
        /// Among those, it picks the loop whose oriented normal is closest to the direction and
        /// removes it if that angle is small enough. Example: with a threshold of 10 and a
        /// tolerance of 0.001, a loop at 5 degrees is removed and one at 20 degrees is kept.
        /// </summary>
        public static void RemoveFarthestPlaneInDirection(CommonLoops loops, in Vector3D direction, in Map map, in double tolerance, in double minAngleOfFarthestPlane)
        {
            if (loops == null || map == null)
            {
                throw new ArgumentNullException();
            }
            // With zero or one loop nothing is removed, so the last remaining loop is never
            // dropped here.
            if (loops.Count <= 1)
            {
                return;
            }
            CommonNode farthestNodeInDirection = FindFarthestNodeInDirection(loops, direction.AsUnitVector());
            CommonLoops loopsOfFarthestNode = FindLoopsOfNode(loops, farthestNodeInDirection);
            Tuple<CommonLoop, double> loopWithSmallestAngle = FindLoopWithSmallestAngle(loopsOfFarthestNode, direction);
            if (loopWithSmallestAngle != null && loopWithSmallestAngle.Item2 < minAngleOfFarthestPlane + tolerance)
            {
                loops.Remove(loopWithSmallestAngle.Item1);
            }
        }

        private static Tuple<CommonLoop, double> FindLoopWithSmallestAngle(CommonLoops loopsOfFarthestNode, in Vector3D direction)
        {
            CommonLoop farthestLoop = null;
            // Starts at double.MaxValue so the first computed angle always replaces it. If no loop
            // yields a plane, the returned loop stays null.
            DalreLor.Degrees minAngle = new DalreLor.Degrees(double.MaxValue);
            foreach (CommonLoop currentLoop in loopsOfFarthestNode)
            {
                CommonEdge firstEdge = currentLoop[0];
                CommonEdge secondEdge = currentLoop[1];
                CommonNode firstEdgeStartNode = firstEdge.StartNode;
                CommonNode firstEdgeEndNode = firstEdge.EndNode;
                // The third node is the end of the second edge not shared with the first edge.
                // This gives three distinct corners for the plane when consecutive edges are
                // connected.
                CommonNode thirdNode = secondEdge.EndNode.Equals(firstEdge.StartNode) || secondEdge.EndNode.Equals(firstEdge.EndNode) ? secondEdge.StartNode : secondEdge.EndNode;
                Plane plane = Functions.CreatePlane(firstEdgeStartNode, firstEdgeEndNode, thirdNode);
                if (plane != null)
                {
                    // Flips the normal to the same side as the direction, keeping the angle within
                    // 0 to 90 degrees. Example: normal (0,0,-1) with direction (0,0,1) has product
                    // -1, so it becomes (0,0,1) at angle 0.
                    Vector3D unitVec = MakeVectorPositiveForDirection(plane.Normal, direction);
                    DalreLor.Degrees angle = (DalreLor.Degrees)(new DalreLor.Radians(direction.AngleTo(unitVec)));
                    // A strict comparison keeps the first loop on ties.
                    if (angle < minAngle)
                    {
                        minAngle = angle;
                        farthestLoop = currentLoop;
                    }
                }
            }

            double minAngleinDegrees = minAngle.Value;
            return new Tuple<CommonLoop, double>(farthestLoop, minAngleinDegrees);
        }

        private static Vector3D MakeVectorPositiveForDirection(Vector3D unitVec, Vector3D direction)
        {
            double multiplyVector = unitVec.ScalarProduct(direction);
            // A perpendicular normal (product 0) is returned unchanged.
            if (multiplyVector >= 0)
            {
                return unitVec;
            }
            return unitVec.Negated();
        }

        private static CommonLoops FindLoopsOfNode(in CommonLoops loops, in CommonNode node)
        {
            CommonLoops loopsOfNode = new CommonLoops();
            foreach (CommonLoop loop in loops)
            {
                foreach (CommonEdge edge in loop)
                {
                    // Nodes are compared by reference; the break adds each loop at most once.
                    if (edge.StartNode == node || edge.EndNode == node)
                    {
                        loopsOfNode.Add(loop);
                        break;
                    }
                }
            }
            return loopsOfNode;
        }

        private static CommonNode FindFarthestNodeInDirection(CommonLoops loops, UnitVector3D direction)
        {
            // Distinct uses CommonNode's default equality to collapse nodes shared between edges
            // and loops.
            List<CommonNode> sortedNodes = EnumerateNodes(loops).Distinct().ToList();

            sortedNodes.Sort(delegate (CommonNode x, CommonNode y)
            {
                // The sign of the projection of (y - x) onto the direction decides the order, and
                // normalising does not change that sign. The sort is therefore ascending by
                // position along the direction. Example: for direction (0,0,1), x at z=0 and y at
                // z=5 give a positive product, so x sorts first.
                Vector3D difference = x.Geometry.VectorTo(y.Geometry);
                UnitVector3D unitVec = new UnitVector3D(difference.X, difference.Y, difference.Z);
                double multiplyVector = unitVec.ScalarProduct(direction);
                if (multiplyVector > 0)
                {
                    return -1;
                }
                else if (multiplyVector < 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            });


            // After the ascending sort, the last node is the one farthest along the direction.
            // Ties keep whatever order the sort leaves.
            return sortedNodes.Last();
        }

        internal static IEnumerable<CommonNode> EnumerateNodes(CommonLoops loopsToCheck)
        {
            foreach (CommonLoop loop in loopsToCheck)
            {
                foreach (CommonEdge edge in loop)
                {
                    // Both ends of every edge are yielded, so shared nodes appear repeatedly;
                    // callers deduplicate.
                    yield return edge.StartNode;
                    yield return edge.EndNode;
                }
            }
        }


        private static Dictionary<EdgeId, int> CountLoopsPerEdge(in CommonLoops loops)
        {
            if (loops == null)
            {
                throw new ArgumentNullException();
            }
            Dictionary<EdgeId, int> result = new Dictionary<EdgeId, int>();
            foreach (CommonLoop currentLoop in loops)
            {
                foreach (CommonEdge edgeOfCurrentLoop in currentLoop)
                {
                    // An edge's count is the number of loops listing it. An edge used by three
                    // loops maps to 3, and an edge listed twice in one loop counts twice.
                    if (result.ContainsKey(edgeOfCurrentLoop.Id))
                    {
                        result[edgeOfCurrentLoop.Id]++;
                    }
                    else
                    {
                        result.Add(edgeOfCurrentLoop.Id, 1);
                    }
                }
            }
            return result;
        }

        private static void RemoveByLoopCountPerEdge(CommonLoops loops, in int maxLoopsPerEdge)
        {
            // Counts are rebuilt after every single removal, because dropping one loop lowers the
            // counts of its edges and can clear other loops. The loop ends on the first pass that
            // removes nothing.
            for (bool removed = true; removed;)
            {
                Dictionary<EdgeId, int> loopCountPerEdge = CountLoopsPerEdge(loops);
                if (RemoveLoopWithMostBadEdges(loops, loopCountPerEdge, maxLoopsPerEdge))
                {
                    removed = true;
                }
                else
                {
                    removed = false;
                }
            }
        }

        /// <summary>
        /// An edge is bad when its loop count exceeds maxLoopsPerEdge. With a limit of 2, an edge
        /// in 3 loops is bad. Each loop's BadEdgeAmount is overwritten as a side effect.
        /// </summary>
        private static bool RemoveLoopWithMostBadEdges(CommonLoops loops, Dictionary<EdgeId, int> edgeLoopsCount, in int maxLoopsPerEdge)
        {
            if ((loops == null) || (edgeLoopsCount == null))
            {
                throw new ArgumentNullException();
            }
            if (loops.Count == 0)
            {
                return false;
            }

            CommonLoop worstLoop = null;
            // Starting at 0 means a loop with no bad edges never becomes the worst one, so the
            // method returns false once every edge is within the limit.
            int maxBadEdges = 0;
            List<CommonLoop> worstLoops = new List<CommonLoop>();
            List<CommonLoop> loopsWithBadEdges = new List<CommonLoop>(loops.Count);
            foreach (CommonLoop loop in loops)
            {
                loop.BadEdgeAmount = 0;
                foreach (CommonEdge edge in loop)
                {
                    if (edgeLoopsCount[edge.Id] > maxLoopsPerEdge)
                    {
                        loop.BadEdgeAmount++;
                    }
                }
                if (loop.BadEdgeAmount > 0)
                {
                    loopsWithBadEdges.Add(loop);
                }
                if (loop.BadEdgeAmount > maxBadEdges)
                {
                    worstLoop = loop;
                    maxBadEdges = loop.BadEdgeAmount;
                    worstLoops.Clear();
                    worstLoops.Add(loop);
                }
                else if (loop.BadEdgeAmount == worstLoop?.BadEdgeAmount)
                {
                    worstLoops.Add(loop);
                }
            }

            // On a tie, each tied loop is grouped with the bad-edge loops sharing an edge with it.
            // The first group in which one loop covers another decides the removal, and that
            // covering loop may have fewer bad edges. If no group decides, the first loop found
            // with the top count is removed.
            if (worstLoops.Count > 1)
            {
                foreach (CommonLoops commonEdgeGroups in FindLoopsWithCommonEdges(worstLoops, loopsWithBadEdges))
                {
                    CommonLoop loopCoveringOtherLoop = FindLoopCoveringOtherLoop(commonEdgeGroups);
                    if (loopCoveringOtherLoop != null)
                    {
                        worstLoop = loopCoveringOtherLoop;
                        break;
                    }
                }
            }

            if (worstLoop != null)
            {
                loops.Remove(worstLoop);
                return true;
            }
            return false;
        }

        public static void RemoveByMaxEdgesPerLoop(CommonLoops loops, in int maxEdgesInLoop)
        {
            // Only zero disables the limit. Any other value is applied as given, so a negative
            // limit removes every loop.
            if (maxEdgesInLoop == _DefaultMaxEdgesInLoop)
            {
                return;
            }
            for (int i = loops.Count - 1; i >= 0; i--)
            {
                CommonLoop loop = loops.ElementAt(i);
                // Example: with a limit of 4, a loop of 5 edges is removed and a loop of 4 is
                // kept.
                if (loop.Count > maxEdgesInLoop)
                {
                    loops.Remove(loop);
                }
            }
        }

        /// <summary>
        /// z.B wenn ein Loop, der eine Face-Edge hinzufügt wird,
        /// der Knoten, der im Original zwei Kanten hat, jetzt drei hat.
        /// In diesem Fall hat das letztere Polygon den größten Flächeninhalt und
        /// Polygon 3 wird gelöscht
        /// </summary>
        internal static CommonLoop FindLoopCoveringOtherLoop(in CommonLoops loops)
        {
            // Polygone erstellen (aus Loops)
            List<PolygonAndPlane> polygonsAndPlanes = CreatePolygonsAndPlanesFromLoops(loops);

            // Zwischen Polygonen vergleichen
            foreach (PolygonAndPlane p0 in polygonsAndPlanes)
            {
                foreach (PolygonAndPlane p1 in polygonsAndPlanes)
                {
                    // Ordered pairs are tested in list order, so the first loop found to cover
                    // another coplanar loop is returned. Arc loops never take part because
                    // CreatePolygonsAndPlanesFromLoops skips them.
                    if (p0.Loop != p1.Loop &&
                        p1.Plane.IsGeometricallyEqualTo(p0.Plane, _TolerancePlaneDistance.ToCentimeter().Value) &&
                        p1.Polygon.CoveredBy(p0.Polygon, p1.Plane))
                    {
                        return p0.Loop;
                    }
                }
            }
            return null;
        }

        internal static List<CommonLoops> FindLoopsWithCommonEdges(IEnumerable<CommonLoop> loops0, IEnumerable<CommonLoop> loops1)
        {
            // Each group starts with a loop from loops0 followed by every other loop in loops1
            // that shares an edge with it. Groups can overlap, and a loop with no partner forms no
            // group.
            List<CommonLoops> commonEdgeLoopList = new List<CommonLoops>();
            foreach (CommonLoop loop0 in loops0)
            {
                CommonLoops commonEdgeLoops = new CommonLoops() { loop0 };
                foreach (CommonLoop loop1 in loops1)
                {
                    if (loop0 != loop1 && HaveCommonEdges(loop0, loop1))
                    {
                        commonEdgeLoops.Add(loop1);
                    }
                }
                if (commonEdgeLoops.Count > 1)
                {
                    commonEdgeLoopList.Add(commonEdgeLoops);
                }
            }
            return commonEdgeLoopList;
        }

        private static bool HaveCommonEdges(in CommonLoop loop1, in CommonLoop loop2)
        {
            foreach (CommonEdge edge in loop1)
            {
                // Edges are matched by Id, comparing every edge of one loop against every edge of
                // the other.
                if (loop2.Any(otherEdge => edge.Id == otherEdge.Id))
                {
                    return true;
                }
            }
            return false;
        }

        public enum Direction
        {
            NONE = 0,
            X_POSITIVE = 1,
            X_NEGATIVE = 2,
            Y_POSITIVE = 3,
            Y_NEGATIVE = 4,
            Z_NEGATIVE = 5,
            Z_POSITIVE = 6,
        }
    }
}
