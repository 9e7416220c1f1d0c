/*
 * Represents the framework part of an element assembly, built on the Inventor API. It tracks the
 * element's axes and planar surfaces by id, a restriction on which framework faces may be used,
 * and caches of edge segments used when searching for long edges. Create looks for the framework
 * occurrence, and the constructor reads its stored geometry id and its restriction state. Update
 * compares that id with a fresh one; on a change it records the face alignment key, prunes and
 * restores axes, and restores surfaces. FindLongEdge chains collinear edges, checks them against
 * managed bar routes and trims deviating edges, filling two caches. ClearCache, AddAxis and
 * RemoveAxis clear those caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Topology;

namespace Model.Impl.Inventor
{
	/// <summary>
	/// Per-element framework state: dictionaries of loaded axes and surfaces, restriction flags,
	/// and edge caches, all bound to one optional framework occurrence (_PlatformObject).
	/// </summary>
	public class ElementFrameworkImpl : IElementFramework
	{
		/// <summary>
		/// Serves as the attribute key of the face flag and as the PlatformObjectID used to look up
		/// flagged faces in ReadRestrictedStatus and ClearRestriction.
		/// </summary>
		private const string _RestrictionAttrName = "IsRestricted";
		/// <summary>
		/// Key in the parent's definition gen data under which Update stores the string from
		/// CalculateSurfaceAlignmentKey, so the next Update can compare old and new face
		/// orientation.
		/// </summary>
		private const string SURFACEALIGNMENT = "SurfaceAlignmentKey";

		/// <summary>
		/// Values may be null: RestoreAxis, InvertAxis and UpdateAxes store whatever AxisFactory
		/// returns. Axes filters nulls out, while GetAxis can return null for a known id.
		/// </summary>
		private readonly Dictionary<AxisID, PRIBEREN.Model.Axis> _Axes = new Dictionary<AxisID, PRIBEREN.Model.Axis>();
		/// <summary>
		/// Filled lazily by GetSurface and by both AddSurface overloads; Update re-restores the
		/// SurfaceInv entries when the geometry changes.
		/// </summary>
		private readonly Dictionary<SurfaceID, IPlanarSurface> _Surfaces = new Dictionary<SurfaceID, IPlanarSurface>();
		private readonly IElement _Parent;
		/// <summary>
		/// Faces restricted for this session only, with nothing written to attributes;
		/// ClearRestriction always empties it.
		/// </summary>
		private readonly HashSet<FaceProxy> _TemporaryRestriction = new HashSet<FaceProxy>();
		/// <summary>
		/// Every edge of a collinear chain maps to the same shared list, so one FindChain call
		/// serves every edge in that chain. Only ClearCache empties it.
		/// </summary>
		private readonly Dictionary<EdgeProxy, IReadOnlyList<EdgeProxy>> _CollinearEdgesCache = new Dictionary<EdgeProxy, IReadOnlyList<EdgeProxy>>();
		/// <summary>
		/// Every edge of a long-edge result maps to the same list. FindLongEdge also uses this
		/// cache to skip edges that already belong to a chain. AddAxis, RemoveAxis and ClearCache
		/// clear it.
		/// </summary>
		private readonly Dictionary<EdgeProxy, IReadOnlyList<EdgeProxy>> _LongEdgesCache = new Dictionary<EdgeProxy, IReadOnlyList<EdgeProxy>>();
		/// <summary>
		/// Snapshot of the framework geometry identity; Update and UpdateCache compare a freshly
		/// built id against it to detect changes.
		/// </summary>
		private FrameworkGeometryID _GeometryID;
		/// <summary>
		/// Created on first access through the InitialDynamicAxis getter.
		/// </summary>
		private IDictionary<BarID, PRIBEREN.Model.Axis> _InitialDynamicAxis;
		private IFrameworkPlatformPartObject _PlatformObject;
		/// <summary>
		/// Null means not yet built; GetSegments fills it from GetEdges and ClearCache resets it to
		/// null.
		/// </summary>
		private List<Tuple<EdgeProxy, LineSegment3D>> _SegmentsCache;

		/// <summary>
		/// Scans the parent assembly's occurrences and returns the first valid part occurrence of
		/// component type Framework that the two-argument Create accepts. The parent's native
		/// definition must be an assembly, because the cast throws otherwise.
		/// </summary>
		internal static IElementFramework Create(IElement parent)
		{
			var coll = ((AssemblyComponentDefinition)ComponentHelper.NativeDefinition(parent)).Occurrences;
			foreach (ComponentOccurrence occurrence in coll)
			{
				// The pattern match drops null results, so an occurrence whose part has no surface
				// bodies is skipped and the scan moves on.
				if (ComponentHelper.IsValid(occurrence) && occurrence.Definition is PartComponentDefinition && InvOccurenceDefinition.GetComponentType(occurrence.Definition) == ElementComponentType.Framework && Create(parent, new InvFrameworkOccurence(occurrence)) is IElementFramework framework)
				{
					return framework;
				}
			}

			// No matching occurrence still yields a framework, with no platform object, rather
			// than null.
			return Create(parent, null);
		}

		/// <summary>
		/// A null occurrence gives an empty framework. A non-null occurrence is accepted only if
		/// its native definition is a part with at least one surface body; otherwise the result is
		/// null.
		/// </summary>
		internal static IElementFramework Create(IElement parent, IFrameworkPlatformPartObject frameworkOccurence)
		{
			if (frameworkOccurence == null)
			{
				return new ElementFrameworkImpl(null, parent);
			}

			var frameworkPart = InvOccurrenceHelper.NativeDefinition(frameworkOccurence) as PartComponentDefinition;
			if (frameworkPart != null && FindSurfaceBodies(frameworkPart) != null)
			{
				return new ElementFrameworkImpl(frameworkOccurence, parent);
			}

			return null;
		}

		/// <summary>
		/// Turns an empty collection into null, so a caller needs only a null test.
		/// </summary>
		internal static ICollection<SurfaceBody> FindSurfaceBodies(PartComponentDefinition partComponentDefinition)
		{
			var surfaceBodies = GeometryHelper.GetSurfaceBodies(partComponentDefinition, out _);
			return surfaceBodies?.Count > 0 ? surfaceBodies : null;
		}

		public static void SetPanelSide(PartComponentDefinition partComponentDefinition, PanelSide panelSide)
		{
			// Writing passes true to GetGenData, while the reading side passes false and handles a
			// null result.
			InvOccurenceDefinition.GetGenData(partComponentDefinition, true).Set("PanelSide", panelSide);
		}

		public static PanelSide GetPanelSide(PartComponentDefinition partComponentDefinition)
		{
			// Falls back to Unknown when the definition has no gen data. The instance PanelSide
			// property falls back to Outside instead.
			var genData = InvOccurenceDefinition.GetGenData(partComponentDefinition, false);
			return genData?.Get("PanelSide", PanelSide.Unknown) ??
			       PanelSide.Unknown;
		}

		#region private ctor

		private ElementFrameworkImpl(IFrameworkPlatformPartObject platformPartObject, IElement parent)
		{
			// Both fields must be set before ReadRestrictedStatus runs, because it reads
			// _PlatformObject and Parent.
			_Parent = parent;
			_PlatformObject = platformPartObject;

			// Without a platform object or its object data, an empty id is used; otherwise the id
			// saved by an earlier Update is read back.
			_GeometryID = _PlatformObject?.ObjectData == null
				? new FrameworkGeometryID(null)
				: FrameworkGeometryID.Read(_PlatformObject.ObjectData);

			IsRestricted = ReadRestrictedStatus();
		}

		#endregion

		/// <summary>
		/// Detaches the occurrence and resets the id and restriction flag. Axes, surfaces and
		/// caches are left untouched.
		/// </summary>
		public void Clear()
		{
			_PlatformObject = null;
			_GeometryID = new FrameworkGeometryID(null);
			IsRestricted = false;
		}

		/// <summary>
		/// Builds a new list of the non-null axes on every call.
		/// </summary>
		public IReadOnlyCollection<PRIBEREN.Model.Axis> Axes => _Axes.Values.Where(ax => ax != null).ToList();

		/// <summary>
		/// Live view of the dictionary values, including any null entries a failed restore may
		/// leave.
		/// </summary>
		public IReadOnlyCollection<IPlanarSurface> Surfaces => _Surfaces.Values;

		public IDictionary<BarID, PRIBEREN.Model.Axis> InitialDynamicAxis => _InitialDynamicAxis ?? (_InitialDynamicAxis = new Dictionary<BarID, PRIBEREN.Model.Axis>());

		/// <summary>
		/// Walks the parent's valid occurrences. A bar occurrence restores its axis and, when it
		/// has a usable base length, records its initial axis. Any other occurrence that is a panel
		/// loads its surface into the cache.
		/// </summary>
		public void InitDynamicAxis()
		{
			foreach (ComponentOccurrence occ in ((AssemblyComponentDefinition)ComponentHelper.NativeDefinition(Parent)).Occurrences)
			{
				if (ComponentHelper.IsValid(occ))
				{
					var barOccurrence = InvBarOccurrence.Create(occ, ElementComponentType.Framework);
					if (barOccurrence != null)
					{
						var axisId = barOccurrence?.AxisId;
						if (axisId != null)
						{
							RestoreAxis(axisId);
						}

						var barId = barOccurrence?.BarId;
						var baseLength = barOccurrence?.BaseLength;
						// A base length equal to the Invalid marker is treated the same as a
						// missing one.
						if (barId != null && baseLength != null && baseLength != PRIBEREN.Model.Data.Units.Millimeter.Invalid)
						{
							// The initial axis takes the occurrence transformation. Dictionary.Add
							// throws if two bars share a bar id.
							InitialDynamicAxis.Add(barId, new PRIBEREN.Model.Axis(GeometryFactory.Create(occ.Transformation), baseLength));
						}
					}
					else
					{
						var panelOccurrence = InvPanelOccurrence.Create(occ, ElementComponentType.Framework);
						if (panelOccurrence != null)
						{
							var surfaceId = panelOccurrence?.SurfaceId;
							if (surfaceId != null)
							{
								// Called only so that the restored surface is stored in _Surfaces.
								GetSurface(surfaceId);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false when there is no occurrence. Otherwise it finds the faces tagged with the
		/// restriction id and returns true if any of them still counts as restricted through the
		/// temporary set or a true attribute value.
		/// </summary>
		private bool ReadRestrictedStatus()
		{
			if (_PlatformObject == null)
			{
				return false;
			}

			var restrictedFaces = InvOccurrenceHelper.GetComponentsById<FaceProxy>(ComponentHelper.NativeDefinition(Parent), new PlatformObjectID(_RestrictionAttrName));
			return restrictedFaces != null && restrictedFaces.Count > 0 && restrictedFaces.Any(HasRestriction);
		}

		/// <summary>
		/// Builds one token per framework face, "transientKey-flag_", where the flag is 1 when the
		/// face normal is inverted. For example, faces 12 and 15 with only 15 inverted give
		/// "12-0_15-1" once the trailing underscore is removed.
		/// </summary>
		private string CalculateSurfaceAlignmentKey()
		{
			string key = string.Empty;
			if (_PlatformObject != null)
			{
				var surfaceBodies = GeometryHelper.GetSurfaceBodies(InvOccurrenceHelper.Occurrence(_PlatformObject));
				foreach (SurfaceBodyProxy surfaceBodyProxy in surfaceBodies)
				{
					foreach (FaceProxy faceProxy in surfaceBodyProxy.Faces)
					{
						bool faceInverted = GeometryHelper.IsNormalInverted(faceProxy);
						key += $"{faceProxy.TransientKey}-{(faceInverted ? 1 : 0)}_";
					}
				}

				// Drops the final separator; an empty key stays empty.
				if (key.Length > 0)
				{
					key = key.Remove(key.Length - 1);
				}
			}

			return key;
		}

		#region IElementFramework Members

		public IElement Parent => _Parent;

		public PanelSide PanelSide
		{
			get
			{
				var occ = _PlatformObject;
				// Outside is reported whenever no occurrence is attached.
				return occ?.PanelSide ?? PanelSide.Outside;
			}
		}

		/// <summary>
		/// Axis ids whose bars are ignored by the collision checks in CheckEdge and FindLongEdge;
		/// null excludes none.
		/// </summary>
		public ISet<AxisID> AllowOverwrite { get; set; }

		private PartComponentDefinition GetDefinition(SurfaceBody body)
		{
			return body?.ComponentDefinition as PartComponentDefinition;
		}

		public void AddAxis(PRIBEREN.Model.Axis ax)
		{
			// The data is persisted even when an axis with the same id is already loaded, but the
			// loaded instance is not replaced.
			AxisFactory.PersistData(ax);
			if (!_Axes.ContainsKey(ax.Id))
			{
				_Axes[ax.Id] = ax;
			}

			_LongEdgesCache.Clear();
		}

		public void RemoveAxis(AxisID id)
		{
			// Cleared even when the id is null or unknown. When the axis is found, its attributes
			// are also removed from the parent definition.
			_LongEdgesCache.Clear();
			if (id != null && _Axes.TryGetValue(id, out var ax))
			{
				_Axes.Remove(id);
				AxisFactory.ClearAttributes(ax, ComponentHelper.NativeDefinition(_Parent));
			}
		}

		/// <summary>
		/// Refreshes the framework if the surfaces / bars / axis have changed
		/// </summary>
		public void Update(out bool geometryInverted)
		{
			// Set before the early return, so callers without an occurrence always see false.
			geometryInverted = false;
			if (_PlatformObject == null)
			{
				return;
			}

			var newGeometryId = new FrameworkGeometryID(_PlatformObject);
			if (newGeometryId != _GeometryID)
			{
				// The old key is null before the first Update stores one; IsAxisInversionRequired
				// then returns false, so the first run only records the key.
				var oldKey = Parent.DefinitionGenData.Get(SURFACEALIGNMENT, null);
				var newKey = CalculateSurfaceAlignmentKey();
				geometryInverted = IsAxisInversionRequired(oldKey, newKey);
				Parent.DefinitionGenData.Set(SURFACEALIGNMENT, newKey);
				_GeometryID = newGeometryId;
				// Called before Save writes the new id into the occurrence's object data.
				_PlatformObject.UpgradeOpen();
				_GeometryID.Save(_PlatformObject.ObjectData);

				var allUsedAxisIds = Parent.GetUsedAxisIds(false);
				// allUsedAxisIds holds all used ids (barAxesOnly false), which cleaning keeps;
				// barAxes holds bar axes only, which decide which axes get inverted.
				CleanUpAxes(allUsedAxisIds);
				var barAxes = Parent.GetUsedAxisIds(true);
				UpdateAxes(barAxes, geometryInverted);
				// Iterates a copy of the keys so the loop can assign into the dictionary. Entries
				// that are not SurfaceInv keep their value, and a failed restore leaves null.
				foreach (var surfaceId in _Surfaces.Keys.ToList())
				{
					var surfaceImpl = _Surfaces[surfaceId] as SurfaceInv;
					if (surfaceImpl != null)
					{
						_Surfaces[surfaceId] = SurfaceInv.Restore(ComponentHelper.NativeDefinition(Parent), surfaceId);
					}
				}
			}
		}

		/// <summary>
		/// Parses both keys into transient key to inverted-flag maps. It returns true if any face
		/// present in both maps changed its flag; faces that are added or removed are ignored.
		/// Example: old "12-0_15-1" and new "12-1_15-1" give true because face 12 flipped.
		/// </summary>
		private static bool IsAxisInversionRequired(string oldKey, string newKey)
		{
			IDictionary<int, bool> ToDictionary(string key)
			{
				var res = new Dictionary<int, bool>();
				foreach (var token in key.Split(new[] {'_'}, StringSplitOptions.RemoveEmptyEntries))
				{
					var parts = token.Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
					// Tokens that are not two integers joined by '-' are skipped silently.
					if (parts.Length == 2 && int.TryParse(parts[0], out var code) && int.TryParse(parts[1], out var inv))
					{
						res[code] = inv == 1;
					}
				}

				return res;
			}

			// Without both keys there is nothing to compare, so no inversion is reported.
			if (oldKey == null || newKey == null)
			{
				return false;
			}

			var oldIds = ToDictionary(oldKey);
			var newIds = ToDictionary(newKey);

			foreach (var id in oldIds)
			{
				if (newIds.ContainsKey(id.Key) && newIds[id.Key] != id.Value)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// First removes attributes of unused axes from all framework edges, then drops every
		/// loaded axis whose id is not in the used set.
		/// </summary>
		private void CleanUpAxes(ICollection<AxisID> allUsedAxisIds)
		{
			AxisFactory.ClearUnusedAttributes(allUsedAxisIds, GetEdges().ToList());
			// Iterates a copy so entries can be removed from _Axes during the loop.
			foreach (var ax in new Dictionary<AxisID, PRIBEREN.Model.Axis>(_Axes))
			{
				var key = ax.Key;
				if (!allUsedAxisIds.Contains(key))
				{
					_Axes.Remove(key);
				}
			}
		}

		/// <summary>
		/// Reads the saved axis data once for all axes. Each axis is inverted only when inversion
		/// is requested and its id is a bar axis.
		/// </summary>
		private void UpdateAxes(ICollection<AxisID> barAxes, bool invert)
		{
			var savedAxesData = AxisFactory.ReadAxisData(_Parent);

			// A copy is needed because InvertAxis, RestoreAxis and the null assignment all write
			// into _Axes.
			foreach (var pair in new Dictionary<AxisID, PRIBEREN.Model.Axis>(_Axes))
			{
				var axisId = pair.Key;
				var axis = pair.Value;

				var inv = invert && barAxes.Contains(axisId);
				// Null entries have no instance to update, so the axis is rebuilt by id and stored
				// as a new value.
				if (axis == null)
				{
					if (inv)
					{
						InvertAxis(axisId);
					}
					else
					{
						RestoreAxis(axisId);
					}

					continue;
				}

				// Existing instances are updated in place through CopyFrom, so any holder of the
				// same Axis object sees the new geometry. A failed restore replaces the entry with
				// null.
				var newAxis = AxisFactory.Restore(this, savedAxesData, axisId, inv);
				if (newAxis == null)
				{
					_Axes[axisId] = null;
				}
				else
				{
					axis.CopyFrom(newAxis);
				}
			}
		}

		/// <summary>
		/// Acts only on ids that are already loaded. The axis is copied in place when both old and
		/// new exist; otherwise the entry is replaced, possibly with null.
		/// </summary>
		public void InvertAxis(AxisID id)
		{
			if (_Axes.TryGetValue(id, out var currentAxis))
			{
				var newAxis = AxisFactory.Restore(this, id, true);
				if (currentAxis != null && newAxis != null)
				{
					currentAxis.CopyFrom(newAxis);
				}
				else
				{
					_Axes[id] = newAxis;
				}
			}
		}

		/// <summary>
		/// Ignores the same instance added twice. It persists the surface without an explicit id,
		/// and it does not replace an entry that already has the same Id.
		/// </summary>
		public void AddSurface(IPlanarSurface surface)
		{
			if (_Surfaces.ContainsValue(surface))
			{
				return;
			}

			(surface as SurfaceInv)?.PersistData(null);
			if (!_Surfaces.ContainsKey(surface.Id))
			{
				_Surfaces[surface.Id] = surface;
			}
		}

		/// <summary>
		/// The surface must be a SurfaceInv. Faces already tagged with id are cleared before the
		/// surface is persisted under it, and the dictionary entry is overwritten unconditionally.
		/// </summary>
		public void AddSurface(IPlanarSurface surface, SurfaceID id)
		{
			(surface as SurfaceInv).ClearFaces(ComponentHelper.NativeDefinition(_Parent), id);
			(surface as SurfaceInv).PersistData(id);
			_Surfaces[surface.Id] = surface;
		}


		/// <summary>
		/// A no-op for an unknown id; no stored data is touched.
		/// </summary>
		public void RemoveSurface(SurfaceID id)
		{
			if (_Surfaces.ContainsKey(id))
			{
				_Surfaces.Remove(id);
			}
		}


		public PRIBEREN.Model.Axis RestoreAxis(AxisID id)
		{
			// The result is stored even when it is null, marking the id as known but unresolved.
			var ax = AxisFactory.Restore(this, id, false);
			_Axes[id] = ax;

			return ax;
		}

		public PRIBEREN.Model.Axis GetAxis(AxisID id)
		{
			// Returns null both for an unknown id and for a known id whose restore failed.
			return !_Axes.ContainsKey(id) ? null : _Axes[id];
		}

		/// <summary>
		/// Cache lookup first, then a restore from the parent definition. A successful restore is
		/// cached; a failure is returned as null without caching.
		/// </summary>
		public IPlanarSurface GetSurface(SurfaceID id)
		{
			if (id == null)
			{
				return null;
			}

			if (_Surfaces.ContainsKey(id))
			{
				return _Surfaces[id];
			}

			var restoredSurface = SurfaceInv.Restore(ComponentHelper.NativeDefinition(_Parent), id);
			if (restoredSurface == null)
			{
				return null;
			}

			_Surfaces.Add(id, restoredSurface);
			return restoredSurface;
		}

		/// <summary>
		/// Empties all three edge caches. They depend on geometry and restriction, so
		/// SetRestriction, ClearRestriction and UpdateCache call this.
		/// </summary>
		public void ClearCache()
		{
			_SegmentsCache = null;
			_CollinearEdgesCache.Clear();
			_LongEdgesCache.Clear();
		}

		#endregion

		/// <summary>
		/// Builds the edge-to-segment list once. Edges for which GeometryFactory yields no segment
		/// are left out. The list is reused until ClearCache.
		/// </summary>
		internal List<Tuple<EdgeProxy, LineSegment3D>> GetSegments()
		{
			if (_SegmentsCache == null)
			{
				_SegmentsCache = new List<Tuple<EdgeProxy, LineSegment3D>>();
				foreach (var edge in GetEdges())
				{
					var geometry = GeometryFactory.Create(edge);
					if (geometry != null)
					{
						_SegmentsCache.Add(Tuple.Create(edge, geometry));
					}
				}
			}

			return _SegmentsCache;
		}

		/// <summary>
		/// Lazily yields every edge of every surface body of the framework occurrence.
		/// </summary>
		private IEnumerable<EdgeProxy> GetEdges()
		{
			var surfaceBodies = GeometryHelper.GetSurfaceBodies(_PlatformObject == null ? null : InvOccurrenceHelper.Occurrence(_PlatformObject));
			foreach (var surfaceBodyProxy in surfaceBodies)
			{
				foreach (EdgeProxy edgeProxy in surfaceBodyProxy.Edges)
				{
					yield return edgeProxy;
				}
			}
		}

		/// <summary>
		/// Returns a copy of a cached result when one exists. It returns null when the selected
		/// edge overlaps a managed bar route or no candidate edges remain. Otherwise it returns the
		/// contiguous run of collinear edges around the selected edge, ordered along the axis,
		/// trimmed by RemoveDeviatingEdges and cached for each member.
		/// </summary>
		public List<EdgeProxy> FindLongEdge(EdgeProxy selectedEdge, bool checkCollisions)
		{
			if (_LongEdgesCache.ContainsKey(selectedEdge))
			{
				return new List<EdgeProxy>(_LongEdgesCache[selectedEdge]);
			}

			var refSegment = GeometryFactory.Create(selectedEdge);
			// Empty when checkCollisions is false, so collisions then never block anything.
			var collinearAxes = GetCollinearAxes(refSegment, checkCollisions, AllowOverwrite).ToList();

			bool IsBlocked(LineSegment3D segment)
			{
				foreach (var otherSegment in collinearAxes)
				{
					// Overlap is tested with a fixed tolerance of 0.0001, the same value used
					// throughout this method.
					if (segment.OverlapWith(otherSegment, 0.0001))
					{
						return true;
					}
				}

				return false;
			}

			foreach (var other in collinearAxes)
			{
				// The selected edge itself overlaps an existing bar, so no long edge is offered.
				if (other.OverlapWith(refSegment, 0.0001))
				{
					return null;
				}
			}

			IEnumerable<EdgeProxy> GetCollinearEdges()
			{
				// Computed once per chain. In restricted mode only edges with at least one
				// restricted adjacent face are kept.
				if (!_CollinearEdgesCache.TryGetValue(selectedEdge, out var collinearEdges))
				{
					var collinearEdgeSegments = GeometryHelper.FindChain(selectedEdge, true, GetSegments()).ToList();
					if (IsRestricted)
					{
						foreach (var edge in collinearEdgeSegments.ToList())
						{
							if (!HasRestriction(edge))
							{
								collinearEdgeSegments.Remove(edge);
							}
						}
					}

					collinearEdges = collinearEdgeSegments;

					foreach (var edge in collinearEdges)
					{
						// An edge already mapped by another chain keeps its earlier mapping.
						if (!_CollinearEdgesCache.ContainsKey(edge))
						{
							_CollinearEdgesCache.Add(edge, collinearEdges);
						}
					}
				}

				return collinearEdges;
			}

			// Moves the reference point 1,000,000 mm behind the start, against the axis direction,
			// so GetQDist grows along the axis. For direction +X and a start at x=0, edges at x=10
			// and x=50 sort in that order.
			var offset = 1000000; // mm
			var axisDirection = refSegment.Direction;
			var refPoint = refSegment.StartPoint.Moved(axisDirection.Negated() * offset);

			// Computed here, before sorting, so the collinear cache is filled even if no edge
			// survives the filter.
			var edgesToCheck = GetCollinearEdges();

			IEnumerable<EdgeProxy> GetEdgesToCheck(IEnumerable<EdgeProxy> candidates)
			{
				// Drops edges without line geometry, edges overlapping a bar route, and edges
				// already in a cached long edge.
				return candidates.Where(edgeToCheck =>
				{
					var segment = GeometryFactory.Create(edgeToCheck);
					if (segment == null)
					{
						return false;
					}

					if (IsBlocked(segment))
					{
						return false;
					}

					if (_LongEdgesCache.ContainsKey(edgeToCheck))
					{
						return false;
					}

					return true;
				});
			}

			double GetDist(EdgeProxy edgeToCheck)
			{
				return GeometryHelper.GetQDist(edgeToCheck, refPoint);
			}

			var edges = GetEdgesToCheck(edgesToCheck).OrderBy(GetDist).ToList();
			// Nothing left to chain after filtering.
			if (edges.Count == 0)
			{
				return null;
			}

			var result = new List<EdgeProxy>
			{
				selectedEdge
			};

			// Position of the selected edge in the sorted list; both walks start from it.
			var index = edges.IndexOf(selectedEdge);

			// find longEdge in the forward direction
			var lastSegment = GeometryFactory.Create(selectedEdge);
			// Extends forward while each next segment touches or overlaps the last accepted one
			// within 0.0001; the first gap ends the walk.
			for (var i = index + 1; i < edges.Count; i++)
			{
				var waypoint = edges[i];
				var waypointSegment = GeometryFactory.Create(waypoint);
				if (waypointSegment != null)
				{
					if (!waypointSegment.IsNeighbour(lastSegment, 0.0001) &&
					    !waypointSegment.OverlapWith(lastSegment, 0.0001))
					{
						break;
					}
					else
					{
						result.Add(waypoint);
						lastSegment = waypointSegment;
					}
				}
			}

			// find longEdge in the backward direction
			lastSegment = GeometryFactory.Create(selectedEdge);
			// Mirrors the forward walk. Inserting at the front keeps the result ordered along the
			// axis.
			for (var i = index - 1; i >= 0; i--)
			{
				var waypoint = edges[i];
				var waypointSegment = GeometryFactory.Create(waypoint);
				if (!waypointSegment.IsNeighbour(lastSegment, 0.0001) &&
				    !waypointSegment.OverlapWith(lastSegment, 0.0001))
				{
					break;
				}
				else
				{
					result.Insert(0, waypoint);
					lastSegment = waypointSegment;
				}
			}

			result = RemoveDeviatingEdges(result, selectedEdge, axisDirection);
			
			// Maps every member to the same list, so selecting any of them later returns this
			// chain without a new search.
			foreach (var edge in result)
			{
				_LongEdgesCache[edge] = result;
			}

			// Returns a copy so callers cannot change the cached list.
			return new List<EdgeProxy>(result);
		}

		/// <summary>
		///     Removes the edges that are deviating from the axis defined by the <param name="dir" /> by finding the sharpest
		///     angle and removes one side from the <param name="selectedEdge" /> parameter.
		///     This is iteratively performed until the maximum deviation from the axis is below the
		///     <see cref="Axis._TolerancePointOnAxis" />
		/// </summary>
		/// <param name="edges">List of edges that is checked</param>
		/// <param name="selectedEdge">The selected edge that is presented as a long edge to the user</param>
		/// <param name="dir">The direction used as ref axis</param>
		/// <returns>List of edges with a less deviation to the axis</returns>
		private List<EdgeProxy> RemoveDeviatingEdges(List<EdgeProxy> edges, EdgeProxy selectedEdge, UnitVector3D dir)
		{
			// Trims only chains of two or more edges whose deviation exceeds the tolerance.
			if (edges.Count > 1 && GeometryHelper.GetMaxDeviationFromAxis(edges, dir) > PRIBEREN.Model.Axis._TolerancePointOnAxis)
			{
				bool withinTol = false;

				List<Tuple<EdgeProxy, EdgeProxy, double>> deviationList = new List<Tuple<EdgeProxy, EdgeProxy, double>>();

				for (int i = 0; i < edges.Count - 1; i++)
				{
					// Each edge's direction runs from its start vertex to its stop vertex.
					UnitVector3D firstEdgeDir = GeometryFactory.CreateUnitVector(edges[i].StartVertex, edges[i].StopVertex);
					UnitVector3D secondEdgeDir = GeometryFactory.CreateUnitVector(edges[i + 1].StartVertex, edges[i + 1].StopVertex);
					double angleSin = firstEdgeDir.ScalarProduct(secondEdgeDir);
					// 1 - |dot| is 0 for parallel neighbours and 1 for perpendicular ones. For
					// example, a dot product of 0.995 gives 0.005.
					double deviation = 1.0 - Math.Abs(angleSin);
					deviationList.Add(Tuple.Create(edges[i], edges[i + 1], deviation));
				}

				while (!withinTol)
				{
					// find maximum
					var maxTuple = deviationList.Aggregate((first, second) => first.Item3 >= second.Item3 ? first : second);
					int maxIndex = deviationList.IndexOf(maxTuple);

					// Splits at the worst joint and drops that joint. Example: edges A, B and C
					// with B selected, and joints (A,B)=0.3 and (B,C)=0.01. The worst joint is
					// index 0, left is empty, right holds (B,C) with B, so the edges become B and
					// C.
					List<Tuple<EdgeProxy, EdgeProxy, double>> left = deviationList.GetRange(0, maxIndex);
					List<Tuple<EdgeProxy, EdgeProxy, double>> right = ((maxIndex + 1) < deviationList.Count ? deviationList.GetRange(maxIndex + 1, deviationList.Count - maxIndex - 1) : new List<Tuple<EdgeProxy, EdgeProxy, double>>());

					deviationList = left.Any(item => item.Item1 == selectedEdge || item.Item2 == selectedEdge) ? left : right.Any(item => item.Item1 == selectedEdge || item.Item2 == selectedEdge) ? right : null;

					if (deviationList == null)
					{
						// When neither side keeps a joint with the selected edge, for example when
						// it took part only in the worst joint, the chain collapses to that edge
						// alone.
						edges = new List<EdgeProxy> { selectedEdge };
						break;
					}

					// Neighbouring joints share an edge, so duplicates are skipped while order is
					// kept.
					List<EdgeProxy> newEdges = new List<EdgeProxy>();

					foreach (Tuple<EdgeProxy, EdgeProxy, double> deviation in deviationList)
					{
						if (!newEdges.Contains(deviation.Item1)) newEdges.Add(deviation.Item1);
						if (!newEdges.Contains(deviation.Item2)) newEdges.Add(deviation.Item2);
					}

					edges = newEdges;
					withinTol = GeometryHelper.GetMaxDeviationFromAxis(edges, dir) < PRIBEREN.Model.Axis._TolerancePointOnAxis;
				}
			}
			return edges;
		}

		/// <summary>
		/// Rejects an edge that, in order: lacks a restricted face while restricted, fails IsValid,
		/// has no line geometry, or overlaps a collinear managed bar route that AllowOverwrite does
		/// not exclude.
		/// </summary>
		public bool CheckEdge(EdgeProxy edge, bool checkCollisions)
		{
			if (IsRestricted && !HasRestriction(edge))
			{
				return false;
			}

			if (!IsValid(edge))
			{
				return false;
			}

			var segment = GeometryFactory.Create(edge);
			if (segment == null)
			{
				return false;
			}

			foreach (var otherSegment in GetCollinearAxes(segment, checkCollisions, AllowOverwrite))
			{
				if (otherSegment.OverlapWith(segment, 0.0001))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True if any axis id attached to the edge is a key in _Axes, even one whose value is
		/// null.
		/// </summary>
		internal bool IsUsed(EdgeProxy edge)
		{
			var ids = EdgeBasedAxis.GetAxisIDs(edge);
			if (ids != null && ids.Count > 0)
			{
				foreach (var axisId in ids)
				{
					if (_Axes.ContainsKey(axisId))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Finds the parent's panel whose SurfaceId is the one attached to the face; null when the
		/// face has no surface id or no panel uses it.
		/// </summary>
		private IPanel GetPanel(FaceProxy face)
		{
			var id = SurfaceInv.GetSurfaceID(face);
			if (id == null)
			{
				return null;
			}

			return _Parent.Panels.FirstOrDefault(p => p.SurfaceId == id);
		}

		/// <summary>
		/// The face must come from the framework part definition. It then passes when no panel uses
		/// it, or when its panel's surface id is in exclude.
		/// </summary>
		public bool CheckFace(FaceProxy face, ISet<SurfaceID> exclude = null)
		{
			var surfaceDefinition = GetDefinition(face?.Parent);
			var frameworkDefinition = _PlatformObject == null ? null : InvOccurrenceHelper.NativeDefinition(_PlatformObject);
			if (surfaceDefinition != frameworkDefinition)
			{
				return false;
			}

			var panel = GetPanel(face);
			if (panel == null)
			{
				return true;
			}

			if (exclude != null && exclude.Contains(panel.SurfaceId))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// An edge is valid when it has adjacent faces, passes the curvature check at 0.01, and
		/// belongs to the framework part definition.
		/// </summary>
		public bool IsValid(EdgeProxy edge)
		{
			if (edge == null || edge.Faces.Count == 0)
			{
				return false;
			}

			if (!GeometryHelper.CheckCurvature(edge.NativeObject, 0.01))
			{
				return false;
			}

			var edgeDefinition = GetDefinition(edge?.Parent);
			var frameworkDefinition = _PlatformObject == null ? null : InvOccurrenceHelper.NativeDefinition(_PlatformObject);
			if (edgeDefinition == frameworkDefinition)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Iterator that yields nothing when checkCollisions is false. Otherwise it yields the
		/// routes of managed bars not excluded by axis id that are collinear with the reference
		/// within 0.0001.
		/// </summary>
		private IEnumerable<LineSegment3D> GetCollinearAxes(LineSegment3D referenceSegment, bool checkCollisions, ISet<AxisID> exclude)
		{
			if (!checkCollisions)
			{
				yield break;
			}

			foreach (var bar in _Parent.Bars)
			{
				if (bar.Status != BarStatus.Managed)
				{
					continue;
				}

				if (exclude != null && exclude.Contains(bar.AxisId))
				{
					continue;
				}

				if (bar.Route.IsCollinearTo(referenceSegment, 0.0001))
				{
					yield return bar.Route.AsLineSegment();
				}
			}
		}

		public void UpdateCache()
		{
			// Only the database version and the occurrence transformation are compared. On a
			// difference the caches are cleared and the new id is adopted.
			var newGeometryId = _PlatformObject == null ? new FrameworkGeometryID(null) : new FrameworkGeometryID(_PlatformObject);
			if (_GeometryID.DataBaseVersionId != newGeometryId.DataBaseVersionId ||
			    _GeometryID.OccurenceTransformation != newGeometryId.OccurenceTransformation)
			{
				ClearCache();
				_GeometryID = newGeometryId;
			}
		}

		/// <summary>
		/// Left and right fall back to the axis normal when no side normal is stored. Any other
		/// alignment, such as AREA, throws.
		/// </summary>
		public UnitVector3D GetNeighbourSurfaceNormal(PRIBEREN.Model.Axis ax, GlassAlignment side)
		{
			switch (side)
			{
				case GlassAlignment.CENTRAL:
					return ax.Normal;
				case GlassAlignment.LEFT:
					return ax.LeftNormal == null ? ax.Normal : ax.LeftNormal.Value.AsUnitVector();
				case GlassAlignment.RIGHT:
					return ax.RightNormal == null ? ax.Normal : ax.RightNormal.Value.AsUnitVector();
				default:
					throw new NotImplementedException("unknown glass alignment");
			}
		}

		/// <summary>
		/// The surface must neighbour the axis segment within SurfaceInv.FrameworkTolerance. AREA
		/// and CENTRAL then accept any side, while LEFT and RIGHT must equal the side computed by
		/// IsNeighbour.
		/// </summary>
		public bool AreNeighbours(PRIBEREN.Model.Axis ax, IPlanarSurface surface, GlassAlignment side)
		{
			if (surface == null)
			{
				return false;
			}

			// This initial value is always overwritten by the out argument.
			var matchingSide = GlassAlignment.CENTRAL;
			if (!surface.Geometry.IsNeighbour(ax.AsLineSegment(), out matchingSide, SurfaceInv.FrameworkTolerance))
			{
				return false;
			}

			if (side == GlassAlignment.AREA || side == GlassAlignment.CENTRAL)
			{
				// Only the calculated (matchingSide) side should be checked because the new created panels 
				// can not have a predefined alignment yet because these are needed for calulcation
				return true;
			}

			return side == matchingSide;
		}

		/// <summary>
		///     Indicates that new axis and surface will be provided by external source
		///     until changes are persisted or service is finished.
		///     Until that restriction is locked for temporary change
		/// </summary>
		public bool IsRestricted { get; private set; }

		/// <summary>
		/// Null when no framework occurrence is attached.
		/// </summary>
		public object NativeObject => _PlatformObject?.NativeObject;

		public void SetRestriction(IEnumerable<IPlanarSurface> surfaces, bool persistant)
		{
			// Any non-empty set turns restriction on. Earlier flags are not removed here; the new
			// faces are added to them.
			IsRestricted = surfaces.Count() != 0;
			ClearCache();
			if (persistant)
			{
				foreach (var surface in surfaces)
				{
					// Persistent mode writes a true flag on each surface face in the occurrence
					// context, so it survives through the attributes.
					foreach (var faceProxy in (surface as SurfaceInv).GetFaceProxies(InvOccurrenceHelper.Occurrence(_PlatformObject)))
					{
						AttributeHelper.GetGenData(faceProxy, true).Set(_RestrictionAttrName, true);
					}
				}
			}
			else
			{
				foreach (var surface in surfaces)
				{
					foreach (var faceProxy in (surface as SurfaceInv).GetFaceProxies(InvOccurrenceHelper.Occurrence(_PlatformObject)))
					{
						_TemporaryRestriction.Add(faceProxy);
					}
				}
			}
		}

		/// <summary>
		/// The temporary set is checked first, then the persistent attribute.
		/// </summary>
		private bool HasRestriction(FaceProxy face)
		{
			if (_TemporaryRestriction.Contains(face))
			{
				return true;
			}

			return HasPersistentRestriction(face);
		}

		/// <summary>
		/// Reads only the attribute, so it works without a framework instance.
		/// </summary>
		internal static bool HasPersistentRestriction(FaceProxy face)
		{
			var data = AttributeHelper.GetGenData(face, false);
			return data != null && data.Get(_RestrictionAttrName, false);
		}

		/// <summary>
		/// An edge is restricted when any of its adjacent faces is.
		/// </summary>
		private bool HasRestriction(EdgeProxy edge)
		{
			foreach (FaceProxy face in edge.Faces)
			{
				if (HasRestriction(face))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The temporary set is always emptied. Persistent flags are cleared unless temporaryOnly
		/// is set. IsRestricted is then recomputed, so remaining persistent flags keep it true.
		/// </summary>
		public void ClearRestriction(bool temporaryOnly)
		{
			_TemporaryRestriction.Clear();
			ClearCache();
			if (!temporaryOnly)
			{
				var occs = InvOccurrenceHelper.GetComponentsById<FaceProxy>(ComponentHelper.NativeDefinition(Parent), new PlatformObjectID(_RestrictionAttrName));
				foreach (FaceProxy faceProxy in occs)
				{
					var i = AttributeHelper.GetGenData(faceProxy, false);
					if (i != null)
					{
						i.Clear(_RestrictionAttrName);
					}
				}
			}

			IsRestricted = ReadRestrictedStatus();
		}

		/// <summary>
		/// Creates one surface per face from GetFaces, either the restricted faces or all faces.
		/// Faces that SurfaceInv.Create rejects are skipped, and faces are not merged.
		/// </summary>
		public ICollection<IPlanarSurface> GetRestriction()
		{
			var faces = GetFaces();

			var res = new List<IPlanarSurface>();
			foreach (var face in faces)
			{
				var ares = SurfaceInv.Create(face);
				if (ares != null)
				{
					res.Add(ares);
				}
			}

			return res;
		}

		/// <summary>
		///     Checks if the faceProxy is present in the framework. If in restrict state, this method check if the flag \cref
		///     _RestrictionAttrName is set
		/// </summary>
		/// <param name="faceProxy">The face, which must be checked</param>
		/// <returns></returns>
		public bool HasFace(FaceProxy faceProxy)
		{
			if (_PlatformObject == null)
			{
				return false;
			}

			// The face is mapped into the framework occurrence's context. A null proxy means the
			// face does not belong to this framework.
			var face = faceProxy.NativeObject;
			InvOccurrenceHelper.Occurrence(_PlatformObject).CreateGeometryProxy(face, out object outFaceProxy);

			if (outFaceProxy == null)
			{
				return false;
			}

			// If the context is changed the surface proxie is stale the faces of the proxie must be cloned
			// https://adndevblog.typepad.com/manufacturing/2018/09/working-with-geometryproxy.html
			var faceProxyInContext = outFaceProxy as FaceProxy;
			// In restricted mode the face counts only when its attribute holds a true flag.
			if (IsRestricted)
			{
				var data = AttributeHelper.GetGenData(faceProxyInContext, false);
				if (data == null)
				{
					return false;
				}

				return data.Get(_RestrictionAttrName, false);
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		///     Returns the FaceProxies of the framework. If in restrict state, this method check for the presence of the flag
		///     \cref _RestrictionAttrName
		/// </summary>
		public List<FaceProxy> GetFaces()
		{
			// Read once, so every face is judged under the same mode.
			var restricted = IsRestricted;

			var result = new List<FaceProxy>();
			var surfaceBodies = GeometryHelper.GetSurfaceBodies(InvOccurrenceHelper.Occurrence(_PlatformObject));

			foreach (var surfaceBodyProxy in surfaceBodies)
			{
				foreach (FaceProxy faceProxy in surfaceBodyProxy.Faces)
				{
					if (!restricted || HasRestriction(faceProxy))
					{
						result.Add(faceProxy);
					}
				}
			}

			return result;
		}

		public ICollection<object> GetEdgeProxiesInParentContext(AxisID id)
		{
			// Looks up every object in the parent definition that is tagged with the axis id's
			// key.
			return InvOccurrenceHelper.GetComponentsById<object>(ComponentHelper.NativeDefinition(Parent), new PlatformObjectID(id.GetKey()));
		}

		#region IElementFramework Members

		/// <summary>
		/// Gathers the faces tagged with each id, skipping ids that have none, and builds a single
		/// surface from all of them.
		/// </summary>
		public IPlanarSurface CreateSurface(ICollection<SurfaceID> surfaceIds)
		{
			var faces = new List<FaceProxy>();
			foreach (var surfaceId in surfaceIds)
			{
				var fps = SurfaceInv.FindFaces(ComponentHelper.NativeDefinition(Parent), surfaceId);
				if (fps != null)
				{
					faces.AddRange(fps);
				}
			}

			return SurfaceInv.Create(faces);
		}

		public PRIBEREN.Model.Axis CreateAxis(List<PRIBEREN.Model.Axis> axes)
		{
			return EdgeBasedAxis.Create(Parent, axes);
		}

		/// <summary>
		/// Builds an axis from the framework edges that match the reference. It keeps the axis only
		/// if its segment equals the reference within tolerance, then adds it. Without an
		/// occurrence it throws.
		/// </summary>
		public PRIBEREN.Model.Axis AddCorrespondingAxis(PRIBEREN.Model.Axis referenceGeometry, double tolerance)
		{
			if (_PlatformObject != null)
			{
				var edges = GetEdges();
				var newAxis = CreateAxis(Parent, edges, referenceGeometry, tolerance);
				if (newAxis == null || !newAxis.AsLineSegment().Equals(referenceGeometry.AsLineSegment(), tolerance))
				{
					return null;
				}

				AddAxis(newAxis);
				return newAxis;
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// Edges with both vertices on the reference segment become inner edges. The remaining
		/// edges that are collinear with it and overlap it become the collinear set. Both sets are
		/// passed on with the reference direction.
		/// </summary>
		private EdgeBasedAxis CreateAxis(IElement element, IEnumerable<EdgeProxy> edges, PRIBEREN.Model.Axis referenceGeometry, double tolerance)
		{
			var allEdges = edges.ToList();

			bool IsWithinTolerance(LineSegment3D segment, EdgeProxy edge)
			{
				if (!segment.Contains(GeometryFactory.Create(edge.StartVertex), tolerance))
				{
					return false;
				}

				if (!segment.Contains(GeometryFactory.Create(edge.StopVertex), tolerance))
				{
					return false;
				}

				return true;
			}

			bool IsCollinearWithinTolerance(LineSegment3D segment, EdgeProxy edge)
			{
				var edgeSegment = GeometryFactory.Create(edge);

				if (!segment.IsCollinearTo(edgeSegment, tolerance))
				{
					return false;
				}

				return segment.OverlapWith(edgeSegment, tolerance);
			}

			var refSegment = referenceGeometry.AsLineSegment();

			var edgesInsideSegment = allEdges.Where(e => IsWithinTolerance(refSegment, e)).ToList();
			// Removing inner edges from the pool keeps any edge from appearing in both sets.
			edgesInsideSegment.ForEach(e => allEdges.Remove(e));

			var collinearEdges = allEdges.Where(e => IsCollinearWithinTolerance(refSegment, e)).ToList();

			return EdgeBasedAxis.Create(edgesInsideSegment, collinearEdges, referenceGeometry.Direction, false, element.Framework);
		}

		/// <summary>
		/// Returns the first loaded surface equal to the reference, or null.
		/// </summary>
		public IPlanarSurface FindSurface(IPlanarSurface referenceGeometry)
		{
			return Surfaces.FirstOrDefault(s => s.IsEqualTo(referenceGeometry));
		}

		/// <summary>
		/// True when the framework has no axis, neither loaded nor stored in the element.
		/// </summary>
		public bool IsEmpty => !Axes.Any() && !(AxisFactory.ReadAxisData(_Parent)?.Count > 0);

		/// <summary>
		/// The surfaces the element is restricted to (all framework faces when unrestricted), with
		/// their segment normals; for a LogiKal element on no framework face the outline of its bars,
		/// each segment with the outline's normal; null when there are none.
		/// </summary>
		public PRIBEREN.Model.Geometry.ElementSurface GetOccupiedSurface()
		{
			// TryCreate is tried first. The outline is used only when it returns null, the element
			// passes the ModelHelper element check, and the combined surface is planar.
			var surface = PRIBEREN.Model.Geometry.ElementSurface.TryCreate(this, GetRestriction());
			if (surface != null || !PRIBEREN.Model.Helpers.ModelHelper.IsLogiKalElement(_Parent)
				|| !(PRIBEREN.Model.Helpers.ElementHelper.GetCombinedSurface(_Parent) is IPlanarSurface outline))
				return surface;
			// Every outline segment gets the outline's own normal.
			return new PRIBEREN.Model.Geometry.ElementSurface(new (IPlanarSurface, IReadOnlyList<UnitVector3D>)[] { (outline, outline.Geometry.GetSegments().Select(s => outline.Normal).ToList()) });
		}

		/// <summary>
		/// For each outer segment of the surface, the normal of the framework axis that runs along
		/// it, in loop order.
		/// </summary>
		public IReadOnlyList<UnitVector3D> GetSegmentNormals(IPlanarSurface surface)
		{
			// Pairs each non-null axis segment with its normal. The helper matches outer-loop
			// segments to them within 1e-06.
			var segmentsAndNormals = Axes.Select(ax => (ax.AsLineSegment(), ax.Normal)).ToList();
			try
			{
				return PRIBEREN.Model.Helpers.ElementHelper.GetSegmentNormals(surface.Geometry.OuterLoop, segmentsAndNormals, 1e-06);
			}
			catch (InvalidOperationException ex)
			{
				// A segment without a matching axis is reported as PriberenException, with the
				// original exception kept as the inner exception.
				throw new PriberenException("surface segment without framework axis", ex);
			}
		}

		#endregion
	}
}
