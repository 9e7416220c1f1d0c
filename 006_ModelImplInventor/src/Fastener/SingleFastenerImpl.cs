/*
 * Implements a single fastener backed by one Inventor part occurrence. The first constructor
 * creates a new part occurrence under the parent's assembly occurrence. The other constructors
 * adopt a given or copied occurrence and mark the body as already generated. UpdateBody clears the
 * part, builds its solid from the norm-part library's geometry data, and then assigns the material
 * and render style.
 */
using Inventor;
using PRIBEREN.Model.NormParts;
using PRIBEREN.Model.Definitions;
using BRAVATEC.Common;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Helpers;
using IFastener = PRIBEREN.Model.IFastener;
using IGroup = PRIBEREN.Model.IGroup;
using IPart = PRIBEREN.Model.IPart;
using IPartDefinition = PRIBEREN.Model.IPartDefinition;
using ISingleFastener = PRIBEREN.Model.ISingleFastener;

using System.Collections.Generic;
using System.Linq;


namespace Model.Impl.Inventor.Fastener
{
    internal class SingleFastenerImpl : FastenerImpl, ISingleFastener
    {

        /// <summary>
        /// The new occurrence goes under the parent's assembly occurrence, which requires the
        /// parent to be an InstanceImpl.
        /// </summary>
        internal SingleFastenerImpl(SingleFastenerDefinition definition, ElementImpl containingElement, IGroup parent)
            : base(definition, new InvPartOccurence(PRIBEREN.Model.Enums.ElementComponentType.SingleFastener,
                containingElement.InvOccurence.Definition, (parent as InstanceImpl).InvOccurence as InvAssemblyOccurence), parent)
        {
            this.UpdateDisplayName();

        }
        /// <summary>
        /// Chains to the adopting constructor with a new occurrence made from the source's
        /// definition. That sets IsBodyGenerated, so UpdateBody will not rebuild the copy.
        /// </summary>
        internal SingleFastenerImpl(SingleFastenerImpl baseFastener, InstanceImpl parent) : this((FastenerDefinition)baseFastener.Definition, new InvPartOccurence(baseFastener.InvOccurence.Definition), parent)
        {
            this.UpdateDisplayName();
        }

        internal SingleFastenerImpl(FastenerDefinition definition, InvPartOccurence singleOccurence, InstanceImpl parent) 
            : base(definition, singleOccurence, parent as IGroup)
        {
            this.IsBodyGenerated = true;
        }
        internal InvPartOccurence InvOccurence => base.InvOccurence as InvPartOccurence;

        public new SingleFastenerDefinition Definition
        {
            get => base.Definition as SingleFastenerDefinition;

            set => base.Definition = value;
        }
        /// <summary>
        /// The explicit IPart view returns the base definition directly instead of going through
        /// the SingleFastenerDefinition cast.
        /// </summary>
        IPartDefinition IPart.Definition => base.Definition;
        public void UseDefinitionOf(ISingleFastener other)
        {
            base.UseDefinitionOf(other as InstanceImpl);

            // Takes the other fastener's definition. If it is not a SingleFastenerDefinition, the
            // as cast leaves this definition null.
            this.Definition = ((IFastener)other).Definition as SingleFastenerDefinition;
            this.UpdateDisplayName();
            this.IsBodyGenerated = true;
        }
        public override string CreateDisplayName()
        {

            return base.CreateDisplayName();
        }

        public override void UpdateBody()
        {

            // Copied and adopted fasteners start with this flag set, so only fasteners created
            // fresh build their geometry here.
            if (IsBodyGenerated)
                return;
            SolidFactory SolidFactory = new SolidFactory(InvOccurence.NativeDefinition);
            // Existing geometry is cleared before the new body is added.
            SolidFactory.Clear();

            List<List<SolidOperation>> geometrydata = NormPartsLibrary.GetSolidData(Definition);

            // The unit factor is set before CreateBody so that inch families are scaled when the
            // body is built.
            SolidFactory.SetUnitFactor(Definition.Family.IsInch);
            // Only the first set of solid operations from the library is used to build the body.
            SolidFactory.CreateBody(geometrydata.First(), false, SolidFactory.getNormtype(Definition));

            global::Inventor.PartComponentDefinition Doc = InvOccurence.NativeDefinition;
            global::Inventor.Material mat = ComponentHelper.GetMaterial(Doc, Definition.Material);
            (Doc as global::Inventor.PartComponentDefinition).Material = mat;
            global::Inventor.RenderStyle renderStyle = ComponentHelper.GetRenderStyle(this.Definition.Material, Doc as global::Inventor.ComponentDefinition);
            // The material is always assigned, but the render style is applied only when one is
            // found.
            if (renderStyle != null)
            {
                (Doc.Document as global::Inventor.PartDocument).ActiveRenderStyle = renderStyle;
            }


            base.UpdateBody();
        }
        public override void UpdateMachinings()
        {

            return;

        }
    }
}
