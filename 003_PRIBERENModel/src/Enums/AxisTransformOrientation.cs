/*
 * Orientation choices for an axis transformation, including two surfaces and the XY plane.
 */
namespace PRIBEREN.Model.Enums
{
    public enum AxisTransformOrientation
    {
        Normal,
        Surface1,
        Surface2,
        XYPlane,
        AxisTransformOrientationBeforeRotation,
        Different,
    }
}
