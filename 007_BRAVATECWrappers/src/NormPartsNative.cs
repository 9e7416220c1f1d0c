// The norm-part layer under the wrappers: the catalogue index (NormDex), the profile geometry and
// solid operation creators and the codes they hand up, kept in managed code inside this assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using PRIBEREN.NetMath;

namespace Bravatec
{
    /// <summary>
    /// Catalogue units, numbered as the host's insertion units.
    /// </summary>
    internal enum lUnit
    {
        undefined = 0,
        inches = 1,
        millimeters = 4
    }
}

namespace BRAVATEC
{
    /// <summary>
    /// Solid operation codes as the catalogue names them.
    /// </summary>
    internal enum SolidOperation
    {
        kOperUndefined = 0,
        kOperExtrude = 1,
        kOperRotate = 2,
        kOperAlongPath = 3,
        kOperSphere = 4,
        kOperCone = 5,
        kOperCylinder = 6,
        kOperTetraeder = 7,
        kOperPyramide1 = 8,
        kOperPyramide2 = 9,
        kOperQuader = 10,
        kOperPolygon = 11,
        kOperUnion = 12,
        kOperSubtract = 13,
        kOperSection = 14,
        kOperSlice = 15,
        kOperTransform = 16,
        kOperColor = 17,
        kOperTorus = 18,
        kOperLayer = 19,
        kOperSolid = 20,
        kOperProject = 21,
        kOperCrossSection = 22,
        kOperImport = 23,
        kOperSliceAll = 24,
        kOperAlongPath2 = 25,
    }
}

namespace priberen.norm_parts
{
    /// <summary>
    /// Norm filter codes of the catalogue; the last seven are profile categories.
    /// </summary>
    internal enum NORM_FILTER_N
    {
        NONE = 0,
        DEPRECATED = 1,
        MANUFACTURER = 2,
        CHINA = 3,
        RUSSIA = 4,
        ENGLAND = 5,
        SWISS = 6,
        USA = 7,
        DIN_EN_ISO_MANUFACTURER = 8,
        EUROPE = 9,
        NORMAL_TRAGPROFIL = 10,
        LAGENPROFIL = 11,
        STUETZENPROFIL = 12,
        RINNENPROFIL = 13,
        SONDERPROFIL = 14,
        TRAPEZBLECHPROFIL = 15,
        ZUBEHOER = 16
    }

    internal enum InsertionPositions
    {
        BOTTOM_LEFT = 0,
        BOTTOM_MIDDLE = 1,
        BOTTOM_RIGHT = 2,
        CENTER_LEFT = 3,
        CENTER_MIDDLE = 4,
        CENTER_RIGHT = 5,
        TOP_LEFT = 6,
        TOP_MIDDLE = 7,
        TOP_RIGHT = 8,
        ORIGIN = 9
    }

    /// <summary>
    /// A contour vertex; Bulge is tan(sweep/4) of the arc to the next vertex, 0 for a line.
    /// </summary>
    internal struct Vertex
    {
        internal double X;
        internal double Y;
        internal double Bulge;
    }

    /// <summary>
    /// Block that stands for a list of closed loops (List&lt;List&lt;Vertex&gt;&gt;) held by its
    /// creator; it is valid until the creator is finalized.
    /// </summary>
    internal struct LayoutBlock24
    {
        internal IntPtr _Loops;

        internal static LayoutBlock24 Hold(List<List<Vertex>> loops)
        {
            return new LayoutBlock24 { _Loops = GCHandle.ToIntPtr(GCHandle.Alloc(loops)) };
        }

        internal List<List<Vertex>> Loops => _Loops == IntPtr.Zero ? new List<List<Vertex>>() : (List<List<Vertex>>)GCHandle.FromIntPtr(_Loops).Target;

        internal void Release()
        {
            if (_Loops != IntPtr.Zero)
                GCHandle.FromIntPtr(_Loops).Free();
            _Loops = IntPtr.Zero;
        }
    }

    /// <summary>
    /// One solid operation as the catalogue describes it, with its values worked out for the
    /// requested size and length.
    /// </summary>
    internal sealed class NativeSolidOperation
    {
        internal BRAVATEC.SolidOperation Type;
        internal List<double> DoubleData;
        internal List<string> StringData;
        internal LayoutBlock24 Region;
        internal double RegionOffset;
    }

    /// <summary>
    /// The norm-part catalogue: NormParts.xml in the given folder, read once per folder. Families
    /// are Node elements (type CATEGORY, GROUP or NORM) with a stack; a NORM node holds its texts,
    /// variants, sizes (named dimensions), contour and solid operations. Values are arithmetic
    /// expressions over the size's dimensions, L (length), C (clamp size) and R (radius).
    /// </summary>
    internal static class NormDex
    {
        internal const string FileName = "NormParts.xml";

