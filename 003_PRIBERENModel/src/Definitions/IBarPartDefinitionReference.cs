/*
 * Read-only placement of a part in a bar: its ID, part definition, alignment, panel side, cut
 * class, connection type, dummy flag, and local transformation and position matrices.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Definitions
{
    public interface IBarPartDefinitionReference
    {
        GlassAlignment Alignment { get; }
        ConnectionType ConnectionType { get; }
        CutClassData CutClass { get; }
        BarPartDefinitionOccurenceID Id { get; }
        bool IsDummy { get; }
        Matrix2D LocalTransformation { get; }
        PanelSide PanelSide { get; }
        IBarPartDefinition PartDefinition { get; }
        Matrix2D Position { get; }
    }
}
