/*
 * Abstract base for filled rectangular sections, registering height and width with defaults of 10
 * and 50 millimetres, with aluminium as the default material.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal abstract class RectangleFilledProfile : ParametricProfile
    {
        #region Constructors

        protected RectangleFilledProfile(ParametricProfileSubType subType) :
            base(ParametricProfileType.RectangleFilled, subType)
        {
            Add(_Height, new Millimeter(10));
            Add(_Width, new Millimeter(50));
        }

        #endregion Constructors

        public override Material GetDefaultMaterial()
        {
            return Material.Alu;
        }
    }
}
