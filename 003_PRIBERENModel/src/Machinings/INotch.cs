/*
 * A notch machining with settable contours and length, plus a method that sorts a given contour
 * set against a latch bar.
 */
using System.Collections.Generic;

using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Machinings
{
    public interface INotch : IMachining
    {
        IReadOnlyList<NotchContourParams> Contours { get; set; }
        Millimeter Length { get; set; }
        void SortContours(IBar latchBar, IReadOnlyCollection<NotchContourParams> contours);
    }
}
