/*
 * Abstract base for hollow rectangle profiles. It registers height and width at 50 mm and
 * thickness at 3 mm as defaults for every subtype, and gives Material.Alu as the default material.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal abstract class RectangleHollowProfile : ParametricProfile
    {
        protected RectangleHollowProfile(ParametricProfileSubType subType) : base(ParametricProfileType.RectangleHollow, subType)
        {
            Add(_Height, new Millimeter(50));
            Add(_Width, new Millimeter(50));
            Add(_Thickness, new Millimeter(3));
        }

        public override Material GetDefaultMaterial()
        {
            return Material.Alu;
        }
    }
}
