/*
 * Converts native solid operation codes, insertion positions and region loops into the managed
 * enums and segment lists. It also defines ProfileGeometryData and SolidOperation to hold those
 * values. The conversion helpers are static and share no state, and unrecognised codes fall back
 * to kOperUndefined or NullPoint rather than throwing. SolidWrapper and BarGeometryWrapper each
 * own one native creator pointer and release it through Dispose, using the same order of native
 * Finalize, delete and null.
 */
using System;
using PRIBEREN.NetMath;
using System.Collections.Generic;
using priberen.norm_parts;

namespace BRAVATEC.Wrappers
{
    /// <summary>
    /// Plain holder whose three list fields start null; nothing in this class allocates or fills
    /// them, so readers must allow for null.
    /// </summary>
    public class ProfileGeometryData
    {
        public List<ISegment2D> _SegmentList;
        public List<Point3D> _InsertionPoints;
        public List<InsertionPositions> _InsertionPositions;
    }

    public class SolidOperation
    {
        /// <summary>
        /// Stores the given list references rather than copies, so later changes the caller makes
        /// to ddata, sdata or region show through the getters; region has the shape
        /// ConvertRegionData returns, one inner segment list per closed loop.
        /// </summary>
        public SolidOperation(SolidOperationType type, List<double> ddata, List<string> sdata, List<List<ISegment2D>> region, double regionOffset)
        {
            m_type = type;
            m_doubleData = ddata;
            m_stringData = sdata;
            m_region = region;
            m_RegionOffset = regionOffset;
        }

        public SolidOperationType getType()
        {
            return m_type;
        }
        public List<double> getDoubleData()
        {
            return m_doubleData;
        }
        public List<string> getStringData()
        {
            return m_stringData;
        }
        public List<List<ISegment2D>> getRegion()
        {
            return m_region;
        }
        public double getRegionOffset()
        {
            return m_RegionOffset;
        }

        public int getColor()
        {
            return m_color;
        }

        private SolidOperationType m_type;
        private List<double> m_doubleData;
        private List<string> m_stringData;
        private List<List<ISegment2D>> m_region;
        private int m_color;
        private double m_RegionOffset;
    }

    public partial class InterfaceNormGeometryData
    {
        /// <summary>
        /// Maps native names to the CSO_* names where one exists, for example kOperQuader to
        /// CSO_BOX, kOperSection to CSO_INTERSECTION and kOperSlice to CSO_HALF_SPACE_SOLID; codes
        /// without a CSO_* counterpart keep their native name, and every case returns directly.
        /// </summary>
        static private SolidOperationType ConvertOperationType(BRAVATEC.SolidOperation solidType)
        {
            switch (solidType)
            {
                case BRAVATEC.SolidOperation.kOperUndefined:
                    return SolidOperationType.kOperUndefined;
                case BRAVATEC.SolidOperation.kOperExtrude:
                    return SolidOperationType.CSO_EXTRUDED_AREA_SOLID;
                case BRAVATEC.SolidOperation.kOperRotate:
                    return SolidOperationType.CSO_REVOLVED_AREA_SOLID;
                case BRAVATEC.SolidOperation.kOperAlongPath:
                    return SolidOperationType.CSO_ALONG_PATH;
                case BRAVATEC.SolidOperation.kOperSphere:
                    return SolidOperationType.CSO_SPHERE;
                case BRAVATEC.SolidOperation.kOperCone:
                    return SolidOperationType.CSO_CONE;
                case BRAVATEC.SolidOperation.kOperCylinder:
                    return SolidOperationType.CSO_CYLINDER;
                case BRAVATEC.SolidOperation.kOperTetraeder:
                    return SolidOperationType.kOperTetraeder;
                case BRAVATEC.SolidOperation.kOperPyramide1:
                    return SolidOperationType.kOperPyramide1;
                case BRAVATEC.SolidOperation.kOperPyramide2:
                    return SolidOperationType.kOperPyramide2;
                case BRAVATEC.SolidOperation.kOperQuader:
                    return SolidOperationType.CSO_BOX;
                case BRAVATEC.SolidOperation.kOperPolygon:
                    return SolidOperationType.CSO_POLYGON;
                case BRAVATEC.SolidOperation.kOperUnion:
                    return SolidOperationType.CSO_UNION;
                case BRAVATEC.SolidOperation.kOperSubtract:
                    return SolidOperationType.CSO_SUBTRACT;
                case BRAVATEC.SolidOperation.kOperSection:
                    return SolidOperationType.CSO_INTERSECTION;
                case BRAVATEC.SolidOperation.kOperSlice:
                    return SolidOperationType.CSO_HALF_SPACE_SOLID;
                case BRAVATEC.SolidOperation.kOperTransform:
                    return SolidOperationType.CSO_TRANSFORM;
                case BRAVATEC.SolidOperation.kOperColor:
                    return SolidOperationType.kOperColor;
                case BRAVATEC.SolidOperation.kOperTorus:
                    return SolidOperationType.CSO_TORUS;
                case BRAVATEC.SolidOperation.kOperLayer:
                    return SolidOperationType.kOperLayer;
                case BRAVATEC.SolidOperation.kOperSolid:
                    return SolidOperationType.kOperSolid;
                case BRAVATEC.SolidOperation.kOperProject:
                    return SolidOperationType.kOperProject;
                case BRAVATEC.SolidOperation.kOperCrossSection:
                    return SolidOperationType.kOperCrossSection;
                case BRAVATEC.SolidOperation.kOperImport:
                    return SolidOperationType.kOperImport;
                case BRAVATEC.SolidOperation.kOperSliceAll:
                    return SolidOperationType.kOperSliceAll;
                case BRAVATEC.SolidOperation.kOperAlongPath2:
                    return SolidOperationType.kOperAlongPath2;
            }

            // Reached only for native codes the switch does not list; they collapse into the same
            // kOperUndefined that the explicit kOperUndefined case returns, so callers cannot tell
            // the two apart.
            return SolidOperationType.kOperUndefined;
        }

