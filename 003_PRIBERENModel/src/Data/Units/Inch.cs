/*
 * Immutable length in inches wrapping one double, converting to millimetres at 25.4 mm per inch
 * and offering arithmetic, all four comparisons and exact value equality. Unlike the metric
 * classes it has no Create factory, so nothing maps null to the zero Null instance.
 */
using System;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Length in inch.
    /// </summary>
    public class Inch
    {
        /// <summary>
        /// A zero length, not a null reference.
        /// </summary>
        public static readonly Inch Null = new Inch(0);

        private readonly double _Val;

        public Inch(double val)
        {
            _Val = val;
        }

        #region properties

        /// <summary>
        /// Gets the value in inches.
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
        /// Appends "in" with no space and formats with the current culture, unlike ToString, which
        /// gives the value followed by " inch".
        /// </summary>
        public string FormattedValue()
        {
            return Value.ToString() + "in";
        }

        public Millimeter ToMillimeter()
        {
            return new Millimeter(_Val * 25.4);
        }

        /// <summary>
        /// Rounds the millimetre result to the given number of decimals, with midpoints away from
        /// zero. For example, 0.0625 in is 1.5875 mm, which becomes 1.59 with 2 digits.
        /// </summary>
        public Millimeter ToMillimeter(int digits)
        {
            return new Millimeter(Math.Round(_Val * 25.4, digits, MidpointRounding.AwayFromZero));
        }
        /// <summary>
        /// Static form for a raw double, without rounding: 2 in gives 50.8 mm.
        /// </summary>
        public static Millimeter ToMillimeter(double Value)
        {
            return new Millimeter(Value * 25.4);
        }
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #region operators

        /// <summary>
        /// Arithmetic reads fields directly, so a null operand throws NullReferenceException; the
        /// factor operators scale by a plain double.
        /// </summary>
        public static Inch operator +(Inch first, Inch second)
        {
            return new Inch(first._Val + second._Val);
        }

        public static Inch operator -(Inch first, Inch second)
        {
            return new Inch(first._Val - second._Val);
        }

        public static Inch operator *(Inch centimeter, double factor)
        {
            return new Inch(centimeter._Val * factor);
        }

        public static Inch operator /(Inch centimeter, double factor)
        {
            return new Inch(centimeter._Val / factor);
        }

        /// <summary>
        /// All four comparisons return false when either side is null. So two nulls are neither
        /// &gt;= nor &lt;= each other, although == treats them as equal.
        /// </summary>
        public static bool operator >(Inch first, Inch second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value > second.Value;
        }
        public static bool operator >=(Inch first, Inch second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value >= second.Value;
        }

        public static bool operator <(Inch first, Inch second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value < second.Value;
        }

        public static bool operator <=(Inch first, Inch second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value <= second.Value;
        }

        public static Inch operator -(Inch other)
        {
            return new Inch(-other._Val);
        }

        /// <summary>
        /// Equality compares the doubles exactly, and GetHashCode hashes the same double, so equal
        /// lengths hash alike.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            Inch otherMm = other as Inch;
            if (otherMm == null) return false;

            return this.Value == otherMm.Value;
        }

        public static bool operator ==(Inch first, Inch second)
        {
            if (first is null)
            {
                return second is null;
            }
            return first.Equals(second);
        }

        public static bool operator !=(Inch first, Inch second)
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
            return string.Format("{0} inch", Value);
        }
    }
}
