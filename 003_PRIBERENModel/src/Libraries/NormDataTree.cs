/*
 * Holds a norm node's kind and filter, and turns upper-case text codes from norm data into the
 * model's NormDataType and Material values.
 */
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Libraries
{
    public class NormDataTree
    {
        public NormDataType NormType { get; }

        /// <summary>
        /// Construction is internal, and the type text is translated once here, so NormType never
        /// carries the raw string.
        /// </summary>
        internal NormDataTree(string dataType, BRAVATEC.Wrappers.NORM_FILTER filter)
        {
            NormType = GetNormType(dataType);
            NormFilter = filter;
        }

        public BRAVATEC.Wrappers.NORM_FILTER NormFilter { get; }

        #region methodes

        /// <summary>
        /// Matching is exact and case-sensitive: "CATEGORY" gives Category, but "Category" or
        /// "category" falls to None, and so does null, which a string switch sends to the default
        /// branch.
        /// </summary>
        private static NormDataType GetNormType(string type)
        {
            switch (type)
            {
                case "CATEGORY":
                    return NormDataType.Category;

                case "GROUP":
                    return NormDataType.Group;

                case "NORM":
                    return NormDataType.Norm;

                default:
                    return NormDataType.None;
            }
        }

        /// <summary>
        /// Several codes can name one material. For example, "V2A", "1.4301", "A2" and "CNS" all
        /// give StainlessSteel_A2, and "CU" and "COPPER" both give Copper. Any code not listed,
        /// including a lower-case spelling such as "steel", gives Generic instead of failing.
        /// </summary>
        internal static Material ConvertMaterial(string matStr)
        {
            switch (matStr)
            {
                case "STEEL":
                    return Material.Steel;

                case "PA 6.6":
                    return Material.Nylon;

                case "AL":
                    return Material.Alu;

                case "V2A":
                case "1.4301":
                case "A2":
                    return Material.StainlessSteel_A2;

                case "V4A":
                case "1.4404":
                case "A4":
                    return Material.StainlessSteel_A4;

                case "1.4571":
                case "A5-1.4529":
                    return Material.StainlessSteel_A5;

                case "CU":
                    return Material.Copper;

                case "COPPER":
                    return Material.Copper;

                case "SYNTHETIC":
                    return Material.PlasticBlack;

                case "CNS":
                    return Material.StainlessSteel_A2;

                case "":
                    return Material.Steel;

                case "SYSTEM":
                    return Material.Steel;

                default:
                    return Material.Generic;
            }
        }

        #endregion methodes
    }
}
