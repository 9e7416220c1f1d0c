/*
 * Hidden-line view styles, with lines shown or removed and each with or without shading.
 */
namespace PRIBEREN.Model
{
    public enum ManufacturingDrawingViewStyle
    {
        HiddenLineShade,
        HiddenLineNoShade,
        HiddenLineRemovedShade,
        HiddenLineRemovedNoShade,
    }
}
