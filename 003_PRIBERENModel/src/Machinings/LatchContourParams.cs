using PRIBEREN.Model.Data.Units;
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.Machinings
{
    /// <summary>
    /// Class that represents one latch contour parameters.
    /// </summary>
    public class LatchContourParams
    {
        /// <summary>
        /// Gets the axis offset from center panel for latch chain.
        /// </summary>
        /// <value>The axis offset from center of the panel.</value>
        public Millimeter AxisGapLatch { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LatchContourParams"/> class.
        /// </summary>
        /// <param name="active">if set to <c>true</c> contour is active.</param>
        /// <param name="axisGapLatch">The axis offset from center panel for latch chain.</param>
        public LatchContourParams(bool active, Millimeter axisGapLatch)
        {
            AxisGapLatch = axisGapLatch;
            IsActive = active;
        }//End of LatchContourParams()

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            // other is typed object, so this compares references and does not call the overloaded
            // operator.
            if (other == this) return true;

            // Only AxisGapLatch and IsActive take part in equality. Instances of a derived type
            // also pass this cast.
            var otherContourParams = other as LatchContourParams;
            return otherContourParams != null
                && (AxisGapLatch == otherContourParams.AxisGapLatch
                && IsActive == otherContourParams.IsActive);
        }//End of Equals()

        ///<inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                return (IsActive.GetHashCode() * 397) ^ EqualityComparer<Millimeter>.Default.GetHashCode(AxisGapLatch);
            }
        }//End of GetHashCode()

        /// <summary>
        /// Implements the == operator to compare two <see cref="LatchContourParams"/> items.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(LatchContourParams first, LatchContourParams second)
        {
            // Casting to object forces a reference null test. Using the overloaded == here would
            // call this operator again without end.
            if ((object)first == null)
            {
                return ((object)second == null);
            }

            // At this point first is not null, and Equals returns false for a null second.
            return first.Equals(second);
        }//End of operator ==()

        /// <summary>
        /// Implements the != operator to compare two <see cref="LatchContourParams"/> items.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(LatchContourParams first, LatchContourParams second)
        {
            // This uses the same reference null test as operator ==, for the same reason.
            if ((object)first == null)
            {
                return ((object)second != null);
            }

            return !first.Equals(second);
        }//End of operator !=()
    }//End of LatchContourParams
}//End of PRIBEREN.Model.Machinings
