/*
 * Immutable length in centimetres wrapping one double, with conversion to millimetres, arithmetic
 * that returns new instances, and value-based equality. Multiplying two lengths yields a
 * Centimeter2 area.
 */
using System;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Length in centimeter.
    /// </summary>
    public class Centimeter
    {
        /// <summary>
        /// Null is a shared zero length, not a null reference; Create returns it for a null input.
        /// </summary>
        public static readonly Centimeter Null = new Centimeter(0);

        private readonly double _Val;

        public static Centimeter Create(double? val)
        {
            if (val == null) return Null;
            return new Centimeter(val.Value);
        }

        public Centimeter(double val)
        {
            _Val = val;
        }

        #region properties

        /// <summary>
        /// Gets the value in centimeters.
        /// </summary>
        public double Value
        {
            get
            {
                return _Val;
            }
        }
        #endregion
        /// <summary>
        /// One centimetre is 10 mm, so 2.5 cm gives 25 mm; the static overload applies the same
        /// factor to a raw double.
        /// </summary>
        public Millimeter ToMillimeter()
        {
            return new Millimeter(_Val * 10);
        }
        
        public static Millimeter ToMillimeter(double Value)
        {
            return new Millimeter(Value * 10);
        }
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #region operators

        /// <summary>
        /// The arithmetic operators read the operands' fields directly, so a null operand throws
        /// NullReferenceException.
        /// </summary>
        public static Centimeter operator +(Centimeter first, Centimeter second)
        {
            return new Centimeter(first._Val + second._Val);
        }

        public static Centimeter operator -(Centimeter first, Centimeter second)
        {
            return new Centimeter(first._Val - second._Val);
        }

        public static Centimeter operator *(Centimeter centimeter, double factor)
        {
            return new Centimeter(centimeter._Val * factor);
        }

        public static Centimeter operator /(Centimeter centimeter, double factor)
        {
            return new Centimeter(centimeter._Val / factor);
        }

        /// <summary>
        /// A length times a length is an area: 3 cm by 4 cm gives 12 cm².
        /// </summary>
        public static Centimeter2 operator *(Centimeter first, Centimeter second)
        {
            return new Centimeter2(first._Val * second._Val);
        }

        /// <summary>
        /// Both comparisons return false when either side is null, and there is no &gt;= or &lt;=,
        /// so a null compares neither greater nor smaller than anything.
        /// </summary>
        public static bool operator >(Centimeter first, Centimeter second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value > second.Value;
        }

        public static bool operator <(Centimeter first, Centimeter second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value < second.Value;
        }

        public static Centimeter operator -(Centimeter other)
        {
            return new Centimeter(-other._Val);
        }

        /// <summary>
        /// Values must match exactly as doubles, so 0.1 cm + 0.2 cm does not equal 0.3 cm.
        /// GetHashCode uses the same double, so equal lengths hash alike.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            Centimeter otherMm = other as Centimeter;
            if (otherMm == null) return false;

            return this.Value == otherMm.Value;
        }

        /// <summary>
        /// Two null references are equal; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Centimeter first, Centimeter second)
        {
            if (first is null)
            {
                return second is null;
            }
            return first.Equals(second);
        }

        public static bool operator !=(Centimeter first, Centimeter second)
        {
            if (first is null)
            {
                return !(second is null);
            }
            return !first.Equals(second);
        }
        #endregion

        public override string ToString()
        {
            return string.Format("{0} cm", Value);
        }
    }
}
