/*
 * Keeps item numbers for profile bar parts and fasteners in two local database files in the
 * application's data folder. Each file is loaded lazily on first use and saved after each change
 * the database reports. Profile numbers are also checked against the current bar definition
 * library, and fastener numbers against the current object's source. CanChangeItemNumber and
 * ClearItemNumber combine these lookups with caller-supplied confirmation predicates before a
 * number is overwritten or deleted.
 */
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.Model.Application
{
    public class ItemNumbersManager : IItemNumbersManager
    {
        private readonly IApplication _App;

        public ItemNumbersManager(IApplication app)
        {
            _App = app;
        }


        /// <summary>
        /// Drops both cached databases so the next access reloads them from their files.
        /// </summary>
        public void Reset()
        {
            _LocalProfilesDB = null;
            _LocalFastenersDB = null;
        }


        #region Profiles
        /// <summary>
        /// The path is DataFolder plus the file name by plain concatenation, so DataFolder must
        /// already end with a separator.
        /// </summary>
        private ProfileItemNumbersDB LocalProfilesDB
        {
            get
            {
                if(_LocalProfilesDB == null)
                    _LocalProfilesDB = ProfileItemNumbersDB.LoadFrom(_App.Settings.DataFolder + "ProfilesItemNumber.indb");
                return _LocalProfilesDB;
            }
        }
        private ProfileItemNumbersDB _LocalProfilesDB;
        private bool SaveLocalProfilesDB()
        {
            return LocalProfilesDB.Save(_App.Settings.DataFolder + "ProfilesItemNumber.indb");
        }

        #endregion Profiles

        #region Fasteners
        private FastenerItemNumbersDB LocalFastenersDB
        {
            get
            {
                if (_LocalFastenersDB == null)
                    _LocalFastenersDB = FastenerItemNumbersDB.LoadFrom(_App.Settings.DataFolder + "FastenerItemNumber.indb");
                return _LocalFastenersDB;
            }
        }
        private FastenerItemNumbersDB _LocalFastenersDB;
        private bool SaveLocalFastenersDB()
        {
            return LocalFastenersDB.Save(_App.Settings.DataFolder + "FastenerItemNumber.indb");
        }

        #endregion Fasteners

        /// <summary>
        /// Moves a profile part between stores. Without a ProfileDefinitionKey, its number leaves
        /// the local database and the part goes to the bar definition library. With a key, it
        /// leaves the library and is added locally. A save happens only when the database reports a
        /// change, and the result is always true.
        /// </summary>
        public bool Add(IBarPartDefinition part)
        {
            if (part.ProfileDefinitionKey == null)
            {
                 if(LocalProfilesDB.Remove(part.ProfileItemNumber))
                    SaveLocalProfilesDB();

                _App?.CurrentBarDefLibrary?.Add(part);
            }
            else
            {
                _App?.CurrentBarDefLibrary?.Remove(part.ProfileItemNumber);

                if(LocalProfilesDB.Add(part))
                    SaveLocalProfilesDB();              
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when both the change and the save succeed; a failed change skips the save
        /// by short-circuit evaluation.
        /// </summary>
        public bool Add(FastenerDefinition part) => LocalFastenersDB.Add(part) && SaveLocalFastenersDB();


        public bool Remove(IBarPartDefinition part) => LocalProfilesDB.Remove(part) && SaveLocalProfilesDB();

        public bool Remove(FastenerDefinition part) => LocalFastenersDB.Remove(part) && SaveLocalFastenersDB();

        public bool Remove(ProfileItemNumber itemNumber) => LocalProfilesDB.Remove(itemNumber) && SaveLocalProfilesDB();

        public bool Remove(PieceItemNumber itemNumber) => LocalFastenersDB.Remove(itemNumber) && SaveLocalFastenersDB();


        /// <summary>
        /// The same string is tried first as a profile number, then as a piece number; null or
        /// empty is never found.
        /// </summary>
        public bool HasItemNumber(string value) => !string.IsNullOrEmpty(value) && (Has(new ProfileItemNumber(value)) || Has(new PieceItemNumber(value)));
        /// <summary>
        /// A null number or one without a value is never found.
        /// </summary>
        public bool Has(ProfileItemNumber itemNumber)
        {
            if (itemNumber?.HasValue == true)
            {
                if (LocalProfilesDB.Has(itemNumber) || _App?.CurrentBarDefLibrary?.ProfileItemNumbers?.Has(itemNumber) == true)
                    return true;
            }
            return false;
        }

        public bool Has(PieceItemNumber itemNumber)
        {
            if (itemNumber?.HasValue == true && LocalFastenersDB.Has(itemNumber))
                return true;

            return false;
        }

        /// <summary>
        /// Lookup order is the local database, then the current bar definition library, then the
        /// application's further library; the first non-null value wins.
        /// </summary>
        public string GetItemNumberValue(IBarPartDefinition part)
        {
            var local = LocalProfilesDB.GetItemNumberValue(part);
            return local ?? _App?.CurrentBarDefLibrary?.ProfileItemNumbers?.GetItemNumberValue(part) ?? _App.LogiKalLibrary?.ProfileItemNumbers?.GetItemNumberValue(part);
        }
        public string GetItemNumberValue(FastenerDefinition part) => LocalFastenersDB.GetItemNumberValue(part);



        /// <summary>
        /// A number found in neither store counts as valid; one found in a single store is judged
        /// by that store.
        /// </summary>
        public bool IsItemNumberValid(IBarPartDefinition part)
        {
            if (LocalProfilesDB.Has(part.ProfileItemNumber) && _App?.CurrentBarDefLibrary?.ProfileItemNumbers?.Has(part.ProfileItemNumber) == true) //duplicity
                return false; 

            if (LocalProfilesDB.Has(part.ProfileItemNumber))
                return LocalProfilesDB.IsItemNumberValid(part);

            if (_App?.CurrentBarDefLibrary?.ProfileItemNumbers?.Has(part.ProfileItemNumber) == true)
                return _App.CurrentBarDefLibrary.ProfileItemNumbers.IsItemNumberValid(part);

            return true;
        }
        /// <summary>
        /// Falls back to the current object's source fastener numbers when the local database lacks
        /// the number.
        /// </summary>
        public bool IsItemNumberValid(FastenerDefinition part)
        {
            if (LocalFastenersDB.Has(part.ItemNumber))
                return LocalFastenersDB.IsItemNumberValid(part);

            return _App.CurrentObject.Source.FastenerItemNumbers.IsItemNumberValid(part);
        }

        /// <summary>
        /// Always throws.
        /// </summary>
        public void Clear() => throw new System.Exception("Do not do it");


        /// <summary>
        /// Both predicates are required even when unused. With a number set, the change is refused
        /// only when the number exists, is invalid for this part and overwriting is declined.
        /// Without a number, a stored value other than null or empty means a deletion, so the
        /// delete predicate decides.
        /// </summary>
        public bool CanChangeItemNumber(IBarPartDefinition part, System.Predicate<ProfileItemNumber> overwriteConfirmationIfNeeded, System.Predicate<ProfileItemNumber> deleteConfirmationIfNeeded)
        {
            if (overwriteConfirmationIfNeeded == null)
                throw new System.Exception("overwriteConfirmationIfNeeded  == null");
            if (deleteConfirmationIfNeeded == null)
                throw new System.Exception("deleteConfirmationIfNeeded  == null");


            if (part.ProfileItemNumber.HasValue)
            {
                if (Has(part.ProfileItemNumber) && !IsItemNumberValid(part)
                    && !overwriteConfirmationIfNeeded(part.ProfileItemNumber))
                    return false;
            }
            else
            {
                var value = GetItemNumberValue(part);
                if (value == null || value == ProfileItemNumber.Empty.Value)
                    return true;
                
                if (!deleteConfirmationIfNeeded(part.ProfileItemNumber))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Same rules as the profile version, except that any non-null stored value asks for delete
        /// confirmation.
        /// </summary>
        public bool CanChangeItemNumber(FastenerDefinition part, System.Predicate<ItemNumber> overwriteConfirmationIfNeeded, System.Predicate<ItemNumber> deleteConfirmationIfNeeded)
        {
            if (overwriteConfirmationIfNeeded == null)
                throw new System.Exception("overwriteConfirmationIfNeeded  == null");
            if (deleteConfirmationIfNeeded == null)
                throw new System.Exception("deleteConfirmationIfNeeded  == null");


            if (part.ItemNumber.HasValue)
            {
                if (Has(part.ItemNumber) && !IsItemNumberValid(part)
                    && !overwriteConfirmationIfNeeded(part.ItemNumber))
                    return false;
            }
            else if (GetItemNumberValue(part) != null && !deleteConfirmationIfNeeded(part.ItemNumber))
                return false;

            return true;
        }

        /// <summary>
        /// A number without a value or not stored returns true with no action. A stored one is
        /// removed only if the predicate confirms; a null predicate counts as refusal.
        /// </summary>
        public bool ClearItemNumber(ProfileItemNumber itemNumber, System.Predicate<ProfileItemNumber> overwriteConfirmationIfNeeded)
        {
            if (itemNumber.HasValue && Has(itemNumber))
            {
                if (overwriteConfirmationIfNeeded != null && overwriteConfirmationIfNeeded(itemNumber))
                    Remove(itemNumber);
                else
                    return false;
            }
            return true;
        }
    }
}
