/*
 * Wraps registry access for one subkey path held under two hives. Reads try the current-user copy
 * first, then the local-machine copy, then the caller's default, while every write goes only to
 * the current-user copy. Integers, dates and booleans are written through SetValue as strings, and
 * the typed readers parse those strings back.
 */
using System;
using Microsoft.Win32;

namespace PRIBEREN.Model.Application
{
    public class ApplicationRegistry
    {
        /// <summary>
        /// Full key path under the current-user hive; it is written to and read first.
        /// </summary>
        private readonly string _RegKey;
        /// <summary>
        /// The same subkey under the local-machine hive, used only as a read fallback.
        /// </summary>
        private readonly string _RegKey2;

        public ApplicationRegistry(string subKey)
        {
            _RegKey2 = @"HKEY_LOCAL_MACHINE\" + subKey;
            _RegKey = @"HKEY_CURRENT_USER\" + subKey;
        }

        public string ReadString(string paramName, string defaulValue)
        {
            // If neither hive holds the value, the default is returned; a value stored as a
            // non-string kind such as a DWORD becomes null through the as cast.
            var value = Registry.GetValue(_RegKey, paramName, null) ?? Registry.GetValue(_RegKey2, paramName, null) ?? defaulValue;
            return value as string;
        }

        public int? ReadInt(string subKey, string paramName, int? defaulValue)
        {
            string mainKey;
            if (string.IsNullOrEmpty(subKey))
            {
                mainKey = _RegKey;
            }
            else
            {
                mainKey = _RegKey + "\\" + subKey;
            }

            // The current user key is read first, then the machine hive as a fallback.
            var value = Registry.GetValue(mainKey, paramName, null) ??
                        Registry.GetValue(string.IsNullOrEmpty(subKey) ? _RegKey2 : _RegKey2 + "\\" + subKey, paramName, null) ??
                        defaulValue;
            // Only string data is parsed, which matches what WriteInt stores; a DWORD value yields
            // the default, and so does text such as "12a".
            if (!(value is string strValue))
                return defaulValue;

            if (int.TryParse(strValue, out int intValue))
                return intValue;
            else
                return defaulValue;
        }

        public void WriteInt(string subKey, string paramName, int value)
        {
            string mainKey;
            if (string.IsNullOrEmpty(subKey))
            {
                mainKey = _RegKey;
            }
            else
            {
                mainKey = _RegKey + "\\" + subKey;
            }

            // Stored as text so that ReadInt can parse it back.
            Registry.SetValue(mainKey, paramName, value.ToString());
        }

        public DateTime ReadDateTime(string paramName, DateTime defaulValue)
        {
            var value = Registry.GetValue(_RegKey, paramName, null) ?? Registry.GetValue(_RegKey2, paramName, null);
            if (!(value is string strValue))
                return defaulValue;

            // Parsing uses the current culture, the same culture ToString applies when
            // WriteDateTime stores the value.
            if (DateTime.TryParse(strValue, out DateTime dateValue))
                return dateValue;
            else
                return defaulValue;
        }

        public void WriteDateTime(string paramName, DateTime value)
        {
            Registry.SetValue(_RegKey, paramName, value);
        }

        public bool ReadBool(string paramName, bool defaulValue)
        {
            var value = Registry.GetValue(_RegKey, paramName, null) ?? Registry.GetValue(_RegKey2, paramName, null);
            if (value == null)
                return defaulValue;

            // A stored "True" or "False" string converts, and so does a numeric value; any other
            // text makes Convert.ToBoolean throw FormatException.
            return Convert.ToBoolean(value);
        }

        public void WriteString(string paramName, string value)
        {
            Registry.SetValue(_RegKey, paramName, value);
        }

        public void WriteBool(string paramName, bool value)
        {
            Registry.SetValue(_RegKey, paramName, value);
        }
    }
}
