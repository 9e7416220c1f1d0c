/*
 * Trims trailing whitespace and ensures a directory path ends with a separator, leaving it
 * unchanged if it already does.
 */
using System;
using System.IO;

namespace PRIBEREN.Model.Application
{
    public static class PathUtils
    {
        public static string AddBackslash(string path)
        {
            var dirSep = Path.DirectorySeparatorChar.ToString();
            var altDirSep = Path.AltDirectorySeparatorChar.ToString();

            path = path.TrimEnd();

            if (path.EndsWith(dirSep) || path.EndsWith(altDirSep))
            {
                return path;
            }
            else if (path.Contains(altDirSep))
            {
                return path + altDirSep;

            }

            return path + dirSep;
        }
    }
}
