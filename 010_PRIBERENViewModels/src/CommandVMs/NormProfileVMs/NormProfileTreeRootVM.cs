/*
 * Keeps the roots of the norm profile tree in two lists: _BackupNormProfiles holds every root
 * added, while NormProfiles holds the roots the view shows. PerformSearch and ApplyCriteria
 * rebuild NormProfiles from the backup list. Each node likewise has BackUpChildren as its full set
 * and Children as its shown set. Most tree walks share one iterative post-order loop over
 * BackUpChildren, so a node is handled only after its descendants. NormProfiles is registered with
 * WPF for cross-thread access under _ItemsLock, and the static-event handler stays attached until
 * Release is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.NormProfileVMs
{
    public class NormProfileTreeRootVM : BaseVM
    {
        /// <summary>
        /// Full list of roots that searches and filters rebuild NormProfiles from; entries are only
        /// ever added, through RootsAdd.
        /// </summary>
        private readonly IList<NormProfileTreeVM> _BackupNormProfiles  = new List<NormProfileTreeVM>();
        /// <summary>
        /// Lock handed to WPF through EnableCollectionSynchronization; PerformSearch takes it for
        /// every change it makes to the shown roots.
        /// </summary>
        private readonly object _ItemsLock = new object();
        private ObservableCollection<NormProfileTreeVM> _NormProfiles = new ObservableCollection<NormProfileTreeVM>();

        /// <summary>
        /// Wraps each top-level node of dataTree with no parent and adds it to both lists; the
        /// parameterless constructor runs first, so the handler is attached before any root is
        /// added.
        /// </summary>
        public NormProfileTreeRootVM(ProfileDataTree dataTree, NormBarVM normBarVM) :
            this()
        {
            MainVM = normBarVM;

            foreach (ProfileDataTree treeNode in dataTree.Nodes)
            {
                RootsAdd(new NormProfileTreeVM(treeNode, null, normBarVM), false);
            }
        }

        public NormProfileTreeRootVM()
        {
            NormProfiles = new ObservableCollection<NormProfileTreeVM>();
            BindingOperations.CollectionRegistering += BindingOperations_CollectionRegistering;

            _BackupNormProfiles = new List<NormProfileTreeVM>();
        }

        void BindingOperations_CollectionRegistering(object sender, CollectionRegisteringEventArgs e)
        {

            // The check uses the current NormProfiles, so a collection swapped in later, as the
            // empty-search branch of PerformSearch does, gets synchronization when WPF registers
            // it.
            if (e.Collection == NormProfiles)
            {
                BindingOperations.EnableCollectionSynchronization(NormProfiles,_ItemsLock);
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

        /// <summary>
        /// Asks only the shown roots and returns the first non-null answer; roots hidden by a
        /// search or filter are skipped, unlike FindNormProfileVM, which walks the backup list.
        /// </summary>
        public NormProfileTreeVM FindDefinitionFamily(NormProfileDefinitionKey key)
        {
            foreach (NormProfileTreeVM root in NormProfiles)
            {
                NormProfileTreeVM result = root.FindDefinitionFamily(key);
                if (result != null)
                    return result;
            }
            return null;
        }

        internal NormBarVM MainVM { get; }

        public ObservableCollection<NormProfileTreeVM> NormProfiles
        {
            get { return _NormProfiles; }
            set
            {
                // Notifies only when a different collection instance is assigned.
                if (_NormProfiles != value)
                {
                    _NormProfiles = value;
                    NotifyPropertyChanged("NormProfiles");
                }
            }
        }

        public int BackupProfilesCount => _BackupNormProfiles.Count;

        /// <summary>
        /// True only while PerformSearch runs; the finally block resets it, also on cancellation.
        /// </summary>
        public bool IsSearching { get; private set; }

        /// <summary>
        /// Loads the node's own children unless it is a norm part, then walks up the Parent chain,
        /// expanding and loading every ancestor.
        /// </summary>
        private void LoadChildrenTillRoot(NormProfileTreeVM exemptedNode)
        {
            if (!exemptedNode.IsNormPart)
                exemptedNode.LoadChildren();

            for (NormProfileTreeVM currentNode = exemptedNode.Parent; currentNode != null; currentNode = currentNode.Parent)
            {
                currentNode.SetExpand(true);
                currentNode.LoadChildren();
            }
        } 


        /// <summary>
        /// Clears the match state of profileNode and every node below it in post-order. A node with
        /// children is seen twice: first it goes onto PreOrder and its children are pushed above
        /// it; when it is on top again it equals PreOrder's top, is popped from there and handled.
        /// For R with children A and B the handling order is A, B, R.
        /// </summary>
        public void SetNoMatchToAllNodes(NormProfileTreeVM profileNode, int matchStart = -1, int matchEnd = -1)
        {
            Stack<NormProfileTreeVM> stack = new Stack<NormProfileTreeVM>();
            Stack<NormProfileTreeVM> PreOrder = new Stack<NormProfileTreeVM>();
            stack.Push(profileNode);

            while (stack.Count > 0)
            {
                NormProfileTreeVM cur = stack.Peek();
                if (cur.ChildrenCount > 0)
                {
                    // PeekOrDefault gives null on an empty stack, so the first visit to any node
                    // with children takes this branch.
                    if (PeekOrDefault(PreOrder) != cur)
                    {
                        PreOrder.Push(cur);
                        PushReverse(stack, cur.BackUpChildren);
                        continue;
                    }
                    else
                    {
                        PreOrder.Pop();
                    }
                }

                cur.SetMatch(MatchType.NoMatch, -1, -1);
                stack.Pop();
            }
        }

        /// <summary>
        /// Sets every node of the subtree, profileNode included, to the given expansion state, with
        /// the same post-order walk.
        /// </summary>
        public void SetExpandToAllNodes(NormProfileTreeVM profileNode, bool isExpanded)
        {
            Stack<NormProfileTreeVM> stack = new Stack<NormProfileTreeVM>();
            Stack<NormProfileTreeVM> PreOrder = new Stack<NormProfileTreeVM>();
            stack.Push(profileNode);

            while (stack.Count > 0)
            {
                NormProfileTreeVM cur = stack.Peek();
                if (cur.ChildrenCount > 0)
                {
                    if (PeekOrDefault(PreOrder) != cur)
                    {
                        PreOrder.Push(cur);
                        PushReverse(stack, cur.BackUpChildren);
                        continue;
                    }
                    else
                    {
                        PreOrder.Pop();
                    }
                }

                cur.SetExpand(isExpanded);
                stack.Pop();
            }
        }

        /// <summary>
        /// Shows only roots with a match for findString and returns the match count; a null or
        /// empty string restores all roots and returns 0. The token is checked once per root, so
        /// cancellation returns 0 with NormProfiles holding only the roots added so far.
        /// </summary>
        public int PerformSearch(string findString, CancellationToken token)
        {
            // Captured once, so the loop works on the collection shown when the search began even
            // if NormProfiles is reassigned meanwhile.
            IList<NormProfileTreeVM> _localBackupNormProfiles = _BackupNormProfiles;
            ObservableCollection<NormProfileTreeVM> _localNormProfiles = NormProfiles;

            try
            {
                IsSearching = true;
                int totalMatchCounter = 0;
                if (string.IsNullOrEmpty(findString))
                {
                    // This simple tries to add back the _BackUpNormProfiles
                    ObservableCollection<NormProfileTreeVM> newSelects = new ObservableCollection<NormProfileTreeVM>(_BackupNormProfiles);
                    // The selection and its root are remembered so that root stays expanded and
                    // the same node, found again by LabelDynasty, can be reselected.
                    NormProfileTreeVM lastSelctedTree = MainVM?.SelectedNormProfileVM;
                    NormProfileTreeVM selectedTreeRoot = MainVM?.SelectedNormProfileVM?.FindNormProfileRoot();

                    if (lastSelctedTree != null)
                        MainVM.SelectedNormProfileVM.IsSelected = false;
                    foreach (NormProfileTreeVM root in newSelects)
                    {
                        // Rebuilds each node's shown Children from BackUpChildren, undoing earlier
                        // filtering, before match flags are cleared.
                        PreOrderTraversal(root);
                        SetNoMatchToAllNodes(root);
                        if (selectedTreeRoot == null || root != selectedTreeRoot)
                            SetExpandToAllNodes(root, false);
                    }

                    if (lastSelctedTree != null)
                        FindNormProfileVM(lastSelctedTree.LabelDynasty).IsSelected = true;

                    lock (_ItemsLock)
                    {
                        // A new collection replaces the old one, swapped under the lock WPF uses
                        // when reading it.
                        NormProfiles = newSelects;
                    }

                    return 0;
                }

                lock (_ItemsLock)
                {
                    _localNormProfiles.Clear();
                }
                
                foreach (NormProfileTreeVM backupProfile in _localBackupNormProfiles)
                {
                    if (token.IsCancellationRequested)
                    {
                        return 0;
                    }

                    backupProfile.SetMatch(MatchType.NoMatch, -1, -1);
                    // Walks the whole subtree, the root included, and returns how many nodes ended
                    // up plain NodeMatch.
                    int matchCount = MatchNodes(backupProfile, findString);
                    totalMatchCounter += matchCount;
                    int matchIndex = -1;
                    // The root's label is then tested separately; a hit marks it NodeMatch over
                    // the label's length and adds one to the total.
                    if ((matchIndex = backupProfile.MatchSearchingString(backupProfile.Label)) > 0)
                    {
                        backupProfile.SetMatch(MatchType.NodeMatch, matchIndex, matchIndex +
                                               backupProfile.Label.Length);
                        totalMatchCounter++;
                    }

                    // A subtree with matches turns the root into NodeAndSubNodeMatch if it matched
                    // itself, otherwise into SubNodeMatch with no highlight range.
                    if (matchCount > 0)
                    {
                        if (backupProfile.Match == MatchType.NodeMatch)
                            backupProfile.SetMatch(MatchType.NodeAndSubNodeMatch, matchIndex,
                                matchIndex + backupProfile.Label.Length);
                        else
                            backupProfile.SetMatch(MatchType.SubNodeMatch, -1, -1);
                        
                    }
                    
                    if (backupProfile.Match != MatchType.NoMatch)
                    {
                        // MatchType is tested as bit flags: roots whose match involves sub nodes
                        // are expanded to show the hits, roots matching only themselves are
                        // collapsed.
                        if ((backupProfile.Match & (MatchType.SubNodeMatch | MatchType.NodeAndSubNodeMatch)) > 0)
                            backupProfile.SetExpand(true);
                        else
                            backupProfile.SetExpand(false);
                        lock (_ItemsLock)
                        {
                            _localNormProfiles.Add(backupProfile);
                        }
                    }



                }

                return totalMatchCounter;
            }
            finally
            {
                IsSearching = false;
            }

        }

        /// <summary>
        /// Sets a match state on every node of the subtree and returns how many are exactly
        /// NodeMatch; NodeAndSubNodeMatch nodes are not counted. In post-order, children already
        /// carry their new state when ProcessNodeMatch runs on their parent.
        /// </summary>
        private int MatchNodes(NormProfileTreeVM backupProfile, string searchText)
        {
            Stack<NormProfileTreeVM> stack = new Stack<NormProfileTreeVM>();
            Stack<NormProfileTreeVM> PreOrder = new Stack<NormProfileTreeVM>();
            int totalMatchCounter = 0;

            stack.Push(backupProfile);

            while (stack.Count > 0)
            {
                NormProfileTreeVM cur = stack.Peek();
                if (cur.ChildrenCount > 0)
                {
                    if (PeekOrDefault(PreOrder) != cur)
                    {
                        PreOrder.Push(cur);
                        PushReverse(stack, cur.BackUpChildren);
                        continue;
                    }
                    else
                    {
                        PreOrder.Pop();
                    }
                }


                int matchIndex = -1;
                MatchType match = MatchType.NoMatch;
              
                match = cur.ProcessNodeMatch(searchText, out matchIndex);


                // The highlight spans the search text from the reported index; index 3 with text
                // "abc" gives 3 to 6.
                cur.SetMatch(match, matchIndex, matchIndex + searchText.Length);

                if (cur.Match == MatchType.NodeMatch)
                {
                    totalMatchCounter++;
                }

                // Nodes with matching descendants are expanded so the hits show; all others,
                // matched or not, are collapsed.
                if (cur.Match == MatchType.SubNodeMatch || cur.Match == MatchType.NodeAndSubNodeMatch)
                {
                    cur.SetExpand(true);
                }
                else
                {
                    cur.SetExpand(false);
                }

                stack.Pop();
            }

            return totalMatchCounter;
            
        }

        /// <summary>
        /// Keeps a backup root only if some node below it passes the filter; the root itself is
        /// never tested.
        /// </summary>
        public void ApplyCriteria(HashSet<BRAVATEC.Wrappers.NORM_FILTER> filter, bool withObsoleteDefinitions)
        {
            _NormProfiles.Clear();

            foreach (NormProfileTreeVM normProfile in _BackupNormProfiles)
            {
                if (FilterNormProfiles(normProfile, filter, withObsoleteDefinitions))
                {
                    _NormProfiles.Add(normProfile);
                }
            }
        }

        /// <summary>
        /// Recursively refills each node's Children from BackUpChildren and returns whether
        /// anything below it was kept. A child stays if it passes the filter or if any of its
        /// descendants does, so intermediate nodes remain as the path to a match. Example: R holds
        /// G, whose NormFilter is not in the set, and G holds D, whose is; D stays under G, the
        /// call for G returns true, so G stays under R and R is shown. A node without
        /// BackUpChildren returns false.
        /// </summary>
        private bool FilterNormProfiles(NormProfileTreeVM normProfileTreeVM,
            HashSet<BRAVATEC.Wrappers.NORM_FILTER> filter,
            bool withObsoleteDefinitions)
        {

            normProfileTreeVM.Children.Clear();
            bool hasFilteredChildren = false;
            foreach (var child in normProfileTreeVM.BackUpChildren)
            {
                // A null or empty filter keeps every child, obsolete or not.
                if (filter == null || filter.Count == 0)
                {
                    normProfileTreeVM.Children.Add(child);
                    hasFilteredChildren = true;
                }
                else
                {
                    if (filter.Contains(child.NormFilter))
                    {
                        // Obsolete definitions pass only when withObsoleteDefinitions is set; kept
                        // children start collapsed.
                        if (withObsoleteDefinitions || !child.DataItem.DefinitionFamily.IsObsolete)
                        {
                            child.SetExpand(false);
                            normProfileTreeVM.Children.Add(child);
                            hasFilteredChildren = true;
                        }
                    }
                }

                // Recursion runs for every child, kept or not, so its Children are rebuilt either
                // way; the Contains check stops a child that passed both tests from being added
                // twice.
                if (FilterNormProfiles(child, filter, withObsoleteDefinitions))
                {
                    if (!normProfileTreeVM.Children.Contains(child))
                    {
                        normProfileTreeVM.Children.Add(child);
                    }

                    hasFilteredChildren = true;
                }
            }
            return hasFilteredChildren;
        }

        /// <summary>
        /// Searches every root, shown or hidden, for the first post-order node whose LabelDynasty
        /// equals findLabel, expanding its ancestors on a hit; null when none matches.
        /// </summary>
        public NormProfileTreeVM FindNormProfileVM(string findLabel)
        {
            foreach (NormProfileTreeVM root in _BackupNormProfiles)
            {
                NormProfileTreeVM result = FindDefinitionInANode(root, findLabel);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// addBackupItemOnly keeps the root out of the shown list until a search or filter rebuilds
        /// it from the backup.
        /// </summary>
        protected void RootsAdd(NormProfileTreeVM VM, bool addBackupItemOnly)
        {
            _BackupNormProfiles.Add(VM);
            if (!addBackupItemOnly)
                NormProfiles.Add(VM);
        }


        /// <summary>
        /// Reversing an array copy leaves the first child on top, so children are handled in their
        /// original order.
        /// </summary>
        private void PushReverse(Stack<NormProfileTreeVM> stack, IEnumerable<NormProfileTreeVM> list)
        {
            foreach (var plat in Enumerable.Reverse(list.ToArray()))
            {
                stack.Push(plat);
            }
        }

        private NormProfileTreeVM PeekOrDefault(Stack<NormProfileTreeVM> s)
        {
            if (s.Count != 0)
                return s.Peek();
            return null;
        }

        /// <summary>
        /// Each popped node has its shown Children cleared and refilled from BackUpChildren, and
        /// each child is pushed for the same treatment, so the whole subtree shows its full child
        /// set again.
        /// </summary>
        private static void PreOrderTraversal(NormProfileTreeVM solutionRoot)
        {
            var stack = new Stack<NormProfileTreeVM>();
            if (solutionRoot != null) stack.Push(solutionRoot);

            while (stack.Count() > 0)
            {
                NormProfileTreeVM node = stack.Pop();

                node.ChildrenClear(false, true);

                foreach (var child in node.BackUpChildren)
                {
                    node.AddChildren(child, false);
                    stack.Push(child);
                }

            }
        }

        /// <summary>
        /// Returns the first post-order node whose DefinitionFamily equals findDef, after expanding
        /// its ancestors; the walk ends at the hit.
        /// </summary>
        private NormProfileTreeVM FindDefinitionInANode(NormProfileTreeVM profileNode, NormProfileDefinitionFamily findDef)
        {
            Stack<NormProfileTreeVM> stack = new Stack<NormProfileTreeVM>();
            Stack<NormProfileTreeVM> PreOrder = new Stack<NormProfileTreeVM>();
            stack.Push(profileNode);

            while (stack.Count > 0)
            {
                NormProfileTreeVM cur = stack.Peek();
                if (cur.ChildrenCount > 0)
                {
                    if (PeekOrDefault(PreOrder) != cur)
                    {
                        PreOrder.Push(cur);
                        PushReverse(stack, cur.BackUpChildren);
                        continue;
                    }
                    else
                    {
                        PreOrder.Pop();
                    }
                }

                if (cur.DataItem.DefinitionFamily == findDef)
                {
                    ExpandAllParentsOfNode(cur);
                    return cur;
                }

                stack.Pop();
            }

            return null;
        }
        /// <summary>
        /// Same walk as the DefinitionFamily overload, comparing LabelDynasty with findLabel.
        /// </summary>
        private NormProfileTreeVM FindDefinitionInANode(NormProfileTreeVM profileNode, string findLabel)
        {
            Stack<NormProfileTreeVM> stack = new Stack<NormProfileTreeVM>();
            Stack<NormProfileTreeVM> PreOrder = new Stack<NormProfileTreeVM>();
            stack.Push(profileNode);

            while (stack.Count > 0)
            {
                NormProfileTreeVM cur = stack.Peek();
                if (cur.ChildrenCount > 0)
                {
                    if (PeekOrDefault(PreOrder) != cur)
                    {
                        PreOrder.Push(cur);
                        PushReverse(stack, cur.BackUpChildren);
                        continue;
                    }
                    else
                    {
                        PreOrder.Pop();
                    }
                }

                if (cur.LabelDynasty == findLabel)
                {
                    ExpandAllParentsOfNode(cur);
                    return cur;
                }

                stack.Pop();
            }

            return null;
        }

        /// <summary>
        /// Expands the node itself unless it is a norm part, then every ancestor up to its root.
        /// </summary>
        private void ExpandAllParentsOfNode(NormProfileTreeVM node)
        {
            NormProfileTreeVM cur = node.Parent;

            if (!node.IsNormPart)
                node.IsExpanded = true;

            for (; cur != null; cur = cur.Parent)
            {
                cur.IsExpanded = true;
            }
        }

        private ICommand _CmdExpand;
        /// <summary>
        /// Created on first access; a parameter that is not a NormProfileTreeVM is ignored,
        /// otherwise the node loads its children. The command can always execute.
        /// </summary>
        public ICommand CmdExpand
        {
            get
            {
                if (_CmdExpand == null)
                {
                    _CmdExpand = new RelayCommand((param) =>
                    {
                        NormProfileTreeVM o = param as NormProfileTreeVM;
                        if (o == null)
                            return;
                        o.LoadChildren();
                    },
                    (param) => true);
                }
                return _CmdExpand;
            }
        }
    }
}
