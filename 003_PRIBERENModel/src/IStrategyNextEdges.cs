using System.Collections.Generic;
using PRIBEREN.Model.Algorithms.SurfaceReconstruction;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Picks the edges a loop search may follow from a node.
    /// </summary>
    public interface IStrategyNextEdges
    {
        List<EdgeVector> GetPossibleEdges(Map map, Node node, EdgeVector excludeEdge, Plane plane);
    }
}
