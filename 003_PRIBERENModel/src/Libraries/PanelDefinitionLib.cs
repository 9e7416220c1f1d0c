/*
 * Holds a flat list of panel definitions and stores it as an XML file through
 * DataContractSerializer. WriteTo and ReadFrom handle the whole list as one List<PanelDefinition>;
 * on any exception they log it and return false. ReadFrom replaces the in-memory list only after a
 * successful read. Add, Remove and Clear edit the same list that Entries exposes read-only.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace PRIBEREN.Model.Libraries
{
    public class PanelDefinitionLib
    {
        /// <summary>
        /// Returns the live list typed as a read-only collection, so callers see later Add, Remove,
        /// Clear and ReadFrom changes without re-reading the property.
        /// </summary>
        public IReadOnlyCollection<IPanelDefinition> Entries
        {
            get { return _Entries; }
        }

        #region methods

        /// <summary>
        /// An existing read-only file gives false before anything is written, and a missing target
        /// directory is created first.
        /// </summary>
        public bool WriteTo(string fullFileName)
        {
            XmlWriter xWriter = null;
            try
            {
                FileInfo fileInfo = new FileInfo(fullFileName);
                if (fileInfo.Exists && fileInfo.IsReadOnly)
                    return false;

                if (!fileInfo.Exists && !fileInfo.Directory.Exists)
                    fileInfo.Directory.Create();

                using (xWriter = XmlWriter.Create(fullFileName, _WriterSettings))
                {
                    // The serializer is built for List<PanelDefinition>, the same type ReadFrom
                    // uses; the two must stay in step or written files will not read back.
                    DataContractSerializer dc_serializer = new DataContractSerializer(typeof(List<PanelDefinition>));
                    dc_serializer.WriteObject(xWriter, _Entries);
                }
            }
            catch (Exception exc)
            {
                DalreLor.ExceptionLogger.logException(exc);
                return false;
            }
            finally
            {
                if (xWriter != null)
                    xWriter.Flush();

                if (xWriter != null)
                    xWriter.Close();
            }
            return true;
        }

        public bool ReadFrom(string fullFileName)
        {
            XmlReader xReader = null;
            // Results are collected here first, so a failing read leaves _Entries as it was.
            List<PanelDefinition> entries = new List<PanelDefinition>();
            try
            {
                FileInfo fileInfo = new FileInfo(fullFileName);
                if (!fileInfo.Exists)
                    return false;

                using (xReader = XmlReader.Create(fullFileName, _ReaderSettings))
                {
                    DataContractSerializer dc_serializer = new DataContractSerializer(typeof(List<PanelDefinition>));
                    var list = dc_serializer.ReadObject(xReader) as List<PanelDefinition>;
                    // If the content deserializes to something other than List<PanelDefinition>,
                    // entries stays empty, so the method still returns true and the library ends
                    // up cleared.
                    if (list != null)
                    {
                        entries = list;
                    }
                }
            }
            catch (Exception exc)
            {
                DalreLor.ExceptionLogger.logException(exc);
                return false;
            }
            finally
            {
                if (xReader != null)
                    xReader.Close();
            }

            // The list is replaced only after parsing succeeded.
            _Entries.Clear();
            _Entries.AddRange(entries);
            return true;
        }

        /// <summary>
        /// Nothing is added if any entry already has the same ItemNumber. Nothing is added either
        /// if Create returns an IPanelDefinition that is not a PanelDefinition; neither case is
        /// reported.
        /// </summary>
        public void Add(string displayName, InfillType infillType, List<PanelLayer> layers, PlanarItemNumber itemNumber)
        {
            if (_Entries.Any(entry => entry.ItemNumber == itemNumber))
                return;

            IPanelDefinition panelDefinition = PanelDefinition.Create(displayName, infillType, layers, itemNumber);
            if (panelDefinition is PanelDefinition)
                _Entries.Add(panelDefinition as PanelDefinition);
        }

        /// <summary>
        /// Only the first entry with the given id is removed, and an unknown id is ignored.
        /// </summary>
        public void Remove(PanelDefinitionID id)
        {
            PanelDefinition panelDefinition = _Entries.Find(e => e.Id == id);
            if (panelDefinition != null)
                _Entries.Remove(panelDefinition);
        }

        public void Clear()
        {
            _Entries.Clear();
        }

        #endregion

        #region fields

        private readonly List<PanelDefinition> _Entries = new List<PanelDefinition>();

        /// <summary>
        /// CloseOutput makes disposing the writer close the underlying file as well.
        /// </summary>
        private readonly XmlWriterSettings _WriterSettings = new XmlWriterSettings
        {
            Indent = true,
            CheckCharacters = true,
            CloseOutput = true
        };

        /// <summary>
        /// IgnoreWhitespace keeps the indentation that WriteTo produces from showing up as
        /// whitespace nodes while reading.
        /// </summary>
        private readonly XmlReaderSettings _ReaderSettings = new XmlReaderSettings()
        {
            IgnoreWhitespace = true,
            CheckCharacters = true,
            CloseInput = true
        };

        #endregion fields
    }
}
