/*
 * Wraps an Inventor component definition and keeps the element type, file naming and document
 * properties of its document. The element type lives in GEN attribute data, which is read or
 * created through GetGenData. New part and assembly documents are made from unit-matched templates
 * and opened invisibly. Free file names are found by counting up a three-digit suffix. Closing,
 * releasing and updating walk down through each valid child occurrence, using UnknownInvOccurrence
 * to reach that child's definition.
 */
using System;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using Model.Impl.Inventor.Helpers;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Model.Impl.Inventor.PlatformObjects
{
    public class InvOccurenceDefinition
    {
        const string _DesignTrackingProperties = "Design Tracking Properties";
        const string _InventorSummaryInformation = "Inventor Summary Information";
        const string _Comments = "Comments";
        const string _Description = "Description";

        /// <summary>
        /// Document property backing PieceItemNumber; it is created lazily by whichever accessor of
        /// PieceItemNumber runs first.
        /// </summary>
        DocPropertyStr _PieceItemNumberProp;

        public const String PN_ElementComponentType = "ElementComponentType";

        /// <summary>
        /// Reads without creating GEN data, so asking about an untagged definition leaves the
        /// document unchanged and yields None.
        /// </summary>
        public static ElementComponentType GetComponentType(ComponentDefinition definition)
        {
            var _GenData = GetGenData(definition, false);
            return _GenData == null
                ? ElementComponentType.None
                : _GenData.Get(null, ElementComponentType.None);
        }

        protected static PartDocument CreatePartDocument()
        {
            return CreateNewDoc(DocumentTypeEnum.kPartDocumentObject) as PartDocument;
        }

        protected static AssemblyDocument CreateAssemblyDocument()
        {
            return CreateNewDoc(DocumentTypeEnum.kAssemblyDocumentObject) as AssemblyDocument;
        }

        /// <summary>
        /// The template matches the current unit system: English when the units are imperial,
        /// metric otherwise. If none is found, the default system's template is used. The false
        /// argument to Documents.Add keeps the new document invisible. Its length units are then
        /// forced to the current units.
        /// </summary>
        static Document CreateNewDoc(DocumentTypeEnum documentType)
        {
            var _Inventor = ComponentHelper.CurrentApplication;

            var _TemplateFile = _Inventor.GetTemplateFile(documentType,
                        ComponentHelper.IsImperial(ComponentHelper.CurrentUnitsType)
                        ? SystemOfMeasureEnum.kEnglishSystemOfMeasure
                        : SystemOfMeasureEnum.kMetricSystemOfMeasure)
                    ?? _Inventor.GetTemplateFile(documentType, SystemOfMeasureEnum.kDefaultSystemOfMeasure);

            var _Document = (Document)_Inventor.Documents.Add(documentType, _TemplateFile, false);
            _Document.UnitsOfMeasure.LengthUnits = ComponentHelper.CurrentUnitsType;
            return _Document;
        }

        /// <summary>
        /// Always ends with a backslash. An unsaved document has an empty file name, so the
        /// process's current directory is used instead.
        /// </summary>
        public string FolderName
        {
            get
            {
                var path = (NativeDefinition.Document as Document)?.File?.FullFileName;

                if (String.IsNullOrEmpty(path))
                {
                    return Directory.GetCurrentDirectory() + "\\";
                }else
                    return Path.GetDirectoryName(path) + "\\";
            }
        }

        /// <summary>
        /// tempFileNames must hold upper-cased full paths, because candidates are upper-cased
        /// before lookup. For example, rootFolder "C:\Out\", parent "Asm", name "Bolt" and postfix
        /// ".ipt" give "C:\Out\Asm.Bolt.001.ipt" first, then ".002" and so on until a name is
        /// neither listed nor on disk.
        /// </summary>
        internal static String GetNextFreeFileName(String rootFolder, string parentFileName, string name, string postfix, HashSet<string> tempFileNames)
        {
            Boolean bExist;
            int count = 1;
            string fullFileName;
            // Collapses a doubled trailing backslash, so "C:\Out\\" becomes "C:\Out\".
            if (rootFolder.Length > 2 && rootFolder.Last() == '\\' && rootFolder[rootFolder.Length-2] == '\\')
                rootFolder = rootFolder.Remove(rootFolder.Length - 1);

            do
            {
                bExist = false;
                var counterStr = String.Format("{0:000}", count);
                var fileName = name + "." + counterStr;
                var file = parentFileName + "." + fileName + postfix;
                fullFileName = rootFolder + file;
                if (tempFileNames.Contains(fullFileName.ToUpper()) || File.Exists(fullFileName))
                {
                    bExist = true;
                    count++;
                }
            }
            while (bExist);
            return fullFileName;
        }

        /// <summary>
        /// Unlike the overload above, this one places the file in a subfolder named after the root
        /// assembly's file. A counter value is skipped if the name clashes in that subfolder, in
        /// the root folder itself, or with an open document that was never saved.
        /// </summary>
        static String GetNextFreeFileName(InvOccurenceDefinition rootAssembly, string parentFileName, string name, string postfix)
        {
            //collect documnets
            var application = (rootAssembly.NativeDefinition.Application as Application);
            var documents = application.Documents;
            List<string> temporaryDocsList = new List<string>();
            foreach(Document doc in documents)
            {
                // A document with a save counter of zero has never been written to disk, so
                // File.Exists cannot see its name. It is collected here instead.
                if (doc.FileSaveCounter == 0)
                {
                    temporaryDocsList.Add(doc.FullFileName.ToUpper());
                }
            }
            Boolean bExist;
            int count = 1;
            string fullFileName;
            string rootFolder = rootAssembly.FolderName;
            if (rootFolder.Length > 2 && rootFolder.Last() == '\\' && rootFolder[rootFolder.Length - 2] == '\\')
                rootFolder = rootFolder.Remove(rootFolder.Length - 1);
            var rootFileName = rootAssembly.FileName;
            var rootFolderName = rootFolder + rootFileName + "\\";

            do
            {
                bExist = false;
                var counterStr = String.Format("{0:000}", count);
                var fileName = name + "." + counterStr;
                var file = parentFileName + "." + fileName + postfix;
                fullFileName = rootFolderName + file;
                var fullFileNameOld = rootFolder + file;
                if (temporaryDocsList.Contains(fullFileName.ToUpper()) || File.Exists(fullFileName) || File.Exists(fullFileNameOld))
                {
                    bExist = true;
                    count++;
                }
            }
            while (bExist);
            return fullFileName;
        }

        /// <summary>
        /// With isFirstInit, the GEN data is created and stamped with componentType, which must not
        /// be None. Otherwise the stored type wins, and componentType is only the fallback when no
        /// data is stored.
        /// </summary>
        internal InvOccurenceDefinition(ComponentDefinition componentDefinition,
            ElementComponentType componentType,
            Boolean isFirstInit)
        {
            if (isFirstInit && componentType == ElementComponentType.None)
            {
                throw new Exception("invalid component type");
            }
            NativeDefinition = componentDefinition;

            var _GenData = GetGenData(NativeDefinition, isFirstInit);
            if (isFirstInit)
            {
                _GenData.Set(PN_ElementComponentType, componentType);
            }else
                componentType = _GenData == null ? componentType : _GenData.Get(PN_ElementComponentType, componentType);
            ComponentType = componentType;

            // Only wrapped existing documents record their internal name; for a freshly created
            // definition InternalDocName stays null.
            if(!isFirstInit)
                InternalDocName = (NativeDefinition.Document as Document)?.InternalName;
        }

        internal ElementComponentType ComponentType
        {
            get;
        }

        internal ComponentDefinition NativeDefinition
        {
            get;
        }

        internal Document Document
        {
            get
            {
                return NativeDefinition.Document as Document;
            }
        }

        internal String InternalDocName
        {
            get;
        }

        internal static IGenData GetGenData(ComponentDefinition occurrence, Boolean createIfNotExists = true)
        {
            return AttributeHelper.GetGenData(occurrence, createIfNotExists);
        }

        internal String FileName
        {
            get
            {
                return Path.GetFileNameWithoutExtension((NativeDefinition.Document as Document).FullFileName);
            }
        }

        internal String Description
        {
            set
            {
                var _Document = NativeDefinition.Document as Document;
                if (_Document != null)
                {
                    // Does nothing when the definition's document is not a Document.
                    _Document.PropertySets[_DesignTrackingProperties][_Description].Value = value;
                }
            }
        }

        internal String Comments
        {
            set
            {
                var _Document = NativeDefinition.Document as Document;
                if (_Document != null)
                {
                    // A null value is stored as an empty string.
                    _Document.PropertySets[_InventorSummaryInformation][_Comments].Value = value == null ? "" : value;
                }
            }
        }

        PieceItemNumber _PieceItemNumber;
        internal PieceItemNumber PieceItemNumber
        {
            get
            {
                // The first read loads the stored string, and later reads return the cached object
                // without touching the document again.
                if (_PieceItemNumberProp == null)
                {
                    _PieceItemNumberProp = new DocPropertyStr(NativeDefinition, "PieceItemNumber");
                    _PieceItemNumber = new PieceItemNumber(_PieceItemNumberProp.Value);
                }
                return _PieceItemNumber;
            }
            set
            {
                // Writes through to the document property only when the value changes; a null item
                // number stores a null string.
                if(_PieceItemNumber != value)
                {
                    _PieceItemNumber = value;
                    if (_PieceItemNumberProp == null)
                    {
                        _PieceItemNumberProp = new DocPropertyStr(NativeDefinition, "PieceItemNumber", _PieceItemNumber?.Value);
                    }
                    else
                    {
                        _PieceItemNumberProp.Value = _PieceItemNumber?.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Handles this definition's own document first, then recurses into the definition of every
        /// valid child occurrence.
        /// </summary>
        internal void CloseUnvisibleDocs()
        {
            var document = NativeDefinition.Document as Document;
            var application = NativeDefinition.Application as Application;
            ComponentHelper.CloseDocIfUnvisible(application, document);

            foreach (ComponentOccurrence occurrence in NativeDefinition.Occurrences)
            {
                if (ComponentHelper.IsValid(occurrence)) {
                    var invOccurrence = new UnknownInvOccurrence(occurrence);
                    invOccurrence.Definition?.CloseUnvisibleDocs();
                }
            }
        }

        /// <summary>
        /// Releases the children before this document, so each reference is dropped bottom-up.
        /// </summary>
        internal void ReleaseDocument()
        {
            foreach (ComponentOccurrence occurrence in NativeDefinition.Occurrences)
            {
                if (ComponentHelper.IsValid(occurrence))
                {
                    var invOccurrence = new UnknownInvOccurrence(occurrence);
                    invOccurrence.Definition?.ReleaseDocument();
                }
            }
            (NativeDefinition.Document as Document).ReleaseReference();
        }

        internal void UpdateDocument()
        {
            var doc = NativeDefinition.Document as Document;
            // Skips the update when Inventor reports nothing pending.
            if (doc.RequiresUpdate)
                doc.Update();
        }
    }
}
