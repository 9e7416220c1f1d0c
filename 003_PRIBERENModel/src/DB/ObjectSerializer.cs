/*
 * Writes an object as indented ISO-8859-1 XML with DataContractSerializer and reads it back. Save
 * keeps the previous file as "<name>.bak" during the write, and parks an older .bak in the temp
 * folder. On failure it puts both files back. LoadFrom returns null for a missing file or any read
 * error; the item number stores turn that null into an empty instance.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
namespace PRIBEREN.Model.DB
{
    internal static class ObjectSerializer
    {
        public static bool Save(Object Object, String fullFileName)
        {
            bool fileExisted = File.Exists(fullFileName);
            String ext = Path.GetExtension(fullFileName);
            String fn = "";
            try
            {
                if (fileExisted)
                {
                    // make backup
                    try
                    {
                        if (File.Exists(fullFileName + ".bak"))
                        {
                            // The older backup gets a unique temp name so it can be put back if
                            // the write fails; it is deleted only after a successful write.
                            fn = Path.GetTempPath() + Guid.NewGuid().ToString() + ext;
                            File.Move(fullFileName + ".bak", fn);
                        }
                        // File.Move throws when the target exists, which is why any older .bak was
                        // moved away first.
                        File.Move(fullFileName, fullFileName + ".bak");
                    }
                    catch
                    {
                        // could not make backup
                        return false;
                    }
                }

                String path = fullFileName;
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");

                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    DataContractSerializer serializer = new DataContractSerializer(Object.GetType());
                    serializer.WriteObject(writer, Object);
                    writer.Flush();

                    // delete backup
                    if (fn != "")
                        File.Delete(fn);
                }

                return true;
            }
            catch (Exception)
            {
                // The half-written file is replaced by the backup taken before the write.
                if (fileExisted)
                {
                    // restore backup
                    File.Delete(fullFileName);
                    File.Move(fullFileName + ".bak", fullFileName);
                }

                if (fn != "")
                    // restore backup
                    File.Move(fn, fullFileName + ".bak");

                return false;
            }
        }

        public static T LoadFrom<T>(String fileName) where T : class
        {
            try
            {
                if (!File.Exists(fileName))
                    return null;

                // The type to deserialise is the requested T, while Save serialised the object's
                // runtime type.
                using (XmlReader reader = XmlReader.Create(fileName))
                    return new DataContractSerializer(typeof(T)).ReadObject(reader) as T;
            }
            catch
            {
                // nothing todo
            }
            return null;
        }
    }
}
