/*
 * Holds a tree of definitions of type T together with its cut-class library and the path of its
 * file, and moves the whole object to and from disk or a string. The non-generic base keeps only
 * the path and file details. The generic class adds the serialized root folder, an unserialized
 * current folder and a version number. Save zips the XML through ZipHelper and keeps one ".bakx"
 * backup. LoadFrom and ReadBuffer deserialize a second instance, copy its folder, cut classes and
 * version into this one, and let subclasses migrate older data through GetActiveVersion and
 * HandleDataVersion.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using PRIBEREN.Model.Definitions;
using System.Linq;
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model.Libraries
{
    [DataContract( Namespace = "" )]
	public class DefinitionLibrary
	{
		protected const string Format = ".pdlx";

		/// <summary>
		/// Reset uses this as the base file name of a new library; InitDefaultLibraryName replaces
		/// it for all libraries.
		/// </summary>
		public static string DefaultSourceName { get; private set; } = "New library";
		public static void InitDefaultLibraryName( string defaultSourceName )
		{
			DefaultSourceName = defaultSourceName;
		}

		public string Source { get; set; }
        
		/// <summary>
		/// File name with its extension, e.g. "C:\Libs\Bars.pdlx" gives "Bars.pdlx".
		/// </summary>
		public string Name { get { return Path.GetFileName( Source ); } }

		/// <summary>
		/// Last write time of Source, or DateTime.MinValue when the file is missing or cannot be
		/// queried.
		/// </summary>
		public DateTime ChangeDate
		{
			get
			{
				try
				{
					if ( !File.Exists( Source ) )
					{
						return DateTime.MinValue;
					}
					return File.GetLastWriteTime( Source );
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
		}
	}


    [KnownType( typeof( PRIBEREN.Model.Libraries.CutClassLib ) )]
	[DataContract( Namespace = "" )]
	public class DefinitionLibrary<T> : DefinitionLibrary, IDisposable where T : Tree, new()
	{
		[DataMember]
		private int _Version;
		[DataMember]
		private CutClassLib _CutClassLib = null;
		[DataMember]
		protected T _MainFolder = new T();
		/// <summary>
		/// Not serialized. After loading it is set to the root's first child when the root has more
		/// than one node, and to the root otherwise.
		/// </summary>
		protected T _CurrentFolder = null;
		/// <summary>
		/// Stamps a new instance with the subclass's current version. A loaded instance keeps the
		/// value from the file, because deserialization skips the constructor.
		/// </summary>
		private void Initialize()
		{
			_Version = GetActiveVersion();
		}


		protected DefinitionLibrary()
		{
			Initialize();
		}


		/// <summary>
		/// Subclasses return their data version. A loaded library whose stored version differs from
		/// it triggers HandleDataVersion with the stored value.
		/// </summary>
		protected virtual int GetActiveVersion()
		{
			return 0;
		}

		protected virtual void HandleDataVersion( int previousVersion )
		{

		}
		/// <summary>
		/// Creates an empty library
		/// </summary>
		/// <param name="folder"></param>
        public void Reset(string folder)
        {
			_MainFolder.Clear();
			// folder is concatenated directly, so it must end with a path separator. The loop
			// picks the first free name: if "New library.pdlx" exists it tries "New
			// library1.pdlx", then "New library2.pdlx", and so on.
			Source = folder + DefaultSourceName;
			int i = 1;
			while (File.Exists(Source + Format))
			{
				Source = folder + DefaultSourceName + i;
				i++;
			}
			Source += Format;
			_MainFolder = new T();
			_CurrentFolder = _MainFolder;
			// The CutClassLib property recreates this on next access, holding only the defaults.
			_CutClassLib = null;
			IsChanged = true;
		}

        public CutClassLib CutClassLib
        {
            get
            {
                if(_CutClassLib == null)
                {
                    _CutClassLib = new CutClassLib();
                }
                return _CutClassLib;
            }
        }

        public bool IsChanged { get; set; }

        public string UpdateName(string currentName)
        {
            // The check ignores case: "Old.PDL" becomes "Old.PDLx", and any other name is returned
            // unchanged.
            if (currentName.ToLower().EndsWith(".pdl"))
            {
                return currentName + "x";
            }
            else
            {
                return currentName;
            }
        }

		/// <summary>
		/// Saves the lib with the given path.
		/// Returns false on error
		/// </summary>
		/// <param name="newSource"></param>
		/// <returns></returns>
        public bool Save(string newSource = "")
        {
            if (string.IsNullOrEmpty(newSource))
            {
                newSource = Source;
            }
            // Only paths ending in ".pdlx" are written; with no argument the current Source is
            // used.
            if (!newSource.EndsWith(Format))
            {
                return false;
            }

            bool oldFileExists = File.Exists(newSource);
            string fileNameTmp = "";
            try
            {
                // Same rotation as the cut-class library save. An older ".bakx" is parked in the
                // temp folder and the current file becomes ".bakx". The parked copy is deleted
                // after success or moved back on failure.
                if (oldFileExists)
                {
                    try
                    {
                        if (File.Exists(newSource + ".bakx"))
                        {
                            string tmpPath = Path.GetTempPath();
                            Guid guid = Guid.NewGuid();
                            fileNameTmp = tmpPath + guid.ToString() + Format;
                            File.Move(newSource + ".bakx", fileNameTmp);
                        }
                        File.Move(newSource, newSource + ".bakx");
                    }
                    catch
                    {
                        return false;
                    }
                }

                // The path minus its final character, e.g. "Bars.pdlx" gives "Bars.pdl"; it is
                // passed to ZipHelper along with the target path.
                string newSourceLowerCase = newSource.Remove(newSource.Length - 1); // remove last char "x"

                // The XML is built in memory first, so the zip is written only once serialization
                // has succeeded.
                using (MemoryStream ms = new MemoryStream())
                {
                    var settings = new System.Xml.XmlWriterSettings();
                    settings.Indent = true;
                    settings.Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(ms, settings))
                    {
                        DataContractSerializer p = new DataContractSerializer(GetType());
                        p.WriteObject(writer, this);
                        writer.Flush();
                    }

                    ZipHelper.CompressAndSaveXMLToFileWithPassword(newSource, newSourceLowerCase, ms, 9);
                    // Source and IsChanged are updated, and the parked older backup is deleted,
                    // only once the zip file is written.
                    Source = newSource;
                    IsChanged = false;

                    if (fileNameTmp != "")
                    {
                        File.Delete(fileNameTmp);
                    }
                }

                return true;
            }
            catch ( Exception )
            {
                if ( oldFileExists )
                {
                    if ( File.Exists( newSource ) )
                    {
                        File.Delete( newSource );
                    }
                    File.Move( newSource + ".bakx", newSource );
                }
                // Unlike the backup move above, the parked file is moved back only if it still
                // exists.
                if ( fileNameTmp != "" && File.Exists( fileNameTmp ) )
                {
                    File.Move( fileNameTmp, newSource + ".bakx" );
                }
                return false;
            }
        }

		/// <summary>
		/// Serializes the whole library to an XML string without the zip step; ReadBuffer accepts
		/// the result.
		/// </summary>
		public string GetBuffer()
		{
			using ( MemoryStream ms = new MemoryStream() )
			{
				DataContractSerializer p = new DataContractSerializer( GetType() );
				p.WriteObject( ms, this );
				ms.Position = 0;

				using ( StreamReader reader = new StreamReader( ms ) )
				{
					return reader.ReadToEnd();
				}
			}
		}

		public void Clear()
		{
			_MainFolder.Clear();
			_CurrentFolder = _MainFolder;
		}

		/// <summary>
		/// An empty string clears the folders and reports success. Otherwise the XML is
		/// deserialized into a separate instance whose folders, cut classes and version are taken
		/// over. Source is then emptied, since the data has no file. A deserialization error is
		/// swallowed and returns false.
		/// </summary>
		public virtual bool ReadBuffer( string buffer )
		{
			if ( buffer.Length == 0 )
			{
				Clear();
				return true;
			}

			using ( MemoryStream ms = new MemoryStream() )
			{
				StreamWriter w = new StreamWriter( ms );
				w.Write( buffer );
				w.Flush();

				ms.Position = 0;
				DataContractSerializer p = new DataContractSerializer( GetType() );

				try
				{
					var obj = p.ReadObject( ms );
					DefinitionLibrary<T> newLib = obj as DefinitionLibrary<T>;
					if ( newLib != null )
					{

						_MainFolder = newLib._MainFolder;
						// With exactly one node the root stays current, while e.g. two top-level
						// folders make the first of them current. A first node that is not a T
						// leaves the field null, and CurrentFolder then falls back to the root.
						if ( _MainFolder?.Nodes?.Count > 1 )
						{
							_CurrentFolder = _MainFolder.Nodes.First() as T;
						}
						else
						{
							_CurrentFolder = _MainFolder;
						}
						_CutClassLib = newLib._CutClassLib;
						
						// Runs after the fields are copied, so the override migrates the data now
						// held by this instance. IsChanged is still cleared afterwards.
						if ( newLib._Version != GetActiveVersion() )
						{
							HandleDataVersion( newLib._Version );
						}

						Source = "";
						IsChanged = false;
						return true;
					}
				}
				catch ( Exception )
				{

				}
			}

			return false;
		}
		
		/// <summary>
		/// Restores the lib from the internal Source-Path.
		/// If the loading is failing a new lib with Source is automatically created.
		/// If a path is given the Source is updated, too.
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		public virtual bool Restore( string folder = null )
		{
			// Returns true only when Source exists and loads. In every other case Reset sets up a
			// fresh library and false is returned, so callers have a usable library either way.
			if ( File.Exists( Source ) )
			{
				if ( LoadFrom( Source ) )
				{
					return true;
				}
			}

			if ( folder == null )
			{
				// Without a folder, the new library is placed next to the old Source path.
				Reset( Path.GetDirectoryName(Source) + "\\" );
			}
			else
			{
				Reset( folder );
			}
			return false;
		}


		/// <summary>
		/// Helper to Load and immediately read an Library from a file
		/// </summary>
		/// <param name="fullFileName"></param>
		/// <returns></returns>
		public virtual bool LoadFrom( string fullFileName )
		{
            XmlReader xmlReader = null;

            try
            {
                // ".pdlx" files are zip archives holding the XML; any other extension is read as
                // plain XML.
                if (fullFileName.EndsWith(".pdlx"))
                {
                    Stream outStream = null;
                    ZipHelper.ExtractCompressedContentFromFileWithPasswordAsMemoryStream(fullFileName, ref outStream);
                    outStream.Position = 0;
                    xmlReader = XmlReader.Create(outStream);
                }
                else
                {
                    xmlReader = XmlReader.Create(fullFileName);
                }
                DataContractSerializer p = new DataContractSerializer(GetType());
                var obj = p.ReadObject(xmlReader);
                // Dispose on the temporary instance only nulls that instance's fields, so the
                // references copied into this library stay valid.
                using (DefinitionLibrary<T> newLib = obj as DefinitionLibrary<T>)
                {
                    if (newLib != null)
                    {
                        _MainFolder = newLib._MainFolder;
                        if (_MainFolder?.Nodes?.Count > 1)
                        {
                            _CurrentFolder = _MainFolder.Nodes.First() as T;
                        }
                        else
                        {
                            _CurrentFolder = _MainFolder;
                        }
                            
                        // Unlike ReadBuffer, this keeps the loaded path, so a later Save without
                        // an argument writes back to it.
                        Source = fullFileName;
                        _CutClassLib = newLib._CutClassLib;
                        if (newLib._Version != GetActiveVersion())
                        {
                            HandleDataVersion(newLib._Version);
                        }
                        IsChanged = false;
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }

		public T MainFolder { get { return _MainFolder; } }

		public T CurrentFolder
		{
			get
			{
				if ( _CurrentFolder == null )
				{
					_CurrentFolder = _MainFolder;
				}
				return _CurrentFolder;
			}
		}

		public bool SetCurrentFolder( T value )
		{
			if ( value != null )
			{
				_CurrentFolder = value;
				return true;
			}
			return false;
		}

		public string GetFolderFullLabel( T folder = null )
		{
			if ( folder == null )
			{
				folder = _CurrentFolder;
			}
			String sReturn = folder.Label;
			Tree parent = folder.Parent;
			// Walks up to, but not including, the root, joining labels with backslashes: root,
			// then "Frames", then "Doors" gives "Frames\Doors".
			while ( parent != null && parent != _MainFolder )
			{
				sReturn = parent.Label + "\\" + sReturn;
				parent = parent.Parent;
			}
			return sReturn;
		}

		public string CurrentFolderLabel { get { return _CurrentFolder.Label; } }

		/// <summary>
		/// Ensures there is always a root folder after loading; the version read from the file is
		/// kept, so that LoadFrom and ReadBuffer can hand it to HandleDataVersion.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized( StreamingContext context )
		{
			if ( _MainFolder == null )
			{
				_MainFolder = new T();
			}
		}

		/// <summary>
		/// Only drops the two folder references; the class holds no files or streams.
		/// </summary>
		public void Dispose()
		{
			_MainFolder = null;
			_CurrentFolder = null;
		}
	}
}
