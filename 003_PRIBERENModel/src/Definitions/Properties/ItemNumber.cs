/*
 * Wraps an item number string whose equality, hash and ordering follow its text, with null stored
 * as an empty string. Profile and planar subclasses add their own Empty and Different instances.
 */
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions.Properties
{
	[DataContract(Namespace = "")]
	public class ItemNumber
	{
		public ItemNumber(string value)
		{
			if (value == null)
			{
				Value = "";
				return;
			}
			Value = value;
		}

		[DataMember]
		public string Value { get; internal set; }

		/// <summary>
		/// False both for null input and for an empty string, since the constructor maps null to
		/// empty.
		/// </summary>
		public bool HasValue => !string.IsNullOrEmpty(Value);

		/// <summary>
		/// Uses string.CompareTo, which compares culture-sensitively.
		/// </summary>
		public int CompareTo(ItemNumber other)
		{
			return Value.CompareTo(other.Value);
		}

		public override bool Equals(object other)
		{
			if (other == null)
				return false;
			if (other == this)
				return true;
			// Any ItemNumber subtype matches by text, so a ProfileItemNumber and a
			// PlanarItemNumber with the same value are equal.
			if (other is ItemNumber otherItemNumber)
				return Value == otherItemNumber.Value;
			return false;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public static bool operator ==(ItemNumber first, ItemNumber second)
		{
			if ((object)first != null)
				return first.Equals(second);
			return (object)second == null;
		}

		public static bool operator !=(ItemNumber first, ItemNumber second)
		{
			return !(first == second);
		}

		public static ItemNumber Empty = new ItemNumber("");
		public static ItemNumber Different = new ItemNumber("Different");
	}

	[DataContract(Namespace = "")]
	public class ProfileItemNumber : ItemNumber
	{
		public ProfileItemNumber(string value) : base(value)
		{ }

		public static ProfileItemNumber Empty = new ProfileItemNumber("");
		public static ProfileItemNumber Different = new ProfileItemNumber("Different");
	}

	[DataContract(Namespace = "")]
	public class PlanarItemNumber : ItemNumber
	{
		public PlanarItemNumber(string value) : base(value)
		{ }

		public static PlanarItemNumber Empty = new PlanarItemNumber("");
		public static PlanarItemNumber Different = new PlanarItemNumber("Different");
	}
}
