namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction
{
    /// <summary>
    /// Enum für die Ausrichtung der AuxiliaryConstructionObects
    /// </summary>
    public enum ViewDirection
    {
        SW,
        SO,
        NO,
        NW,
        N,
        S,
        O,
        W,
        P
    }
}
