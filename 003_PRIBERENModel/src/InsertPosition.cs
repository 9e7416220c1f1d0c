namespace PRIBEREN.Model
{
    public enum InsertPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        CenterLeft,
        Center,
        CenterRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        InStockProfileAxis,
        TopMiddle = TopCenter,
        LeftMiddle = CenterLeft,
        Centre = Center,
        RightMiddle = CenterRight,
        BottomMiddle = BottomCenter,
    }
}
