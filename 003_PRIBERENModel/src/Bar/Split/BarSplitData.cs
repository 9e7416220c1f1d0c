/*
 * An abstract base for one way of splitting a bar. It holds the source id, the offset from the bar
 * start and the invert flag, and declares the cut-class and byte-conversion members that each
 * split kind implements. The two Convert methods translate between the model's PanelSide and the
 * integers stored in the byte data.
 */
using System;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.Model.Bar.Split
{
	public abstract class BarSplitData : IBinaryDataObject<CutClassLib>
	{
		/// <summary>
		/// This enum is a separate stored copy of PanelSide. Its default numbering fixes the stored
		/// values at None=0, Outside=1, Inside=2 and Both=3, whatever numbers PanelSide itself
		/// uses.
		/// </summary>
		protected enum PanelSideData
		{
			None,
			Outside,
			Inside,
			Both
		}

		public abstract String TypeId { get; }

		public abstract Int32 DataCount { get; }

		public abstract CutClassList GetCutClasses();

		public abstract void Remove(CutClassData cutClass);

		public abstract Byte[] ToBytes();

		public abstract void InitFrom(Byte[] bytes, CutClassLib cutClassLib);

		protected BarSplitData()
		{

		}

		protected BarSplitData(BarSplitSourceID sourceId, Millimeter offsetFromStart, Boolean invertOffsets)
		{
			SourceId = sourceId;
			OffsetFromStart = offsetFromStart;
			InvertOffsets = invertOffsets;
		}

		public Millimeter OffsetFromStart { get; set; }

		public Boolean InvertOffsets { get; set; }

		/// <summary>
		/// Only subclasses can change the id, for example when InitFrom reads it from bytes.
		/// </summary>
		public BarSplitSourceID SourceId { get; protected set; }

		protected static PanelSideData Convert(PanelSide value)
		{
			switch (value) {
				case PanelSide.None: return PanelSideData.None;
				case PanelSide.Outside: return PanelSideData.Outside;
				case PanelSide.Inside: return PanelSideData.Inside;
				case PanelSide.Both: return PanelSideData.Both;
				default: throw new NotImplementedException($"no mapping for {nameof(PanelSide)}.{value}");
			}
		}

		protected static PanelSide Convert(PanelSideData value)
		{
			switch (value) {
				case PanelSideData.None: return PanelSide.None;
				case PanelSideData.Outside: return PanelSide.Outside;
				case PanelSideData.Inside: return PanelSide.Inside;
				case PanelSideData.Both: return PanelSide.Both;
				// A stored integer outside 0 to 3, cast to PanelSideData by a reader, reaches this
				// line and stops the read with an exception.
				default: throw new NotImplementedException($"no mapping for {nameof(PanelSideData)}.{value}");
			}
		}
	}
}
