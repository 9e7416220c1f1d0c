/*
 * Panel part for double-layer dummy panels that reuses the simple panel part's body building and
 * adds three text parameters for the outer, inner and insulation layers. Each text lives in a
 * string document property on the platform object. The texts are rebuilt from the current
 * definition whenever the definition changes or the body is updated, so they follow the
 * definition's materials and thicknesses.
 */
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using System;
using Inventor;
using PRIBEREN.Model.Data;
using ComponentOccurrence = Inventor.ComponentOccurrence;
using ProfilePath = Inventor.ProfilePath;
using Profile = Inventor.Profile;
using WorkSurface = Inventor.WorkSurface;

namespace Model.Impl.Inventor
{
    internal class DoubleLayerDummyPanelPart : SimplePanelPart
    {
        /// <summary>
        /// Document-backed string properties, one per layer, created identically in both
        /// constructors; the public layer properties read and write through them.
        /// </summary>
        private readonly DocPropertyStr _OuterLayer;
        private readonly DocPropertyStr _InnerLayer;
        private readonly DocPropertyStr _InsulationLayer;

        internal DoubleLayerDummyPanelPart(DoubleLayerDummyPanelPartDefinition definition, IPanel parent) :
            base(definition, parent)
        {
            _OuterLayer = new DocPropertyStr(nameof(OuterLayer), PlatformObject);
            _InnerLayer = new DocPropertyStr(nameof(InnerLayer), PlatformObject);
            _InsulationLayer = new DocPropertyStr(nameof(InsulationLayer), PlatformObject);
        }

        internal DoubleLayerDummyPanelPart(DoubleLayerDummyPanelPartDefinition definition, ComponentOccurrence occurrence, IPanel parent) :
            base(definition, occurrence, parent)
        {
            _OuterLayer = new DocPropertyStr(nameof(OuterLayer), PlatformObject);
            _InnerLayer = new DocPropertyStr(nameof(InnerLayer), PlatformObject);
            _InsulationLayer = new DocPropertyStr(nameof(InsulationLayer), PlatformObject);
        }

        public override IPanelPartDefinition Definition
        {
            get => base.Definition;
            set
            {
                // Assigning an equal definition (same reference or IsEqualTo) does nothing, so
                // neither the base setter nor the parameter refresh runs.
                if (Definition == value || (Definition?.IsEqualTo(value) ?? false)) return;
                // Only this part's definition type or null is accepted; with null, UpdateParams
                // returns early and the stored texts keep their old values.
                if (value is DoubleLayerDummyPanelPartDefinition || (value == null))
                {
                    base.Definition = value;
                }
                else
                {
                    throw new Exception("Wrong Definition type. DoubleLayerDummyPanelPartDefinition");
                }

                UpdateParams();
            }
        }

        public override void UpdateBody()
        {
            // The base rebuilds or moves the body first, then the layer texts are rewritten from
            // the definition.
            base.UpdateBody();
            UpdateParams();
        }

        private void UpdateParams()
        {
            DoubleLayerDummyPanelPartDefinition definition = Definition as DoubleLayerDummyPanelPartDefinition;
            // Any other definition type leaves the texts untouched.
            if (definition == null) return;

            // Each text is the material display name, the thickness Value as written and a literal
            // mm suffix, e.g. a thickness value of 12.5 gives the name followed by "12.5 mm";
            // ToString uses the current culture's decimal separator.
            OuterLayer = $"{definition.OuterMaterial.DisplayName} {definition.OuterThickness.Value.ToString()} mm";
            InnerLayer = $"{definition.InnerMaterial.DisplayName} {definition.InnerThickness.Value.ToString()} mm";
            InsulationLayer = $"{definition.InsulationMaterial.DisplayName} {definition.InsulationThickness.Value.ToString()} mm";
        }

        // Parameter
        public string OuterLayer
        {
            // Setters are private, so only UpdateParams changes these texts.
            get => _OuterLayer.Value;
            private set => _OuterLayer.Value = value;
        }

        public string InnerLayer
        {
            get => _InnerLayer.Value;
            private set => _InnerLayer.Value = value;
        }

        public string InsulationLayer
        {
            get => _InsulationLayer.Value;
            private set => _InsulationLayer.Value = value;
        }
    }
}
