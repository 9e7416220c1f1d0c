/*
 * Declares the identity a concrete application must supply: names, version, registry keys, folders
 * and update-server credentials. It also provides protected helpers that build folder paths under
 * the company name and open the machine registry.
 */
using System;
using Microsoft.Win32;

namespace PRIBEREN.Model
{
    public abstract class ApplicationDescription
    {
        public abstract string CompanyName { get; }
        public abstract string AppShortname { get; }
        public abstract string AppFullname { get; }
        public abstract string AppAlias { get; }
        public abstract Version Version { get; }
        public abstract string InitialLanguage { get; }
        public abstract string RegKey { get; }
        public abstract RegistryKey UninstallRegkey { get; }
        public abstract string AppFolder { get; }
        public abstract string DataFolder { get; }
        public abstract string UpdateVersionAddress { get; }
        public abstract string UpdateVersionUser { get; }
        public abstract string UpdateVersionPasswd { get; }

        /// <summary>
        /// The result always ends in a backslash, so file names can be appended directly. For
        /// example, subPath "App" gives "&lt;Program Files&gt;\&lt;CompanyName&gt;\App\".
        /// </summary>
        protected string ProgramFiles(string subPath)
        {
            return
                $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}\\{CompanyName}\\{subPath}\\";
        }

        protected string CommonDocuments(string subPath)
        {
            return
                $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)}\\{CompanyName}\\{subPath}\\";
        }

        /// <summary>
        /// Opens a new HKEY_LOCAL_MACHINE handle on every get, asking for the 64-bit registry view
        /// instead of the process default.
        /// </summary>
        protected static RegistryKey LocalMachine64
        {
            get { return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64); }
        }
    }
}
