using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Editors
{
    /// <summary>
    /// Measuring in the model while a profile or fastener window is open, implemented by the
    /// platform.
    /// </summary>
    public interface IGeometryEditor
    {
        /// <summary>A distance the user measures; Millimeter.Invalid when cancelled.</summary>
        Millimeter GetDistance();

        void Close();
    }
}
