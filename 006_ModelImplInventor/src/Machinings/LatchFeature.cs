namespace Model.Impl.Inventor.Machinings
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Groups the extrusions of a latch into one named client feature.
    /// </summary>
    class LatchFeature : PartFeature
    {
        private LatchFeature()
            : base(FeatureType.Latch)
        { }

        /// <summary>
        /// The feature spans from the first to the last extrusion; empty input gives null.
        /// </summary>
        internal global::Inventor.ClientFeature Create(List<global::Inventor.ExtrudeFeature> extrudes)
        {
            if (extrudes == null || extrudes.Count == 0)
            {
                return null;
            }

            foreach (var extrude in extrudes)
            {
                extrude.Suppressed = false;
            }

            var def = extrudes.First().Parent as global::Inventor.ComponentDefinition;
            var result = CreateClientFeature(def, extrudes.First(), extrudes.Last());
            result.Name = result.Name.Replace(FeatureName, ModelObjectFactory.LatchFeatureDispayText);

            return result;
        }

        internal static readonly LatchFeature Factory = new LatchFeature();
    }
}
