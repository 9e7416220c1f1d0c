/*
 * A profile with no behaviour. It has no default material and no validators, both returned as
 * null, and its geometry step does nothing, so callers must cope with these nulls.
 */
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class DummyProfile : ParametricProfile
    {
        internal DummyProfile(ParametricProfileType type, ParametricProfileSubType subType) : base(type, subType) { }

        public override Material GetDefaultMaterial()
        {
            return null;
        }

        protected override void CalculateGeometry()
        {
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            return null;
        }
    }
}
