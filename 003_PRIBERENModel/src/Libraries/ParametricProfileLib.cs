/*
 * Keeps a list of parametric profile entries, each made of a profile type, subtype, named
 * millimetre parameters, material and display name, and stores it in a hand-built XML layout.
 * ReadFrom walks ParametricProfiles, Profile and Parameter elements and turns the Type and SubType
 * text into internal mirror enums, then into model enums. It resolves the material by name through
 * MaterialLib and parses values with German number formatting; any problem aborts the whole read.
 * SaveTo writes the same layout back from the current entries. Entries do not change after
 * construction, get a fresh id whenever they are built, and hand out copies of their parameters.
 */
using DalreLor;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace PRIBEREN.Model.Libraries
{
    /// <summary>
    /// Only the library builds entries. Key is derived once from type, subtype and the given
    /// parameters, and since none of these change afterwards it stays consistent with the stored
    /// values.
    /// </summary>
    public class ParametricProfileLibEntry
    {
        private readonly List<ParametricProfileParameter> _Parameters;

        internal ParametricProfileLibEntry(ParametricProfileDefinitionID id, ParametricProfileType type, ParametricProfileSubType subType,
            IReadOnlyCollection<ParametricProfileParameter> paramters, Material material, string displayName)
        {
            Id = id;
            Type = type;
            SubType = subType;
            // ToList makes a separate list, so later additions or removals in the caller's
            // collection do not reach the entry.
            _Parameters = paramters.ToList();
            Material = material;
            DisplayName = displayName;
            Key = ParametricProfile.GeneratePersistantKey(Type, SubType, paramters);
        }

        public ParametricProfileType Type { get; }

        public ParametricProfileSubType SubType { get; }

        public IReadOnlyCollection<ParametricProfileParameter> Parameters
        {
            // Every read builds new parameter objects through Copy, so callers cannot change the
            // stored list, and two reads return two different collections.
            get { return ParametricProfileLib.Copy(_Parameters); }
        }

        public Material Material { get; }

        public ParametricProfileDefinitionID Id { get; }

        public string DisplayName { get; }

        public ParametricProfileDefinitionKey Key { get; }
    }

    public class ParametricProfileLib
    {
        /// <summary>
        /// The member names of these two mirror enums are the exact text written to and read from
        /// the file, so renaming a member breaks existing files. The explicit numbers matter too,
        /// because Enum.TryParse also accepts numeric text, for example "3" for U.
        /// </summary>
        internal enum ParametricProfileSubTypeData
        {
            Rounded = 0,
            Sharp = 1,
        }

        internal enum ParametricProfileTypeData
        {
            I = 0,
            L = 1,
            T = 2,
            U = 3,
            Z = 4,
            RectangleFilled = 5,
            RectangleHollow = 6,
            RoundFilled = 7,
            RoundHollow = 8,
            RectangleTwoChamber = 9,
        }

        /// <summary>
        /// German formatting uses a comma as the decimal separator and a period as the group
        /// separator, and both SaveTo and ReadFrom use this culture for parameter values.
        /// </summary>
        private readonly CultureInfo _Culture = CultureInfo.GetCultureInfo("de-DE");

        private readonly XmlReaderSettings _ReaderSettings = new XmlReaderSettings
        {
            IgnoreWhitespace = true,
            CheckCharacters = true,
            CloseInput = true
        };

        private readonly XmlWriterSettings _WriterSettings = new XmlWriterSettings
        {
            Indent = true,
            CheckCharacters = true,
            CloseOutput = true
        };

        private readonly List<ParametricProfileLibEntry> _Entries = new List<ParametricProfileLibEntry>();

        private const string _ElementParametricProfiles = "ParametricProfiles";
        private const string _ElementProfile = "Profile";
        private const string _ElementParameter = "Parameter";

        private const string _AttributeType = "Type";
        private const string _AttributeSubType = "SubType";
        private const string _AttributeItemNumber = "ItemNumber";
        private const string _AttributeMaterial = "Material";
        private const string _AttributeDisplayName = "DisplayName";
        private const string _AttributeName = "Name";
        private const string _AttributeValue = "Value";

        /// <summary>
        /// Returns false for a path FileInfo rejects or a file that does not exist, leaving the
        /// current entries untouched.
        /// </summary>
        public bool ReadFrom(string fullFileName)
        {
            FileInfo fileInfo = TryGetFileInfo(fullFileName);
            if (fileInfo == null || !fileInfo.Exists)
            {
                return false;
            }

            var entries = new List<ParametricProfileLibEntry>();
            FileStream iStream = null;

            try
            {
                iStream = fileInfo.OpenRead();
                using (var reader = XmlReader.Create(iStream, _ReaderSettings))
                {
                    // Without a ParametricProfiles element the method returns false, and the
                    // finally block still disposes the stream.
                    if (!reader.ReadToFollowing(_ElementParametricProfiles))
                    {
                        return false;
                    }

                    bool hasProfileNode = reader.ReadToDescendant(_ElementProfile);

                    while (hasProfileNode)
                    {
                        // Enum.TryParse is case-sensitive here, so "i" is rejected. Numeric text
                        // succeeds even for undefined values such as "42", which ToModelEnum then
                        // rejects with an ArgumentException that the catch below handles.
                        if (!Enum.TryParse(reader.GetAttribute(_AttributeType) ?? throw new Exception("missing type"), out ParametricProfileTypeData typeData))
                        {
                            throw new Exception("invalid profile type");
                        }

                        ParametricProfileType type = ToModelEnum(typeData);

                        if (!Enum.TryParse(reader.GetAttribute(_AttributeSubType) ?? throw new Exception("missing subType"), out ParametricProfileSubTypeData subTypeData))
                        {
                            throw new Exception("invalid profile subType");
                        }

                        ParametricProfileSubType subType = ToModelEnum(subTypeData);

                        string displayName = reader.GetAttribute(_AttributeDisplayName);

                        // A missing Material attribute and a name MaterialLib.Find cannot resolve
                        // both throw, so one bad profile fails the entire file.
                        Material material = MaterialLib.Find(reader.GetAttribute(_AttributeMaterial) ?? throw new Exception("missing material")) ?? throw new Exception("unknown material");

                        var parameters = new List<ParametricProfileParameter>();

                        // Parameter elements are searched below the current Profile element and
                        // then among their own siblings.
                        bool hasParameterNodes = reader.ReadToDescendant(_ElementParameter);

                        while (hasParameterNodes)
                        {
					        var name = reader.GetAttribute(_AttributeName) ?? throw new Exception("missing parameter name");

					        // For example, "12,5" gives 12.5 mm. Because NumberStyles.Number
					        // allows group separators, "1.250" gives 1250, not 1.25. Text that
					        // does not parse throws and fails the whole read.
					        if (double.TryParse(reader.GetAttribute(_AttributeValue) ?? throw new Exception("missing parameter value"), NumberStyles.Number, _Culture, out double dValue))
                            {
                                parameters.Add(new ParametricProfileParameter(name, new Millimeter(dValue)));
                            }
                            else
                            {
                                throw new Exception("invalid parameter value");
                            }

                            hasParameterNodes = reader.ReadToNextSibling(_ElementParameter);
                        }

                        // Ids are not stored in the file, so every read creates new ones and ids
                        // from an earlier load or Add do not survive a save and read cycle. A
                        // missing DisplayName is stored as an empty string.
                        entries.Add(new ParametricProfileLibEntry(new ParametricProfileDefinitionID(), type, subType, parameters, material, displayName ?? string.Empty));

                        hasProfileNode = reader.ReadToNextSibling(_ElementProfile);
                    }
                }
            }
            catch (Exception exc)
            {
                // Every exception thrown while parsing lands here, including the ArgumentException
                // from ToModelEnum. It is logged and false is returned, and _Entries stays as it
                // was because it is only replaced below.
                ExceptionLogger.logException(exc);
                return false;
            }
            finally
            {
                iStream?.Dispose();
            }

            //could not fail for all entries at once:
            _Entries.Clear();
            _Entries.AddRange(entries);

            return true;
        }

        /// <summary>
        /// Returns false for a path FileInfo rejects or an existing read-only file, in both cases
        /// before anything is opened.
        /// </summary>
        public bool SaveTo(string fullFileName)
        {
            var fileInfo = TryGetFileInfo(fullFileName);
            if (fileInfo == null)
            {
                return false;
            }

            if (fileInfo.Exists && fileInfo.IsReadOnly)
            {
                return false;
            }

            FileStream oStream = null;

            try
            {
                if (!fileInfo.Exists)
                {
                    // A new file in a missing directory needs the directory created first, or
                    // Create would throw.
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }

                    oStream = fileInfo.Create();
                }
                else
                {
                    // FileMode.Create truncates the existing file so no old trailing bytes remain.
                    oStream = fileInfo.Open(FileMode.Create, FileAccess.Write);
                }

                using (var writer = XmlWriter.Create(oStream, _WriterSettings))
                {
                    // The layout matches what ReadFrom expects: one Profile element per entry with
                    // Type, SubType, Material and DisplayName attributes, and Parameter children
                    // carrying Name and Value.
                    writer.WriteStartElement(_ElementParametricProfiles);

                    foreach (var entry in _Entries)
                    {
                        writer.WriteStartElement(_ElementProfile);
                        writer.WriteAttributeString(_AttributeType, ToDataEnum(entry.Type).ToString());
                        writer.WriteAttributeString(_AttributeSubType, ToDataEnum(entry.SubType).ToString());
                        // ReadFrom passes this text to MaterialLib.Find, so the two must agree for
                        // a saved file to load again.
                        writer.WriteAttributeString(_AttributeMaterial, entry.Material.InternalName);
                        writer.WriteAttributeString(_AttributeDisplayName, entry.DisplayName);

                        foreach (var param in entry.Parameters)
                        {
                            writer.WriteStartElement(_ElementParameter);
                            writer.WriteAttributeString(_AttributeName, param.Name);
                            // With the German culture, 12.5 is written as "12,5", which ReadFrom
                            // parses back. The default format writes no group separators, so 1250
                            // is written as "1250" and reads back unchanged.
                            writer.WriteAttributeString(_AttributeValue, param.Value.Value.ToString(_Culture));
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
            }
            catch (Exception exc)
            {
                ExceptionLogger.logException(exc);
                return false;
            }
            finally
            {
                // This also covers the case where XmlWriter.Create throws. When the writer was
                // created, CloseOutput has already closed the stream, and disposing a FileStream a
                // second time is allowed.
                oStream?.Dispose();
            }

            return true;
        }

        public void Clear()
        {
            _Entries.Clear();
        }

        /// <summary>
        /// The FileInfo constructor throws for null or malformed paths; that exception is logged
        /// here and turned into null, which both callers check.
        /// </summary>
        private FileInfo TryGetFileInfo(string fullFileName)
        {
            try
            {
                return new FileInfo(fullFileName);
            }
            catch (Exception e)
            {
                ExceptionLogger.logException(e);
                return null;
            }
        }

        /// <summary>
        /// The default branch is reached only by values outside the named members, such as ones
        /// parsed from numeric text.
        /// </summary>
        private ParametricProfileSubType ToModelEnum(ParametricProfileSubTypeData subtypeData)
        {
            switch (subtypeData)
            {
                case ParametricProfileSubTypeData.Rounded:
                    return ParametricProfileSubType.Rounded;
                case ParametricProfileSubTypeData.Sharp:
                    return ParametricProfileSubType.Sharp;
                default:
                    throw new ArgumentException("unknown subtype value");
            }
        }

        private static ParametricProfileType ToModelEnum(ParametricProfileTypeData typeData)
        {
            switch (typeData)
            {
                case ParametricProfileTypeData.I:
                    return ParametricProfileType.I;
                case ParametricProfileTypeData.L:
                    return ParametricProfileType.L;
                case ParametricProfileTypeData.T:
                    return ParametricProfileType.T;
                case ParametricProfileTypeData.U:
                    return ParametricProfileType.U;
                case ParametricProfileTypeData.Z:
                    return ParametricProfileType.Z;
                case ParametricProfileTypeData.RectangleFilled:
                    return ParametricProfileType.RectangleFilled;
                case ParametricProfileTypeData.RectangleHollow:
                    return ParametricProfileType.RectangleHollow;
                case ParametricProfileTypeData.RoundFilled:
                    return ParametricProfileType.RoundFilled;
                case ParametricProfileTypeData.RoundHollow:
                    return ParametricProfileType.RoundHollow;
                case ParametricProfileTypeData.RectangleTwoChamber:
                    return ParametricProfileType.RectangleTwoChamber;
                default:
                    throw new ArgumentException("unknown type value");
            }
        }

        /// <summary>
        /// Model values without a counterpart throw ArgumentException. Inside SaveTo that exception
        /// is logged and false is returned, after the file has already been opened and truncated.
        /// </summary>
        internal static ParametricProfileSubTypeData ToDataEnum(ParametricProfileSubType subType)
        {
            switch (subType)
            {
                case ParametricProfileSubType.Rounded:
                    return ParametricProfileSubTypeData.Rounded;
                case ParametricProfileSubType.Sharp:
                    return ParametricProfileSubTypeData.Sharp;
                default:
                    throw new ArgumentException("unknown subtype value");
            }
        }

        internal static ParametricProfileTypeData ToDataEnum(ParametricProfileType type)
        {
            switch (type)
            {
                case ParametricProfileType.I:
                    return ParametricProfileTypeData.I;
                case ParametricProfileType.L:
                    return ParametricProfileTypeData.L;
                case ParametricProfileType.T:
                    return ParametricProfileTypeData.T;
                case ParametricProfileType.U:
                    return ParametricProfileTypeData.U;
                case ParametricProfileType.Z:
                    return ParametricProfileTypeData.Z;
                case ParametricProfileType.RectangleFilled:
                    return ParametricProfileTypeData.RectangleFilled;
                case ParametricProfileType.RectangleHollow:
                    return ParametricProfileTypeData.RectangleHollow;
                case ParametricProfileType.RoundFilled:
                    return ParametricProfileTypeData.RoundFilled;
                case ParametricProfileType.RoundHollow:
                    return ParametricProfileTypeData.RoundHollow;
                case ParametricProfileType.RectangleTwoChamber:
                    return ParametricProfileTypeData.RectangleTwoChamber;
                default:
                    throw new ArgumentException("unknown type value");
            }
        }

        public IReadOnlyCollection<ParametricProfileLibEntry> Entries
        {
            get { return _Entries; }
        }

        /// <summary>
        /// No duplicate check is made; Exists is the separate test for that. Parameters are copied,
        /// so later changes to the profile's parameters do not reach the entry.
        /// </summary>
        public void Add(ParametricProfile profile, Material material, string displayName)
        {
            _Entries.Add(new ParametricProfileLibEntry(new ParametricProfileDefinitionID(), profile.Type, profile.SubType,
                Copy(profile.GetParameters()), material, displayName));
        }

        /// <summary>
        /// Removes the first entry with the given id; an unknown id is ignored.
        /// </summary>
        public void Delete(ParametricProfileDefinitionID id)
        {
            ParametricProfileLibEntry entry = _Entries.Find(e => e.Id == id);
            if (entry != null)
            {
                _Entries.Remove(entry);
            }
        }

        /// <summary>
        /// An entry matches only if material, display name and Key all agree. Display names are
        /// compared with ordinal, case-sensitive string equality, so the same profile and material
        /// under two different names count as two entries.
        /// </summary>
        public bool Exists(ParametricProfile profile, Material material, string displayName)
        {
            var key = profile.Key;
            foreach (var entry in _Entries)
            {
                if (material == entry.Material && displayName == entry.DisplayName && key == entry.Key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a new parameter object with the same Name and Value for each element and returns
        /// them in a new list.
        /// </summary>
        internal static IReadOnlyCollection<ParametricProfileParameter> Copy(IEnumerable<ParametricProfileParameter> parameters)
        {
            return parameters.Select(p => new ParametricProfileParameter(p.Name, p.Value)).ToList();
        }
    }
}
