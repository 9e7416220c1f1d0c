namespace PRIBEREN.ViewModels.Interaction
{
    /// <summary>
    /// A view model in which the user picks axes in the model.
    /// </summary>
    public interface IAxisSelectionVM
    {
        bool InvertAxes { get; }

        void ClearSelection();
    }
}
