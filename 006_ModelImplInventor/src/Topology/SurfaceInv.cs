/*
 * Wraps a set of faces as one planar surface, taking its normal from the first face and its region
 * from GeometryFactory.CreateRegion with a 0.1 tolerance. PersistData tags every face with the
 * surface's Guid under "SURFACE", so Restore and FindFaces can gather the faces again from a
 * component definition and ClearFaces can remove the tag. Face transient keys are cached for
 * IsBasedOn, while CreateCopy and GetFaceProxies map the faces into another occurrence.
 */
using PRIBEREN.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.NetMath;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;

namespace Model.Impl.Inventor.Topology
{
    public class SurfaceInv : PlanarSurface, IPlanarSurface
    {
        public static SurfaceInv Create(FaceProxy face) => Create(new List<FaceProxy> { face });

        /// <summary>
        /// A null or empty collection, or a face set for which no region can be built, yields null.
        /// </summary>
        public static SurfaceInv Create(ICollection<FaceProxy> faces)
        {
            if (faces == null || faces.Count < 1)
                return null;
            var geom = GeometryFactory.CreateRegion(faces, 0.1);
            if (geom == null)
                return null;
            return new SurfaceInv(faces, geom);
        }

        /// <summary>
        /// Builds proxies of the same native faces in the other occurrence and runs them through
        /// Create, so the region is recomputed there.
        /// </summary>
        public SurfaceInv CreateCopy(ComponentOccurrence otherOccurence)
        {
            var newFaces = new List<FaceProxy>();
            foreach (var currentFace in _Faces)
            {
                otherOccurence.CreateGeometryProxy(currentFace.NativeObject, out var newFace);
                newFaces.Add(newFace as FaceProxy);
            }
            return Create(newFaces);
        }

        /// <summary>
        /// The stored Id is assigned only after the faces were found and a surface was built from
        /// them.
        /// </summary>
        public static SurfaceInv Restore(ComponentDefinition definition, SurfaceID faceId)
        {
            var faces = FindFaces(definition, faceId);
            if (faces == null)
                return null;
            var surface = Create(faces);
            if (surface == null)
                return null;
            surface.Id = faceId;
            return surface;
        }
        private readonly List<FaceProxy> _Faces = new List<FaceProxy>();

        /// <summary>
        /// IsBasedOn matches by transient key, not by reference, so a different proxy object with
        /// the same key also matches.
        /// </summary>
        private readonly HashSet<int> _FaceTransientKeys = new HashSet<int>();

        private SurfaceInv(ICollection<FaceProxy> faces, PRIBEREN.Model.Geometry.Region3D geometry)
            : base(GeometryHelper.GetNormal(faces.First()), geometry)
        {
            _Faces.AddRange(faces);
            foreach (var face in faces)
                _FaceTransientKeys.Add(face.TransientKey);
        }

        internal static double FrameworkTolerance => 0.1;

        public override bool IsStatic => false;

        public bool IsBasedOn(FaceProxy face) => _FaceTransientKeys.Contains(face.TransientKey);

        internal void ClearFaces(ComponentDefinition definition, SurfaceID id)
        {
            var faces = FindFaces(definition, id);
            if (faces != null)
                foreach (var face in faces)
                {
                    face.GetGenData(true).Clear(_KeySurface);
                    face.DeleteAttributeSet(true);
                }
        }

        private const string _KeySurface = "SURFACE";

        internal static ICollection<FaceProxy> FindFaces(ComponentDefinition definition, SurfaceID id)
        {
            var pId = new PlatformObjectID(_KeySurface, id.Value);
            return definition.GetComponentsById<FaceProxy>(pId);
        }

        /// <summary>
        /// With no faces nothing is tagged and Id stays unchanged; without an id a new SurfaceID is
        /// generated.
        /// </summary>
        public void PersistData(SurfaceID id = null)
        {
            if (_Faces.Count == 0)
                return;
            if (id == null)
                Id = new SurfaceID();
            else
                Id = id;
            foreach (var face in _Faces)
                face.GetGenData(true).Set(_KeySurface, Id.Value);
        }

        internal static SurfaceID GetSurfaceID(FaceProxy face)
        {
            // Missing data or an empty Guid both mean the face belongs to no surface.
            Guid id = face.GetGenData()?.Get(_KeySurface, Guid.Empty) ?? Guid.Empty;
            return id == Guid.Empty ? null : new SurfaceID(id);
        }

        internal ComponentOccurrence GetParentOccurence() => _Faces?.FirstOrDefault()?.ContainingOccurrence;

        /// <summary>
        /// An edge shared by two faces of this surface is added once per face.
        /// </summary>
        internal ICollection<EdgeProxy> GetEdges()
        {
            var edges = new List<EdgeProxy>();
            foreach (FaceProxy face in _Faces)
                foreach (EdgeProxy edge in face.Edges)
                    edges.Add(edge);
            return edges;
        }

        /// <summary>
        /// Yields lazily; when an occurrence is given, faces whose proxy comes back null are
        /// skipped.
        /// </summary>
        public IEnumerable<FaceProxy> GetFaceProxies(ComponentOccurrence occurrence = null)
        {
            foreach (var face in _Faces)
            {
                if (occurrence == null)
                    yield return face;
                else
                {
                    object originNative = face.NativeObject;
                    occurrence.CreateGeometryProxy(originNative, out var currentFace);
                    if (currentFace != null)
                        yield return currentFace as FaceProxy;
                }
            }
        }
    }
}
