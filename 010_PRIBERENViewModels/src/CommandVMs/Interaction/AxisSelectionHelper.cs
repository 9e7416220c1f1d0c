/*
 * Produces the status text shown while axes are being picked, and the list items offering each
 * axis selection mode. GetSelectionText picks a text by selection count, split into zero, one and
 * more, and then by mode, fetching it from Text.DB by key. Counts above one are inserted into the
 * text with string.Format. The facade subclass overrides only the text method, so it inherits the
 * same list items and differs only in its prompts for Edge and LongEdge.
 */
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using System;

namespace PRIBEREN.ViewModels.CommandVMs.Interaction
{
  /// <summary>
  /// Words edge selection as numbered steps. With no edge picked it asks for the first edge, and
  /// with one picked it asks for the second, where the base class asks for edges and reports one
  /// edge selected. Every other mode and count pair gives the same text as the base.
  /// </summary>
  internal class AxisSelectionHelperFacade : AxisSelectionHelper
  {
    /// <summary>
    /// Tests the count first and the mode second, so a mode must be listed in each count branch to
    /// get a text there.
    /// </summary>
    internal override String GetSelectionText(AxisSelectionMode selectionMode, Int32 count)
    {
      switch (count)
      {
        case 0:
        {
          switch (selectionMode)
          {
            case AxisSelectionMode.Edge:                    return Text.DB["PLT_CreateElement_015", "1. Kante wählen"];
            case AxisSelectionMode.LongEdge:                return Text.DB["PLT_CreateElement_015", "1. Kante wählen"];
            case AxisSelectionMode.Face:                    return Text.DB["PLT_CreateBar_042", "Flächen auswählen"];
            case AxisSelectionMode.BorderFace:              return Text.DB["PLT_CreateBar_042", "Flächen auswählen"];
            case AxisSelectionMode.AdjacentEdges:           return Text.DB["PLT_AxisSelectionHelper_001", "Benachbarte Kanten auswählen"];
            case AxisSelectionMode.None:                    return Text.DB["PLT_CreateBar_018", "Auswahl deaktiviert"];
          }
          // Reached when the mode has no case here; break leaves the outer switch and falls
          // through to the exception below.
          break;
        }
        case 1:
        {
          switch (selectionMode)
          {
            case AxisSelectionMode.Edge:                    return Text.DB["PLT_CreateElement_016", "2. Kante wählen"];
            case AxisSelectionMode.LongEdge:                return Text.DB["PLT_CreateElement_016", "2. Kante wählen"];
            case AxisSelectionMode.Face:                    return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
            case AxisSelectionMode.BorderFace:              return Text.DB["PLT_CreatePanel_010", "1 Fläche ausgewählt"];
            case AxisSelectionMode.AdjacentEdges:           return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
          }
          break;
        }
        // Handles any count other than 0 or 1, including negative counts; for example, count 3 in
        // BorderFace mode fills the faces-selected text with 3.
        default:
        {
          switch (selectionMode)
          {
            case AxisSelectionMode.Edge:                    return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
            case AxisSelectionMode.LongEdge:                return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
            case AxisSelectionMode.Face:                    return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
            case AxisSelectionMode.BorderFace:              return string.Format(Text.DB["PLT_CreateBar_045", "{0} Flächen ausgewählt"], count);
            case AxisSelectionMode.AdjacentEdges:           return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
          }
          break;
        }
      }
      // Thrown for every mode missing from the branch of its count, such as None with one or more
      // items selected.
      throw new NotImplementedException(string.Format("The selection mode {0} is not implemented.", selectionMode));
    }

  }

  /// <summary>
  /// Default helper for axis selection, holding one list item per offered mode and a virtual text
  /// method that AxisSelectionHelperFacade replaces.
  /// </summary>
  internal class AxisSelectionHelper
  {
    /// <summary>
    /// Has the same lookup shape as the override, count branch first and then mode; any pair
    /// without a case ends in NotImplementedException.
    /// </summary>
    internal virtual String GetSelectionText(AxisSelectionMode selectionMode, Int32 count)
    {
      switch (count)
      {
        case 0:
        {
          switch (selectionMode)
          {
              case AxisSelectionMode.Edge:            return Text.DB["PLT_CreateBar_040", "Kanten auswählen"];
              case AxisSelectionMode.LongEdge:        return Text.DB["PLT_CreateBar_040", "Kanten auswählen"];
              case AxisSelectionMode.Face:            return Text.DB["PLT_CreateBar_042", "Flächen auswählen"];
              case AxisSelectionMode.BorderFace:      return Text.DB["PLT_CreateBar_042", "Flächen auswählen"];
              case AxisSelectionMode.AdjacentEdges:   return Text.DB["PLT_AxisSelectionHelper_001", "Benachbarte Kanten auswählen"];
              // None is handled only here, for a count of zero.
              case AxisSelectionMode.None:            return Text.DB["PLT_CreateBar_018", "Auswahl deaktiviert"];
          }
          break;
        }

        case 1:
        {
          switch (selectionMode)
          {
              case AxisSelectionMode.Edge:                    return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
              case AxisSelectionMode.LongEdge:                return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
              case AxisSelectionMode.Face:                    return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
              case AxisSelectionMode.BorderFace:              return Text.DB["PLT_CreatePanel_010", "1 Fläche ausgewählt"];
              case AxisSelectionMode.AdjacentEdges:           return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
          }
          break;
        }

        // Counts of two or more and negative counts share this branch; for example, count 4 in
        // Edge mode fills the {0} of the edges-selected text with 4.
        default:
        {
          switch (selectionMode)
          {
              case AxisSelectionMode.Edge:                    return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
              case AxisSelectionMode.LongEdge:                return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
              case AxisSelectionMode.Face:                    return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
              case AxisSelectionMode.BorderFace:              return string.Format(Text.DB["PLT_CreateBar_045", "{0} Flächen ausgewählt"], count);
              case AxisSelectionMode.AdjacentEdges:           return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
          }
          break;
        }
      }
      throw new NotImplementedException(string.Format("The selection mode {0} is not implemented.", selectionMode));
    }

    /// <summary>
    /// Each item pairs a mode with an icon path and a Text.DB label, and all five pass the same
    /// trailing flags. The initializers create the items once per helper instance, and no item is
    /// made for None.
    /// </summary>
    internal ListGridItemVM ShortEdge { get; } = new ListGridItemVM(AxisSelectionMode.Edge, "../Resources/Selection/SelectShortEdge.ico", Text.DB["PLT_CreateBar_008", "Kurze Kante"], false, true);
    internal ListGridItemVM LongEdge { get; } = new ListGridItemVM(AxisSelectionMode.LongEdge, "../Resources/Selection/SelectLongEdge.ico", Text.DB["PLT_CreateBar_009", "Lange Kante"], false, true);
    internal ListGridItemVM Face { get; } = new ListGridItemVM(AxisSelectionMode.Face, "../Resources/Selection/SelectFace.ico", Text.DB["PLT_CreateBar_010", "Fläche"], false, true);
    internal ListGridItemVM BorderFace { get; } = new ListGridItemVM(AxisSelectionMode.BorderFace, "../Resources/Selection/SelectTwoFaces.ico", Text.DB["PLT_CreateBar_038", "Fläche mit Abstand"], false, true);
    internal ListGridItemVM AdjacentEdges { get; } = new ListGridItemVM(AxisSelectionMode.AdjacentEdges, "../Resources/Selection/SelectAdjacentEdges.ico", Text.DB["PLT_AxisSelectionHelper_002", "Benachbarte Kanten"], false, true);
  }
}
