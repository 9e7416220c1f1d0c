using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.DB
{
    /// <summary>
    /// Only _Data is serialized. _Values mirrors its values so lookups by number need no scan, and
    /// is rebuilt after loading.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    public abstract class ItemNumbersDB<I> : IItemNumbersDB<I> where I : class, IPartDefinition
    {
        #region Variables

        /// <summary>
        /// Maps a part key to its item number. Each key holds one number, and Add keeps each
        /// non-empty number under one key only.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> _Data = new Dictionary<string, string>();
        private HashSet<string> _Values = new HashSet<string>();

        #endregion

        #region Protected methods

        /// <summary>
        /// Parts that yield the same key share one item number. The key must stay stable between
        /// saves, since stored files are matched by it.
        /// </summary>
        protected abstract String GenerateKey(I part);

        #endregion

        #region Public methods

        public bool HasItemNumber(String value)
        {
            // Null or empty never counts as a registered number.
            if (String.IsNullOrEmpty(value))
                return false;

            return _Values.Contains(value);
        }

        /// <summary>
        /// Returns false when the part's key is unknown or the stored number differs from the one
        /// the part carries now.
        /// </summary>
        public bool IsItemNumberValid(I part) // der itemsnummernWert in part muss noch der gleiche sein wie der in der DB
        {
            if (part == null)
                throw new Exception("No part");

            String itemNumberValue;
            if (!_Data.TryGetValue(GenerateKey(part), out itemNumberValue))
                return false;

            return itemNumberValue == part.ItemNumber.Value;
        }

        protected bool RemoveItemNumber(String value)
        {
            if (_Values.Contains(value))
            {
                // First is safe here because _Values only holds numbers present in _Data, so a
                // matching pair exists. The scan is linear in the register size.
                String key = _Data.First(pair => pair.Value == value).Key;

                _Data.Remove(key);
                _Values.Remove(value);
                return true;
            }
            return false;
        }

        public bool Add(I part)
        {
            String value = part.ItemNumber.Value;

            // A number already used by another key is taken away from it first, so the same number
            // never ends up on two keys.
            if (!String.IsNullOrEmpty(value) && _Values.Contains(value))
            {
                RemoveItemNumber(value);
            }

            String key = GenerateKey(part);

            // An existing entry for the same key is replaced, and its old number is freed.
            if (_Data.ContainsKey(key))
            {
                // wenn es dieses Teil schon in der DB gibt (als prüfung wird nur geprüft ob es einen schlüssel gibt), 
                // dann wird das Alte Teil aus der DB gelöscht, und das neue wird in die DB geschrieben
                // Damit wird also am dict _Data gearbeitet, in welchem die Bauteile mit der ItemNumb gespeichert sind, ggf wird das bereitslerere bauteil gelöscht und das neue hizugefügt
                String valueToDelete = _Data[key];
                _Data.Remove(key);
                _Values.Remove(valueToDelete);
            }

            // An empty number is stored too, and it then sits in _Values like any other value.
            _Data.Add(key, value);
            _Values.Add(value);
            return true;
        }

        public bool Remove(I part)
        {
            string key = GenerateKey(part);

            if (_Data.ContainsKey(key))
            {
                string value = _Data[key];
                _Data.Remove(key);
                _Values.Remove(value);
                return true;
            }
            return false;
        }

        public String GetItemNumberValue(I part)
        {
            String value;
            if (!_Data.TryGetValue(GenerateKey(part), out value))
                return null;
            return value;
        }

        public void Clear()
        {
            _Data.Clear();
            _Values.Clear();
        }

        /// <summary>
        /// Dispose only empties the register. It holds no other resources.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        public bool Save(String fullFileName)
        {
            return ObjectSerializer.Save(this, fullFileName);
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable. Derived classes turn that into an
        /// empty register.
        /// </summary>
        protected static T LoadFrom<T>(String fullFileName) where T : ItemNumbersDB<I>
        {
            return ObjectSerializer.LoadFrom<T>(fullFileName);
        }

        #endregion

        #region De-/Serialisation

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (_Data == null)
                _Data = new Dictionary<string, string>();

            // Rebuilds the lookup set, because _Values is not serialized and a missing data member
            // leaves _Data null.
            _Values = new HashSet<string>(_Data.Values);
        }

        #endregion
    }
}
