using Model.Impl.Inventor.PlatformObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor
{
    partial class PanelImpl : GroupUnique, IPanel
    {
        /// <summary>
        /// Distance within which a segment counts as one of the surface's outline segments.
        /// </summary>
        private const double _SegmentTolerance = 1e-6;

        private IPlanarSurface _Surface;

        internal static PanelDefinitionID GetDefinitionID(IGenData gen) => new PanelDefinitionID(gen.Get("DefinitionID", Guid.Empty));

        internal PanelImpl(IPanelDefinition definition, IPlanarSurface surface, IElement owner) : base(definition, owner)
        {
            _Surface = surface;

            if (_Surface != null)
            {
                // The panel id reuses the surface guid; UpdateBody later turns Id back into a
                // SurfaceID to find the surface again. A static surface (outside the framework,
                // e.g. from LogiKal) has no id: the panel gets its own and keeps the surface.
                Id = _Surface.IsStatic ? new PanelID() : new PanelID(_Surface.Id.Value);
            }
        }

        /// <summary>
        /// Reads an existing panel back from its platform object.
        /// </summary>
        internal PanelImpl(IPanelPlatformObject platformObject, IElement owner) : base(null, owner)
        {
            InitializeFrom(platformObject);
        }

        private IPanelPlatformObject PanelPlatformObject => base.PlatformObject as IPanelPlatformObject;

        /// <summary>
        /// A new platform object takes the definition and surface ids and gets one part per part
        /// definition; an existing one gives them back, and the surface is resolved through the
        /// parent's framework (none without a framework).
        /// </summary>
        public override void ConnectPlatformObject(bool initialization)
        {
            base.ConnectPlatformObject(initialization);
            if (initialization)
            {
                PanelPlatformObject.DefinitionId = Definition.Id;

                // Parts are created before the hash is saved because CalculateDefinitionHash
                // reads the child instances.
                foreach (var item in Definition.Parts)
                {
                    ModelObjectFactory.CreatePanelPart(item, this);
                }

                UpdateDefinitionHash();
            }
            else
            {
                base.Definition = Parent.GetDefinition(PanelPlatformObject);
                var surfaceId = PanelPlatformObject.SurfaceId;
                _Surface = surfaceId == null ? DefinitionGenData.Get(_StaticSurfaceKey, (PlanarSurface)null) : Parent.Framework?.GetSurface(surfaceId);
                Id = PanelPlatformObject.PanelId ?? (_Surface == null ? null : new PanelID(_Surface.Id.Value));
            }
        }

        public override bool Insert()
        {
            if (!base.Insert())
                return false;
            // The surface and panel ids are kept per occurrence, so they are written only once the
            // occurrence exists; they let the panel be reconnected when it is loaded again.
            if (_Surface != null)
            {
                if (!_Surface.IsStatic)
                    PanelPlatformObject.SurfaceId = _Surface.Id;
                else
                    DefinitionGenData.Set(_StaticSurfaceKey, _Surface);
                PanelPlatformObject.PanelId = Id;
            }
            return true;
        }

        private IReadOnlyList<IInstance> Instances => GetInstances().Select(instance => instance.Source).ToList();

        IGroup IGroupRef.Source => this;

        public override string CalculateDefinitionHash()
        {
            string code = "";

            foreach (var item in this.Instances)
            {
                if (item is IPanelPart part)
                {
                    // The hash joins thickness and material name per part, e.g. two parts give
                    // "18MDF;3HDF;", so changing either value or the part count changes the hash.
                    code += part.Thickness + part.Definition.Material.InternalName + ";";
                }
            }

            return code;
        }

        public new IElement Parent => base.Parent as IElement;

        /// <summary>
        /// Surface at which this panel was generated. Setting a surface stores its id on the platform object; the parts follow it on the
        /// next body update.
        /// </summary>
        public IPlanarSurface Surface
        {
            get => _Surface;
            set
            {
                _Surface = value;
                if (PanelPlatformObject != null && value != null)
                {
                    PanelPlatformObject.SurfaceId = value.IsStatic ? null : value.Id;
                    if (value.IsStatic)
                        DefinitionGenData.Set(_StaticSurfaceKey, value);
                }
            }
        }

        /// <summary>
        /// A static surface (outside the framework, e.g. from LogiKal) is kept with the panel.
        /// </summary>
        private const string _StaticSurfaceKey = "StaticSurface";

        public SurfaceID SurfaceId => PanelPlatformObject?.SurfaceId ?? (_Surface?.IsStatic == false ? _Surface.Id : null);

        public Millimeter Offset
        {
            get => PanelPlatformObject.Offset;
            set => PanelPlatformObject.Offset = value;
        }

        public ObjectStatus Status { get; }

        public bool IsBodyValid => _Surface != null;

        IPartDefinition IPart.Definition => Definition;

        /// <summary>
        /// Id of the surface outline segment (outer loop first, then the inner loops) that matches
        /// the given segment in either direction; null when none matches. The ids are made on
        /// first use, one per segment, and kept on the platform object.
        /// </summary>
        public PanelEdgeID GetEdgeId(ISegment3D segment)
        {
            var region = _Surface?.Geometry;
            if (region == null || segment == null)
                return null;

            var segments = new[] { region.OuterLoop }.Concat(region.InnerLoops).SelectMany(loop => loop).ToList();
            var index = segments.FindIndex(s =>
                (s.StartPoint.Equals(segment.StartPoint, _SegmentTolerance) && s.EndPoint.Equals(segment.EndPoint, _SegmentTolerance)) ||
                (s.StartPoint.Equals(segment.EndPoint, _SegmentTolerance) && s.EndPoint.Equals(segment.StartPoint, _SegmentTolerance)));
            if (index < 0)
                return null;

            var ids = PanelPlatformObject.EdgeIDs;
            if (ids == null || ids.Count != segments.Count)
            {
                ids = segments.Select(s => new PanelEdgeID()).ToList();
                PanelPlatformObject.EdgeIDs = ids;
            }

            return ids[index];
        }

        /// <summary>
        /// Definition id of this panel. This should same as definition referenced via <see cref="GroupImpl.Definition"/>
        /// </summary>
        private PanelDefinitionID DefinitionID { get => GetDefinitionID(DefinitionGenData); set => DefinitionGenData.Set("DefinitionID", value.Value); }

        
        public PanelID Id { get; private set; }

        public new IPanelDefinition Definition { get => base.Definition as IPanelDefinition; set
            {
                // Reference equality short-circuits first; IsEqualTo then skips a definition that
                // differs only by instance, so part definitions, ids and the stored hash stay
                // untouched.
                if (Definition == value)
                    return;

                if (Definition.IsEqualTo(value))
                    return;

                // the layer parts are read while their definition is still the panel's: on a
                // panel read afresh the new one would know none of them
                GetInstances();
                base.Definition = value;
                DefinitionID = Definition?.Id;

                // definition id from parts should match the one in my own; the layer parts
                // follow the definition's layers: parts beyond them are removed, missing ones added
                foreach (var extra in GetInstances().Skip(Definition.Parts.Count).ToList())
                {
                    Remove(extra);
                }
                for (int i = 0; i < Definition.Parts.Count; i++)
                {
                    if (i >= Instances.Count)
                    {
                        ModelObjectFactory.CreatePanelPart(Definition.Parts[i], this);
                    }
                    else if (Instances[i] is PanelPartImpl part)
                    {
                        part.Definition = Definition.Parts[i];
                    }
                }

                UpdateDefinitionHash();
            }
        }

        public PanelSide SurfaceSide
        {
            get => DefinitionGenData.Get(nameof(SurfaceSide), PanelSide.Undefined);
            set
            {
                if (SurfaceSide != value)
                {
                    DefinitionGenData.Set(nameof(SurfaceSide), value);

                    // remove all child bodies from my instances
                    foreach (var item in Instances)
                    {
                        (item as PanelPartImpl)?.DeleteBody();
                    }
                }
            }
        }

        /// <summary>
        /// Updates panel in 3D
        /// </summary>
        public override void UpdateBody()
        {
            // The surface is looked up again on every update because it may have been replaced or
            // removed since the last one; without it, parts are left as they are. A static
            // surface is not in the framework and is kept, as is the surface of a panel without an
            // id, which has nothing to look it up by.
            if (_Surface?.IsStatic != true && Id != null)
                _Surface = Parent?.Framework?.GetSurface(new SurfaceID(Id.Value));
            if (Surface == null)
                return;

            // calls body update for all child parts
            foreach (var item in Instances)
            {
                item.UpdateBody();
            }

        }

        /// <summary>
        /// Updates only machinings for all part instances
        /// </summary>
        public override void UpdateMachinings()
        {
            foreach (var item in Instances)
            {
                item.UpdateMachinings();
            }
        }


        public override void CompleteCreating()
        {
        }
    }
}
