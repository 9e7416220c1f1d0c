/*
 * Page orientation of a manufacturing drawing: landscape or portrait.
 */
namespace PRIBEREN.Model
{
    public enum ManufacturingDrawingAlignment
    {
        Landscape,
        Portrait,
    }
}
