/*
 * Stores a cut line as a read-only list of 2D segments plus a 3D unit normal, and round-trips both
 * through a byte format that starts with the "CLDA" type id and a version number. GetRegion closes
 * a copy of the line with BarCutCalculator and turns it into a single material region. GetCutPlane
 * takes the point where the owner and cutting bar routes intersect, and the two normals, and puts
 * them under a given transformation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using PRIBEREN.NetMath;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Machinings.Data
{
    public class CutLineData : IPartCutGeometry
    {
        /// <summary>
        /// Written into every serialized blob; InitFrom rejects any blob whose stored version is
        /// higher than this value, so lower versions still load.
        /// </summary>
        private static int version = 1;
        private ReadOnlyCollection<ISegment2D> _CutLine;
        private UnitVector3D _Normal;

        public string TypeId { get { return "CLDA"; } }

        public CutLineData()
        { }

        public CutLineData(IEnumerable<ISegment2D> cutLine, UnitVector3D normal)
        {
            // The input sequence is materialized into a list once, so later changes to the
            // caller's sequence do not show through CutLine.
            _CutLine = new ReadOnlyCollection<ISegment2D>(cutLine.ToList());
            _Normal = normal;
        }

        public ReadOnlyCollection<ISegment2D> CutLine { get { return _CutLine; } }
        public UnitVector3D Normal { get { return _Normal; } }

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

            // Fields are read in the same order ToBytes writes them: the normal first, then the
            // segments.
            _Normal = BinaryDataFactory.ReadUnitVector3D(reader);
            _CutLine = new ReadOnlyCollection<ISegment2D>(BinaryDataFactory.ReadSegments2D(reader).ToList());
        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            writer.Write(TypeId);
            writer.Write(version);

            BinaryDataFactory.Write(writer, _Normal);
            BinaryDataFactory.Write(writer, _CutLine);

            return stream.ToArray();
        }

        public IPartCutGeometry Copy()
        {
            // The new instance gets its own list, built from the current segments.
            return new CutLineData(_CutLine.ToList(), _Normal);
        }

        public MaterialRegion GetRegion(Axis ownerRoute, Axis cutBarRoute, double size)
        {
            var s = new List<ISegment2D>(CutLine);
            // Для корректного определения границы склеивания элементов
            // Линия должна быть замкнутой
            BarCutCalculator.CloseCutline(s, ownerRoute, cutBarRoute, size);
            var region = new MaterialProfile(s);
            // Only a profile that resolves into exactly one valid region is accepted; no region,
            // several regions or an invalid one yields null, so callers must handle null.
            if (region.Regions.Count == 1 && region.Regions.First().Valid)
            {
                return region.Regions.First();
            }

            return null;
        }

        public (Point3D cutPlane, UnitVector3D ownerNormale, UnitVector3D cutBarNormale) GetCutPlane(IBarPartSegment owner, IBar cutBar, Matrix3D transformation)
        {
            // The cut point is the intersection of the two bar routes, found before the
            // transformation is applied to it and to both normals.
            var cutPlanePoint = owner.Route.IntersectWith(cutBar.Route);
            var pos = cutPlanePoint.Transformed(transformation);

            var ownerNormale = Normal.Transformed(transformation);
            var cutBarNormale = cutBar.Route.Normal.Transformed(transformation);

            return (pos, ownerNormale, cutBarNormale);
        }
    }
}
