/*
 * Which objects a manufacturing drawing takes; VisiblePartsInExamination has the same value as
 * Visible.
 */
namespace PRIBEREN.Model
{
    public enum ManufacturingDrawingObjectsFilter
    {
        All,
        Visible,
        VisibleOnly,
        OnlyParts,
        PartsWhichAreNotInManufacturingDrawing,
        Mode2D,
        _3D2D,
        VisiblePartsInExamination = Visible,
    }
}
