using System;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Impl
{

	public class Attribute
	{
		private Attribute(string name, AttrType type, object Val)
		{
			Name = name;
			Value = Val;
			Type = type;
		}
		/// <summary>
		/// The enum type name serves as the key, so there is one value per enum type;
		/// GenData.Get&lt;T&gt;() reads it back.
		/// </summary>
		internal Attribute(Enum Val) : this(Val.GetType().Name, AttrType.Enum, Val) { }

		internal Attribute(string name, Enum Val) : this(name, AttrType.Enum, Val)
		{ }
		internal Attribute(string name, string Val) : this(name, AttrType.String, Val)
		{ }

		internal Attribute(string name, double Val) : this(name, AttrType.Double, Val)
		{ }

		internal Attribute(string name, int Val) : this(name, AttrType.Int, Val)
		{ }

		internal Attribute(string name, uint Val) : this(name, AttrType.UInt, Val)
		{ }

		internal Attribute(string name, bool Val) : this(name, AttrType.Bool, Val)
		{ }

		internal Attribute(string name, byte[] Val) : this(name, AttrType.Memory, Val)
		{ }

		internal string Name { get; private set; }
		internal AttrType Type { get; set; }

		internal object Value { get; private set; }


		internal enum AttrType
		{
			Enum,
			Int,
			UInt,
			Double,
			String,
			Bool,
			Memory
		}

	}

	public class GenData : System.Collections.Generic.Dictionary<string, Attribute>, IGenData
	{
		public GenData()
		{
		}

		private void Set(Attribute attribute)
		{
			// Overwrites any existing attribute with the same name.
			this[attribute.Name] = attribute;
		}
		/// <summary>
		/// Gets value assotiated with type <see langword="T"/>
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T Get<T>() where T : Enum
		{
			Attribute value = null;
			if (TryGetValue(typeof(T).Name, out value))
			{
				// Throws if the key holds a value of another type.
				return (T)value.Value;
			}
			return default(T);
		}

		/// <summary>
		/// Gets value associated with passed <paramref name="key"/>
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key">Valid key</param>
		/// <param name="defaultVal">Returned if key not found</param>
		/// <returns></returns>
		public T Get<T>(string key, T defaultVal)
		{
			Attribute value = null;
			if (TryGetValue(key, out value))
			{
				// The cast is unchecked: a stored int read as long or double throws
				// InvalidCastException; no conversion is done.
				return (T)value.Value;
			}
			return defaultVal;
		}
		/// <summary>
		/// Gets value associated with passed <paramref name="key"/>
		/// </summary>
		/// <param name="key">Valid key</param>
		/// <param name="defaultVal">Returned if key not found</param>
		/// <returns></returns>
		public Guid Get(string key, Guid defaultVal)
		{
			// Guids are stored as strings; a missing or unparsable value returns the default.
			if (Guid.TryParse(this.Get(key, defaultVal.ToString()), out var value))
				return value;
			return defaultVal;
		}

		T IGenData.Get<T>(string key, T defaultVal) => Get<T>(key ?? typeof(T).Name, defaultVal);
		public double Get(string key, double defaultVal) => Get<double>(key, defaultVal);
		public int Get(string key, int defaultVal) => Get<int>(key, defaultVal);
		public string Get(string key, string defaultVal) => Get<string>(key, defaultVal);
		public bool Get(string key, bool defaultVal) => Get<bool>(key, defaultVal);

		public byte[] Get(string key)
		{
			Attribute value = null;
			if (TryGetValue(key, out value))
			{
				// Returns null if the key holds something other than a byte array.
				return value.Value as byte[];
			}
			return null;
		}

		public void Set(string name, Enum Val)
		{
			Set(new Attribute(name, Val));
		}
		public void Set(string name, string Val)
		{
			Set(new Attribute(name, Val));
		}
		public void Set(string name, double Val)
		{
			Set(new Attribute(name, Val));
		}

		public void Set(string name, int Val)
		{
			Set(new Attribute(name, Val));
		}

		public void Set(string name, uint Val)
		{
			Set(new Attribute(name, Val));
		}
		public void Set(string name, bool Val)
		{
			Set(new Attribute(name, Val));
		}
		public void Set(string name, byte[] Val)
		{
			Set(new Attribute(name, Val));
		}
		public void Set(Enum Value)
		{
			Attribute attribute = new Attribute(Value);
			this[attribute.Name] = attribute;
		}

		/// <summary>
		/// Sind Daten vorhanden?
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return Count == 0;
			}
		}
		/// <summary>Löscht die Daten mit dem Namen vom Generischen Datensatz</summary>
		/// <param Name="Name">Die zu löschenden Daten</param>
		public void Clear(string Name)
		{
			// A missing name is silently ignored.
			if (ContainsKey(Name))
				base.Remove(Name);
		}
		/// <summary>
		/// Gibt zurück ob der GenericDataSatz einen Attributwert hat
		/// </summary>
		public bool HasValue(string key)
		{
			return ContainsKey(key);
		}

		public void Set(string name, Guid Val)
		{
			Set(name, Val.ToString());
		}
	}
}
