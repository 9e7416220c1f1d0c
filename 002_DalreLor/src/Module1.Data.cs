/*
 * Implements the native layer's data items, keys, data files and colours in managed code. Item,
 * key and file pointers are bound to managed objects (DNode trees, KeyData part lists, FileData
 * records), and each entry point looks up the bound object and works on it. Several item pointers
 * can share one DNode through NodeRef, so a change through one is seen through the others; ebn
 * instead binds a deep copy. Colours work differently: the fields sit directly in the pointed-to
 * memory, read and written through the ColorRec layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BRAVATEC;
using DalreLor;

/// <summary>Data items, keys, file pointers and colours of the native layer, in managed code.</summary>
internal partial class Module1
{
    internal sealed class KeyData
    {
        public List<string> Parts = new List<string>();
    }

    /// <summary>
    /// Where Obj finds no KeyData for the pointer, this gives a fresh empty key rather than null.
    /// </summary>
    internal unsafe static KeyData Key(CBravatecDataKey* p) => Obj<KeyData>(p) ?? new KeyData();

    internal unsafe static CBravatecDataKey* NewKey(List<string> parts)
        => (CBravatecDataKey*)Bind(NewNative(24), new KeyData { Parts = parts });

    internal unsafe static DNode Node(CBravatecDataItem* p) => Obj<DNode>(p) ?? DNode.Dir();

    /// <summary>A new item pointer that shares the node.</summary>
    internal unsafe static CBravatecDataItem* NodeRef(DNode n) => (CBravatecDataItem*)Bind(NewNative(72), n);

    /// <summary>
    /// Binds a fresh empty directory to memory the caller already holds.
    /// </summary>
    internal unsafe static CBravatecDataItem* dap(CBravatecDataItem* mem) => (CBravatecDataItem*)Bind(mem, DNode.Dir());

    /// <summary>
    /// Clones the source node, so the new pointer is independent of the old one.
    /// </summary>
    internal unsafe static CBravatecDataItem* ebn(CBravatecDataItem* src) => NodeRef(Node(src).Clone());

    /// <summary>
    /// Assigns in place into the node already bound to item, so every pointer sharing that node
    /// sees the new content; nothing happens when either side is null.
    /// </summary>
    internal unsafe static void eai(CBravatecDataItem* item, long ptr)
    {
        var src = Obj<DNode>((void*)ptr);
        if (src != null && item != null)
            Node(item).Assign(src);
    }

    internal unsafe static bool dqg(CBravatecDataItem* item) => item != null && Node(item).IsDir;

    /// <summary>
    /// Only reinterprets the pointer, so the item's bound node also serves as the directory, as efg
    /// and eff expect when they cast back.
    /// </summary>
    internal unsafe static CBravatecDataDir* dcl(CBravatecDataItem* item) => (CBravatecDataDir*)item;

    /// <summary>Merges the entries of src into dst.</summary>
    internal unsafe static void efg(CBravatecDataDir* dst, CBravatecDataDir* src, CBravatecDataDir.MergeMode mode)
        => Merge(Node((CBravatecDataItem*)dst), Node((CBravatecDataItem*)src), mode);

    /// <summary>
    /// Only acts when both sides are directories. Copying a missing entry takes a clone, so dst
    /// never shares nodes with src.
    /// </summary>
    private static void Merge(DNode dst, DNode src, CBravatecDataDir.MergeMode mode)
    {
        if (!dst.IsDir || !src.IsDir)
            return;
        // kMirror makes dst a copy of src as a whole, dropping entries that src lacks.
        if (mode == CBravatecDataDir.MergeMode.kMirror)
        {
            dst.Assign(src);
            return;
        }
        foreach (var c in src.Children)
        {
            var have = dst.Child(c.Key);
            if (have == null)
            {
                if (mode != CBravatecDataDir.MergeMode.kReplaceExisting)
                    dst.Children.Add(new KeyValuePair<string, DNode>(c.Key, c.Value.Clone()));
            }
            else if (have.IsDir && c.Value.IsDir)
                Merge(have, c.Value, mode);
            else if (mode != CBravatecDataDir.MergeMode.kNoReplace)
                have.Assign(c.Value);
        }
    }

    /// <summary>Sorts the entries by name; all sorts the subdirectories as well.</summary>
    internal unsafe static void eff(CBravatecDataDir* dir, bool all) => Sort(Node((CBravatecDataItem*)dir), all);

    private static void Sort(DNode n, bool all)
    {
        if (!n.IsDir)
            return;
        // List.Sort is not stable, so entries whose names differ only in case may come out in
        // either order.
        n.Children.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase));
        if (all)
            foreach (var c in n.Children)
                Sort(c.Value, true);
    }

    /// <summary>
    /// True where the key's path of parts leads to an existing entry.
    /// </summary>
    internal unsafe static bool efe(CBravatecDataDir* dir, CBravatecDataKey* key)
        => Node((CBravatecDataItem*)dir).Find(Key(key).Parts) != null;

    internal unsafe static bool efo(CBravatecDataKey* a, CBravatecDataKey* b)
        => bravatec_dtype_cmp(a, b, CBravatecDataDir.MatchMode.kExact);

    /// <summary>
    /// kExact compares case-sensitively; the other modes ignore case.
    /// </summary>
    internal unsafe static bool bravatec_dtype_cmp(CBravatecDataKey* a, CBravatecDataKey* b, CBravatecDataDir.MatchMode mode)
    {
        var x = Key(a).Parts; var y = Key(b).Parts;
        var cmp = mode == CBravatecDataDir.MatchMode.kExact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        // Prefix test, where b's parts must open a's: a = [A, B, C] and b = [a, b] give true; b
        // longer than a gives false.
        if (mode == CBravatecDataDir.MatchMode.kPrefix)
            return y.Count <= x.Count && y.Select((s, i) => string.Equals(s, x[i], cmp)).All(e => e);
        return x.Count == y.Count && x.Select((s, i) => string.Equals(s, y[i], cmp)).All(e => e);
    }

    internal unsafe static bool bravatec_data_isValid(CBravatecDataItem* p) => Obj<DNode>(p) != null;

    internal unsafe static CBravatecDataKey* bravatec_data_lkey(CBravatecDataItem* p)
    {
        var n = Obj<DNode>(p);
        // A one-part key holding the node's name, or an empty key where there is no node or no
        // name.
        return NewKey(n?.Name == null ? new List<string>() : new List<string> { n.Name });
    }

    /// <summary>Hands a native item on as a wrapper pointer of its own.</summary>
    internal unsafe static CBravatecDataItem* bravatec_item(CBravatecDataItem* p) => p;

    #region Data files

    internal sealed class FileData
    {
        public DNode Root;
        public DtaType Type;
        public int Flag;
    }

    private static readonly Dictionary<string, DNode> s_stores = new Dictionary<string, DNode>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The store of a data file kind or library object: the settings tree for kCfg,
    /// otherwise one tree per name for the time the program runs.</summary>
    internal static DNode Store(string name)
    {
        // This test is case-sensitive, while the dictionary below ignores case.
        if (name == DtaType.kCfg.ToString())
            return Main.CfgRoot;
        lock (s_stores)
        {
            DNode n;
            // Each other name gets one empty tree on first use, which every later caller with that
            // name shares.
            if (!s_stores.TryGetValue(name, out n))
                s_stores[name] = n = DNode.Dir();
            return n;
        }
    }

    internal unsafe static CDtaFilePointer* OpenFile(DNode root, DtaType type, int flag)
        => (CDtaFilePointer*)Bind(NewNative(64), new FileData { Root = root, Type = type, Flag = flag });

    internal unsafe static FileData File(CDtaFilePointer* p) => Obj<FileData>(p);

    /// <summary>The item at the root of the file (at the path given by key, a DataItem pointer).</summary>
    internal unsafe static CBravatecDataItem* dzm(CDtaFilePointer* p, long key, bool create)
    {
        var f = File(p);
        return f == null ? null : NodeRef(f.Root);
    }

    #endregion

    #region Colours

    /// <summary>Colour record: by layer (0), by block (1), by colour index (2), by true colour (3).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ColorRec
    {
        public byte method;
        public short aci;
        public byte r, g, b;
    }

    internal const byte kByLayer = 0, kByBlock = 1, kByAci = 2, kByColor = 3;

    /// <summary>
    /// Default colour: by layer, index 256, white.
    /// </summary>
    internal unsafe static CBravatecColor* bqi(CBravatecColor* mem)
    {
        var c = (ColorRec*)RawBlock(mem);
        c->method = kByLayer;
        c->aci = 256;
        c->r = c->g = c->b = 255;
        return mem;
    }

    internal unsafe static CBravatecColor* bqi(CBravatecColor* mem, CBravatecColor* that)
    {
        bqi(mem);
        // Fills in defaults first, then copies the whole record from that where it is given.
        if (that != null)
            *(ColorRec*)mem = *(ColorRec*)that;
        return mem;
    }

    internal unsafe static bool edg(CBravatecColor* a, CBravatecColor* b)
    {
        var x = (ColorRec*)a; var y = (ColorRec*)b;
        // Compares all five fields, so two by-layer colours differ when their stored RGB values
        // differ.
        return x->method == y->method && x->aci == y->aci && x->r == y->r && x->g == y->g && x->b == y->b;
    }

    internal unsafe static bool edt(CBravatecColor* p) => ((ColorRec*)p)->method == kByAci;
    internal unsafe static bool eds(CBravatecColor* p) => ((ColorRec*)p)->method == kByLayer;
    internal unsafe static bool edr(CBravatecColor* p) => ((ColorRec*)p)->method == kByBlock;
    internal unsafe static bool edq(CBravatecColor* p) => ((ColorRec*)p)->method == kByColor;

    /// <summary>Colour index: 0 by block, 256 by layer, 1..255 the index colours.</summary>
    internal unsafe static void dfi(CBravatecColor* p, short aci)
    {
        var c = (ColorRec*)p;
        c->aci = aci;
        // Any value other than 0 and 256 counts as an index colour, even outside 1..255, where
        // AciRgb then gives white.
        c->method = aci == 0 ? kByBlock : aci == 256 ? kByLayer : kByAci;
        AciRgb(aci, out c->r, out c->g, out c->b);
    }

    internal unsafe static short edn(CBravatecColor* p) => ((ColorRec*)p)->aci;

    /// <summary>setColor takes 0x00RRGGBB.</summary>
    internal unsafe static void edo(CBravatecColor* p, uint rgb) => eig(p, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    /// <summary>setOleColor takes 0x00BBGGRR.</summary>
    internal unsafe static void edp(CBravatecColor* p, uint ole) => eig(p, (byte)ole, (byte)(ole >> 8), (byte)(ole >> 16));

    /// <summary>
    /// Packs back to 0x00RRGGBB; edm below gives 0x00BBGGRR, so red 255, green 128, blue 0 give
    /// 0xFF8000 and 0x0080FF.
    /// </summary>
    internal unsafe static uint edl(CBravatecColor* p) { var c = (ColorRec*)p; return (uint)(c->r << 16 | c->g << 8 | c->b); }
    internal unsafe static uint edm(CBravatecColor* p) { var c = (ColorRec*)p; return (uint)(c->b << 16 | c->g << 8 | c->r); }
    internal unsafe static byte edi(CBravatecColor* p) => ((ColorRec*)p)->r;
    internal unsafe static byte edj(CBravatecColor* p) => ((ColorRec*)p)->g;
    internal unsafe static byte edk(CBravatecColor* p) => ((ColorRec*)p)->b;

    internal unsafe static void eig(CBravatecColor* p, byte r, byte g, byte b)
    {
        var c = (ColorRec*)p;
        c->method = kByColor;
        c->r = r; c->g = g; c->b = b;
        // Setting a true colour also stores the closest index colour, so edn still returns a
        // usable index.
        c->aci = NearestAci(r, g, b);
    }

    /// <summary>invert: the complementary colour.</summary>
    internal unsafe static void edh(CBravatecColor* p)
    {
        var c = (ColorRec*)p;
        eig(p, (byte)(255 - c->r), (byte)(255 - c->g), (byte)(255 - c->b));
    }

    /// <summary>The index colours: 1..9 the basic ones, 10..249 hue rings of 24 hues at five
    /// shades, light and dark, 250..255 greys.</summary>
    internal static void AciRgb(int aci, out byte r, out byte g, out byte b)
    {
        int[][] basic =
        {
            new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 },
            new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 },
        };
        // Index 0, 256 and anything outside 1..255 give white.
        if (aci <= 0 || aci >= 256)
        {
            r = g = b = 255;
            return;
        }
        if (aci < 10)
        {
            r = (byte)basic[aci][0]; g = (byte)basic[aci][1]; b = (byte)basic[aci][2];
            return;
        }
        if (aci >= 250)
        {
            // Six greys from 51 upward: 250 gives 51, 251 gives 91 (91.8 truncated), 255 gives
            // 255.
            byte grey = (byte)(51 + (aci - 250) * 40.8);
            r = g = b = grey;
            return;
        }
        // Each block of ten indexes shares one hue, 15 degrees apart; within the block, even
        // shades are fully saturated and odd shades half, with value falling from 1.0 to 0.3.
        int hue = (aci - 10) / 10 * 15;
        int shade = (aci - 10) % 10;
        double v = new[] { 1.0, 1.0, 0.8, 0.8, 0.6, 0.6, 0.5, 0.5, 0.3, 0.3 }[shade];
        double s = shade % 2 == 0 ? 1.0 : 0.5;
        double h = hue / 60.0;
        double cc = v * s, x = cc * (1 - Math.Abs(h % 2 - 1)), m = v - cc;
        // Standard HSV to RGB by 60-degree sector. Index 10 gives (255, 0, 0); index 11 has v 1.0
        // and s 0.5, so m is 0.5 and the result is (255, 128, 128).
        double[] rgb = h < 1 ? new[] { cc, x, 0 } : h < 2 ? new[] { x, cc, 0 } : h < 3 ? new[] { 0, cc, x } : h < 4 ? new[] { 0, x, cc } : h < 5 ? new[] { x, 0, cc } : new[] { cc, 0, x };
        r = (byte)Math.Round((rgb[0] + m) * 255); g = (byte)Math.Round((rgb[1] + m) * 255); b = (byte)Math.Round((rgb[2] + m) * 255);
    }

    internal static short NearestAci(byte r, byte g, byte b)
    {
        short best = 7;
        int bestD = int.MaxValue;
        // Tries every index 1..255 by squared RGB distance. Only a strictly smaller distance
        // replaces the best, so ties keep the lower index: pure red gives 1, not 10.
        for (short i = 1; i < 256; i++)
        {
            AciRgb(i, out byte x, out byte y, out byte z);
            int d = (x - r) * (x - r) + (y - g) * (y - g) + (z - b) * (z - b);
            if (d < bestD)
            {
                bestD = d;
                best = i;
            }
        }
        return best;
    }

    #endregion
}
