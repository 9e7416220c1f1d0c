namespace PRIBEREN.Model
{
    public enum AxisJoinType
    {
        None,
        LJoin,
        TJoinH,
        TJoinV,
        CrossJoin
    }
}
