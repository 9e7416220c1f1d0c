/*
 * Immutable area in square millimetres wrapping one double, with culture-independent string forms,
 * conversions to cm² and m², arithmetic and exact equality. Addition and subtraction treat a null
 * operand as zero, scaling passes null through, and dividing by a Millimeter length returns a
 * length.
 */
using System;
using System.Globalization;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Area in square millimeter.
    /// </summary>
    public class Millimeter2
    {
        private const double _Epsilon = 0.00001;

        /// <summary>
        /// A zero area, not a null reference; Create returns it for a null input.
        /// </summary>
        public static readonly Millimeter2 Null = new Millimeter2(0);

        private readonly double _Val;

        public Millimeter2(double val)
        {
            _Val = val;
        }
        public static Millimeter2 Create(double? val)
        {
            if (val == null) return Null;
            return new Millimeter2(val.Value);
        }
        #region properties

        /// <summary>
        /// Gets the value in square millimeters.
        /// </summary>
        public double Value
        {
            get
            {
                return _Val;
            }
        }

        /// <summary>
        /// Gives up to seven decimals, drops trailing zeros and uses the invariant culture: 12.5
        /// gives "12.5" and 1/3 gives "0.3333333".
        /// </summary>
        public string ValueS
        {
            get
            {
                return _Val.ToString("0.#######", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Builds "0." followed by one zero per requested digit, so precision 3 gives the format
        /// "0.000" and 2.5 prints as "2.500". The decimal separator is always a dot.
        /// </summary>
        public string ValueWithPrecision(uint precition)
        {
            string formatString = "0.";
            for (int count = 0; count < precition; count++)
            {
                formatString += "0";
            }

            return _Val.ToString(formatString, CultureInfo.InvariantCulture);
        }
        #endregion
        /// <summary>
        /// There are 100 mm² per cm² and 1,000,000 mm² per m², so 250 mm² gives 2.5 cm² and 0.00025
        /// m².
        /// </summary>
        public Centimeter2 ToCentimeter2()
        {
            return new Centimeter2(_Val / 100);
        }

        public Meter2 ToMeter2()
        {
            return new Meter2(_Val / 1000000);
        }

        #region operators

        /// <summary>
        /// Negation reads Value, so a null operand throws NullReferenceException.
        /// </summary>
        public static Millimeter2 operator -(Millimeter2 milimeter)
        {
            return new Millimeter2(-milimeter.Value);
        }

        /// <summary>
        /// A null side counts as zero, so null + 5 mm² gives a new 5 mm² and null - null gives 0
        /// mm².
        /// </summary>
        public static Millimeter2 operator +(Millimeter2 first, Millimeter2 second)
        {
            return new Millimeter2((first == null ? 0 : first._Val) + (second == null ? 0 : second._Val));
        }

        public static Millimeter2 operator -(Millimeter2 first, Millimeter2 second)
        {
            return new Millimeter2((first == null ? 0 : first._Val) - (second == null ? 0 : second._Val));
        }

        /// <summary>
        /// Scaling a null area returns null rather than throwing.
        /// </summary>
        public static Millimeter2 operator *(Millimeter2 milimeter, double factor)
        {
            if (milimeter == null) return null;
            return new Millimeter2(milimeter._Val * factor);
        }

        public static Millimeter2 operator /(Millimeter2 milimeter, double factor)
        {
            if (milimeter == null) return null;
            return new Millimeter2(milimeter._Val / factor);
        }

        /// <summary>
        /// Area over length gives a length, so 200 mm² / 20 mm is 10 mm; a null on either side
        /// throws NullReferenceException.
        /// </summary>
        public static Millimeter operator /(Millimeter2 first, Millimeter second)
        {
            return new Millimeter(first._Val / second.Value);
        }

        /// <summary>
        /// All four comparisons return false when either side is null.
        /// </summary>
        public static bool operator >(Millimeter2 first, Millimeter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value > second.Value;
        }

        public static bool operator >=(Millimeter2 first, Millimeter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value >= second.Value;
        }

        public static bool operator <(Millimeter2 first, Millimeter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value < second.Value;
        }

        public static bool operator <=(Millimeter2 first, Millimeter2 second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value <= second.Value;
        }

        /// <summary>
        /// Compares the doubles exactly after a reference check; GetHashCode hashes the same
        /// double, so equal areas hash alike.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            Millimeter2 otherMm = other as Millimeter2;
            if (otherMm == null) return false;

            return this.Value == otherMm.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Two null references are equal; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Millimeter2 first, Millimeter2 second)
        {
            if (first is null)
            {
                return second is null;
            }
            return first.Equals(second);
        }

        public static bool operator !=(Millimeter2 first, Millimeter2 second)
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
            return string.Format("{0} mm²", Value);
        }
    }
}
