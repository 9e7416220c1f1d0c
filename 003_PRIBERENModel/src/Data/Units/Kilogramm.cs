/*
 * Immutable mass in kilograms wrapping one double, with sentinel instances, arithmetic,
 * comparisons and exact equality. Addition and subtraction treat a null operand as 0 kg, scaling a
 * null returns null, and negating a null throws.
 */
using System;

namespace PRIBEREN.Model.Data.Units
{
    /// <summary>
    /// Mass in kilogramm.
    /// </summary>
    public class Kilogramm
    {
        private const double _Epsilon = 0.00001;

        [System.Runtime.Serialization.DataMemberAttribute()]
        readonly double _Val;

        public Kilogramm(double val)
        {
            _Val = val;
        }

        #region properties


        /// <summary>
        /// Sentinels: Null is 0 kg, Max is double.MaxValue, Different is NaN and Invalid is -1 kg.
        /// They are ordinary instances, so every comparison involving Different is false, as with
        /// any NaN.
        /// </summary>
        public static readonly Kilogramm Null = new Kilogramm(0);
        public static readonly Kilogramm Max = new Kilogramm(double.MaxValue);
        public static readonly Kilogramm Different = new Kilogramm(double.NaN);
        public static readonly Kilogramm Invalid = new Kilogramm(-1);

        /// <summary>
        /// Gets the value in kilogramm.
        /// </summary>
        public double Value
        {
            get
            {
                return _Val;
            }
        }
        #endregion

        #region operators

        public static Kilogramm operator -(Kilogramm kg)
        {
            return new Kilogramm(-kg.Value);
        }

        /// <summary>
        /// A null side counts as 0 kg, so null + 3 kg gives a new 3 kg instance and null - null
        /// gives 0 kg.
        /// </summary>
        public static Kilogramm operator +(Kilogramm first, Kilogramm second)
        {
            return new Kilogramm((first == null ? 0 : first._Val) + (second == null ? 0 : second._Val));
        }

        public static Kilogramm operator -(Kilogramm first, Kilogramm second)
        {
            return new Kilogramm((first == null ? 0 : first._Val) - (second == null ? 0 : second._Val));
        }

        /// <summary>
        /// Scaling passes a null mass through as null instead of throwing.
        /// </summary>
        public static Kilogramm operator *(Kilogramm kg, double factor)
        {
            if (kg == null) return null;
            return new Kilogramm(kg._Val * factor);
        }

        public static Kilogramm operator /(Kilogramm kg, double factor)
        {
            if (kg == null) return null;
            return new Kilogramm(kg._Val / factor);
        }

        /// <summary>
        /// All four comparisons return false when either side is null or holds NaN.
        /// </summary>
        public static bool operator >(Kilogramm first, Kilogramm second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value > second.Value;
        }
        public static bool operator >=(Kilogramm first, Kilogramm second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value >= second.Value;
        }

        public static bool operator <(Kilogramm first, Kilogramm second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value < second.Value;
        }

        public static bool operator <=(Kilogramm first, Kilogramm second)
        {
            if (first == null) return false;
            if (second == null) return false;
            return first.Value <= second.Value;
        }

        /// <summary>
        /// Reference identity is checked first, so Different equals itself. A newly built NaN mass
        /// never equals Different, because NaN == NaN is false.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            Kilogramm otherKg = other as Kilogramm;
            if (otherKg == null) return false;

            return this.Value == otherKg.Value;
        }

        /// <summary>
        /// Hashes the double, consistent with Equals for ordinary values.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Two nulls are equal; a null and an instance are not.
        /// </summary>
        public static bool operator ==(Kilogramm first, Kilogramm second)
        {
            if (first is null)
            {
                return second is null;
            }
            return first.Equals(second);
        }

        public static bool operator !=(Kilogramm first, Kilogramm second)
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
            return string.Format("{0} kg", Value);
        }
    }
}
