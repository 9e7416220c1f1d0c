using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Machinings
{
    /// <summary>
    /// Class that represents one notch contour parameters.
    /// </summary>
    public class NotchContourParams
    {
        /// <summary>
        /// This stays null when the constructor receives no geometry.
        /// </summary>
        protected MaterialRegion _Geometry;
        
        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive { get; }
        
        /// <summary>
        /// Gets the edges offsets for each contour.
        /// </summary>
        /// <value>The edges offsets.</value>
        public List<Millimeter> EdgesOffsets { get; }
        /// <summary>
        /// Gets the axis offset from center panel for notch chain.
        /// </summary>
        /// <value>The axis offset from center of the panel.</value>
        public Millimeter AxisGapNotch { get; }
        /// <summary>
        /// Gets the index of the corresponding contour.
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; }
        /// <summary>
        /// Gets the latch chain identifier we must copy parameters from it.
        /// </summary>
        /// <value>The latch chain identifier.</value>
        public BarPartDefinitionOccurenceID LatchChainId { get; }
        /// <summary>
        /// Gets contour geometry
        /// </summary>
        /// <value>Geometry.</value>
        public MaterialRegion Geometry
        {
            get { return _Geometry; }
        }   //End of get Geometry()

        /// <summary>
        /// Initializes a new instance of the <see cref="NotchContourParams"/> class.
        /// </summary>
        /// <param name="active">if set to <c>true</c> contour is active.</param>
        /// <param name="edgeOffsets">The edge offsets for each contour.</param>
        /// <param name="axisGapNotch">The axis offset from center panel for notch chain.</param>
        /// <param name="latchChainId">ID of the parent latch chain.</param>
        /// <param name="index">Index of the contour</param>
        /// <param name="geometry">Contour geometry</param>
        public NotchContourParams(bool active, List<Millimeter> edgeOffsets, Millimeter axisGapNotch, BarPartDefinitionOccurenceID latchChainId, int index, MaterialRegion geometry)
        {
            // The caller's list instance is kept rather than copied, so later changes to that list
            // show through EdgesOffsets.
            EdgesOffsets = edgeOffsets;
            IsActive = active;
            AxisGapNotch = axisGapNotch;
            LatchChainId = latchChainId;
            Index = index;

            // Without geometry, nothing is computed and EdgesOffsets stays exactly as passed,
            // including null.
            if (geometry != null)
            {
                if (EdgesOffsets == null)
                {
                    // With geometry but no offsets, the offsets become a single Millimeter.Null
                    // entry and the geometry is copied without any offset.
                    EdgesOffsets = new List<Millimeter>{Millimeter.Null};
                    _Geometry = geometry.Copy();
                }
                else
                {
                    // The offsets are converted to centimetre values, keeping their order, before
                    // they are applied.
                    var offsetsCm = new List<double>(EdgesOffsets.Select(o => o.ToCentimeter().Value));
                    _Geometry = OffsetCalculator.CalculateOffset(geometry, offsetsCm, false);
                }
            }
        }//End of NotchContourParams()
        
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

            var otherContourParams = other as NotchContourParams;
            if (otherContourParams != null)
            {
                // If exactly one list is null the instances are unequal. This also ensures
                // SequenceEqual below never receives a null list.
                if (EdgesOffsets == null ^ otherContourParams.EdgesOffsets == null)
                    return false;
                // Geometry and Index take no part in equality. Offsets are compared element by
                // element in order. An instance built with geometry and null offsets holds one
                // Millimeter.Null entry, so it never equals one built with null offsets and no
                // geometry.
                return IsActive == otherContourParams.IsActive
                        && LatchChainId == otherContourParams.LatchChainId
                        && AxisGapNotch == otherContourParams.AxisGapNotch
                        && ((EdgesOffsets == null && otherContourParams.EdgesOffsets == null) || EdgesOffsets.SequenceEqual(otherContourParams.EdgesOffsets));
            }

            return false;
        }//End of Equals()

        ///<inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = IsActive.GetHashCode();
                hash = (hash * 397) ^ EqualityComparer<BarPartDefinitionOccurenceID>.Default.GetHashCode(LatchChainId);
                hash = (hash * 397) ^ EqualityComparer<Millimeter>.Default.GetHashCode(AxisGapNotch);
                if (EdgesOffsets != null)
                {
                    foreach (var offset in EdgesOffsets)
                        hash = (hash * 397) ^ EqualityComparer<Millimeter>.Default.GetHashCode(offset);
                }
                return hash;
            }
        }//End of GetHashCode()

        /// <summary>
        /// Implements the == operator to compare two <see cref="NotchContourParams"/> items.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(NotchContourParams first, NotchContourParams second)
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
        /// Implements the != operator to compare two <see cref="NotchContourParams"/> items.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(NotchContourParams first, NotchContourParams second)
        {
            // This uses the same reference null test as operator ==, for the same reason.
            if ((object)first == null)
            {
                return ((object)second != null);
            }

            return !first.Equals(second);
        }//End of operator !=()
    }//End of NotchContourParams
}//End of PRIBEREN.Model.Machinings
