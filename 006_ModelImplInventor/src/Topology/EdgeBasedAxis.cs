/*
 * Builds and restores an axis defined by a run of collinear edges, plus optional neighbour edges,
 * and tags those edges with per-axis data so the axis can be found again. Create orders the edges
 * along a sorting direction, sorts the adjacent faces into left and right sides, checks that each
 * side is consistent and derives the axis normal, keeping the edge lists in memory as a temporary
 * axis. PersistData writes a new axis ID and per-edge inversion flags onto the edges and drops
 * those lists; later lookups go through the component definition by ID. Restore rebuilds an axis
 * from tagged edges and can flip their stored flags, and RemoveAttributes deletes the tags.
 */
using PRIBEREN.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;

namespace Model.Impl.Inventor.Topology
{
    public sealed class EdgeBasedAxis : Axis
    {
        /// <summary>
        /// Restore compares stored edge types against the string constants below, so each constant
        /// must match its member's name.
        /// </summary>
        private enum AxisEdgeType
        {
            [Obsolete]
            Main,
            Axis,
            Neighbour
        }

        /// <summary>
        /// Serves both as the suffix of per-axis inversion keys and as the older axis-independent
        /// key that IsInverted falls back to.
        /// </summary>
        internal const string _PN_Inverted = "inverted";

        private const double _NormalAlignmentTolerance = 1E-10;

        [Obsolete]
        private const string _Main = "Main";
        private const string _Axis = "Axis";
        private const string _Neighbour = "Neighbour";

        /// <summary>
        /// Includes the obsolete Main name so that attributes from older main-edge tagging are
        /// still recognized by IsAxisAttribute.
        /// </summary>
        private static readonly HashSet<string> _EdgeTypes = new HashSet<string>
        {
            AxisEdgeType.Axis.ToString(),
            AxisEdgeType.Main.ToString(),
            AxisEdgeType.Neighbour.ToString()
        };

        /// <summary>
        /// True once edge data lives only on the edges: GetEdgeProxies then reads from the
        /// definition, while Contains and IsNeighbour throw.
        /// </summary>
        private bool IsDataPersisted { get; set; }

        private ICollection<EdgeProxy> _Edges; // not persistent, computed at axis creation
        private ICollection<EdgeProxy> _Neighbours; // not persistent, computed at axis creation

        /// <summary>
        /// A temporary axis returns a copy of its in-memory list; a persisted axis looks up edges
        /// tagged Axis under its Id, so legacy Main edges are not included.
        /// </summary>
        public ICollection<EdgeProxy> GetEdgeProxies(IElementRef element)
        {
            if (IsDataPersisted)
                return GetAxisEdges(element.NativeDefinition(), Id);
            return _Edges.ToList();
        }

        /// <summary>
        /// Uses the reference edge's line segment as the axis for the comparison, with the fixed
        /// 1E-10 tolerance.
        /// </summary>
        private static bool AreNormalsAligned(FaceProxy face1, FaceProxy face2, EdgeProxy edge)
        {
            var f1 = face1 as Face;
            var f2 = face2 as Face;
            var axis = edge.CreateLineSegment();
            const double tolerance = _NormalAlignmentTolerance;
            return f1.NormalsAligned(f2, axis, tolerance);
        }

        /// <summary>
        /// A key K yields "K_inverted", which is why IsAxisAttribute accepts attribute names ending
        /// in "_inverted".
        /// </summary>
        private static string GetInvertedPropKey(AxisID id)
        {
            return $"{id.GetKey()}_{_PN_Inverted}";
        }

        /// <summary>
        /// Edges without data count as not inverted; the per-axis key wins, so an edge shared by
        /// several axes can carry a separate flag for each, and only otherwise is the legacy shared
        /// flag read.
        /// </summary>
        private static bool IsInverted(EdgeProxy edge, AxisID id)
        {
            var genData = edge.GetGenData();
            if (genData == null)
                return false;
            var invKey = GetInvertedPropKey(id);

            if (genData.HasValue(invKey))
                return genData.Get(invKey, false);

            // Backward compatibility
            return genData.Get(_PN_Inverted, false);
        }

        /// <summary>
        /// Always writes the per-axis key, never the legacy one, so after one write the legacy
        /// value is shadowed for this axis.
        /// </summary>
        private static void SetInversion(EdgeProxy edge, AxisID id, bool value)
        {
            var invKey = GetInvertedPropKey(id);
            edge.GetGenData(true).Set(invKey, value);
        }

