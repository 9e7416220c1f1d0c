using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using DalreLor;

namespace DalreLor
{
    /// <summary>
    /// What the drawing program holds (coordinate system, view, hatch patterns, background). With
    /// no drawing program these are the plain world values and the settings.
    /// </summary>
    public partial class AppPtr
    {
        /// <summary>The user coordinate system: the world one.</summary>
        public static bool ucsMtx(ref Matrix3d mtx)
        {
            mtx = new Matrix3d();
            return true;
        }

        /// <summary>The centre of the current view: the origin.</summary>
        public static bool viewCtr(ref Point3d ctr)
        {
            ctr = new Point3d();
            return true;
        }

        /// <summary>The background colour (0x00BBGGRR) from the settings (ATH_MENU, COLOR, BG),
        /// white without one.</summary>
        public static int BgColor()
        {
            int bg = 0xFFFFFF;
            Main.cfgGet(new[] { "ATH_MENU", "COLOR", "BG" }, ref bg);
            return bg;
        }

        private static readonly Dictionary<string, double[][]> s_patterns = new Dictionary<string, double[][]>(StringComparer.OrdinalIgnoreCase)
        {
            { "ANSI31", new[] { new double[] { 45, 0, 0, 0, 3.175 } } },
            { "ANSI37", new[] { new double[] { 45, 0, 0, 0, 3.175 }, new double[] { 135, 0, 0, 0, 3.175 } } },
            { "LINE", new[] { new double[] { 0, 0, 0, 0, 3.175 } } },
            { "NET", new[] { new double[] { 0, 0, 0, 0, 3.175 }, new double[] { 90, 0, 0, 0, 3.175 } } },
            { "DASH", new[] { new double[] { 0, 0, 0, 3.175, 3.175, 3.175, -1.5875 } } },
        };

