/*
 * Holds one language's label for a cut class and keeps the name it was created with. HasChanged
 * compares that first name with the current editable name.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class CutClassLabel
    {
        public string LanguageCode { get; }

        public string LanguageName { get; }

        public string UserSpecificName { get; set; }

        private string UserSpecificName_Original { get; }

        public CutClassLabel(string languageCode, string languageName, string userSpecificName)
        {
            LanguageCode = languageCode;
            LanguageName = languageName;
            UserSpecificName = UserSpecificName_Original = userSpecificName;
        }

        internal bool HasChanged()
        {
            // Both names go through the same MakeNameValid call, so an edit that comes out as the
            // same string counts as unchanged.
            return CommandVMs.EditCutClassLib.Helper.MakeNameValid(UserSpecificName_Original) != CommandVMs.EditCutClassLib.Helper.MakeNameValid(UserSpecificName);
        }
    }
}
