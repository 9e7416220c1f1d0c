using System;
using System.Collections.Generic;
using DalreLor;

/// <summary>Angles, units and the generator entry points of the native layer, in managed code.</summary>
internal partial class Module1
{
    /// <summary>The angle brought into [0, 2π).</summary>
    internal static double bravatec_ang(double a) => Geom.Norm(a);

    internal static double bravatec_deg(double rad) => rad * 180.0 / Math.PI;

    internal static double bravatec_rad(double deg) => deg * Math.PI / 180.0;

    /// <summary>The octant (0..7) the direction angle lies in, counted from the x axis.</summary>
    internal static int bravatec_oktant(double w) => (int)(Geom.Norm(w) / (Math.PI / 4.0)) % 8;

    /// <summary>Chord length of a circle of radius r under the angle a.</summary>
    internal static double bravatec_insect(double r, double a) => 2.0 * r * Math.Sin(Math.Abs(a) / 2.0);

    /// <summary>Number of decimals: prec where given, else by unit and format.</summary>
    internal static int bravatec_precision(int prec, Bravatec.lUnit unit, Bravatec.lFormat format)
    {
        if (prec >= 0)
            return prec;
        if (format == Bravatec.lFormat.kArchitectural || format == Bravatec.lFormat.kFractional)
            return 4;
        switch ((int)unit)
        {
            case 1: case 2: case 3: case 6: case 7: case 10: return 3;
            case 5: case 14: return 2;
            default: return 1;
        }
    }

    private static Bravatec.lUnit s_unit;

    internal static Bravatec.lUnit bravatec_acad_unitGet() => s_unit;

    internal static void bravatec_acad_unitSet(Bravatec.lUnit u) => s_unit = u;

    private static readonly string[] s_unitShort =
    {
        "", "in", "ft", "mi", "mm", "cm", "m", "km", "µin", "mil", "yd", "Å", "nm", "µm", "dm", "dam", "hm", "Gm", "AU", "ly", "pc",
    };

    internal unsafe static NativeRecord24L* bravatec_acad_unitList(long what)
    {
        var names = new List<string>();
        foreach (lUnit u in new[] { lUnit.millimeters, lUnit.centimeters, lUnit.decimeters, lUnit.meters, lUnit.inches, lUnit.feet })
            names.Add(s_unitShort[(int)u]);
        return StringList(names.ToArray());
    }

    internal static bool bravatec_acad_unit_imperial(Bravatec.lUnit u)
    {
        int n = (int)u;
        return n == 1 || n == 2 || n == 3 || n == 8 || n == 9 || n == 10;
    }

    internal unsafe static char* bravatec_acad_unit_sh(Bravatec.lUnit u)
    {
        int n = (int)u;
        return n >= 0 && n < s_unitShort.Length ? CStr(s_unitShort[n]) : null;
    }

    /// <summary>val rounded to a multiple of prec; double.MaxValue where prec is no step.</summary>
    internal static double bravatec_acad_unit4_scale(double val, double prec)
    {
        if (!(prec > 0.0) || double.IsNaN(val))
            return double.MaxValue;
        return Math.Round(val / prec) * prec;
    }

    #region Generators

    private static readonly object s_genLock = new object();

    /// <summary>A new generator item of the type, with its defaults from the settings (*GEN*, type).</summary>
    private unsafe static CBravatecDataItem* GenInit(string type)
    {
        var n = DNode.Dir();
        var item = new DataItem(NodeRef(n));
        var defaults = Main.cfgGet(new object[] { "*GEN*", type });
        if (defaults != null)
            item.mergeFrom(defaults);
        item.set("TYPE", type);
        return NodeRef(n);
    }

    internal unsafe static CBravatecDataItem* axis_init() => GenInit("AXIS");
    internal unsafe static CBravatecDataItem* hz_bl_init() => GenInit("HZ_BL");
    internal unsafe static CBravatecDataItem* dm_init() => GenInit("DM");
    internal unsafe static CBravatecDataItem* hz_Di_init() => GenInit("HZ_DI");
    internal unsafe static CBravatecDataItem* shell_init() => GenInit("SHELL");

    /// <summary>Generation: counts the item's generation (entry GEN) up; reset clears what was
    /// generated (entry OUT) first.</summary>
    internal unsafe static bool bravatec_obj_gen(CBravatecDataItem* p, BRAVATEC.GenReset reset)
    {
        var n = Obj<DNode>(p);
        if (n == null || !n.IsDir)
            return false;
        var item = new DataItem(p);
        if (reset != BRAVATEC.GenReset.NONE)
            item.remove("OUT");
        int gen = 0;
        item.get("GEN", ref gen);
        item.set("GEN", gen + 1);
        return true;
    }

    /// <summary>Reduces the item to what generation needs: flag 1 drops what was generated,
    /// flag 3 the generation count too.</summary>
    internal unsafe static bool bravatec_obj_gen_reduce(CBravatecDataItem* p, uint flag)
    {
        var n = Obj<DNode>(p);
        if (n == null || !n.IsDir)
            return false;
        var item = new DataItem(p);
        if ((flag & 1) != 0)
            item.remove("OUT");
        if ((flag & 2) != 0)
            item.remove("GEN");
        return true;
    }

    /// <summary>The order extension check: the item names an order (entry ORDER).</summary>
    internal unsafe static bool obj_order_ext_chk(CBravatecDataItem* p)
    {
        string order = null;
        return Obj<DNode>(p) != null && new DataItem(p).get("ORDER", ref order) && order.Length > 0;
    }

    /// <summary>Bar exchange: the file's data gets its exchange mark (entry EXCHG).</summary>
    internal unsafe static bool bar_exchgp(CDtaFilePointer* fp)
    {
        var f = File(fp);
        if (f == null)
            return false;
        new DataItem(NodeRef(f.Root)).set("EXCHG", 1);
        return true;
    }

    /// <summary>Workshop labels: numbers the generated bars/panels of the drawing (entry LABEL).</summary>
    internal static void bar_workshop_label_gen() => LabelGen("BAR");

    internal static void panel_workshop_label_gen() => LabelGen("PANEL");

    private static void LabelGen(string type)
    {
        lock (s_genLock)
        {
            int i = 1;
            foreach (var e in Main.libDwgObjects(type, null))
            {
                var fp = DtaFilePointer.lobjOpen(e.Value);
                if (fp == null)
                    continue;
                fp.lobjSet("LABEL", type.Substring(0, 1) + i++);
                DtaFilePointer.close(ref fp);
            }
        }
    }

    /// <summary>Front, outline and table set-up: their settings sections exist afterwards.</summary>
    internal static bool front_init() => EnsureCfg("*FRONT*");

    internal static void dl_outl_init() => EnsureCfg("*PANEL_OUTL*");

    internal static void table_init_cfg() => EnsureCfg("*TABLE*");

    private static bool EnsureCfg(string section)
    {
        if (Main.cfgGet(section) != null)
            return true;
        return Main.cfgSet(section, new DataItem());
    }

    #endregion
}

namespace DalreLor
{
    public unsafe partial class Point3dTol
    {
        ~Point3dTol()
        {
            Dispose(false);
        }

        private void ReleaseTolerance()
        {
            var p = _tol;
            _tol = null;
            Module1.dfm(p);
        }
    }
}
