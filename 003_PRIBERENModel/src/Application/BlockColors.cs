/*
 * Holds the three contour colours (cut, notch, help) and loads them from a Settings.xml file in a
 * given folder, falling back to registry values, which in turn fall back to the built-in defaults.
 * XML serialization goes through the string Html properties, because the Color properties
 * themselves are marked XmlIgnore. Writing saves the current colours back to the same file name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using DalreLor;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Text;

namespace PRIBEREN.Model.Application
{
    [Serializable]
    public sealed class BlockColors
    {
        private static readonly Color _DefaultCutContourColor = Color.Red;
        private static readonly Color _DefaultNotchContourColor = Color.Lime;
        private static readonly Color _DefaultHelpContourColor = Color.Magenta;

        private const string _XmlFileName = @"Settings.xml";

        /// <summary>
        /// Registry-only path: each colour is read as an HTML colour string, with the built-in
        /// default as the fallback when the value is absent.
        /// </summary>
        public static BlockColors ReadFrom(ApplicationRegistry registry)
        {
            var res = new BlockColors();
            res.CutContourColor = GetDefaultCutContourColor(registry);
            res.NotchContourColor = GetDefaultNotchContourColor(registry);
            res.HelpContourColor = GetDefaultHelpContourColor(registry);
            return res;
        }

        /// <summary>
        /// The XML file takes precedence; ReadXml returns null when the folder or file is missing
        /// or unreadable, and the registry is used only then.
        /// </summary>
        public static BlockColors ReadFrom(string folderPath, ApplicationRegistry registry)
        {
            return ReadXml(folderPath) ?? ReadFrom(registry);
        }

        /// <summary>
        /// Skipped by XmlSerializer because it cannot serialize Color; the CutContourColorHtml
        /// string property carries this value in the file.
        /// </summary>
        [XmlIgnore]
        public Color CutContourColor { get; set; } = _DefaultCutContourColor;

        [XmlIgnore]
        public Color NotchContourColor { get; set; } = _DefaultNotchContourColor;

        [XmlIgnore]
        public Color HelpContourColor { get; set; } = _DefaultHelpContourColor;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer; the property initializers supply
        /// the default colours.
        /// </summary>
        public BlockColors()
        {            
        }

        public static Color GetDefaultCutContourColor(ApplicationRegistry registry)
        {
            // The default is turned into an HTML string so the registry lookup and its fallback go
            // through the same FromHtml parse, e.g. Color.Red becomes "Red" and parses back to
            // Red.
            var htmlColor = registry.ReadString("CutContourColor", ColorTranslator.ToHtml(_DefaultCutContourColor));
            return ColorTranslator.FromHtml(htmlColor);
        }

        public static Color GetDefaultNotchContourColor(ApplicationRegistry registry)
        {
            var htmlColor = registry.ReadString("NotchContourColor", ColorTranslator.ToHtml(_DefaultNotchContourColor));
            return ColorTranslator.FromHtml(htmlColor);
        }

        public static Color GetDefaultHelpContourColor(ApplicationRegistry registry)
        {
            var htmlColor = registry.ReadString("HelpContourColor", ColorTranslator.ToHtml(_DefaultHelpContourColor));
            return ColorTranslator.FromHtml(htmlColor);
        }

        /// <summary>
        /// Serialized form of CutContourColor; the setter parses the string read from XML back into
        /// a Color.
        /// </summary>
        public string CutContourColorHtml
        {
            get => ColorTranslator.ToHtml(CutContourColor);
            set => CutContourColor = ColorTranslator.FromHtml(value);
        }

        public string NotchContourColorHtml
        {
            get => ColorTranslator.ToHtml(NotchContourColor);
            set => NotchContourColor = ColorTranslator.FromHtml(value);
        }

        public string HelpContourColorHtml
        {
            get => ColorTranslator.ToHtml(HelpContourColor);
            set => HelpContourColor = ColorTranslator.FromHtml(value);
        }

        /// <summary>
        /// Returns null instead of throwing for a missing folder, a missing file or any
        /// deserialization error, which lets ReadFrom fall back to the registry.
        /// </summary>
        public static BlockColors ReadXml(string xmlFolderPath)
        {
            if (!Directory.Exists(xmlFolderPath))
            {
                return null;
            }

            string xmlPath = PathUtils.AddBackslash(xmlFolderPath) + _XmlFileName;
            if (!File.Exists(xmlPath))
            {
                return null;
            }

            FileStream fs = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
            BlockColors res = null;
            try
            {
                XmlSerializer xsXml = new XmlSerializer(typeof(BlockColors));
                res = (BlockColors)xsXml.Deserialize(fs);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Closes the stream on every path, including the early return from the catch
                // block.
                fs.Close();
            }
            return res;
        }

        /// <summary>
        /// Creates or overwrites Settings.xml in the folder; serialization errors are logged rather
        /// than thrown, so callers get no failure signal.
        /// </summary>
        public void WriteXml(string folderPath)
        {
            string xmlPath = PathUtils.AddBackslash(folderPath) + _XmlFileName;
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            // Written as ISO-8859-1; the XML declaration records this encoding, so ReadXml decodes
            // it correctly.
            xmlSettings.Encoding = Encoding.GetEncoding(@"ISO-8859-1");
            using (XmlWriter xmlWriter = XmlWriter.Create(xmlPath, xmlSettings))
            {
                XmlSerializer xsXml = new XmlSerializer(typeof(BlockColors));
                try
                {
                    xsXml.Serialize(xmlWriter, this);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logException(ex);
                }
                finally
                {
                    xmlWriter.Flush();
                }
            }
        }

    }
}
