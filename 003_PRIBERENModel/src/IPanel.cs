using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Represents a panel placed on a surface of an <see cref="IElement">element</see>.
    /// </summary>
    public interface IPanel : IPart, IGroup, IGroupRef, ITagable
    {
        /// <summary>
        /// Gets or sets the surface on which the panel is placed.
        /// </summary>
        IPlanarSurface Surface { get; set; }

        /// <summary>
        /// Gets or sets the offset of the panel.
        /// </summary>
        Millimeter Offset { get; set; }

        /// <summary>
        /// Gets or sets the side of the surface.
        /// </summary>
        PanelSide SurfaceSide { get; set; }

        /// <summary>
        /// Gets the definition of the panel.
        /// </summary>
        new IPanelDefinition Definition { get; set; }

        /// <summary>
        /// Gets the parent element.
        /// </summary>
        new IElement Parent { get; }

        /// <summary>
        /// Id identifies the panel. SurfaceId names the framework surface it sits on.
        /// </summary>
        PanelID Id { get; }

        SurfaceID SurfaceId { get; }

        /// <summary>
        /// Status is read-only and is set by the model.
        /// </summary>
        ObjectStatus Status { get; }

        /// <summary>
        /// Gets the panel edge id of the specified segment.
        /// </summary>
        PanelEdgeID GetEdgeId(ISegment3D segment);
    }
}
