/*
 * Takes a snapshot of the geometry a part cut is computed from, together with the nested cut
 * parameters. The snapshot holds the directions, normals, panel thicknesses and route
 * transformations of the owner and border bars, plus the owner length at the connection. It
 * serializes all of this as a "PCCP" blob at version 3. InitFrom accepts any stored version up to
 * 3; thicknesses are read only from version 2 on and transformations only from version 3 on. The
 * parameterless constructor followed by InitFrom restores saved data.
 */
using System;
using System.Linq;
using System.IO;

using PRIBEREN.NetMath;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Machinings.Params
{
    public class CutCalculationParams_old : IBinaryDataObject
    {
        public CutCalculationParams_old(IBarPartSegment owner, PartCutParams cutParams, IBar borderBar)
        {
            CutParams = cutParams;

            OwnerDir = owner.Route.Direction;
            OwnerNorm = owner.Route.Normal;
            BarPanelThickness = owner.Bar.PanelThickness;

            // BorderBarId must be set before GetConnectionType is called below, because that
            // method looks the border bar up by this id.
            BorderBarId = borderBar.Id;
            BorderDir = borderBar.Route.Direction;
            BorderNorm = borderBar.Route.Normal;
            BorderBarPanelThickness = borderBar.PanelThickness;

            // OwnerLength is the route length when the border bar joins at the owner's end, and 0
            // for a start joint or no connection.
            OwnerLength = GetConnectionType(owner) == AxisPointType.End ? owner.Route.Length : 0;

            // Stores the results of Copy() rather than the bars' own matrix objects.
            OwnerRouteTransformation = owner.Bar.RouteTransformation.Copy();
            BorderRouteTransformation = borderBar.RouteTransformation.Copy();
        }

        public CutCalculationParams_old()
        {
            // CutParams must exist before InitFrom, which fills it in place from the nested bytes.
            CutParams = new PartCutParams();
        }

        internal AxisPointType GetConnectionType(IBarPartSegment owner)
        {
            // Returns None when the border bar is not found in the owner's parent or the owner has
            // no route.
            var borderBar = owner.Bar.Parent.GetBar(BorderBarId);
            if (borderBar != null && owner.Route != null)
            {
                return owner.Route.GetConnectionVertexType(borderBar.Route);
            }

            return AxisPointType.None;
        }

        #region IBinaryDataObject
        public string TypeId { get { return "PCCP"; } }
        #endregion

        #region Serialiozed
        public BarID BorderBarId { get; private set; }
        public Millimeter BarPanelThickness { get; set; }
        public Millimeter BorderBarPanelThickness { get; set; }

        public PartCutParams CutParams { get; private set; }
        public UnitVector3D OwnerDir { get; private set; }
        public UnitVector3D OwnerNorm { get; private set; }
        public UnitVector3D BorderDir { get; private set; }
        public UnitVector3D BorderNorm { get; private set; }
        public Matrix2D OwnerRouteTransformation { get; private set; }
        public Matrix2D BorderRouteTransformation { get; private set; }
        public double OwnerLength { get; set; }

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

            // The nested cut parameters are stored with a length prefix, so their byte count is
            // read first and only that many bytes are handed to CutParams.InitFrom.
            int l = reader.ReadInt32();
            byte[] b = reader.ReadBytes(l);
            CutParams.InitFrom(b);

            BorderBarId = BinaryDataFactory.ReadBarID(reader);
            OwnerDir = BinaryDataFactory.ReadUnitVector3D(reader);
            OwnerNorm = BinaryDataFactory.ReadUnitVector3D(reader);
            BorderDir = BinaryDataFactory.ReadUnitVector3D(reader);
            BorderNorm = BinaryDataFactory.ReadUnitVector3D(reader);
            OwnerLength = reader.ReadDouble();

            // Version 1 blobs carry no thicknesses, so both properties keep their default.
            if (_version > 1)
            {
                BarPanelThickness = new Millimeter(reader.ReadDouble());
                BorderBarPanelThickness = new Millimeter(reader.ReadDouble());
            }

            if (_version > 2)
            {
                OwnerRouteTransformation = BinaryDataFactory.ReadMatrix2D(reader);
                BorderRouteTransformation = BinaryDataFactory.ReadMatrix2D(reader);
            }
            else 
            {
                OwnerRouteTransformation = Matrix2D.Identity;
                BorderRouteTransformation = Matrix2D.Identity;
            }
        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            writer.Write(TypeId);
            writer.Write(version);

            var b = CutParams.ToBytes();
            writer.Write(b.Length);
            writer.Write(b);

            BinaryDataFactory.Write(writer, BorderBarId);
            BinaryDataFactory.Write(writer, OwnerDir);
            BinaryDataFactory.Write(writer, OwnerNorm);
            BinaryDataFactory.Write(writer, BorderDir);
            BinaryDataFactory.Write(writer, BorderNorm);
            writer.Write(OwnerLength);

            // Everything is written in the current layout, so saving an object loaded from an
            // older blob produces a version 3 blob.
            writer.Write(BarPanelThickness.Value);
            writer.Write(BorderBarPanelThickness.Value);

            BinaryDataFactory.Write(writer, OwnerRouteTransformation);
            BinaryDataFactory.Write(writer, BorderRouteTransformation);

            return stream.ToArray();
        }
        /// <summary>
        /// Current format version written by ToBytes; InitFrom accepts any stored version up to it.
        /// </summary>
        private static int version = 3;
        #endregion
    }
}
