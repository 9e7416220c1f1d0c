using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Definitions.Properties;
using System.Collections.Generic;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Represents a single panel part - quadrane, penal, frame, etc.; A panel part is placed on a <see cref="IPanel">panel</see>.
    /// </summary>
    public interface IPanelPart : IPart
    {
        /// <summary>
        /// Gets or sets the <see cref="IPanelPartDefinition"/>
        /// </summary>
        IPanelPartDefinition Definition { get; set; }

        /// <summary>
        /// Gets this parts parent <see cref="IPanel"/>
        /// </summary>
        IPanel Parent { get; }

        /// <summary>
        /// Gets the <see cref="Millimeter"/> thickness of this part.
        /// </summary>
        Millimeter Thickness { get; }

        /// <summary>
        /// invertTrim reverses the trim direction. Results are plain doubles, with no unit
        /// attached.
        /// </summary>
        IEnumerable<double> GetTrims(Loop3D loop, bool invertTrim);

		/// <summary>
		/// Sets the inset value for the specified edge id of teh panel part.
		/// </summary>
		/// <param name="panelEdgeId">Panel edge id. Use <see cref="IPanel.GetEdgeId(NetMath.ISegment3D)"/> to obtai panel edge id from axis segment</param>
		/// <param name="value">Insetvalue</param>
		void SetInset(PanelEdgeID panelEdgeId,  Millimeter value);

        /// <summary>
		/// Gets the inset value for the specified edge id of teh panel part.
		/// </summary>
		/// <param name="panelEdgeId">Panel edge id. Use <see cref="IPanel.GetEdgeId(NetMath.ISegment3D)"/> to obtai panel edge id from axis segment</param>
        Millimeter GetInset(PanelEdgeID panelEdgeId);

        /// <summary>
        /// Removes all edges and puts them to default
        /// </summary>
        void ClearInsets();
    }
}
