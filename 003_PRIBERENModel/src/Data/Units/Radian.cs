/*
 * Represents an immutable angle in radians with arithmetic, exact equality, tolerance-based
 * Compare and AreEqual, conversion to Degree and an implicit conversion from double. Unlike Degree
 * it has no DataContract attributes.
 */
using System;

namespace PRIBEREN.Model.Data.Units
{
  public class Radian : IComparable<Radian>
  {
    private readonly double _Val;

    public Radian(double val)
    {
      _Val = val;
    }

    public double Value { get { return _Val; } }

    /// <summary>
    /// Undefined and R0 both hold 0, so == treats them as equal.
    /// </summary>
    public static readonly Radian Undefined = new Radian(0.0);
    public static readonly Radian R0 = new Radian(0.0);
    public static readonly Radian RPi_div2 = new Radian(0.5 * Math.PI);
    public static readonly Radian RPi = new Radian(Math.PI);
    public static readonly Radian RPi2 = new Radian(2.0 * Math.PI);
    /// <summary>
    /// Plain double constants for π/2 and 3π/2, usable where a compile-time constant is needed.
    /// </summary>
    public const double K_PIby2 = 0.5 * Math.PI;
    public const double K_3PIby2 = 1.5 * Math.PI;

    public Degree ToDegree()
    {
      // Example: π becomes 180.
      return new Degree(_Val / Math.PI * 180.0);
    }

    #region operators
    /// <summary>
    /// Lets a double stand wherever a Radian is expected, e.g. passing 1.5 directly or writing r ==
    /// 0.0.
    /// </summary>
    public static implicit operator Radian(double value) => new Radian(value);

    public static Radian operator -(Radian other)
    {
      return new Radian(-other.Value);
    }

    public static Radian operator +(Radian first, Radian second)
    {
      return new Radian(first._Val + second._Val);
    }

    public static Radian operator -(Radian first, Radian second)
    {
      return new Radian(first._Val - second._Val);
    }

    public static Radian operator *(Radian other, double factor)
    {
      return new Radian(other._Val * factor);
    }

    public static Radian operator /(Radian other, double factor)
    {
      return new Radian(other._Val / factor);
    }

    /// <summary>
    /// Only &gt; and &lt; are defined; both return false for a null or NaN operand.
    /// </summary>
    public static bool operator >(Radian first, Radian second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value > second.Value);
    }

    public static bool operator <(Radian first, Radian second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value < second.Value);
    }

    /// <summary>
    /// Exact double equality; Compare and AreEqual take a tolerance.
    /// </summary>
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (other == this) return true;

      var otherEvenCasting = other as Radian;
      return ((object)otherEvenCasting != null) ? Value == otherEvenCasting.Value : false;
    }

    public override int GetHashCode()
    {
      return this.Value.GetHashCode();
    }

    public static bool operator ==(Radian first, Radian second)
    {
      return ((object)first == null) ? ((object)second == null) : first.Equals(second);
    }

    public static bool operator !=(Radian first, Radian second)
    {
      return ((object)first == null) ? ((object)second != null) : !first.Equals(second);
    }

    #endregion operators

    public override string ToString()
    {
      return string.Format("{0} rad", Value);
    }

    /// <summary>
    /// Zero tolerance, so only exactly equal values compare as 0.
    /// </summary>
    public int CompareTo(Radian other)
    {
      return Compare(this, other, 0);
    }

    /// <summary>
    /// Within tolerance gives 0, otherwise the sign of the ordering; a NaN value gives -1 because
    /// both tests fail.
    /// </summary>
    public static int Compare(Radian x, Radian y, double tolerance)
    {
      if (Math.Abs(x.Value - y.Value) <= tolerance)
        return 0;
      else if (x > y)
        return 1;
      else
        return -1;
    }

    /// <summary>
    /// Two nulls are equal, a single null is not, and otherwise the absolute difference must not
    /// exceed tolerance.
    /// </summary>
    public static bool AreEqual(Radian first, Radian second, double tolerance)
    {
      if ((object)first == null)
        return ((object)second == null);
      if ((object)second == null)
        return false;
      return Math.Abs(first.Value - second.Value) <= tolerance;
    }
  }
}
