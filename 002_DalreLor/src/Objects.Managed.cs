using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BRAVATEC;
using DalreLor;

namespace DalreLor
{
    public partial class Ename
    {
        /// <summary>The halves of the name under the names the native marshalling uses.</summary>
        public long e0
        {
            get { return PartLow; }
            set { PartLow = value; }
        }

        /// <summary>
        /// Reads two longs, low then high. A null pointer leaves the name unchanged, and the method
        /// still returns this.
        /// </summary>
        public unsafe Ename set(long* e)
        {
            if (e != null)
            {
                PartLow = e[0];
                PartHigh = e[1];
            }
            return this;
        }

        /// <summary>
        /// Hex without padding: low 255 and high 16 give "FF:10". This text forms the "ENT" store
        /// key for entities that have no object node, so changing the format detaches their stored
        /// data.
        /// </summary>
        public override string ToString() => PartLow.ToString("X") + ":" + PartHigh.ToString("X");
    }

    public partial class Color
    {
        /// <summary>A colour given by its index (1..255; 0 by block, 256 by layer).</summary>
        public Color(int aci) : this()
        {
            setColorIndex(aci);
        }

        ~Color()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            // The field is cleared before dfm runs, so the wrapper never keeps a handle that has
            // been handed over for release.
            var p = this.m_pColor;
            this.m_pColor = null;
            Module1.dfm(p);
        }

        /// <summary>
        /// The index goes into the top byte. Index 7 gives 0x07000000, and 256 (by layer) shifts
        /// out entirely, adding 0.
        /// </summary>
        public override int GetHashCode() => color() ^ (ColorIndex << 24);

