/*
 * Bar part segment whose panel thickness follows the panels along its route. Setting the route
 * asks the bar's parent for the maximum panel thickness, for one side or both, and adopts it. A
 * thickness change is written to the platform object and re-resolves the part definition from the
 * bar definition, which may delete the body.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;
using DalreLor.Wrappers.Math;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Bar.Parts
{
    public class SimplePanelDependantBarPartSegmentImpl : SimpleBarPartSegmentImpl, IPanelDependantBarPartSegment
    {
        public SimplePanelDependantBarPartSegmentImpl(IBarPartDefinitionConstReference part, IGroupRef parent) : base(part, parent)
        {
            // Starts from the bar's thickness until a route or platform object supplies another.
            _PanelThickness = Bar.PanelThickness;
        }

        public override void SetPlatformObject(IPlatformObject platformObject)
        {
            // Captured before the base call, since that call loads state from the new object.
            bool empty = platformObject.Empty;
            Millimeter tempPanelThickness = _PanelThickness;

            base.SetPlatformObject(platformObject);

            if (empty)
            {
                // Nulling first makes the setter see a change. For example, a held thickness of 24
                // mm is then written to the empty object and the definition is updated.
                _PanelThickness = null;
                PanelThickness = tempPanelThickness;
            }
            else
            {
                // A non-empty object supplies its own thickness, without triggering a definition
                // update.
                _PanelThickness = PlatformObject.PanelThickness;
            }
        }

        private Millimeter _PanelThickness;

        public Millimeter PanelThickness
        {
            get { return _PanelThickness; }
            set
            {
                // Only a real change touches the platform object and the definition.
                if (_PanelThickness != value)
                {
                    _PanelThickness = value;
                    PlatformObject.PanelThickness = value;
                    this.UpdateDefinition(Bar.Definition.GetConstPartReference(ReferenceDefinition, _PanelThickness));
                }
            }
        }

        public override Axis Route
        {
            get 
            {
                return base.Route; 
            }
            set
            {
                base.Route = value;

                // A null route is stored but no thickness lookup is made.
                if(value == null)
                    return;                

                // LEFT or RIGHT alignment queries that side only; any other alignment queries
                // BOTH.
                Millimeter maxPanelThickness = (DefinitionOccurence.Alignment == GlassAlignment.LEFT || DefinitionOccurence.Alignment == GlassAlignment.RIGHT) ?
                                               Bar.Parent.GetMaxPanelThickness(Route, this.DefinitionOccurence.Alignment) :
                                               Bar.Parent.GetMaxPanelThickness(Route, GlassAlignment.BOTH);

                // A null maximum leaves the current thickness as is.
                if(maxPanelThickness != null)
                {
                    PanelThickness = maxPanelThickness;
                }
            }
        }

        /// <summary>
        /// Null when the variable occurrence is not panel-dependant.
        /// </summary>
        private BarPartDefinitionPanelDependantOccurence ReferenceDefinition => DefinitionOccurence.VariableOccurence as BarPartDefinitionPanelDependantOccurence;
    }
}
