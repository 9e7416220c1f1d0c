/*
 * Kinds of model component: element, facade, framework, bars with their parts and segments, panels
 * and panel parts, fasteners and surfaces, plus None, Undefined and Unknown.
 */
namespace PRIBEREN.Model.Enums
{
    public enum ElementComponentType
    {
        None,
        Undefined,
        Unknown,
        Element,
        Facade,
        Framework,
        Bar,
        BarElement,
        BarPart,
        BarMultiplePart,
        BarPartSegment,
        BarMultiPartSegment,
        SimpleBarPart,
        Panel,
        PanelPart,
        Fastener,
        FastenerPiece,
        SingleFastener,
        MultipleFastener,
        Surface,
    }
}
