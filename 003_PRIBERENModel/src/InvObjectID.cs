using System;

namespace PRIBEREN.Model
{
	/// <summary>
	/// Class for our object IDs
	/// </summary>
	public class InvObjectID
	{
		/// <summary>
		/// Both parts are kept as strings so IDs of every kind compare the same way.
		/// </summary>
		private string _AttrName;
		private string _AttrValue;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param Name="Name"></param>
		/// <param Name="Val"></param>
		public InvObjectID(string Name, int Value)
		{
			this._AttrName = Name;
			// Value.ToString() uses the current culture.
			this._AttrValue = Value.ToString();
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param Name="Name"></param>
		/// <param Name="Val"></param>
		public InvObjectID(string Name, Enum Value)
		{
			this._AttrName = Name;
			// Stores the enum member name, not its numeric value.
			this._AttrValue = Value.ToString();
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param Name="Name"></param>
		/// <param Name="guid"></param>
		public InvObjectID(string Name, Guid guid)
		{
			this._AttrName = Name;
			this._AttrValue = guid.ToString();
		}

		/// <summary>
		/// Constructor for NULL-Values (e.g. in Bulk operations or depedency matches);
		/// </summary>
		/// <param Name="Name"></param>
		public InvObjectID(string Name)
		{
			// A null value marks an ID used as a wildcard or placeholder.
			this._AttrName = Name;
			this._AttrValue = null;
		}

		/// <summary>
		/// Gibt den Namen des Attributes zurück
		/// </summary>
		public string Name => this._AttrName;

		/// <summary>
		/// Gibt den Wert des Attributes zurück
		/// </summary>
		public string Value => this._AttrValue;

	}
}
