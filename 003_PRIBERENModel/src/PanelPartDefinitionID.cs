/*
 * A typed definition id for panel parts, built from a Guid and serialised as a data contract with
 * an empty namespace. Empty is a single shared instance made from Guid.Empty.
 */
using System;
using PRIBEREN.Model.Definitions;
using System.Runtime.Serialization;

namespace PRIBEREN.Model
{
    [DataContract(Namespace = "")]
    public class PanelPartDefinitionID : DefinitionID
    {
        public static readonly PanelPartDefinitionID Empty = new PanelPartDefinitionID(Guid.Empty);

        public PanelPartDefinitionID() { }
        public PanelPartDefinitionID(Guid g) : base(g) { }
    }
}
