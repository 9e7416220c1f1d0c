/*
 * Contract of a bar definition: angle limits, panel-thickness limits, room-side and weather-side
 * sectors, and the variable part references the bar is built from. Variable references resolve
 * into constant references for a given panel thickness, bar variant or panel-dependent occurrence.
 * Occurrence transformations and the dynamic panel trim gap depend on the static panel side, the
 * panel thickness and the inside angle. Clone and Copy give new definitions; Copy takes a new
 * label, can keep the ID and can write into a given destination.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace PRIBEREN.Model.Definitions
{
    public interface IBarDefinition : IGroupDefinition
    {
        Degree AngleMax { get; set; }
        Degree AngleMin { get; set; }
        Degree AngleDefault { get; set; }
        IBarDefinitionSector RoomSide { get; }
        IBarDefinitionSector WeatherSide { get; }
        string Supplier { get; set; }
        string DataSource { get; set; }
        bool IsSplitcutPossible(IBarDefinition other, CutClassData cutClass = null);
        bool IsValid();
        void ClearParts();
        IBarDefinition Clone();
        IBarDefinition Copy(string newLabel, bool copyID = false, IBarDefinition destination = null);
        Millimeter DefaultPanelThickness { get; set; }
        GlassAlignment GetAlignment(IBarPartDefinitionVariableReference partRef);
        IBarPartDefinitionConstReference GetConstPartReference(BarPartDefinitionVariantOccurence occ, IBarVariantDefinition barVariant);
        IBarPartDefinitionConstReference GetConstPartReference(BarPartDefinitionPanelDependantOccurence occ, Millimeter panelThickness);
        IReadOnlyCollection<IBarPartDefinitionConstReference> GetConstPartReferences(Millimeter panelThickness, IBarVariantDefinition barVariant);
        Millimeter GetDynamicPanelTrimGap(Degree insideAngle, PanelSide staticPanelSide, Millimeter panelThickness);
        /// <summary>
        /// With the defaults (PanelSide.None, null thickness, null angle), callers can ask for a
        /// transformation without any panel context.
        /// </summary>
        Matrix2D GetOccurenceTransformation(IBarPartDefinitionReference occurence, PanelSide staticPanelSide = PanelSide.None, Millimeter panelThickness = null, Degree insideAngle = null);
        IBarPartDefinitionVariableReference GetVariablePartRef(BarPartDefinitionOccurenceID id);
        /// <summary>
        /// Hides IGroupDefinition's Id with a bar-specific ID type; code that reaches the object
        /// through the base interface gets the base member instead.
        /// </summary>
        new BarDefinitionID Id { get; }
        bool IsMetric { get; }
        /// <summary>
        /// Hides the base Name in the same way, with a setter added.
        /// </summary>
        new string Name { get; set; }
        Millimeter PanelThicknessMax { get; set; }
        Millimeter PanelThicknessMin { get; set; }
        IReadOnlyCollection<IBarPartDefinitionVariableReference> PartReferences { get; }
        BarDefinitionType Type { get; set; }
        BarDefinitionVersionID VersionId { get; }
        Libraries.DefinitionLibrary Source { get; }
    }
}