        private static readonly Dictionary<string, XElement> _Catalogues = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Language alias of the last tree read; texts fall back to the first one given.
        /// </summary>
        internal static string Language = "";

        internal static XElement Load(string folder)
        {
            string path = Path.Combine(folder ?? "", FileName);
            lock (_Catalogues)
            {
                if (!_Catalogues.TryGetValue(path, out XElement root))
                {
                    if (!File.Exists(path))
                        throw new FileNotFoundException("Norm-part catalogue not found", path);
                    root = XDocument.Load(path).Root;
                    _Catalogues[path] = root;
                }
                return root;
            }
        }

        /// <summary>
        /// Searches every catalogue read so far.
        /// </summary>
        internal static XElement FindLoaded(string stack)
        {
            lock (_Catalogues)
            {
                return _Catalogues.Values.Select(root => FindNorm(root, stack)).FirstOrDefault(node => node != null);
            }
        }

        internal static XElement FindNorm(XElement root, string stack)
        {
            return root.Descendants("Node").FirstOrDefault(node => (string)node.Attribute("type") == "NORM" && (string)node.Attribute("stack") == stack);
        }

        internal static XElement FindSize(XElement norm, string nominalSize)
        {
            return norm?.Elements("Size").FirstOrDefault(size => (string)size.Attribute("name") == nominalSize);
        }

        internal static string Text(XElement element, string language)
        {
            var texts = element.Elements("Text").ToList();
            var text = texts.FirstOrDefault(t => string.Equals((string)t.Attribute("lang"), language, StringComparison.OrdinalIgnoreCase)) ?? texts.FirstOrDefault();
            return text?.Value ?? "";
        }

