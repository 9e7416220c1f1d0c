namespace PRIBEREN.Model.Editors
{
    /// <summary>
    /// What the bar definition editor lets the user do with the part it is opened for.
    /// </summary>
    public enum BarPartTransform
    {
        None,
        Move
    }
}
