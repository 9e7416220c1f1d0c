using Model.Impl.Inventor.Geometry;
using Model.Impl.Inventor.PlatformObjects;
using System;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Features;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Definitions;
using PRIBEREN.NetMath.Geometries;

namespace Model.Impl.Inventor
{
    class PanelImpl : GroupImpl, IPanel
    {
        private const string FACE_ID = "face_id";

        private ISurface _Surface;

        internal static PanelDefinitionID GetDefinitionID(IGenData gen) => new PanelDefinitionID(gen.Get("DefinitionID", Guid.Empty));

        internal PanelImpl(IPanelDefinition definition, ISurface surface, ElementImpl owner) : base(definition, new InvAssemblyOccurence(ElementComponentType.PanelAssembly, owner.InvOccurence.Definition, owner.InvOccurence), owner)
        {
            DefinitionID = Definition.Id;
            _Surface = surface;

            if (_Surface != null)
            {
                // The panel id reuses the surface guid; UpdateBody later turns Id back into a
                // SurfaceID to find the surface again.
                Id = new PanelID(_Surface.Id.Value);
                // The surface guid is stored on the occurrence so that ReadSurfaceId can reconnect
                // the panel when it is loaded from an existing occurrence.
                OccGenData(true).Set(FACE_ID, _Surface.Id.Value);
            }

            // Parts are created before the hash is saved because CalculateDefinitionHash reads the
            // child instances.
            foreach (var item in Definition.Parts)
            {
                ModelObjectFactory.CreatePart(item, this);
            }

            SaveDefinitionHash();
        }

        internal static SurfaceID ReadSurfaceId(global::Inventor.ComponentOccurrence occurrence)
        {
            var id = PlatformObjects.InvOccurence.GetGenData(occurrence, false).Get(FACE_ID, Guid.Empty);
            // A missing face id reads as Guid.Empty and yields null, leaving the loaded panel
            // without a surface and without an Id.
            return id != Guid.Empty ? new SurfaceID(id) : null;
        }

        internal PanelImpl(IPanelDefinition definition, global::Inventor.ComponentOccurrence occurrence, IElement parent) : base(definition, new InvAssemblyOccurence(occurrence, ElementComponentType.PanelAssembly), parent)
        {
            var surfaceId = ReadSurfaceId(occurrence);
            // The surface is resolved through the parent's framework; with no framework the panel
            // loads without a surface.
            _Surface = surfaceId == null ? null : Parent.Framework?.GetSurface(surfaceId);

            if (_Surface != null)
            {
                Id = new PanelID(_Surface.Id.Value);
            }
        }

        internal new InvAssemblyOccurence InvOccurence => base.InvOccurence;

        protected override string CalculateDefinitionHash()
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
        /// Definition id of this panel. This should same as definition referenced via <see cref="GroupImpl.Definition"/>
        /// </summary>
        private PanelDefinitionID DefinitionID { get => GetDefinitionID(DefinitionGenData); set => DefinitionGenData.Set("DefinitionID", value.Value); }

        /// <summary>
        /// Surface at which this panel was generated
        /// </summary>
        public ISurface Surface => _Surface;
        
        public PanelID Id { get; }

        public new IPanelDefinition Definition { get => base.Definition as IPanelDefinition; internal set
            {
                // Reference equality short-circuits first; IsEqualTo then skips a definition that
                // differs only by instance, so part definitions, ids and the stored hash stay
                // untouched.
                if (Definition == value)
                    return;

                if (Definition.IsEqualTo(value))
                    return;

                base.Definition = value;
                DefinitionID = Definition?.Id;

                // definition id from parts should match the one in my own
                for (int i = 0; i < Instances.Count; i++)
                {
                    if (Instances[i] is PanelPartImpl part)
                    {
                        part.Definition = Definition.Parts[i];
                    }
                }

                SaveDefinitionHash();
            }
        }

        public PanelSide SurfaceSide
        {
            get => DefinitionGenData.Get(nameof(SurfaceSide), PanelSide.Undefined);
            set
            {
                if (SurfaceSide != value)
                {
                    // The cast to Enum picks the overload that stores the side as an enum value.
                    DefinitionGenData.Set(nameof(SurfaceSide), (Enum)value);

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
            // removed since the last one; without it, parts are left as they are.
            _Surface = Parent?.Framework.GetSurface(new SurfaceID(Id.Value));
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

        #region IPanel members

        public bool HasConcaveTrims()
        {
            // Cast throws if any instance is not an IPanelPart, unlike SetTrim and RemoveTrim,
            // which skip such instances.
            foreach (var item in Instances.Cast<IPanelPart>())
            {
                if (item.HasConcaveTrims())
                    return true;
            }

            return false;
        }

        public void SetTrim(Axis route)
        {
            foreach (var part in Instances)
            {
                if (part is IPanelPart panelPart)
                {
                    panelPart.SetTrim(route);
                }
            }
        }

        public void RemoveTrim(Axis route)
        {
            foreach (var part in Instances)
            {
                if (part is IPanelPart panelPart)
                {
                    panelPart.RemoveTrim(route);
                }
            }
        }
        #endregion

        internal override IInstance CreateChildInstance(global::Inventor.ComponentOccurrence occurrence)
        {
            // The child's definition id, read from the occurrence, selects the matching part of
            // this panel's definition.
            return ModelObjectFactory.CreatePart(this.Definition.GetPart(PanelPartImpl.GetDefinitionID(occurrence)), occurrence, (IPanel)this);
        }

        internal override void CompleteCreating()
        {
        }
    }
}
