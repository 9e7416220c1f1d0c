/*
 * Sealing part definition that holds a connection line, a default glass alignment and a sealing
 * gap, with a default cut class of Sealing.
 */
#region

using System.Runtime.Serialization;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;

#endregion

namespace PRIBEREN.Model.Definitions
{
    [DataContract(Namespace = "")]
    internal class PanelConnectorPartDefinition : BarPartDefinition, ISealingPartDefinition
    {
        [DataMember]
        private GlassAlignment _DefaultAlignment;

        internal PanelConnectorPartDefinition(BarPartDefinitionGeometry geometry) : base(geometry)
        {
        }

        public GlassAlignment DefaultAlignment
        {
            get => _DefaultAlignment;
            set => _DefaultAlignment = value;
        }

        [DataMember]
        public LineSegment2D ConnectionLine { get; set; }

        [DataMember]
        private Millimeter _SealingGap = Millimeter.Null;

        public Millimeter SealingGap
        {
            get => _SealingGap;
            set => _SealingGap = value;
        }

        /// <summary>
        /// Only connector destinations or null are accepted, and null creates a new connector. All
        /// three of its own fields are copied after the base data, with the line copied through its
        /// Copy method.
        /// </summary>
        public override IBarPartDefinition Copy(bool copyID, IBarPartDefinition destination)
        {
            if (destination != null && !(destination is PanelConnectorPartDefinition))
            {
                throw new System.Exception("Wrong destination");
            }

            if (!(destination is PanelConnectorPartDefinition result)) result = new PanelConnectorPartDefinition(null);
            base.Copy(copyID, result);
            result.ConnectionLine = ConnectionLine?.Copy() as LineSegment2D;
            result.DefaultAlignment = DefaultAlignment;
            result.SealingGap = SealingGap;
            return result;
        }

        public override CutClass GetDefaultCutClass()
        {
            return CutClass.Sealing;
        }
    }
}
