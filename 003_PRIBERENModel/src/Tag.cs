/*
 * An immutable label made of a text prefix and a numeric index, shown as the prefix followed by a
 * three-digit index. Tags parsed from a string are marked fixed, so they still show their prefix
 * when they carry no index. Equality compares prefix and index only.
 */
using System;

namespace PRIBEREN.Model
{
    public class Tag
    {
        public static readonly Tag Empty = new Tag("", 0);
        public static readonly Tag Fantom = new Tag("Fantom", 0);

        private readonly string _Prefix;
        private readonly int _Index;
        private readonly bool _Fixed;

        /// <summary>
        /// Builds a generated tag. With an index of 0 or less, Value is an empty string whatever
        /// the prefix is, which is why Empty and Fantom both show an empty Value yet are not equal.
        /// </summary>
        public Tag(string prefix, int index)
        {
            _Prefix = prefix;
            _Index = index;
        }

        /// <summary>
        /// Splits off a trailing three-digit number when the string is longer than three
        /// characters: "AB012" gives prefix "AB" and index 12. "ABCDE" fails to parse, so TryParse
        /// leaves the index at 0 and the whole string becomes the prefix. A string of three
        /// characters or fewer is kept whole as the prefix.
        /// </summary>
        public Tag(string value)
        {
            _Fixed = true;

            if (string.IsNullOrEmpty(value))
            {
                _Prefix = "";
            }
            else if (value.Length > 3)
            {
                if (int.TryParse(value.Substring(value.Length - 3, 3), out _Index))
                    _Prefix = value.Substring(0, value.Length - 3);
                else
                    _Prefix = value;
            }
            else
            {
                _Prefix = value;
            }
        }

        /// <summary>
        /// The next tag keeps the prefix and is never fixed, even when this one was.
        /// </summary>
        public Tag Next()
        {
            return new Tag(_Prefix, _Index + 1);
        }

        public string Value
        {
            get
            {
                if (_Fixed && _Index <= 0)
                    return _Prefix;
                if (_Index <= 0)
                    return "";
                return _Prefix + _Index.ToString("D3");
            }
        }

        /// <summary>
        /// The fixed flag is ignored here, so a parsed "AB012" equals new Tag("AB", 12).
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;
            if (other == this)
                return true;

            Tag tag = other as Tag;
            if ((object)tag == null)
                return false;

            return (_Index == tag._Index) && (_Prefix == tag._Prefix);
        }

        public static bool operator ==(Tag first, Tag second)
        {
            if ((object)first == null)
                return (object)second == null;
            return first.Equals(second);
        }

        public static bool operator !=(Tag first, Tag second)
        {
            if ((object)first == null)
                return (object)second != null;
            return !first.Equals(second);
        }

        /// <summary>
        /// Only the index is hashed. This agrees with Equals, but tags that differ only in prefix
        /// collide.
        /// </summary>
        public override int GetHashCode()
        {
            return _Index;
        }
    }
}
