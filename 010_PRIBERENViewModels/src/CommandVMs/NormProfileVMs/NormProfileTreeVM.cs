/*
 * Builds a view-model tree for norm profiles by recursing through a ProfileDataTree in the
 * constructor, so each node creates its own child nodes. Each node keeps every child in
 * BackUpChildren and shows a filtered subset in Children, which the search methods rebuild from
 * that backup. On a Norm node, changing the variant, nominal dimension or radius builds a
 * NormProfileDefinition and hands it to the NormBarVM shared by the whole tree. ProcessNodeMatch
 * reads the Match value already stored on each child, so children must have SetMatch called before
 * their parent is processed. A single static placeholder child marks cleared non-Norm nodes as
 * still expandable.
 */
using BRAVATEC.Wrappers;
using DalreLor;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.Interfaces;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace PRIBEREN.ViewModels.CommandVMs.NormProfileVMs
{
    public class NormProfileTreeVM : BaseVM, IHasDummyChild
    {
        private ISelectionRange _Range;
        private MatchType _Match;
        /// <summary>
        /// One placeholder instance is shared by every tree and is recognised by reference in
        /// HasDummyChild and FindDefinitionFamily. It is built with the private constructor, so its
        /// DataItem is null.
        /// </summary>
        private static readonly NormProfileTreeVM _DummyChild = new NormProfileTreeVM();

        /// <summary>
        /// Static, so one selected item is shared by every NormProfileTreeVM instance, not one per
        /// tree.
        /// </summary>
        private static object _selectedItem = null;

        private readonly NormBarVM _NormBarVM;
        private NormProfileVariant _SelectedVariant;
        private NormProfileDimension _SelectedNomDimension;
        /// <summary>
        /// UpdateRadius writes this field directly, which skips the NormBarVM notification that the
        /// Radius setter sends.
        /// </summary>
        internal Millimeter _Radius;

        private bool _IsSelected;
        private bool _IsExpanded;

        public ObservableCollection<NormProfileTreeVM> Children { get; set; } = new ObservableCollection<NormProfileTreeVM>();
        public string Label { get; } = string.Empty;
        public List<NormProfileDimension> NominalDimensions { get; } = new List<NormProfileDimension>();

        /// <summary>
        /// The private constructor runs first and creates empty collections. When the data has
        /// child nodes, those collections are replaced further down.
        /// </summary>
        public NormProfileTreeVM(ProfileDataTree profileDataTree, NormProfileTreeVM parent, NormBarVM normBarVM) : this()
        {
            _NormBarVM = normBarVM;
            DataItem = profileDataTree;
            
            // Norm labels are Prefix plus NormText, NormProduct labels are Mark plus NormText, and
            // any other type uses NormText alone.
            if(DataItem.NormType == NormDataType.Norm)
            {
                Label = DataItem.DefinitionFamily.Prefix + DataItem.DefinitionFamily.NormText;
            }
            else if(DataItem.NormType == NormDataType.NormProduct)
            {
                Label = DataItem.DefinitionFamily.Mark + DataItem.DefinitionFamily.NormText;
            }
            else 
            {
                Label = DataItem.DefinitionFamily.NormText;
            }
            
            
            IsNormPart = DataItem.NormType == NormDataType.Norm;
            Parent = parent;
            if (profileDataTree != null)
            {
                // The child view-models are built recursively with this node as parent, so the
                // whole subtree exists once the root constructor returns. BackUpChildren starts
                // with the same instances as Children.
                Children = new ObservableCollection<NormProfileTreeVM>(LoadChildProfiles(profileDataTree, normBarVM));
                BindingOperations.EnableCollectionSynchronization(Children, _itemsLock);
                BackUpChildren = new ObservableCollection<NormProfileTreeVM>(Children);
            }

            // Undefined is appended as the last choice. The first real variant is selected through
            // the field, so no change notification or NormBarVM call happens during construction.
            if (DataItem.Variants?.Count > 0)
            {
                Variants = DataItem.Variants.ToList();
                Variants.Add(NormProfileVariant.Undefined);
                _SelectedVariant = Variants.First();
            }

            // When sizes exist, Undefined is appended after them. When there are none, the list
            // stays empty and FirstOrDefault leaves the selection null.
            if (profileDataTree.NominalSizes?.Count > 0)
            {
                NominalDimensions = profileDataTree.NominalSizes.ToList();
                NominalDimensions.Add(NormProfileDimension.Undefined);
            }
            _SelectedNomDimension = NominalDimensions?.FirstOrDefault();

            NormFilter = profileDataTree.NormFilter;
        }

        /// <summary>
        /// Field initializers run before either constructor body, so the lock object already exists
        /// when EnableCollectionSynchronization receives it.
        /// </summary>
        private object _itemsLock = new object();
        private NormProfileTreeVM()
        {
            Children = new ObservableCollection<NormProfileTreeVM>();
            BindingOperations.EnableCollectionSynchronization(Children, _itemsLock);
            BackUpChildren = new ObservableCollection<NormProfileTreeVM>();
        }

        internal ProfileDataTree DataItem { get; }
        public NormProfileTreeVM Parent { get; }

        internal ObservableCollection<NormProfileTreeVM> BackUpChildren { get; }

        /// <summary>
        /// Counts the backup list, so the value reflects every child even while a search filter
        /// hides some of them.
        /// </summary>
        internal int ChildrenCount
        {
            get
            {
                return BackUpChildren.Count;
            }
        }

        private NormBarVM MainVM
        {
            get { return _NormBarVM; }
        }

        public List<NormProfileVariant> Variants { get; }
        public NormProfileVariant SelectedVariant
        {
            get => _SelectedVariant;
            set
            {
                if (_SelectedVariant != value)
                {
                    _SelectedVariant = value;
                    // Passes false as the second argument, while the SelectedNomDimension setter
                    // uses the default.
                    _NormBarVM.OnSelectedProfileChanged(GetSelectedProfileDefinition(), false);
                    NotifyPropertyChanged(nameof(SelectedVariant));
                }
            }
        }

        /// <summary>
        /// Because Undefined is appended whenever any size exists, this is false only when the data
        /// supplied no nominal sizes.
        /// </summary>
        public bool IsNomDimensionAvailable
        {
            get { return NominalDimensions.Count > 0; }
        }

        public NormProfileDimension SelectedNomDimension
        {
            get => _SelectedNomDimension;
            set
            {
                if (_SelectedNomDimension != value)
                {
                    _SelectedNomDimension = value;
                    // The ternary reads as (HasRadius ?? false) ? RadiusMax : null. UpdateRadius
                    // turns a null into RadiusMax anyway while a dimension is selected. It runs
                    // before OnSelectedProfileChanged so the definition sent out carries the new
                    // radius.
                    UpdateRadius(_SelectedNomDimension?.HasRadius ?? false ? _SelectedNomDimension.RadiusMax : null);
                    _NormBarVM.OnSelectedProfileChanged(GetSelectedProfileDefinition());
                    NotifyPropertyChanged(nameof(SelectedNomDimension));
                }
            }
        }

        /// <summary>
        /// Rebuilds the radius choices for the current dimension, stores the radius in the field
        /// and raises notifications for RadiusValues, Radius and RadiusLabel. It does not inform
        /// the NormBarVM of the new profile, so callers do that themselves.
        /// </summary>
        internal void UpdateRadius(Millimeter radius)
        {
            if (_SelectedNomDimension == null)
            {
                RadiusValues = null;
            }
            else
            {
                RadiusValues = CreateRadiusValues(_SelectedNomDimension.RadiusMin, _SelectedNomDimension.RadiusMax);
            }
            NotifyPropertyChanged(nameof(RadiusValues));
            _Radius = radius ?? _SelectedNomDimension?.RadiusMax;
            NotifyPropertyChanged(nameof(Radius));
            NotifyPropertyChanged(nameof(RadiusLabel));
            MainVM.RefreshItemVisibility(); 
        }

        /// <summary>
        /// Lists every value from min to max in 0.1 steps, then a final Different entry. For
        /// example, min 1.0 and max 1.3 give "1.0", "1.1", "1.2", "1.3", Different. Rounding each
        /// step to one decimal keeps repeated additions from drifting past max, and the invariant
        /// culture fixes the decimal separator. Returns null when min is greater than max.
        /// </summary>
        private List<Tuple<string, Millimeter>> CreateRadiusValues(Millimeter radiusMin, Millimeter radiusMax)
        {
            if (radiusMin <= radiusMax)
            {
                Millimeter minSteps = radiusMin;
                List<Tuple<string, Millimeter>> returnValue = new List<Tuple<string, Millimeter>>();

                while (minSteps <= radiusMax)
                {
                    returnValue.Add(Tuple.Create(minSteps.Value.ToString("0.0", CultureInfo.InvariantCulture), minSteps));
                    minSteps = new Millimeter(Math.Round(minSteps.Value + 0.1, 1));
                }
                returnValue.Add(Tuple.Create(Text.Different, Millimeter.Different));
                return returnValue;
            }
            return null;
        }

        public List<Tuple<string, Millimeter>> RadiusValues { get; internal set; }
        public Millimeter Radius
        {
            get => _Radius;
            set
            {
                if (_Radius != value)
                {
                    _Radius = value;
                    _NormBarVM.OnSelectedProfileChanged(GetSelectedProfileDefinition(), false);
                    NotifyPropertyChanged(nameof(Radius));
                }
            }
        }

        public string RadiusLabel
        {
            // The text comes from the selected nominal dimension's RadiusLabel extension.
            get => SelectedNomDimension.RadiusLabel();
        }

        public NORM_FILTER NormFilter { get; }

        public static object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    // Called only when the stored reference actually changes.
                    OnSelectedProfileChanged();
                }
            }
        }

        public static void OnSelectedProfileChanged()
        {
            return;
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }

        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    NotifyPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        /// <summary>
        /// Only Norm nodes produce a definition. Other node types, or a node with no selected
        /// dimension, yield null. Selecting Undefined still yields a definition, because Undefined
        /// is a non-null object.
        /// </summary>
        internal NormProfileDefinition GetSelectedProfileDefinition()
        {
            var definition = DataItem?.NormType == NormDataType.Norm ? DataItem?.DefinitionFamily : null;
            if (definition == null)
            {
                return null;
            }
            if (SelectedNomDimension == null)
            {
                return null;
            }
            else
            {
                return new NormProfileDefinition(definition, SelectedNomDimension.Label, SelectedVariant?.InternalName, Radius);
            }
        }

        /// <summary>
        /// A node with null Nodes gets an empty list. Each child's constructor calls this again for
        /// its own nodes.
        /// </summary>
        private List<NormProfileTreeVM> LoadChildProfiles(ProfileDataTree treeNode, NormBarVM normBarVM)
        {
            if (treeNode.Nodes == null)
            {
                return new List<NormProfileTreeVM>();
            }
            List<NormProfileTreeVM> children = new List<NormProfileTreeVM>();
            foreach (ProfileDataTree child in treeNode.Nodes)
            {
                children.Add(new NormProfileTreeVM(child, this, normBarVM));
            }
            return children;
        }

        internal NormProfileTreeVM FindDefinitionFamily(NormProfileDefinitionKey key)
        {
            return FindDefinitionFamily(this, key);
        }

        /// <summary>
        /// A depth-first search over the visible Children, so nodes hidden by a search filter
        /// cannot be found. Only nodes with no visible children are compared by Stack, and the
        /// first hit in child order wins. A node whose only child is the placeholder is not treated
        /// as a leaf, and recursing into the placeholder returns null.
        /// </summary>
        private NormProfileTreeVM FindDefinitionFamily(NormProfileTreeVM tree, NormProfileDefinitionKey key)
        {
            if (key == null)
            {
                return null;
            }

            if (tree == _DummyChild)
            {
                return null;
            }
            if (tree.Children == null || tree.Children.Count == 0)
            {
                if (tree.DataItem.DefinitionFamily.Stack == key.Stack)
                {
                    return tree;
                }
            }

            foreach (NormProfileTreeVM child in tree.Children)
            {
                NormProfileTreeVM found = FindDefinitionFamily(child,key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public string LabelDynasty
        {
            get
            {
                return GetFullLabel();
            }
        }

        /// <summary>
        /// Walks up the parents and prepends each label. For example, root "A", child "B" and node
        /// "C" give "A/B/C".
        /// </summary>
        private string GetFullLabel()
        {
            string returnString = Label;
            NormProfileTreeVM parent = Parent;
            while (parent != null)
            {
                returnString = PrependString(returnString,parent.Label);
                parent = parent.Parent;
            }
            return returnString;
        }

        private string PrependString (string currentText, string prependingText)
        {
            // The parent label is also inserted after every line break. For example, "x\ny" under
            // parent "P" becomes "P/x\nPy".
            currentText = currentText.Replace("\n","\n"+prependingText);
            currentText = prependingText + "/" + currentText;
            return currentText;
        }
        public bool HasDummyChild
        {
            get
            {
                // True only when the single visible child is the shared placeholder.
                if(Children != null && Children.Count == 1 && Children[0] == _DummyChild)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Norm nodes never receive the placeholder. The visible list is cleared under the lock
        /// used for collection synchronization, while the backup list is cleared outside it. Any
        /// exception is logged and not rethrown.
        /// </summary>
        internal void ChildrenClear(bool ClearBackUp = true, bool AddDummyChild = true)
        {
            try
            {
                lock(_itemsLock)
                {
                    Children.Clear();
                    if (AddDummyChild && IsNormPart == false)
                    {
                        Children.Add(_DummyChild);
                    }
                }  
                if (ClearBackUp)
                {
                    BackUpChildren.Clear();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }

        }

        /// <summary>
        /// Restores the visible list from the backup without adding the placeholder. Passing false
        /// to AddChildren keeps the backup list from gaining duplicates. Returns the number of
        /// children now visible.
        /// </summary>
        internal int LoadChildren()
        {
            ChildrenClear(false,false);

            if(BackUpChildren.Count() > 0)
            {
                foreach (NormProfileTreeVM child in BackUpChildren)
                {
                    AddChildren(child, false);
                }
            }
            return Children.Count;
        }

        public void AddChildren(NormProfileTreeVM child, bool AddBackUp = true)
        {
            try
            {
                #region Remove Dummy Child
                // Removes the placeholder before a real child is added, so the two never sit side
                // by side.
                if (HasDummyChild)
                {
                    lock (_itemsLock)
                    {
                        Children.Clear();
                    }
                }
                #endregion
                lock(_itemsLock)
                {
                    Children.Add(child);
                }
                
                if (AddBackUp)
                {
                    BackUpChildren.Add(child);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        public bool IsNormPart { get; }

        public ISelectionRange Range
        {
            get { return _Range; }
            private set
            {
                // Start, End and SelectionBackground are compared. An equal range changes nothing;
                // a different one is stored as a clone, so later changes to the passed object do
                // not reach this node.
                if (_Range != null && value != null)
                {
                    {
                        if (_Range.Start == value.Start && 
                            _Range.End == value.End && 
                            _Range.SelectionBackground == value.SelectionBackground && 
                            _Range.SelectionBackground == value.SelectionBackground)
                        {
                            return;
                        }
                        _Range = (ISelectionRange)value.Clone();
                        NotifyPropertyChanged(nameof(Range));
                    }
                }
                if ((_Range == null && value != null) || (_Range != null && value == null))
                {
                    _Range = (ISelectionRange)value.Clone();
                    NotifyPropertyChanged(nameof(Range));
                }
            }
        }

        public MatchType Match
        {
            get { return _Match; }
            private set
            {
                if (_Match != value)
                {
                    _Match = value;
                    NotifyPropertyChanged(nameof(Match));
                }
            }
        }

        /// <summary>
        /// Without positions, the stored range is built from -1 and -1. The match value passed in
        /// is returned unchanged.
        /// </summary>
        internal MatchType SetMatch(MatchType match, int matchStart = -1, int matchEnd = -1)
        {           
            Match = match;
            Range = new SelectionRange(matchStart, matchEnd);
            return match;
        }

        internal void SetExpand(bool isExpanded)
        {
            IsExpanded = isExpanded;
        }

        /// <summary>
        /// matchStart is the index of the search text in this node's own Label, or -1. The visible
        /// children are cleared, with the placeholder added for non-Norm nodes, and only backup
        /// children whose Match is not NoMatch are re-added. Children matching through their
        /// descendants are expanded and the rest are collapsed. For example, an own match plus a
        /// matching child gives NodeAndSubNodeMatch; a matching child alone gives SubNodeMatch.
        /// </summary>
        internal MatchType ProcessNodeMatch(string searchString, out int matchStart)
        {
            matchStart = -1;
            MatchType returnType = MatchType.NoMatch;
            if ((matchStart = MatchSearchingString(searchString)) >= 0)
            {
                returnType = MatchType.NodeMatch;
            }
            ChildrenClear(false,true);
            if (ChildrenCount > 0)
            {
                MatchType childReturnType = MatchType.NoMatch;
                foreach (var child in BackUpChildren)
                {
                    if (child.Match != MatchType.NoMatch)
                    {
                        if (child.Match == MatchType.SubNodeMatch || child.Match == MatchType.NodeAndSubNodeMatch)
                        {
                            child.SetExpand(true);
                        }
                        else
                        {
                            child.SetExpand(false);
                        }

                        // Keeps the highest child Match by the enum's underlying value, so the
                        // result depends on the order in which MatchType declares its members.
                        if ((childReturnType < child.Match))
                        {
                            childReturnType = child.Match;
                        }
                        AddChildren(child, false);
                    }
                }
                if (returnType == MatchType.NoMatch && childReturnType != MatchType.NoMatch)
                {
                    returnType = MatchType.SubNodeMatch;
                }
                if (returnType == MatchType.NodeMatch && childReturnType != MatchType.NoMatch)
                {
                    returnType = MatchType.NodeAndSubNodeMatch;
                }
            }
            return returnType;
        }
        public int MatchSearchingString(string stringToFind)
        {
            // A blank or whitespace search matches nothing. Otherwise the search is
            // case-insensitive and looks only at this node's Label, not the full path.
            if (string.IsNullOrWhiteSpace(stringToFind))
            {
                return -1;
            }
            return Label.IndexOf(stringToFind, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the topmost ancestor, or the node itself when it has no parent.
        /// </summary>
        public NormProfileTreeVM FindNormProfileRoot()
        {
            var parent = this.Parent;
            if (parent == null)
            {
                return this;
            }
            NormProfileTreeVM grandParent = null;

            while (parent != null)
            {
                grandParent = parent;
                parent = parent.Parent;
            }

            return grandParent;
        }

        public void ExpandTillRoot()
        {
            // Norm nodes are never expanded themselves, but every ancestor up to the root is.
            if (IsNormPart == false)
            {
                this.IsExpanded = true;    
            }
            if (Parent != null)
            {
                Parent.ExpandTillRoot();
            }
            return;
        }

        /// <summary>
        /// Recurses over visible Children only, so children hidden by a filter keep their selection
        /// state.
        /// </summary>
        public void DeSelectTillEnd()
        {
            this.IsSelected = false;
            foreach (var child in Children)
            {
                child.DeSelectTillEnd();
            }
        }
    }
}
