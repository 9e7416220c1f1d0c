using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// This is an occurence of a part definition.
    /// In general for each occurence of a part definition on a panel there should be such object
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(MainPartDefinition))]
    [KnownType(typeof(ExtenderPartDefinition))]
    public class BarPartDefinitionVariantOccurence : BarPartDefinitionOccurence, IBarPartDefinitionVariableReference
    {
        /// <summary>
        /// Some parts may be substituted with variants
        /// This list keeps track of the possible variants
        /// </summary>
        [DataMember]
        private List<PartDefinitionID> _VariantIDs;

        /// <summary>
        /// This is the actual list of variants
        /// </summary>
        private List<IBarPartDefinition> _Variants = new List<IBarPartDefinition>();

        /// <summary>
        /// Constructor.
        /// Creates an occurence based on an optional part definition with variants
        /// </summary>
        /// <param name="partDefinition"></param>
        /// <param name="panelSide"></param>
        /// <param name="variants"></param>
        /// <param name="userDefinedPosition"></param>
        public BarPartDefinitionVariantOccurence( IMainPartDefinition partDefinition, PanelSide panelSide, ICollection<IBarPartDefinition> variants, Matrix2D userDefinedPosition )
            : base( partDefinition, panelSide, userDefinedPosition )
        {
            // A null or empty collection leaves _VariantIDs null, so RestoreParts skips the
            // variants and they are not serialized.
            if ( variants != null && variants.Count > 0 )
            {
                _VariantIDs = new List<PartDefinitionID>();
                foreach ( var variant in variants )
                {
                    // The definitions and their IDs are added in the same order, which keeps the
                    // two lists index-aligned.
                    _Variants.Add( variant );
                    _VariantIDs.Add( variant.Id );
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// Creates an occurence based on an optional part definition with variants
        /// </summary>
        /// <param name="partDefinition"></param>
        /// <param name="panelSide"></param>
        /// <param name="variants"></param>
        /// <param name="userDefinedPosition"></param>
        public BarPartDefinitionVariantOccurence( IExtenderPartDefinition partDefinition, PanelSide panelSide, ICollection<IBarPartDefinition> variants, Matrix2D userDefinedPosition )
            : base( partDefinition, panelSide, userDefinedPosition )
        {
            if ( variants != null && variants.Count > 0 )
            {
                _VariantIDs = new List<PartDefinitionID>();
                foreach ( var variant in variants )
                {
                    _Variants.Add( variant );
                    _VariantIDs.Add( variant.Id );
                }
            }
        }

        /// <summary>
        /// After deserialization this list stays empty until RestoreParts fills it from
        /// _VariantIDs.
        /// </summary>
        public List<IBarPartDefinition> Variants => _Variants;

        /// <summary>
        /// Only serialization and Copy set this, since neither constructor assigns it; a new occurrence
        /// is always non-optional.
        /// </summary>
        [DataMember]
        public bool Optional { get; private set; }

        internal override void RestoreParts( IDictionary<PartDefinitionID, IBarPartDefinition> parts )
        {
            base.RestoreParts( parts );

            if ( _VariantIDs != null )
            {
                _Variants.Clear();
                foreach ( var variantId in _VariantIDs )
                {
                    // Unlike the main definition, each variant is looked up with the indexer, so a
                    // variant ID missing from the dictionary throws KeyNotFoundException.
                    _Variants.Add( parts[ variantId ] );
                }
            }
        }

        public ICollection<IBarPartDefinition> GetUsedDefinitions()
        {
            // Uses reference equality, so a variant that is the same instance as the main
            // definition is listed once.
            var allPartDefs = new HashSet<IBarPartDefinition>();
            allPartDefs.Add( PartDefinition );

            if ( _Variants != null )
            {
                foreach ( var variant in _Variants )
                {
                    allPartDefs.Add( variant );
                }
            }

            return allPartDefs;
        }

        /// <summary>
        /// Data contract deserialization skips field initializers, so without this _Variants would
        /// be null until RestoreParts runs.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized( StreamingContext context )
        {
            _Variants = new List<IBarPartDefinition>();
        }

        /// <summary>
        /// Returns null when the definition is neither a main part nor an extender. A shallow copy
        /// passes the same _Variants list, so the copy's list holds the same definition instances.
        /// </summary>
        public IBarPartDefinitionVariableReference Copy( bool deep )
        {
            if( PartDefinition == null )
                throw new Exception( "PartDefinition == null" );

            BarPartDefinitionVariantOccurence copy = null;

            var variants = deep ? Variants.Select( v => v.Copy( true, null ) ).ToList() : _Variants;

            if( PartDefinition is IMainPartDefinition def )
            {
                copy = new BarPartDefinitionVariantOccurence( deep ?
                    PartDefinition.Copy( true, null ) as IMainPartDefinition
                    : def, PanelSide, variants, Position );
            }
            else if( PartDefinition is IExtenderPartDefinition def2 )
            {
                copy = new BarPartDefinitionVariantOccurence( deep ?
                    PartDefinition.Copy( true, null ) as IExtenderPartDefinition
                    : def2, PanelSide, variants, Position );
            }

            if( copy == null )
                return null;

            // The copy keeps the original occurrence ID, so both refer to the same tracked
            // occurrence. The Position setter in the constructor already marked it Manual when the
            // position was non-null.
            copy._Id = Id;
            copy.IsDummy = IsDummy;
            copy.Optional = Optional;

            return copy;
        }
    }
}
