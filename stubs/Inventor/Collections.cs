// Stand-in for the Autodesk Inventor API: common bases, 1-based collections, indexed properties, attributes and property sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Inventor
{
    /// <summary>A 1-based, enumerable collection; an index may also be an item's name.</summary>
    public class ItemList<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        public ItemList() { }
        public ItemList(IEnumerable<T> items) => Items.AddRange(items);

        public int Count => Items.Count;

        public T this[object Index] => Get(Index);

        protected virtual string NameOf(T item) => null;

        T Get(object index)
        {
            if (index is string name)
            {
                foreach (var item in Items)
                    if (NameOf(item) == name)
                        return item;
                throw new ArgumentException("No item named " + name + ".");
            }
            int i = Convert.ToInt32(index);
            if (i < 1 || i > Items.Count)
                throw new ArgumentException("Index " + i + " is not in 1.." + Items.Count + ".");
            return Items[i - 1];
        }

        public IEnumerator<T> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A COM indexed property returning bool, read as p[key].</summary>
    public class IndexedBool
    {
        readonly Func<object, bool> _Get;
        internal IndexedBool(Func<object, bool> get) => _Get = get;
        public bool this[object Key] => _Get(Key);
    }

    /// <summary>A COM indexed property with two arguments returning bool, read as p[a, b].</summary>
    public class IndexedBool2
    {
        readonly Func<object, object, bool> _Get;
        internal IndexedBool2(Func<object, object, bool> get) => _Get = get;
        public bool this[object A, object B = null] => _Get(A, B);
    }

    /// <summary>Base of the objects that live in a document: they know their host and carry attribute sets.</summary>
    public class InvObject
    {
        AttributeSets _AttributeSets;

        internal InvObject(Document document) => OwnerDocument = document;

        internal Document OwnerDocument { get; set; }

        public object Application => OwnerDocument?.HostApplication;

        public virtual AttributeSets AttributeSets => _AttributeSets ??= new AttributeSets(this);
    }

    public class ObjectCollection : ItemList<object>
    {
        public void Add(object Item) => Items.Add(Item);
    }

    public class ObjectsEnumerator : ItemList<object>
    {
        public ObjectsEnumerator(IEnumerable<object> items) : base(items) { }
    }

    public class NameValueMap : IEnumerable<object>
    {
        readonly List<KeyValuePair<string, object>> _Items = new List<KeyValuePair<string, object>>();

        public IEnumerable<string> Names => _Items.Select(i => i.Key);

        public void Add(string Name, object Value) => _Items.Add(new KeyValuePair<string, object>(Name, Value));

        public object this[object Index]
            => Index is string name ? _Items.First(i => i.Key == name).Value : _Items[Convert.ToInt32(Index) - 1].Value;

        public IEnumerator<object> GetEnumerator() => _Items.Select(i => i.Value).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    #region Attributes

    public class Attribute
    {
        internal Attribute(AttributeSet parent, string name, ValueTypeEnum type, object value)
        {
            Parent = parent;
            Name = name;
            ValueType = type;
            Value = value;
        }

        public AttributeSet Parent { get; }
        public string Name { get; }
        public ValueTypeEnum ValueType { get; }
        public object Value { get; set; }

        public void Delete() => Parent.Items.Remove(this);
    }

    public class AttributeSet : ItemList<Attribute>
    {
        internal AttributeSet(AttributeSets parent, string name)
        {
            Parent = parent;
            Name = name;
            NameIsUsed = new IndexedBool(k => Items.Any(a => a.Name == (string)k));
        }

        public AttributeSets Parent { get; }
        public string Name { get; }
        public IndexedBool NameIsUsed { get; }

        protected override string NameOf(Attribute item) => item.Name;

        public Attribute Add(string AttributeName, ValueTypeEnum ValueType, object Value)
        {
            if (NameIsUsed[AttributeName])
                throw new ArgumentException("The attribute " + AttributeName + " already exists.");
            var attribute = new Attribute(this, AttributeName, ValueType, Value);
            Items.Add(attribute);
            return attribute;
        }

        public void Delete() => Parent.Items.Remove(this);
    }

    public class AttributeSets : ItemList<AttributeSet>
    {
        internal AttributeSets(InvObject parent)
        {
            Parent = parent;
            parent.OwnerDocument?.AttributeManager.Register(this);
            NameIsUsed = new IndexedBool(k => get_NameIsUsed((string)k));
        }

        public object Parent { get; }
        public IndexedBool NameIsUsed { get; }

        protected override string NameOf(AttributeSet item) => item.Name;

        public bool get_NameIsUsed(string AttributeSetName) => Items.Any(s => s.Name == AttributeSetName);

        /// <summary>
        /// CopyWithOwner is ignored here. In Inventor it decides whether the set is copied along
        /// when its owner is copied.
        /// </summary>
        public AttributeSet Add(string AttributeSetName, bool CopyWithOwner = false)
        {
            if (get_NameIsUsed(AttributeSetName))
                throw new ArgumentException("The attribute set " + AttributeSetName + " already exists.");
            var set = new AttributeSet(this, AttributeSetName);
            Items.Add(set);
            return set;
        }
    }

    public class AttributesEnumerator : ItemList<Attribute>
    {
        internal AttributesEnumerator(IEnumerable<Attribute> items) : base(items) { }
    }

    public class AttributeSetsEnumerator : ItemList<AttributeSet>
    {
        internal AttributeSetsEnumerator(IEnumerable<AttributeSet> items) : base(items) { }
    }

    /// <summary>Finds attributes on the objects of one document; names may hold * and ? wildcards.</summary>
    public class AttributeManager
    {
        readonly List<AttributeSets> _All = new List<AttributeSets>();

        internal void Register(AttributeSets sets) => _All.Add(sets);

        public AttributeSetsEnumerator FindAttributeSets(object AttributeSetName = null, object AttributeName = null, object Value = null)
            => new AttributeSetsEnumerator(_All.SelectMany(s => s).Where(s => Matches(AttributeSetName, s.Name)
                && (IsAny(AttributeName) && IsAny(Value) || s.Any(a => Matches(AttributeName, a.Name) && ValueMatches(Value, a.Value)))));

        public AttributesEnumerator FindAttributes(object AttributeSetName = null, object AttributeName = null, object Value = null)
            => new AttributesEnumerator(_All.SelectMany(s => s).Where(s => Matches(AttributeSetName, s.Name))
                .SelectMany(s => s).Where(a => Matches(AttributeName, a.Name) && ValueMatches(Value, a.Value)));

        static bool IsAny(object o) => o == null || o == Type.Missing || o is string s && s.Length == 0;

        static bool Matches(object pattern, string name)
            => IsAny(pattern) || Regex.IsMatch(name, "^" + Regex.Escape(pattern.ToString()).Replace("\\*", ".*").Replace("\\?", ".") + "$");

        static bool ValueMatches(object expected, object value) => IsAny(expected) || Equals(expected, value) || Equals(expected?.ToString(), value?.ToString());
    }

    #endregion

    #region Properties

    public class Property
    {
        internal PropertySet Parent;
        public string Name { get; set; }
        public object Value { get; set; }
        public void Delete() => Parent.Items.Remove(this);
    }

    public class PropertySet : ItemList<Property>
    {
        public PropertySet(string name) => Name = name;
        public string Name { get; }
        protected override string NameOf(Property item) => item.Name;

        public Property Add(object PropertyValue, string Name)
        {
            var p = new Property { Parent = this, Name = Name, Value = PropertyValue };
            Items.Add(p);
            return p;
        }
    }

    public class PropertySets : ItemList<PropertySet>
    {
        protected override string NameOf(PropertySet item) => item.Name;

        public PropertySet Add(string Name)
        {
            var set = new PropertySet(Name);
            Items.Add(set);
            return set;
        }

        public bool PropertySetExists(string Name, out object PropertySet)
        {
            PropertySet = Items.FirstOrDefault(s => s.Name == Name);
            return PropertySet != null;
        }
    }

    #endregion
}
