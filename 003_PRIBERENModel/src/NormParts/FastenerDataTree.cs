/*
 * Converts a BRAVATEC.Common norm data tree into a fastener tree, node by node. Each node gets its
 * type and filter through the base class and builds a fastener family when metadata is present. It
 * then recurses into the child nodes, giving each child a back-link to its parent.
 */
using System.Collections.Generic;
using System.Linq;

using BRAVATEC.Common;

using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.NormParts
{
    public class FastenerDataTree : NormDataTree
    {
        /// <summary>
        /// The base call reads data._MetaData before the null check below runs, so with null
        /// metadata it receives default values.
        /// </summary>
        internal FastenerDataTree(BRAVATEC.Common.NormDataTree data, FastenerDataTree parent = null) : base(data._MetaData?._Type ?? default, data._MetaData?._NormFilter ?? default)
        {
            this.Parent = parent;

            var metaData = data._MetaData;

            if(metaData != null)
            {
                var mat = ConvertMaterial(metaData._Material);

                bool isInch = false;
                // Inch or metric is decided by the first nominal size alone; an empty or null list
                // leaves the family metric.
                if(data._NominalSize?.Count > 0)
                {
                    isInch = data._NominalSize.First()._UnitType == AthUnitTypes.Inch;
                }

                this.DefinitionFamily = new FastenerDefinitionFamily(metaData._Stack, metaData._Prefix, metaData._NormText, mat, metaData.IsScord, metaData.IsMultiMaterial, isInch);

                this.Mark = metaData._Mark;
            }

            // These are taken from the source by assignment even for nodes without metadata, in
            // which case Mark and DefinitionFamily stay null.
            this.Variants = data._Variants;
            this.NominalSizes = data._NominalSize;

            // A null child list in the source leaves Nodes null rather than empty, so code walking
            // the tree has to check for null.
            if(data._Nodes != null)
            {
                this.Nodes = new List<FastenerDataTree>();
                foreach(var node in data._Nodes)
                {
                    this.Nodes.Add(new FastenerDataTree(node, this));
                }
            }
        }

        public List<FastenerDataTree> Nodes { get; private set; }
        public FastenerDataTree Parent { get; private set; }

        public string Mark { get; }

        public FastenerDefinitionFamily DefinitionFamily { get; private set; }

        public DataContainerVariants Variants { get; private set; }

        public List<BRAVATEC.Common.DataContainerNominalSize> NominalSizes { get; private set; }
    }
}
