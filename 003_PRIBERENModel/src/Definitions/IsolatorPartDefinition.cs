/*
 * Extender part definition with a default cut class of Isolator. Copying accepts only isolator
 * destinations, or null, which creates a new isolator. The shared fields are then filled through
 * the extender copy.
 */
#region

using System.Runtime.Serialization;
using PRIBEREN.Model.Definitions.Properties;

#endregion

namespace PRIBEREN.Model.Definitions
{
    [DataContract(Namespace = "")]
    internal class IsolatorPartDefinition : ExtenderPartDefinition
    {
        internal IsolatorPartDefinition(BarPartDefinitionGeometry geometry) : base(geometry)
        {
        }

        public override IBarPartDefinition Copy(bool copyID, IBarPartDefinition destination)
        {
            if (destination != null && !(destination is IsolatorPartDefinition))
            {
                throw new System.Exception("Wrong destination");
            }

            if (!(destination is IsolatorPartDefinition result)) result = new IsolatorPartDefinition(null);
            base.Copy(copyID, result);
            return result;
        }

        public override CutClass GetDefaultCutClass()
        {
            return CutClass.Isolator;
        }
    }
}
