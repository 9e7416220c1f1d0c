/*
 * Holds the launcher path, program mode and handle given to the constructor, and derives three XML
 * file paths inside a working folder under the temp directory, creating that folder if it is
 * absent. Path.GetTempPath ends with a directory separator, so plain concatenation yields the
 * folder path, and the file names are then appended after a backslash.
 */
using System.IO;

namespace PRIBEREN.LogiKal.Utils
{
	public class EnvironmentSettings
	{
		private string _LauncherPath;
		private string _ProgramMode;
		private string _LogiProfFilePath;
		private string _LogiBoundsFilePath;
		private string _LogiOutFilePath;
		private int _Handle;

		#region Constructors
		public EnvironmentSettings(string launcherPath, string programMode, int handle)
		{
			_LauncherPath = launcherPath;
			_ProgramMode = programMode;
			_Handle = handle;

			string tempPath = Path.GetTempPath() + @"NORTHWIND-DESIGN";
			if (Directory.Exists(tempPath) == false)
			{
				Directory.CreateDirectory(tempPath);
			}

			_LogiProfFilePath = tempPath + @"\logiProf.xml";
			_LogiBoundsFilePath = tempPath + @"\logiBounds.xml";
			_LogiOutFilePath = tempPath + @"\logiOut.xml";
		}
		#endregion Constructors

		#region Properties
		public string LauncherPath
		{
			get { return _LauncherPath; }
			// LauncherPath is the only value that can change after construction; the derived file
			// paths do not depend on it.
			set { _LauncherPath = value; }
		}

		public string ProgramMode
		{
			get { return _ProgramMode; }
		}

		public int Handle
		{
			get { return _Handle; }
		}

		public string LogiProfFilePath
		{
			get { return _LogiProfFilePath; }
		}

		public string LogiBoundsFilePath
		{
			get { return _LogiBoundsFilePath; }
		}

		public string LogiOutFilePath
		{
			get { return _LogiOutFilePath; }
		}
		#endregion Properties
	}
}