        /// <summary>
        /// The lines of a hatch pattern, each {angle (degrees), x, y, dx, dy, dashes...}: from a
        /// pattern file (name.pat, "*NAME" then one line per row) in the data folder, else the
        /// built-in ones. Null for an unknown pattern.
        /// </summary>
        public static bool patternGet(string name, ref List<double[]> lines)
        {
            lines = null;
            if (string.IsNullOrEmpty(name))
                return false;
            string file = null;
            if (Main.bravatec_file_find(name + ".pat", ref file))
            {
                var r = new List<double[]>();
                bool inPat = false;
                foreach (var raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("*"))
                    {
                        inPat = line.Substring(1).Split(',')[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase);
                        continue;
                    }
                    if (inPat && line.Length > 0 && !line.StartsWith(";"))
                        r.Add(line.Split(',').Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray());
                }
                if (r.Count > 0)
                    lines = r;
            }
            double[][] builtIn;
            if (lines == null && s_patterns.TryGetValue(name, out builtIn))
                lines = builtIn.Select(l => (double[])l.Clone()).ToList();
            return lines != null;
        }
    }

    public unsafe partial class HatchProp
    {
        public HatchProp(string pattern, double angle, double scale, bool cross) : this()
        {
            set(pattern, angle, scale, cross);
        }

        public HatchProp set(string pattern, double angle, double scale, bool cross)
        {
            var d = Data;
            d.Pattern = pattern;
            d.Angle = angle;
            d.Scale = scale;
            d.Double = cross;
            return this;
        }

        public void get(ref string pattern, ref double angle, ref double scale, ref bool cross)
        {
            var d = Data;
            pattern = d.Pattern;
            angle = d.Angle;
            scale = d.Scale;
            cross = d.Double;
        }
    }

    public unsafe partial class GdxInterface
    {
        /// <summary>Sets the extents of the picture and its zoom matrix.</summary>
        public GdxInterface setData(Point3d min, Point3d max, Matrix3d zoom)
        {
            var d = Data;
            d.Min = min == null ? null : new Point3d(min);
            d.Max = max == null ? null : new Point3d(max);
            d.View = zoom?.Values();
            return this;
        }

        /// <summary>The view extents (in view coordinates), the extents of the items, the
        /// projection and the view matrix.</summary>
        public bool getData(ref Point3d viewMax, ref Point3d viewMin, ref Point3d min, ref Point3d max, ref Matrix3d projMtx, ref Matrix3d viewMtx)
        {
            var d = Data;
            Point3d a = d.Min, b = d.Max;
            if (a == null || b == null)
                Module1.ItemExtents(d, out a, out b);
            if (a == null)
                return false;
            min = new Point3d(a);
            max = new Point3d(b);
            viewMtx = d.View == null ? new Matrix3d() : new Matrix3d().SetValues(d.View);
            projMtx = new Matrix3d();
            viewMin = new Point3d(a).transformBy(viewMtx);
            viewMax = new Point3d(b).transformBy(viewMtx);
            return true;
        }
    }

    public unsafe partial class Main
    {
        /// <summary>Settings the drawing program keeps as variables: DWGPREFIX (folder of the
        /// drawing, here the working folder), INSUNITS, else the settings (*VAR*, name).</summary>
        public static object acadGetVar(string name)
        {
            switch ((name ?? "").ToUpperInvariant())
            {
                case "DWGPREFIX":
                    return Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
                case "INSUNITS":
                    return (int)acad_insunit();
            }
            var item = cfgGet(new object[] { "*VAR*", name });
            string s = null;
            return item != null && item.get(null, ref s) ? s : null;
        }

        /// <summary>Opens (makes where missing) a registry key.</summary>
        public static RegistryKey createRegKeyEx(RegistryRoot root, string path, int option, int access)
        {
            RegistryKey baseKey = root == RegistryRoot.kLocalMachine ? Registry.LocalMachine : root == RegistryRoot.kClassesRoot ? Registry.ClassesRoot : Registry.CurrentUser;
            return baseKey.CreateSubKey(path, (access & kRegWrite & ~kRegRead) != 0 ? RegistryKeyPermissionCheck.ReadWriteSubTree : RegistryKeyPermissionCheck.Default,
                option == kRegOptionVolatile ? RegistryOptions.Volatile : RegistryOptions.None);
        }

        #region Layers, materials, line types

        private static readonly Dictionary<string, LayerProp> s_layers = new Dictionary<string, LayerProp>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The drawing's layer of that name, made on first use with the values of the
        /// settings (*LAYER*, name: COLOR, LTYPE).</summary>
        internal static LayerProp Layer(string name)
        {
            lock (s_layers)
            {
                LayerProp l;
                if (!s_layers.TryGetValue(name, out l))
                {
                    s_layers[name] = l = new LayerProp();
                    var d = l.Data;
                    d.Name = name;
                    int aci = 7;
                    string lt = null;
                    if (cfgGet(new object[] { "*LAYER*", name, "COLOR" }, ref aci))
                        Module1.dfi((CBravatecColor*)d.Color, (short)aci);
                    if (cfgGet(new object[] { "*LAYER*", name, "LTYPE" }, ref lt))
                        d.LineType = lt;
                }
                return l;
            }
        }

        public static bool layerPropGet(string layer, ref LayerProp prop)
        {
            if (string.IsNullOrEmpty(layer))
                return false;
            prop = Layer(layer);
            return true;
        }

        /// <summary>The layer's colour; false (c unchanged) for no layer name.</summary>
        public static bool layerColor(ref Color c, string layer)
        {
            if (string.IsNullOrEmpty(layer))
                return false;
            c = Layer(layer).color();
            return true;
        }

        /// <summary>The dash pattern of a line type: settings (*LTYPE*, name), else the standard
        /// ones; CONTINUOUS is no pattern (false).</summary>
        public static bool lineTypeGet(string name, ref double[] lt)
        {
            if (string.IsNullOrEmpty(name) || name.Equals("CONTINUOUS", StringComparison.OrdinalIgnoreCase)
                || name.Equals("BYLAYER", StringComparison.OrdinalIgnoreCase) || name.Equals("BYBLOCK", StringComparison.OrdinalIgnoreCase))
                return false;
            if (cfgGet(new object[] { "*LTYPE*", name }, ref lt))
                return true;
            switch (name.ToUpperInvariant())
            {
                case "DASHED": lt = new[] { 12.7, -6.35 }; return true;
                case "HIDDEN": lt = new[] { 6.35, -3.175 }; return true;
                case "CENTER": lt = new[] { 31.75, -6.35, 6.35, -6.35 }; return true;
                case "DOT": lt = new[] { 0.0, -6.35 }; return true;
                case "DASHDOT": lt = new[] { 12.7, -6.35, 0.0, -6.35 }; return true;
                case "PHANTOM": lt = new[] { 31.75, -6.35, 6.35, -6.35, 6.35, -6.35 }; return true;
            }
            return false;
        }

        #endregion

        #region Pictures

        /// <summary>A picture of the drawing block: a display item for each outline it holds.</summary>
        public static GdxInterface gdx_image_blk(string blockName, Matrix3d mtx)
        {
            var gdx = new GdxInterface();
            DNode blk;
            lock (BlkLib.DrawingBlocks)
                blk = BlkLib.DrawingBlocks.Child(blockName ?? "")?.Clone();
            if (blk != null)
                Module1.AddOutlines(gdx, blk, mtx);
            return gdx;
        }

        /// <summary>A picture of an object from its data (and parameters): its outlines.</summary>
        public static GdxInterface gdx_image_by_type(string type, DtaFilePointer lobj, DtaFilePointer parm)
        {
            var gdx = new GdxInterface();
            var root = lobj?.Root;
            if (root != null)
            {
                var sub = root.Child(type) ?? root;
                Module1.AddOutlines(gdx, sub, null);
            }
            return gdx;
        }

        /// <summary>The shell outline of an object (entries VLL and HATCH of its section SHELL);
        /// null where the object has none.</summary>
        public static DtaFilePointer shellVll(DtaFilePointer lobj, DtaFilePointer parm)
        {
            return lobj?.lobjGet("SHELL", false);
        }

        /// <summary>Draws the display list into a picture of h × w pixels; with a file name it is
        /// saved there (PNG), else it goes to the clipboard.</summary>
        public static bool refreshWmf(GdxInterface gdx, string file, int h, int w)
        {
            if (gdx == null || h <= 0 || w <= 0)
                return false;
            try
            {
                using (var bmp = Module1.Render(gdx, w, h))
                {
                    if (file != null)
                        bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                    else
                        System.Windows.Forms.Clipboard.SetImage(bmp);
                }
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is System.Runtime.InteropServices.ExternalException || ex is TypeInitializationException
                || ex is DllNotFoundException || ex is IOException || ex is System.Threading.ThreadStateException)
            {
                ExceptionLogger.logException(ex);
                return false;
            }
        }

        #endregion
    }
}