        internal static double Number(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The size's dimensions (every attribute but its name, lengths and radius bounds) and the
        /// request's length, clamp size and radius.
        /// </summary>
        internal static Dictionary<string, double> Variables(XElement size, double length, double clampSize, double radius)
        {
            var variables = new Dictionary<string, double> { { "L", length }, { "C", clampSize }, { "R", radius } };
            foreach (var attribute in size.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (name != "name" && name != "lengths" && name != "radiusMin" && name != "radiusMax")
                    variables[name] = Evaluate(attribute.Value, variables);
            }
            return variables;
        }

        internal static List<double> Values(string list, Dictionary<string, double> variables)
        {
            return (list ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(value => Evaluate(value, variables)).ToList();
        }

        internal static List<List<Vertex>> Loops(XElement owner, Dictionary<string, double> variables)
        {
            var loops = new List<List<Vertex>>();
            foreach (var loop in owner.Elements("Loop"))
            {
                loops.Add(loop.Elements("V").Select(v => new Vertex
                {
                    X = Evaluate((string)v.Attribute("x"), variables),
                    Y = Evaluate((string)v.Attribute("y"), variables),
                    Bulge = v.Attribute("bulge") == null ? 0 : Evaluate((string)v.Attribute("bulge"), variables)
                }).ToList());
            }
            return loops;
        }

        /// <summary>
        /// Evaluates +, -, *, / and parentheses over numbers and variable names.
        /// </summary>
        internal static double Evaluate(string expression, Dictionary<string, double> variables)
        {
            int position = 0;
            double value = Sum(expression, ref position, variables);
            if (position != expression.Length)
                throw new FormatException($"Unexpected '{expression.Substring(position)}' in '{expression}'");
            return value;
        }

        private static double Sum(string s, ref int i, Dictionary<string, double> variables)
        {
            double value = Product(s, ref i, variables);
            while (i < s.Length && (s[i] == '+' || s[i] == '-'))
            {
                char op = s[i++];
                double right = Product(s, ref i, variables);
                value = op == '+' ? value + right : value - right;
            }
            return value;
        }

        private static double Product(string s, ref int i, Dictionary<string, double> variables)
        {
            double value = Factor(s, ref i, variables);
            while (i < s.Length && (s[i] == '*' || s[i] == '/'))
            {
                char op = s[i++];
                double right = Factor(s, ref i, variables);
                value = op == '*' ? value * right : value / right;
            }
            return value;
        }

        private static double Factor(string s, ref int i, Dictionary<string, double> variables)
        {
            if (i >= s.Length)
                throw new FormatException($"Incomplete expression '{s}'");
            if (s[i] == '-')
            {
                i++;
                return -Factor(s, ref i, variables);
            }
            if (s[i] == '(')
            {
                i++;
                double value = Sum(s, ref i, variables);
                if (i >= s.Length || s[i] != ')')
                    throw new FormatException($"Missing ')' in '{s}'");
                i++;
                return value;
            }
            int start = i;
            if (char.IsLetter(s[i]) || s[i] == '_')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                    i++;
                string name = s.Substring(start, i - start);
                if (!variables.TryGetValue(name, out double value))
                    throw new FormatException($"Unknown dimension '{name}' in '{s}'");
                return value;
            }
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || ((s[i] == 'e' || s[i] == 'E') && i > start)))
                i++;
            return Number(s.Substring(start, i - start));
        }
    }

    /// <summary>
    /// Works out the contour and the insertion points of one profile size.
    /// </summary>
    internal unsafe struct CreateProfileGeometry
    {
        private LayoutBlock24 _Contour;
        private IntPtr _InsertionPoints;

        internal static void Run(CreateProfileGeometry* self, string folder, string stack, string nominalSize, string variant, double radius)
        {
            XElement norm = NormDex.FindNorm(NormDex.Load(folder), stack);
            XElement size = NormDex.FindSize(norm, nominalSize);
            XElement contour = size == null ? null : norm.Element("Contour");
            self->_Contour = LayoutBlock24.Hold(contour == null ? new List<List<Vertex>>() : NormDex.Loops(contour, NormDex.Variables(size, 0, 0, radius)));
            var points = new List<Tuple<InsertionPositions, double, double>>();
            if (contour != null)
            {
                // The nine points of the contour's bounding box, then the profile origin.
                var segments = new List<List<ISegment2D>>();
                BRAVATEC.Wrappers.TypeConverter.convert(segments, &self->_Contour);
                BBox2D box = segments.SelectMany(loop => loop).ExtendBBox(new BBox2D());
                double[] xs = { box.Min.X, (box.Min.X + box.Max.X) / 2, box.Max.X };
                double[] ys = { box.Min.Y, (box.Min.Y + box.Max.Y) / 2, box.Max.Y };
                for (int row = 0; row < 3; row++)
                    for (int column = 0; column < 3; column++)
                        points.Add(Tuple.Create((InsertionPositions)(row * 3 + column), xs[column], ys[row]));
                points.Add(Tuple.Create(InsertionPositions.ORIGIN, 0.0, 0.0));
            }
            self->_InsertionPoints = GCHandle.ToIntPtr(GCHandle.Alloc(points));
        }

        internal static LayoutBlock24* GetContour(CreateProfileGeometry* self)
        {
            return &self->_Contour;
        }

        internal static List<Tuple<InsertionPositions, double, double>> GetInsertionPoints(CreateProfileGeometry* self)
        {
            return (List<Tuple<InsertionPositions, double, double>>)GCHandle.FromIntPtr(self->_InsertionPoints).Target;
        }

        internal static void Finalize(CreateProfileGeometry* self)
        {
            self->_Contour.Release();
            if (self->_InsertionPoints != IntPtr.Zero)
                GCHandle.FromIntPtr(self->_InsertionPoints).Free();
            self->_InsertionPoints = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Works out the solid operations of one norm part for a size, length and clamp size.
    /// </summary>
    internal unsafe struct CreateSolidOperations
    {
        private IntPtr _Operations;

        internal static void Run(CreateSolidOperations* self, string folder, string stack, string nominalSize, string variant, double length, double clampSize)
        {
            XElement norm = NormDex.FindNorm(NormDex.Load(folder), stack);
            XElement size = NormDex.FindSize(norm, nominalSize);
            var operations = new List<NativeSolidOperation>();
            if (size != null && norm.Element("Solid") != null)
            {
                var variables = NormDex.Variables(size, length, clampSize, 0);
                foreach (var operation in norm.Element("Solid").Elements("Operation"))
                {
                    // contour="true" takes the family's contour as the operation's region.
                    XElement loopOwner = (bool?)operation.Attribute("contour") == true ? norm.Element("Contour") : operation;
                    operations.Add(new NativeSolidOperation
                    {
                        Type = (BRAVATEC.SolidOperation)Enum.Parse(typeof(BRAVATEC.SolidOperation), (string)operation.Attribute("type")),
                        DoubleData = NormDex.Values((string)operation.Attribute("values"), variables),
                        StringData = ((string)operation.Attribute("strings") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        Region = LayoutBlock24.Hold(NormDex.Loops(loopOwner, variables)),
                        RegionOffset = operation.Attribute("offset") == null ? 0 : NormDex.Evaluate((string)operation.Attribute("offset"), variables)
                    });
                }
            }
            self->_Operations = GCHandle.ToIntPtr(GCHandle.Alloc(operations));
        }

        internal static List<NativeSolidOperation> GetOperations(CreateSolidOperations* self)
        {
            return (List<NativeSolidOperation>)GCHandle.FromIntPtr(self->_Operations).Target;
        }

        internal static void Finalize(CreateSolidOperations* self)
        {
            if (self->_Operations == IntPtr.Zero)
                return;
            foreach (var operation in GetOperations(self))
                operation.Region.Release();
            GCHandle.FromIntPtr(self->_Operations).Free();
            self->_Operations = IntPtr.Zero;
        }
    }
}
