/*
 * Loads, keeps and saves a library of material families and the materials built from them, with
 * one active instance used for static lookups. Only the family table is serialized. Read
 * deserializes it from materialdb.xml or starts empty, Init merges in the built-in family defaults
 * and rebuilds the family and material lists, and Save writes the table back. SetPlatformName and
 * SetPlatformRenderStyleName edit a family and regenerate the table, so a later Save persists the
 * change. The static active instance is set by the last static initializer, after the default
 * tables it depends on already exist.
 */
using PRIBEREN.Model.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace PRIBEREN.Model.Libraries
{
    [DataContract]
    public class MaterialLib
    {
        /// <summary>
        /// This is the only serialized state. It is keyed by family internal name, and its tuple
        /// items are laid out as CreateData writes them: display names, platform name, render style
        /// name, light preview color and dark preview color. The setters replace it wholesale
        /// rather than patching it.
        /// </summary>
        [DataMember]
        private Dictionary<string, Tuple<string, string, string, Color, Color>> _FamiliesData;

        /// <summary>
        /// Rebuilt from _FamiliesData by Init and never serialized, so it has to be recreated after
        /// each deserialization.
        /// </summary>
        private List<MaterialFamily> _Families;

        /// <summary>
        /// Built only from _DefaultMaterialsData in Init, so materials themselves are never loaded
        /// from or written to the file.
        /// </summary>
        private List<Material> _Materials;

        private const string _MaterialFileName = "materialdb.xml";

        /// <summary>
        /// The path is prefixed directly to the file name with no separator, so it must end with
        /// one: "lib/" gives "lib/materialdb.xml", and an empty path gives a name relative to the
        /// working directory. A missing file or any read error yields a fresh default library.
        /// Either way the result becomes the active instance and remembers the file, so Save writes
        /// back to the same place even after a failed read.
        /// </summary>
        public static MaterialLib Read(string path)
        {
            string file = path + _MaterialFileName;
            MaterialLib materialLib;
            try
            {
                if (File.Exists(file))
                {
                    using (XmlReader reader = XmlReader.Create(file))
                    {
                        materialLib = new DataContractSerializer(typeof(MaterialLib)).ReadObject(reader) as MaterialLib;
                    }
                }
                else
                {
                    materialLib = new MaterialLib();
                }
            }
            catch (Exception e)
            {
				DalreLor.ExceptionLogger.logException(e);
                materialLib = new MaterialLib();
            }
            // Assigned after the try because deserialization runs neither the constructor nor
            // field initializers, so a loaded instance would otherwise hold null here.
            materialLib._FileName = file;
            _ActiveInstance = materialLib;
            return materialLib;
        }

        /// <summary>
        /// Searches the active instance's materials by internal name and returns null when none
        /// matches; the exception covers only a missing active instance.
        /// </summary>
        public static Material Find(string internalName)
        {
            if (_ActiveInstance == null)
            {
                throw new Exception("No active material library");
            }

            return _ActiveInstance._Materials.Find((m) => m.InternalName == internalName);
        }
        
        private string _FileName = "";

        private MaterialLib()
        {
            Init();
        }

        /// <summary>
        /// DataContractSerializer creates the object without calling the constructor, so this
        /// callback is what builds _Families and _Materials for a loaded library.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized (StreamingContext context)
        {
            Init();
        }

        /// <summary>
        /// Runs three steps in this order: fill _FamiliesData with any default families it lacks,
        /// build the family list from it, then build the materials, which need the families to
        /// resolve their family names. Stored entries are kept, so saved edits survive; for
        /// example, a file holding only "Alu" gains the other 14 default families.
        /// </summary>
        private void Init()
        {
            if (this._FamiliesData == null)
            {
                this._FamiliesData = new Dictionary<string, Tuple<string, string, string, Color, Color>>();
            }

            foreach (KeyValuePair<string, Tuple<string, string, string, Color, Color>> keyValuePair in _DefaultFamiliesData)
            {
                if (!_FamiliesData.ContainsKey(keyValuePair.Key))
                {
                    _FamiliesData.Add(keyValuePair.Key, Tuple.Create(
                        keyValuePair.Value.Item1, 
                        keyValuePair.Value.Item2,
                        keyValuePair.Value.Item3,
                        keyValuePair.Value.Item4,
                        keyValuePair.Value.Item5));
                }
            }

            this._Families = new List<MaterialFamily>();

            foreach (KeyValuePair<string, Tuple<string, string, string, Color, Color>> fdata1 in this._FamiliesData)
            {
                // For keys that are default families, the first tuple item comes from the defaults
                // rather than the stored data; families not among the defaults keep their stored
                // value. The remaining items always come from the stored data.
                string platformName;
                if (_DefaultFamiliesData.TryGetValue(fdata1.Key, out var fdata2))
                {
                    platformName = fdata2.Item1;
                }
                else
                {
                    platformName = fdata1.Value.Item1;
                }

                this._Families.Add(new MaterialFamily(
                    fdata1.Key, 
                    platformName, 
                    fdata1.Value.Item2, 
                    fdata1.Value.Item3, 
                    fdata1.Value.Item4, 
                    fdata1.Value.Item5));
            }

            this._Materials = new List<Material>();

            // Only default materials are created, one per entry, in the dictionary's enumeration
            // order.
            foreach (KeyValuePair<string, Tuple<string, string>> keyValuePair in _DefaultMaterialsData)
            {
                MaterialFamily family = this._Families.Find((MaterialFamily f) => f.InternalName == keyValuePair.Value.Item2);

                // A non-empty family name that matches no family throws and aborts Init, and with
                // it the construction or load; an empty name passes this check with family null.
                if (!string.IsNullOrEmpty(keyValuePair.Value.Item2) && family == null)
                {
                    throw new Exception("Unknown family: " + keyValuePair.Value.Item2);
                }

                // A static Material that shares an internal name with this entry is passed through
                // Material.SetData with this library's display names and family instead of a new
                // Material being created.
                Material material = _ConstantMaterials.Find((Material m) => m.InternalName == keyValuePair.Key);

                if (material == null)
                {
                    _Materials.Add(new Material(keyValuePair.Key, keyValuePair.Value.Item1, family));
                }
                else
                {
                    _Materials.Add(Material.SetData(material, keyValuePair.Value.Item1, family));
                }
            }
        }

        public string FileName
        {
            get { return _FileName; }
        }

        /// <summary>
        /// Wraps the live list rather than a copy, so the MaterialFamily objects returned are the
        /// same ones the setters modify.
        /// </summary>
        public IReadOnlyCollection<MaterialFamily> Families
        {
            get { return new ReadOnlyCollection<MaterialFamily>(this._Families); }
        }

        /// <summary>
        /// Acts only when the name actually changes. It then rebuilds _FamiliesData from every
        /// family so that Save picks up the edit. The family is not checked to belong to this
        /// library.
        /// </summary>
        public void SetPlatformName(MaterialFamily family, string newPlatformName)
        {
            if (!string.Equals(family.PlatformName, newPlatformName))
            {
                family.PlatformName = newPlatformName;
                this._FamiliesData = CreateData(this._Families);
            }
        }

        /// <summary>
        /// Returns null when no family has that internal name.
        /// </summary>
        public MaterialFamily FindFamily(string familyName)
        {
            return this._Families.FirstOrDefault(f => f.InternalName == familyName);
        }

        /// <summary>
        /// Follows the same pattern as SetPlatformName, but for the render style name.
        /// </summary>
        public void SetPlatformRenderStyleName(MaterialFamily family, string newRenderStyleName)
        {
            if (!string.Equals(family.PlatformRenderStyleName, newRenderStyleName))
            {
                family.PlatformRenderStyleName = newRenderStyleName;
                this._FamiliesData = CreateData(this._Families);
            }
        }

        /// <summary>
        /// Dictionary.Add throws if two families share an internal name.
        /// </summary>
        private static Dictionary<string, Tuple<string, string, string, Color, Color>> CreateData(
            IReadOnlyCollection<MaterialFamily> families)
        {
            var data = new Dictionary<string, Tuple<string, string, string, Color, Color>>();
            
            foreach (var f in families)
            {
                data.Add(f.InternalName, Tuple.Create(f.DisplayNames, f.PlatformName, f.PlatformRenderStyleName, f.PreviewColorLight, f.PreviewColorDark));
            }

            return data;
        }

        /// <summary>
        /// Returns false without writing when no file name is set. The XML is indented and encoded
        /// as ISO-8859-1, and any write failure is logged and reported as false rather than thrown.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(_FileName))
            {
                return false;
            }
            try
            {
                var path = _FileName;
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = Encoding.GetEncoding("ISO-8859-1");
                using (XmlWriter w = XmlWriter.Create(path, settings))
                {
                    var serializer = new DataContractSerializer(this.GetType());
                    serializer.WriteObject(w, this);
                    w.Flush();
                    return true;
                }
            }
            catch(Exception e)
            {
				DalreLor.ExceptionLogger.logException(e);
                return false;
            }
        }

        /// <summary>
        /// Each of these category properties filters the materials by a capability flag of their
        /// family and copies the matches into a new list on every access, so each result is a
        /// snapshot.
        /// </summary>
        public IReadOnlyCollection<Material> BarMaterials
        {
            get { return new ReadOnlyCollection<Material>((from m in this._Materials where m.Family.CanBar select m).ToList()); }
        }

        public IReadOnlyCollection<Material> FastenerMaterials
        {
            get { return new ReadOnlyCollection<Material>((from m in this._Materials where m.Family.CanFastener select m).ToList()); }
        }

        public IReadOnlyCollection<Material> GlassMaterials
        {
            get { return new ReadOnlyCollection<Material>((from m in this._Materials where m.Family.CanGlass select m).ToList()); }
        }

        public IReadOnlyCollection<Material> GlassSpacerMaterials
        {
            get { return new ReadOnlyCollection<Material>((from m in this._Materials where m.Family.CanGlassSpacer select m).ToList()); }
        }

        public IReadOnlyCollection<Material> PanelMaterials
        {
            get { return new ReadOnlyCollection<Material>((from m in this._Materials where m.Family.CanPanel select m).ToList()); }
        }

        public IReadOnlyCollection<Material> PanelSpacerMaterials
        {
            get { return new ReadOnlyCollection<Material>((from m in this._Materials where m.Family.CanPanelSpacer select m).ToList()); }
        }

        /// <summary>
        /// These static materials are reused by Init through Material.SetData whenever one shares
        /// an internal name with a default material entry.
        /// </summary>
        private static List<Material> _ConstantMaterials = new List<Material>()
        {
            Material.Multi,
            Material.Unknown,
            Material.Generic,
            Material.Alu,
            Material.Steel,
            Material.Rubber,
            Material.PlasticBlack,
            Material.Nylon,
            Material.StainlessSteel_A2,
            Material.StainlessSteel_A4,
            Material.StainlessSteel_A5,
            Material.Copper,
            Material.Float,
            Material.Ins_Thermix_TX_Pro,
            Material.Ins_Wood,
            Material.PanelInsulation,
        };

        /// <summary>
        /// The built-in family table that Init merges into every library. Its tuples use the same
        /// layout as _FamiliesData, and their first items also override stored values for these
        /// keys.
        /// </summary>
        private static IReadOnlyDictionary<string, Tuple<string, string, string, Color, Color>> _DefaultFamiliesData = new Dictionary<string, Tuple<string, string, string, Color, Color>>()
        {
            { "Generic", Tuple.Create("de|Generisch;en|Generic", "1:Generic\n", "1:Generic\n", Color.FromArgb(0, 0, 0), Color.FromArgb(255, 255, 255)) },
            { "Alu", Tuple.Create("de|Aluminium;en|Aluminum", "1:Aluminum 6061\n", "1:Aluminum - Polished\n", Color.FromArgb(173, 221, 247), Color.FromArgb(173, 221, 247)) },
            { "Steel", Tuple.Create("de|Stahl;en|Steel", "1:Steel, Galvanized\n", "1:Galvanized\n", Color.FromArgb(215, 235, 210), Color.FromArgb(215, 235, 210)) },
            { "StainlessSteel", Tuple.Create("de|Edelstahl;en|Stainless steel", "1:Stainless Steel\n", "1:Honed\n", Color.FromArgb(215, 235, 210), Color.FromArgb(215, 235, 210)) },
            { "EPDM", Tuple.Create("EPDM", "1:Rubber\n", "1:Rubber - Black\n", Color.FromArgb(99, 100, 102), Color.FromArgb(99, 100, 102)) },
            { "Nylon", Tuple.Create("Nylon", "1:Nylon 6/6\n", "1:Beige\n", Color.FromArgb(248, 246, 176), Color.FromArgb(248, 246, 176)) },
            { "Plastic", Tuple.Create("de|Kunststoff;en|Plastic", "1:ABS Plastic\n", "1:Beige\n", Color.FromArgb(248, 246, 176), Color.FromArgb(248, 246, 176)) },
            { "Copper", Tuple.Create("de|Kupfer;en|Copper", "1:Copper\n", "1:Copper - Satin\n", Color.FromArgb(215, 235, 210), Color.FromArgb(215, 235, 210)) },
            { "NiCu", Tuple.Create("de|Nickel-Kupfer;en|Nickel-copper", "1:Nickel-Copper Alloy 400\n", "1:Chrome - Polished\n", Color.FromArgb(215, 235, 210), Color.FromArgb(215, 235, 210)) },

            { "GlassFloat", Tuple.Create("de|Glas - Float;en|Glass - Float", "1:Glass\n", "1:Clear - Yellow\n", Color.FromArgb(0, 128, 255), Color.FromArgb(0, 128, 255)) },
            { "GlassESG", Tuple.Create("de|Glas - ESG;en|Glass - ESG", "1:Glass\n", "1:Clear - Blue\n", Color.FromArgb(0, 128, 255), Color.FromArgb(0, 128, 255)) },
            { "GlassVSG", Tuple.Create("de|Glas - VSG;en|Glass - VSG", "1:Glass\n", "1:Clear - Green 1\n", Color.FromArgb(0, 128, 255), Color.FromArgb(0, 128, 255)) },

            { "GlassSpacer", Tuple.Create("de|Glas - Randverbund;en|Spacer glass", "1:Generic\n", "1:Black\n", Color.FromArgb(0, 128, 255), Color.FromArgb(0, 128, 255)) },

            { "PanelInsulation", Tuple.Create("de|Paneel - Füllung;en|Panel infill", "1:Generic\n", "1:Cyan\n", Color.FromArgb(0, 128, 255), Color.FromArgb(0, 128, 255)) },
            { "PanelSpacer", Tuple.Create("de|Paneel - Randverbund;en|Spacer panel", "1:Generic\n", "1:Birch - Natural Polished\n", Color.FromArgb(0, 128, 255), Color.FromArgb(0, 128, 255)) },
        };

        /// <summary>
        /// Built-in materials keyed by internal name. The first item holds display names and the
        /// second a family key, which must be present in the family table or Init throws.
        /// </summary>
        private static IReadOnlyDictionary<string, Tuple<string, string>> _DefaultMaterialsData = new Dictionary<string, Tuple<string, string>>()
        {
            { "Multi", Tuple.Create("de|Unterschiedlich;en|Different;", "Generic") },
            { "Unknown", Tuple.Create("de|Unbekannt;en|Unknown", "Generic") },
            { "Generic", Tuple.Create("de|Generisch;en|Generic", "Generic") },

            { "Alu", Tuple.Create("de|Aluminium;en|Aluminum", "Alu") },
            { "AluMg1", Tuple.Create("de|Aluminium AlMg1;en|Aluminum AlMg1", "Alu") },
            { "AluMg3", Tuple.Create("de|Aluminium AlMg3;en|Aluminum AlMg3", "Alu") },

            { "Steel", Tuple.Create("de|Stahl;en|Steel", "Steel") },
            { "SteelGalvanized", Tuple.Create("de|Stahl verzinkt;en|Steel galvanized", "Steel") },

            { "StainlessSteel", Tuple.Create("de|Edelstahl A2;en|Stainless steel A2", "StainlessSteel") },
            { "StainlessSteel_A4", Tuple.Create("de|Edelstahl A4;en|Stainless steel A4", "StainlessSteel") },
            { "StainlessSteel_A5", Tuple.Create("de|Edelstahl A5;en|Stainless steel A5", "StainlessSteel") },

            { "Rubber", Tuple.Create("EPDM", "EPDM") },

            { "PlasticBlack", Tuple.Create("de|Kunststoff;en|Plastic", "Plastic") },

            { "Nylon", Tuple.Create("Nylon", "Nylon") },

            { "Copper", Tuple.Create("de|Kupfer;en|Copper", "Copper") },
            { "NiCu_400", Tuple.Create("de|Nickel-Kupfer;en|Nickel-copper", "NiCu") },

            { "Float", Tuple.Create("de|Float;en|Float", "GlassFloat") },
            { "Float_ScreenPrint", Tuple.Create("de|Float Siebdruck;en|Float screen print", "GlassFloat") },

            { "ESG", Tuple.Create("de|ESG;en|Toughened safety", "GlassESG") },
            { "_ESG_polished", Tuple.Create("de|ESG geschliffen;en|Toughened safety polished", "GlassESG") },
            { "_ESG_lined", Tuple.Create("de|ESG gesäumt;en|Toughened safety hemmed", "GlassESG") },

            { "_VSG_Float_0_38", Tuple.Create("de|VSG aus Float 0.38;en|Laminated safety from float 0.38", "GlassVSG") },
            { "_VSG_Float_0_76", Tuple.Create("de|VSG aus Float 0.76;en|Laminated safety from float 0.76", "GlassVSG") },
            { "_VSG_TVG_0_38", Tuple.Create("de|VSG aus TVG 0.38;en|Laminated safety from thermally strength 0.38", "GlassVSG") },
            { "_VSG_TVG_0_76", Tuple.Create("de|VSG aus TVG 0.76;en|Laminated safety from thermally strength 0.76", "GlassVSG") },

            { "_Ins_Thermix_TX_Pro", Tuple.Create("Thermix TX Pro", "GlassSpacer") },
            { "_Ins_Thermix_low_Psi", Tuple.Create("Thermix low Psi", "GlassSpacer") },
            { "_Ins_Swiss_Spacer", Tuple.Create("Swiss Spacer", "GlassSpacer") },
            { "_Ins_Swiss_Spacer_V", Tuple.Create("Swiss Spacer V", "GlassSpacer") },
            { "_Ins_TPS", Tuple.Create("TPS", "GlassSpacer") },
            { "_Ins_ITS", Tuple.Create("ITS", "GlassSpacer") },
            { "_Ins_Alu", Tuple.Create("Alu", "GlassSpacer") },

            { "_Ins_Wood", Tuple.Create("de|Holz;en|Wood", "PanelSpacer") },
            { "Ins_Plastic", Tuple.Create("de|Kunststoff;en|Plastic", "PanelSpacer") },
            { "Ins_Purinit", Tuple.Create("Purinit", "PanelSpacer") },
            { "Ins_Styrodur", Tuple.Create("Styrodur", "PanelSpacer") },

            {"PanelInsulation", Tuple.Create("Insulation","PanelInsulation") }
        };

        /// <summary>
        /// Static initializers run in textual order, so this one, placed last, calls Read only
        /// after the default tables and constant materials above exist. Read with an empty path
        /// loads materialdb.xml from the working directory.
        /// </summary>
        private static MaterialLib _ActiveInstance = MaterialLib.Read(string.Empty);
    }
}
