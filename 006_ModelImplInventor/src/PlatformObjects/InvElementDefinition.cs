/*
 * Holds an element's assembly definition and derives file names for its instances from the
 * element's own file. The instances go into a folder beside the element file, named after it, and
 * avoid the names of documents that are open but not yet saved.
 */
namespace Model.Impl.Inventor.PlatformObjects
{
    using System.Collections.Generic;
    using System.IO;
    using Path = System.IO.Path;
    using global::Inventor;
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Enums;

    /// <summary>
    /// Implements ElementDefinition for Inventor 
    /// </summary>
    internal class InvElementDefinition : InvAssemblyDefinition
    {
        internal InvElementDefinition()
            : base(ElementComponentType.Element)
        { }

        internal InvElementDefinition(
            ElementComponentType componentType,
            AssemblyComponentDefinition definition)
            : base(componentType, definition)
        { }

        /// <summary>
        /// Derive the file names of the instances from the file name of this element
        /// </summary>
        /// <param name="instances">Instances to receive file names</param>
        public void InheritFileNames(IReadOnlyCollection<IInstanceRef> instances)
        {
            if (instances == null || instances.Count == 0)
                return;

            // An element document without a file name gives no folder to derive from, so the
            // instances are left unnamed.
            var targetDir = Document.FullFileName;
            if (!string.IsNullOrEmpty(targetDir))
            {
                string originalDirPath = Path.GetDirectoryName(targetDir) + "\\";
                string elementFileName = Path.GetFileNameWithoutExtension(targetDir);

                var documents = (NativeDefinition.Application as Application).Documents;
                HashSet<string> occupiedFileNames = new HashSet<string>();
                foreach (Document document in documents)
                {
                    // A FileSaveCounter of zero marks a document that has never been saved, whose
                    // planned path must still not be reused. The names are stored upper-cased, so
                    // any lookup in this set has to use upper case too.
                    if (document.FileSaveCounter == 0)
                    {
                        occupiedFileNames.Add(document.FullFileName.ToUpper());
                    }
                }
                // For an element at D:\work\E1.iam, the instances go under D:\work\E1\ with E1 as
                // the base name.
                var dirPath = originalDirPath + elementFileName + "\\";
                ComponentHelper.SetFileNames(instances, dirPath, elementFileName, occupiedFileNames);
            }
        }
    }
}
