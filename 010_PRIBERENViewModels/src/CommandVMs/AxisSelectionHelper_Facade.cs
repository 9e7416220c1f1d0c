/*
 * Picks the prompt text shown during axis selection from the selection mode and the number of
 * items already picked, with strings looked up in Text.DB. The first switch returns the prompts
 * for counts 0 and 1 in each mode. Other counts fall through to a disabled message or a counted
 * format, and unhandled modes throw.
 */
using System;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.Interaction;

namespace PRIBEREN.ViewModels.CommandVMs
{
	internal class AxisSelectionHelper_Facade : AxisSelectionHelper
	{
		internal override string GetSelectionText(AxisSelectionMode selectionMode, int count)
		{
			switch (selectionMode)
			{
				case AxisSelectionMode.Edge:
				case AxisSelectionMode.LongEdge:
				{
					// Only counts 0 and 1 return here; larger counts break out to the counted
					// message below.
					if (count == 0)
						return Text.DB["PLT_CreateElement_015", "1. Kante wählen"];
					else if (count == 1)
						return Text.DB["PLT_CreateElement_016", "2. Kante wählen"];
						
					break;
				}
				case AxisSelectionMode.Face:
				{
					if (count == 0)
						return Text.DB["PLT_CreateBar_042", "Flächen auswählen"];
					else if (count == 1)
						return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
					
					break;
				}
				case AxisSelectionMode.BorderFace:
				{
					if (count == 0)
						return Text.DB["PLT_CreateBar_042", "Flächen auswählen"];
					else if (count == 1)
						return Text.DB["PLT_CreatePanel_010", "1 Fläche ausgewählt"];
					
					break;
				}
                
				case AxisSelectionMode.AdjacentEdges:
                {
					if (count == 0)
						return Text.DB["PLT_AxisSelectionHelper_001", "Benachbarte Kanten auswählen"];
					else if (count == 1)
						return Text.DB["PLT_CreateBar_020", "1 Kante ausgewählt"];
						
					break;
				}
			}
			
			// None with count 0 is the only path to the disabled text; None with a nonzero count
			// reaches the throw.
			if (count == 0 && selectionMode == AxisSelectionMode.None)
				return Text.DB["PLT_CreateBar_018", "Auswahl deaktiviert"];
			
			switch (selectionMode)
			{
				case AxisSelectionMode.Edge:
				case AxisSelectionMode.LongEdge:
				case AxisSelectionMode.Face:
				// Face and AdjacentEdges report their count as edges, so count 3 fills the edge
				// format with 3.
				case AxisSelectionMode.AdjacentEdges:
				{
					return String.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], count);
				}
				
				case AxisSelectionMode.BorderFace:
				{
					return String.Format(Text.DB["PLT_CreateBar_045", "{0} Flächen ausgewählt"], count);
				}
			}
			
			// Reached for None with a nonzero count, or for any mode not listed in the switches.
			throw new NotImplementedException(String.Format("The selection mode {0} is not implemented.", selectionMode));
		}
	}
}
