using System;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using System.Collections.Generic;

namespace PRIBEREN.Model.Machinings
{
    /// <summary>
    /// Parameters related to LN machining on a panel.
    /// </summary>
    public class LNWorkParameters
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
        /// Gets the edges offsets.
        /// </summary>
        /// <value>The edges offsets.</value>
        public List<Millimeter> EdgesOffsets { get; }
        /// <summary>
        /// Gets the axis offset from center panel for notch chain.
        /// </summary>
        /// <value>The axis offset from center of the panel.</value>
        public Millimeter AxisGapNotch { get; }
        /// <summary>
        /// precise which chain definition must be taken into account
        /// when calculating latch machining
        /// </summary>
        /// <value>Chain definition id</value>
        public BarPartDefinitionOccurenceID LatchChainId { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LNWorkParameters"/> class.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        /// <param name="edgeOffsets">The edge offsets from the side of panel where cut is performed</param>
        /// <param name="axisGapLatch">The axis offset from center panel for latch chain.</param>
        /// <param name="axisGapNotch">The axis offset from center panel for notch chain.</param>
        /// <param name="latchChainId">ID of latch chain.</param>
        public LNWorkParameters(bool active, List<Millimeter> edgeOffsets, Millimeter axisGapLatch, Millimeter axisGapNotch, BarPartDefinitionOccurenceID latchChainId)
        {
            AxisGapLatch = axisGapLatch;
            // The caller's list instance is kept rather than copied, so later changes to that list
            // show through EdgesOffsets.
            EdgesOffsets = edgeOffsets;
            IsActive = active;
            // LatchChainId is the only property with a setter after construction, and it takes
            // part in Equals. Setting it can therefore change whether two instances compare equal.
            LatchChainId = latchChainId;
            AxisGapNotch = axisGapNotch;
        }//End of LNWorkParameters()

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

            var otherWorkParameters = other as LNWorkParameters;
            if (otherWorkParameters != null)
            {
                // If exactly one list is null the instances are unequal. This also ensures
                // SequenceEqual below never receives a null list.
                if (EdgesOffsets == null ^ otherWorkParameters.EdgesOffsets == null)
                    return false;
                // All five properties take part in equality. Offsets are compared element by
                // element in order, and two null lists count as equal.
                return AxisGapLatch == otherWorkParameters.AxisGapLatch
                    && IsActive == otherWorkParameters.IsActive
                    && LatchChainId == otherWorkParameters.LatchChainId
                    && AxisGapNotch == otherWorkParameters.AxisGapNotch
                    && ((EdgesOffsets == null && otherWorkParameters.EdgesOffsets == null) || EdgesOffsets.SequenceEqual(otherWorkParameters.EdgesOffsets));
            }

            return false;
        }//End of Equals()

        ///<inheritdoc />
        public override int GetHashCode()
        {
            return (IsActive ? 1 : 0) ^ ((EdgesOffsets == null ? 0 : EdgesOffsets.Count) << 1);
        }//End of GetHashCode()

        /// <summary>
        /// Implements the == operator to compare two <see cref="LNWorkParameters"/> items.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(LNWorkParameters first, LNWorkParameters second)
        {
            // Casting to object forces a reference null test. Using the overloaded == here would
            // call this operator again without end.
            if ((object)first == null)
            {
                return ((object)second == null);
            }

            return first.Equals(second);
        }//End of operator ==()

        /// <summary>
        /// Implements the != operator to compare two <see cref="LNWorkParameters"/> items.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(LNWorkParameters first, LNWorkParameters second)
        {
            // This uses the same reference null test as operator ==, for the same reason.
            if ((object)first == null)
            {
                return ((object)second != null);
            }

            return !first.Equals(second);
        }//End of operator !=()
    }//End of LNWorkParameters
}//End of PRIBEREN.Model.Machinings
