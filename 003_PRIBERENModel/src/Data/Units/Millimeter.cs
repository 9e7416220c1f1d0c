/*
 * Represents an immutable length in millimetres with conversions to Centimeter and Inch,
 * arithmetic, and two kinds of equality: exact Equals and == versus tolerance-based AreEqual and
 * Compare. MillimeterComparer and RadianComparer wrap the tolerant versions for sorting and hashed
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Data.Units
{
  [DataContract(Namespace = "")]
  public class Millimeter : IComparable<Millimeter>
  {
    #region static fields
    /// <summary>
    /// Default tolerance for the two-argument AreEqual. CompareTo uses zero tolerance instead.
    /// </summary>
    private const double _Epsilon = 0.00001;
    #endregion static fields

    [DataMember]
    private readonly double _Val;

    /// <summary>
    /// Despite the name, this holds 0, not a null reference; Create(null) returns it.
    /// </summary>
    public static readonly Millimeter Null = new Millimeter(0);
    public static readonly Millimeter Max = new Millimeter(double.MaxValue);
    // Not a Number
    public static readonly Millimeter Different = new Millimeter(Double.NaN);
    public static readonly Millimeter Invalid = new Millimeter(-1);
    #region constructor
    public Millimeter(double val) { _Val = val; }

    public static Millimeter Create(double? val)
    {
      return val.HasValue ? new Millimeter(val.Value) : Null;
    }
    #endregion constructor

    #region public properties
    public double Value { get { return _Val; } }
    /// <summary>
    /// Invariant culture, up to seven decimals, no trailing zeros. Example: 12.5 gives "12.5" and
    /// 1/3 gives "0.3333333".
    /// </summary>
    public string ValueS { get { return _Val.ToString("0.#######", CultureInfo.InvariantCulture); } }
    #endregion public properties

    /// <summary>
    /// Builds a format of "0." followed by one zero per digit, so the decimals are fixed. Example:
    /// precision 2 turns 12.5 into "12.50".
    /// </summary>
    public string ValueWithPrecision(uint precition)
    {
      string numberFormat = "0.";
      for (uint i = 0; i < precition; i++) { numberFormat += "0"; }
      return _Val.ToString(numberFormat, System.Globalization.CultureInfo.InvariantCulture);
    }

    public Centimeter ToCentimeter()
    {
      return new Centimeter(_Val / 10);
    }

    public static Centimeter ToCentimeter(double mm)
    {
      return new Centimeter(mm / 10);
    }

    public Inch ToInch()
    {
      // 25.4 mm per inch; example: 50.8 becomes 2.
      return new Inch(_Val / 25.4);
    }

    public Inch ToInch(int digits)
    {
      // Midpoints round away from zero, so 0.25 at one digit gives 0.3 rather than the default
      // banker's 0.2.
      return new Inch(Math.Round(_Val / 25.4, digits, MidpointRounding.AwayFromZero));
    }

    #region operators
    public static Millimeter operator -(Millimeter milimeter)
    {
      return new Millimeter(-milimeter.Value);
    }

    /// <summary>
    /// Addition and subtraction treat a null operand as 0: null + 5 mm gives 5 mm.
    /// </summary>
    public static Millimeter operator +(Millimeter first, Millimeter second)
    {
      return new Millimeter(
        (first == null ? 0 : first._Val) +
        (second == null ? 0 : second._Val));
    }

    public static Millimeter operator -(Millimeter first, Millimeter second)
    {
      return new Millimeter(
        (first == null ? 0 : first._Val) -
        (second == null ? 0 : second._Val));
    }

    /// <summary>
    /// Scaling by a factor maps a null length to null.
    /// </summary>
    public static Millimeter operator *(Millimeter milimeter, double factor)
    {
      return ((object)milimeter == null) ? null : new Millimeter(milimeter._Val * factor);
    }

    /// <summary>
    /// Multiplying two lengths gives an area in Millimeter2.
    /// </summary>
    public static Millimeter2 operator *(Millimeter first, Millimeter second)
    {
      return new Millimeter2(first._Val * second.Value);
    }

    public static Millimeter operator /(Millimeter milimeter, double factor)
    {
      return ((object)milimeter == null) ? null : new Millimeter(milimeter._Val / factor);
    }

    /// <summary>
    /// Comparisons return false if either side is null.
    /// </summary>
    public static bool operator >(Millimeter first, Millimeter second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value > second.Value);
    }

    public static bool operator >=(Millimeter first, Millimeter second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value >= second.Value);
    }

    public static bool operator <(Millimeter first, Millimeter second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value < second.Value);
    }

    public static bool operator <=(Millimeter first, Millimeter second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value <= second.Value);
    }

    /// <summary>
    /// Exact double equality with no tolerance; use AreEqual for tolerant checks.
    /// </summary>
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (other == this) return true;

      var otherEvenCasting = other as Millimeter;
      return ((object)otherEvenCasting != null) ? Value == otherEvenCasting.Value : false;
    }

    public override int GetHashCode()
    {
      return Value.GetHashCode();
    }

    public static bool operator ==(Millimeter first, Millimeter second)
    {
      return ((object)first == null) ? ((object)second == null) : first.Equals(second);
    }

    public static bool operator !=(Millimeter first, Millimeter second)
    {
      return ((object)first == null) ? ((object)second != null) : !first.Equals(second);
    }

    /// <summary>
    /// Uses _Epsilon: 10.000004 mm and 10 mm differ by about 0.000004, so they count as equal. Two
    /// nulls are equal; one null is not equal to a length.
    /// </summary>
    public static bool AreEqual(Millimeter first, Millimeter second)
    {
      return AreEqual(first, second, _Epsilon);
    }

    public static bool AreEqual(Millimeter first, Millimeter second, double tolerance)
    {
      if ((object)first == null)
        return ((object)second == null);
      if ((object)second == null)
        return false;
      return first.UnsignedDifference(second).Value <= tolerance;
    }
    #endregion operators

    public Millimeter UnsignedDifference(Millimeter other)
    {
      return new Millimeter(Math.Abs(_Val - other.Value));
    }

    public override string ToString()
    {
      return string.Format("{0} mm", Value);
    }

    /// <summary>
    /// Zero tolerance, so only exactly equal values compare as 0.
    /// </summary>
    public int CompareTo(Millimeter other)
    {
      return Compare(this, other, 0);
    }

    /// <summary>
    /// Checks the tolerance first, then ordering. With tolerance 0.01, 5.005 against 5 gives 0 and
    /// 5.02 gives 1. With NaN both tests are false, so the result is -1.
    /// </summary>
    public static int Compare(Millimeter x, Millimeter y, double tolerance)
    {
      if (x.UnsignedDifference(y).Value <= tolerance)
        return 0;
      else if (x > y)
        return 1;
      else
        return -1;
    }
  }

  /// <summary>
  /// Default tolerance 1E-6, tighter than _Epsilon.
  /// </summary>
  public class MillimeterComparer : IComparer<Millimeter>, IEqualityComparer<Millimeter>
  {
    public MillimeterComparer(double tolerance = 1E-6)
    {
      Tolerance = tolerance;
    }

    private double Tolerance { get; }

    public int Compare(Millimeter x, Millimeter y)
    {
      return Millimeter.Compare(x, y, Tolerance);
    }

    public bool Equals(Millimeter x, Millimeter y)
    {
      return Millimeter.AreEqual(x, y, Tolerance);
    }

    /// <summary>
    /// Values within tolerance must hash alike, which a hash derived from the value cannot ensure,
    /// so every value shares one hash and lookups fall back to Equals.
    /// </summary>
    public int GetHashCode(Millimeter obj)
    {
      return 1;
    }
  }

  /// <summary>
  /// Same scheme as MillimeterComparer, built on Radian.Compare and Radian.AreEqual.
  /// </summary>
  public class RadianComparer : IComparer<Radian>, IEqualityComparer<Radian>
  {
    public RadianComparer(double tolerance = 1E-6)
    {
      Tolerance = tolerance;
    }

    private double Tolerance { get; }

    public int Compare(Radian x, Radian y)
    {
      return Radian.Compare(x, y, Tolerance);
    }

    public bool Equals(Radian x, Radian y)
    {
      return Radian.AreEqual(x, y, Tolerance);
    }

    /// <summary>
    /// Constant for the same reason as in MillimeterComparer: tolerance-equal angles must land in
    /// one bucket.
    /// </summary>
    public int GetHashCode(Radian obj)
    {
      return 1;
    }
  }
}
