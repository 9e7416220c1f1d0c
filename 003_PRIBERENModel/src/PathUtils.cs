/*
 * Appends a directory separator unless the path already ends in one, after trimming trailing
 * whitespace. A path containing the alternate separator gets that one, e.g. "C:/data" becomes
 * "C:/data/".
 */
using System;
using System.IO;

namespace PRIBEREN.Model
{
    public static class PathUtils
    {
        public static string AddBackslash(string path)
        {
            string seperator = Path.DirectorySeparatorChar.ToString();
            string altSeperator = Path.AltDirectorySeparatorChar.ToString();
            path = path.TrimEnd(Array.Empty<char>());
            if (path.EndsWith(seperator) || path.EndsWith(altSeperator))
                return path; //bereits hintendransthaen
            if (path.Contains(altSeperator))
                return path + altSeperator; //Altseperator verwenden
            return path + seperator; //Standardseperator verwenden
        }
    }
}
