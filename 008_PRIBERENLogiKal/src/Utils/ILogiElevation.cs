using PRIBEREN.Model;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// One elevation as read from the system's 3D data (see XmlParser).
    /// </summary>
    public interface ILogiElevation
    {
        Guid ProjGuid { get; }
        Guid ElevGuid { get; }
        List<ILogiBar> Bars { get; }
        List<ILogiPanel> Panels { get; }
        List<Axis> AxisList { get; }
        Point3D InsertionPoint { get; }
        Vector3D ObjectBoundsVecOut { get; }
    }
}
