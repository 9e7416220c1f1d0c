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
        TopMiddle = TopCenter,
        LeftMiddle = CenterLeft,
        Centre = Center,
        RightMiddle = CenterRight,
        BottomMiddle = BottomCenter,
        // the axis of a symmetric stock profile is its centre
        InStockProfileAxis = Center,
    }
}
