/*
 * Fixes one concrete choice on top of a variable part occurrence: either an explicitly selected
 * definition or a panel thickness used to resolve a thickness-dependent occurrence. PartDefinition
 * is the only member that looks at that choice, and every other property passes straight through
 * to the wrapped occurrence.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// This is an env occurence of the occurence
    /// </summary>
    class BarPartDefinitionConstReference : IBarPartDefinitionConstReference
    {
        private readonly IBarPartDefinitionVariableReference _VariableOccurence;
        private readonly Millimeter _PanelThickness;
        private readonly IBarPartDefinition _Selection;
        private IBarPartDefinitionReference _SimpleOccurence;


        /// <summary>
        /// Used with a variant occurrence; the chosen definition is returned as it is, without
        /// checking that it is among the occurrence's variants.
        /// </summary>
        internal BarPartDefinitionConstReference(IBarPartDefinitionVariableReference variableOccurence, IBarPartDefinition selection)
        {
            _SimpleOccurence = _VariableOccurence = variableOccurence;
            _Selection = selection;
        }

        /// <summary>
        /// Used with a panel-dependent occurrence; the thickness is resolved on each read of
        /// PartDefinition, not here.
        /// </summary>
        internal BarPartDefinitionConstReference( IBarPartDefinitionVariableReference variableOccurence, Millimeter panelThickness )
        {
            _SimpleOccurence = _VariableOccurence = variableOccurence;
            _PanelThickness = panelThickness;
        }

        public IBarPartDefinition PartDefinition
        {
            get
            {
                // Variant occurrences return the stored selection, which stays null when the
                // thickness constructor was used.
                if( _VariableOccurence is BarPartDefinitionVariantOccurence )
                {
                    return _Selection;
                }
                else if( _VariableOccurence is BarPartDefinitionPanelDependantOccurence occ  )
                {
                    return occ.GetPartForPanelThickness(_PanelThickness);
                }

                // Any other occurrence type reports its own definition.
                return _SimpleOccurence?.PartDefinition;
            }
        }

        public Matrix2D Position
        {
            get { return _SimpleOccurence.Position; }
        }

        public PanelSide PanelSide => _SimpleOccurence.PanelSide;

        public ConnectionType ConnectionType => _SimpleOccurence.ConnectionType;

        public Matrix2D LocalTransformation => _SimpleOccurence.LocalTransformation;

        public BarPartDefinitionOccurenceID Id => _SimpleOccurence.Id;

        public GlassAlignment Alignment => _SimpleOccurence.Alignment; 

        public IBarPartDefinitionVariableReference VariableOccurence => _VariableOccurence;

        public CutClassData CutClass => _SimpleOccurence.CutClass;

        public bool IsDummy => _SimpleOccurence.IsDummy;

    }
}