        /// <summary>
        /// Unknown native positions fall back to NullPoint.
        /// </summary>
        static private InsertionPositions ConvertInsertionPosition(priberen.norm_parts.InsertionPositions insertionPosition)
        {
            switch (insertionPosition)
            {
                case priberen.norm_parts.InsertionPositions.BOTTOM_LEFT:
                    return InsertionPositions.LeftBottom;
                case priberen.norm_parts.InsertionPositions.BOTTOM_MIDDLE:
                    return InsertionPositions.CenterBottom;
                case priberen.norm_parts.InsertionPositions.BOTTOM_RIGHT:
                    return InsertionPositions.RightBottom;
                case priberen.norm_parts.InsertionPositions.CENTER_LEFT:
                    return InsertionPositions.LeftCenter;
                case priberen.norm_parts.InsertionPositions.CENTER_MIDDLE:
                    return InsertionPositions.Center;
                case priberen.norm_parts.InsertionPositions.CENTER_RIGHT:
                    return InsertionPositions.RightCenter;
                case priberen.norm_parts.InsertionPositions.TOP_LEFT:
                    return InsertionPositions.LeftTop;
                case priberen.norm_parts.InsertionPositions.TOP_MIDDLE:
                    return InsertionPositions.CenterTop;
                case priberen.norm_parts.InsertionPositions.TOP_RIGHT:
                    return InsertionPositions.RightTop;
                // ORIGIN also maps to NullPoint, so an explicit origin and an unrecognised
                // position give the same result.
                case priberen.norm_parts.InsertionPositions.ORIGIN:
                    return InsertionPositions.NullPoint;
            }

            return InsertionPositions.NullPoint;
        }

        /// <summary>
        /// Wraps TypeConverter.convert, which only appends, in a fresh list so each call returns
        /// its own result. For example, a triangle loop whose three vertices all have zero bulge
        /// yields one inner list of three LineSegment2D: 0 to 1, 1 to 2, and 2 back to 0 through
        /// the modulo index. A region with no loops gives an empty outer list.
        /// </summary>
        unsafe static private List<List<ISegment2D>> ConvertRegionData(LayoutBlock24* region)
        {
            List<List<ISegment2D>> ddata = new List<List<ISegment2D>>();
            TypeConverter.convert(ddata, region);
            return ddata;
        }
    }

    public partial class SolidWrapper : IDisposable
    {
        /// <summary>
        /// Releases the native creator in order: the native Finalize runs while the object still
        /// exists, then delete frees it, then the pointer is set to null so a second call finds
        /// nothing to release. GC.KeepAlive keeps this wrapper reachable until the native calls
        /// have returned.
        /// </summary>
        unsafe private void Finalize()
        {
            if (_SolidCreator != null)
            {
                priberen.norm_parts.CreateSolidOperations.Finalize(_SolidCreator);
                delete(_SolidCreator);
                _SolidCreator = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Native cleanup runs only when disposing is true; a call with false does nothing.
        /// </summary>
        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Finalize();
        }

        /// <summary>
        /// Releases the native object now, then tells the garbage collector that no finalizer call
        /// is needed for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Owned by this wrapper; it stays non-null until Finalize releases it.
        /// </summary>
        private unsafe CreateSolidOperations* _SolidCreator;
    }

    public partial class BarGeometryWrapper : IDisposable
    {
        /// <summary>
        /// Follows the same release order as SolidWrapper (native Finalize, delete, then null), so
        /// repeated Dispose calls do nothing further.
        /// </summary>
        unsafe private void Finalize()
        {
            if (_ProfileCreator != null)
            {
                CreateProfileGeometry.Finalize(_ProfileCreator);
                delete(_ProfileCreator);
                _ProfileCreator = null;
            }
            GC.KeepAlive(this);
        }

        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Finalize();
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Owned by this wrapper; it stays non-null until Finalize releases it.
        /// </summary>
        private unsafe CreateProfileGeometry* _ProfileCreator;
    }
}
