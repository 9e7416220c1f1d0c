/*
 * Keeps the cut classes a library offers: the built-in defaults plus user-defined ones. Only the
 * custom entries and a version number are serialized. Initialize rebuilds _Items from
 * CutClass.DefaultClasses and then adds one new CutClass per custom entry, both on construction
 * and after deserialization, so New, Delete and Rename must keep _Items and _CustomClasses in
 * step. LoadFrom reads the object as XML, and Save writes it while keeping the previous file as a
 * ".bak" copy.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using System.Runtime.Serialization;
using PRIBEREN.Model.DB;

namespace PRIBEREN.Model.Libraries
{
    [DataContract( Namespace = "" )]
    public class CutClassLib
    {
        /// <summary>
        /// Every Initialize call writes this value into _Version, so a library read from disk
        /// reports this value rather than the one it was saved with.
        /// </summary>
        private static int _CurrentVersion = 1;
        [DataMember]
        private int _Version;
        /// <summary>
        /// Not a data member; it is rebuilt from the defaults and _CustomClasses and never read
        /// from the file.
        /// </summary>
        private List<CutClass> _Items;
        /// <summary>
        /// Maps each custom class to its label dictionary; the key's equality decides lookups in
        /// IsCustom, Delete and Rename.
        /// </summary>
        [DataMember]
        private Dictionary<CutClass, Dictionary<string, string>> _CustomClasses = new Dictionary<CutClass, Dictionary<string, string>>();

        private static IApplication _CurrentApp = null;

        public static void InitApp( IApplication app )
        {
            _CurrentApp = app;
        }

        public static CutClassLib LoadFrom( string fileName )
        {
            return ObjectSerializer.LoadFrom<CutClassLib>( fileName );
        }

        /// <summary>
        /// Rotates files before writing. An existing ".bak" is parked in the temp folder under a
        /// GUID name, the current file becomes the new ".bak", and then the object is written to
        /// fileName. The parked file is deleted only after a successful write. Returns false if the
        /// rotation or the write throws.
        /// </summary>
        public bool Save( string fileName )
        {
            bool oldFileExists = File.Exists( fileName );
            string fileNameTmp = "";
            try
            {
                if ( oldFileExists )
                {
                    try
                    {
                        if ( File.Exists( fileName + ".bak" ) )
                        {
                            string tmpPath = Path.GetTempPath();
                            Guid guid = Guid.NewGuid();
                            fileNameTmp = tmpPath + guid.ToString() + ".cclib";
                            File.Move( fileName + ".bak", fileNameTmp );
                        }
                        File.Move( fileName, fileName + ".bak" );
                    }
                    catch
                    {
                        return false;
                    }
                }

                string outputFileName = fileName;
                var settings = new System.Xml.XmlWriterSettings();
                settings.Indent = true;
                // The XML is written as ISO-8859-1 instead of the writer's UTF-8 default.
                settings.Encoding = System.Text.Encoding.GetEncoding( "ISO-8859-1" );
                using ( System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create( outputFileName, settings ) )
                {
                    DataContractSerializer p = new DataContractSerializer( GetType() );
                    p.WriteObject( writer, this );
                    writer.Flush();

                    if ( fileNameTmp != "" )
                    {
                        File.Delete( fileNameTmp );
                    }
                    return true;
                }
            }
            catch ( Exception )
            {
                // If the original was moved to .bak, any partly written new file is discarded and
                // the original is moved back.
                if ( oldFileExists )
                {
                    if ( File.Exists( fileName ) )
                    {
                        File.Delete( fileName );
                    }
                    File.Move( fileName + ".bak", fileName );
                }
                // Puts the older backup back under the ".bak" name it had before the call.
                if ( fileNameTmp != "" )
                {
                    File.Move( fileNameTmp, fileName + ".bak" );
                }
                return false;
            }
        }

        public CutClassLib()
        {
            Initialize();
        }

        /// <summary>
        /// The constructor runs while _CustomClasses is still empty from its initializer, so a new
        /// library holds only the defaults; after deserialization the same method also adds the
        /// custom classes. Custom items are new CutClass objects built from each key's Name and its
        /// label dictionary, not the dictionary keys themselves.
        /// </summary>
        private void Initialize()
        {
            _Items = new List<CutClass>();

            foreach ( CutClass item in CutClass.DefaultClasses )
            {
                _Items.Add( item );
            }

            foreach ( var cc in _CustomClasses )
            {
                _Items.Add( new CutClass( cc.Key.Name, cc.Value ) );
            }

            _Version = _CurrentVersion;
        }

        public void Clear()
        {
            _CustomClasses.Clear();
            Initialize();
        }

        public IReadOnlyCollection<CutClass> Items
        {
            get
            {
                return _Items;
            }
        }

        public bool IsCustom( CutClass cutClass )
        {
            return _CustomClasses.ContainsKey( cutClass );
        }

        public bool ContainsName( string internalName )
        {
            // Checks default and custom classes alike, by exact Name match.
            return Items.FirstOrDefault( c => c.Name == internalName ) != null;
        }

        /// <summary>
        /// Returns null when the name is already taken, including by a default class. Otherwise the
        /// same label dictionary is both stored in _CustomClasses and passed to the new CutClass,
        /// and the class is appended to Items.
        /// </summary>
        public CutClass New( string internalName, Dictionary<string, string> languageLabels )
        {
            if ( ContainsName( internalName ) )
            {
                return null;
            }

            CutClass cc = new CutClass( internalName, languageLabels );
            _CustomClasses.Add( cc, languageLabels );
            _Items.Add( cc );
            return cc;
        }

        internal void Add( CutClass cutClass )
        {
            // The result of New is discarded, so a class whose name already exists is skipped
            // without notice. A new CutClass is created instead of storing cutClass itself.
            New( cutClass.Name, cutClass.Labels );
        }


        public CutClass Get( string internalName )
        {
            return Items.FirstOrDefault( c => c.Name == internalName );
        }

        public void Delete( CutClass cutClass )
        {
            // Only classes found in Items are removed. Removing a default class changes _Items
            // alone, so that class comes back the next time Initialize runs.
            if ( !Items.Contains( cutClass ) )
            {
                return;
            }

            _CustomClasses.Remove( cutClass );
            _Items.Remove( cutClass );
        }

        [OnDeserialized]
        private void OnDeserialized( StreamingContext context )
        {
            // DataContractSerializer runs neither constructors nor field initializers, so a file
            // without this member leaves the field null.
            if ( _CustomClasses == null )
            {
                _CustomClasses = new Dictionary<CutClass, Dictionary<string, string>>();
            }
            Initialize();
        }

        /// <summary>
        /// Renames and relabels a custom class in place. The custom entry is found by the old name,
        /// and the instance in _Items with that name must be the very object passed in. Returns
        /// false for null input, a blank new name, a class that has no custom entry, or a different
        /// instance.
        /// </summary>
        internal bool Rename( PRIBEREN.Model.Definitions.Properties.CutClass cutClass, string newName, Dictionary<string, string> newLanguageLabels )
        {
            if ( cutClass == null || string.IsNullOrWhiteSpace( newName ) )
            {
                return false;
            }

            var item = _CustomClasses.FirstOrDefault( pair => pair.Key.Name == cutClass.Name );
            if ( item.Key != null )
            {
                if ( !_CustomClasses.Remove( item.Key ) ) // we remove first because the HashCode might change if Name changes
                {
                    return false;
                }

                PRIBEREN.Model.Definitions.Properties.CutClass targetCutClass = _Items.Find( c => c.Name == cutClass.Name );
                if ( targetCutClass == null || !Object.ReferenceEquals( targetCutClass, cutClass ) )
                {
                    return false;
                }

                if ( targetCutClass != null )
                {
                    if ( targetCutClass.Name != newName )
                    {
                        targetCutClass.Name = newName;
                    }

                    targetCutClass.ChangeLabels( newLanguageLabels );
                }

                _CustomClasses.Add( targetCutClass, newLanguageLabels ); // we add after all changes are done because the HashCode might change if Name changes
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first default or custom class that CutClass.EqualsNameAndLabels accepts for
        /// the given name and labels, or null if none does.
        /// </summary>
        internal CutClass TryGetCutClassByNameAndLabels( string name, Dictionary<string, string> labels )
        {
            return Items.FirstOrDefault( c => c.EqualsNameAndLabels( name, labels ) );
        }
    }
}
