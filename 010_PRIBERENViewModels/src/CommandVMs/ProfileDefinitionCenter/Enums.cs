/*
 * Value sets for dialog answers, sorting, import kinds and preview styles, plus the SaveAction
 * callback.
 */
namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter
{
    /// <summary>
    /// A type of its own, distinct from System.Windows.Forms.DialogResult; Cancel is 0, so an unset
    /// result reads as Cancel.
    /// </summary>
    public enum DialogResult
    {
        Cancel,
        Replace,
        Skip,
        Copy,
        SelfDecide,
        Overwrite,
        OK
    }

    public enum SortingCriterias
    {
        Name,
        ArticleNumber,
        ChangeDate,
        CreateDate
    }
    public enum SortingTypes
    {
        Ascending,
        Descending
    }
    public delegate void SaveAction(bool IsChanged); 
    public enum ImportType
    {
        None,
        Part,
        Bar,
        Folder,
        Collapse
    }

    public enum PreviewType
    {
        DataGridView,
        ListBoxNormal,
        ListBoxLarge,
        None
    }
}
