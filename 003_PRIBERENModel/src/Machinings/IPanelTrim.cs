/*
 * Declares a panel-trim machining that exposes its owning panel part, bar axis, id, gap and
 * concave-edge flag.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.Machinings
{
    public interface IPanelTrim : IMachining
    {
        IPanelPart Owner { get; }
        Axis BarAxis { get; }
        TrimID Id { get; }
        Millimeter TrimGap { get; }
        bool IsOnConcaveEdge { get; }
    }
}
