/*
 * Splits and merges bar axes and bar part segments, and describes splits of a bar. MergeParts
 * joins a source segment into a target on the same bar: it extends the target's route, drops the
 * target's machinings at the joining end, moves the source's end and middle machinings to the
 * target, and removes the source from the bar. SplitAxis cuts an axis in two at a distance given
 * in millimetres. BarPartSplit is an immutable split description. BarAxisSplit stores cut
 * parameters per cut class and writes them to, and reads them from, a versioned binary layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Bar.Split
{
    public class BarPartSplit
    {
        public IBarPartSegment _WorkPart;

        /// <summary>
        /// If second does not meet first at first's start, the result runs from first.Start to
        /// second.End. Otherwise it runs from second.Start to first.End. The normal comes from
        /// second; the side normals and alignment come from first.
        /// </summary>
        public static Axis MergeAxes(Axis first, Axis second)
        {
            if (first.GetConnectionVertexType(second) != AxisPointType.Start)
            {
                return new Axis(first.Start, second.End, second.Normal, first.LeftNormal, first.RightNormal, first.Alignment);
            }
            return new Axis(second.Start, first.End, second.Normal, first.LeftNormal, first.RightNormal, first.Alignment);
        }

        /// <summary>
        /// position is in millimetres and the axis length in centimetres, so both are converted
        /// before they are compared or used. A position past the end, or within 1e-6 mm of the end,
        /// returns a copy of the axis and null.
        /// </summary>
        public static Tuple<Axis, Axis> SplitAxis(Axis axis, Millimeter position)
        {
            Millimeter axisLengthMm = Centimeter.ToMillimeter(axis.Length);
            if (position > axisLengthMm || position.UnsignedDifference(axisLengthMm).Value < 1e-06)
            {
                return Tuple.Create(new Axis(axis.Start, axis.End, axis.Normal, axis.LeftNormal, axis.RightNormal, axis.Alignment), (Axis)null);
            }

            // Example: on a 50 cm axis with position 200 mm, the start is moved 20 cm along the
            // direction. This gives a 20 cm start axis and a 30 cm end axis.
            Vector3D offset = axis.Direction.AsVector() * position.ToCentimeter().Value;
            Point3D oldAxisEnd = axis.End;
            Point3D axisMiddlePoint = axis.Start.Moved(offset);
            Axis startAxis = new Axis(axis.Start, axisMiddlePoint, axis.Normal, axis.LeftNormal, axis.RightNormal, axis.Alignment);
            Axis endAxis = new Axis(axisMiddlePoint, oldAxisEnd, axis.Normal, axis.LeftNormal, axis.RightNormal, axis.Alignment);
            return Tuple.Create(startAxis, endAxis);
        }

        public static void MoveMachinings(IBarPartSegment from, IBarPartSegment to, ICollection<IMachining> machinings)
        {
            // Throws unless from has a bar that has a parent. to is not checked.
            if (from?.Bar?.Parent == null) throw new Exception("from without Element");
            foreach (IMachining machining in machinings)
            {
                // Each machining is set on the target before it is removed from the source.
                to.SetMachining(machining);
                from.RemoveMachining(machining);
            }
        }

        /// <summary>
        /// Both segments must belong to the same bar, or ArgumentException is thrown. The source
        /// segment is removed from the bar at the end.
        /// </summary>
        public static void MergeParts(IBarPartSegment source, IBarPartSegment target)
        {
            if (source.Bar != target.Bar)
            {
                throw new ArgumentException("parts belong to different bars");
            }
            // Picks the end of the segments at which machinings are collected. If the source route
            // meets the target at Start, End is used; otherwise Start is used.
            AxisPointType type = source.Route.GetConnectionVertexType(target.Route) == AxisPointType.Start
                ? AxisPointType.End
                : AxisPointType.Start;

            Axis axis = MergeAxes(source.Route, target.Route);

            // All machining sets are collected before the target's route is replaced by the merged
            // axis.
            ICollection<IMachining> targetMachinings = target.GetMachiningsAt(type, false);
            ICollection<IMachining> sourceMachinings = source.GetMachiningsAt(type, false);
            ICollection<IMachining> sourceMachinings2 = source.GetMachiningsAt(AxisPointType.Middle, false);
            // The source's middle machinings are added into the collection returned for its end.
            // If that collection is null, the middle collection is used on its own.
            if (sourceMachinings == null)
            {
                sourceMachinings = sourceMachinings2;
            }
            else if (sourceMachinings2 != null)
            {
                foreach (var machining in sourceMachinings2)
                {
                    sourceMachinings.Add(machining);
                }
            }

            (target as BarPartSegmentImpl).Route = axis;

            // The target's machinings at the chosen end are removed, not moved.
            if (targetMachinings != null)
            {
                foreach (IMachining machining in targetMachinings)
                {
                    target.RemoveMachining(machining);
                }
            }

            if (sourceMachinings != null)
            {
                MoveMachinings(source, target, sourceMachinings);
            }
            source.Bar.Remove(source);
        }

        /// <summary>
        /// Creates a split that is active.
        /// </summary>
        public BarPartSplit(Millimeter distanceFromStart, Millimeter gap, BarSplitSourceID sourceId, PartCutParams cutParams)
            : this(distanceFromStart, gap, sourceId, cutParams, true)
        {
        }

        /// <summary>
        /// Stores the values as given; they are not checked.
        /// </summary>
        public BarPartSplit(Millimeter distanceFromStart, Millimeter gap, BarSplitSourceID sourceId, PartCutParams cutParams, bool isActive)
        {
            Position = distanceFromStart;
            Gap = gap;
            CutParams = cutParams;
            SourceId = sourceId;
            IsActive = isActive;
        }

        public bool IsActive { get; }
        public Millimeter Position { get; }
        public Millimeter Gap { get; }
        public PartCutParams CutParams { get; }
        public BarSplitSourceID SourceId { get; }
    }

    public class BarAxisSplit : BarSplitData
    {
        #region Fields

        /// <summary>
        /// InitFrom rejects data written with any other version value.
        /// </summary>
        private const int _Version = 1;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Leaves CutParams null, so InitFrom must run before DataCount or the other members that
        /// read CutParams are used.
        /// </summary>
        public BarAxisSplit()
        {
        }

        public BarAxisSplit(BarSplitSourceID sourceId, Millimeter offsetFromStart, IDictionary<CutClassData, PartCutParams> cutParams)
            : base(sourceId, offsetFromStart, false)
        {
            // A null dictionary throws ArgumentNullException. The dictionary is stored by
            // reference, so Remove changes the caller's instance.
            CutParams = cutParams ?? throw new ArgumentNullException();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Written first by ToBytes and checked first by InitFrom.
        /// </summary>
        public override string TypeId => "BASP";

        public IDictionary<CutClassData, PartCutParams> CutParams { get; private set; }

        public override int DataCount => CutParams.Count;
        #endregion
        #region Public Methods

        public override CutClassList GetCutClasses()
        {
            return new CutClassList(CutParams.Keys);
        }

        public override void Remove(CutClassData cutClass)
        {
            CutParams.Remove(cutClass);
        }

        #endregion

        #region Serialization/Deserialization

        /// <summary>
        /// Layout: type id string, version int, 16 source GUID bytes, offset double, invert bool,
        /// entry count. Each entry then has a cut class name, a panel side int, and a
        /// length-prefixed PartCutParams block. InitFrom reads the fields in the same order.
        /// </summary>
        public override byte[] ToBytes()
        {
            using (var stream = new System.IO.MemoryStream())
            using (var writer = new System.IO.BinaryWriter(stream))
            {
                writer.Write(TypeId);
                writer.Write(_Version);
                writer.Write(SourceId.Value.ToByteArray());
                writer.Write(OffsetFromStart.Value);
                writer.Write(InvertOffsets);

                writer.Write(CutParams.Count);
                foreach (var param in CutParams)
                {
                    writer.Write(param.Key.CutClass.Name);
                    writer.Write((int)Convert(param.Key.PanelSide));
                    var bytes = param.Value.ToBytes();
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Throws on null or empty input, on a different type id, or on a different version. Each
        /// cut class is looked up in cutClassLib by its stored name and paired with the stored
        /// panel side.
        /// </summary>
        public override void InitFrom(byte[] bytes, Libraries.CutClassLib cutClassLib)
        {
            if (bytes == null || bytes.Length == 0)
            {
                throw new Exception("bytes == null || bytes.Length == 0");
            }
            var stream = new System.IO.MemoryStream(bytes);
            using (var reader = new System.IO.BinaryReader(stream))
            {
                string typeId = reader.ReadString();
                if (typeId != TypeId)
                {
                    throw new Exception("Wrong type");
                }
                int version = reader.ReadInt32();
                if (version != _Version)
                {
                    throw new Exception("Wrong version");
                }
                // A GUID always serialises to exactly 16 bytes, matching what ToBytes wrote.
                byte[] guidBytes = reader.ReadBytes(16);
                SourceId = new BarSplitSourceID(new Guid(guidBytes));
                OffsetFromStart = new Millimeter(reader.ReadDouble());
                InvertOffsets = reader.ReadBoolean();
                int dictSize = reader.ReadInt32();
                CutParams = new Dictionary<CutClassData, PartCutParams>(dictSize);
                for (int i = 0; i < dictSize; i++)
                {
                    string cutClassName = reader.ReadString();
                    PanelSide panelSide = Convert((PanelSideData)reader.ReadInt32());
                    var cutClass = cutClassLib.Get(cutClassName);
                    // The length prefix tells the reader where one PartCutParams block ends and
                    // the next entry begins.
                    int dataSize = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(dataSize);
                    var partCutParams = new PartCutParams();
                    partCutParams.InitFrom(data);
                    CutParams.Add(new CutClassData(panelSide, cutClass), partCutParams);
                }
            }
        }
        #endregion
    }
}
