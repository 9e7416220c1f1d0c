namespace Model.Impl.Inventor.Machinings
{
    /// <summary>
    /// Wraps the cutting extrusion of a cut plane in a named client feature.
    /// </summary>
    class CutPlaneFeature : PartFeature
    {
        private CutPlaneFeature()
            : base(FeatureType.CutPlane)
        { }

        /// <summary>
        /// A null extrusion yields no feature.
        /// </summary>
        internal global::Inventor.ClientFeature Create(global::Inventor.ExtrudeFeature extrude)
        {
            if (extrude == null)
            {
                return null;
            }

            extrude.Suppressed = false;

            var def = extrude.Parent as global::Inventor.ComponentDefinition;
            var result = CreateClientFeature(def, extrude, extrude);
            result.Name = result.Name.Replace(FeatureName, ModelObjectFactory.CutPlaneFeatureDispayText);

            return result;
        }

        internal static readonly CutPlaneFeature Factory = new CutPlaneFeature();
    }
}
