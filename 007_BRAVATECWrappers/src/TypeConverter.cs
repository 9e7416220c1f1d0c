using System.Collections.Generic;
using BRAVATEC.Wrappers;
using PRIBEREN.NetMath;

namespace BRAVATEC.Wrappers
{
    /// <summary>
    /// Declares the type whose convert method fills region lists from native data.
    /// </summary>
    public class TypeConverter
    {
        /// <summary>
        /// Appends one segment list per loop: a line for a vertex without bulge, else the arc to
        /// the next vertex; the last vertex joins the first.
        /// </summary>
        internal static unsafe void convert(List<List<ISegment2D>> ddata, priberen.norm_parts.LayoutBlock24* region)
        {
            foreach (var loop in region->Loops)
            {
                var segments = new List<ISegment2D>();
                for (int i = 0; i < loop.Count; i++)
                {
                    var start = new Point2D(loop[i].X, loop[i].Y);
                    var end = new Point2D(loop[(i + 1) % loop.Count].X, loop[(i + 1) % loop.Count].Y);
                    if (loop[i].Bulge != 0)
                        segments.Add(new Arc2D(start, end, loop[i].Bulge));
                    else
                        segments.Add(new LineSegment2D(start, end));
                }
                ddata.Add(segments);
            }
        }
    }
}
