/*
 * Extension helpers that answer geometric and manufacturing questions about an element from its
 * bars and panels. The central path builds planar regions from bar routes. Bar axes become graph
 * edges and are split, then registered in an edge map. Closed loops found in that map become
 * regions, each carrying one bar normal per loop segment. Topology, the combined surface and the
 * element surface all start from those regions. Other methods match bars to segments or axes by
 * collinearity and overlap within fixed tolerances, or inspect the cut parameters between
 * neighbouring bars.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.Model.Algorithms.SurfaceReconstruction;
using PRIBEREN.Model.Algorithms.Topology;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Helpers
{
    using Region3D = PRIBEREN.Model.Geometry.Region3D;
	public static class ElementHelper
	{
		/// <summary>
		/// Set new Id to element. No public method in interface available to prevent change the Id
		/// </summary>
		public static void SetId(this IElement element, ElementID newId)
		{
			// Only ElementImpl has a settable Id; any other implementation raises an exception
			// instead of silently keeping the old id.
			if (element is ElementImpl con)
				con.Id = newId;
			else
				throw new Exception("Unknown element impl");
		}

		/// <summary>
		/// Returns true as soon as any part chain of any bar has the given cut class; an element
		/// without bars gives false.
		/// </summary>
		public static bool HasPartsOfCutClass(this IElement element, CutClass cutClass)
		{
			foreach (var bar in element.Bars)
			{
				foreach (var chain in bar.PartChains)
				{
					if (chain.CutClass.CutClass.Equals(cutClass))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An element with no panels, or no bars, passes the matching check below because the
		/// Skip(1) loop has nothing to visit.
		/// </summary>
		public static bool IsTrivial(this IElement element)
		{
			// Every surface must have same definition
			var surfaceDefinition = element.Panels.FirstOrDefault()?.Definition;
			foreach (var panel in element.Panels.Skip(1))
			{
				if (!surfaceDefinition.IsEqualTo(panel.Definition))
					return false;
			}

			// Every bar has same variant
			var barVariant = element.Bars.FirstOrDefault()?.Variant;
			foreach (var bar in element.Bars.Skip(1))
			{
				if (!barVariant.IsEqualTo(bar.Variant))
					return false;
			}

			// All bars of element have same cut parameters for all connected bars and have not asymmetrical cuts
			BarCutParams firstCutParams = null;
			foreach (var thisBar in element.Bars)
			{
				var connectedBars = BarHelper.GetNeighbours(thisBar);
				foreach (var connectedBar in connectedBars)
				{
					// Each bar-to-neighbour joint is checked from both sides: this side must have
					// exactly one cut, the opposite side at least one, and only the first cut of
					// each is compared.
					var cuts = thisBar.GetMachiningParameters(connectedBar)?.Cuts;
					if (cuts == null || cuts.Count != 1)
						return false;

					var barCut = cuts.First().Value;
					if (barCut.HasAsymmetricalCuts())
						return false;

					// The first cut met becomes the reference that every later cut on either side
					// must equal.
					firstCutParams = firstCutParams ?? barCut;
					if (!firstCutParams.IsEqualTo(barCut))
						return false;

					cuts = connectedBar.GetMachiningParameters(thisBar)?.Cuts;
					if (cuts == null || cuts.Count == 0)
						return false;

					var barCutOposite = cuts.First().Value;
					if (barCutOposite.HasAsymmetricalCuts())
						return false;

					if (!firstCutParams.IsEqualTo(barCutOposite))
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Walks bars and their neighbours in order and returns the cut parameters of the first
		/// pair that has any, skipping pairs whose only cut is of kind VAPA; null if no pair
		/// qualifies.
		/// </summary>
		public static BarCutParams GetFirstCutParams(this IElement element)
		{
			foreach (var thisBar in element.Bars)
			{
				var connectedBars = BarHelper.GetNeighbours(thisBar);
				foreach (var connectedBar in connectedBars)
				{
					var cutParams = BarHelper.GetCutParams(thisBar, connectedBar);
					if (cutParams == null || cutParams.Count() == 0)
						continue;

					if (cutParams.Count() == 1 && cutParams.First().Value.Kind == Enums.BarCutKind.VAPA)
						continue;

					return cutParams;
				}
			}

			return null;
		}

		public static TopologicalModel GetTopology(this IElement element)
		{
			// No regions means nothing to analyse, so null is returned instead of an empty
			// topology.
			var regions = GetRegions(element);
			if (!regions.Any())
				return null;

			TopologyAnalysis analysis = new TopologyAnalysis();
			return analysis.GetTopologyFromRegions(regions.Select(r => r.Item1).ToList());
		}

		/// <summary>
		/// Returns each closed loop formed by the bar routes as a region, paired with one bar route
		/// normal per loop segment in loop order.
		/// </summary>
		public static List<(Region3D region, List<UnitVector3D>)> GetRegions(this IElement element)
		{
			var list = new List<TopologyAnalysis.GraphEdge>();
			TopologyAnalysis.ExtractGraphEdgesFromBars(element.Bars, list);
			TopologyAnalysis.SplitEdges(list);

			var map = new Dictionary<EdgeId, TopologyAnalysis.GraphEdge>();

			var edgeFinderMap = new CommonMap(1e-06, 1);
			foreach (var graphEdge in list)
			{
				// The map keyed by edge id lets each loop segment found later be traced back to
				// its bar, whose route normal it needs.
				CommonEdge cedge = edgeFinderMap.CreateEdge(graphEdge.start, graphEdge.end, default);
				map.Add(cedge.Id, graphEdge);
			}

			LoopFinderVapa finder = new LoopFinderVapa(new Map(edgeFinderMap), 1e-06, 1e-06, LoopFinderVapa.NextEdgesStrategyType.DistanceToPlane);
			CommonLoops loops = finder.GetLoops();
			var result = new List<(Region3D, List<UnitVector3D>)>();
			foreach (var commonLoop in loops)
			{
				var regionsAndNormals = CreateRegion(commonLoop);
				if (regionsAndNormals.Item1 != null)
					result.Add(regionsAndNormals);
			}

			// Drops every region whose bounding box holds both corners of another region's box, so
			// the enclosing one of nested loops goes and the inner ones stay. For example, a box
			// from (0,0,0) to (2,2,0) holds one from (0.5,0.5,0) to (1,1,0), so the larger is
			// removed. Backward iteration keeps unvisited indices valid after RemoveAt, and break
			// leaves the inner foreach before the list is enumerated again. Of two regions with
			// identical boxes, only the later one is removed.
			if (result.Count > 1)
			{
				for (int i = result.Count - 1; i >= 0; i--)
				{
					var region = result[i].Item1;
					foreach (var other in result)
					{
						var otherRegion = other.Item1;
						if (!ReferenceEquals(otherRegion, region))
						{
							var box = region.BoundingBox3D;
							var otherBox = otherRegion.BoundingBox3D;
							if (box.Contains(otherBox.Min) && box.Contains(otherBox.Max))
							{
								result.RemoveAt(i);
								break;
							}
						}
					}
				}
			}

			return result;

			(Region3D, List<UnitVector3D>) CreateRegion(CommonLoop commonLoop)
			{
				// Pairs each loop segment with the route normal of the bar whose edge produced it.
				var segmentsAndNormals = commonLoop.Select(id => (ConvertToLineSegment3D(id), map[id.Id].referencedBar.Route.Normal)).ToList();
				Loop3D loop = Loop3D.Create(segmentsAndNormals.Select(x => x.Item1), 1e-06);
				// A loop that cannot be built yields (null, null), which the caller filters out.
				if (loop == null)
					return default;

				List<UnitVector3D> analogNormals = GetSegmentNormals(loop, segmentsAndNormals, 1e-06);

				// The plane normal comes from the first two segment directions and is flipped to
				// point the same way as the first bar normal.
				UnitVector3D normal = loop[0].Direction.VectorProduct(loop[1].Direction);
				if (analogNormals.First().ScalarProduct(normal) < 0)
					normal = normal.Negated();

				if (loop.CheckOrientation(normal) != Orientation.Clockwise)
					analogNormals.Reverse();

				return (Region3D.TryCreate(new[] { loop }, normal), analogNormals.ToList());
			}
		}

		/// <summary>
		/// For each loop segment, takes the normal of the first input segment that is collinear
		/// with it and overlaps it within tolerance. First throws if no segment matches.
		/// </summary>
		public static List<UnitVector3D> GetSegmentNormals(Loop3D loop, List<(LineSegment3D, UnitVector3D)> segmentsAndNormals, double tolerance)
		{
			List<UnitVector3D> result = new List<UnitVector3D>();
			foreach (var segment in loop)
			{
				var (_, normal) = segmentsAndNormals.First(x => x.Item1.IsCollinearTo(segment, tolerance) && x.Item1.OverlapWith(segment, tolerance));

				result.Add(normal);
			}

			return result;
		}

		/// <summary>
		/// Merges all region geometries into one planar surface using the compound region's normal;
		/// null when there are no regions or merging yields nothing.
		/// </summary>
		public static IPlanarSurface GetCombinedSurface(this IElement elem)
		{
			var regions = GetRegions(elem);
			if (!regions.Any())
				return null;

			var compoundRegion = Helper.CombineRegions(regions.Select(r => r.Item1));
			if (compoundRegion == null)
				return null;

			return new PlanarSurface(compoundRegion.Normal, compoundRegion);
		}

		/// <summary>
		/// Get the surface of element. For LogiKal elements all regions are combined into one surface, otherwise every
		/// region forms its own surface
		/// </summary>
		public static ElementSurface GetElementSurface(this IElement elem)
		{
			var surface = elem.Framework.GetOccupiedSurface();
			if (surface != null && surface.PlanarSurfaces.Count < 0)
				return surface;

			// LogiKal elements get a single combined surface, with each of its segments paired
			// with that surface's normal.
			if (ModelHelper.IsLogiKalElement(elem))
			{
				var surface3 = GetCombinedSurface(elem);
				if (surface3 == null)
					return null;

				var normals = surface3.Geometry.GetSegments().Select(s => surface3.Normal).ToList();
				return new ElementSurface(new (IPlanarSurface, IReadOnlyList<UnitVector3D>)[] { (surface3, normals) });
			}


			// Otherwise each region becomes its own planar surface, paired with its per-segment
			// bar normals.
			var regions = GetRegions(elem);
			if (!regions.Any())
				return null;

			return new ElementSurface(regions.Select(r => ((IPlanarSurface)new PlanarSurface(r.Item1), (IReadOnlyList<UnitVector3D>)r.Item2)));
		}

		/// <summary>
		/// Returns the first bar whose route is collinear with the segment and overlaps it within
		/// 1e-6. A segment that is not a LineSegment3D is reduced to the straight line between its
		/// end points.
		/// </summary>
		public static IBar GetNeighbour(this IElement element, ISegment3D segment)
		{
			foreach (var bar in element.Bars)
			{
				LineSegment3D barSeg = bar.Route.AsLineSegment();
				var convertedSegment = segment as LineSegment3D ?? new LineSegment3D(segment.StartPoint, segment.EndPoint);
				if (barSeg.IsCollinearTo(convertedSegment, 1e-06) &&
				    convertedSegment.OverlapWith(barSeg, 1e-06))
					return bar;
			}

			return null;
		}

		/// <summary>
		/// Lazy; a null surface or geometry yields nothing, and a bar is yielded once for each
		/// segment it matches, so it can appear more than once.
		/// </summary>
		public static IEnumerable<IBar> GetNeighbours(this IElement element, IPlanarSurface surface)
		{
			var geometry = surface?.Geometry;
			if (geometry == null)
				yield break;

			foreach (var segment in geometry.GetSegments())
			{
				var bar = element.GetNeighbour(segment);
				if (bar != null)
					yield return bar;
			}
		}

		public static bool HasFramework(this IElement element)
		{
			// A null framework and an empty one both count as having none.
			return element.Framework != null && !element.Framework.IsEmpty;
		}

		public static bool HasFramework(this IElementRef elementRef) => HasFramework(elementRef.Source);

		public static bool HasValidConnection(this IElementRef elementRef)
		{
			// Both base bars must exist before frame validity is even checked.
			var (baseBar, thisBar) = elementRef.GetBaseBars();
			if (baseBar == null || thisBar == null)
				return false;

			return elementRef.IsFrameValid();
		}

		/// <summary>
		/// Get bars which are used in reference as base bars: the base bar and a non collinear bar connected to it at its base point.
		/// </summary>
		public static (IBar first, IBar second) GetBaseBars(this IElementRef elementRef)
		{
			// The second bar must differ from the base bar, not be collinear with it, and connect
			// to it at the base point. If either bar is missing, both results are null, so
			// checking one is enough.
			var (baseBar, basePoint) = elementRef.GetBaseBar();

			if (baseBar == null)
				return (null, null);

			var secondBar = elementRef.Bars
				.Where(b => b != baseBar && !b.Route.IsCollinearTo(baseBar.Route, 1e-06) &&
				            BarHelper.ConnectsWith(baseBar, basePoint, b)).FirstOrDefault();

			if (secondBar == null)
				return (null, null);

			return (baseBar, secondBar);
		}

		/// <summary>
		/// Matches a bar whose route start and end equal the axis start and end within 1e-5; with
		/// ignoreDirection, a reversed route also matches. For example, a route from B to A matches
		/// axis A to B only when ignoreDirection is true.
		/// </summary>
		public static IBar GetBarByAxis(this IElement element, Axis ax, bool ignoreDirection)
		{
			var tolerance = 0.00001;
			foreach (var bar in element.Bars)
			{
				var route = bar.Route.AsLineSegment();

				if (route.StartPoint.Equals(ax.Start, tolerance))
				{
					if (route.EndPoint.Equals(ax.End, tolerance))
						return bar;
				}

				if (ignoreDirection)
				{
					if (route.StartPoint.Equals(ax.End, tolerance))
					{
						if (route.EndPoint.Equals(ax.Start, tolerance))
							return bar;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Copies the node coordinates of the edge into a new segment running from start node to
		/// end node.
		/// </summary>
		internal static LineSegment3D ConvertToLineSegment3D(CommonEdge edge)
		{
			return new LineSegment3D(new Point3D(edge.StartNode.X, edge.StartNode.Y, edge.StartNode.Z),
				new Point3D(edge.EndNode.X, edge.EndNode.Y,
					edge.EndNode.Z));
		}
	}
}
