/*
 * Lets display item and GDX wrappers keep their data in managed objects, ItemData and GdxData,
 * bound to their native pointers and reached through Module1.Item and Module1.Gdx. setData and
 * getData copy between a wrapper's fields and its ItemData. The display list is handed out and
 * taken in as copies, so editing an item from getDisplayList changes nothing until it is passed
 * back through setDisplayList or AddDisplayItem. The Construct methods bind a new or copied data
 * object to native memory, and a copied GDX gets its own new colour table instead of the source's
 * colour pointers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVATEC;
using DalreLor;

namespace DalreLor
{
    public unsafe partial class DisplayItemInterface
    {
        private void uniqueDestructor()
        {
            // The pointer is cleared before being freed so the wrapper never holds released
            // memory.
            var p = pItem;
            pItem = null;
            Module1.dfm(p);
        }

        /// <summary>Copies the managed fields into the native item.</summary>
        private void setData()
        {
            // With no data bound to the pointer, nothing is copied.
            var d = Module1.Item(pItem);
            if (d != null)
                d.From(this);
        }

        /// <summary>Fills the managed fields from the native item.</summary>
        internal void getData()
        {
            var d = Module1.Item(pItem);
            if (d != null)
                d.To(this);
        }
    }

    public unsafe partial class GdxInterface
    {
        private void uniqueDestructor()
        {
            var p = NativeGdx;
            NativeGdx = null;
            Module1.dfm(p);
        }

        internal Module1.GdxData Data => Module1.Gdx(NativeGdx);

        /// <summary>The display list: copies of the items shown by this GDX.</summary>
        public List<DisplayItemInterface> getDisplayList()
        {
            var r = new List<DisplayItemInterface>();
            foreach (var d in Data.Items)
            {
                var di = new DisplayItemInterface();
                // The item is bound to a copy, so changing the returned wrapper leaves the GDX's
                // own list untouched.
                Module1.Bind(di.pItem, d.Copy());
                di.getData();
                r.Add(di);
            }
            return r;
        }

        /// <summary>Replaces the display list by copies of the given items.</summary>
        public GdxInterface setDisplayList(List<DisplayItemInterface> lst)
        {
            // A null list leaves the display list empty.
            Data.Items.Clear();
            return AddDisplayList(lst);
        }

        public GdxInterface AddDisplayList(List<DisplayItemInterface> lst)
        {
            if (lst != null)
                foreach (var di in lst)
                    AddDisplayItem(di);
            return this;
        }

        public GdxInterface AddDisplayItem(DisplayItemInterface di)
        {
            if (di != null)
            {
                // From copies arrays, colours and geometry, so later changes to the wrapper do not
                // reach the stored item; null items are skipped.
                var d = new Module1.ItemData();
                d.From(di);
                Data.Items.Add(d);
            }
            return this;
        }
    }
}

internal partial class Module1
{
    /// <summary>One shown item: what the display item's fields say, as plain copies.</summary>
    internal sealed class ItemData
    {
        public int type;
        public int[] stack = new int[0];
        public uint flag;
        public double[] line_type = new double[0];
        public double lt_scale = 1.0;
        public int pdMode;
        public double pdSize;
        public double[] mtx;
        public uint l_thickn;
        public double hpAng;
        public bool hpDouble;
        public double hpSpace;
        public string hpMode, txt, txtAlign;
        public Point3d geomPt;
        public Vertex[] geomVl;
        public Vertex[][] geomReg;
        public Vertex[][][] geomTxt;
        public ColorValue color, fcolor;

        /// <summary>
        /// Null arrays become empty ones, and Data.Store copies the geometry wrappers into plain
        /// arrays; a missing geometry or colour stays null.
        /// </summary>
        public void From(DisplayItemInterface di)
        {
            type = di.type;
            stack = di.stack == null ? new int[0] : (int[])di.stack.Clone();
            flag = di.flag;
            line_type = di.line_type == null ? new double[0] : (double[])di.line_type.Clone();
            lt_scale = di.lt_scale;
            pdMode = di.pdMode;
            pdSize = di.pdSize;
            mtx = di.mtx?.Values();
            l_thickn = di.l_thickn;
            hpAng = di.hpAng;
            hpDouble = di.hpDouble;
            hpSpace = di.hpSpace;
            hpMode = di.hpMode;
            txt = di.txt;
            txtAlign = di.txtAlign;
            geomPt = di.geomPt == null ? null : new Point3d(di.geomPt);
            geomVl = (Vertex[])Data.Store(di.geomVl);
            geomReg = (Vertex[][])Data.Store(di.geomReg);
            geomTxt = (Vertex[][][])Data.Store(di.geomTxt);
            color = di.color == null ? null : new ColorValue(di.color);
            fcolor = di.fcolor == null ? null : new ColorValue(di.fcolor);
        }

        /// <summary>
        /// Every missing or unreadable value becomes a new empty object, so after getData no
        /// wrapper field is null; arrays are cloned so the wrapper cannot alter the stored ones.
        /// </summary>
        public void To(DisplayItemInterface di)
        {
            object o;
            di.type = type;
            di.stack = (int[])stack.Clone();
            di.flag = flag;
            di.line_type = (double[])line_type.Clone();
            di.lt_scale = lt_scale;
            di.pdMode = pdMode;
            di.pdSize = pdSize;
            di.mtx = mtx == null ? new Matrix3d() : new Matrix3d().SetValues(mtx);
            di.l_thickn = l_thickn;
            di.hpAng = hpAng;
            di.hpDouble = hpDouble;
            di.hpSpace = hpSpace;
            di.hpMode = hpMode;
            di.txt = txt;
            di.txtAlign = txtAlign;
            di.geomPt = geomPt == null ? new Point3d() : new Point3d(geomPt);
            di.geomVl = geomVl != null && Data.Read(geomVl, typeof(VertexArray), out o) ? (VertexArray)o : new VertexArray();
            di.geomReg = geomReg != null && Data.Read(geomReg, typeof(Vertex2Array), out o) ? (Vertex2Array)o : new Vertex2Array();
            di.geomTxt = geomTxt != null && Data.Read(geomTxt, typeof(Vertex3Array), out o) ? (Vertex3Array)o : new Vertex3Array();
            di.color = color == null ? new Color() : color.ToColor();
            di.fcolor = fcolor == null ? new Color() : fcolor.ToColor();
        }

        /// <summary>A copy; the values it holds are never changed in place, so it shares them.</summary>
        public ItemData Copy() => (ItemData)MemberwiseClone();
    }

    internal sealed class GdxData
    {
        public List<ItemData> Items = new List<ItemData>();
        /// <summary>
        /// Native colour pointers in the order NewGdx creates them, which is the order GdxGetColor
        /// indexes.
        /// </summary>
        public List<IntPtr> Colors = new List<IntPtr>();
        public double[] View;
        public Point3d Min, Max;

        public GdxData Clone()
        {
            // Items and View are copied, but Colors is left empty; ConstructGdx gives the copy its
            // own table.
            var g = new GdxData { View = (double[])View?.Clone() };
            g.Items.AddRange(Items.Select(i => i.Copy()));
            return g;
        }
    }

    internal unsafe static ItemData Item(CBravatecDisplayItem* p) => Obj<ItemData>(p);

    internal unsafe static CBravatecDisplayItem* ConstructDisplayItem(CBravatecDisplayItem* mem) => (CBravatecDisplayItem*)Bind(mem, new ItemData());

    internal unsafe static CBravatecDisplayItem* ConstructDisplayItem(CBravatecDisplayItem* mem, CBravatecDisplayItem* other)
        => (CBravatecDisplayItem*)Bind(mem, Item(other)?.Copy() ?? new ItemData());

    /// <summary>
    /// An unbound pointer gets a new GdxData that is not kept, so changes made to it are lost.
    /// </summary>
    internal unsafe static GdxData Gdx(CBravatecGDX* p) => Obj<GdxData>(p) ?? new GdxData();

    internal unsafe static CBravatecGDX* ConstructGdx(CBravatecGDX* mem) => (CBravatecGDX*)Bind(mem, NewGdx());

    internal unsafe static CBravatecGDX* ConstructGdx(CBravatecGDX* mem, CBravatecGDX* other)
    {
        var src = Obj<GdxData>(other);
        // A copy takes the source's items and view but a fresh colour table, so the two GDX never
        // share native colour objects.
        var g = src == null ? NewGdx() : src.Clone();
        if (src != null)
            g.Colors = NewGdx().Colors;
        return (CBravatecGDX*)Bind(mem, g);
    }

    /// <summary>The colour table: background, foreground, selection, highlight, grid.</summary>
    private unsafe static GdxData NewGdx()
    {
        var g = new GdxData();
        // The order of these five entries fixes which mode number reaches each colour.
        foreach (var rgb in new[] { 0xFFFFFFu, 0x000000u, 0x0078D7u, 0xFF8000u, 0xC0C0C0u })
        {
            var c = bqi((CBravatecColor*)NewNative(72));
            edo(c, rgb);
            g.Colors.Add((IntPtr)c);
        }
        return g;
    }

    internal unsafe static int GdxColorCount(CBravatecGDX* p) => Gdx(p).Colors.Count;

    /// <summary>The colour of a mode (numbered from 1).</summary>
    internal unsafe static CBravatecColor* GdxGetColor(CBravatecGDX* p, GdxColorMode mode)
    {
        var l = Gdx(p).Colors;
        // Modes count from 1, so mode 3 gives index 2; mode 0 or a mode past the table gives null.
        int i = (int)mode - 1;
        return i >= 0 && i < l.Count ? (CBravatecColor*)l[i] : null;
    }
}
