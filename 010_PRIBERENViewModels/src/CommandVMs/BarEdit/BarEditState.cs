/*
 * States for bar editing; an unset value reads as NoEdit, the first member.
 */
namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    #region Enums

    public enum BarEditState
    {
        NoEdit,
        New,
        Remove,
        Unchanged,
        Moved,
        ChangedGap,
    };

    #endregion
}