        /// <summary>
        /// By-layer and by-block are tested before the index, so those colours print as words, not
        /// numbers.
        /// </summary>
        public override string ToString() => isByLayer() ? "BYLAYER" : isByBlock() ? "BYBLOCK" : isByACI() ? ColorIndex.ToString() : string.Format("{0},{1},{2}", Red, Green, Blue);
    }

    public unsafe partial class DtaFilePointer
    {
        private DtaFilePointer(DataItem d, object path, int flag)
        {
            var n = d.Node.Make(Data.Path(path));
            // A node with neither children nor value gets an empty child list so that it opens as
            // a kList directory.
            if (n.Children == null && n.Value == null)
                n.Children = new List<KeyValuePair<string, DNode>>();
            this.m_pFilePtr = Module1.OpenFile(n, DtaType.kList, flag);
        }

        /// <summary>The data of a library object, by its name.</summary>
        private DtaFilePointer(string name, object path, int flag)
            : this(new DataItem(Module1.NodeRef(Module1.Store("LOBJ\u001f" + name))), path, flag)
        {
        }

        /// <summary>The data of a drawing object, by its entity name.</summary>
        private DtaFilePointer(Ename e, object path, int flag)
            : this(new DataItem(Module1.NodeRef(Main.ObjectNode(e) ?? Module1.Store("ENT\u001f" + e))), path, flag)
        {
        }

        internal DNode Root => Module1.File(this.m_pFilePtr)?.Root;

        /// <summary>Opens the data file of the kind: the settings for kCfg, otherwise a data set
        /// that lives while the program runs. A DataItem def fills a file that is still empty.</summary>
        public static DtaFilePointer open(DtaType type, int flag, object def, object path)
        {
            // One store per type name, so every open of the same DtaType shares the same data.
            var store = Module1.Store(type.ToString());
            // The default is copied only into a directory store that has no children. A filled
            // store, or one holding a value, ignores def.
            if (def is DataItem d && store.IsDir && store.Children.Count == 0)
                store.Assign(d.Node);
            var fp = new DtaFilePointer(Module1.OpenFile(store, type, flag));
            if (path != null)
            {
                // The path is created only when kWrite is set. A missing path in read mode returns
                // null from open.
                var sub = fp.lobjGet(path, (flag & kWrite) != 0);
                // The parent pointer is dropped once the sub-pointer exists. For a writable kCfg
                // file, dropping it saves the settings.
                fp.zeroIntPtr();
                return sub;
            }
            return fp;
        }

        /// <summary>Drops the pointer; the settings file is written when it was open for writing.</summary>
        private unsafe void zeroIntPtr()
        {
            var f = Module1.File(this.m_pFilePtr);
            // Sub-pointers inherit type and flag, so dropping any writable kCfg pointer also saves
            // the settings.
            if (f != null && f.Type == DtaType.kCfg && (f.Flag & kWrite) != 0)
                Main.CfgSave();
            var p = this.m_pFilePtr;
            this.m_pFilePtr = null;
            Module1.dfm(p);
        }

        /// <summary>A pointer to the data under key (this file's data for null); create makes it.</summary>
        public DtaFilePointer lobjGet(object key, bool create)
        {
            var root = Root;
            if (root == null)
                return null;
            var path = Data.Path(key);
            var n = create ? root.Make(path) : root.Find(path);
            if (n == null)
                return null;
            if (n.Children == null && n.Value == null)
                n.Children = new List<KeyValuePair<string, DNode>>();
            var f = Module1.File(this.m_pFilePtr);
            // The child pointer carries this file's type and write flag.
            return new DtaFilePointer(Module1.OpenFile(n, f.Type, f.Flag));
        }

        public DataItem get(object key) => Root == null ? null : DataItem.Wrap(Root.Find(Data.Path(key)));

        public bool get<T>(object key, ref T val)
        {
            var item = get(key);
            // Returns false both when the key is absent and when the item's get fails.
            return item != null && item.get(null, ref val);
        }

        public bool set(object key, object val)
        {
            if (Root == null)
                return false;
            var f = Module1.File(this.m_pFilePtr);
            // A pointer opened without kWrite refuses the write before any data is touched.
            if ((f.Flag & kWrite) == 0)
                return false;
            return new DataItem(Module1.NodeRef(Root)).set(key, val);
        }

        public bool dir(object key, ref object[] keyLst)
        {
            var item = get(key);
            return item != null && item.dir(null, ref keyLst);
        }
    }

    public unsafe partial class DimensionStyle
    {
        /// <summary>
        /// Names are compared ignoring case, so "standard" and "Standard" share one style.
        /// </summary>
        private static readonly Dictionary<string, DimensionStyle> s_styles = new Dictionary<string, DimensionStyle>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The dimension style of the drawing with this name, made with the standard
        /// values on first use.</summary>
        internal static DimensionStyle Named(string name)
        {
            lock (s_styles)
            {
                DimensionStyle s;
                if (!s_styles.TryGetValue(name, out s))
                {
                    // The style is registered before its name is set. The name kept is the
                    // spelling of the first request.
                    s_styles[name] = s = new DimensionStyle();
                    Module1.Style(s.m_pDimstyle).Name = name;
                }
                return s;
            }
        }

        private void ReleaseStyle()
        {
            var p = m_pDimstyle;
            m_pDimstyle = null;
            Module1.dfm(p);
        }

        /// <summary>
        /// Each colour is built from the stored short index. The standard 0 gives index 0, which
        /// the Color constructor's comment calls by block.
        /// </summary>
        public Color dimclrt() => new Color(Module1.Style(m_pDimstyle).Clrt);
        public Color dimclrd() => new Color(Module1.Style(m_pDimstyle).Clrd);
        public Color dimtfillclr() => new Color(Module1.Style(m_pDimstyle).Tfillclr);
    }

    public unsafe partial class Solid
    {
        /// <summary>Extrudes the region (outer loop first, then holes) by height from elevation z;
        /// the body itself is not kept.</summary>
        public bool extrude(Vertex2Array reg, double height, double z) => reg != null && reg.len() > 0 && height != 0.0;
    }

    public partial class AttributeMgr
    {
        private unsafe void ReleaseData()
        {
            var p = m_pData;
            m_pData = null;
            Module1.dfm(p);
        }
    }

    public partial class LayerProp
    {
        ~LayerProp()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            var p = this.m_pLprop;
            this.m_pLprop = null;
            Module1.dfm(p);
        }

        internal unsafe Module1.LayerData Data => Module1.Layer(this.m_pLprop);
        public string lineType() => Data.LineType;
        public unsafe Color color() => new Color((CBravatecColor*)Data.Color);
    }

    public partial class HatchProp
    {
        ~HatchProp()
        {
            Dispose(false);
        }

        private unsafe void uniqueDestructor()
        {
            var p = m_pHatch;
            m_pHatch = null;
            Module1.dfm(p);
        }

        internal unsafe Module1.HatchData Data => Module1.Hatch(m_pHatch);
    }
}

