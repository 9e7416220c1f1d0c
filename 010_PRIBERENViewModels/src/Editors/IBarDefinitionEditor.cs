using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

using System.Collections.Generic;

namespace PRIBEREN.Model.Editors
{
    /// <summary>
    /// The graphic editor beside the bar definition window, implemented by the platform. It shows
    /// the definition being built and lets the user place one of its parts.
    /// </summary>
    public interface IBarDefinitionEditor
    {
        /// <summary>
        /// Shows the definition seen from the given side; with a transform mode other than None
        /// the user places the given part, whose new Position the editor sets.
        /// </summary>
        void Open(BarDefinition definition, PanelSide side, BarPartTransform transformMode, IBarPartDefinitionVariableReference interactedPart, Point2D position = default);

        void HighLight(BarDefinition definition, ICollection<IBarPartDefinitionVariableReference> parts);

        void ResetHighLight();

        void Close();
    }
}
