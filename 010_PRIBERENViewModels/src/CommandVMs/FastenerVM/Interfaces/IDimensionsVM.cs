/*
 * Contract for a dimension view model: standard lengths with a selected one, a clamp size, and
 * read-only availability flags, length limit text, name and unit; INotifyPropertyChanged lets
 * bound views refresh when these change.
 */
using PRIBEREN.Model.Data.Units;
using System.Collections.Generic;
using System.ComponentModel;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces
{
    public interface IDimensionsVM : INotifyPropertyChanged
    {
        #region Properties

        List<Millimeter> StandardLengths { get; set; }

        bool IsStdLengthsAvailable { get; }

        Millimeter SelectedStdLength { get; set; }

        Millimeter ClampSize { get; set; }
        
        bool IsClampSizeAvailable { get; }

        string LengthLimit { get; }

        string DimensionName { get; }
        
        UnitTypes DimensionUnit { get; }

        #endregion
    }
}
