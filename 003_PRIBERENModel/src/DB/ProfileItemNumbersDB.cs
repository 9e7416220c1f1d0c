/*
 * Keeps item numbers for bar or profile definitions in the shared ItemNumbersDB store and persists
 * it as XML. Parts that share a profile definition key and material map to one entry. GetKey is
 * public so other code can build the same key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.DB;

namespace PRIBEREN.Model.DB
{
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    public class ProfileItemNumbersDB : ItemNumbersDB<IBarPartDefinition>, IProfileItemNumbersDB
    {
        #region Protected methods

        protected override String GenerateKey(IBarPartDefinition part)
        {
            return GetKey(part);
        }
        // Erzeugen des Keys für das Dictionary (Name des bauteils (ProfileDefinitionKey))
        // damit wird der hash/key des dictionaries erzeugt
        public static String GetKey(IBarPartDefinition part)
        {
            // A null part gives a null key here rather than an exception.
            if (part == null)
                return null;

            // With a profile key, "P50" and material "S1" give "P50\S1". With a null material the
            // result is "P50\", because concatenating null adds nothing. Without a profile key,
            // the part's own Id is the key, so such parts are stored one entry per part.
            string name = part.ProfileDefinitionKey?.Value;
            if (name == null)
                name = part.Id.Value.ToString();
            else
                name += @"\" + part.Material?.InternalName;

            return name;
        }

        #endregion

        #region IProfileItemNumbersDB

        public bool Remove(ProfileItemNumber itemNumber)
        {
            return RemoveItemNumber(itemNumber.Value);
        }

        public bool Has(ProfileItemNumber itemNumber)
        {
            return HasItemNumber(itemNumber?.Value);
        }

        #endregion

        public static ProfileItemNumbersDB LoadFrom(String fullFileName)
        {
            // A missing or unreadable file yields an empty store, never null.
            return LoadFrom<ProfileItemNumbersDB>(fullFileName) ?? new ProfileItemNumbersDB();
        }
}
}
