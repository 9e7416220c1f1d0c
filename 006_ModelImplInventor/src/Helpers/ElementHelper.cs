/*
 * Checks an element's bars for parts of a given cut class, and renumbers bars and fasteners from
 * item number databases. The visible check compares segment display names with the names of
 * visible sub-occurrences in the bar. The other check only looks at each chain's cut class.
 * Renumbering runs in two passes: it first clears the numbers the database rejects across every
 * item, then writes the database values.
 */
using System.Collections.Generic;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using Model.Impl.Inventor.Fastener;
using System;

namespace Model.Impl.Inventor.Helpers
{
    public static class ElementHelper
    {
        internal static bool HasVisiblePartsOfCutClass(ElementImpl element, CutClass cutClass)
        {
            var elementDoc = element.InvOccurence.NativeDefinition;

            foreach (var bar in element.Bars)
            {
                var barOccurence = ComponentHelper.GetComponentOccurrence(bar);
                // A hidden bar is skipped along with all of its segments.
                if (!barOccurence.Visible)
                {
                    continue;
                }

                var occBarSegments = barOccurence.SubOccurrences;

                foreach (var chain in bar.PartChains)
                {
                   
                    // Compares the CutClass inside the chain's cut class entry.
                    if (!chain.CutClass.CutClass.Equals(cutClass))
                    {
                        continue;
                    }

                    foreach (IBarPartSegment bt in chain.Segments)
                    {
                        var barPartOccurence = bt as InstanceImpl;

                        // Segments that are not an InstanceImpl skip this visibility check but are
                        // still matched by name.
                        if (barPartOccurence !=null && !barPartOccurence.InvOccurence.NativeObj.Visible)
                            continue;
                        var displayname = bt.GetDisplayName(false);

                        
                        //Findet das Element 
                        foreach (ComponentOccurrence item in occBarSegments)
                        {
                            // A segment counts when its display name, built with the argument
                            // false, equals the name of a visible sub-occurrence, and the first
                            // such match returns true.
                            if (item.Visible && displayname.Equals(item.Name))
                            {
                                return true;
                           }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Ignores visibility and segments, so any chain with that cut class counts. An element
        /// without bars returns false.
        /// </summary>
        internal static bool HasPartsOfCutClass(ElementImpl element, CutClass cutClass)
        {
            foreach (var bar in element.Bars)
            {
                foreach (var chain in bar.PartChains)
                {
                    if (chain.CutClass.CutClass.Equals(cutClass))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a database from the part definitions that the latest bar definition uses, then
        /// runs the non-strict update. Numbers unknown to that database therefore survive the
        /// clearing pass.
        /// </summary>
        internal static void UpdateItemNumbers(ICollection<IBar> bars, IBarDefinition latestDefinition)
        {
            var usedPartDefs = PRIBEREN.Model.Helpers.BarDefinitionHelper.GetUsedPartDefinitions(latestDefinition);
            var db = new ProfileItemNumbersDB();
            foreach (var partDef in usedPartDefs)
            {
                db.Add(partDef);
            }

            UpdateItemNumbers(bars, db, strictClear: false);
        }


        public static void UpdateItemNumbers(ICollection<IBar> bars, IProfileItemNumbersDBReader db, bool strictClear)
        {
            foreach (var bar in bars)
            {
                // Every bar is cleared before any bar is updated.
                BarHelper.ClearItemNumbers(bar, db, strictClear);
            }
            foreach (var bar in bars)
            {
                BarHelper.UpdateItemNumbers(bar, db);
            }
        }

        /// <summary>
        /// sets all item numbers of fasteners, fotting etc
        /// </summary>
        public static void UpdateItemNumbers(ICollection<IFastener> fasteners, PRIBEREN.Model.DB.IPieceItemNumbersDBReader<FastenerDefinition> db)
        {
            foreach (var fastener in fasteners)
            {
                // Fasteners use the strict rule: an unknown or invalid number is emptied both on
                // the definition and on the occurrence.
                if (!db.Has(fastener.Definition.ItemNumber) || !db.IsItemNumberValid(fastener.Definition))
                {
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, PieceItemNumber.Empty);

                    (fastener as FastenerImpl).InvOccurence.Definition.SetItemNumber(PieceItemNumber.Empty);
                }
            }

            foreach (var fastener in fasteners)
            {
                var s = db.GetItemNumberValue(fastener.Definition);
                // A null value leaves the fastener as it is, so a number emptied in the first loop
                // stays empty.
                if (s != null)
                {
                    var newPieceItemNumber = new PieceItemNumber(s);

                    FastenerDefinition.ChangeItemNumber(fastener.Definition, newPieceItemNumber);

                    (fastener as FastenerImpl).InvOccurence.Definition.SetItemNumber(newPieceItemNumber);
                }
            }
        }
    }
}