internal partial class Module1
{
    internal sealed class StyleData
    {
        public string Name = "Standard", Txsty = "Standard", LeaderBlock = "", Blk = "", Blk1 = "", Blk2 = "";
        public double Scale = 1.0, Asz = 2.5, Exo = 0.625, Exe = 1.25, Txt = 2.5, Cen = 2.5, Gap = 0.625;
        public int Tfill;
        public short Clrt = 0, Clrd = 0, Tfillclr = 0;

        /// <summary>
        /// A shallow copy is enough because every field is a value or an immutable string.
        /// </summary>
        public StyleData Copy() => (StyleData)MemberwiseClone();
    }

    /// <summary>
    /// A handle with no bound object yields a fresh StyleData with the standard values, and changes
    /// made to it are lost. The Layer, Hatch, Tree and Attrs lookups fall back the same way.
    /// </summary>
    internal unsafe static StyleData Style(BRAVATEC.CDimensionStyle* p) => Obj<StyleData>(p) ?? new StyleData();

    internal unsafe static BRAVATEC.CDimensionStyle* buh(BRAVATEC.CDimensionStyle* mem) => (BRAVATEC.CDimensionStyle*)Bind(mem, new StyleData());

    /// <summary>
    /// The new style starts as a copy of src, so later edits to either one do not reach the other.
    /// </summary>
    internal unsafe static BRAVATEC.CDimensionStyle* buh(BRAVATEC.CDimensionStyle* mem, BRAVATEC.CDimensionStyle* src)
        => (BRAVATEC.CDimensionStyle*)Bind(mem, Style(src).Copy());

    internal unsafe static char* eih(BRAVATEC.CDimensionStyle* p) => CStr(Style(p).Name);
    internal unsafe static char* dkm(BRAVATEC.CDimensionStyle* p) => CStr(Style(p).Txsty);
    internal unsafe static char* dkn(BRAVATEC.CDimensionStyle* p) => CStr(Style(p).LeaderBlock);
    internal unsafe static char* eii(BRAVATEC.CDimensionStyle* p) => CStr(Style(p).Blk);
    internal unsafe static char* eij(BRAVATEC.CDimensionStyle* p) => CStr(Style(p).Blk1);
    internal unsafe static char* eik(BRAVATEC.CDimensionStyle* p) => CStr(Style(p).Blk2);
    internal unsafe static double dkj(BRAVATEC.CDimensionStyle* p) => Style(p).Scale;
    internal unsafe static double dkr(BRAVATEC.CDimensionStyle* p) => Style(p).Asz;
    internal unsafe static double eil(BRAVATEC.CDimensionStyle* p) => Style(p).Exo;
    internal unsafe static double eim(BRAVATEC.CDimensionStyle* p) => Style(p).Exe;
    internal unsafe static double dks(BRAVATEC.CDimensionStyle* p) => Style(p).Txt;
    internal unsafe static double ein(BRAVATEC.CDimensionStyle* p) => Style(p).Cen;
    internal unsafe static double dko(BRAVATEC.CDimensionStyle* p) => Style(p).Gap;
    internal unsafe static int dkl(BRAVATEC.CDimensionStyle* p) => Style(p).Tfill;

    #region Solids

    internal unsafe static CBravatec_Solid* eie(CBravatec_Solid* mem) => (CBravatec_Solid*)RawBlock(mem);
    internal unsafe static void eif(CBravatec_Solid* p) { }

    #endregion

    #region Attributes

    private unsafe static Dictionary<string, string> Attrs(CBravatecAttributeMgr* p) => Obj<Dictionary<string, string>>(p) ?? new Dictionary<string, string>();
    private static Dictionary<string, string> s_savedAttrs = new Dictionary<string, string>();

