namespace PRIBEREN.Model
{
    public enum ManufacturingDrawingObjectsFilter
    {
        All,
        Visible,
        VisibleOnly,
        OnlyParts,
        PartsWhichAreNotInManufacturingDrawing,
        VisiblePartsInExamination,
        Mode2D,
        _3D2D,
    }
}