internal partial class Module1
{
    /// <summary>Every polyline and region value in the node (and below it) as a display item.</summary>
    internal static void AddOutlines(GdxInterface gdx, DNode n, Matrix3d mtx)
    {
        object o;
        if (n.IsDir)
        {
            foreach (var c in n.Children)
                AddOutlines(gdx, c.Value, mtx);
            return;
        }
        var di = new DisplayItemInterface();
        di.getData();
        if (Data.Read(n.Value, typeof(VertexArray), out o))
            di.geomVl = (VertexArray)o;
        else if (Data.Read(n.Value, typeof(Vertex2Array), out o))
            di.geomReg = (Vertex2Array)o;
        else
            return;
        if (mtx != null)
            di.mtx = new Matrix3d(mtx);
        gdx.AddDisplayItem(di);
    }

    internal static void ItemExtents(GdxData d, out Point3d min, out Point3d max)
    {
        min = max = null;
        var all = new Vertex2Array();
        foreach (var i in d.Items)
        {
            if (i.geomVl != null)
                all.append((VertexArray)Read(i.geomVl, typeof(VertexArray)));
            if (i.geomReg != null)
                all.append((Vertex2Array)Read(i.geomReg, typeof(Vertex2Array)));
        }
        var box = Main.gVllExtmax(all, 0.0);
        if (box != null)
        {
            min = (Point3d)box[0];
            max = (Point3d)box[1];
        }
    }

    private static object Read(object v, Type t)
    {
        object o;
        return Data.Read(v, t, out o) ? o : null;
    }

    /// <summary>The display list's outlines drawn to fit a bitmap.</summary>
    internal static System.Drawing.Bitmap Render(GdxInterface gdx, int w, int h)
    {
        var bmp = new System.Drawing.Bitmap(w, h);
        var d = gdx.Data;
        Point3d min, max;
        ItemExtents(d, out min, out max);
        using (var g = System.Drawing.Graphics.FromImage(bmp))
        {
            g.Clear(System.Drawing.Color.White);
            if (min == null)
                return bmp;
            double sx = (max.x - min.x) <= 0 ? 1 : (w - 2) / (max.x - min.x);
            double sy = (max.y - min.y) <= 0 ? 1 : (h - 2) / (max.y - min.y);
            double s = Math.Min(sx, sy);
            Func<Point3d, System.Drawing.PointF> map = p => new System.Drawing.PointF((float)(1 + (p.x - min.x) * s), (float)(h - 1 - (p.y - min.y) * s));
            foreach (var i in d.Items)
            {
                var clr = i.color == null ? System.Drawing.Color.Black : i.color.ToColor().asColor();
                using (var pen = new System.Drawing.Pen(clr))
                {
                    var loops = new List<Vertex[]>();
                    if (i.geomVl != null)
                        loops.Add(i.geomVl);
                    if (i.geomReg != null)
                        loops.AddRange(i.geomReg);
                    foreach (var l in loops)
                        foreach (var v in l)
                        {
                            var prev = v.StartPoint;
                            foreach (var p in Geom.Flatten(v, Math.PI / 36))
                            {
                                g.DrawLine(pen, map(prev), map(p));
                                prev = p;
                            }
                        }
                }
            }
        }
        return bmp;
    }
}
