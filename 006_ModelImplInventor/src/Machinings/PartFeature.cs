/*
 * Builds Inventor client features that are tagged with a feature kind. The constructor fixes a
 * display name for each kind. Both helpers create the client feature from a definition and record
 * the kind in the feature's attribute data under Type, and GetType reads that tag back.
 */
namespace Model.Impl.Inventor.Machinings
{
    using global::Inventor;
    using PRIBEREN.Model;
    using System;
    using System.Collections.Generic;

    internal abstract class PartFeature
    {
        internal enum FeatureType
        {
            Unknown = 0,
            Cut = 1,
            Latch = 2,
            Notch = 3,
            CutPlane = 4,
        }

        private readonly FeatureType _FeatureType;

        /// <summary>
        /// Unknown or any unlisted value throws, so every instance carries one of the four named
        /// kinds.
        /// </summary>
        protected PartFeature(FeatureType featureType)
        {
            _FeatureType = featureType;
            switch (_FeatureType)
            {
                case FeatureType.Cut:
                    FeatureName = "Cut";
                    break;
                case FeatureType.Latch:
                    FeatureName = "Latch";
                    break;
                case FeatureType.Notch:
                    FeatureName = "Notch";
                    break;
                case FeatureType.CutPlane:
                    FeatureName = "CutPlane";
                    break;
                default:
                    throw new Exception("unknown type");
            }
        }

        protected string FeatureName { get; }

        /// <summary>
        /// The end-of-part marker is set before each element is added and cleared once after the
        /// loop. An empty collection still creates the feature and tags it.
        /// </summary>
        protected ClientFeature CreateClientFeature(PartComponentDefinition partDef, ICollection<(object, bool)> elements)
        {
            ClientFeatureDefinition def = partDef.Features.ClientFeatures.CreateDefinition(this.FeatureName);
            def.IsCustomSolved = false;
            def.HighlightClientGraphicsWithFeature = true;
            ClientFeature feat = partDef.Features.ClientFeatures.Add(def, Guid.Empty.ToString());
            foreach (var tuple in elements)
            {
                feat.SetEndOfPart(true);
                feat.Definition.ClientFeatureElements.Add(tuple.Item1, tuple.Item2);
            }

            feat.SetEndOfPart(false);
            Impl.Inventor.Helpers.AttributeHelper.GetGenData(feat, true).Set("Type", this._FeatureType);
            return feat;
        }

        /// <summary>
        /// Expects a PartComponentDefinition. Elements come from the start and end objects, and
        /// element 1, the first in Inventor's one-based collection, is made visible in the browser.
        /// </summary>
        protected ClientFeature CreateClientFeature(ComponentDefinition owner, object startElement, object endElement, object inputs = null)
        {
            PartComponentDefinition def = owner as PartComponentDefinition;
            ClientFeatureDefinition featureDef = def.Features.ClientFeatures.CreateDefinition(this.FeatureName, startElement, endElement, inputs);
            featureDef.IsCustomSolved = false;
            featureDef.HighlightClientGraphicsWithFeature = true;
            ClientFeature feature = def.Features.ClientFeatures.Add(featureDef, Guid.Empty.ToString());
            feature.Definition.ClientFeatureElements[1].BrowserVisible = true;
            Impl.Inventor.Helpers.AttributeHelper.GetGenData(feature, true).Set("Type", this._FeatureType);
            return feature;
        }

        /// <summary>
        /// Null data gives Unknown, while data with no Type entry reads as Cut, the default passed
        /// to Get.
        /// </summary>
        internal static FeatureType GetType(IGenData gen)
        {
            if (gen == null)
            {
                return FeatureType.Unknown;
            }

            return gen.Get("Type", FeatureType.Cut);
        }
    }
}
