using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Bar.WorkTools
{
    public interface IPlaneTool
    {
        Plane Geometry { get; }
        object PlatformEntity { get; }
        void Release();
    }
}