        [Obsolete]
        private static EdgeProxy GetMainEdge(ComponentDefinition definition, AxisID id) =>
            definition.GetComponentById<EdgeProxy>(new PlatformObjectID(id.GetKey(), AxisEdgeType.Main));

        private static ICollection<EdgeProxy> GetAxisEdges(ComponentDefinition definition, AxisID id) =>
            definition.GetComponentsById<EdgeProxy>(new PlatformObjectID(id.GetKey(), AxisEdgeType.Axis));

        private static ICollection<EdgeProxy> GetNeighbourEdges(ComponentDefinition definition, AxisID id) =>
            definition.GetComponentsById<EdgeProxy>(new PlatformObjectID(id.GetKey(), AxisEdgeType.Neighbour));

        /// <summary>
        /// An attribute belongs to an axis when its name starts with "KEY_" and it is either an
        /// inversion flag or its value is one of the edge-type names.
        /// </summary>
        internal static bool IsAxisAttribute(global::Inventor.Attribute att)
        {
            if (!att.Name.StartsWith("KEY_"))
                return false;

            if (att.Name.EndsWith("_" + _PN_Inverted))
                return true;

            var value = att.Value as string;
            return value != null && _EdgeTypes.Contains(value);
        }
        /// <summary>
        /// Returns null when the edge has no attribute set. For an inversion attribute
        /// "KEY_&lt;guid&gt;_inverted" the remainder "&lt;guid&gt;_inverted" fails Guid.TryParse,
        /// so only the edge-type attributes contribute IDs.
        /// </summary>
        internal static ICollection<AxisID> GetAxisIDs(EdgeProxy edge)
        {
            var atts = edge.GetAttributeSet();
            if (atts == null)
                return null;
            var keys = new List<AxisID>();
            foreach (global::Inventor.Attribute att in atts)
            {
                if (!IsAxisAttribute(att))
                    continue;
                // Remove first the Add-In ID -> the rest should be the ID
                var id = att.Name.Substring("KEY_".Length);
                // Check also if the rest of ID is a Guid
                if (Guid.TryParse(id, out var guid))
                    keys.Add(new AxisID(guid));
            }

            return keys;
        }

        /// <summary>
        /// Merges the persisted edges of several axes into one temporary axis; neighbours are
        /// deduplicated by the HashSet but axis edges are not, and the first axis's direction sorts
        /// the edges, so axes must not be empty.
        /// </summary>
        internal static EdgeBasedAxis Create(IElement element, List<Axis> axes)
        {
            // collect the axis and neighbour edges
            var axisEdges = new List<EdgeProxy>();
            var nbEdges = new HashSet<EdgeProxy>();
            foreach (var axis in axes)
            {
                var axEdges = GetAxisEdges(element.NativeDefinition(), axis.Id);
                if (axEdges != null)
                    axisEdges.AddRange(axEdges);
                var neighbours = GetNeighbourEdges(element.NativeDefinition(), axis.Id);
                if (neighbours != null)
                    nbEdges.UnionWith(neighbours);
            }
            return Create(axisEdges, nbEdges, axes.First().Direction, false, element.Framework);
        }

        /// <summary>
        /// Create an axis (temporary, no axis data persisted, no surfaces)
        /// </summary>
        /// <param name="neighbours">Neighbour edges in other context</param>
        /// <param name="clearInventor">if set, data (edges and neighbours) are not copied to the axis</param>
        internal static EdgeBasedAxis Create(IList<EdgeProxy> edges, ICollection<EdgeProxy> neighbours, UnitVector3D sortingDir, bool clearInventor, IElementFramework frame)
        {
            // An empty edge list yields no axis.
            if (!edges.Any())
                return null;

            // The covering segment of the edges, ordered along sortingDir, gives the axis line;
            // its direction is what this method calls normal.
            var sortedEdges = GeometryHelper.GetCoveringLineSegment(edges, sortingDir);
            var normal = sortedEdges.Direction;

            var leftFaces = new HashSet<FaceProxy>();
            var rightFaces = new HashSet<FaceProxy>();

            // Faces of axis and neighbour edges go into the same side sets; any edge with zero or
            // more than two faces, or any face that is neither left nor right, aborts creation.
            if (!CollectFaces(edges, leftFaces, rightFaces, normal)
                || !CollectFaces(neighbours, leftFaces, rightFaces, normal))
                return null;

            // make sure the normals of all faces on each side are equal
            if (!GeometryHelper.AreNormalsEqual(leftFaces) ||
                !GeometryHelper.AreNormalsEqual(rightFaces))
                return null;

            // After the equality check, any face stands for its whole side.
            var leftFace = leftFaces.FirstOrDefault();
            var rightFace = rightFaces.FirstOrDefault();

            // Planes should be not null
            if (leftFace == null && rightFace == null)
                return null;

            // When both sides exist they must be aligned around the first edge's line.
            if (leftFace != null && rightFace != null && !AreNormalsAligned(leftFace, rightFace, edges.First()))
                return null;

            // dir is the part of sideNormal perpendicular to the axis line: with normal (1,0,0)
            // and sideNormal (1,0,1), the first product is (0,1,0) and the second gives (0,0,1).
            var sideNormal = GeometryHelper.GetNormal(leftFace, rightFace);
            var dir = sideNormal.VectorProduct(normal);
            dir = normal.VectorProduct(dir);

            // Dropping the lists makes the constructor mark the axis as persisted.
            if (clearInventor)
            {
                edges = null;
                neighbours = null;
            }

            var leftNormal = leftFace?.GetNormal3D();
            var rightNormal = rightFace?.GetNormal3D();
            // A side counts as allowed only if it has faces and, in a restricted framework, at
            // least one face with a persistent restriction.
            var leftAllowed = HasAllowedFaces(frame, leftFaces);
            var rightAllowed = HasAllowedFaces(frame, rightFaces);
            var alignment = GetAlignment(leftAllowed, rightAllowed);

            return new EdgeBasedAxis(sortedEdges, dir, leftNormal, rightNormal, alignment, edges, neighbours);
        }

