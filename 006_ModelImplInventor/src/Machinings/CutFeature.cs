/*
 * Creates a cut client feature from one or two extrude features through a shared instance.
 */
namespace Model.Impl.Inventor.Machinings
{
    using PRIBEREN.Model;

    /// <summary>
    /// Used only through Factory, because the constructor is private.
    /// </summary>
    class CutFeature : PartFeature
    {
        private CutFeature()
            : base(FeatureType.Cut)
        { }

        /// <summary>
        /// Returns null when first is null, and second is optional. Both extrudes are unsuppressed
        /// before being grouped into a client feature in first's component definition.
        /// </summary>
        internal global::Inventor.ClientFeature Create(global::Inventor.ExtrudeFeature first, global::Inventor.ExtrudeFeature second)
        {
            if (first == null)
            {
                return null;
            }
            first.Suppressed = false;

            if (second != null)
            {
                second.Suppressed = false;
            }

            var def = first.Parent as global::Inventor.ComponentDefinition;
            var result = CreateClientFeature(def, first, second);
            string name = result.Name;
            // Only the FeatureName part of the generated name is replaced by the display text; any
            // other text in the name stays.
            result.Name = name.Replace(FeatureName,ModelObjectFactory.CutFeatureDispayText);

            return result;
        }

        internal static readonly CutFeature Factory = new CutFeature();
    }
}
