/*
 * Produces the status text for surface selection and list items for two of the surface selection
 * modes. GetSelectionText branches on a count of 0, 1 or more, then on the mode, and ends in
 * NotImplementedException when a count branch lacks the mode.
 */
using System;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.ControlVMs;

namespace PRIBEREN.ViewModels.CommandVMs.Interaction
{
  internal class SurfaceSelectionHelper
  {
    /// <summary>
    /// Unlike the axis helper, the one-item texts also go through string.Format, so a count of 1
    /// fills their {0}. Single and Multiple share every text, and only NeighborsOnly has its own
    /// keys.
    /// </summary>
    internal String GetSelectionText(SurfaceSelectionMode selectionMode, Int32 count)
    {
      switch (count)
      {
        case 0: switch (selectionMode)
        {
                case SurfaceSelectionMode.Single:             return Text.DB ["PLT_SurfaceSelectionHelper_006", "Flächen auswählen"];
                case SurfaceSelectionMode.Multiple:           return Text.DB ["PLT_SurfaceSelectionHelper_006", "Flächen auswählen"];
                case SurfaceSelectionMode.NeighborsOnly:      return Text.DB ["PLT_SurfaceSelectionHelper_009", "Verbundflächen auswählen:"];
        }
        break;
        case 1: switch (selectionMode)
        {
                case SurfaceSelectionMode.Single:             return string.Format (Text.DB ["PLT_SurfaceSelectionHelper_010", "{0} Fläche ausgewählt"], count);
                case SurfaceSelectionMode.Multiple:           return string.Format (Text.DB ["PLT_SurfaceSelectionHelper_010", "{0} Fläche ausgewählt"], count);
                case SurfaceSelectionMode.NeighborsOnly:      return string.Format (Text.DB ["PLT_SurfaceSelectionHelper_011", "{0} Verbundfläche ausgewählt"], count);
        }
        break;
        // Takes counts above one and negative counts alike, inserting the count into the plural
        // text.
        default: switch (selectionMode)
        {
                case SurfaceSelectionMode.Single:             return string.Format (Text.DB["PLT_SurfaceSelectionHelper_008", "{0} Flächen ausgewählt"], count);
                case SurfaceSelectionMode.Multiple:           return string.Format (Text.DB["PLT_SurfaceSelectionHelper_008", "{0} Flächen ausgewählt"], count);
                case SurfaceSelectionMode.NeighborsOnly:      return string.Format (Text.DB["PLT_SurfaceSelectionHelper_012", "{0} Verbundflächen ausgewählt"], count);
        }
        break;
      }
      throw new NotImplementedException (string.Format ("The selection mode {0} is not implemented.", selectionMode));
    }

    /// <summary>
    /// Created once per helper instance; no list item is made for Multiple.
    /// </summary>
    internal ListGridItemVM Single { get; } = new ListGridItemVM (SurfaceSelectionMode.Single, "../Resources/Selection/SingleSelection.ico", Text.DB ["PLT_SurfaceSelectionHelper_003", "Single"], false, true);
    internal ListGridItemVM NeighborsOnly { get; } = new ListGridItemVM (SurfaceSelectionMode.NeighborsOnly, "../Resources/Selection/Verlegemethode_Fassade.ico", Text.DB ["PLT_SurfaceSelectionHelper_005", "Combined Neighbors"], false, true);
  }
}
