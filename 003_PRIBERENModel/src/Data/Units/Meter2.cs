/*
 * Immutable area in square metres wrapping one double, with conversion to mm², arithmetic
 * returning new instances, greater and less comparisons, and exact value equality.
 */
using System;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Area in square Meter.
    /// </summary>
    public class Meter2
    {
        /// <summary>
        /// Null is a zero area, not a null reference. Create returns it for a null input, so
        /// Create(null) == Create(0) holds by value.
        /// </summary>
        public static readonly Meter2 Null = new Meter2(0);

        private readonly double _Val;
        public static Meter2 Create(double? val)
        {
            if (val == null) return Null;
            return new Meter2(val.Value);
        }

        public Meter2(double val)
        {
            _Val = val;
        }

        #region properties

        /// <summary>
        /// Gets the value in square meters.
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
        /// One m² is 1,000,000 mm², so 0.25 m² gives 250,000 mm².
        /// </summary>
        public Millimeter2 ToMillimeter2()
        {
            return new Millimeter2(_Val * 1000 * 1000);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #region operators

        /// <summary>
        /// Operands are read directly, so a null operand throws NullReferenceException.
        /// </summary>
        public static Meter2 operator +(Meter2 first, Meter2 second)
        {
            return new Meter2(first._Val + second._Val);
        }

        public static Meter2 operator -(Meter2 first, Meter2 second)
        {
            return new Meter2(first._Val - second._Val);
        }

        /// <summary>
        /// Scales by a plain double; dividing by 0 yields infinity or NaN, not an exception.
        /// </summary>
        public static Meter2 operator *(Meter2 centimeter, double factor)
        {
            return new Meter2(centimeter._Val * factor);
        }

        public static Meter2 operator /(Meter2 centimeter, double factor)
        {
            return new Meter2(centimeter._Val / factor);
        }

        /// <summary>
        /// Returns false when either side is null; there is no &gt;= or &lt;=.
        /// </summary>
        public static bool operator >(Meter2 first, Meter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value > second.Value;
        }

        public static bool operator <(Meter2 first, Meter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value < second.Value;
        }

        public static Meter2 operator -(Meter2 other)
        {
            return new Meter2(-other._Val);
        }

        /// <summary>
        /// Compares the doubles exactly after a reference check, and GetHashCode uses the same
        /// double.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            Meter2 otherMm = other as Meter2;
            if (otherMm == null) return false;

            return this.Value == otherMm.Value;
        }

        /// <summary>
        /// Two null references are equal; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Meter2 first, Meter2 second)
        {
            if (first is null)
            {
                return second is null;
            }
            return first.Equals(second);
        }

        public static bool operator !=(Meter2 first, Meter2 second)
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
            return string.Format("{0} m²", Value);
        }
    }
}
