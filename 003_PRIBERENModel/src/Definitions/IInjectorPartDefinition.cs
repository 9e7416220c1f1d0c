using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// A part placed depending on the panel (sealing, extender); it connects along ConnectionLine.
    /// </summary>
    public interface IInjectorPartDefinition : IBarPartDefinition
    {
        LineSegment2D ConnectionLine { get; set; }
    }
}
