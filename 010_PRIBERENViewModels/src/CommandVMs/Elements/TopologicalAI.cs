/*
 * Keeps, for each element surface, the topological models built from its planar surfaces that
 * match a reference model taken from an element and two bars. CalculateReferenceModel must run
 * before AddSurface or ModelMaps, since both read the reference model, and ResetReferenceModel
 * clears it. AddSurface builds candidate topologies, hands them with the reference model to
 * FindSimilar, and stores the result under the surface key. HasEmptyEntries and
 * HasAmbiguousEntries then report surfaces with no result or with several results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Algorithms.Topology;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
    internal class TopologicalAI : Dictionary<BasicElementSurface, List<TopologicalModel>>
    {
        private readonly TopologyAnalysis _Analysis;
        private TopologicalModel _ReferenceModel;

        internal TopologicalAI()
        {
            _Analysis = new TopologyAnalysis();
        }

        internal IEnumerable<Tuple<BasicElementSurface, TopologicalModelMap>> ModelMaps
        {
            get
            {
                foreach (var kvp in this)
                {
                    // Only the first stored model is paired with the reference, so each entry
                    // needs a non-null, non-empty list at this point.
                    yield return Tuple.Create(kvp.Key, new TopologicalModelMap(_ReferenceModel, kvp.Value.First()));
                }
            }
        }

        private ICollection<TopologicalModel> GetVariants(IEnumerable<IPlanarSurface> selectedSurfaces, LineSegment3D axisBar0, LineSegment3D axisBar1)
        {
            // A null result here is passed on to FindSimilar by AddSurface.
            if (!selectedSurfaces.Any())
            {
                return null;
            }

            // floor axes were defined;
            // START must be the common point and END must
            // be the opposite point of any of the bars
            if (axisBar0 is not null && axisBar1 is not null)
            {
                Point3D commonPoint = GetCommonPointBetweenSegments(axisBar0, axisBar1);
                // The axis runs from the shared corner to the far end of axisBar0. For bars
                // (0,0,0)-(5,0,0) and (0,0,0)-(0,3,0), the axis goes from (0,0,0) to (5,0,0).
                Point3D tempPoint = axisBar0.StartPoint == commonPoint ? axisBar0.EndPoint : axisBar0.StartPoint;
                LineSegment3D floorAxis = new(commonPoint, tempPoint);
                TopologicalModel model = _Analysis.GetTopologyFromSurfaces(selectedSurfaces.ToList(), floorAxis);
                return model is null ? null : new List<TopologicalModel>() { model };
            }

            List<IPlanarSurface> tempList = selectedSurfaces.ToList();
            // Without both axes, the candidates from the false call and the true call are merged
            // into one list.
            List<TopologicalModel> models = _Analysis.GetTopologiesFromSurfaces(tempList, false);

            List<TopologicalModel> negativeModels = _Analysis.GetTopologiesFromSurfaces(tempList, true);
            models.AddRange(negativeModels);
            return models;

            Point3D GetCommonPointBetweenSegments(ISegment3D segment0, ISegment3D segment1)
            {
                // Parallel bars within a 1e-05 tolerance give no usable corner, so an exception is
                // thrown instead.
                if (segment0.Direction.IsParallel(segment1.Direction, 1e-05))
                {
                    throw new Exception("The segements are parallel");
                }

                Point3D commonPoint = Helper.GetCommonPoint(segment0, segment1);
                if (commonPoint.IsNull())
                {
                    throw new Exception("The segments have no common point");
                }

                return commonPoint;
            }
        }

        internal void ResetReferenceModel()
        {
            _ReferenceModel = null;
        }

        internal void CalculateReferenceModel(IElement el, IBar bar0, IBar bar1)
        {
            _ReferenceModel = _Analysis.GetTopologyFromElement(el, bar0, bar1);
        }

        internal List<TopologicalModel> AddSurface(BasicElementSurface s)
        {
            List<TopologicalModel> models = _Analysis.FindSimilar(_ReferenceModel, GetVariants(s.PlanarSurfaces.Select(x => x.Item1), s.BaseAxis?.AsLineSegment(), s.OtherAxis?.AsLineSegment()));
            // The indexer replaces any earlier result for the same surface.
            this[s] = models;

            return models;
        }

        internal bool HasEmptyEntries()
        {
            return this.Any(item => item.Value is null);
        }

        internal bool HasAmbiguousEntries()
        {
            // Entries with a null list give null here, and null > 1 is false, so only lists with
            // two or more models count.
            return this.Any(item => item.Value?.Count > 1);
        }
    }
}
