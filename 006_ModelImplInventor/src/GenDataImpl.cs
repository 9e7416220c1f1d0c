/*
 * Presents an Inventor attribute set as a typed key-value store. Setters add an attribute under
 * the key. When the key already exists, they overwrite it only if the stored value type matches,
 * and throw otherwise. Bool and uint values are stored as integers, enums and GUIDs as strings.
 * Getters return the caller's default when the set is null or the key is absent, and otherwise
 * convert the stored value back.
 */
using Inventor;
using System;
using PRIBEREN.Model;


namespace Model.Impl.Inventor
{
    class GenDataImpl : IGenData
    {
        readonly private global::Inventor.AttributeSet _AttrSet;

        private GenDataImpl(global::Inventor.AttributeSet attrSet)
        {
            _AttrSet = attrSet;
        }

        /// <summary>
        /// Returns null instead of a wrapper when there is no attribute set, so callers must check
        /// the result before use.
        /// </summary>
        internal static IGenData Create(global::Inventor.AttributeSet attrSet)
        {
            return attrSet != null ?
                new GenDataImpl(attrSet)
                : null;
        }

        public bool IsEmpty
        {
            get
            {
                if (_AttrSet == null) return true;
                return _AttrSet.Count == 0;
            }
        }


        public void Set(string key, string value)
        {
            // Overwriting keeps the stored type: writing a string over an integer or double
            // attribute throws instead of changing its type.
            if (_AttrSet.NameIsUsed[key])
            {
                var attr = _AttrSet[key];
                if (attr.ValueType != ValueTypeEnum.kStringType)
                    throw new Exception("Wrong attr overwriting type");
                attr.Value = value;
            }
            else
                _AttrSet.Add(key, ValueTypeEnum.kStringType, value ?? "");
        }


        public void Set(string key, bool value)
        {
            if (_AttrSet.NameIsUsed[key])
            {
                var attr = _AttrSet[key];
                if (attr.ValueType != ValueTypeEnum.kIntegerType)
                    throw new Exception("Wrong attr overwriting type");
                // Booleans are kept as the integers 1 and 0 and share the integer type with int
                // and uint, so a bool may overwrite an int attribute and the reverse.
                attr.Value = value ? 1 : 0;
            }
            else
                _AttrSet.Add(key, ValueTypeEnum.kIntegerType, value ? 1 : 0);
        }


        public void Set(string key, double value)
        {
            if (_AttrSet.NameIsUsed[key])
            {
                var attr = _AttrSet[key];
                if (attr.ValueType != ValueTypeEnum.kDoubleType)
                    throw new Exception("Wrong attr overwriting type");
                attr.Value = value;
            }
            else
                _AttrSet.Add(key, ValueTypeEnum.kDoubleType, value);
        }


        public void Set(string key, int value)
        {
            if (_AttrSet.NameIsUsed[key])
            {
                var attr = _AttrSet[key];
                if (attr.ValueType != ValueTypeEnum.kIntegerType)
                    throw new Exception("Wrong attr overwriting type");
                attr.Value = value;
            }
            else
                _AttrSet.Add(key, ValueTypeEnum.kIntegerType, value);
        }

        public void Set(string key, uint value)
        {
            if (_AttrSet.NameIsUsed[key])
            {
                var attr = _AttrSet[key];
                if (attr.ValueType != ValueTypeEnum.kIntegerType)
                    throw new Exception("Wrong attr overwriting type");
                // In the default unchecked context the cast wraps large values, e.g. 4294967295 is
                // stored as -1.
                attr.Value = (int) value;
            }
            else
                _AttrSet.Add(key, ValueTypeEnum.kIntegerType, (int)value);
        }


        public void Set(string key, Enum value)
        {
            // Stored by name, e.g. a member Red is stored as the string "Red", which Get<T> parses
            // back ignoring case.
            Set(key, value.ToString());
        }

        public bool HasValue(string key)
        {
            if (_AttrSet == null) return false;
            return _AttrSet.NameIsUsed[key];
        }

        public virtual T Get<T>(string name, T defVal)
            where T : Enum
        {
            if (_AttrSet == null) return defVal;
            // A null name falls back to the enum's type name as the key; the stored text is parsed
            // case-insensitively and throws if it names no member.
            name = name ?? typeof(T).Name;
            if (_AttrSet.NameIsUsed[name])
            {
                var val = _AttrSet[name].Value.ToString();
                return (T)Enum.Parse(typeof(T), val, true);
            }
            return defVal;
        }

        public bool Get(string key, bool defaultVal)
        {
            return GetValue(key, defaultVal);
        }

        public double Get(string key, double defaultVal)
        {
            return GetValue(key, defaultVal);
        }


        public string Get(string key, string defaultVal)
        {
            return GetValue(key, defaultVal);
        }


        public int Get(string key, int defaultVal)
        {
            return GetValue(key, defaultVal);
        }

        private T GetValue<T>(string key, T defaultVal)
        {
            if (_AttrSet == null) return defaultVal;
            if (_AttrSet.NameIsUsed[key])
            {
                var val = _AttrSet[key].Value;
                if (defaultVal is Enum)
                    return (T)Enum.Parse(typeof(T), val.ToString(), true);
                // Booleans come back by unboxing an int and converting it, so any non-zero integer
                // reads as true.
                if (defaultVal is bool)
                    return (T)Convert.ChangeType((int)val, typeof(T));
                // Other types are unboxed directly, so the stored value must be exactly T: a boxed
                // int read with a double default throws InvalidCastException.
                return (T)val;
            }
            else
                return defaultVal;
        }

        public Guid Get(string key, Guid defaultVal)
        {
            Guid val;
            // The GUID is kept as text; a missing key yields the default's own text, and text that
            // does not parse also returns the default.
            if (Guid.TryParse(GetValue(key, defaultVal.ToString()), out val))
                return val;
            return defaultVal;
        }

        public void Clear(
            string Name)
        {
            if (_AttrSet != null)
            {
                if (_AttrSet.NameIsUsed[Name])
                    _AttrSet[Name].Delete();
            }
        }
        public void Clear()
        {
            if (_AttrSet != null)
            {
                // Deleting shrinks the 1-based collection, so index 1 is always the next remaining
                // attribute until the set is empty.
                while (_AttrSet.Count > 0)
                    _AttrSet[1].Delete();
            }
        }

        public void Set(string name, Guid Val)
        {
            Set(name, Val.ToString());
        }

        public void Set(string key, byte[] value)
        {
            if (_AttrSet.NameIsUsed[key])
            {
                var attr = _AttrSet[key];
                if (attr.ValueType != ValueTypeEnum.kByteArrayType)
                    throw new Exception("Wrong attr overwriting type");
                attr.Value = value;
            }
            else
                _AttrSet.Add(key, ValueTypeEnum.kByteArrayType, value);
        }

        public byte[] Get(string key)
        {
            if(_AttrSet==null) return null;
            if (_AttrSet.NameIsUsed[key])
                return _AttrSet[key].Value as byte[];
            return null;
        }
    }
}
