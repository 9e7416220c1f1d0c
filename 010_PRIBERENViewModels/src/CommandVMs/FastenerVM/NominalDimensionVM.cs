/*
 * Defines the items of the nominal dimension and variant lists, compared by name so that List
 * Contains and Remove find matching entries across different family view models. Each type has a
 * shared Undefined instance named Core.Text.Different, which stands for mixed values.
 */
using BRAVATEC.Wrappers;
using PRIBEREN.ViewModels.Core;
using System;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    public class NominalDimensionVM : IEquatable<NominalDimensionVM>
    {
        public string StandardDimension { get; set; } = string.Empty;

        public NominalDimensionVM(string nomDimension)
        {
            StandardDimension = nomDimension;
        }

        /// <summary>
        /// Only Equals(NominalDimensionVM) is defined, so == and != still compare references.
        /// </summary>
        public bool Equals(NominalDimensionVM other)
        {
            if (other.StandardDimension == this.StandardDimension)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static NominalDimensionVM Undefined { get; } = new NominalDimensionVM(Core.Text.Different);
    }

    public class VariantsVM : IEquatable<VariantsVM>
    {
        public string DisplayName { get; } = string.Empty;

        public string InternalName { get; } = string.Empty;

        public VariantsVM(string displayName, string internalName)
        {
            DisplayName = displayName;
            InternalName = internalName;
        }

        /// <summary>
        /// DisplayName is ignored; two variants match when their InternalName agrees.
        /// </summary>
        public bool Equals(VariantsVM other)
        {
            if (other.InternalName == this.InternalName)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static VariantsVM Undefined { get; } = new VariantsVM(Core.Text.Different, Core.Text.Different);
    }
}
