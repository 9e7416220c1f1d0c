/*
 * ElementMode, BarMode and SelectionType; their defaults are BaseElement, BarDefinition and
 * Element, the first member of each.
 */
namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
    public enum ElementMode
    {
        BaseElement,
        ElementReference,
        BaseAndReference
    }

    public enum BarMode
    {
        BarDefinition,
        Infill,
        LogiKalNew
    }

    public enum SelectionType
    {
        Element,
        Axis,
        Surface
    }
}
