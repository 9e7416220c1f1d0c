namespace PRIBEREN.ViewModels.CommandVMs.Interfaces
{
    /// <summary>
    /// A tree node that holds a placeholder child until its real children are loaded.
    /// </summary>
    public interface IHasDummyChild
    {
        bool HasDummyChild { get; }
    }
}
