namespace PRIBEREN.Model
{
    public enum TaggingMode
    {
        None,
        All,
        CutClasses,
        ExtendedItemnumber,
        ExtendedMaterial,
        CutClass,
        Category,
        Material,
        ItemNumber,
    }
}
