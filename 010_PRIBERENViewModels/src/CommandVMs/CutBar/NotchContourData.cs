/*
 * Holds, per latch chain, an active flag and one editable millimetre offset per contour edge.
 * Every offset reports its changes through a callback shared by all offsets of the contour.
 * Contour data is built either fresh with zero offsets or from stored work parameters.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;

namespace PRIBEREN.ViewModels.CommandVMs.CutBar
{
    public class NotchOffset : BaseVM
    {
        /// <summary>
        /// Runs after Value changes and before the property change notification. All offsets of one
        /// NotchContourData get the same callback.
        /// </summary>
        Action _UpdateMainOffset;


        private Millimeter _Value;
        public Millimeter Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    _UpdateMainOffset?.Invoke();
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public NotchOffset(Millimeter value, Action updateMainOffset)
        {
            // Value is assigned before _UpdateMainOffset is stored, so the callback is still null
            // here and does not fire for the initial value.
            Value = value;
            _UpdateMainOffset = updateMainOffset;
        }
    }

    public class NotchContourData
    {
        public BarPartDefinitionOccurenceID LatchChainId { get; }
        internal bool Active { get; set; } = true;

        internal List<NotchOffset> OffsetPerEdge { get; } = new List<NotchOffset>();

        /// <summary>
        /// Fresh data is active and gets segmentCout zero offsets; a count of zero or less leaves
        /// the list empty.
        /// </summary>
        internal NotchContourData(BarPartDefinitionOccurenceID latchChainId, int segmentCout, Action updateMainOffset)
        {
            LatchChainId = latchChainId;
            this.Active = true;
            for (int i = 0; i < segmentCout; i++)
            {
                OffsetPerEdge.Add(new NotchOffset(new Millimeter(0d), updateMainOffset));
            }
        }

        internal NotchContourData(LNWorkParameters data, int segmentCout, Action updateMainOffset)
        {
            this.LatchChainId = data.LatchChainId;
            this.Active = data.IsActive;
            // Without stored offsets this falls back to segmentCout zero offsets. With stored
            // offsets, segmentCout is ignored and the list length follows EdgesOffsets, so it can
            // differ from the segment count passed in.
            if (data.EdgesOffsets == null)
            {
                for (int i = 0; i < segmentCout; i++)
                {
                    OffsetPerEdge.Add(new NotchOffset(new Millimeter(0d), updateMainOffset));
                }
            }
            else
            {
                foreach (var parameter in data.EdgesOffsets)
                {
                    OffsetPerEdge.Add(new NotchOffset(parameter, updateMainOffset));
                }
            }
        }

    }
}