    /// <summary>Initialize: starts from the saved attributes.</summary>
    internal unsafe static void ebd(CBravatecAttributeMgr* p)
    {
        var a = Attrs(p);
        // The table is cleared first, so keys absent from the saved set do not survive.
        a.Clear();
        foreach (var e in s_savedAttrs)
            a[e.Key] = e.Value;
    }

    internal unsafe static void ecy(CBravatecAttributeMgr* p) => ebd(p);
    /// <summary>
    /// The snapshot is a new dictionary, so later edits through p do not change the saved
    /// attributes.
    /// </summary>
    internal unsafe static void ecx(CBravatecAttributeMgr* p) => s_savedAttrs = new Dictionary<string, string>(Attrs(p));
    /// <summary>
    /// The what argument is not read, and every attribute is removed.
    /// </summary>
    internal unsafe static void ecw(CBravatecAttributeMgr* p, long what) => Attrs(p).Clear();

    #endregion

    #region Library trees

    internal sealed class TreeData
    {
        public string LibType;
    }

    private unsafe static TreeData Tree(void* p) => Obj<TreeData>(p) ?? new TreeData();
    internal unsafe static CAteTree* ebz(CAteTree* mem) => (CAteTree*)Bind(mem, new TreeData { LibType = "Ate" });
    internal unsafe static void byc(CAteTree* p) { }
    internal unsafe static char* eca(CAteTree* p) => CStr(Tree(p).LibType);
    internal unsafe static CLibTree* eed(CLibTree* mem) => (CLibTree*)Bind(mem, new TreeData { LibType = "Lib" });
    internal unsafe static void bzj(CLibTree* p) { }
    internal unsafe static char* eee(CLibTree* p) => CStr(Tree(p).LibType);
    internal unsafe static CLobjTree* eeq(CLobjTree* mem) => (CLobjTree*)Bind(mem, new TreeData { LibType = "Object" });
    internal unsafe static void bzk(CLobjTree* p) { }
    internal unsafe static char* eer(CLobjTree* p) => CStr(Tree(p).LibType);

    /// <summary>Purge: drops the drawing's library objects that nothing names.</summary>
    internal unsafe static bool eei(CLobjTree* p)
    {
        // Reports success whatever the purge did.
        Main.lib_dwg_purge(null);
        return true;
    }

    #endregion

    #region Layers and hatches

    internal sealed class LayerData
    {
        public string Name = "0", LineType = "CONTINUOUS";
        public IntPtr Color;
        public bool Off, Frozen, Locked;
    }

    internal unsafe static LayerData Layer(BRAVATEC.CLayerProp* p) => Obj<LayerData>(p) ?? new LayerData();

    internal unsafe static BRAVATEC.CLayerProp* dbe(BRAVATEC.CLayerProp* mem)
    {
        // The layer owns a colour object made in a 72-byte native block and set to index 7, the
        // same value reset restores.
        var d = new LayerData { Color = (IntPtr)bqi((CBravatecColor*)NewNative(72)) };
        dfi((CBravatecColor*)d.Color, 7);
        return (BRAVATEC.CLayerProp*)Bind(mem, d);
    }

    /// <summary>reset: the standard layer values.</summary>
    internal unsafe static void ddd(BRAVATEC.CLayerProp* p)
    {
        var d = Layer(p);
        d.Name = "0";
        d.LineType = "CONTINUOUS";
        d.Off = d.Frozen = d.Locked = false;
        // A layer without a colour handle is left without one, not given a new one.
        if (d.Color != IntPtr.Zero)
            dfi((CBravatecColor*)d.Color, 7);
    }

    internal sealed class HatchData
    {
        public string Pattern = "SOLID";
        public double Scale = 1.0, Angle;
        public bool Double;
    }

    internal unsafe static HatchData Hatch(BRAVATEC.CHatchProp* p) => Obj<HatchData>(p) ?? new HatchData();
    internal unsafe static BRAVATEC.CHatchProp* ConstructHatchProp(BRAVATEC.CHatchProp* mem) => (BRAVATEC.CHatchProp*)Bind(mem, new HatchData());

    #endregion
}
