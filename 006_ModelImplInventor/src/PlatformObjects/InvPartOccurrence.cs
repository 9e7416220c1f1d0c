namespace Model.Impl.Inventor.PlatformObjects
{
    using global::Inventor;
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Enums;
    using PRIBEREN.Model.PlatformObjects;

    /// <summary>
    /// Part occurrence: a part document holding the body of a model part.
    /// </summary>
    public abstract class InvPartOccurrence : InvOccurrence, IPlatformPartObject
    {
        /// <summary>
        /// Creates a new part document of the given type; no occurrence exists yet.
        /// </summary>
        internal InvPartOccurrence(ElementComponentType componentType)
            : base(new InvPartDefinition(componentType), null)
        { }

        internal InvPartOccurrence(ComponentOccurrence occurrence, ElementComponentType componentTypeIfMissed = ElementComponentType.None)
            : base(new InvPartDefinition(occurrence.Definition as PartComponentDefinition, componentTypeIfMissed), occurrence)
        { }

        /// <summary>
        /// Shares the given part definition, as a referenced copy does.
        /// </summary>
        internal InvPartOccurrence(InvPartDefinition definition)
            : base(definition, null)
        { }

        internal new InvPartDefinition Definition => base.Definition as InvPartDefinition;

        internal new PartComponentDefinition NativeDefinition => base.NativeDefinition as PartComponentDefinition;

        /// <summary>
        /// Sets the part material of the family and its render style, when the document has one.
        /// </summary>
        public void SetMaterial(PRIBEREN.Model.Definitions.Properties.Material material)
        {
            var definition = NativeDefinition;
            if (definition == null || material == null)
                return;

            var nativeMaterial = ComponentHelper.GetMaterial(definition, material.Family);
            if (nativeMaterial != null)
                definition.Material = nativeMaterial;

            if (ComponentHelper.GetRenderStyle(material, definition) is RenderStyle renderStyle)
                (definition.Document as PartDocument).ActiveRenderStyle = renderStyle;
        }

        public virtual void GenerateBody(IInstanceDefinition definition)
        {
            throw new System.Exception("Wrong call");
        }

        public virtual void DeleteBody()
        {
            throw new System.Exception("Wrong call");
        }
    }
}
