/*
 * Converts a BRAVATEC.Common norm data tree into a profile tree. Each node builds a profile family
 * from its metadata, wraps nominal sizes and variants in model types, and recurses into its
 * children with a parent link. Find searches the tree for a family by stack.
 * GetDefaultProfileDefinition builds a starting definition from a Norm node's first size and
 * variant.
 */
using System.Collections.Generic;
using System.Linq;

using BRAVATEC.Common;

using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.NormParts
{
    public class ProfileDataTree : NormDataTree
    {
        /// <summary>
        /// As in the fastener tree, the base call reads the metadata before the null check below
        /// and falls back to defaults when it is missing.
        /// </summary>
        internal ProfileDataTree(BRAVATEC.Common.NormDataTree data, ProfileDataTree parent = null) : base(data._MetaData?._Type ?? default, data._MetaData?._NormFilter ?? default)
        {
            this.Parent = parent;

            var metaData = data._MetaData;

            if(metaData != null)
            {
                var mat = ConvertMaterial(metaData._Material);
                bool isInch = false;
                if(data._NominalSize?.Count > 0)
                {
                    // Only the first nominal size decides inch or metric for the whole family.
                    isInch = data._NominalSize.First()._UnitType == AthUnitTypes.Inch;
                }
                this.DefinitionFamily = new NormProfileDefinitionFamily(metaData._Stack, metaData._Prefix, metaData._Mark, metaData._NormText, mat, isInch, data._MetaData._IsObsolete);
            }

            if(data._NominalSize != null)
            {
                this.NominalSizes = new List<NormProfileDimension>();
                foreach(var dimension in data._NominalSize)
                {
                    // Radii are rounded to two decimals before wrapping, so a source radius of
                    // 3.14159 is stored as 3.14 mm.
                    this.NominalSizes.Add(new NormProfileDimension(dimension._nominalSizeName, new Millimeter(System.Math.Round(dimension._radiusMin, 2)), new Millimeter(System.Math.Round(dimension._radiusMax, 2))));
                }
            }

            // Variants are paired by index, so they are built only when both lists have the same
            // length; a mismatch or missing data leaves Variants null.
            if(data._Variants != null && data._Variants._DisplayTexts.Count == data._Variants._InternalNames.Count)
            {
                this.Variants = new List<NormProfileVariant>();
                for(int i = 0; i < data._Variants._DisplayTexts.Count; ++i)
                {
                    this.Variants.Add(new NormProfileVariant(data._Variants._InternalNames[i], data._Variants._DisplayTexts[i]));
                }
            }

            if(data._Nodes != null)
            {
                this.Nodes = new List<ProfileDataTree>();
                foreach(var node in data._Nodes)
                {
                    this.Nodes.Add(new ProfileDataTree(node, this));
                }
            }
        }

        /// <summary>
        /// Only Norm nodes with a family produce a definition. It uses the first nominal size and
        /// first variant, and passes the radius only when the dimension has a range, then as
        /// RadiusMax; otherwise the radius is null.
        /// </summary>
        public NormProfileDefinition GetDefaultProfileDefinition()
        {
            NormProfileDefinitionFamily family = NormType == NormDataType.Norm ? DefinitionFamily : null;
            if(family != null)
            {
                var dimension = NominalSizes?.FirstOrDefault();
                var variant = Variants?.FirstOrDefault();
                // This assumes a Norm node has at least one nominal size. With none, no definition
                // is built.
                if(dimension == null)
                {
                    return null;
                }
                // With no variants the internal name passed is null.
                return new NormProfileDefinition(family, dimension.Label, variant?.InternalName, dimension.HasRadius ? dimension.RadiusMax : null);
            }

            return null;
        }

        public List<ProfileDataTree> Nodes { get; }
        public ProfileDataTree Parent { get; }

        public NormProfileDefinitionFamily DefinitionFamily { get; }

        public List<NormProfileDimension> NominalSizes { get; }

        public List<NormProfileVariant> Variants { get; }

        internal NormProfileDefinitionFamily Find(string stack)
        {
            return Find(this, stack);
        }

        /// <summary>
        /// Pre-order depth-first search: the node itself is checked before its children, and the
        /// first match in child order wins. string.Equals compares ordinally and is case-sensitive.
        /// </summary>
        private static NormProfileDefinitionFamily Find(ProfileDataTree node, string stack)
        {
            if(string.Equals(node.DefinitionFamily.Stack, stack))
            {
                return node.DefinitionFamily;
            }

            if(node.Nodes == null)
            {
                return null;
            }

            foreach(var n in node.Nodes)
            {
                var returnNode = Find(n, stack);
                if(returnNode != null)
                {
                    return returnNode;
                }
            }

            return null;
        }
    }
}
