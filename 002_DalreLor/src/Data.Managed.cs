/*
 * Keeps program data in a tree of DNode objects: a leaf holds one value, and a directory holds
 * named children in insertion order, looked up by key ignoring case. Data turns keys (strings,
 * DataKey, nested enumerables, other values as invariant text) into path lists. It converts
 * wrapper objects into plain stored copies (Store) and back (Read), and writes the tree to and
 * from XML elements named "i", with a "k" key attribute and a "t" type code. DataItem and DataKey
 * reach their node or part list through their native pointer via Module1, and ReleaseNative frees
 * that pointer with Module1.dfm. ColorValue copies a native colour record so colours can be stored
 * and written as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DalreLor
{
    /// <summary>
    /// A node of the data tree behind DataItem, DtaFilePointer and the settings: a leaf holds a
    /// value, a directory holds named children in the order they were set.
    /// </summary>
    internal sealed class DNode
    {
        public string Name;
        public object Value;
        /// <summary>
        /// Null for a leaf and non-null for a directory; each entry keeps its key next to the child
        /// node, so renaming must update both.
        /// </summary>
        public List<KeyValuePair<string, DNode>> Children;

        public bool IsDir => Children != null;

        /// <summary>
        /// An empty directory with no value; Load and Export use it as an empty library or block.
        /// </summary>
        public static DNode Dir() => new DNode { Children = new List<KeyValuePair<string, DNode>>() };

        /// <summary>
        /// Returns the first entry whose key matches ignoring case, so of two keys differing only
        /// in case only the first is ever found; a leaf or a missing key gives null.
        /// </summary>
        public DNode Child(string key)
        {
            if (Children == null)
                return null;
            foreach (var c in Children)
                if (string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase))
                    return c.Value;
            return null;
        }

        /// <summary>
        /// An empty path returns this node itself, which is why DataItem.get(null) gives the item's
        /// own node.
        /// </summary>
        public DNode Find(IList<string> path)
        {
            DNode n = this;
            foreach (var k in path)
            {
                n = n.Child(k);
                if (n == null)
                    return null;
            }
            return n;
        }

        /// <summary>The node at path, made with its directories where missing.</summary>
        public DNode Make(IList<string> path)
        {
            DNode n = this;
            foreach (var k in path)
            {
                // A leaf met on the path becomes a directory and loses its value; e.g.
                // Make(["a","b"]) where "a" holds 5 turns "a" into a directory holding an empty
                // "b", and the 5 is gone.
                if (n.Children == null)
                {
                    n.Children = new List<KeyValuePair<string, DNode>>();
                    n.Value = null;
                }
                var c = n.Child(k);
                // New children go to the end, keeping creation order, and take the key as given as
                // their Name.
                if (c == null)
                    n.Children.Add(new KeyValuePair<string, DNode>(k, c = new DNode { Name = k }));
                n = c;
            }
            return n;
        }

        public bool Remove(IList<string> path)
        {
            // An empty path is refused, so a node can never remove itself.
            if (path.Count == 0)
                return false;
            var parent = Find(path.Take(path.Count - 1).ToList());
            if (parent?.Children == null)
                return false;
            // Removes every child matching the last key ignoring case; false when the parent is
            // missing, is a leaf, or has no such child.
            return parent.Children.RemoveAll(c => string.Equals(c.Key, path[path.Count - 1], StringComparison.OrdinalIgnoreCase)) > 0;
        }

        public DNode Clone()
        {
            // Children are copied recursively and values through CloneValue; any other value
            // object, such as a ColorValue or string, is shared by reference.
            var n = new DNode { Name = Name, Value = Data.CloneValue(Value) };
            if (Children != null)
            {
                n.Children = new List<KeyValuePair<string, DNode>>();
                foreach (var c in Children)
                    n.Children.Add(new KeyValuePair<string, DNode>(c.Key, c.Value.Clone()));
            }
            return n;
        }

        /// <summary>Takes over the content of other (for assignment through a pointer).</summary>
        public void Assign(DNode other)
        {
            // Cloning first means this node shares nothing with other afterwards, and assigning
            // from its own ancestor still reads a finished copy before Children is replaced; Name
            // stays unchanged.
            var c = other.Clone();
            Value = c.Value;
            Children = c.Children;
        }
    }

    /// <summary>Conversion between the wrapper objects and the values kept in the data tree.</summary>
    internal static class Data
    {
        /// <summary>
        /// A null key gives an empty list, which addresses the node the lookup starts from.
        /// </summary>
        public static List<string> Path(object key)
        {
            var r = new List<string>();
            Add(r, key);
            return r;
        }

        private static void Add(List<string> r, object key)
        {
            if (key == null)
                return;
            // Strings are tested before IEnumerable because a string is enumerable; otherwise "ab"
            // would become the two parts "a" and "b". Other values become invariant text, e.g. 3
            // gives "3" and 1.5 gives "1.5".
            if (key is string s)
                r.Add(s);
            else if (key is DataKey k)
                r.AddRange(k.Parts);
            else if (key is IEnumerable e)
                foreach (var o in e)
                    Add(r, o);
            else
                r.Add(Convert.ToString(key, CultureInfo.InvariantCulture));
        }

        /// <summary>The value as kept in the tree: wrappers become plain copies.</summary>
        public static object Store(object val)
        {
            // Wrapper collections become plain arrays of fresh Vertex or Point3d copies
            // (Vertex2Array to Vertex[][], Vertex3Array to Vertex[][][]); Matrix3d becomes its
            // value array and Ename becomes {PartLow, PartHigh}. Enums become int and bool becomes
            // 1 or 0, both kinds Encode can write; other arrays get a shallow clone.
            switch (val)
            {
                case null: return null;
                case Point3d p: return new Point3d(p);
                case Vector3d v: return new Vector3d(v);
                case Vertex vx: return new Vertex(vx);
                case VertexArray vl: return vl.Items.Select(v => new Vertex(v)).ToArray();
                case Vertex2Array vll: return Enumerable.Range(0, vll.len()).Select(i => (Vertex[])Store(vll.getVertexArray(i))).ToArray();
                case Vertex3Array regl: return Enumerable.Range(0, regl.len()).Select(i => (Vertex[][])Store(regl.getVertex2Array(i))).ToArray();
                case Point3dArray pl: return pl.Items.Select(p => new Point3d(p)).ToArray();
                case Matrix3d m: return m.Values();
                case Color c: return new ColorValue(c);
                case Ename e: return new long[] { e.PartLow, e.PartHigh };
                case Enum en: return Convert.ToInt32(en);
                case bool b: return b ? 1 : 0;
                case Array a: return a.Clone();
                default: return val;
            }
        }

        /// <summary>
        /// Points and vertices are copied, arrays copied at every depth, and all other values
        /// returned unchanged.
        /// </summary>
        public static object CloneValue(object v) => v is Array a ? DeepClone(a) : v is Point3d p ? new Point3d(p) : v is Vertex x ? new Vertex(x) : v;

        private static object DeepClone(Array a)
        {
            // Array.Clone is shallow, so each element that is an array, point or vertex is
            // replaced by its own copy; a Vertex[][] is thereby copied down to each Vertex.
            var c = (Array)a.Clone();
            for (int i = 0; i < c.Length; i++)
            {
                var e = c.GetValue(i);
                if (e is Array || e is Point3d || e is Vertex)
                    c.SetValue(CloneValue(e), i);
            }
            return c;
        }

        /// <summary>Reads a kept value as the wanted type; false where it cannot be one.</summary>
        public static bool Read(object v, Type t, out object r)
        {
            // Tries the target types in a fixed order and returns false for a null value, an
            // unmatched type, or a FormatException or InvalidCastException; other exceptions, such
            // as OverflowException for an out-of-range number, reach the caller.
            r = null;
            if (v == null)
                return false;
            try
            {
                // Formattable values are written with the invariant culture, e.g. 1.5 gives "1.5";
                // a non-formattable non-string, such as an array, gives false.
                if (t == typeof(string)) { r = v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v as string; return r != null; }
                // Numeric strings count as numbers, so "42" reads as 42, but "4.7" fails int
                // parsing and gives false, while the double 4.7 rounds to 5.
                if (t == typeof(int) && IsNumber(v)) { r = Convert.ToInt32(v, CultureInfo.InvariantCulture); return true; }
                if (t == typeof(short) && IsNumber(v)) { r = Convert.ToInt16(v, CultureInfo.InvariantCulture); return true; }
                if (t == typeof(double) && IsNumber(v)) { r = Convert.ToDouble(v, CultureInfo.InvariantCulture); return true; }
                // Any nonzero number is true, so the 1 or 0 written by Store reads back as true or
                // false.
                if (t == typeof(bool) && IsNumber(v)) { r = Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0.0; return true; }
                if (t == typeof(lUnit) && IsNumber(v)) { r = (lUnit)Convert.ToInt32(v, CultureInfo.InvariantCulture); return true; }
                // A number is taken as Unix seconds and shown as local time, matching how Encode
                // writes DateTime.
                if (t == typeof(DateTime)) { if (v is DateTime) { r = v; return true; } if (IsNumber(v)) { r = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(v)).LocalDateTime; return true; } return false; }
                // Elements of any non-string sequence become invariant text; a single string
                // becomes a one-element array.
                if (t == typeof(string[])) { if (v is IEnumerable e && !(v is string)) { r = e.Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)).ToArray(); return true; } if (v is string s) { r = new[] { s }; return true; } return false; }
                if (t == typeof(int[]) && v is Array ai) { r = ai.Cast<object>().Select(o => Convert.ToInt32(o, CultureInfo.InvariantCulture)).ToArray(); return true; }
                if (t == typeof(double[]) && v is Array ad) { r = ad.Cast<object>().Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray(); return true; }
                // Two or more doubles are enough, with z defaulting to 0; e.g. {1, 2} gives (1, 2,
                // 0).
                if (t == typeof(Point3d)) { if (v is Point3d p) { r = new Point3d(p); return true; } if (v is double[] d && d.Length >= 2) { r = new Point3d(d[0], d[1], d.Length > 2 ? d[2] : 0.0); return true; } return false; }
                if (t == typeof(Vector3d)) { if (v is Vector3d vv) { r = new Vector3d(vv); return true; } if (v is double[] d && d.Length >= 2) { r = new Vector3d(d[0], d[1], d.Length > 2 ? d[2] : 0.0); return true; } return false; }
                if (t == typeof(Vertex) && v is Vertex vx) { r = new Vertex(vx); return true; }
                if (t == typeof(VertexArray) && v is Vertex[] vl) { r = MakeVl(vl); return true; }
                if (t == typeof(Vertex2Array) && v is Vertex[][] vll) { var x = new Vertex2Array(); foreach (var l in vll) x.append(MakeVl(l)); r = x; return true; }
                if (t == typeof(Vertex3Array) && v is Vertex[][][] regl)
                {
                    var x = new Vertex3Array();
                    foreach (var vl2 in regl) { var y = new Vertex2Array(); foreach (var l in vl2) y.append(MakeVl(l)); x.append(y); }
                    r = x; return true;
                }
                if (t == typeof(Point3dArray) && v is Point3d[] pts) { var x = new Point3dArray(); foreach (var p in pts) x.append(p); r = x; return true; }
                // Needs exactly the 16 values that Store took from Matrix3d.Values.
                if (t == typeof(Matrix3d) && v is double[] m && m.Length == 16) { r = new Matrix3d().SetValues(m); return true; }
                // A plain number is taken as a colour index.
                if (t == typeof(Color)) { if (v is ColorValue c) { r = c.ToColor(); return true; } if (IsNumber(v)) { var x = new Color(); x.setColorIndex(Convert.ToInt32(v)); r = x; return true; } return false; }
                if (t == typeof(Ename) && v is long[] en && en.Length == 2) { r = new Ename { PartLow = en[0], PartHigh = en[1] }; return true; }
                // The last resort returns the stored object itself when it already is of the
                // wanted type.
                if (t.IsInstanceOfType(v)) { r = v; return true; }
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            return false;
        }

        /// <summary>
        /// bool counts as a number, and strings count when they parse as an invariant float.
        /// </summary>
        private static bool IsNumber(object v) => v is int || v is short || v is long || v is double || v is float || v is byte || v is uint || v is bool
            || (v is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _));

        private static VertexArray MakeVl(Vertex[] l)
        {
            var vl = new VertexArray();
            foreach (var v in l)
                vl.append(v);
            return vl;
        }

        #region Persistence

        /// <summary>
        /// The root gets no "k" attribute. A leaf whose value Encode cannot write yields null, and
        /// since XElement.Add ignores null, such children are left out of the saved file.
        /// </summary>
        public static XElement ToXml(string name, DNode n)
        {
            var e = new XElement("i");
            if (name != null)
                e.SetAttributeValue("k", name);
            if (n.IsDir)
            {
                e.SetAttributeValue("t", "dir");
                foreach (var c in n.Children)
                    e.Add(ToXml(c.Key, c.Value));
                return e;
            }
            string t; string text;
            if (!Encode(n.Value, out t, out text))
                return null;
            e.SetAttributeValue("t", t);
            e.Value = text;
            return e;
        }

        public static DNode FromXml(XElement e)
        {
            var n = new DNode();
            // A missing "t" is read as a directory and a missing "k" as an empty key; an unknown
            // type code gives a leaf with a null value.
            string t = (string)e.Attribute("t") ?? "dir";
            if (t == "dir")
            {
                n.Children = new List<KeyValuePair<string, DNode>>();
                foreach (var c in e.Elements("i"))
                {
                    var child = FromXml(c);
                    child.Name = (string)c.Attribute("k") ?? "";
                    n.Children.Add(new KeyValuePair<string, DNode>(child.Name, child));
                }
            }
            else
                n.Value = Decode(t, e.Value);
            return n;
        }

        /// <summary>
        /// The "R" format writes a double so that parsing it gives back the same value.
        /// </summary>
        private static string D(double d) => d.ToString("R", CultureInfo.InvariantCulture);
        private static double P(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Seven numbers in the order start x y z, bulge, end x y z; VxParse reads the bulge back
        /// from position 3.
        /// </summary>
        private static string Vx(Vertex v) => string.Join(" ", new[] { v.StartPoint.x, v.StartPoint.y, v.StartPoint.z, v.bulg, v.EndPoint.x, v.EndPoint.y, v.EndPoint.z }.Select(D));

        private static Vertex VxParse(string s)
        {
            var d = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(P).ToArray();
            return new Vertex(new Point3d(d[0], d[1], d[2]), new Point3d(d[4], d[5], d[6]), d[3]);
        }

        /// <summary>Values kept between sessions; others (null) live only while the program runs.</summary>
        private static bool Encode(object v, out string t, out string text)
        {
            // A short is written as "i" and so reloads as int, which Read converts back on
            // request. Values with no case here, such as Vertex[][][], are not saved.
            t = null; text = null;
            switch (v)
            {
                case string s: t = "s"; text = s; return true;
                case int i: t = "i"; text = i.ToString(CultureInfo.InvariantCulture); return true;
                case short sh: t = "i"; text = sh.ToString(CultureInfo.InvariantCulture); return true;
                case double d: t = "d"; text = D(d); return true;
                case DateTime dt: t = "t"; text = new DateTimeOffset(dt).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture); return true;
                case string[] sa: t = "sa"; text = string.Join("\u001f", sa.Select(x => x ?? "")); return true;
                case int[] ia: t = "ia"; text = string.Join(" ", ia.Select(x => x.ToString(CultureInfo.InvariantCulture))); return true;
                case double[] da: t = "da"; text = string.Join(" ", da.Select(D)); return true;
                case long[] la: t = "la"; text = string.Join(" ", la.Select(x => x.ToString(CultureInfo.InvariantCulture))); return true;
                case Point3d p: t = "p"; text = D(p.x) + " " + D(p.y) + " " + D(p.z); return true;
                case Vector3d vv: t = "v"; text = D(vv.x) + " " + D(vv.y) + " " + D(vv.z); return true;
                case Point3d[] pa: t = "pa"; text = string.Join(";", pa.Select(p => D(p.x) + " " + D(p.y) + " " + D(p.z))); return true;
                case Vertex vx: t = "vx"; text = Vx(vx); return true;
                case Vertex[] vl: t = "vl"; text = string.Join(";", vl.Select(Vx)); return true;
                // Groups are joined by "|" and vertices within a group by ";".
                case Vertex[][] vll: t = "vll"; text = string.Join("|", vll.Select(l => string.Join(";", l.Select(Vx)))); return true;
                case ColorValue c: t = "c"; text = c.Encode(); return true;
            }
            return false;
        }

        private static object Decode(string t, string s)
        {
            Func<string, string[]> split = x => x.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (t)
            {
                case "s": return s;
                case "i": return int.Parse(s, CultureInfo.InvariantCulture);
                case "d": return P(s);
                case "t": return DateTimeOffset.FromUnixTimeSeconds(long.Parse(s, CultureInfo.InvariantCulture)).LocalDateTime;
                case "sa": return s.Length == 0 ? new string[0] : s.Split('\u001f');
                case "ia": return split(s).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                case "da": return split(s).Select(P).ToArray();
                case "la": return split(s).Select(x => long.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                case "p": { var d = split(s).Select(P).ToArray(); return new Point3d(d[0], d[1], d[2]); }
                case "v": { var d = split(s).Select(P).ToArray(); return new Vector3d(d[0], d[1], d[2]); }
                case "pa": return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => { var d = split(x).Select(P).ToArray(); return new Point3d(d[0], d[1], d[2]); }).ToArray();
                case "vx": return VxParse(s);
                case "vl": return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(VxParse).ToArray();
                // Empty groups are kept when splitting on "|", so an empty Vertex[][] written as
                // "" reloads as one empty group.
                case "vll": return s.Split('|').Select(l => l.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(VxParse).ToArray()).ToArray();
                case "c": return ColorValue.Decode(s);
            }
            return null;
        }

        #endregion
    }

    public unsafe partial class DataKey
    {
        /// <summary>
        /// The live list held by the native key; set and append change it in place.
        /// </summary>
        internal List<string> Parts => Module1.Key(this.m_pKey).Parts;

        public unsafe DataKey(params object[] parts)
        {
            // Parts are flattened by Data.Path, so passing a DataKey copies its parts, as concat
            // does.
            this.m_pKey = Module1.NewKey(Data.Path(parts));
        }

        ~DataKey()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            // The field is cleared before the native memory is freed, so the object holds no
            // pointer to released memory.
            var p = this.m_pKey;
            this.m_pKey = null;
            Module1.dfm(p);
        }

        /// <summary>Replaces the key by the given parts.</summary>
        public DataKey set(params object[] parts)
        {
            // The new parts are computed before the old ones are cleared, so a call that passes
            // this key among its own parts still sees its previous parts.
            var l = Data.Path(parts);
            Parts.Clear();
            Parts.AddRange(l);
            return this;
        }

        /// <summary>Appends parts to this key.</summary>
        public DataKey append(params object[] parts)
        {
            Parts.AddRange(Data.Path(parts));
            return this;
        }

        /// <summary>A new key: key followed by the given parts.</summary>
        public static DataKey concat(DataKey key, params object[] parts)
        {
            var k = new DataKey(key);
            k.append(parts);
            return k;
        }

        /// <summary>
        /// Upper-casing follows the case-insensitive key matching, so ("a","B") and ("A","b") hash
        /// alike, and the separator keeps ("ab") apart from ("a","b").
        /// </summary>
        public override int GetHashCode() => string.Join("\u001f", Parts).ToUpperInvariant().GetHashCode();

        /// <summary>
        /// E.g. the parts a and b print as ("a" "b").
        /// </summary>
        public override string ToString() => "(" + string.Join(" ", Parts.Select(p => "\"" + p + "\"")) + ")";
    }

    public unsafe partial class DataItem
    {
        internal unsafe DNode Node => Module1.Node(this.m_pItem);

        ~DataItem()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            var p = this.m_pItem;
            this.m_pItem = null;
            Module1.dfm(p);
        }

        /// <summary>
        /// The new wrapper refers to the same node, so changes through either item show in both; a
        /// null node gives null.
        /// </summary>
        internal static unsafe DataItem Wrap(DNode n) => n == null ? null : new DataItem(Module1.NodeRef(n));

        /// <summary>The item at key (this item for a null key), or null. The result shares its
        /// data with this item.</summary>
        public DataItem get(object key) => Wrap(Node.Find(Data.Path(key)));

        /// <summary>Reads the value at key as the type of val; val keeps its value when there is
        /// none of that type.</summary>
        public bool get<T>(object key, ref T val)
        {
            var n = Node.Find(Data.Path(key));
            object r;
            if (n == null)
                return false;
            // A DataItem target is filled even when the node is a leaf, whereas a directory is
            // never read as a plain value.
            if (typeof(T) == typeof(DataItem))
            {
                val = (T)(object)Wrap(n);
                return true;
            }
            if (n.IsDir || !Data.Read(n.Value, typeof(T), out r))
                return false;
            val = (T)r;
            return true;
        }

        /// <summary>Sets the value at key, making its directories; a null value removes the key.
        /// A DataItem value is copied in as a subtree.</summary>
        public bool set(object key, object val)
        {
            // Missing directories on the path are made, and leaves along it become directories;
            // e.g. set(new[]{"a","b"}, 5) on an empty item creates directory "a" holding leaf "b"
            // with 5.
            var path = Data.Path(key);
            if (val == null)
                return Node.Remove(path);
            var n = Node.Make(path);
            if (val is DataItem d)
                n.Assign(d.Node);
            else
            {
                // Dropping the children turns a directory at this key into a plain leaf.
                n.Children = null;
                n.Value = Data.Store(val);
            }
            return true;
        }

        public bool remove(object key) => Node.Remove(Data.Path(key));

        /// <summary>The names of the entries under key.</summary>
        public bool getKeyList(ref object[] keyLst) => dir(null, ref keyLst);

        public bool dir(object key, ref object[] keyLst)
        {
            // A null key lists this item's own entries; for a leaf or a missing key keyLst is left
            // unchanged.
            var n = Node.Find(Data.Path(key));
            if (n == null || !n.IsDir)
                return false;
            keyLst = n.Children.Select(c => (object)c.Key).ToArray();
            return true;
        }

        /// <summary>
        /// Gives empty text when the root is a leaf whose value cannot be written.
        /// </summary>
        public override string ToString() => Data.ToXml(null, Node)?.ToString() ?? "";
    }

    /// <summary>A colour as kept in the data tree.</summary>
    internal unsafe sealed class ColorValue
    {
        public byte Method, R, G, B;
        public short Aci;

        /// <summary>
        /// When the colour has no native record, every field stays zero.
        /// </summary>
        public unsafe ColorValue(Color c)
        {
            var d = (Module1.ColorRec*)c.op_Implicit();
            if (d == null)
                return;
            Method = d->method; R = d->r; G = d->g; B = d->b; Aci = d->aci;
        }

        private ColorValue()
        {
        }

        public unsafe Color ToColor()
        {
            var c = new Color();
            var d = (Module1.ColorRec*)c.op_Implicit();
            // Writes the kept fields into the native record of the new Color.
            d->method = Method; d->r = R; d->g = G; d->b = B; d->aci = Aci;
            return c;
        }

        /// <summary>
        /// The order is Method, Aci, R, G, B, which Decode reads back in the same order.
        /// </summary>
        public string Encode() => string.Join(" ", Method, Aci, R, G, B);

        public static ColorValue Decode(string s)
        {
            var p = s.Split(' ');
            return new ColorValue { Method = byte.Parse(p[0]), Aci = short.Parse(p[1]), R = byte.Parse(p[2]), G = byte.Parse(p[3]), B = byte.Parse(p[4]) };
        }
    }
}
