/*
 * Declares the kinds of cut class library and the contract for a manager that creates, renames,
 * deletes and lists cut classes. Rename and Delete report their result as a bool, and each has a
 * matching Can check that takes a CutClassInfo. The interface keeps no state itself, so any order
 * between the Mark methods, Reset and ApplyChanges rests with the implementing class.
 */
using System.Collections.Generic;

using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Application.CutClassesManagement;

namespace PRIBEREN.Model.Application
{
    /// <summary>
    /// Default is pinned to 0, so Local, CurrentElement and CurrentBarDefLibrary take 1, 2 and 3 in
    /// declaration order.
    /// </summary>
    public enum CutClassLibraryType
    {
        Default = 0,
        Local,
        CurrentElement,
        CurrentBarDefLibrary
    }

    public interface ICutClassLibManager
    {
        // Read Access
        CutClass CreateCutClass(string internalName,  Dictionary<string, string> languageLabels);
        IReadOnlyCollection<CutClass> CurrentItems { get; }
        
        //info
        bool CanRenameName(CutClassInfo cutClassInfo);
        bool CanRenameDisplayNames(CutClassInfo cutClassInfo);

        // Write Access
        bool Rename(CutClassInfo cutClassInfo, string newName, IReadOnlyDictionary<string, string> newLanguageLabels);
        bool Rename(CutClass cutClass, string newName, IReadOnlyDictionary<string, string> newLanguageLabels);
        
        bool CanDelete(CutClassInfo cutClassInfo);
        bool Delete(CutClassInfo cutClassInfo);

        //info
        IReadOnlyCollection<CutClassInfo> GetCutClassesWithInfo();

        void Reset();
        CutClassInfo MarkForCreation(string name, IReadOnlyDictionary<string, string> newLanguageLabels);
        void MarkForRenaming(CutClassInfo cutClassInfo, string newName, IReadOnlyDictionary<string, string> newLanguageLabels);
        void ApplyChanges();
    }
}
