/*
 * Declares value sets for ERP selection, membrane kind, toolbar buttons, layer or hatch source,
 * position and normal selection, plus IPlattformFunctionality. That interface gives command view
 * models access to material and item pickers, distance prompts, hatch, layer and label settings,
 * and the loading and saving of DefinitionObject data.
 */
namespace PRIBEREN.ViewModels.CommandVMs
{
    #region -------------------------------- Commands ---------------------------------------

    public enum SelectionModeERP
    {
        None,
        Visibility,
        All
    }

    #endregion

    #region ------------------------------------- VM ----------------------------------------

    public enum MembraneType
    {
        Normal,
        Fitting,
        ObjectSelection
    }

    public enum ToolBarButtonType
    {
        New,
        Load,
        Save,
        SaveAs,
        SelectObject,
        FavoriteSave,
        FavoriteLoad,
        Forward,
        Backward,
        UseTemplate,
        SaveTemplate,
        DeleteTemplate,
    }
    /// <summary>
    /// Bound to one CommandVM through the settable OwnerVM.
    /// </summary>
    public interface IPlattformFunctionality
    {
        Core.CommandVM OwnerVM { get; set; }

        #region Material | Item | Npesc | Dimension

        string SelectMaterial(string currentMaterial);

        string SelectItemNumber(string currentItemNumber);

        string GetMaterialDisplayName(string mat);

        #endregion

        #region GUI-Functions

        /// <summary>
        /// Returns the distance as a Millimeter value, so callers get a unit-typed length.
        /// </summary>
        Model.Data.Units.Millimeter GetDistance(string prompt);  

        #endregion

        #region Label

        void EditHatchSettingsWithoutDlg(LayerHatchType hatchType, bool isHatch2);
        /// <summary>
        /// The WithoutDlg variants take the LayerHatchType as input and return nothing, while these
        /// return the chosen LayerHatchType.
        /// </summary>
        LayerHatchType EditHatchSettings(bool isHatch2);

        void EditLayerSettingsWithoutDlg(LayerHatchType hatchType);
        LayerHatchType EditLayerSettings();

        int EditLabelSettings();

        string GetObjLabelDisplayName();
        #endregion  

        #region File Handling

        /// <summary>
        /// Loading members return a DefinitionObject and Save and SaveAs report their outcome as
        /// bool, while the favorite and template save and delete members return nothing.
        /// </summary>
        Model.Data.Objects.DefinitionObject ReadDataObject();
        
        Model.Data.Objects.DefinitionObject Restore();

        bool Save();

        bool SaveAs();

        Model.Data.Objects.DefinitionObject SelectObject();

        Model.Data.Objects.DefinitionObject RestoreFavorite();

        void SaveFavorite();
        
        Model.Data.Objects.DefinitionObject UseTemplate();

        void SaveTemplate();

        void DeleteTemplate();


        #endregion

        string ReadItemNumber(Model.Data.Objects.DefinitionObject dataObject);

        string DlgInfoText();

        string DlgInfoTextView();
    }

    /// <summary>
    /// None is the first member, so an unset LayerHatchType reads as None.
    /// </summary>
    public enum LayerHatchType
    {
        None,
        System,
        Material,
        Specific
    }

    public enum PositionType
    {
        LeftUp,
        RightUp,
        LeftDown,
        RightDown
    }

    public enum SelectionModeForNormals
    {
        Face
    }
    #endregion
}
