/*
 * Keeps item numbers for fastener definitions in the shared ItemNumbersDB store and persists it as
 * XML. The lookup key combines the part's key with its material, and PieceItemNumber values are
 * checked or removed by their string.
 */
using System;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.DB;

namespace PRIBEREN.Model.DB
{
    public class FastenerItemNumbersDB : ItemNumbersDB<FastenerDefinition>, IPieceItemNumbersDB<FastenerDefinition>
    {
        #region Protected methods

        protected override String GenerateKey(FastenerDefinition part)
        {
            return GetKey(part);
        }
        private static String GetKey(FastenerDefinition part)
        {
            // Example: Key "M8" with material "A2" gives "M8\A2", so one fastener in two materials
            // gets two entries.
            return part.Key + @"\" + part.Material.InternalName;
        }

        #endregion

        #region IProfileItemNumbersDB

        public bool Remove(PieceItemNumber itemNumber)
        {
            return RemoveItemNumber(itemNumber.Value);
        }

        public bool Has(PieceItemNumber itemNumber)
        {
            return HasItemNumber(itemNumber?.Value);
        }

        #endregion

        public static FastenerItemNumbersDB LoadFrom(String fullFileName)
        {
            // A missing or unreadable file yields an empty store, never null.
            return LoadFrom<FastenerItemNumbersDB>(fullFileName) ?? new FastenerItemNumbersDB();
        }
    }
}
