/*
 * Describes one installed application to the rest of the program: derived classes supply names,
 * version, registry keys, folders and update-server settings. The protected helpers build folder
 * paths under the company name and open the 64-bit local-machine registry view, so each derived
 * class can build its paths the same way.
 */
using Microsoft.Win32;
using System;

namespace PRIBEREN.Model.Application
{
	public abstract class ApplicationDescription
	{
		public abstract string CompanyName { get; }
		public abstract string AppShortname { get; }
		public abstract string AppFullname { get; }
		public abstract string AppAlias { get; }
		public abstract Version Version { get; }
		public abstract string RegKey { get; }
		public abstract RegistryKey UninstallRegkey { get; }
		public virtual Language InitialLanguage { get; }
		public abstract string AppFolder { get; }
		public abstract string DataFolder { get; }
		public abstract string UpdateVersionAddress { get; }
		public abstract string UpdateVersionUser { get; }
		public abstract string UpdateVersionPasswd { get; }

		/// <summary>
		/// Builds "&lt;Program Files&gt;\&lt;CompanyName&gt;\&lt;subPath&gt;\" with a trailing
		/// backslash, so callers can append file names directly; CommonDocuments below follows the
		/// same pattern.
		/// </summary>
		protected string ProgramFiles(string subPath)
		{
			var specialFolder = Environment.SpecialFolder.ProgramFiles;
			return Environment.GetFolderPath(specialFolder) + "\\" + CompanyName + "\\" + subPath + "\\";
		}

		protected string CommonDocuments(string subPath)
		{
			var specialFolder = Environment.SpecialFolder.CommonDocuments;
			return Environment.GetFolderPath(specialFolder) + "\\" + CompanyName + "\\" + subPath + "\\";
		}

		/// <summary>
		/// Opens the 64-bit view explicitly, so a 32-bit process still reaches the same keys as a
		/// 64-bit one; each get opens a new key object.
		/// </summary>
		protected static RegistryKey LocalMachine64
		{
			get { return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64); }
		}
	}
}
