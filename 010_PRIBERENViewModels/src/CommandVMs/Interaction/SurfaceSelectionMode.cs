namespace PRIBEREN.ViewModels.CommandVMs.Interaction
{
    /// <summary>
    /// How surfaces are picked: one, several, only surfaces joined to the first one, or joined
    /// surfaces combined into one.
    /// </summary>
    public enum SurfaceSelectionMode
    {
        Single,
        Multiple,
        NeighborsOnly,
        CombinedNeighbors
    }
}
