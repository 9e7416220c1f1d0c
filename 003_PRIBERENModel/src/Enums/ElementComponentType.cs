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
        Elevation,
        Bar,
        BarElement,
        BarPart,
        BarMultiplePart,
        BarPartSegment,
        BarMultiPartSegment,
        SimpleBarPart,
        Panel,
        PanelAssembly,
        PanelPart,
        Fastener,
        FastenerPiece,
        SingleFastener,
        MultipleFastener,
        Surface,
    }
}
