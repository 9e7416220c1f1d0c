/*
 * Turns catalogue lookups into the wrapper's geometry types. Each public method builds a creator
 * wrapper whose constructor loads the folder's catalogue, allocates an unmanaged creator struct,
 * zeroes it and runs it. The results are then read and converted inside the using block, while the
 * GCHandle-backed blocks they point to are still held.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIBEREN.NetMath;
using priberen.norm_parts;

namespace BRAVATEC.Wrappers
{
    public partial class InterfaceNormGeometryData
    {
        /// <summary>
        /// Contour (all loops in one list), insertion points and their positions of one profile
        /// size, in millimetres; empty lists for an unknown stack or size.
        /// </summary>
        public static unsafe ProfileGeometryData GetProfileGeometryData(string folder, string stack, string nominalSize, string variant, double radius)
        {
            // The lists start empty, so an unknown stack or size, for which the creator yields no
            // loops and no points, still returns a usable object.
            var data = new ProfileGeometryData
            {
                _SegmentList = new List<ISegment2D>(),
                _InsertionPoints = new List<Point3D>(),
                _InsertionPositions = new List<InsertionPositions>()
            };
            using (var creator = new BarGeometryWrapper(folder, stack, nominalSize, variant, radius))
            {
                // The loops are flattened into one list, so loop boundaries are lost in
                // _SegmentList.
                foreach (List<ISegment2D> loop in ConvertRegionData(creator.Contour))
                    data._SegmentList.AddRange(loop);
                // Points arrive as the nine bounding-box positions, row by row from the bottom,
                // then ORIGIN at (0,0). For a box from (0,0) to (100,200), CENTER_MIDDLE is
                // (50,100) and TOP_RIGHT is (100,200).
                foreach (var point in creator.InsertionPoints)
                {
                    data._InsertionPoints.Add(new Point3D(point.Item2, point.Item3, 0));
                    data._InsertionPositions.Add(ConvertInsertionPosition(point.Item1));
                }
            }
            return data;
        }

        /// <summary>
        /// The operations that build one norm part of the given size, length and clamp size (in
        /// the family's unit); empty for an unknown stack or size.
        /// </summary>
        public static unsafe List<SolidOperation> GetSolidOperations(string folder, string stack, string nominalSize, string variant, double length, double clampSize)
        {
            var result = new List<SolidOperation>();
            using (var creator = new SolidWrapper(folder, stack, nominalSize, variant, length, clampSize))
            {
                foreach (NativeSolidOperation operation in creator.Operations)
                {
                    // The region is copied to a local because its address is needed and a field of
                    // a class instance can't be addressed without pinning. The copy holds the same
                    // GCHandle, so it stays valid only until the creator is finalized.
                    LayoutBlock24 region = operation.Region;
                    result.Add(new SolidOperation(ConvertOperationType(operation.Type), operation.DoubleData, operation.StringData, ConvertRegionData(&region), operation.RegionOffset));
                }
            }
            return result;
        }
    }

    public partial class SolidWrapper
    {
        internal unsafe SolidWrapper(string folder, string stack, string nominalSize, string variant, double length, double clampSize)
        {
            // Loading first means a missing catalogue throws FileNotFoundException before any
            // memory is allocated.
            NormDex.Load(folder);
            // AllocHGlobal memory is zeroed next, so the handle reads IntPtr.Zero, which Finalize
            // treats as nothing to free, if Run throws before filling it.
            _SolidCreator = (CreateSolidOperations*)Marshal.AllocHGlobal(sizeof(CreateSolidOperations));
            *_SolidCreator = default(CreateSolidOperations);
            CreateSolidOperations.Run(_SolidCreator, folder, stack, nominalSize, variant, length, clampSize);
        }

        internal unsafe List<NativeSolidOperation> Operations => CreateSolidOperations.GetOperations(_SolidCreator);

        private static unsafe void delete(CreateSolidOperations* creator)
        {
            // This frees the struct's memory only; the GCHandles inside it are released by
            // Finalize, not here.
            Marshal.FreeHGlobal((System.IntPtr)creator);
        }
    }

    public partial class BarGeometryWrapper
    {
        internal unsafe BarGeometryWrapper(string folder, string stack, string nominalSize, string variant, double radius)
        {
            // The order matches SolidWrapper; the radius feeds R in contour expressions, while L
            // and C are 0.
            NormDex.Load(folder);
            _ProfileCreator = (CreateProfileGeometry*)Marshal.AllocHGlobal(sizeof(CreateProfileGeometry));
            *_ProfileCreator = default(CreateProfileGeometry);
            CreateProfileGeometry.Run(_ProfileCreator, folder, stack, nominalSize, variant, radius);
        }

        internal unsafe LayoutBlock24* Contour => CreateProfileGeometry.GetContour(_ProfileCreator);

        internal unsafe List<System.Tuple<priberen.norm_parts.InsertionPositions, double, double>> InsertionPoints => CreateProfileGeometry.GetInsertionPoints(_ProfileCreator);

        private static unsafe void delete(CreateProfileGeometry* creator)
        {
            Marshal.FreeHGlobal((System.IntPtr)creator);
        }
    }
}
