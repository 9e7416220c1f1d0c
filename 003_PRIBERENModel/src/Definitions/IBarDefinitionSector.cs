/*
 * One side of a bar definition: a main part, further parts, panel-dependent left and right
 * sealings, a mirrored-sealing flag, and a lookup for a part's mirrored partner.
 */
using System.Collections.Generic;
namespace PRIBEREN.Model.Definitions
{
    public interface IBarDefinitionSector
    {
        bool IsSealingMirrored { get; }
        BarPartDefinitionPanelDependantOccurence LeftSealing { get; set; }
        IBarPartDefinitionVariableReference MainPart { get; set; }
        IReadOnlyCollection<IBarPartDefinitionVariableReference> OtherParts { get; }
        BarPartDefinitionPanelDependantOccurence RightSealing { get; set; }
        IBarPartDefinitionVariableReference FindMirroredPartner(IBarPartDefinitionVariableReference part);
    }
}
