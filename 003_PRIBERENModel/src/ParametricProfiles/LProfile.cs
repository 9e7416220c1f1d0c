/*
 * Abstract base for L-shaped sections: the constructor seeds height, width and thickness with
 * defaults of 50, 50 and 3 millimetres. Aluminium is the default material, and the available
 * insertion anchors are a fixed set of eight.
 */
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal abstract class LProfile : ParametricProfile
    {
        #region Constructors

        protected LProfile(ParametricProfileSubType subType) :
            base(ParametricProfileType.L, subType)
        {
            // LProfileRounded adds _InnerRadius after this base constructor has run.
            Add(_Height, new Millimeter(50));
            Add(_Width, new Millimeter(50));
            Add(_Thickness, new Millimeter(3));
        }

        #endregion Constructors

        #region General Overridden Methods

        public override Material GetDefaultMaterial()
        {
            return Material.Alu;
        }

        #endregion General Overridden Methods

        #region InsertPositions

        /// <summary>
        /// Eight positions without Center; one static set, returned as the same instance by every
        /// call to GetAvailableInsertPositions.
        /// </summary>
        private static readonly ISet<InsertPosition> _InsertPositions = new HashSet<InsertPosition>
        {
            InsertPosition.BottomLeft,
            InsertPosition.BottomCenter,
            InsertPosition.BottomRight,
            InsertPosition.CenterLeft,
            InsertPosition.CenterRight,
            InsertPosition.TopLeft,
            InsertPosition.TopCenter,
            InsertPosition.TopRight
        };

        public override ISet<InsertPosition> GetAvailableInsertPositions()
        {
            return _InsertPositions;
        }

        #endregion InsertPositions
    }
}
