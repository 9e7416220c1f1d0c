/*
 * Maps LogiKal material names to the model's Material values by exact, case-sensitive string
 * match.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.LogiKal.Utils
{
    internal static class LogiMaterial
    {
        internal static Material LogiMaterialMapper(string logiMaterialName)
        {
            switch (logiMaterialName)
            {
                case "ALUMINUM":
                    return Material.Alu;
                case "PVC":
                    // PVC and FOAM both map to PlasticBlack, so the original name cannot be told
                    // from the result.
                    return Material.PlasticBlack;
                case "GASKET":
                    return Material.Rubber;
                case "STEEL":
                    return Material.Steel;
                case "GLASS":
                    return Material.Float;
                case "FOAM":
                    return Material.PlasticBlack;
                // Same result as the default branch, which handles any other name, including
                // different casing.
                case "UNDEFINED":
                    return Material.Unknown;
                default:
                    return Material.Unknown;
            }
        }

    }
}
