/*
 * A machining on a bar part segment with cut parameters, a border bar id and copyable geometry.
 */
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Machinings.Data;

namespace PRIBEREN.Model.Machinings
{
    public interface IPartCut : IMachining
    {
        /// <summary>
        /// Declared with the segment type, this hides the inherited IPart Owner, so which one a
        /// caller sees depends on the static type held.
        /// </summary>
        IBarPartSegment Owner { get; }
        PartCutParams CutParams { get; }
        BarID BorderBarId { get; }
        IPartCutGeometry Geometry { get; }
    }
}
