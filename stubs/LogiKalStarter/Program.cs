// Stand-in for the window-construction program's starter (LogiKalStarter.exe): the program's data is the folder it lies in (see stubs/LogiKalApi).
using System;
using System.IO;

namespace LogiKalStarter
{
    internal static class Program
    {
        /// <summary>
        /// Exit code 0 when the starter's folder holds the program's data (LogiKalData.xml), 1
        /// otherwise.
        /// </summary>
        private static int Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            bool hasData = File.Exists(Path.Combine(folder, "LogiKalData.xml"));
            Console.WriteLine(hasData ? "LogiKal data: " + folder : "No LogiKalData.xml in " + folder);
            return hasData ? 0 : 1;
        }
    }
}
