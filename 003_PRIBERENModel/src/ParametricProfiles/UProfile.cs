/*
 * Base for U-section profiles. It registers default values for the height, width and both
 * thicknesses, picks steel as the default material and offers six insertion positions.
 */
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    /// <summary>
    /// Parent class for all U profiles
    /// </summary>
    internal abstract class UProfile : ParametricProfile
    {
        protected UProfile(ParametricProfileSubType subType)
            : base(ParametricProfileType.U, subType)
        {
            Add(_Height, new Millimeter(55));
            Add(_Width, new Millimeter(100));
            Add(_V_Thickness, new Millimeter(5));
            Add(_H_Thickness, new Millimeter(8));
        }

        public override Material GetDefaultMaterial() => Material.Steel;

        public override ISet<InsertPosition> GetAvailableInsertPositions() => _InsertPositions;

        /// <summary>
        /// One static set is shared by every U profile. Each call returns this same instance, so
        /// changing it would affect all of them.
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
