/*
 * View model for one node of a fastener tree, built from a FastenerDataTree. The constructor
 * recursively wraps every child node, passing down the parent, the preview callback and the main
 * view model. It also fills the nominal-dimension, dimension and variant lists used for selection.
 * Children is the visible list, which search filtering rebuilds from BackUpChildren; a shared
 * static dummy child marks a collapsed node. Changing the dimension, variant or material raises
 * PreviewUpdate, and a material change also recomputes the item number through
 * MainVM.ItemNumbersManager from GetCurrentDefinition. The _IsUpdatedInVM flag stops
 * SetDimensionAndLength and the SelectedNomDimension setter from triggering each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using DalreLor;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces;
using PRIBEREN.ViewModels.CommandVMs.Interfaces;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    public class FastenerVM : BaseVM, IHasDummyChild, IPropertyVM
    {
        #region Private and Protected Members
        /// <summary>
        /// Full list of child view models, kept while Children is cleared or filtered; LoadChildren
        /// and ProcessNodeMatch rebuild Children from it, and ChildrenCount reads it.
        /// </summary>
        private readonly ObservableCollection<FastenerVM> _BackUpChildren;
        private ISelectionRange _Range;
        private MatchType _Match;
        private IDimensionsVM _CurrentDimensionVM;
        private NominalDimensionVM _SelectedNomDimension;
        /// <summary>
        /// True only while SetDimensionAndLength runs, so that its own assignments to
        /// SelectedNomDimension neither call it again nor raise PreviewUpdate.
        /// </summary>
        private bool _IsUpdatedInVM;
        private VariantsVM _SelectedFastenerVariant;
        private bool _IsExpanded;
        private bool _IsSelected; // Used for ListView purpose
        /// <summary>
        /// One instance shared by every node, created with the parameterless constructor and so
        /// without FastenerInfo, MainVM or a parent; HasDummyChild and IsDummyItem recognise it by
        /// reference.
        /// </summary>
        private static readonly FastenerVM _DummyChild = new FastenerVM();
        private Material _SelectedMaterial;
        #endregion

        #region Constructors
        /// <summary>
        /// Parent, PreviewUpdate and MainVM are assigned before GetFasteners so that each child
        /// receives them. Children get the delegate held at that moment, so handlers added to this
        /// node later do not reach them.
        /// </summary>
        public FastenerVM(FastenerDataTree fastener, FastenerVM parent
            , UpdatePreviewAction previewAction, FastenersMainVM mainVM) : this()
        {
            Parent = parent;
            PreviewUpdate = previewAction;
            MainVM = mainVM;

            //Get Children fasteners
            if (fastener != null)
            {
                // When fastener is null, the empty collection created by this() stays in place and
                // no backup entries exist.
                _Children = GetFasteners(fastener);
                // The synchronization registration belongs to a collection instance, so the
                // replaced collection has to be registered again with the same lock that the add
                // and clear code takes.
                BindingOperations.EnableCollectionSynchronization(_Children, _itemsLock);
                // A separate collection holding the same child objects, so clearing Children
                // during a search leaves the full set intact.
                _BackUpChildren = new ObservableCollection<FastenerVM>(Children);
            }

            // Active FastenerInfo.
            RefreshFastener(fastener);
        }

        protected FastenerVM()
        {
            _Children = new ObservableCollection<FastenerVM>();
            BindingOperations.EnableCollectionSynchronization(_Children, _itemsLock);

            _BackUpChildren = new ObservableCollection<FastenerVM>();
        }


        /// <summary>
        /// Does nothing for null input. Otherwise it adds one NominalDimensionVM and one
        /// DimensionsVM per nominal size, then appends Undefined to NominalDimensions only, so that
        /// list has one more entry than DimensionVMsList. Selections are written to fields
        /// directly, so building the node raises neither notifications nor PreviewUpdate.
        /// </summary>
        private void RefreshFastener(FastenerDataTree fastener)
        {
            if (fastener == null) return;

            FastenerInfo = fastener;

            var variants = fastener.Variants;

            if (FastenerInfo?.DefinitionFamily == null)
                _SelectedMaterial = Material.Unknown;
            else
                _SelectedMaterial = FastenerInfo?.DefinitionFamily.DefaultMaterial;

            if (fastener.NominalSizes != null)
            {
                foreach (var nominal in fastener.NominalSizes)
                {
                    NominalDimensions.Add(new NominalDimensionVM(nominal._nominalSizeName));
                    DimensionVMsList.Add(new DimensionsVM(nominal, PreviewUpdate, MainVM));
                }

                // Appended even when NominalSizes is empty; in that case NominalDimensions is just
                // [Undefined] and Undefined becomes the selection.
                NominalDimensions.Add(NominalDimensionVM.Undefined);

                _SelectedNomDimension = NominalDimensions.FirstOrDefault();

                // SingleOrDefault throws if two DimensionsVM share a name, and gives null when
                // none matches the selected nominal.
                _CurrentDimensionVM = DimensionVMsList.SingleOrDefault(item => item.DimensionName == SelectedNomDimension?.StandardDimension);
            }

            TypeOfFilter = MapToFilterType(fastener);

            // Variants are built only when both lists are non-empty. Zip stops at the shorter
            // list, so 3 display texts with 2 internal names give 2 VariantsVM plus Undefined.
            if (variants != null && variants._DisplayTexts.Count > 0 & variants._InternalNames.Count > 0)
            {
                FastenerVariants = variants._DisplayTexts.Zip(variants._InternalNames, (x, y) => new VariantsVM(x, y)).ToList();
                FastenerVariants.Add(VariantsVM.Undefined);

                // After the Add the list always has an entry, so the first real variant, or
                // Undefined if none was built, is preselected.
                _SelectedFastenerVariant = FastenerVariants.Count > 0 ? FastenerVariants.First() : null;
            }
           
        }

        /// <summary>
        /// Any NORM_FILTER value not listed here maps to FilterTypes.None.
        /// </summary>
        private FilterTypes MapToFilterType(FastenerDataTree fastener)
        {
            switch (fastener.NormFilter)
            {
                case BRAVATEC.Wrappers.NORM_FILTER.NORM_FILTER_DIN_EN:
                    return FilterTypes.StandardNorms;

                case BRAVATEC.Wrappers.NORM_FILTER.NORM_FILTER_NONE:
                    return FilterTypes.None;

                case BRAVATEC.Wrappers.NORM_FILTER.NORM_FILTER_COMP_NATIONAL:
                    return FilterTypes.Manufacturer;

                default:
                    return FilterTypes.None;
            }
        }

        #endregion

        #region Public Members

        public event UpdatePreviewAction PreviewUpdate;

        private FastenersMainVM MainVM { get; }

        public FastenerDataTree FastenerInfo { get; set; }

        public string LabelDynasty
        {
            get { return GetFullLabel(); }
        }

        /// <summary>
        /// Walks from the nearest parent up to the root, calling PrependString once per ancestor,
        /// so the root label ends up first; "B" under "A" under "R" gives "R/A/B".
        /// </summary>
        private string GetFullLabel()
        {
            var Text = Label;
            var parent = Parent;

            while (parent != null)
            {
                // Each ancestor label is placed before the text with "/" and also inserted after
                // every line break. The result then replaces the existing text. For example, the
                // label "B" with the parent "A" gives "A/B".
                Text = PrependString(Text, parent.Label);
                parent = parent.Parent;
            }

            return Text;
        }

        /// <summary>
        /// The ancestor label also goes after every line break: "B\nC" with prefix "A" becomes
        /// "B\nAC" after the Replace and then "A/B\nAC".
        /// </summary>
        private string PrependString(string currentText, string prependingText)
        {
            currentText = currentText.Replace("\n", "\n" + prependingText);
            currentText = prependingText + "/" + currentText;

            return currentText;
        }


        /// <summary>
        /// Starts empty and changes only through SetLabel, so a node that was never labelled
        /// matches a search for any non-blank text only if IndexOf finds it in "".
        /// </summary>
        private string _Label = string.Empty;

        public string Label
        {
            get { return _Label; }
            private set
            {
                if (_Label != value)
                {
                    _Label = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }

        public string LabelPrefix
        {
            get
            {
                // Null when FastenerInfo or its DefinitionFamily is missing.
                return FastenerInfo?.DefinitionFamily?.Prefix;
            }
        }

        /// <summary>
        /// Needs FastenerInfo and its DefinitionFamily. Mark is joined to NormText with no
        /// separator, so Mark "X" and NormText "Y" give "XY".
        /// </summary>
        public string FastenerLabel
        {
            get
            {
                var labelText = FastenerInfo.DefinitionFamily.NormText;

                if (!string.IsNullOrEmpty(FastenerInfo.Mark))
                {
                    labelText = FastenerInfo.Mark + labelText; ;
                }

                return labelText;
            }
        }

        /// <summary>
        /// Reads FastenerInfo without a null check, so IsNormPart and everything that uses it need
        /// a node built from a FastenerDataTree.
        /// </summary>
        public NormDataType FastenerType
        {
            get
            {
                return FastenerInfo.NormType;
            }
        }

        /// <summary>
        /// Norm parts follow labelMode; a value outside the three cases leaves Label unchanged.
        /// Other parts always use FastenerLabel. With Both, a null prefix concatenates as empty,
        /// giving " " + FastenerLabel.
        /// </summary>
        internal void SetLabel(LabelMode labelMode)
        {
            if (IsNormPart)
                switch (labelMode)
                {
                    case LabelMode.Both:
                        Label = LabelPrefix + " " + FastenerLabel;
                        break;
                    case LabelMode.OnlyLabel:
                        Label = FastenerLabel;
                        break;
                    case LabelMode.OnlyPrefix:
                        Label = LabelPrefix;
                        break;
                }

            else
                Label = FastenerLabel;

        }

        /// <summary>
        /// The DimensionsVM whose DimensionName equals the selected nominal's StandardDimension, or
        /// null when none matches.
        /// </summary>
        public IDimensionsVM CurrentDimensionVM
        {
            get { return _CurrentDimensionVM; }
            private set
            {
                if (_CurrentDimensionVM != value)
                {
                    _CurrentDimensionVM = value;
                    NotifyPropertyChanged("CurrentDimensionVM");
                }
            }
        }

        /// <summary>
        /// Also counts the trailing Undefined entry, so it is true whenever NominalSizes was
        /// non-null.
        /// </summary>
        public bool IsNomDimensionAvailable
        {
            get
            {
                return NominalDimensions.Count > 0;
            }
        }
        public NominalDimensionVM SelectedNomDimension
        {
            get
            {
                return _SelectedNomDimension;
            }
            set
            {
                // Assigning the current value again returns here, which is how the nested
                // assignment inside SetDimensionAndLength ends without further work.
                if (SelectedNomDimension != value)
                {
                    _SelectedNomDimension = value;

                    // Read before CurrentDimensionVM is replaced, so the length chosen under the
                    // old dimension can be carried over to the new one.
                    var stdlenght = CurrentDimensionVM?.SelectedStdLength;

                    CurrentDimensionVM = DimensionVMsList.SingleOrDefault(item => item.DimensionName == _SelectedNomDimension?.StandardDimension);

                    if (CurrentDimensionVM != null)
                    {
                        if (!_IsUpdatedInVM)
                        {
                            // SetDimensionAndLength assigns the same nominal again, which returns
                            // early in this setter, and then fits the old length to the new
                            // dimension's lengths; PreviewUpdate fires only for changes from
                            // outside that method.
                            SetDimensionAndLength(CurrentDimensionVM, stdlenght);
                            PreviewUpdate?.Invoke(true);
                        }
                    }

                    NotifyPropertyChanged("SelectedNomDimension");
                }
            }
        }

        /// <summary>
        /// With a dimension found in DimensionVMsList, it selects that nominal and keeps stdLength
        /// if the new dimension offers it. Otherwise it takes the nearest numeric length. With an
        /// unknown or null dimension, it instead selects the first dimension in list order whose
        /// lengths contain stdLength. A null stdLength that is not in the list leaves the length as
        /// it is.
        /// </summary>
        internal void SetDimensionAndLength(IDimensionsVM dimensionsVM, Millimeter stdLength)
        {
            // Raised before the nested SelectedNomDimension assignments, which check it to skip
            // recursion and the preview.
            _IsUpdatedInVM = true;

            if (dimensionsVM != null && DimensionVMsList.Any(item => item.DimensionName == dimensionsVM.DimensionName))
            {
                SelectedNomDimension = NominalDimensions.SingleOrDefault(item => item.StandardDimension == dimensionsVM.DimensionName);

                // CurrentDimensionVM here is the one the setter chose on the line above, not the
                // dimensionsVM argument.
                if (CurrentDimensionVM.StandardLengths.Count > 0)
                {
                    if (CurrentDimensionVM.StandardLengths.Contains(stdLength))
                    {
                        CurrentDimensionVM.SelectedStdLength = stdLength;
                    }
                    else
                    {
                        if (stdLength != null)
                        {
                            if (CurrentDimensionVM?.StandardLengths.Count > 0)
                            {
                                var differentlenList = CurrentDimensionVM.StandardLengths.ToList();
                                // The list is copied, so removing the Different placeholder leaves
                                // the view model's own lengths untouched while keeping the
                                // placeholder out of the nearest-value choice.
                                differentlenList.Remove(Millimeter.Different);

                                // Keeps the length with the smallest distance. With lengths 10, 12
                                // and 16 and stdLength 13, the distances are 3, 1 and 3, giving
                                // 12. Because the comparison is strict, a tie goes to the later
                                // entry: for 14, it gives 16 over 12.
                                var nearstValue = differentlenList.Aggregate((x, y) => Math.Abs(x.Value - stdLength.Value) < Math.Abs(y.Value - stdLength.Value) ? x : y);
                                CurrentDimensionVM.SelectedStdLength = nearstValue;
                            }
                        }
                    }
                }
            }
            else
            {
                if (stdLength != null)
                {
                    if (DimensionVMsList.Any(item => item.StandardLengths.Count > 0))
                    {
                        var firstNormLength = DimensionVMsList.FirstOrDefault(item => item.StandardLengths.Contains(stdLength));

                        if (firstNormLength != null)
                        {
                            SelectedNomDimension = NominalDimensions.SingleOrDefault(item => item.StandardDimension == firstNormLength.DimensionName);
                            // Relies on the setter call just above having switched
                            // CurrentDimensionVM to firstNormLength's dimension.
                            CurrentDimensionVM.SelectedStdLength = stdLength;
                        }
                    }
                }
            }

            _IsUpdatedInVM = false;

        }

        /// <summary>
        /// False whenever RefreshFastener skipped building variants, because the list then stays
        /// empty.
        /// </summary>
        public bool IsVariantsAvailable
        {
            get
            {
                return FastenerVariants.Count > 0;
            }
        }
        public VariantsVM SelectedFastenerVariant
        {
            get
            {
                return _SelectedFastenerVariant;
            }
            set
            {
                if (_SelectedFastenerVariant != value)
                {
                    _SelectedFastenerVariant = value;

                    // Clearing the selection to null updates bindings but does not request a
                    // preview.
                    if (_SelectedFastenerVariant != null)
                    {
                        PreviewUpdate?.Invoke(true);
                    }

                    NotifyPropertyChanged("SelectedFastenerVariant");
                }
            }
        }

        /// <summary>
        /// Gives the selected variant's internal name only if a list entry has the same name,
        /// otherwise an empty string; SingleOrDefault throws if two entries share that internal
        /// name.
        /// </summary>
        private string VariantInternalName
        {
            get
            {
                var variant = FastenerVariants.SingleOrDefault(variants => variants.InternalName == SelectedFastenerVariant?.InternalName);

                if (variant == null) return string.Empty;

                return variant.InternalName;
            }
        }

        public FastenerVM Parent { get; }

        /// <summary>
        /// Field initializers run before constructor bodies, so the lock exists when the
        /// parameterless constructor registers _Children with it.
        /// </summary>
        private readonly Object _itemsLock = new Object();

        /// <summary>
        /// Replaced in the parameterless constructor, which every constructor runs.
        /// </summary>
        private ObservableCollection<FastenerVM> _Children = new ObservableCollection<FastenerVM>();

        public ObservableCollection<FastenerVM> Children
        {
            get
            {
                return _Children;
            }
        }

        public ObservableCollection<FastenerVM> BackUpChildren
        {
            get
            {
                return _BackUpChildren;
            }
        }

        /// <summary>
        /// Counts the backup list, so a node whose visible children are filtered or replaced by the
        /// dummy still reports its real number of children.
        /// </summary>
        public int ChildrenCount
        {
            get
            {
                return _BackUpChildren.Count;
            }
        }


        /// <summary>
        /// Builds the whole subtree at once: each child's constructor calls this again for its own
        /// nodes. A node with null Nodes gets an empty collection.
        /// </summary>
        private ObservableCollection<FastenerVM> GetFasteners(FastenerDataTree fastener)
        {
            if (fastener.Nodes == null)
                return new ObservableCollection<FastenerVM>();

            ObservableCollection<FastenerVM> Children = new ObservableCollection<FastenerVM>();

            foreach (FastenerDataTree f in fastener.Nodes)
            {
                Children.Add(new FastenerVM(f, this, PreviewUpdate, MainVM));
            }

            return Children;
        }

        public bool IsNormPart => FastenerType == NormDataType.Norm;

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public void SetSelection(bool value)
        {
            // Set selected to select in listView
            IsSelected = value;
        }

        /// <summary>
        /// True only when the one visible child is the shared dummy instance.
        /// </summary>
        public bool HasDummyChild
        {
            get
            {
                if (Children != null && _Children.Count == 1 && _Children[0] == _DummyChild)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsDummyItem => ReferenceEquals(this, _DummyChild);

        /// <summary>
        /// Clears the visible list under the lock and may add the dummy, which norm parts never
        /// get. The backup is cleared outside the lock. Exceptions are logged and not rethrown.
        /// </summary>
        internal void ChildrenClear(bool ClearBackUp = true, bool AddDummyChild = true)
        {
            try
            {
                lock (_itemsLock)
                {
                    _Children.Clear();

                    if (AddDummyChild && !IsNormPart)
                        Children.Add(_DummyChild);
                }
                
                if (ClearBackUp)
                    _BackUpChildren.Clear();
            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }

        }

        /// <summary>
        /// Restores every backed-up child to the visible list with AddBackUp false, so the backup
        /// gets no duplicates. With an empty backup, Children is left empty without a dummy.
        /// Returns the resulting visible count.
        /// </summary>
        internal int LoadChildren()
        {
            //Child Replacement
            ChildrenClear(false, false);

            if (_BackUpChildren.Count() > 0)
                foreach (var child in _BackUpChildren)
                {
                    AddChildren(child, false);
                }


            return _Children.Count;
        }

        public void AddChildren(FastenerVM child, bool AddBackUp = true)
        {
            try
            {
                // Removes the placeholder so the first real child does not appear next to it.
                if (this.HasDummyChild)
                {
                    lock (_itemsLock)
                        _Children.Clear();
                }

                lock (_itemsLock)
                    _Children.Add(child);

                // Callers that rebuild the visible list from the backup pass false; the default
                // records new children in both lists.
                if (AddBackUp)
                    _BackUpChildren.Add(child);

            }
            catch (Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        #endregion

        #region IFindVM Members
        public ISelectionRange Range
        {
            get { return _Range; }
            // Stores a clone, so later changes to the caller's object do not alter it. A range
            // with the same start, end and background is ignored and raises no notification.
            private set
            {
                if (_Range != null && value != null)
                {
                    if (_Range.Start == value.Start && _Range.End == value.End && _Range.SelectionBackground == value.SelectionBackground && _Range.SelectionBackground == value.SelectionBackground)
                    {
                        return; //Same Selectionbackground so because cause MatchedString issue
                    }

                    _Range = (ISelectionRange)value.Clone();
                    NotifyPropertyChanged("Range");
                }
                if (_Range == null && value != null || _Range != null && value == null)
                {
                    _Range = (ISelectionRange)value.Clone();
                    NotifyPropertyChanged("Range");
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
                    NotifyPropertyChanged("Match");
                }
            }
        }

        /// <summary>
        /// The default -1 bounds store a range with no matched text. The given match is returned so
        /// callers can use it directly.
        /// </summary>
        internal MatchType SetMatch(MatchType match, int matchStart = -1, int matchEnd = -1)
        {
            Match = match;
            Range = new SelectionRange(matchStart, matchEnd);
            return match;
        }

        #endregion

        #region Material and ItemNumber
        public Material SelectedMaterial
        {
            get
            {
                return _SelectedMaterial;
            }
            // On a change, the preview request comes first, then the notification, then the item
            // number is recomputed for the new material.
            set
            {
                if (_SelectedMaterial != value)
                {
                    _SelectedMaterial = value;
                    PreviewUpdate?.Invoke(true);
                    NotifyPropertyChanged("SelectedMaterial");
                    UpdateItemnumber();
                }
            }
        }

        /// <summary>
        /// Non-norm parts give a null definition, and invalid definitions also leave ItemNumber
        /// empty.
        /// </summary>
        private void UpdateItemnumber()
        {
            var fastenerDef = GetCurrentDefinition();

            if (fastenerDef != null && fastenerDef.Valid)
            {
                var itemNumberValue = MainVM.ItemNumbersManager.GetItemNumberValue(fastenerDef);
                this.ItemNumber = new PieceItemNumber(itemNumberValue);
            }
            else
            {
                ItemNumber = PieceItemNumber.Empty;
            }
        }

        private PieceItemNumber _ItemNumber = PieceItemNumber.Empty;

        public PieceItemNumber ItemNumber
        {
            get { return _ItemNumber; }
            set
            {
                if (ItemNumber != value)
                {
                    _ItemNumber = value;
                    NotifyPropertyChanged("ItemNumber");
                    NotifyPropertyChanged("IsItemNumberValid");
                }
            }
        }

        /// <summary>
        /// The number counts as valid when it has no value, when the manager does not know it, or
        /// when it equals the value the manager gives for the current definition.
        /// </summary>
        public bool IsItemNumberValid
        {
            get
            {
                if (!_ItemNumber.HasValue)
                    return true; // default binding value is emtpy and image should not displayed because of noerror validation.
           
                if (!this.MainVM.ItemNumbersManager.Has(_ItemNumber))
                    return true;

                return MainVM.ItemNumbersManager.GetItemNumberValue(GetCurrentDefinition()) == _ItemNumber.Value;
            }
        }

        private ICommand _CmdGetItemNumber;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand CmdGetItemNumber
        {
            get
            {
                if (_CmdGetItemNumber == null)
                {
                    _CmdGetItemNumber = new RelayCommand((o) => { ReadItemNumberFromERP(); });
                }
                return _CmdGetItemNumber;
            }
        }

        private void ReadItemNumberFromERP()
        {
        }

        /// <summary>
        /// IsItemNumberAvailable is computed and none of the selection setters announce it, so
        /// callers must call this after changing variant, material, dimension or length for
        /// bindings to refresh.
        /// </summary>
        public void UpdateItemNumberVisibility()
        {
            NotifyPropertyChanged("IsItemNumberAvailable");
        }

        public bool IsItemNumberAvailable => IsNormPart && !AnyDiffProp;

        /// <summary>
        /// True when the variant, material, nominal dimension, length or clamp size is set to its
        /// placeholder value (Undefined, Multi or Different); null selections do not count.
        /// </summary>
        public bool AnyDiffProp => HasForDiffProp();

        private bool HasForDiffProp()
        {
            if (SelectedFastenerVariant != null && SelectedFastenerVariant == VariantsVM.Undefined)
                return true;

            if (SelectedMaterial != null && SelectedMaterial == Material.Multi)
                return true;

            if (SelectedNomDimension != null && SelectedNomDimension == NominalDimensionVM.Undefined)
                return true;

            if (CurrentDimensionVM != null)
            {
                if (CurrentDimensionVM.SelectedStdLength != null && CurrentDimensionVM.SelectedStdLength == Millimeter.Different)
                    return true;

                if (CurrentDimensionVM.ClampSize != null && CurrentDimensionVM.ClampSize == Millimeter.Different)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Null for non-norm parts. Missing dimension or variant names become "" and missing
        /// lengths become Millimeter.Null. The current _ItemNumber is passed along with the
        /// selections.
        /// </summary>
        public FastenerDefinition GetCurrentDefinition()
        {
            if (IsNormPart)
            {
                var clampLength = CurrentDimensionVM?.ClampSize ?? Millimeter.Null;
                var stdLength = CurrentDimensionVM?.SelectedStdLength ?? Millimeter.Null;

                return FastenerDefinition.Create(FastenerInfo?.DefinitionFamily,
                                                 SelectedNomDimension?.StandardDimension ?? "",
                                                 VariantInternalName ?? "",
                                                  stdLength ?? Millimeter.Null,
                                                  clampLength ?? Millimeter.Null,
                                                  SelectedMaterial,
                                                  _ItemNumber);
            }
            else
                return null;
        }


        #endregion

        #region Find and Add VM Logic

        /// <summary>
        /// Gives -1 for blank input, otherwise the case-insensitive position in this node's own
        /// Label, not the full path; "abc" in "xABC" gives 1.
        /// </summary>
        public int MatchSearchingString(string stringToFind)
        {
            if (string.IsNullOrWhiteSpace(stringToFind))
                return (-1);

            return Label.IndexOf(stringToFind, StringComparison.InvariantCultureIgnoreCase);
        }

        public FilterTypes TypeOfFilter { get; private set; }

        internal void SetExpand(bool isExpanded)
        {
            IsExpanded = isExpanded;
        }

        /// <summary>
        /// Reads child.Match instead of recursing, so children must already carry their results
        /// before their parent is processed. The result is returned without being stored in Match.
        /// Matched children are re-added to the visible list; if none match, the dummy placed by
        /// ChildrenClear stays for non-norm parts.
        /// </summary>
        internal MatchType ProcessNodeMatch(string searchString, out int matchStart)
        {
            matchStart = -1;

            //Method will set match and expands before adding to observable collection
            MatchType result = MatchType.NoMatch;

            //Match AND GET MatchStart index
            if ((matchStart = MatchSearchingString(searchString)) >= 0)
            {
                result = MatchType.NodeMatch;
            }

            ChildrenClear(false, true);        //Clear all as we add match
            if (ChildrenCount > 0)
            {
                MatchType childMatch = MatchType.NoMatch;
                foreach (var child in BackUpChildren)
                {
                    if (child.Match != MatchType.NoMatch)
                    {
                        // If child doesn't match, but has matching descendents, then expand the child
                        if (child.Match == MatchType.SubNodeMatch || child.Match == MatchType.NodeAndSubNodeMatch)
                        {
                            // Children matched only through descendants are expanded to show those
                            // descendants; children that match themselves are collapsed.
                            child.SetExpand(true);
                        }
                        else
                            child.SetExpand(false);

                        // Keeps the highest child match by enum order; afterwards only whether it
                        // differs from NoMatch matters.
                        if (childMatch < child.Match)
                        { childMatch = child.Match; }

                        AddChildren(child, false); //Add to observable collection since its matched
                    }
                }

                // If no match for parent but child has match - SubnodeMatch
                if (result == MatchType.NoMatch && childMatch != MatchType.NoMatch)
                {
                    result = MatchType.SubNodeMatch;
                }

                // If match for the Node and matched child - NodeAndSubNodeMatch
                if (result == MatchType.NodeMatch && childMatch != MatchType.NoMatch)
                {
                    result = MatchType.NodeAndSubNodeMatch;
                }
            }

            return result;
        }

        /// <summary>
        /// Gives this node when it has no parent, otherwise the last ancestor reached by following
        /// Parent.
        /// </summary>
        public FastenerVM FindRootFastener()
        {
            var pnt = Parent;
            if (pnt == null) return this;

            FastenerVM lastParent = null;

            // Traverse up through parents until there are no parents
            while (pnt != null)
            {
                lastParent = pnt;
                pnt = pnt.Parent;
            }

            return lastParent;
        }

        /// <summary>
        /// Expands this node and then every ancestor, skipping norm parts, which have no children
        /// to show.
        /// </summary>
        public void ExpandTillRoot()
        {
            if (!IsNormPart)
                IsExpanded = true;

            // Traverse up through parents until there are no parents
            if (Parent != null)
            {
                Parent.ExpandTillRoot();
            }
        }

        /// <summary>
        /// Walks only the visible Children, so children hidden by filtering keep their IsSelected
        /// value.
        /// </summary>
        public void DeSelectTillEnd()
        {
            IsSelected = false;

            foreach (var item in Children)
            {
                item.DeSelectTillEnd();
            }
        }
        #endregion

        #region NominalDimension

        /// <summary>
        /// Filled in RefreshFastener alongside NominalDimensions; lookups match by DimensionName,
        /// not by position, because NominalDimensions has the extra Undefined entry.
        /// </summary>
        public List<DimensionsVM> DimensionVMsList { get; set; } = new List<DimensionsVM>();

        public List<NominalDimensionVM> NominalDimensions { get; } = new List<NominalDimensionVM>();

        #endregion

        #region Fastener Variant

        /// <summary>
        /// Empty unless RefreshFastener built variants, in which case it ends with
        /// VariantsVM.Undefined.
        /// </summary>
        public List<VariantsVM> FastenerVariants { get; private set; } = new List<VariantsVM>();

        #endregion

    }
}
