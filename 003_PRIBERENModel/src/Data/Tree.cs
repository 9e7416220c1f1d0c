/*
 * Builds a labelled tree, serializable with DataContract, in which each node holds child nodes
 * and, in the generic subclasses, up to three typed item lists. Children are found by label; Get
 * can create a missing child, and Add links its Parent. The generic levels add Add, Remove,
 * FindItem, getParent and CollectItems, which walk a node and then its descendants depth-first.
 * Parent is not serialized, so OnDeserialized hooks restore parent links and rebuild the read-only
 * wrappers after a data-contract load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Data
{
  /// <summary>
  ///   Tree base
  /// </summary>
  [DataContract(Namespace = "")]
  public class Tree
  {
    #region notifying properties
    /// <summary>
    /// Key that Get and Add use to tell children apart, compared with string ==, so a null label
    /// matches another null label.
    /// </summary>
    [DataMember]
    public string Label { get; set; }
    #endregion notifying properties

    #region static fields
    /// <summary>
    /// Nodes returns this live list, so a node added through it gets no Parent and bypasses the
    /// duplicate-label check in Add.
    /// </summary>
    [DataMember]
    private List<Tree> _Nodes = new List<Tree>();

    public ICollection<Tree> Nodes { get { return _Nodes; } }

    /// <summary>
    /// Not a DataMember; only Add and OnDeserialized set it.
    /// </summary>
    public Tree Parent { get; private set; }
    #endregion static fields

    #region constructor
    public Tree()
    {
    }
    #endregion constructor

    #region public methods
    /// <summary>
    /// Adds a Node to the collection for the given label. If another Node exists with same key nothing is added.
    /// </summary>
    /// <typeparam name="NODE"></typeparam>
    /// <param name="node">the tree to add</param>
    /// <returns>the added node</returns>
    private NODE Add<NODE>(NODE node) where NODE : Tree, new()
    {
      // When a child with the same label already exists, nothing is added and null is returned
      // instead of the node.
      if (Get<NODE>(node?.Label, createIfNotExists: false) != null)
        return default(NODE);
      _Nodes.Add(node);
      node.Parent = this;
      return node;
    }

    /// <summary>
    ///   Get the collection inside a specific label key
    /// </summary>
    /// <typeparam name="NODE"></typeparam>
    /// <param name="label">the key to find the NODE</param>
    /// <param name="createIfNotExists">if true a new node will be created</param>
    /// <returns></returns>
    protected NODE Get<NODE>(string label, bool createIfNotExists)
       where NODE : Tree, new()
    {
      // Searches direct children only and takes the first label match.
      var node = _Nodes.Find(n => n.Label == label);
      // The Find above has just failed, so the Add call cannot reject the new node as a duplicate.
      if (node == null && createIfNotExists)
      {
        // create new instance using reflexion
        var newNode = new NODE() { Label = label };
        node = Add(newNode);
      }
      // If a child with this label exists but is of another type, the cast yields null and no new
      // node is created either. Example: a plain Tree child "A" requested as Tree<string> returns
      // null.
      return node as NODE;
    }

    /// <summary>
    /// Checks direct children first. With deepSearch it then recurses, so any descendant counts.
    /// </summary>
    protected bool Contains(Tree tree, bool deepSearch)
    {
      if (Nodes.Contains(tree))
        return true;
      if (deepSearch)
        foreach (var node in Nodes)
          if (node.Contains(tree, deepSearch: true))
            return true;
      return false;
    }

    /// <summary>
    /// Each child is cleared recursively before the list itself is emptied.
    /// </summary>
    public virtual void Clear()
    {
      foreach (var node in _Nodes)
        node.Clear();
      _Nodes.Clear();
    }
    #endregion public methods

    #region serialization
    // The Tree has to be rebuilt after deserialization of one with set parents.
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      // Each deserialized node runs this for its own children, so the whole tree ends up linked.
      foreach (var node in _Nodes)
        node.Parent = this;
    }
    #endregion serialization
  }

  /// <summary>
  /// Adds a list of T items to each node.
  /// </summary>
  [DataContract(Namespace = "")]
  public class Tree<T>
   : Tree
   where T : class
  {
    #region attributes
    [DataMember]
    private List<T> _Items = new List<T>();
    #endregion attributes

    #region read only attributes
    /// <summary>
    /// Not serialized. DataContractSerializer does not run constructors, so OnDeserialized rebuilds
    /// this wrapper over the loaded list.
    /// </summary>
    private ReadOnlyCollection<T> _ItemsRO;
    #endregion read only attributes

    #region constructor
    public Tree() { _ItemsRO = new ReadOnlyCollection<T>(_Items); }
    #endregion constructor

    #region public methods
    public void Add(T item) { _Items.Add(item); }

    /// <summary>
    /// Gathers items in pre-order into one shared collection: a node's own items, then each
    /// child's. Example: root [a] with child [b] gives [a, b]. A caller can pass its own
    /// collection, which is filled and returned.
    /// </summary>
    protected ICollection<T> CollectItems(ICollection<T> data = null)
    {
      var result = (data != null) ? data : new List<T>();
      foreach (var item in _Items)
        result.Add(item);
      foreach (var node in Nodes)
        (node as Tree<T>).CollectItems(result);
      return result;
    }

    public void Remove(T item) { _Items.Remove(item); }

    public override void Clear()
    {
      base.Clear();
      _Items.Clear();
    }

    public T FindItem(Func<T, bool> comparer)
    {
      return FindItem(this, comparer);
    }

    /// <summary>
    /// Returns the first match in the node's own items before descending into children in order. A
    /// null comparer returns null at once.
    /// </summary>
    protected T FindItem(Tree<T> node, Func<T, bool> comparer)
    {
      if (comparer == null) return null;
      foreach (var item in node.Items)
        if (comparer(item)) return item;
      foreach (Tree h in node.Nodes)
      {
        var res = FindItem(h as Tree<T>, comparer);
        if (res != null) return res;
      }
      return null;
    }

    /// <summary>
    /// Returns the node whose own list holds the item, searching depth-first, or null if no node in
    /// this subtree has it.
    /// </summary>
    protected virtual Tree<T> getParent(T item)
    {
      if (_Items.Contains(item))
        return this;
      else foreach (var node in Nodes)
        {
          var res = (node as Tree<T>)?.getParent(item);
          if (res != null) return res;
        }
      return null;
    }
    #endregion public methods

    #region protected properties
    protected ReadOnlyCollection<T> Items { get { return _ItemsRO; } }
    #endregion protected properties

    #region serialization
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      _ItemsRO = new ReadOnlyCollection<T>(_Items);
    }
    #endregion serialization
  }

  /// <summary>
  /// Adds a second item list of T2. Add, Remove and FindItem are overloads chosen by the argument's
  /// static type.
  /// </summary>
  [DataContract(Namespace = "")]
  public class Tree<T, T2>
   : Tree<T>
   where T : class
   where T2 : class
  {
    #region attributes
    [DataMember]
    private List<T2> _Items2 = new List<T2>();
    #endregion attributes

    #region read only attributes
    private ReadOnlyCollection<T2> _Items2RO;
    #endregion read only attributes

    #region constructor
    public Tree() { _Items2RO = new ReadOnlyCollection<T2>(_Items2); }
    #endregion constructor

    #region public methods
    public void Add(T2 item) { _Items2.Add(item); }

    public void Remove(T2 item) { _Items2.Remove(item); }

    public override void Clear()
    {
      base.Clear();
      _Items2.Clear();
    }

    public T2 FindItem(Func<T2, bool> comparer)
    {
      return FindItem(this, comparer);
    }

    /// <summary>
    /// Same search order as the T version, over the Items2 lists.
    /// </summary>
    protected T2 FindItem(Tree<T, T2> node, Func<T2, bool> comparer)
    {
      if (comparer == null) return null;
      foreach (var item in node.Items2)
        if (comparer(item)) return item;
      foreach (Tree h in node.Nodes)
      {
        var res = FindItem(h as Tree<T, T2>, comparer);
        if (res != null) return res;
      }
      return null;
    }

    /// <summary>
    /// Finds the node that directly holds a T2 item, depth-first; null if absent.
    /// </summary>
    protected Tree<T, T2> getParent(T2 item)
    {
      if (_Items2.Contains(item))
        return this;
      else foreach (var node in Nodes)
        {
          var res = (node as Tree<T, T2>)?.getParent(item);
          if (res != null) return res;
        }
      return null;
    }

    /// <summary>
    /// Pre-order gathering of T2 items, following the same pattern as CollectItems.
    /// </summary>
    protected ICollection<T2> CollectItems2(ICollection<T2> data = null)
    {
      var result = (data != null) ? data : new List<T2>();
      foreach (var item in _Items2)
        result.Add(item);
      foreach (var node in Nodes)
        (node as Tree<T, T2>).CollectItems2(result);
      return result;
    }
    #endregion public methods

    #region protected properties
    protected ReadOnlyCollection<T2> Items2 { get { return _Items2RO; } }
    #endregion protected properties

    #region serialization
    /// <summary>
    /// Rebuilds the T2 wrapper, which the serializer does not restore.
    /// </summary>
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      _Items2RO = new ReadOnlyCollection<T2>(_Items2);
    }
    #endregion serialization
  }

  /// <summary>
  /// Adds a third item list of T3, with Add, Clear, FindItem, getParent and CollectItems3.
  /// </summary>
  [DataContract(Namespace = "")]
  public class Tree<T, T2, T3>
   : Tree<T, T2>
   where T : class
   where T2 : class
   where T3 : class
  {
    #region attributes
    [DataMember]
    private List<T3> _Items3 = new List<T3>();
    #endregion attributes

    #region read only attributes
    private ReadOnlyCollection<T3> _Items3RO;
    #endregion read only attributes

    #region constructor
    public Tree() { _Items3RO = new ReadOnlyCollection<T3>(_Items3); }
    #endregion constructor

    #region public methods
    public void Add(T3 item) { _Items3.Add(item); }

    public override void Clear()
    {
      base.Clear();
      _Items3.Clear();
    }

    public T3 FindItem(Func<T3, bool> comparer)
    {
      return FindItem(this, comparer);
    }

    /// <summary>
    /// First match in the node's own T3 items, then in children in order; a null comparer returns
    /// null.
    /// </summary>
    protected T3 FindItem(Tree<T, T2, T3> node, Func<T3, bool> comparer)
    {
      if (comparer == null) return null;
      foreach (var item in node.Items3)
        if (comparer(item)) return item;
      foreach (Tree h in node.Nodes)
      {
        var res = FindItem(h as Tree<T, T2, T3>, comparer);
        if (res != null) return res;
      }
      return null;
    }

    /// <summary>
    /// Returns the node holding the T3 item directly, or null.
    /// </summary>
    protected Tree<T, T2, T3> getParent(T3 item)
    {
      if (_Items3.Contains(item))
        return this;
      else foreach (var node in Nodes)
        {
          var res = (node as Tree<T, T2, T3>)?.getParent(item);
          if (res != null) return res;
        }
      return null;
    }
    #endregion public methods

    #region protected properties
    protected ReadOnlyCollection<T3> Items3 { get { return _Items3RO; } }

    /// <summary>
    /// Pre-order gathering of T3 items into one shared collection.
    /// </summary>
    protected ICollection<T3> CollectItems3(ICollection<T3> data = null)
    {
      var result = (data != null) ? data : new List<T3>();
      foreach (var item in _Items3)
        result.Add(item);
      foreach (var node in Nodes)
        (node as Tree<T, T2, T3>).CollectItems3(result);
      return result;
    }
    #endregion protected properties

    #region serialization
    /// <summary>
    /// Rebuilds the T3 wrapper after a data-contract load.
    /// </summary>
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
      _Items3RO = new ReadOnlyCollection<T3>(_Items3);
    }
    #endregion serialization
  }
}
