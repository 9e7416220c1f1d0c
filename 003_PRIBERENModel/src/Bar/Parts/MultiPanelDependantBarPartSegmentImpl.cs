/*
 * Keeps a multi-profile segment's panel thickness in step with its platform object and its route.
 * A change of thickness is written to the platform object and picks a matching part definition.
 */
using PRIBEREN.NetMath;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;


namespace PRIBEREN.Model.Bar.Parts
{
    public class MultiPanelDependantBarPartSegmentImpl : MultiBarPartSegmentImpl, IPanelDependantBarPartSegment
    {
        Millimeter _PanelThickness;

        /// <summary>
        /// Starts from the bar's panel thickness until a platform object supplies one.
        /// </summary>
        public MultiPanelDependantBarPartSegmentImpl(IBarPartDefinitionConstReference definition, IBar parent)
            : base(definition, parent)
        {
            _PanelThickness = Bar.PanelThickness;
        }

        public override void SetPlatformObject(IPlatformObject platformObject)
        {
            bool empty = platformObject.Empty;
            Millimeter pt = _PanelThickness;

            base.SetPlatformObject(platformObject);

            // A new, empty platform object has no thickness yet. Nulling the field makes the
            // setter see a change, so the previous value is written out and the definition is
            // resolved again; a filled object is read instead.
            if (empty)
            {
                _PanelThickness = null;
                PanelThickness = pt;
            }
            else
                _PanelThickness = PlatformObject.PanelThickness;
        }

        public Millimeter PanelThickness
        {
            get => _PanelThickness;
            set
            {
                if (_PanelThickness != value)
                {
                    _PanelThickness = value;

                    PlatformObject.PanelThickness = value;
                    // The part definition is chosen again for the new thickness through the
                    // panel-dependent reference.
                    UpdateDefinition(Bar.Definition.GetConstPartReference(ReferenceDefinition, _PanelThickness));
                }
            }
        }

        public override Axis Route
        {
            get => base.Route; set
            {
                base.Route = value;
                if (value == null) //workaround for internal constructions
                    return;

                // LEFT and RIGHT alignments use the largest panel thickness on that side only, and
                // every other alignment uses both sides. A null result leaves the thickness
                // unchanged.
                Millimeter barPanelThickness = DefinitionOccurence.Alignment == GlassAlignment.LEFT || DefinitionOccurence.Alignment == GlassAlignment.RIGHT ?
                    Bar.Parent.GetMaxPanelThickness(Route, DefinitionOccurence.Alignment) :
                    Bar.Parent.GetMaxPanelThickness(Route, GlassAlignment.BOTH);

                if (barPanelThickness != null)
                    PanelThickness = barPanelThickness;
            }
        }

        private BarPartDefinitionPanelDependantOccurence ReferenceDefinition => DefinitionOccurence.VariableOccurence as BarPartDefinitionPanelDependantOccurence;
    }
}
