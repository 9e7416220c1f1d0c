/*
 * Builds axis objects for an Inventor model in two ways: from picked edge proxies, or from a plane
 * (work plane or planar face), a start point and a length or border plane. For edges, the
 * neighbouring edges are gathered with GeometryHelper.FindChain over the framework's segments, and
 * the picked edges are removed from them. The edges, their neighbours and the direction of a
 * picked edge then go to EdgeBasedAxis.Create. For saved axes, edges that carry attributes in set
 * "GEN" with names matching "KEY_*" are read into a map keyed by attribute name, and Restore uses
 * an AxisID key to rebuild the axis from that map or from the framework's edge proxies. Attribute
 * cleanup and persistence are forwarded only to EdgeBasedAxis; a null axis or any other axis type
 * is ignored.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.NetMath;
using Plane = Inventor.Plane;

namespace Model.Impl.Inventor.Topology
{
    public static class AxisFactory
    {
        /// <summary>
        /// Wraps either a work plane or a face proxy; each constructor sets one property and leaves
        /// the other null.
        /// </summary>
        public class PlaneEntity
        {
            public PlaneEntity(WorkPlane plane)
            {
                WorkPlane = plane;
            }

            public PlaneEntity(FaceProxy plane)
            {
                Face = plane;
            }

            public WorkPlane WorkPlane { get; }

            public FaceProxy Face { get; }

            /// <summary>
            /// Each side resolves to an Inventor Plane, taking the face geometry when it is a Plane
            /// and otherwise the work plane's Plane. A non-planar face without a work plane
            /// resolves to null, which gives false. The coplanarity tolerance is 0.0001 in model
            /// units.
            /// </summary>
            public bool GeometryEquals(PlaneEntity other)
            {
                var a = Face?.Geometry as Plane ?? WorkPlane?.Plane;
                var b = other?.Face?.Geometry as Plane ?? other?.WorkPlane?.Plane;
                if (a == null || b == null)
                {
                    return false;
                }

                return a.IsCoplanarTo[b, 0.0001];
            }

            /// <summary>
            /// Resolves both sides the same way as GeometryEquals and returns false when either
            /// cannot be resolved.
            /// </summary>
            public bool GeometryPerpendicularTo(PlaneEntity other)
            {
                var a = Face?.Geometry as Plane ?? WorkPlane?.Plane;
                var b = other?.Face?.Geometry as Plane ?? other?.WorkPlane?.Plane;
                if (a == null || b == null)
                {
                    return false;
                }

                return a.IsPerpendicularTo[b, 0.0001];
            }
        }

        /// <summary>
        /// Null input gives null, so callers can pass an optional selection straight through.
        /// </summary>
        public static PlaneEntity? Entity(WorkPlane plane)
        {
            if (plane == null)
            {
                return null;
            }

            return new PlaneEntity(plane);
        }

        public static PlaneEntity? Entity(FaceProxy plane)
        {
            if (plane == null)
            {
                return null;
            }

            return new PlaneEntity(plane);
        }

        /// <summary>
        /// Only edge-based axes keep attributes, so a null definition or any other axis type does
        /// nothing.
        /// </summary>
        internal static void ClearAttributes(Axis ax, ComponentDefinition definition)
        {
            if (definition == null)
            {
                return;
            }

            if (ax is EdgeBasedAxis edgeBasedAxis)
            {
                edgeBasedAxis.RemoveAttributes(definition);
            }
        }

        /// <summary>
        /// Returns null when the element has no definition document; otherwise returns a map,
        /// possibly empty. Keys are the raw attribute names, so any suffix on a name stays in the
        /// key.
        /// </summary>
        internal static Dictionary<string, List<EdgeProxy>>? ReadAxisData(IElement element)
        {
            var doc = ComponentHelper.GetDefinitionDocument(element);
            if (doc == null)
            {
                return null;
            }

            AttributesEnumerator atts = doc.AttributeManager.FindAttributes("GEN", "KEY_*", Type.Missing);
            Dictionary<string, List<EdgeProxy>> res = new Dictionary<string, List<EdgeProxy>>();
            foreach (global::Inventor.Attribute attr in atts)
            {
                // Any exception from one attribute skips only that attribute, so the rest of the
                // scan continues.
                try
                {
                    // Only attributes whose set belongs to an edge proxy are kept. Edges that
                    // share an attribute name collect in one list.
                    if (attr.Parent is AttributeSet set && set.Parent is AttributeSets sets && sets.Parent is EdgeProxy edge && EdgeBasedAxis.IsAxisAttribute(attr))
                    {
                        string key = attr.Name;
                        if (res.TryGetValue(key, out var value))
                        {
                            value.Add(edge);
                        }
                        else
                        {
                            res.Add(key, new List<EdgeProxy>() { edge });
                        }
                    }
                }
                catch
                {
                }
            }

            return res;
        }

        /// <summary>
        /// Returns null in each of these cases: the key is missing, the list is empty, the first
        /// edge has no Parent, or EdgeBasedAxis.Restore throws. Only the first edge is checked for
        /// a Parent.
        /// </summary>
        internal static Axis? Restore(IElementFramework frame, Dictionary<string, List<EdgeProxy>> data, AxisID id, bool invert = false)
        {
            if (data.TryGetValue(id.GetKey(), out var edges))
            {
                var edge = edges?.FirstOrDefault();
                if (edge == null)
                {
                    return null;
                }

                try
                {
                    if (edge.Parent != null)
                    {
                        return EdgeBasedAxis.Restore(edges, id, frame, invert);
                    }
                }
                catch
                {
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Takes the edges from the framework in the parent context instead of from a map. Only the
        /// first item is type-checked; if a later item is not an EdgeProxy, Cast throws, the
        /// exception is caught, and the method returns null.
        /// </summary>
        internal static Axis? Restore(IElementFramework framework, AxisID id, bool invert = false)
        {
            var edgeProxies = framework.GetEdgeProxiesInParentContext(id);
            var first = edgeProxies?.FirstOrDefault();
            if (first == null)
            {
                return null;
            }

            try
            {
                if (first is EdgeProxy proxy && proxy.Parent != null)
                {
                    return EdgeBasedAxis.Restore(edgeProxies!.Cast<EdgeProxy>(), id, framework, invert);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// The direction always comes from the passed edge, even when it is extended to a long
        /// edge.
        /// </summary>
        public static Axis? Create(ElementFrameworkImpl framework, EdgeProxy edgeProxy, bool asLongAxis, bool checkCollisions)
        {
            if (asLongAxis)
            {
                var longEdge = framework.FindLongEdge(edgeProxy, checkCollisions);
                if (longEdge == null || longEdge.Count <= 0)
                {
                    return null;
                }

                // With a one-edge long edge, First and Last are the same edge, so the second chain
                // is only searched when there are several edges.
                var allneighbours = GeometryHelper.FindChain(longEdge.First(), false, framework.GetSegments()).ToList();
                if (longEdge.Count > 1)
                {
                    allneighbours.AddRange(GeometryHelper.FindChain(longEdge.Last(), false, framework.GetSegments()));
                }

                // Long-edge members are removed before the hash set drops duplicate borders that
                // both chains reach.
                allneighbours = allneighbours.Where(neighbour => !longEdge.Contains(neighbour)).ToList();
                var borders = new HashSet<EdgeProxy>();
                foreach (var border in allneighbours)
                {
                    _ = borders.Add(border);
                }

                var dir = edgeProxy.CreateUnitVector();
                return EdgeBasedAxis.Create(longEdge, borders, dir, false, framework);
            }
            else
            {
                var allneighbours = GeometryHelper.FindChain(edgeProxy, false, framework.GetSegments()).ToList();
                // List.Remove drops only the first occurrence of the picked edge.
                _ = allneighbours.Remove(edgeProxy);
                var dir = edgeProxy.CreateUnitVector();
                return EdgeBasedAxis.Create(new List<EdgeProxy>() { edgeProxy }, allneighbours, dir, false, framework);
            }
        }

        /// <summary>
        /// Returns null for a null framework or a null or empty list. The direction comes from the
        /// first edge, so the order of the list matters.
        /// </summary>
        public static Axis? Create(ElementFrameworkImpl framework, IList<EdgeProxy> edgeProxies)
        {
            if (framework == null || edgeProxies == null || edgeProxies.Count == 0)
            {
                return null;
            }

            var allneighbours = new HashSet<EdgeProxy>();
            foreach (var edge in edgeProxies)
            {
                var neighbours = GeometryHelper.FindChain(edge, false, framework.GetSegments());
                foreach (var neighbour in neighbours)
                {
                    // Selected edges are never added as neighbours, whichever selected edge's
                    // chain reaches them.
                    if (!edgeProxies.Contains(neighbour))
                    {
                        _ = allneighbours.Add(neighbour);
                    }
                }
            }

            var dir = edgeProxies.First().CreateUnitVector();
            return EdgeBasedAxis.Create(edgeProxies, allneighbours, dir, false, framework);
        }

        /// <summary>
        /// The axis runs from the point along the plane normal scaled by len. A negative len
        /// reverses it, and zero makes both ends the same point. For a work plane, the third vector
        /// from WorkPlane.GetPosition is passed to Axis; for a face, the direction of the face edge
        /// nearest the point is passed. Example: point (1,2,3), normal (0,0,1), len 5 gives the end
        /// point (1,2,8).
        /// </summary>
        public static Axis? Create(PlaneEntity entity, Point3D point, double len)
        {
            Vector3D axisDir;
            UnitVector3D norm;
            if (entity.WorkPlane != null)
            {
                axisDir = getAxisDir(entity.WorkPlane, len);
                norm = getNorm(entity.WorkPlane);
            }
            else if (entity.Face != null)
            {
                axisDir = getAxisDir(entity.Face, point, len);
                var edge = getClosestEdge(entity.Face, point);
                norm = edge.GetDirection();
            }
            else
            {
                throw new InvalidOperationException("No plane");
            }

            return new Axis(point, point.Moved(axisDir), norm);
        }

        /// <summary>
        /// Builds an axis from the point along the base normal, with its length running to the
        /// border entity. Example: point (0,0,0), normal (0,0,1) and border plane z = -4 give
        /// distance 4. The vector (0,0,-4) has a scalar product of -4 with the normal, so len
        /// becomes -4 and the axis ends at (0,0,-4).
        /// </summary>
        public static Axis? Create(PlaneEntity baseEntity, Point3D point, PlaneEntity borderEntity)
        {
            Vector3D axisDir;
            if (baseEntity.WorkPlane != null)
            {
                axisDir = baseEntity.WorkPlane.Plane.Normal.Create().AsVector();
            }
            else if (baseEntity.Face != null)
            {
                axisDir = baseEntity.Face.GetNormalAtPoint(point).AsVector();
            }
            else
            {
                return null;
            }

            var borderPlane = borderEntity?.WorkPlane?.Plane ?? borderEntity.Face.Geometry as Plane;

            Point3D intersection = Point3D.Null;

            if (borderPlane == null)
            {
                // A non-planar border face is intersected with an infinite line through the point
                // by Inventor's transient geometry.
                if (borderEntity.Face?.Application is global::Inventor.Application app)
                {
                    var line = app.TransientGeometry.CreateLine(point.Create(), axisDir.Create());
                    var res = app.TransientGeometry.CurveSurfaceIntersection(line, borderEntity.Face.Geometry, 0.0);
                    if (res == null || res.Count == 0)
                    {
                        return null;
                    }

                    // Inventor collections are 1-based, so res[1] is the first intersection found.
                    intersection = GeometryFactory.Create(res[1] as global::Inventor.Point);
                }
            }
            else
            {
                // A segment reaching 10000000 units each way along the axis stands in for an
                // infinite line, so a border on either side is found.
                intersection = new LineSegment3D(point.Moved(axisDir.Negated() * 10000000), point.Moved(axisDir * 10000000)).GetIntersectionPoint(borderPlane.Create());
            }

            var len = point.DistanceTo(intersection);
            if (point.VectorTo(intersection).ScalarProduct(axisDir) < 0)
            {
                len = -len;
            }

            return Create(baseEntity, point, len);
        }

        /// <summary>
        /// Attribute names are compared with "_inverted" removed, so an inverted attribute and a
        /// plain one both count as belonging to the same axis id. Afterwards the edge's whole
        /// attribute set is deleted with true passed.
        /// </summary>
        internal static void ClearUnusedAttributes(ICollection<AxisID> axisIds, ICollection<EdgeProxy> edges)
        {
            var axists = axisIds.Select(id => id.GetKey()).ToList();
            foreach (var edge in edges)
            {
                var set = edge.GetAttributeSet(false);
                if (set != null)
                {
                    foreach (global::Inventor.Attribute attr in set)
                    {
                        if (EdgeBasedAxis.IsAxisAttribute(attr))
                        {
                            var name = attr.Name.Replace("_inverted", string.Empty);
                            if (!axists.Contains(name))
                            {
                                attr.Delete();
                            }
                        }
                    }

                    edge.DeleteAttributeSet(true);
                }
            }
        }

        /// <summary>
        /// Null and non-edge-based axes have nothing to persist and are skipped.
        /// </summary>
        internal static void PersistData(Axis? ax)
        {
            if (ax is EdgeBasedAxis edgeBasedAxis)
            {
                edgeBasedAxis.PersistData();
            }
        }

        /// <summary>
        /// False for a null axis or any axis that is not edge based.
        /// </summary>
        public static bool Contains(Axis? ax, EdgeProxy edgeProxy)
        {
            if (ax is EdgeBasedAxis edgeBasedAxis && edgeBasedAxis.Contains(edgeProxy))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as Contains, but checks the axis's neighbour edges.
        /// </summary>
        public static bool IsNeighbour(Axis? ax, EdgeProxy edgeProxy)
        {
            if (ax is EdgeBasedAxis edgeBasedAxis && edgeBasedAxis.IsNeighbour(edgeProxy))
            {
                return true;
            }

            return false;
        }

        private static Vector3D getAxisDir(WorkPlane workPlane, double len)
        {
            return workPlane.Plane.Normal.Create().AsVector() * len;
        }

        private static Vector3D getAxisDir(FaceProxy face, Point3D point, double len)
        {
            return face.GetNormalAtPoint(point) * len;
        }

        private static UnitVector3D getNorm(WorkPlane workPlane)
        {
            workPlane.GetPosition(out _, out _, out var norm);
            return norm.Create();
        }

        /// <summary>
        /// Returns the edge whose line from edge.Create() lies closest to the point. Edges for
        /// which Create returns null are skipped. If the face has no edges, the result is null. If
        /// no line was created, the result falls back to Edges[1], the first edge in Inventor's
        /// 1-based collection.
        /// </summary>
        private static EdgeProxy getClosestEdge(FaceProxy face, Point3D point)
        {
            if (face?.Edges == null || face.Edges.Count == 0)
            {
                return null!;
            }

            EdgeProxy minedge = null!;
            var min = double.MaxValue;
            foreach (EdgeProxy edge in face.Edges)
            {
                var line = edge.Create();
                if (line != null)
                {
                    var len = line.DistanceTo(point);
                    if (len < min)
                    {
                        min = len;
                        minedge = edge;
                    }
                }
            }

            return minedge ?? face.Edges[1] as EdgeProxy;
        }
    }
}
