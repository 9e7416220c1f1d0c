/*
 * A definition folder holding three kinds of items: bar parts, bars and panels. Parts, Bars and
 * Panels expose them under these domain names over the generic Tree slots Items, Items2 and
 * Items3. The KnownType attributes let DataContractSerializer read and write the listed
 * part-definition subtypes where a BarPartDefinition is expected.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model.Libraries
{
    [DataContract( Namespace = "" )]
    [KnownType( typeof( MainPartDefinition ) )]
    [KnownType( typeof( PanelConnectorPartDefinition ) )]
    [KnownType(typeof(ExtenderPartDefinition))]
    [KnownType(typeof(IsolatorPartDefinition))]
    public class PanelBarDefFolder : Tree<BarPartDefinition, BarDefinition, PanelDefinition>
    {
        public ReadOnlyCollection<BarPartDefinition> Parts { get { return Items; } }

        public ReadOnlyCollection<BarDefinition> Bars { get { return Items2; } }

        public ReadOnlyCollection<PanelDefinition> Panels { get { return Items3; } }

        public new ICollection<BarPartDefinition> CollectParts()
        {
            return CollectItems();
        }

        public new ICollection<BarDefinition> CollectBars()
        {
            return CollectItems2();
        }

        public new ICollection<PanelDefinition> CollectPanels()
        {
            return CollectItems3();
        }
    }
}
