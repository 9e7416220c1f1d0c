/*
 * Reads profile and fastener geometry through InterfaceNormGeometryData from the catalogue next to
 * the test assembly and checks the shapes it returns. For profiles this means contour segments and
 * named insertion points. For both kinds it means the list of solid operations with their types,
 * numbers and regions. Sizes or norms not in the catalogue give empty results rather than errors.
 */
using System.Linq;
using BRAVATEC.Wrappers;
using PRIBEREN.NetMath;
using Xunit;

namespace PRIBEREN.Tests.Wrappers
{
    public class NormGeometryTests
    {
        /// <summary>
        /// The same folder the definition tests read.
        /// </summary>
        private static readonly string Folder = NormPartsTests.Folder;

        [Fact]
        public void ProfileGeometryHasContourAndInsertionPoints()
        {
            var ipe = InterfaceNormGeometryData.GetProfileGeometryData(Folder, "PROFILE\\EN10365\\IPE", "100", "", 0);

            // 12 straight edges and the 4 root radii r = 7.
            Assert.Equal(16, ipe._SegmentList.Count);
            Assert.Equal(4, ipe._SegmentList.OfType<Arc2D>().Count(a => System.Math.Abs(a.Radius - 7) < 1e-6));
            // Pairs positions and points by index into a dictionary; ToDictionary throws on a
            // repeated position, so each of the ten must be distinct.
            var points = ipe._InsertionPositions.Zip(ipe._InsertionPoints, (position, point) => new { position, point }).ToDictionary(x => x.position, x => x.point);
            Assert.Equal(10, points.Count);
            // The corners at ±27.5 and ±50 put the IPE 100 outline, 55 wide and 100 high, centred
            // on the origin.
            Assert.True(points[InsertionPositions.LeftBottom].Equals(new Point3D(-27.5, -50, 0), 1e-9));
            Assert.True(points[InsertionPositions.RightTop].Equals(new Point3D(27.5, 50, 0), 1e-9));
            Assert.True(points[InsertionPositions.CenterTop].Equals(new Point3D(0, 50, 0), 1e-9));
            Assert.True(points[InsertionPositions.NullPoint].Equals(new Point3D(0, 0, 0), 1e-9));

            // The hollow section has its outer and inner loop; the angle's origin is its heel.
            Assert.Equal(16, InterfaceNormGeometryData.GetProfileGeometryData(Folder, "PROFILE\\EN10219\\RHS", "40x20x2", "", 0)._SegmentList.Count);
            var angle = InterfaceNormGeometryData.GetProfileGeometryData(Folder, "PROFILE\\EN10056\\L", "40x4", "", 0);
            // Here the points are found through the index of their position; the heel is at the
            // origin and the opposite corner at (40, 40).
            Assert.True(angle._InsertionPoints[angle._InsertionPositions.IndexOf(InsertionPositions.LeftBottom)].Equals(new Point3D(0, 0, 0), 1e-9));
            Assert.True(angle._InsertionPoints[angle._InsertionPositions.IndexOf(InsertionPositions.RightTop)].Equals(new Point3D(40, 40, 0), 1e-9));
        }

        [Fact]
        public void UnknownSizeGivesNoGeometry()
        {
            // An unknown size gives an empty segment list, and an unknown norm gives no
            // operations.
            Assert.Empty(InterfaceNormGeometryData.GetProfileGeometryData(Folder, "PROFILE\\EN10365\\IPE", "99", "", 0)._SegmentList);
            Assert.Empty(InterfaceNormGeometryData.GetSolidOperations(Folder, "PIECE\\NONE", "M8", "", 40, 0));
        }

        [Fact]
        public void ProfileSolidExtrudesItsContour()
        {
            var operations = InterfaceNormGeometryData.GetSolidOperations(Folder, "PROFILE\\EN10219\\RHS", "40x20x2", "", 1200, 0);

            var extrude = Assert.Single(operations);
            Assert.Equal(SolidOperationType.CSO_EXTRUDED_AREA_SOLID, extrude.getType());
            // The length passed in, 1200, followed by 0.
            Assert.Equal(new[] { 1200.0, 0 }, extrude.getDoubleData());
            Assert.Equal(2, extrude.getRegion().Count);
            // Two loops of eight, together the 16 segments read for the same size above.
            Assert.All(extrude.getRegion(), loop => Assert.Equal(8, loop.Count));
        }

        [Fact]
        public void FastenerSolidUsesSizeAndLength()
        {
            var operations = InterfaceNormGeometryData.GetSolidOperations(Folder, "PIECE\\DIN933\\DIN933", "M10", "ZN", 60, 0);

            // A polygon, a cylinder and their union, in that order.
            Assert.Equal(new[] { SolidOperationType.CSO_POLYGON, SolidOperationType.CSO_CYLINDER, SolidOperationType.CSO_UNION }, operations.Select(o => o.getType()).ToArray());
            var head = operations[0].getDoubleData();
            Assert.Equal(6, head[1]);
            // Compared, to six places, with 17 divided by √3, about 9.815.
            Assert.Equal(17 / 1.7320508, head[2], 6);
            Assert.Equal(6.4, head[3], 9);
            // The -60 is the length 60 passed in, negated.
            Assert.Equal(new[] { 5.0, -60, 1, 0, 0, 1, 0, 0 }, operations[1].getDoubleData());
            // The union carries no region of its own.
            Assert.Empty(operations[2].getRegion());
        }
    }
}
