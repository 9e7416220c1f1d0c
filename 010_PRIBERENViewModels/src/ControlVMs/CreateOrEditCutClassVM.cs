/*
 * Drives a dialog that either creates a new cut class or renames and relabels an existing one,
 * depending on whether an existing CutClassInfo is passed in. The constructor fixes the mode and
 * seeds German and English label entries and an internal name. CanApply checks the name against
 * the forbidden names and, in edit mode, requires an actual change. OnApply normalizes the name
 * and labels with Helper.MakeNameValid and hands them to the cut class manager as a pending
 * creation or rename. The results are then exposed through NewOrEditedCutClass, NewName and
 * LanguageLabels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Application;
using PRIBEREN.Model.Application.CutClassesManagement;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.CommandVMs.EditCutClassLib;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class CreateOrEditCutClassVM : CommandVM
    {
        public CreateOrEditCutClassVM(ICutClassLibManager cutClassManager, CutClassInfo cutClassInfoToEdit, IReadOnlyList<string> forbiddenNames = null)
        {
            _CutClassesManager = cutClassManager ?? throw new ArgumentNullException(nameof(cutClassManager));

            var cutClass = cutClassInfoToEdit?.CutClass;

            // In create mode cutClass is null, so both entries start without a display name.
            CutClassLabels = new List<CutClassLabel>()
            {
                new CutClassLabel("de", Culture.DE_Name, cutClass?.GetDisplayName("de")),
                new CutClassLabel("en", Culture.EN_Name, cutClass?.GetDisplayName("en")),
            };

            // Without an explicit list, every current name in the manager is forbidden, including
            // the edited class's own name and those applied since; CanApply only checks collisions
            // when the name actually changed.
            _ForbiddenNames = forbiddenNames;

            if (cutClassInfoToEdit == null)
            {
                _Mode = Mode.Create;

                string cutClassName = Text.DB["PLT_CreateOrEditCutClass_001", "Neue Klasse"];
                string newName = cutClassName;
                // Tries the base name, then suffixes 2, 3 and so on, for as many rounds as there
                // are forbidden names. N names can block at most N of the N+1 candidates, so the
                // final candidate is free. Example: with "X" and "X 2" forbidden, i=0 turns "X"
                // into "X 2", then i=1 turns it into "X 3".
                for (int i = 0; i < ForbiddenNames.Count; i++)
                {
                    if (ForbiddenNames.Contains(newName))
                        newName = $"{cutClassName} {i + 2}";
                }
                InternalName = newName;
            }
            else
            {
                _Mode = Mode.Edit;

                // Edit mode dereferences cutClassInfoToEdit.CutClass, so it must be non-null here;
                // the info is kept for later comparison and renaming.
                InternalName = cutClass.Name;
                CutClassInfo = cutClassInfoToEdit;
            }

            NotifyPropertyChanged(nameof(CutClassLabels));
        }

        /// <summary>
        /// Fixed once in the constructor by whether an existing class was passed in.
        /// </summary>
        private enum Mode
        {
            Create,
            Edit
        }

        #region Properties

        public string InternalName { get; set; }

        private CutClassInfo CutClassInfo { get; }

        public ICollection<CutClassLabel> CutClassLabels { get; }

        public CutClassInfo NewOrEditedCutClass { get; private set; }

        public string NewName { get; private set; }

        /// <summary>
        /// When no explicit list was given, a fresh list is built from the manager on every access.
        /// </summary>
        private IReadOnlyList<string> ForbiddenNames => _ForbiddenNames ?? (from existingCutClass in _CutClassesManager.CurrentItems select existingCutClass.Name).ToList();

        public IReadOnlyDictionary<string, string> LanguageLabels { get; private set; }


        public CutClass TemporaryCutClass { get; private set; }

        #endregion

        #region Methods

        protected override bool CanApply(out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(InternalName))
            {
                errorMessage = Text.DB["PLT_CreateOrEditCutClass_002", "Der angegebene Name ist ungültig."];
                return false;
            }

            string nameExistsMessage = Text.DB["PLT_CreateOrEditCutClass_003", "Der Name ist bereits vorhanden."];
            
            // The normalized form is what will be stored, so that is the form checked against the
            // forbidden names.
            bool nameExists = ForbiddenNames.Contains(Helper.MakeNameValid(InternalName)); 

            if (_Mode == Mode.Create)
            {
                if(nameExists)
                {
                    errorMessage = nameExistsMessage;
                    return false;
                }
            }
            else // Edit
            {
                // Both sides are normalized, so an input that MakeNameValid maps back to the
                // original counts as unchanged and is never rejected for matching the class's own
                // name.
                bool isNameChanged = Helper.MakeNameValid(InternalName) != Helper.MakeNameValid(CutClassInfo.CutClass.Name);

                if(isNameChanged)
                {
                    if(nameExists)
                    {
                        errorMessage = nameExistsMessage;
                        return false;
                    }
                }

                // A rename or any label change is enough; with neither, applying is refused.
                if(!isNameChanged && !HasChangedLanguageLabels())
                {
                    errorMessage = Text.DB["PLT_CreateOrEditCutClass_004", "Keine Änderungen."];
                    return false;
                }
            }
                      
            // errorMessage is cleared even if base.CanApply then returns false.
            errorMessage = "";
            return base.CanApply();
        }

        protected override bool OnApply()
        {
            // Blank label entries are left out rather than stored as empty. The keys are the fixed
            // codes de and en, so Add never meets a duplicate.
            var labels = new Dictionary<string, string>();
            foreach (var entry in CutClassLabels)
            {
                var name = entry.UserSpecificName;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    labels.Add(entry.LanguageCode, Helper.MakeNameValid(name));
                }
            }

            string validatedName = Helper.MakeNameValid(InternalName);

            if (_Mode == Mode.Create)
            {
                // Create registers the new class with the manager and also publishes the label
                // dictionary through LanguageLabels.
                NewOrEditedCutClass = _CutClassesManager.MarkForCreation(validatedName, labels);
                NewName = validatedName;
                LanguageLabels = labels;
            }
            else //Edit
            {
                // Edit returns the same info object and leaves LanguageLabels unassigned. The
                // rename is marked even when only the labels changed, because the labels are
                // passed along with it.
                NewOrEditedCutClass = CutClassInfo;
                NewName = validatedName;
                _CutClassesManager.MarkForRenaming(CutClassInfo, validatedName, labels);
            }

            return true;
        }

        private bool HasChangedLanguageLabels()
        {
            // With no original class to compare against, the labels count as changed.
            if (CutClassInfo is null)
                return true;

            foreach (var label in CutClassLabels)
            {
                if (label.HasChanged())
                    return true;
            }

            return false;
        }

        #endregion

        #region Fields

        private readonly ICutClassLibManager _CutClassesManager;
        private readonly IReadOnlyList<string> _ForbiddenNames;
        private readonly Mode _Mode;

        #endregion
    }
}
