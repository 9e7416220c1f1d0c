using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// The start and end cut segments of a bar part.
    /// </summary>
    public interface ILogiCutData
    {
        List<ISegment3D> StartCuts { get; }
        List<ISegment3D> EndCuts { get; }
    }
}
