namespace PRIBEREN.Model.Libraries
{
    #region Enumerations

    /// <summary>
    /// The possible data types of norm lib data.
    /// </summary>
    public enum NormDataType
    {
        /// <summary>
        /// A category entry.
        /// </summary>
        Category = 0,

        /// <summary>
        /// A group entry
        /// </summary>
        Group = 1,

        /// <summary>
        /// A norm entry.
        /// </summary>
        Norm = 2,

        /// <summary>
        /// No specified type.
        /// </summary>
        None = 3,

        /// <summary>
        /// A norm product entry, labelled by its mark instead of its prefix.
        /// </summary>
        NormProduct = 4
    } // end of NormDataType enum

    /// <summary>
    /// Defines the primary insert point of a norm bar.
    /// </summary>
    public enum NormBarInsertPosition
    {
        /// <summary>
        /// Values are stored as numbers, so the order and numbering must not change; NullPoint is
        /// zero.
        /// </summary>
        NullPoint = 0,
        BottomLeft = 1,
        CenterLeft = 2,
        TopLeft = 3,
        BottomCenter = 4,
        Center = 5,
        TopCenter = 6,
        BottomRight = 7,
        CenterRight = 8,
        TopRight = 9,
        /// <summary>
        /// Used when the insert point matches none of the named grid positions.
        /// </summary>
        Different = 10
    } // end of NormBarInsertPosition enum

    #endregion
}
