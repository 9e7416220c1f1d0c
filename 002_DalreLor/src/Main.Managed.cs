using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DalreLor
{
    public unsafe partial class Main
    {
        #region Messages

        private static Dictionary<string, string> s_messages;

        /// <summary>
        /// The message table: lines "KEY=text" in messages.txt beside this assembly and in the
        /// settings folder (the latter wins). Missing files give an empty table.
        /// </summary>
        internal static Dictionary<string, string> Messages
        {
            get
            {
                if (s_messages == null)
                {
                    var table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var dir in new[] { Path.GetDirectoryName(typeof(Main).Assembly.Location), DataFolder })
                    {
                        string file = dir == null ? null : Path.Combine(dir, "messages.txt");
                        if (file == null || !File.Exists(file))
                            continue;
                        foreach (var line in File.ReadAllLines(file))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0 && !line.StartsWith("#"))
                                table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                        }
                    }
                    s_messages = table;
                }
                return s_messages;
            }
        }

        /// <summary>
        /// The text of a message key; def where the table has none (the key itself where def is
        /// null too). args, where given, fill the {0}.. places of the text.
        /// </summary>
        public static string msgGet(string key, string def, object args)
        {
            string text;
            if (key == null || !Messages.TryGetValue(key, out text))
                text = def ?? key;
            if (args != null && text != null)
            {
                try
                {
                    text = string.Format(CultureInfo.CurrentCulture, text, args as object[] ?? new[] { args });
                }
                catch (FormatException)
                {
                }
            }
            return text;
        }

        #endregion

        #region Settings

        private static DNode s_cfg;
        private static readonly object s_cfgLock = new object();

        /// <summary>Folder of the settings and message files; DALRELOR_DATA names another one.</summary>
        internal static string DataFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("DALRELOR_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalreLor");
                return dir;
            }
        }

        internal static string CfgFile => Path.Combine(DataFolder, "cfg.xml");

        /// <summary>The settings tree, read from the settings file on first use.</summary>
        internal static DNode CfgRoot
        {
            get
            {
                lock (s_cfgLock)
                {
                    if (s_cfg == null)
                    {
                        try
                        {
                            s_cfg = File.Exists(CfgFile) ? Data.FromXml(XElement.Load(CfgFile)) : DNode.Dir();
                        }
                        catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is FormatException || ex is UnauthorizedAccessException)
                        {
                            ExceptionLogger.logException(ex);
                            s_cfg = DNode.Dir();
                        }
                    }
                    return s_cfg;
                }
            }
        }

        /// <summary>Writes the settings tree to the settings file.</summary>
        internal static void CfgSave()
        {
            lock (s_cfgLock)
            {
                try
                {
                    Directory.CreateDirectory(DataFolder);
                    Data.ToXml(null, CfgRoot).Save(CfgFile);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    ExceptionLogger.logException(ex);
                }
            }
        }

        /// <summary>The settings entry at key (a string, string[] or DataKey), or null.</summary>
        public static DataItem cfgGet(object key)
        {
            lock (s_cfgLock)
                return DataItem.Wrap(CfgRoot.Find(Data.Path(key)));
        }

        /// <summary>Reads a setting as the type of val; val keeps its value where there is none.</summary>
        public static bool cfgGet<T>(object key, ref T val)
        {
            var item = cfgGet(key);
            return item != null && item.get(null, ref val);
        }

        /// <summary>Sets a setting and saves the settings; a null value removes the key.</summary>
        public static bool cfgSet(object key, object val)
        {
            bool done;
            lock (s_cfgLock)
                done = new DataItem(Module1.NodeRef(CfgRoot)).set(key, val);
            CfgSave();
            return done;
        }

        /// <summary>The names of the entries under key.</summary>
        public static bool cfgDir(object key, ref object[] keyLst)
        {
            var item = cfgGet(key);
            return item != null && item.dir(null, ref keyLst);
        }

        #endregion

        #region Units and numbers

        private static readonly double[] s_unitMm =
        {
            0.0, 25.4, 304.8, 1609344.0, 1.0, 10.0, 1000.0, 1e6, 25.4e-6, 0.0254, 914.4, 1e-7, 1e-6, 1e-3, 100.0, 1e4, 1e5, 1e12,
            1.495978707e14, 9.4607304725808e18, 3.0856775814913673e19,
        };

        /// <summary>Millimetres per unit of each length unit; 0 for units that are no lengths.</summary>
        internal static double UnitMm(lUnit u) => (int)u >= 0 && (int)u < s_unitMm.Length ? s_unitMm[(int)u] : 0.0;

        /// <summary>Converts val from unit into the drawing's unit; false for units that are no
        /// lengths.</summary>
        public static bool acad_unit_cv(ref double val, lUnit unit) => acad_unit_cv(ref val, unit, acad_insunit());

        public static bool acad_unit_cv(ref double val, lUnit from, lUnit to)
        {
            double f = UnitMm(from), t = UnitMm(to);
            if (f == 0.0 || t == 0.0)
                return false;
            val = val * f / t;
            return true;
        }

        /// <summary>Formats a number: decimal, scientific, engineering (feet and decimal inches),
        /// architectural (feet and fractional inches) or fractional.</summary>
        public static bool bravatecRtoS(ref string res, double val, lFormat fmt, int prec, bool withUnit)
        {
            if (double.IsNaN(val) || double.IsInfinity(val))
                return false;
            prec = Math.Max(0, Math.Min(prec, 15));
            var ci = CultureInfo.InvariantCulture;
            switch (fmt)
            {
                case lFormat.kScientific:
                    res = val.ToString("E" + prec, ci);
                    break;
                case lFormat.kEngineering:
                case lFormat.kArchitectural:
                {
                    double inch = Math.Abs(val);
                    int ft = (int)Math.Floor(inch / 12.0);
                    double rest = inch - ft * 12.0;
                    res = (val < 0 ? "-" : "") + ft + "'-" + (fmt == lFormat.kEngineering ? rest.ToString("F" + prec, ci) : Fraction(rest, prec)) + "\"";
                    break;
                }
                case lFormat.kFractional:
                    res = (val < 0 ? "-" : "") + Fraction(Math.Abs(val), prec);
                    break;
                default:
                    res = val.ToString("F" + prec, ci);
                    break;
            }
            if (withUnit)
            {
                string sh = acad_unit_sh(acad_insunit());
                if (!string.IsNullOrEmpty(sh) && fmt != lFormat.kEngineering && fmt != lFormat.kArchitectural)
                    res += " " + sh;
            }
            return true;
        }

        /// <summary>Whole part and a fraction with denominator 2^prec, e.g. 3 1/4.</summary>
        private static string Fraction(double v, int prec)
        {
            int den = 1 << Math.Min(prec, 8);
            int whole = (int)Math.Floor(v);
            int num = (int)Math.Round((v - whole) * den);
            if (num == den)
            {
                whole++;
                num = 0;
            }
            while (num > 0 && num % 2 == 0)
            {
                num /= 2;
                den /= 2;
            }
            return num == 0 ? whole.ToString(CultureInfo.InvariantCulture) : whole + " " + num + "/" + den;
        }

        #endregion

        #region Names, objects and files of the drawing

        private static readonly Dictionary<string, Ename> s_dict = new Dictionary<string, Ename>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Ename, DNode> s_objects = new Dictionary<Ename, DNode>();
        private static long s_lastName;

        internal static Ename NewName()
        {
            long n = System.Threading.Interlocked.Increment(ref s_lastName);
            return new Ename { PartLow = n, PartHigh = 1 };
        }

        /// <summary>The data of a drawing object, or null.</summary>
        internal static DNode ObjectNode(Ename e)
        {
            DNode n;
            lock (s_objects)
                return e != null && s_objects.TryGetValue(e, out n) ? n : null;
        }

        /// <summary>The named dictionary object at the path keyl; created where create is true.</summary>
        public static Ename dictObj(string[] keyl, bool create)
        {
            string k = string.Join("\u001f", keyl ?? new string[0]);
            lock (s_dict)
            {
                Ename e;
                if (!s_dict.TryGetValue(k, out e) && create)
                {
                    s_dict[k] = e = NewName();
                    lock (s_objects)
                        s_objects[e] = DNode.Dir();
                }
                return e;
            }
        }

        /// <summary>An object made from its generator data, placed by the matrix.</summary>
        public static Ename obj_make(DataItem Gen, Matrix3d Matrix, string layer)
        {
            if (Gen == null)
                return null;
            var n = Gen.Node.Clone();
            var item = new DataItem(Module1.NodeRef(n));
            if (Matrix != null)
                item.set("MTX", Matrix);
            if (layer != null)
                item.set("LAYER", layer);
            var e = NewName();
            lock (s_objects)
                s_objects[e] = n;
            return e;
        }

        /// <summary>Objects of the drawing whose generator type (entry TYPE) is libtype, by name
        /// (entry NAME), limited to names in names where given.</summary>
        public static Dictionary<string, Ename> libDwgObjects(string libtype, string[] names)
        {
            var r = new Dictionary<string, Ename>();
            lock (s_objects)
                foreach (var o in s_objects)
                {
                    var item = new DataItem(Module1.NodeRef(o.Value));
                    string type = null, name = null;
                    item.get("TYPE", ref type);
                    item.get("NAME", ref name);
                    if (name != null && string.Equals(type, libtype, StringComparison.OrdinalIgnoreCase)
                        && (names == null || names.Contains(name, StringComparer.OrdinalIgnoreCase)))
                        r[name] = o.Key;
                }
            return r;
        }

        /// <summary>Drops the drawing's library objects of the type (all with null) that no
        /// dictionary entry names.</summary>
        public static void lib_dwg_purge(string libtype)
        {
            lock (s_dict)
                lock (s_objects)
                {
                    var used = new HashSet<Ename>(s_dict.Values);
                    foreach (var o in s_objects.ToList())
                    {
                        string type = null;
                        new DataItem(Module1.NodeRef(o.Value)).get("TYPE", ref type);
                        if (!used.Contains(o.Key) && type != null && (libtype == null || string.Equals(type, libtype, StringComparison.OrdinalIgnoreCase)))
                            s_objects.Remove(o.Key);
                    }
                }
        }

        /// <summary>Interactive editing belongs to the host program; without one nothing is edited.</summary>
        public static bool editObj(ref Ename obj, string type, bool redraw)
        {
            return false;
        }

        /// <summary>The colour dialog belongs to the host program; without one it is cancelled (0)
        /// and the colour stays.</summary>
        public static int acadTruecolorDlg(ref Color color, bool allowByLayer)
        {
            return 0;
        }

        /// <summary>Files of the folder matching mask (e.g. "C:\\dir\\*.dwg"); flag 1 gives full
        /// paths, otherwise names.</summary>
        public static bool fileDir(ref string[] lst, string mask, int flag)
        {
            if (string.IsNullOrEmpty(mask))
                return false;
            string dir = Path.GetDirectoryName(mask);
            if (string.IsNullOrEmpty(dir))
                dir = ".";
            if (!Directory.Exists(dir))
                return false;
            var files = Directory.GetFiles(dir, Path.GetFileName(mask));
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            lst = flag == 1 ? files : files.Select(Path.GetFileName).ToArray();
            return lst.Length > 0;
        }

        /// <summary>Finds the file as given or in the program's data folders; path gets its full
        /// path.</summary>
        public static bool bravatec_file_find(string file, ref string path)
        {
            if (string.IsNullOrEmpty(file))
                return false;
            foreach (var dir in new[] { "", DataFolder, Path.GetDirectoryName(typeof(Main).Assembly.Location) })
            {
                string p = dir == null ? null : Path.Combine(dir, file);
                if (p != null && File.Exists(p))
                {
                    path = Path.GetFullPath(p);
                    return true;
                }
            }
            return false;
        }

        public static DimensionStyle acad_dimstyle_get(string dimstyle, bool overwrite)
        {
            return string.IsNullOrEmpty(dimstyle) ? null : DimensionStyle.Named(dimstyle);
        }

        /// <summary>The entry TXT of the generator data, or its type and name.</summary>
        public static bool objTxtGen(ref string[] res, DataItem pGen, Enum lunits, bool full, string sep)
        {
            if (pGen == null)
                return false;
            string[] txt = null;
            if (pGen.get("TXT", ref txt))
            {
                res = txt;
                return true;
            }
            string type = null, name = null;
            pGen.get("TYPE", ref type);
            pGen.get("NAME", ref name);
            var parts = new[] { type, name }.Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (parts.Length == 0)
                return false;
            res = full ? new[] { string.Join(sep ?? " ", parts) } : parts;
            return true;
        }

        /// <summary>The label of an object type from the message table (key OBJ_TYPE_typ).</summary>
        public static string objTypeLabel(string typ, string def)
        {
            return msgGet("OBJ_TYPE_" + typ, def == "-1" ? typ : def, null);
        }

        /// <summary>The name of a material from the settings (*MAT*, mat, NAME).</summary>
        public static string matBez(string mat, string def)
        {
            string name = null;
            if (cfgGet(new object[] { "*MAT*", mat, "NAME" }, ref name))
                return name;
            return def == "-1" ? mat : def;
        }

        /// <summary>The reference data of the given type in the settings (*ATE_REF*, type).</summary>
        public static bool ateRefSearch(ref DataItem refData, string type, bool create)
        {
            var found = cfgGet(new object[] { "*ATE_REF*", type });
            if (found == null && create)
            {
                cfgSet(new object[] { "*ATE_REF*", type }, new DataItem());
                found = cfgGet(new object[] { "*ATE_REF*", type });
            }
            if (found == null)
                return false;
            refData = found;
            return true;
        }

        #endregion
    }

    /// <summary>Records exceptions in the program's log file (log.txt in the data folder).</summary>
    public static class ExceptionLogger
    {
        private static readonly object s_lock = new object();

        internal static string LogFile => Path.Combine(Main.DataFolder, "log.txt");

        public static void logException(Exception ex)
        {
            if (ex == null)
                return;
            try
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(Main.DataFolder);
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + ex + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            System.Diagnostics.Trace.WriteLine(ex.ToString());
        }

        public static void logException(string message, Exception ex)
        {
            logException(new Exception(message, ex));
        }
    }
}
