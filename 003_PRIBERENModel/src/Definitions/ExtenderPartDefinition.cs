/*
 * Extender bar part definition that adds a connection line and a default glass alignment to the
 * base part data, with a default cut class of Additional. Copying into a main part definition maps
 * the connection line onto that part's orientation line. Copying into another extender copies
 * every field.
 */
#region

using System.Runtime.Serialization;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;

#endregion

namespace PRIBEREN.Model.Definitions
{
    [DataContract(Namespace = "")]
    internal class ExtenderPartDefinition : BarPartDefinition, IExtenderPartDefinition
    {
        internal ExtenderPartDefinition(BarPartDefinitionGeometry geometry) : base(geometry)
        {
        }

        [DataMember]
        public LineSegment2D ConnectionLine { get; set; }

        [DataMember]
        public GlassAlignment DefaultAlignment { get; set; }

        public void Copy(bool copyID, IMainPartDefinition dest)
        {
            BarPartDefinition.Copy(this, dest as BarPartDefinition, copyID);
            dest.OrientationLine = ConnectionLine?.Copy() as LineSegment2D;
        }

        /// <summary>
        /// Main-part destinations take the converting path and are returned unchanged in identity.
        /// Any other destination that is not an extender throws. A null destination yields a new
        /// extender.
        /// </summary>
        public override IBarPartDefinition Copy(bool copyID, IBarPartDefinition destination)
        {
            if (destination is IMainPartDefinition dest)
            {
                Copy(copyID, dest);
                return destination;
            }

            if (destination != null && !(destination is ExtenderPartDefinition))
            {
                throw new System.Exception("Wrong destination");
            }

            if (!(destination is ExtenderPartDefinition result)) result = new ExtenderPartDefinition(null);
            base.Copy(copyID, result);
            result.DefaultAlignment = DefaultAlignment;
            result.ConnectionLine = ConnectionLine?.Copy() as LineSegment2D;
            return result;
        }

        public override CutClass GetDefaultCutClass()
        {
            return CutClass.Additional;
        }
    }
}
