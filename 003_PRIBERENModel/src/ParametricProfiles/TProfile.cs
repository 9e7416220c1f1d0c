/*
 * Provides shared defaults for T-shaped profiles whose concrete subclasses choose the subtype: 100
 * mm height and width, two separate thicknesses, steel, and a fixed set of insertion positions.
 */
using System.Collections.Generic;

using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal abstract class TProfile : ParametricProfile
    {
        protected TProfile(ParametricProfileSubType subType)
            : base(ParametricProfileType.T, subType)
        {
            Add(_Height, new Millimeter(100));
            Add(_Width, new Millimeter(100));
            Add(_V_Thickness, new Millimeter(11));
            Add(_H_Thickness, new Millimeter(9));
        }

        public override Material GetDefaultMaterial()
        {
            return Material.Steel;
        }

        public override ISet<InsertPosition> GetAvailableInsertPositions()
        {
            return _InsertPositions;
        }

        /// <summary>
        /// Only the top and bottom rows are offered, with no center row, and the same set instance
        /// is returned on every call.
        /// </summary>
        private static readonly ISet<InsertPosition> _InsertPositions = new HashSet<InsertPosition>
        {
            InsertPosition.BottomLeft,
            InsertPosition.BottomCenter,
            InsertPosition.BottomRight,
            InsertPosition.TopLeft,
            InsertPosition.TopCenter,
            InsertPosition.TopRight
        };
    }
}
