/*
 * Keeps one shared connection object to the external LogiKal program in the static _LogiInstance.
 * GetLogiApi creates it on first use and reuses it on later calls. It is rebuilt when a different
 * executable path is requested. The static _LogiApi chooses whether a real V3 connection or one of
 * two simulations is built. Any failure clears the instance and sets _LogiApi to Undefined, so
 * later calls return null until something else sets it again. The compatibility check compares the
 * LogiKal executable's file version and the client core DLL's assembly version against fixed
 * minimums. The registry helpers turn key names into starter executable paths.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using PRIBEREN.LogiKal.ApiV3;
using System.Reflection;

namespace PRIBEREN.LogiKal
{
	public abstract class LogiApi
	{
		/// <summary>
		/// Static, so all LogiApi subclasses and all their instances share this one connection.
		/// </summary>
		internal static PRIBEREN.Model.Interfaces.IPriviTia _LogiInstance;
        private readonly PRIBEREN.Model.Helpers.ModelRequester _ModelRequester;
        /// <summary>
        /// Mode string that is passed with the path only when a real V3 instance is set up.
        /// </summary>
        private readonly string _LOGI_PROGRAM_MODE = "athena-3dxml";
		protected LogiApi(PRIBEREN.Model.Helpers.ModelRequester modelRequester)
		{
			_ModelRequester = modelRequester;
		}

		//the calling entities to a logi instance create it once (to decreace lograte), but it must be recreated if the logi .exe-path has changed (e.g. tried to load another client's logikal by passing another environment)
		public PRIBEREN.Model.Interfaces.IPriviTia GetLogiApi(int handle, string path)
        {
			// A different path drops the old instance. An empty path also drops it, and the method
			// then returns null further down.
			if (_LogiInstance != null && _LogiInstance.GetEnvironment() != path)
			{
				_LogiInstance.Reset();
				_LogiInstance = null;
			}

			if (_LogiInstance != null)
				return _LogiInstance;
			
			// With no instance and no path, the method returns null without touching _LogiApi.
			if (String.IsNullOrEmpty(path))
				return null;

			try
			{
				switch (_LogiApi)
				{
					case LogiApiVersion.V3:
						_LogiInstance = new PRIBEREN.LogiKal.ApiV3.PriviTiaV3(_ModelRequester);
						_LogiInstance.SetEnvironment(path, _LOGI_PROGRAM_MODE, handle);
						// Has to run after SetEnvironment, because the check reads the environment
						// path back from _LogiInstance.
						_LogiInstance.IsCompatibleLogiKalVersion = CheckLogiKalAssemblyCompatibility();
						bool initSuccessfull = _LogiInstance.InitializeProxy();
						// A failed proxy start sets _LogiApi to Undefined, so every later call
						// goes to the default branch and returns null.
						if (!initSuccessfull)
						{
							_LogiInstance = null;
							_LogiApi = LogiApiVersion.Undefined;
						}
						break;
					case LogiApiVersion.V3Simulation:
						_LogiInstance = new PRIBEREN.LogiKal.ApiV3.PriviTiaV3Simulation(_ModelRequester);
						// The simulations store "DummyPath" as their environment, so a later call
						// with any other path resets them and builds a new one.
						_LogiInstance.SetEnvironment("DummyPath", "SimulationMode", handle);
						_LogiInstance.IsCompatibleLogiKalVersion = true;
						return _LogiInstance;
					case LogiApiVersion.V3Simulation2:
						_LogiInstance = new PRIBEREN.LogiKal.ApiV3.PriviTiaV3Simulation2(_ModelRequester);
						_LogiInstance.SetEnvironment("DummyPath", "SimulationMode", handle);
						_LogiInstance.IsCompatibleLogiKalVersion = true;
						return _LogiInstance;
					default:
						_LogiInstance = null;
						_LogiApi = LogiApiVersion.Undefined;
						break;
				}
			}
			catch
			{
				// Also catches exceptions from the compatibility check, for example a version
				// string that Version.Parse cannot read.
				_LogiInstance = null;
				_LogiApi = LogiApiVersion.Undefined;
			}

			return _LogiInstance;
		}

		private static readonly string _LOGI_APIV3_LOCAL_FILEPATH = @"bin\ofcas.lk.api.service.addonhost";
		private static readonly string _LOGI_APIV3_NETWORK_FILEPATH = @"common\bin\ofcas.lk.api.service.addonhost";

		/// <summary>
		/// Example: "c\logikal\bin\ofcas.lk.api.service.addonhost" is lowercased and split at the
		/// marker, which gives "c\logikal\". A colon goes in before the first backslash, giving
		/// "c:\logikal\", and "LogiKalStarter.exe" is appended. The path is kept only if that file
		/// exists.
		/// </summary>
		private static List<string> FindLogiKal12Paths(List<string> logiFullPathList, bool isNetworkInstallation = false)
		{
			List<string> result = new List<string>();

			foreach (string path in logiFullPathList)
			{
				string pathLower = path.ToLower();
				string checkPath = isNetworkInstallation ? _LOGI_APIV3_NETWORK_FILEPATH : _LOGI_APIV3_LOCAL_FILEPATH;

                if (pathLower.Contains(checkPath))
				{
					// The local marker is a substring of the network marker, so a local search has
					// to skip entries that contain the network marker.
					if (!pathLower.Contains(_LOGI_APIV3_NETWORK_FILEPATH) || isNetworkInstallation)
					{
						string[] splitted = pathLower.Split(new string[] { checkPath }, System.StringSplitOptions.None);
						if (splitted.Length > 0)
						{
							string realExePath;
							if (!splitted[0].Contains(':'))
							{
								var insertIndex = splitted[0].IndexOf(@"\");
								realExePath = splitted[0].Insert(insertIndex, ":");
							}
							else
							{
								realExePath = splitted[0];
							}
							realExePath = realExePath + "LogiKalStarter.exe";

							if (File.Exists(realExePath))
								result.Add(realExePath);
						}
					}
				}
			}

			return result;
		}

		private static readonly string _LOGI_COMPATIBILITY_MIN_APP = "12.2.8.1902";
		private static readonly string _LOGI_COMPATIBILITY_MIN_DLL = "3.0.2.6";
		internal static LogiApiVersion _LogiApi = LogiApiVersion.V3;

		/// <summary>
		/// Walks the registry tree depth-first and collects the full Name of each key that has no
		/// subkeys.
		/// </summary>
		private static void ReadLogiRegEntries(RegistryKey regKey, List<string> logiPathList)
		{
			string[] regSubKeys = regKey.GetSubKeyNames();
			if (regSubKeys.Length == 0)
			{
				logiPathList.Add(regKey.Name);
				return;
			}
			foreach (string subKey in regSubKeys)
			{
				var currRegKey = regKey.OpenSubKey(subKey);
				ReadLogiRegEntries(currRegKey, logiPathList);
			}
		}

		public static string GetLogiVersion(string logiPath)
		{
			// Returns FileVersion as the file reports it. This may be a string that Version.Parse
			// cannot read.
			var appVersion = FileVersionInfo.GetVersionInfo(logiPath);
			if (appVersion == null)
				return "";
			return appVersion.FileVersion;
		}
		public bool CheckLogiKalAssemblyCompatibility()
		{
			if (_LogiInstance == null)
				return false;

			Version logiKalAppFileVersion = Version.Parse(GetLogiVersion(_LogiInstance.GetEnvironment()));

			var dllFileName = "Ofcas.Lk.Api.Client.Core.dll";
			// The core DLL is looked up in the same directory as the assembly that holds
			// PriviTiaV3.
			Version coreDllFileVersion = Version.Parse(AssemblyName.GetAssemblyName(Path.GetDirectoryName(typeof(PriviTiaV3).Assembly.Location) + @"\" + dllFileName).Version.ToString());

			// Example: an application version of 12.2.8.1900 is below 12.2.8.1902, so the result
			// is false.
			if (logiKalAppFileVersion.CompareTo(Version.Parse(_LOGI_COMPATIBILITY_MIN_APP)) < 0)
				return false;
			if (coreDllFileVersion.CompareTo(Version.Parse(_LOGI_COMPATIBILITY_MIN_DLL)) < 0)
				return false;

			return true;
		}
	}
}
