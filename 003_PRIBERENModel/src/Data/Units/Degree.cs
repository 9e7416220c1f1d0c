/*
 * Represents an immutable angle in degrees, serialized as one double, with arithmetic,
 * null-tolerant comparisons, exact value equality and conversion to Radian. Two named values share
 * zero, and Different uses NaN.
 */
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Data.Units
{
  [DataContract(Namespace = "")]
  public class Degree
  {
    [DataMember]
    private readonly double _Val;

    public Degree(double val)
    {
      _Val = val;
    }

    public double Value { get { return _Val; } }

    /// <summary>
    /// Undefined and D0 both hold 0, so == treats them as equal.
    /// </summary>
    public static readonly Degree Undefined = new Degree(0);
    /// <summary>
    /// NaN never equals NaN, so a new Degree(double.NaN) is not == Different. Different equals
    /// itself only because Equals checks reference identity first.
    /// </summary>
    public static readonly Degree Different = new Degree(double.NaN);
    public static readonly Degree D0 = new Degree(0.0);
    public static readonly Degree D90 = new Degree(90);
    public static readonly Degree D180 = new Degree(180);
    public static readonly Degree D270 = new Degree(270);
    public static readonly Degree D360 = new Degree(360);

    public Radian ToRadian()
    {
      // Example: 90 becomes 90 / 180 * π = π/2.
      return new Radian(_Val / 180.0 * Math.PI);
    }
    #region operators
    public static Degree operator -(Degree other)
    {
      return new Degree(-other.Value);
    }

    public static Degree operator +(Degree first, Degree second)
    {
      return new Degree(first._Val + second._Val);
    }

    public static Degree operator -(Degree first, Degree second)
    {
      return new Degree(first._Val - second._Val);
    }

    public static Degree operator *(Degree other, double factor)
    {
      return new Degree(other._Val * factor);
    }

    public static Degree operator /(Degree other, double factor)
    {
      return new Degree(other._Val / factor);
    }

    /// <summary>
    /// Uses the C# remainder, which keeps the dividend's sign: -90 % 360 gives -90, not 270.
    /// </summary>
    public static Degree operator %(Degree other, double factor)
    {
      return new Degree(other._Val % factor);
    }

    /// <summary>
    /// All four comparisons return false when either side is null or NaN, so a false &gt; does not
    /// imply &lt;=.
    /// </summary>
    public static bool operator >(Degree first, Degree second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value > second.Value);
    }

    public static bool operator >=(Degree first, Degree second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value >= second.Value);
    }

    public static bool operator <(Degree first, Degree second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value < second.Value);
    }

    public static bool operator <=(Degree first, Degree second)
    {
      return ((object)first == null) ? false : (((object)second == null) ? false : first.Value <= second.Value);
    }

    /// <summary>
    /// Compares exact double values with no tolerance.
    /// </summary>
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (other == this) return true;

      var otherEvenCasting = other as Degree;
      return ((object)otherEvenCasting != null) ? Value == otherEvenCasting.Value : false;
    }

    /// <summary>
    /// Equal values give equal hashes, matching Equals.
    /// </summary>
    public override int GetHashCode()
    {
      return this.Value.GetHashCode();
    }

    /// <summary>
    /// The object casts keep the null tests from calling this operator again.
    /// </summary>
    public static bool operator ==(Degree first, Degree second)
    {
      return ((object)first == null) ? ((object)second == null) : first.Equals(second);
    }

    public static bool operator !=(Degree first, Degree second)
    {
      return ((object)first == null) ? ((object)second != null) : !first.Equals(second);
    }
    #endregion operators

    /// <summary>
    /// Formats with the current culture, so the decimal separator varies.
    /// </summary>
    public override string ToString()
    {
      return Value.ToString() + "°";
    }
  }
}
