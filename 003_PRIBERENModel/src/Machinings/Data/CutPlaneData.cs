/*
 * Stores cutting planes, each given as three 3D points, and serializes them after a "CPDA" type id
 * and version as a count followed by three points per plane. CalculatePlanes maps each plane into
 * segment space with a supplied matrix. For each plane it yields the first point, a normal from
 * the cross product of two edge vectors, and a vector in the plane. The normal is oriented by
 * whether the cut is at the start or the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using PRIBEREN.NetMath;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Machinings.Data
{
    public class CutPlaneData : IPartCutGeometry
    {
        private static int version = 1;
        private ReadOnlyCollection<Tuple<Point3D,Point3D,Point3D>> _Planes;

        public string TypeId { get { return "CPDA"; } }

        public CutPlaneData()
        { }

        public CutPlaneData(IEnumerable<Tuple<Point3D, Point3D, Point3D>> planes)
        {
            _Planes = new ReadOnlyCollection<Tuple<Point3D, Point3D, Point3D>>(planes.ToList());
        }

        public ReadOnlyCollection<Tuple<Point3D, Point3D, Point3D>> Planes { get { return _Planes; } }

        public void InitFrom(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                throw new Exception("bytes == null || bytes.Length == 0");
            }

            BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
            if (reader == null)
            {
                throw new Exception("reader is null");
            }

            if (reader.ReadString() != TypeId)
            {
                throw new Exception("Wrong type");
            }

            int _version = reader.ReadInt32();
            if (_version > version)
            {
                throw new Exception("Wrong version");
            }

            List<Tuple<Point3D,Point3D,Point3D>> l = new List<Tuple<Point3D, Point3D, Point3D>>();
            // The count comes first, so a blob written from a null plane list reads back as an
            // empty, non-null collection.
            int cnt = reader.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                Point3D p1 = BinaryDataFactory.ReadPoint3D(reader);
                Point3D p2 = BinaryDataFactory.ReadPoint3D(reader);
                Point3D p3 = BinaryDataFactory.ReadPoint3D(reader);
                l.Add(Tuple.Create(p1, p2, p3));
            }
            _Planes = new ReadOnlyCollection<Tuple<Point3D, Point3D, Point3D>>(l);

        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            writer.Write(TypeId);
            writer.Write(version);

            // A null list, as left by the parameterless constructor, is written as a zero count.
            if (_Planes == null)
            {
                writer.Write(value: 0);
            }
            else
            {
                writer.Write(_Planes.Count);
                foreach (var i in Planes)
                {
                    BinaryDataFactory.Write(writer, i.Item1);
                    BinaryDataFactory.Write(writer, i.Item2);
                    BinaryDataFactory.Write(writer, i.Item3);
                }
            }

            return stream.ToArray();
        }

        public IPartCutGeometry Copy()
        {
            return new CutPlaneData(_Planes.ToList());
        }

        public IEnumerable<(Point3D cutPlane, UnitVector3D normale, UnitVector3D normProj)> CalculatePlanes(AxisPointType position, Matrix3D elementToSegment)
        {
            foreach (var (p1, p2, p3) in Planes)
            {
                Point3D p1T = p1.Transformed(elementToSegment);
                Point3D p2T = p2.Transformed(elementToSegment);
                Point3D p3T = p3.Transformed(elementToSegment);

                // v1 runs from the first point to the third and v2 from the first to the second;
                // this order fixes the sign of the cross product below.
                UnitVector3D v1 = p1T.VectorTo(p3T).AsUnitVector();
                UnitVector3D v2 = p1T.VectorTo(p2T).AsUnitVector();

                var normale = v2.VectorProduct(v1);
                // normProj is normale × v2, perpendicular to both; it is taken before normale may
                // be negated, so it keeps the unflipped orientation.
                var normProj = normale.VectorProduct(v2);

                // Start cuts are oriented toward local +Z and end cuts toward -Z; e.g. at the
                // start a normal of (0,0,-1) gives a negative dot product and is negated to
                // (0,0,1).
                var disp = position == AxisPointType.Start ? new UnitVector3D(0, 0, 1) : new UnitVector3D(0, 0, -1);

                if (disp.ScalarProduct(normale) < 0)
                {
                    normale = normale.Negated();
                }
                yield return (p1T, normale, normProj);
            }
        }
    }
}
