using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Fastener;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    /// <summary>
    /// This class is mostly used to hold fastener pieces (root) with the help of the command dialog. It holds the
    /// root fastener pieces, searches within the database and connect UI elements with the data.
    /// </summary>
    public class FasternerRootVM : BaseVM 
    {
        #region Fields

        protected ObservableCollection<FastenerVM> _FastenerPieces;
        /// <summary>
        /// _BackUpFastenerPieces always holds every root, while FastenerPieces holds only the roots
        /// currently shown. Search, filter, label and lookup methods all walk this backup, so roots
        /// hidden by a search or filter are still reached.
        /// </summary>
        protected readonly IList<FastenerVM> _BackUpFastenerPieces;
        private ICommand _CmdExpand;
        #endregion

        #region Constructor

        public FasternerRootVM(FastenerDataTree rootNode, UpdatePreviewAction updatePreview, FastenersMainVM mainVM) : this()
        {
            var children = rootNode?.Nodes;
            MainVM = mainVM;
            if (children?.Count > 0)
                foreach (var item in children)
                {
                    var newVM = new FastenerVM(item, null, updatePreview, mainVM);
                    RootsAdd(newVM, false);
                }
        }

        private object _itemsLock = new object();

        public FasternerRootVM() : base()
        {
            FastenerPieces = new ObservableCollection<FastenerVM>();
            // The handler enables cross-thread synchronization only for the collection that
            // FastenerPieces points to when WPF registers it. PerformSearch can swap in a new
            // instance, and that instance is matched again when the binding registers it.
            BindingOperations.CollectionRegistering += BindingOperations_CollectionRegistering;
            _BackUpFastenerPieces = new List<FastenerVM>();
        }
        private void BindingOperations_CollectionRegistering(object sender, CollectionRegisteringEventArgs e)
        {
            if (e.Collection == FastenerPieces)
            {
                // Every change made off the UI thread must lock _itemsLock, which is the same
                // object passed here, so the view and background searches don't touch the list at
                // the same time.
                BindingOperations.EnableCollectionSynchronization(FastenerPieces, _itemsLock);
            }
        }

        /// <summary>
        /// Removes the handler from the static event, which otherwise keeps this instance alive
        /// after its dialog has closed.
        /// </summary>
        internal void Release()
        {
            BindingOperations.CollectionRegistering -= BindingOperations_CollectionRegistering;
        }
        #endregion

        #region Properties

        internal FastenersMainVM MainVM { get; }
        public ObservableCollection<FastenerVM> FastenerPieces
        {
            get => _FastenerPieces;
            set
            {
                if (_FastenerPieces != value)
                {
                    _FastenerPieces = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Backup count
        /// </summary>
        public int BackupPiecesCount => _BackUpFastenerPieces.Count();

        /// <summary>
        /// The command to expand.
        /// </summary>
        public ICommand CmdExpand
        {
            get
            {
                if (_CmdExpand == null)
                {
                    // A parameter that is not a FastenerVM is ignored. The command can always run,
                    // so expanding only loads children on demand.
                    _CmdExpand = new RelayCommand(param =>
                    {
                        var node = param as FastenerVM;
                        if (node == null) return;
                        node.LoadChildren();
                    }, param => true);
                }

                return _CmdExpand;
            }
        }

        /// <summary>
        /// A flag whether a search is running
        /// </summary>
        public bool IsSearching { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the children of the node and expands and loads all of its parents up to the root.
        /// </summary>
        /// <param name="exemptedNode"></param>

        private void LoadChildrenTillRoot(FastenerVM exemptedNode)
        {
            // Norm parts are not loaded or expanded here. Every ancestor is expanded and loaded so
            // the node becomes visible.
            if (!exemptedNode.IsNormPart)
                exemptedNode.LoadChildren();

            var parent = exemptedNode.Parent;           
            while (parent != null)
            {
                parent.SetExpand(true);
                parent.LoadChildren();
                
                // next
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Clears the matching elements of a node
        /// </summary>
        /// <param name="pieceNode"></param>
        /// <param name="matchStart"></param>
        /// <param name="matchEnd"></param>
        public void SetNoMatchToAllNodes(FastenerVM pieceNode, int matchStart = -1, int matchEnd = -1)
        {
            // This is a post-order walk. The visited stack marks a node whose children are already
            // pushed, so when the same node is peeked again, its children are done and it gets
            // processed itself.
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                var node = stack.Peek();
                if (node.ChildrenCount > 0)
                {
                    // The top of visited equals the node only on the second peek. A node is
                    // therefore processed after its whole subtree.
                    if (PeekOrDefault(visited) != node)
                    {
                        visited.Push(node);
                        // Children come from BackUpChildren rather than the visible children, so
                        // nodes removed by an earlier search are reached too.
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                node.SetMatch(MatchType.NoMatch, -1, -1);
                stack.Pop();
            }
        }

        /// <summary>
        /// This function expands/collapse parent nodes.
        /// </summary>
        /// <param name="pieceNode"></param>
        /// <param name="isExpanded"></param>
        public void SetExpandToAllNodes(FastenerVM pieceNode, bool isExpanded)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                var node = stack.Peek();
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        visited.Push(node);
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                node.SetExpand(isExpanded);
                stack.Pop();
            }
        }


        /// <summary>
        /// This function is the entry point of searching and making result.
        /// It will return the count in number of items found in the nodes.
        /// It also includes adding and removing items form the hierarchy (depending on the search result).
        /// </summary>
        /// <param name="findString"></param>
        /// <returns></returns>
        public int PerformSearch(string findString, CancellationToken token)
        {
            // These references are taken before the search starts. pieces is the collection shown
            // at entry, and it is cleared and refilled in place.
            var backUp = _BackUpFastenerPieces;
            var pieces = FastenerPieces;
            try
            {
                IsSearching = true;

                // Restore up everything and return, no need to search
                if (string.IsNullOrEmpty(findString))
                {
                    // An empty or null search text restores every root into a fresh collection
                    // built from the backup, instead of refilling the shown one.
                    var allPieces = new ObservableCollection<FastenerVM>(_BackUpFastenerPieces);
                    var currPieceVM = MainVM?.CurrentFastenerVM;
                    // The root that contains the current fastener is kept out of the collapse
                    // below, so the current selection stays in view.
                    var rootVM = MainVM?.CurrentFastenerVM?.FindRootFastener();                    
                    if(currPieceVM != null)
                        MainVM.CurrentFastenerVM.SetSelection(false);
                    
                    foreach (var item in allPieces)
                    {
                        // Each subtree's visible children are rebuilt from the backup first, then
                        // its match highlighting is cleared.
                        PreOrderTraversal(item);
                        SetNoMatchToAllNodes(item);                        
                        if (rootVM == null || item !=  rootVM)
                        {
                            SetExpandToAllNodes(item, false);                            
                        }
                    }

                    if(currPieceVM != null)
                        FindFastenerVM(currPieceVM.LabelDynasty).IsSelected = true;

                    // The collection is replaced under the lock, so the synchronized view sees
                    // either the old list or the new one.
                    lock (_itemsLock)
                    {
                        FastenerPieces = allPieces;
                    }
                    
                    return 0;
                }

                lock (_itemsLock)
                {
                    pieces.Clear();
                }

                var matchCount = 0;
                foreach (var item in backUp)
                {
                    // On cancellation, the method returns 0 and leaves the shown list holding only
                    // the roots added so far.
                    if (token.IsCancellationRequested)
                        return 0;

                    item.SetMatch(MatchType.NoMatch, -1, -1);

                    // Determine if there is any match on the subtree.
                    var subcount = MatchNodes(item, findString);
                    // subcount counts only nodes inside the subtree that match by their own label.
                    // The root's own label hit is added separately below.
                    matchCount += subcount;

                    // test if the label hit
                    var start = -1;
                    if ((start = item.MatchSearchingString(item.Label)) > 0)
                    {
                        // The highlight range spans the full label, starting at the hit index.
                        item.SetMatch(MatchType.NoMatch, start, start + item.Label.Length);
                        matchCount++;
                    }

                    // Promoting to node and sub-node wouldn't hurt since this node has been selected.
                    if (subcount > 0)
                    {
                        // A subtree hit upgrades a node that matched by itself to
                        // NodeAndSubNodeMatch. Any other node becomes SubNodeMatch with no
                        // highlight.
                        if (item.Match == MatchType.NodeMatch)
                            item.SetMatch(MatchType.NodeAndSubNodeMatch, start, start + item.Label.Length);
                        else
                            item.SetMatch(MatchType.SubNodeMatch, -1, -1);
                    }

                    // Expand nodes, excludes parent-only node
                    if (item.Match != MatchType.NoMatch)
                    {
                        // MatchType is tested as bit flags. Only roots with a hit somewhere below
                        // them are expanded, and a root that only matches by itself stays
                        // collapsed.
                        if ((item.Match & (MatchType.SubNodeMatch | MatchType.NodeAndSubNodeMatch)) != 0)
                            item.SetExpand(true);
                        else
                            item.SetExpand(false);

                        lock (_itemsLock)
                        {
                            // Only roots with some match are added back to the shown list. Roots
                            // with no match stay only in the backup.
                            pieces.Add(item);
                        }
                    }
                }

                return matchCount;
            }
            finally 
            {
                IsSearching = false;
            }
        }

        /// <summary>
        /// Matches the nodes of a subtree against the search text, sets their match state and expansion
        /// and returns the number of matching nodes.
        /// </summary>
        /// <param name="backupPiece"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private int MatchNodes(FastenerVM backupPiece, string searchText)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();

            var count = 0;
            stack.Push(backupPiece);
            while (stack.Count > 0)
            {
                var node = stack.Peek();
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        visited.Push(node);
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                var start = -1;
                MatchType matchType = MatchType.NoMatch;
                // The highlight end is start plus the length of the search text. For example, a
                // hit at index 4 for "M8" marks 4 to 6.
                matchType = node.ProcessNodeMatch(searchText, out start);
                node.SetMatch(matchType, start, start + searchText.Length);
                // Only nodes that match by themselves are counted. SubNodeMatch parents add
                // nothing to the count.
                if (node.Match == MatchType.NodeMatch)
                    count++;

                // Just Expand Nodes. Non-expanded nodes are not very helpful in the UI.
                if (node.Match == MatchType.SubNodeMatch || node.Match == MatchType.NodeAndSubNodeMatch)
                    node.SetExpand(true);
                else
                    node.SetExpand(false);

                stack.Pop();
            }

            return count;
        }

        public void ApplyCriteria(FilterTypes type)
        {
            var refItems = _BackUpFastenerPieces;
            var items = _FastenerPieces;

            // The shown list is rebuilt from the backup in backup order. A root is added when its
            // filter type equals the requested type, and FilterTypes.None adds every root.
            items.Clear();
            foreach (var piece in refItems)
            {
                // Roots kept by a specific filter are collapsed, while FilterTypes.None keeps each
                // root's current expansion.
                if (type != FilterTypes.None && piece.TypeOfFilter == type)
                {
                    piece.SetExpand(false);
                    items?.Add(piece);
                }

                if (type == FilterTypes.None)
                    items?.Add(piece);
            }
        }

        internal void ApplyLabelMode(LabelMode labelMode)
        {
            // Label mode is applied through the backup, so roots hidden by a search or filter also
            // switch modes.
            foreach (var node in _BackUpFastenerPieces)
            {
                SetAllLabelOfAllNodes(node, labelMode);
            }
        }

        public FastenerVM FindFastenerVM(FastenerDefinitionFamily definition)
        {
            // Roots are searched in backup order and the first hit wins. The result is null when
            // nothing matches.
            foreach (var item in _BackUpFastenerPieces)
            {
                var found = FindDefinitionInANode(item, definition);
                if (found != null)
                    return found;
            }

            return null;
        }

        public FastenerVM FindFastenerVM(string findLabel)
        {
            foreach (var item in _BackUpFastenerPieces)
            {
                var found = FindDefinitionInANode(item, findLabel);
                if (found != null)
                    return found;
            }

            return null;
        }

        #endregion

        #region Protected Methods

        protected void RootsAdd(FastenerVM VM, bool addBackupItemOnly)
        {
            // The backup always receives the root. Passing true keeps it out of the shown list
            // until a search or filter adds it.
            _BackUpFastenerPieces.Add(VM);
            if (!addBackupItemOnly)
                _FastenerPieces.Add(VM);
        }

        #endregion

        #region tools

        /// <summary>
        /// push the item in reverse to keep the order.
        /// </summary>
        /// <param name="stack"></param>
        /// <param name="list"></param>
        private void PushReverse(Stack<FastenerVM> stack, IEnumerable<FastenerVM> list)
        {
            // The list is copied first and then reversed, so children [A, B, C] are pushed C, B, A
            // and popped in their original order A, B, C.
            foreach (var item in Enumerable.Reverse(list.ToArray()))
                stack.Push(item);
        }

        /// <summary>
        /// Return the item at top without popping.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private FastenerVM PeekOrDefault(Stack<FastenerVM> s)
        {
            // Returns null on an empty stack, so the first comparison against a node reads as not
            // visited.
            return s.Count == 0 ? null : s.Peek();
        }

        /// <summary>
        /// Standard depth first search/pre-order traversal that restores the children of the subtree from the backup.
        /// </summary>
        /// <param name="solutionRoot"></param>
        private static void PreOrderTraversal(FastenerVM solutionRoot)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();      // Data structure to store pointer to nodes
            // A null root leaves the stack empty and does nothing.
            if (solutionRoot != null) stack.Push(solutionRoot);     // Push the top root node

            // according to the stack rule functioning in LIFO
            // DFS is done by entering and exiting the data structure (stack)
            while (stack.Count() > 0)
            {
                // Traverse the top most
                var found = stack.Pop();

                // Clear the results
                found.ChildrenClear(false, true);

                //  Store all popped nodes at every iteration to UI's collection that keeps the result.
                foreach (var item in found.BackUpChildren)
                {
                    found.AddChildren(item, false);
                    //  Store all childrens on on every iteration
                    stack.Push(item);
                }
            }
        }

        public void SetAllMatchesOfAllNodes(FastenerVM pieceNode, int matchStart = -1, int matchEnd = -1)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                var node = stack.Peek();
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        visited.Push(node);
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                node.SetMatch(MatchType.NoMatch, -1, -1);

                // Next nodes
                stack.Pop();
            }
        }

        public void SetSelectionfAllNodes(FastenerVM pieceNode, bool isSelected, FastenerVM exemptedNode)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                var node = stack.Peek();
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        visited.Push(node);
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                // Every node except the exempted one gets the selection state. When there is no
                // exempted node, every node does.
                if (exemptedNode != null && node != exemptedNode)
                    node.SetSelection(isSelected);
                else if (exemptedNode == null)
                    node.SetSelection(isSelected);

                // Next nodes
                stack.Pop();
            }
        }

        public void SetAllLabelOfAllNodes(FastenerVM pieceNode, LabelMode labelMode)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                var node = stack.Peek();
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        visited.Push(node);
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                node.SetLabel(labelMode);

                // Next nodes
                stack.Pop();
            }
        }

        private FastenerVM FindDefinitionInANode(FastenerVM pieceNode, FastenerDefinitionFamily findDef)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                // get the top-most
                var node = stack.Peek();

                // Determine of the top most item has a child
                // test if the top-most item has already been visited for its children
                // if yes, no more need to traverse
                // if no, then the node hasn't been visited yet.
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        //  so add it to our visited, to keep track which nodes are visited
                        visited.Push(node);

                        // store them on stack
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                // The walk stops at the first match in post-order, so a matching descendant is
                // found before a matching ancestor.
                if (node.FastenerInfo.DefinitionFamily == findDef)
                {
                    // expand to see the found item.
                    ExpandAllParentsOfNode(node);
                    return node;
                }

                stack.Pop();
            }

            return null;
        }

        private FastenerVM FindDefinitionInANode(FastenerVM pieceNode, string findLabel)
        {
            Stack<FastenerVM> stack = new Stack<FastenerVM>();
            Stack<FastenerVM> visited = new Stack<FastenerVM>();
            stack.Push(pieceNode);

            while (stack.Count > 0)
            {
                //get the top-most
                var node = stack.Peek();

                // Determine of the top most item has a child
                // test if the top-most item has already been visited for its children
                // if yes, no more need to traverse
                // if no, then the node hasn't been visited yet.
                if (node.ChildrenCount > 0)
                {
                    if (PeekOrDefault(visited) != node)
                    {
                        //  so add it to our visited, to keep track which nodes are visited
                        visited.Push(node);

                        // store them on stack
                        PushReverse(stack, node.BackUpChildren);
                        continue;
                    }
                    else visited.Pop();
                }

                // The label must equal LabelDynasty exactly, as an ordinal string comparison, with
                // no partial match.
                if (node.LabelDynasty == findLabel)
                {
                    // expand to see the found item.
                    ExpandAllParentsOfNode(node);
                    return node;
                }

                // next
                stack.Pop();
            }

            return null;
        }

        private void ExpandAllParentsOfNode(FastenerVM node)
        {
            var parent = node.Parent;
            // The found node is expanded only when it is not a norm part. All of its ancestors up
            // to the root are always expanded so it can be seen.
            if (!node.IsNormPart)
                node.IsExpanded = true;

            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.Parent;
            }
        }

        #endregion
    }
}