        private static bool HasAllowedFaces(IElementFramework frame, HashSet<FaceProxy> faces)
        {
            if (faces.Count <= 0)
                return false;
            if (!frame.IsRestricted)
                return true;
            return faces.Any(ElementFrameworkImpl.HasPersistentRestriction);
        }

        private static bool CollectFaces(ICollection<EdgeProxy> inputEdges, HashSet<FaceProxy> leftFaces, HashSet<FaceProxy> rightFaces, UnitVector3D dir)
        {
            bool AddToFaceCollection(FaceProxy face, EdgeProxy edge)
            {
                var orientation = GeometryHelper.GetFaceOrientation(face, edge, dir);
                switch (orientation)
                {
                    case GeometryHelper.FaceOrientation.Left:
                        leftFaces.Add(face);
                        break;
                    case GeometryHelper.FaceOrientation.Right:
                        rightFaces.Add(face);
                        break;
                }
                return orientation != GeometryHelper.FaceOrientation.None;
            }

            if (inputEdges != null)
                foreach (var edge in inputEdges)
                {
                    var count = edge.Faces.Count;
                    if (count < 1 || count > 2)
                        return false;

                    foreach (FaceProxy face in edge.Faces)
                    {
                        if (!AddToFaceCollection(face, edge))
                            return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Classifies the given edges by the type stored under this axis's key and ignores other
        /// values; a legacy main edge joins the axis edges and is preferred as the reference edge.
        /// </summary>
        internal static Axis Restore(IEnumerable<EdgeProxy> iedges, AxisID id, IElementFramework frame, bool invert = false)
        {
            if (iedges == null || iedges.Count() == 0)
                return null;

            var key = id.GetKey();
            EdgeProxy mainEdge = null;
            var axisEdges = new List<EdgeProxy>();
            var neighbours = new List<EdgeProxy>();
            foreach (var edge in iedges)
            {
                var edgeType = edge.GetGenData().Get(key, "");
                switch (edgeType)
                {
                    case _Main:
                        mainEdge = edge;
                        break;
                    case _Axis:
                        axisEdges.Add(edge);
                        break;
                    case _Neighbour:
                        neighbours.Add(edge);
                        break;
                    default:
                        break;
                }
            }

            if (mainEdge != null)
                axisEdges.Add(mainEdge);
            if (axisEdges.Count <= 0)
                return null;

            var refEdge = mainEdge ?? axisEdges.First();

            // The reference point is moved radius units behind the start against the true
            // direction, so ordering by distance from it orders the edges along the axis.
            const int radius = 1000000;
            var inv = IsInverted(refEdge, id);
            var refline = refEdge.Create();
            var dir = inv ? refline.Direction.Negated() : refline.Direction; // true dir
            // Sort the edges according on dir
            var refPoint = refline.StartPoint.Moved(dir.Negated() * radius);
            axisEdges = axisEdges.OrderBy(e => e.GetQDist(refPoint)).ToList();
            // Check if all edges are along the axis direction
            if (axisEdges.GetMaxDeviationFromAxis(dir) > _TolerancePointOnAxis)
                return null;

            // clearInventor is true, so the restored axis counts as persisted and keeps no edge
            // lists.
            var axis = Create(axisEdges, neighbours, dir, true, frame);

            if (axis == null)
                return null; // may be axis edges were broken off

            // Invert edge data
            if (invert)
            {
                // With a legacy main edge, its flag is toggled and each other edge's flag is
                // recomputed from its direction against dir; otherwise every axis edge's flag is
                // toggled.
                if (mainEdge != null)
                {
                    SetInversion(mainEdge, id, !inv);
                    foreach (var edge in axisEdges)
                        if (!ReferenceEquals(edge, mainEdge))
                            SetInversion(edge, id, dir.ScalarProduct(edge.GetDirection()) < 0);
                }
                else
                {
                    foreach (var edge in axisEdges)
                    {
                        var edgeInv = IsInverted(edge, id);
                        SetInversion(edge, id, !edgeInv);//Invert all edges data
                    }
                }
                var e = axis.InvertedCopy() as EdgeBasedAxis;//Invert axis
                e.Id = id; // Keep now the original id, because it is still saved in the edges
                return e;
            }

            axis.Id = id;
            return axis;
        }

        /// <summary>
        /// Passing null for both lists marks the axis as persisted; InvertedCopy passes the current
        /// lists through, so a copy of a temporary axis stays temporary.
        /// </summary>
        private EdgeBasedAxis(LineSegment3D lineSegment, UnitVector3D normal, Vector3D? leftNormal, Vector3D? rightNormal, AxisAlignment alignment, 
            ICollection<EdgeProxy> edges, ICollection<EdgeProxy> neighbours)
             : base(lineSegment.StartPoint, lineSegment.EndPoint, normal, leftNormal, rightNormal, alignment)
        {
            _Edges = edges;
            _Neighbours = neighbours;

            if (_Edges == null && _Neighbours == null)
                IsDataPersisted = true;
        }

        public override bool IsStatic => false;
        internal bool Contains(EdgeProxy edge)
        {
            if (IsDataPersisted)
                throw new InvalidOperationException("axis has to be a temporary axis");
            return _Edges.Contains(edge);
        }
        internal bool IsNeighbour(EdgeProxy edge)
        {
            if (IsDataPersisted)
                throw new InvalidOperationException("axis has to be a temporary axis");
            return _Neighbours.Contains(edge);
        }
        /// <summary>
        /// Each call on a temporary axis takes a fresh ID. Axis edges get their type and a flag
        /// that is true when the edge runs against Direction; neighbours get only their type.
        /// Afterwards the lists are dropped, so a second call does nothing.
        /// </summary>
        internal void PersistData()
        {
            if (IsDataPersisted)
                return;

            // Make a new axis ID
            Id = new AxisID();
            // assign this id to the temporary axis/edges
            var key = Id.GetKey();
            var invKey = GetInvertedPropKey(Id);
            if (_Edges != null)
            {
                foreach (var edge in _Edges)
                {
                    var data = edge.GetGenData(true);
                    data.Set(key, AxisEdgeType.Axis);
                    data.Set(invKey, Direction.ScalarProduct(edge.GetDirection()) < 0);
                }
            }
            if (_Neighbours != null)
            {
                foreach (var edge in _Neighbours)
                {
                    var data = edge.GetGenData(true);
                    data.Set(key, AxisEdgeType.Neighbour);
                }
            }
            _Edges = null;
            _Neighbours = null;

            IsDataPersisted = true;
        }

        internal void RemoveAttributes(ComponentDefinition definition)
        {
            // Axis and legacy main edges lose their whole attribute set, while neighbours, which
            // may serve other axes, first lose only this axis's key.
            var mainEdge = GetMainEdge(definition, Id);
            if (mainEdge != null)
                mainEdge.DeleteAttributeSet(false);

            var edges = GetAxisEdges(definition, Id);
            if (edges != null)
            {
                foreach (var edge in edges)
                    edge.DeleteAttributeSet(false);
            }

            var neighbours = GetNeighbourEdges(definition, Id);
            if (neighbours != null)
            {
                var key = Id.GetKey();
                foreach (var edge in neighbours)
                {
                    edge.GetAttributeSet()?[key].Delete();
                    edge.DeleteAttributeSet(true); // in case there are no more attributes
                }
            }
        }

        /// <summary>
        /// Swaps start and end and the left and right normals and inverts the alignment, keeping
        /// Normal and the edge lists.
        /// </summary>
        public override Axis InvertedCopy()
        {
            return new EdgeBasedAxis(new LineSegment3D(End, Start), Normal, RightNormal, LeftNormal, Invert(Alignment), _Edges, _Neighbours);
        }
    }
}
