/*
 * A named list type for IBarPartSegment items, with no members of its own.
 */
using System.Collections.Generic;

namespace PRIBEREN.Model
{
    public class BarPartList : List<IBarPartSegment>
    {

    }
}
