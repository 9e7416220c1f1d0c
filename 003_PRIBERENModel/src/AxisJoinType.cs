namespace PRIBEREN.Model
{
    public enum AxisJoinType
    {
        None,
        LJoin,
        TJoinH,
        TJoinV,
        CrossJoin,
        /// <summary>A T join whose cut classes all allow a split cut, so it is cut like an axis join.</summary>
        Axis
    }
}
