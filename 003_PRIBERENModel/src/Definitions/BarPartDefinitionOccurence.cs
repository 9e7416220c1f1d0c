using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions {

    /// <summary>
    /// This is an occurence of a part definition.
    /// In general for each occurence of a part definition on a panel there should be such object
    /// </summary>
    [DataContract(Namespace = "")]
    public class BarPartDefinitionOccurence : IBarPartDefinitionReference
    {
        #region Fields

        /// <summary>
        /// The part definition referenced
        /// </summary>
        private IBarPartDefinition _PartDefinition;

        /// <summary>
        /// Only the ID is serialized; the definition object itself is re-attached after loading by
        /// RestoreParts.
        /// </summary>
        [DataMember]
        private PartDefinitionID _PartDefinitionID;

        /// <summary>
        /// This is the occurence placement within the panel
        /// </summary>
        [DataMember]
        private Matrix2D _Position;

        /// <summary>
        /// Lazily built by CutClass and reset to null whenever PartDefinition changes, so it is
        /// never written out and is rebuilt on first use after loading.
        /// </summary>
        private CutClassData _CutClass;

        /// <summary>
        /// This is an id used for keeping tracking of the occurrence.
        /// </summary>
        [DataMember]
        protected BarPartDefinitionOccurenceID _Id = new BarPartDefinitionOccurenceID();

        /// <summary>
        /// Origin used as the translation part of every local transformation, so those matrices
        /// only rotate or mirror.
        /// </summary>
        private static readonly Point2D _NullPoint = new Point2D(0, 0);
        #endregion Fields

        #region Construction

        /// <summary>
        /// Constructor.
        /// Creates an occurence based on a mandatory part definition
        /// </summary>
        /// <param name="partDefinition"></param>
        /// <param name="panelSide"></param>
        /// <param name="userDefinedPosition"></param>
        protected BarPartDefinitionOccurence( IBarPartDefinition partDefinition, PanelSide panelSide, Matrix2D userDefinedPosition )
        {

            // Only Inside and Outside are accepted; any other panel side, such as NONE, throws
            // before any field is set.
            if ( panelSide != PanelSide.Inside && panelSide != PanelSide.Outside )
            {
                throw new Exception( "No value for panel side" );
            }

            PanelSide = panelSide;
            PartDefinition = partDefinition;
            Position = userDefinedPosition;
        }

        /// <summary>
        /// The casts in these chained constructors only pick the base overload; each typed
        /// constructor still narrows which kinds of definition a caller can pass.
        /// </summary>
        protected BarPartDefinitionOccurence( IMainPartDefinition partDefinition, PanelSide panelSide, Matrix2D userDefinedPosition )
            : this( (IBarPartDefinition)partDefinition, panelSide, userDefinedPosition )
        {
        }

        protected BarPartDefinitionOccurence( IInjectorPartDefinition partDefinition, PanelSide panelSide, GlassAlignment glassAlignment, Matrix2D userDefinedPosition )
            : this( partDefinition, panelSide, userDefinedPosition )
        {
            // Sealing definitions need an explicit LEFT or RIGHT alignment because the local
            // transformation compares it with their default alignment; other injector parts accept
            // any value.
            if ( partDefinition is ISealingPartDefinition && glassAlignment != GlassAlignment.LEFT && glassAlignment != GlassAlignment.RIGHT )
            {
                throw new Exception( "No value for alignment" );
            }

            Alignment = glassAlignment;
        }

        protected BarPartDefinitionOccurence( IExtenderPartDefinition partDefinition, PanelSide panelSide, Matrix2D userDefinedPosition )
            : this( (IBarPartDefinition)partDefinition, panelSide, userDefinedPosition )
        {
        }
        #endregion Construction

        #region Properties

        public IBarPartDefinition PartDefinition
        {
            get { return _PartDefinition; }
            internal set
            {
                // Reassigning the same instance keeps the cached cut class; a different instance
                // refreshes the stored ID and drops the cache.
                if ( !ReferenceEquals( _PartDefinition, value ) )
                {
                    _PartDefinition = value;

                    // A null value throws here, so the setter never accepts a missing definition.
                    _PartDefinitionID = _PartDefinition.Id;
                    _CutClass = null;
                }
            }
        }

        public BarPartDefinitionOccurenceID Id => _Id;

        public Matrix2D Position
        {
            get { return _Position; }
            set
            {
                _Position = value;
                // Any non-null position marks the occurrence as manually connected; setting null
                // leaves the existing connection type unchanged.
                if ( _Position != null )
                {
                    ConnectionType = ConnectionType.Manual;
                }
            }
        }

        [DataMember]
        public PanelSide PanelSide { get; private set; }

        [DataMember]
        public GlassAlignment Alignment { get; protected set; }

        [DataMember]
        public ConnectionType ConnectionType { get; private set; }

        [DataMember]
        public bool IsDummy { get; set; }

        public CutClassData CutClass
        {
            get
            {
                if ( _CutClass == null )
                {
                    // Built from the panel side at the time of first access; the check below
                    // catches a cached value that no longer matches.
                    _CutClass = new CutClassData( PanelSide, PartDefinition.CutClass );
                }

                // PanelSide has only a private setter, so a mismatch means the cache and the side
                // disagree; this throws instead of returning a cut class for the wrong side.
                if ( _CutClass.Item1 != PanelSide )
                {
                    throw new Exception( "Wrong CutClass" );
                }

                return _CutClass;
            }
        }

        /// <summary>
        /// A transformation of the main part into the final position.
        /// In general it is a contribution of 2 transformations: mirroring if the panel side is different then the default side
        /// and changing the direction if the alignment is different then the default one for the particular part
        /// </summary>
        public Matrix2D LocalTransformation => CalculateLocalTransformation( PanelSide, Alignment, PartDefinition );
        #endregion Properties

        #region Methods

        public static Matrix2D CalculateLocalTransformation( PanelSide panelSide, GlassAlignment alignment, IBarPartDefinition partDefinition )
        {
            // Mirroring across the panel applies only when the side differs from both the
            // definition's PanelSide and its DefaultPanelSide, and the default is not NONE.
            var panelSideIsDifferent = ( ( panelSide != partDefinition.PanelSide ) && partDefinition.DefaultPanelSide != PanelSide.None ) && panelSide != partDefinition.DefaultPanelSide;

            bool alignmentIsDifferent = false;

            var sealingPartDefinition = partDefinition as ISealingPartDefinition;

            if( sealingPartDefinition != null )
            {
                // A NONE default means the sealing part has no preferred direction, so it is never
                // flipped for alignment.
                alignmentIsDifferent = ( sealingPartDefinition.DefaultAlignment != GlassAlignment.NONE ) && alignment != sealingPartDefinition.DefaultAlignment;
            }
            else if( partDefinition is IExtenderPartDefinition extendingPartDefinition )
            {
                switch( alignment )
                {
                    // NONE and BOTH alignments on an extender never cause a flip, and an extender
                    // whose default is NONE or BOTH is never flipped either.
                    case GlassAlignment.NONE:
                    case GlassAlignment.BOTH:
                        alignmentIsDifferent = false;
                        break;

                    default:
                        alignmentIsDifferent = ( extendingPartDefinition.DefaultAlignment != GlassAlignment.NONE )
                                                && extendingPartDefinition.DefaultAlignment != GlassAlignment.BOTH
                                                && alignment != extendingPartDefinition.DefaultAlignment;
                        break;
                }
            }
            
            // Mirroring to the other side reverses the meaning of the alignment, so the alignment
            // flag is inverted first. For example, a different side with the same alignment gives
            // X kept and Y negated. A different side with a different alignment gives both axes
            // negated.
            if ( panelSideIsDifferent )
            {
                alignmentIsDifferent = !alignmentIsDifferent;
                if ( alignmentIsDifferent )
                {
                    return new Matrix2D( _NullPoint, Vector2D.XAxis, Vector2D.YAxis.Negated() );
                }
                else
                {
                    return new Matrix2D( _NullPoint, Vector2D.XAxis.Negated(), Vector2D.YAxis.Negated() );
                }
            }
            else
            {
                // On the default side, only a changed alignment negates X. Otherwise the identity
                // transformation is returned.
                if ( alignmentIsDifferent )
                {
                    return new Matrix2D( _NullPoint, Vector2D.XAxis.Negated(), Vector2D.YAxis );
                }
                else
                {
                    return new Matrix2D( _NullPoint, Vector2D.XAxis, Vector2D.YAxis );
                }
            }
        }

        /// <summary>
        /// Deserialization helper method.
        /// Normally part definition constructs are loaded before the main occurence
        /// but in some cases that isn't the case:
        /// For example:
        ///      A product and the definitions it refers to can be saved to the library.
        ///      A copy of the product can be saved to the library again.
        ///      In this case the definitions in the library would be loaded after the product.
        ///      
        /// To deal with the situation this method will match the part definition IDs stored in the occurence with the
        /// digtionary of definitions that were loaded into the database at the time.
        /// If the buildset is opened with the legacy dummy definitions this dictionary is empty.
        /// if the product is opened through the library references the dictionary is filled.
        /// </summary>
        /// <param name="parts"></param>
        internal virtual void RestoreParts( IDictionary<PartDefinitionID, IBarPartDefinition> parts )
        {
            // If the ID is missing from the dictionary, TryGetValue sets _PartDefinition to null
            // rather than keeping the old reference. This happens when legacy dummy definitions
            // leave the dictionary empty.
            if ( _PartDefinitionID != null )
            {
                parts.TryGetValue( _PartDefinitionID, out _PartDefinition );
            }
        }

        #endregion Methods
    }
}
