/*
 * Immutable area in square centimetres wrapping one double, with conversions to mm² and m²,
 * arithmetic returning new instances, and exact value equality. Dividing an area by a Centimeter
 * length gives back a length.
 */
using System;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Area in square centimeter.
    /// </summary>
    public class Centimeter2
    {
        /// <summary>
        /// Null is a shared zero area, not a null reference; Create returns it for a null input.
        /// </summary>
        public static readonly Centimeter2 Null = new Centimeter2(0);

        private readonly double _Val;
        public static Centimeter2 Create(double? val)
        {
            if (val == null) return Null;
            return new Centimeter2(val.Value);
        }

        public Centimeter2(double val)
        {
            _Val = val;
        }

        #region properties

        /// <summary>
        /// Gets the value in square centimeters.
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
        /// One cm² is 100 mm², so 2.5 cm² gives 250 mm².
        /// </summary>
        public Millimeter2 ToMillimeter2()
        {
            return new Millimeter2(_Val * 100);
        }

        /// <summary>
        /// One m² is 10,000 cm², so 25,000 cm² gives 2.5 m².
        /// </summary>
        public Meter2 ToMeter2()
        {
            return new Meter2(_Val / 10000);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #region operators

        /// <summary>
        /// Operands are read directly, so a null operand throws NullReferenceException.
        /// </summary>
        public static Centimeter2 operator +(Centimeter2 first, Centimeter2 second)
        {
            return new Centimeter2(first._Val + second._Val);
        }

        public static Centimeter2 operator -(Centimeter2 first, Centimeter2 second)
        {
            return new Centimeter2(first._Val - second._Val);
        }

        public static Centimeter2 operator *(Centimeter2 centimeter, double factor)
        {
            return new Centimeter2(centimeter._Val * factor);
        }

        public static Centimeter2 operator /(Centimeter2 centimeter, double factor)
        {
            return new Centimeter2(centimeter._Val / factor);
        }

        /// <summary>
        /// Area over length gives a length, so 12 cm² / 4 cm gives 3 cm. A zero length gives
        /// infinity or NaN rather than an exception, as double division does.
        /// </summary>
        public static Centimeter operator /(Centimeter2 first, Centimeter second)
        {
            return new Centimeter(first._Val / second.Value);
        }

        /// <summary>
        /// Both comparisons return false if either side is null; no &gt;= or &lt;= exists.
        /// </summary>
        public static bool operator >(Centimeter2 first, Centimeter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value > second.Value;
        }

        public static bool operator <(Centimeter2 first, Centimeter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value < second.Value;
        }

        public static Centimeter2 operator -(Centimeter2 other)
        {
            return new Centimeter2(-other._Val);
        }

        /// <summary>
        /// Two areas are equal only for identical double values. GetHashCode is based on the same
        /// double, so equal areas land in the same hash bucket.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            Centimeter2 otherMm = other as Centimeter2;
            if (otherMm == null) return false;

            return this.Value == otherMm.Value;
        }

        /// <summary>
        /// Two null references count as equal; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Centimeter2 first, Centimeter2 second)
        {
            if (first is null)
            {
                return second is null;
            }
            return first.Equals(second);
        }

        public static bool operator !=(Centimeter2 first, Centimeter2 second)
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
            return string.Format("{0} cm²", Value);
        }
    }
}
