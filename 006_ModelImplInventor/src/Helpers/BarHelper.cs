/*
 * Resets and reassigns profile item numbers on a bar's segments and on the part definitions its
 * chains use, checking each against an item number database. ClearItemNumbers empties the numbers
 * the database rejects. UpdateItemNumbers then writes the database's values. ElementHelper runs
 * the clearing over all bars before any update.
 */
using IBar = PRIBEREN.Model.IBar;
using PRIBEREN.Model.Definitions.Properties;
using BarDefinition = PRIBEREN.Model.Definitions.BarDefinition;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model;
using PRIBEREN.Model.DB;

namespace Model.Impl.Inventor.Helpers
{
    static class BarHelper
    {
        internal static void ClearItemNumbers(IBar bar, IProfileItemNumbersDBReader db, bool strict)
        {
            foreach (var chain in bar.PartChains)
            {
                foreach (var segment in chain.Segments)
                {
                    // Strict mode clears a number the database does not know or judges invalid.
                    // Non-strict mode clears only a known number that is invalid. For example, an
                    // unknown number is kept in non-strict mode and cleared in strict mode.
                    if ((strict && (!db.Has(segment.Definition.ProfileItemNumber) || !db.IsItemNumberValid(segment.Definition))) || (!strict && db.Has(segment.Definition.ProfileItemNumber) && !db.IsItemNumberValid(segment.Definition)))
                    {
                        BarPartDefinition.ChangeItemNumber(segment.Definition as BarPartDefinition, ProfileItemNumber.Empty);

                        // The segment refreshes its own number after its definition was changed.
                        segment.RefreshItemNumber();
                    }
                }

                // The chain's used definitions get the same check, but no segment refresh follows.
                foreach (var segmentDef in chain.Definition.GetUsedDefinitions())
                {
                    if ((strict && (!db.Has(segmentDef.ProfileItemNumber) || !db.IsItemNumberValid(segmentDef))) || (!strict && db.Has(segmentDef.ProfileItemNumber) && !db.IsItemNumberValid(segmentDef)))
                    {
                        BarPartDefinition.ChangeItemNumber(segmentDef as BarPartDefinition, ProfileItemNumber.Empty);
                    }
                }


            }
        }
        internal static void UpdateItemNumbers(IBar bar, IProfileItemNumbersDBReader db)
        {
            foreach (var chain in bar.PartChains)
            {
                foreach (var segment in chain.Segments)
                {
                    var s = db.GetItemNumberValue(segment.Definition);
                    // A null value from the database leaves the segment's number as it is.
                    if (s != null)
                    {
                        var newPieceItemNumber = new ProfileItemNumber(s);

                        BarPartDefinition.ChangeItemNumber(segment.Definition as BarPartDefinition, newPieceItemNumber);

                        segment.RefreshItemNumber();
                    }
                }

                foreach (var segmentDef in chain.Definition.GetUsedDefinitions())
                {
                    
                    // Unlike segments, a used definition is renumbered only when the database
                    // knows its current number and finds it invalid.
                    if (db.Has(segmentDef.ProfileItemNumber) && !db.IsItemNumberValid(segmentDef))
                    {
                        var newPieceItemNumber = new ProfileItemNumber(db.GetItemNumberValue(segmentDef));
                        BarPartDefinition.ChangeItemNumber(segmentDef as BarPartDefinition, newPieceItemNumber);
                    }
                        
                    
                }


            }
        }


    }
}
