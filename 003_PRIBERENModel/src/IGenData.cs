/*
 * Name-keyed store of typed values. Set overloads write enum, bool, string, double, int, uint,
 * Guid or byte-array values, and the Get overloads read them back.
 */
using System;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model
{
    public interface IGenData
    {		
        void Set(string name, Enum Val);
		void Set(string name, bool Val);
		void Set(string name, string Val);
		void Set(string name, double Val);
		void Set(string name, int Val);
		void Set(string name, uint Val);
		void Set(string name, Guid Val);
        void Set(string name, byte[] array);

        /// <summary>
        /// Unlike the other Get overloads, both the key and the default value are optional here.
        /// </summary>
        T Get<T>( string key = null, T defaultVal = default(T)) where T : Enum;
        double Get(string key, double defaultVal);
        int Get(string key, int defaultVal);
        string Get(string key, string defaultVal);
        /// <summary>
        /// This is the only Get overload without a default-value argument.
        /// </summary>
        byte[] Get(string name);
        bool Get(string key, bool defaultVal);
        Guid Get(string key, Guid defaultVal);

        void Clear(string Name);
        void Clear();

        bool HasValue(string key);

        bool IsEmpty { get; }
    }
}
