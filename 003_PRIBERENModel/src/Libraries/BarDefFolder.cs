/*
 * Folder node in a tree that holds bar part definitions and bar definitions. It exposes the base
 * tree's two item lists and its child nodes under typed names, and narrows lookups and parents to
 * this folder type. Get replaces an empty label with a default folder name that SetNewFolderName
 * can change for the whole process. The KnownType attributes let data contract serialization
 * restore the listed part definition subclasses.
 */
namespace PRIBEREN.Model.Libraries
{
    using PRIBEREN.Model.Data;
    using PRIBEREN.Model.Definitions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    [KnownType(typeof(MainPartDefinition))]
    [KnownType(typeof(PanelConnectorPartDefinition))]
    [KnownType(typeof(ExtenderPartDefinition))]
    [KnownType(typeof(IsolatorPartDefinition))]
    [DataContract(Namespace = "")]
    public class BarDefFolder : Tree<BarPartDefinition, BarDefinition>
    {
        /// <summary>
        /// Static, so every folder shares one default name, and a change affects all later Get
        /// calls.
        /// </summary>
        private static string _NewFolderStr = "New folder";

        public static void SetNewFolderName(string newFolderName)
        {
            _NewFolderStr = newFolderName;
        }

        public ReadOnlyCollection<BarPartDefinition> Parts => Items;

        public ReadOnlyCollection<BarDefinition> Bars => Items2;

        /// <summary>
        /// Builds a new list on each call, so adding to or removing from the result does not change
        /// the tree. It is null when Nodes is null.
        /// </summary>
        public ICollection<BarDefFolder> Folders => Nodes?.Cast<BarDefFolder>().ToList();

        /// <summary>
        /// Hides the base Parent. It yields null when the parent is missing or is not a
        /// BarDefFolder.
        /// </summary>
        public new BarDefFolder Parent => base.Parent as BarDefFolder;

        internal BarDefFolder Get(string label, bool CreateIfNotExists = false)
        {
            // Only the empty string is replaced. A null label passes through unchanged.
            if (label == "")
            {
                label = _NewFolderStr;
            }
            return Get<BarDefFolder>(label, CreateIfNotExists);
        }

        internal bool Remove(BarDefFolder barDefFolder)
        {
            return Nodes.Remove(barDefFolder);
        }

        internal ICollection<BarPartDefinition> CollectParts()
        {
            return CollectItems(null);
        }

        internal ICollection<BarDefinition> CollectBars()
        {
            return CollectItems2(null);
        }

        internal BarDefFolder GetParent(BarPartDefinition part)
        {
            return getParent(part) as BarDefFolder;
        }

        internal BarDefFolder GetParent(BarDefinition bar)
        {
            return getParent(bar) as BarDefFolder;
        }

        public new bool Contains(BarDefFolder subFolder, bool deepSearch)
        {
            return base.Contains(subFolder, deepSearch);
        }
    }
}
