/*
 * Refreshes item numbers on bars and fasteners, and replaces bar variants whose definitions
 * changed. Item-number updates run in two passes over the whole collection: first numbers are
 * cleared against the database, then new ones are assigned from it. UpdateBars copies a bar's
 * variant and hands it to the bar's parent when the bar definition, or a version of any part
 * definition it uses, differs from the supplied ones.
 */
using PRIBEREN.Model.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using IPartChain = PRIBEREN.Model.IBarPartChain;


namespace PRIBEREN.Model.Helpers
{
    public class ElevationHelper
    {
        /// <summary>
        /// Builds a database from the part definitions used by the given definition, then runs the
        /// two-pass update with non-strict clearing.
        /// </summary>
        public static void UpdateItemNumbers(ICollection<IBar> bars, IBarDefinition latestDefinition)
        {
            // Gather all part definitions
            var defs = BarDefinitionHelper.GetUsedPartDefinitions(latestDefinition);
            ProfileItemNumbersDB db = new ProfileItemNumbersDB();
            foreach (var def in defs)
                db.Add(def);

            UpdateItemNumbers(bars, db, false);
        }

        public static void UpdateItemNumbers(ICollection<IBar> bars, IProfileItemNumbersDBReader db, bool strictClear)
        {
            // Every bar is cleared before any bar is updated.
            foreach(var bar in bars)
            {
                BarHelper.ClearItemNumbers(bar, db, strictClear);
            }

            foreach (var bar in bars)
            {
                BarHelper.UpdateItemNumbers(bar, db);
            }
        }

        public static void UpdateItemNumbers(ICollection<IFastener> fasteners, IPieceItemNumbersDBReader<FastenerDefinition> db)
        {
            foreach (var f in fasteners)
            {
                // An item number is cleared when the database lacks it or rejects it for this
                // definition; RefreshItemNumber lets the fastener pick up the change.
                if (!db.Has(f.Definition.ItemNumber) || !db.IsItemNumberValid(f.Definition))
                {
                    FastenerDefinition.ChangeItemNumber(f.Definition, PieceItemNumber.Empty);
                    f.RefreshItemNumber();
                }
            }
            
            foreach (var f in fasteners)
            {
                // Fasteners for which the database returns no value keep whatever the first pass
                // left.
                var itemNumber = db.GetItemNumberValue(f.Definition);
                if (itemNumber != null)
                {
                    var itemN = new PieceItemNumber(itemNumber);
                    FastenerDefinition.ChangeItemNumber(f.Definition,  itemN);
                    f.RefreshItemNumber();
                }
            }    
        }
        
        public static void UpdateBars(ICollection<IBar> bars, ICollection<IBarDefinition> barDefinitions, ICollection<IBarPartDefinition> partDefinitions)
        {
            foreach (var bar in bars)
            {
                IBarVariantDefinition modificatedVariant = null;
                
                // A changed bar definition takes precedence, and its variant is copied onto the
                // new definition. Otherwise a part-version change gives a copy passed null instead
                // of a definition.
                var barDefinition = barDefinitions?.FirstOrDefault(d => d.Id == bar.Definition.Id);
                if (PRIBEREN.Model.Definitions.BarDefinitionHelper.IsModificationOf(bar.Definition, barDefinition))
                {
                    modificatedVariant = bar.Variant.Copy(barDefinition);
                }
                else if (ArePartsModificated(bar, partDefinitions))
                {
                    modificatedVariant = bar.Variant.Copy(null);
                }

                if (modificatedVariant != null)
                    bar.Parent.UpdateBar(bar.Id, modificatedVariant, false);
            }
        }

        /// <summary>
        /// A part counts as changed when a supplied definition with the same Id has a different
        /// VersionID. Parts absent from the collection, or a null collection, count as unchanged.
        /// </summary>
        static bool ArePartsModificated(IBar bar, ICollection<IBarPartDefinition> partDefinitions)
        {
            foreach (var chain in bar.PartChains)
            {
                foreach (IBarPartDefinition partDef in chain.Definition.GetUsedDefinitions())
                {
                    // Compare Version to find update
                    IBarPartDefinition modified =
                        partDefinitions?.FirstOrDefault(p => p.Id == partDef.Id);
                    if (modified != null && modified.VersionID != partDef.VersionID)
                        return true;
                }
            }

            return false;
        }
    }
}
