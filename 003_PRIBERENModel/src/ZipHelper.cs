/*
 * Writes a stream as a single password-protected zip entry, and reads back the entry whose name
 * ends in "pdl". The password is not stored anywhere. It is the uppercase hex SHA-256 of a
 * number's decimal text: the stream's position when writing, and the entry's uncompressed size
 * when reading. The two match only when the stream is positioned at its end before compressing.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PRIBEREN.Model
{
    public static class ZipHelper
    {
        public static void CompressAndSaveXMLToFileWithPassword(string OutputDirectoryPath, string targetFilePath, MemoryStream memoryStream, int CompressionLevel = 9)
        {
            try
            {
                using (var zipOutputStream = new ZipOutputStream(System.IO.File.Create(OutputDirectoryPath)))
                {
                    // The password is taken from Position before it is reset to 0 below. The
                    // caller therefore decides the password by where it leaves the stream.
                    var password = GetHashString(memoryStream.Position);
                    zipOutputStream.Password = password;
                    zipOutputStream.SetLevel(CompressionLevel);

                    byte[] buffer = new byte[4096];
                    var entry = new ZipEntry(System.IO.Path.GetFileName(targetFilePath));
                    entry.DateTime = DateTime.Now;
                    zipOutputStream.PutNextEntry(entry);
                    memoryStream.Position = 0;
                    int sourceBytes;

                    // A read of 0 bytes ends the loop. That final empty Write adds nothing to the
                    // entry.
                    do
                    {
                        sourceBytes = memoryStream.Read(buffer, 0, buffer.Length);
                        zipOutputStream.Write(buffer, 0, sourceBytes);
                    } while (sourceBytes > 0);
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Each file entry resets the zip password from its own size before its stream is opened.
        /// Only entries ending in "pdl" are copied, so with several such entries the last one wins.
        /// memStream is replaced rather than filled and is left positioned at its end.
        /// </summary>
        public static void ExtractCompressedContentFromFileWithPasswordAsMemoryStream(string FileZipPath, ref Stream memStream)
        {
            ZipFile zipFile = null;
            try
            {
                zipFile = new ZipFile(System.IO.File.OpenRead(FileZipPath));
                foreach (ZipEntry zipEntry in zipFile)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    var password = GetHashString(zipEntry.Size);
                    if (!string.IsNullOrEmpty(password))
                    {
                        zipFile.Password = password;
                    }

                    string entryFileName = zipEntry.Name;
                    byte[] buffer = new byte[4096];     // 4K is optimum    
                    Stream zipStream = zipFile.GetInputStream(zipEntry);

                    if (entryFileName.EndsWith("pdl"))
                    {
                        memStream = new MemoryStream();
                        StreamUtils.Copy(zipStream, memStream, buffer);
                    }
                }
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zipFile.Close();            // Ensure we release resources
                }
            }
        }
        private static byte[] GetHash(string inputString)
        {
            using (HashAlgorithm algorithm = SHA256.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Formats every hash byte as two uppercase hex digits, giving a 64-character string.
        /// </summary>
        private static string GetHashString(long inputNumber)
        {
            var inputString = inputNumber.ToString();
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }
    }
}
