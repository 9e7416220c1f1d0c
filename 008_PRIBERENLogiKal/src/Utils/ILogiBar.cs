using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// One bar of an elevation with its parts.
    /// </summary>
    public interface ILogiBar
    {
        Axis Axis { get; }
        IBarDefinition BarDefinition { get; }
        List<ILogiBarPart> BarParts { get; }
    }
}
