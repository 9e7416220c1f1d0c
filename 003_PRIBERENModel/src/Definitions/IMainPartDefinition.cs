using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// A bar part definition with an orientation line and a profile height.
    /// </summary>
    public interface IMainPartDefinition : IBarPartDefinition
    {
        LineSegment2D OrientationLine { get; set; }
        Data.Units.Millimeter ProfileHeight { get; }
    }
}
