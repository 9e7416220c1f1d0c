using PRIBEREN.Model;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// One panel of an elevation: outline, normal and definition.
    /// </summary>
    public interface ILogiPanel
    {
        Guid Guid { get; }
        List<LineSegment3D> Segments { get; }
        UnitVector3D Normal { get; }
        IPanelDefinition PanelDefinition { get; }
        string PanelXmlHash { get; }
    }
}
