/*
 * A typed part definition id for panels, serialised as a data contract with an empty namespace and
 * built from a Guid.
 */
using System;
using PRIBEREN.Model.Definitions;
using System.Runtime.Serialization;

namespace PRIBEREN.Model
{
    [DataContract(Namespace = "")]
    public class PanelDefinitionID : PartDefinitionID
    {
        public PanelDefinitionID() { }
        public PanelDefinitionID(Guid g) : base(g) { }
    }
}
