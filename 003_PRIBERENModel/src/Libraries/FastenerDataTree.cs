/*
 * Converts a wrapper norm data tree into a tree of fastener nodes, building each child recursively
 * with a link back to its parent. When metadata is present, it becomes a FastenerDefinitionFamily
 * and a Mark. The family's inch flag comes from the unit type of the first nominal size. Variants
 * and nominal sizes are taken over from the wrapper node as they are.
 */
namespace PRIBEREN.Model.Libraries
{
    using BRAVATEC.Wrappers;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.Model.Definitions;
    using System.Collections.Generic;
    using System.Linq;

    public class FastenerDataTree : NormDataTree
    {
        public List<FastenerDataTree> Nodes { get; private set; }
        public FastenerDataTree Parent { get; private set; }
        public string Mark { get; }
        public FastenerDefinitionFamily DefinitionFamily { get; private set; }
        public DataContainerVariants Variants { get; private set; }
        public List<DataContainerNominalSize> NominalSizes { get; private set; }

        /// <summary>
        /// A node without metadata passes default type and filter values to the base constructor.
        /// In that case DefinitionFamily and Mark stay null.
        /// </summary>
        internal FastenerDataTree(BRAVATEC.Wrappers.NormDataTree data, FastenerDataTree parent = null) : base(data._MetaData?._Type ?? default, data._MetaData?._NormFilter ?? default)
        {
            Parent = parent;
            DataContainerMetaData dataContMeta = data._MetaData;
            if (dataContMeta != null)
            {
                Definitions.Properties.Material material = ConvertMaterial(dataContMeta._Material);

                // Only the first nominal size decides the unit. A null or empty list leaves the
                // family metric.
                bool isInch = false;
                if (data._NominalSize?.Count > 0)
                {
                    isInch = data._NominalSize.First()._UnitType == AthUnitTypes.Inch;
                }
                DefinitionFamily = new FastenerDefinitionFamily(dataContMeta._Stack, dataContMeta._Prefix, dataContMeta._NormText, material, dataContMeta.IsScord, isInch);

                Mark = dataContMeta._Mark;
            }
            Variants = data._Variants;
            // The wrapper's list object is assigned, not copied, so changes to it show through
            // here.
            NominalSizes = data._NominalSize;
            // Nodes stays null for a leaf, so callers must check for null rather than for an empty
            // list.
            if (data._Nodes != null)
            {
                Nodes = new List<FastenerDataTree>();
                foreach (BRAVATEC.Wrappers.NormDataTree node in data._Nodes)
                {
                    // Passing this makes the child's Parent point here. Only the root, built with
                    // the default argument, has a null Parent.
                    Nodes.Add(new FastenerDataTree(node, this));
                }
            }
        }
    }
}
