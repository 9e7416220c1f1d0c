/*
 * Provides extension methods that write geometry, IDs, double and ID collections, and 2D segments
 * to a BinaryWriter, with matching readers for a BinaryReader. It also stores and loads
 * IBinaryDataObject instances as byte arrays in an IGenData under a string key. The stream carries
 * no field tags, so each reader must consume exactly the bytes its writer produced, in the same
 * order; any mismatch shifts every later value. Some IDs carry an Int32 length prefix and others
 * are bare 16-byte Guids. Nullable forms lead with a bool that is true when the value is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.Data
{
    using Region3D = PRIBEREN.Model.Geometry.Region3D;
    public static class BinaryDataFactory
    {
        #region IFacilityProperties

        /// <summary>
        /// Both null checks run before gen is touched, so nothing is stored for a null object. The
        /// generic overload below differs only in the interface it accepts.
        /// </summary>
        public static void WriteObject(IGenData gen, String key, IBinaryDataObject obj)
        {
            if (gen == null)
                throw new Exception("No gen data");
            if (obj == null)
                throw new Exception("No object");

            gen.Set(key, obj.ToBytes());
        }
        public static void WriteObject<T>(IGenData gen, String key, IBinaryDataObject<T> obj)
        {
            if (gen == null)
                throw new Exception("No gen data");
            if (obj == null)
                throw new Exception("No object");

            gen.Set(key, obj.ToBytes());
        }

        /// <summary>
        /// The result is created first so the older IGenData path can be tried on it. With no bytes
        /// under the key, or a null gen through ?., the object is returned only if
        /// IBinaryDataObject_old.InitFrom reports success; otherwise the method returns null.
        /// Errors from Get or InitFrom are logged and give null, so callers see null for missing
        /// and for broken data alike.
        /// </summary>
        public static T ReadObject<T>(IGenData gen, String key) where T : class, IBinaryDataObject, new()
        {
            T result = new T();

            try
            {
                byte[] bytes = gen?.Get(key);
                if (bytes == null)
                {
                    IBinaryDataObject_old fromGenData = result as IBinaryDataObject_old;
                    if (fromGenData != null && fromGenData.InitFrom(gen))
                        return result;

                    return null;
                }

                // Bytes are non-null here, so this rejects payloads under 4 bytes. For example, a
                // 3-byte array is thrown, logged in the catch, and yields null.
                if (bytes == null || bytes.Length < 4)
                    throw new Exception("bytes == null || bytes.Length < 0");

                result.InitFrom(bytes);
                return result;
            }
            catch (Exception e)
            {
                DalreLor.ExceptionLogger.logException(e);
            }
            return null;
        }
        /// <summary>
        /// Same flow as the overload above, except that the caller's initializer is passed on to
        /// InitFrom together with the bytes.
        /// </summary>
        public static T ReadObject<T, T2>(IGenData gen, String key, T2 initializer) where T : class, IBinaryDataObject<T2>, new()
        {
            T result = new T();

            try
            {
                byte[] bytes = gen?.Get(key);
                if (bytes == null)
                {
                    IBinaryDataObject_old fromGenData = result as IBinaryDataObject_old;
                    if (fromGenData != null && fromGenData.InitFrom(gen))
                        return result;

                    return null;
                }

                if (bytes == null || bytes.Length < 4)
                    throw new Exception("bytes == null || bytes.Length < 0");

                result.InitFrom(bytes, initializer);
                return result;
            }
            catch (Exception e)
            {
                DalreLor.ExceptionLogger.logException(e);
            }
            return null;
        }

        #endregion

        #region Write

        #region PriberenNet

        /// <summary>
        /// The normal is stored as a unit vector after the root point, 6 doubles in all, which is
        /// the order ReadPlane expects.
        /// </summary>
        public static void Write(this BinaryWriter writer, Plane plane)
        {
            Write(writer, plane.RootPoint);
            Write(writer, plane.Normal.AsUnitVector());
        }
        /// <summary>
        /// X, Y, Z as three doubles, 24 bytes; ReadPoint3D reads them in the same order.
        /// </summary>
        public static void Write(this BinaryWriter writer, Point3D point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
        }

        public static void Write(this BinaryWriter writer, UnitVector3D vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
            writer.Write(vector.Z);
        }

        public static void Write(this BinaryWriter writer, Vector3D vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
            writer.Write(vector.Z);
        }
        /// <summary>
        /// Origin then three axes, 12 doubles or 96 bytes, read back by ReadMatrix3D.
        /// </summary>
        public static void Write(this BinaryWriter writer, Matrix3D mtx)
        {
            Write(writer, mtx.Origin);
            Write(writer, mtx.XAxis);
            Write(writer, mtx.YAxis);
            Write(writer, mtx.ZAxis);
        }
        /// <summary>
        /// The flag is true for null, so a null matrix costs one byte and ReadMatrix3DNullable
        /// returns null on true.
        /// </summary>
        public static void WriteNullable(this BinaryWriter writer, Matrix3D mtx)
        {
            writer.Write(mtx == null);
            if (mtx != null)
                Write(writer, mtx);
        }

        /// <summary>
        /// Two doubles, 16 bytes; a Matrix2D below is origin plus two axes, 6 doubles.
        /// </summary>
        public static void Write(this BinaryWriter writer, Point2D point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
        }
        public static void Write(this BinaryWriter writer, Vector2D vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
        }
        public static void Write(this BinaryWriter writer, Matrix2D mtx)
        {
            Write(writer, mtx.Origin);
            Write(writer, mtx.XAxis);
            Write(writer, mtx.YAxis);
        }

        #region IIDs

        /// <summary>
        /// Bool flag, then the raw 16 Guid bytes with no length prefix; ReadBarIDNullable reads a
        /// fixed 16 bytes.
        /// </summary>
        public static void WriteNullable(this BinaryWriter writer, BarID barID)
        {
            writer.Write(barID == null);
            if (barID != null)
                writer.Write(barID.Value.ToByteArray());
        }

        /// <summary>
        /// A null BarID is written as Guid.Empty, so it reads back as a BarID holding Guid.Empty,
        /// not null. The layout is an Int32 length (16) plus the bytes: 20 bytes in all.
        /// </summary>
        public static void Write(this BinaryWriter writer, BarID barID)
        {
            byte[] bytes = (barID == null ? Guid.Empty : barID.Value).ToByteArray();
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>
        /// Same length-prefixed layout as BarID, but the ID must be non-null because Value is read
        /// directly.
        /// </summary>
        public static void Write(this BinaryWriter writer, CutPlaneID cutPlaneID)
        {
            byte[] bytes = cutPlaneID.Value.ToByteArray();
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        /// <summary>
        /// Bare 16 bytes with no prefix; ReadBarSplitSourceID reads exactly 16.
        /// </summary>
        public static void Write(this BinaryWriter writer, BarSplitSourceID barSplitID)
        {
            byte[] bytes = barSplitID.Value.ToByteArray();
            writer.Write(bytes);
        }

        /// <summary>
        /// Bool flag true for null, then 16 bare bytes, matching
        /// ReadBarPartDefinitionOccurenceIdNullable.
        /// </summary>
        public static void WriteNullable(this BinaryWriter writer, BarPartDefinitionOccurenceID id)
        {
            writer.Write(id == null);
            if (id != null)
                writer.Write(id.Value.ToByteArray());
        }
        /// <summary>
        /// Int32 length prefix plus bytes, read by ReadBarPartDefinitionOccurenceID.
        /// </summary>
        public static void Write(this BinaryWriter writer, BarPartDefinitionOccurenceID id)
        {
            byte[] bytes = id.Value.ToByteArray();
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        /// <summary>
        /// This writer and the PanelEdgeID, AxisID, SurfaceID and PanelID writers emit bare 16-byte
        /// Guids; their readers take exactly 16 bytes.
        /// </summary>
        public static void Write(this BinaryWriter writer, PartDefinitionID id)
        {
            byte[] bytes = id.Value.ToByteArray();
            writer.Write(bytes);
        }
        public static void Write(this BinaryWriter writer, PanelEdgeID id)
        {
            byte[] bytes = id.Value.ToByteArray();
            writer.Write(bytes);
        }
        public static void Write(this BinaryWriter writer, AxisID id)
        {
            byte[] bytes = id.Value.ToByteArray();
            writer.Write(bytes);
        }
        public static void Write(this BinaryWriter writer, SurfaceID id)
        {
            byte[] bytes = id.Value.ToByteArray();
            writer.Write(bytes);
        }
        public static void Write(this BinaryWriter writer, PanelID id)
        {
            byte[] bytes = id.Value.ToByteArray();
            writer.Write(bytes);
        }

        #endregion

        #region Collections
        /// <summary>
        /// An Int32 count comes first, so an empty collection is just four zero bytes; ReadDoubles
        /// restores it.
        /// </summary>
        public static void Write(this BinaryWriter writer, ICollection<double> values)
        {
            writer.Write(values.Count);
            foreach (var value in values)
                writer.Write(value);
        }
        /// <summary>
        /// Three IDs take 4 + 3 × 16 = 52 bytes; ReadPanelEdgeIDs reads them back.
        /// </summary>
        public static void Write(this BinaryWriter writer, ICollection<PanelEdgeID> values)
        {
            writer.Write(values.Count);
            foreach (var value in values)
                Write(writer, value);
        }

        #endregion

        #region Surfaces
        /// <summary>
        /// Only the surface's region is stored; ReadPlanarSurface rebuilds the surface from the
        /// region's normal.
        /// </summary>
        public static void Write(this BinaryWriter writer, IPlanarSurface value)
        {
            Write(writer, value.Geometry);
        }
        /// <summary>
        /// Normal, outer loop, then an Int32 inner-loop count followed by each loop, the order
        /// ReadRegion3D follows.
        /// </summary>
        public static void Write(this BinaryWriter writer, Region3D value)
        {
            Write(writer, value.Normal);
            Write(writer, value.OuterLoop);

            writer.Write(value.InnerLoops.Count);
            foreach (var loop in value.InnerLoops)
                Write(writer, loop);
        }
        /// <summary>
        /// A bool that is true for clockwise, the count, then only each segment's start point. A
        /// loop of 4 segments takes 1 + 4 + 4 × 24 = 101 bytes. ReadLoop3D hands the point list and
        /// orientation to Loop3D.Create.
        /// </summary>
        public static void Write(this BinaryWriter writer, Loop3D value)
        {
            writer.Write(value.Orientation == Orientation.Clockwise);

            writer.Write(value.Count);
            foreach (var point in value.Select(s=>s.StartPoint))
                Write(writer, point);
        }

        #endregion

        #region Segments

        /// <summary>
        /// The count is a UInt32, unlike the Int32 counts elsewhere; ReadSegments2D reads it with
        /// ReadUInt32.
        /// </summary>
        public static void Write(this BinaryWriter writer, ICollection<ISegment2D> segments)
        {
            if (segments == null)
            {
                // A null collection is written as count 0, so it reads back as an empty list.
                writer.Write((uint)0);
                return;
            }

            writer.Write((uint)segments.Count);
            foreach (var segment in segments)
                Write(writer, segment);
        }
        /// <summary>
        /// The type is chosen at run time: lines and arcs get their own tagged layouts, and any
        /// other ISegment2D throws.
        /// </summary>
        public static void Write(this BinaryWriter writer, ISegment2D segment)
        {
            var lineSegment = segment as LineSegment2D;
            if (lineSegment != null)
            {
                Write(writer, lineSegment);
                return;
            }
            var arcSegment = segment as Arc2D;
            if (arcSegment != null)
            {
                Write(writer, arcSegment);
                return;
            }

            throw new Exception("Unknown segment type");
        }
        /// <summary>
        /// BinaryWriter encodes the char 'l' as one UTF-8 byte, so a line takes 1 + 2 × 16 = 33
        /// bytes.
        /// </summary>
        static void Write(this BinaryWriter writer, LineSegment2D lineSegment)
        {
            writer.Write('l');
            Write(writer, lineSegment.StartPoint);
            Write(writer, lineSegment.EndPoint);
        }
        /// <summary>
        /// The bulge follows the end point, making an arc 41 bytes; ReadArc2D reads it last.
        /// </summary>
        static void Write(this BinaryWriter writer, Arc2D arcSegment)
        {
            writer.Write('a');
            Write(writer, arcSegment.StartPoint);
            Write(writer, arcSegment.EndPoint);
            writer.Write(arcSegment.Bulge);
        }

        #endregion

        #endregion

        #endregion
        #region Read

        #region Collections

        /// <summary>
        /// Reads the UInt32 count written at 609; each element is decoded by its own tag.
        /// </summary>
        public static ICollection<ISegment2D> ReadSegments2D(this BinaryReader reader)
        {
            List<ISegment2D> result = new List<ISegment2D>();
            uint count = reader.ReadUInt32();
            for (int i = 0; i < count; i++)
                result.Add(ReadSegment2D(reader));

            return result;
        }
        public static ISegment2D ReadSegment2D(this BinaryReader reader)
        {
            // ReadChar uses the reader's encoding, which must match the writer's for the tags to
            // round-trip.
            char type = reader.ReadChar();
            switch (type)
            {
                case 'a': return ReadArc2D(reader);
                case 'l': return ReadLineSegment2D(reader);
                default:
                    // A tag other than 'a' or 'l' means the stream is out of step or from another
                    // format.
                    throw new Exception("Unknown segment type");
            }
        }
        static LineSegment2D ReadLineSegment2D(this BinaryReader reader)
        {
            Point2D startPoint = ReadPoint2D(reader);
            Point2D endPoint = ReadPoint2D(reader);
            return new LineSegment2D(startPoint, endPoint);
        }
        static Arc2D ReadArc2D(this BinaryReader reader)
        {
            Point2D startPoint = ReadPoint2D(reader);
            Point2D endPoint = ReadPoint2D(reader);
            Double bulge = reader.ReadDouble();
            return new Arc2D(startPoint, endPoint, bulge);
        }

        #endregion

        #region PriberenNet

        public static Point3D ReadPoint3D(this BinaryReader reader)
        {
            // C# evaluates arguments left to right, so X, Y and Z are read in the order they were
            // written.
            return new Point3D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
        }
        public static Vector3D ReadVector3D(this BinaryReader reader)
        {
            Vector3D result = new Vector3D(reader.ReadDouble(),
            reader.ReadDouble(), reader.ReadDouble());
            return result;
        }
        public static UnitVector3D ReadUnitVector3D(this BinaryReader reader)
        {
            UnitVector3D result = new UnitVector3D(reader.ReadDouble(),
            reader.ReadDouble(), reader.ReadDouble());
            return result;
        }
        /// <summary>
        /// The axes are read as Vector3D, matching Write(Matrix3D), which writes them through the
        /// Vector3D overload.
        /// </summary>
        public static Matrix3D ReadMatrix3D(this BinaryReader reader)
        {
            Point3D origin = ReadPoint3D(reader);
            Vector3D xAxis = ReadVector3D(reader);
            Vector3D yAxis = ReadVector3D(reader);
            Vector3D zAxis = ReadVector3D(reader);
            return new Matrix3D(origin, xAxis, yAxis, zAxis);
        }
        public static Matrix3D ReadMatrix3DNullable(this BinaryReader reader)
        {
            // True means the writer stored null and nothing follows.
            if (reader.ReadBoolean())
                return null;

            Point3D origin = ReadPoint3D(reader);
            Vector3D xAxis = ReadVector3D(reader);
            Vector3D yAxis = ReadVector3D(reader);
            Vector3D zAxis = ReadVector3D(reader);
            return new Matrix3D(origin, xAxis, yAxis, zAxis);
        }

        public static Point2D ReadPoint2D(this BinaryReader reader)
        {
            return new Point2D(reader.ReadDouble(), reader.ReadDouble());
        }
        public static Vector2D ReadVector2D(this BinaryReader reader)
        {
            return new Vector2D(reader.ReadDouble(), reader.ReadDouble());
        }
        public static Matrix2D ReadMatrix2D(this BinaryReader reader)
        {
            Point2D origin = ReadPoint2D(reader);
            Vector2D xAxis = ReadVector2D(reader);
            Vector2D yAxis = ReadVector2D(reader);
            return new Matrix2D(origin, xAxis, yAxis);
        }

        #region IIDs

        public static BarID ReadBarIDNullable(this BinaryReader reader)
        {
            if (reader.ReadBoolean())
                return null;
            // Fixed 16 bytes, no length prefix, matching WriteNullable(BarID).
            return new BarID(new Guid(reader.ReadBytes(16)));
        }

        public static BarID ReadBarID(this BinaryReader reader)
        {
            // The stored length is honoured; new Guid(byte[]) accepts only 16 bytes and throws an
            // ArgumentException otherwise.
            int length = reader.ReadInt32();
            return new BarID(new Guid(reader.ReadBytes(length)));
        }

        public static CutPlaneID ReadCutPlaneID(this BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return new CutPlaneID(new Guid(reader.ReadBytes(length)));
        }
        public static BarSplitSourceID ReadBarSplitSourceID(this BinaryReader reader)
        {
            return new BarSplitSourceID(new Guid(reader.ReadBytes(16)));
        }

        public static BarPartDefinitionOccurenceID ReadBarPartDefinitionOccurenceIdNullable(this BinaryReader reader)
        {
            if (reader.ReadBoolean())
                return null;
            return new BarPartDefinitionOccurenceID(new Guid(reader.ReadBytes(16)));
        }
        public static BarPartDefinitionOccurenceID ReadBarPartDefinitionOccurenceID(this BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return new BarPartDefinitionOccurenceID(new Guid(reader.ReadBytes(length)));
        }
        /// <summary>
        /// This reader and the PanelEdgeID, AxisID, SurfaceID and PanelID readers take a bare
        /// 16-byte Guid.
        /// </summary>
        public static PartDefinitionID ReadPartDefinitionID(this BinaryReader reader)
        {
            return new PartDefinitionID(new Guid(reader.ReadBytes(16)));
        }
        public static PanelEdgeID ReadPanelEdgeID(this BinaryReader reader)
        {
            return new PanelEdgeID(new Guid(reader.ReadBytes(16)));
        }
        public static AxisID ReadAxisID(this BinaryReader reader)
        {
            return new AxisID(new Guid(reader.ReadBytes(16)));
        }
        public static SurfaceID ReadSurfaceID(this BinaryReader reader)
        {
            return new SurfaceID(new Guid(reader.ReadBytes(16)));
        }
        public static PanelID ReadPanelID(this BinaryReader reader)
        {
            return new PanelID(new Guid(reader.ReadBytes(16)));
        }

        #endregion

        #region Geometry
        public static Plane ReadPlane(this BinaryReader reader)
        {
            // Root point first, then the normal, matching Write(Plane).
            Point3D p = reader.ReadPoint3D();
            UnitVector3D v= reader.ReadUnitVector3D();
            return new Plane(p, v);
        }

        public static T ReadDoubles<T>(this BinaryReader reader) where T : ICollection<double>, new()
        {
            // The caller picks the collection type, such as List<double>, and the Int32 count
            // bounds the loop.
            int length = reader.ReadInt32();
            T result = new T();
            for (int i = 0; i < length; i++)
                result.Add(reader.ReadDouble());
            return result;
        }

        public static T ReadPanelEdgeIDs<T>(this BinaryReader reader) where T : ICollection<PanelEdgeID>, new()
        {
            int length = reader.ReadInt32();
            T result = new T();
            for (int i = 0; i < length; i++)
                result.Add(reader.ReadPanelEdgeID());
            return result;
        }

        public static PlanarSurface ReadPlanarSurface(this BinaryReader reader)
        {
            Region3D region = reader.ReadRegion3D();
            // The surface normal is taken from the region, since only the region was written.
            return new PlanarSurface(region.Normal, region);
        }
        public static Region3D ReadRegion3D(this BinaryReader reader)
        {
            UnitVector3D normal = reader.ReadUnitVector3D();
            Loop3D outerLoop = reader.ReadLoop3D();
            int nCount = reader.ReadInt32();
            // Capacity comes from the stored count; a negative count would make the List
            // constructor throw.
            List<Loop3D> innerLoops = new List<Loop3D>(nCount);
            for (int i = 0; i < nCount; i++)
                innerLoops.Add(reader.ReadLoop3D());
            return Region3D.Create(normal, outerLoop, innerLoops);
        }
        public static Loop3D ReadLoop3D(this BinaryReader reader)
        {
            // False maps to CounterClockwise, so any orientation other than clockwise written at
            // 590 comes back as counter-clockwise.
            Orientation orientation = reader.ReadBoolean() 
                ? Orientation.Clockwise : Orientation.CounterClockwise;

            int pCount = reader.ReadInt32();
            List<Point3D> points = new List<Point3D>(pCount);
            for (int i = 0; i < pCount; i++)
            {
                points.Add(reader.ReadPoint3D());
            }
            return Loop3D.Create(points, orientation);
        }

        #endregion

        #endregion

        #endregion
    }
}
