/*
 * Backs the dialog shown when parts, bars or a whole folder are imported from one bar-definition
 * folder into another whose active library may already hold clashing items. The counts and
 * conflict lists are not stored: every property read rebuilds them from the source folder's
 * current selection and the target's active library. The command records the user's answer in
 * ReturnCode and then calls CompleteAction. OnApply reads that answer, maps it to an import
 * conflict behaviour, imports according to ImportType and refreshes the target folder, so it only
 * imports after the command has stored an answer it accepts.
 */
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter
{
    public class ConflictResolveVM : CommandVM
    {


        /// <summary>
        /// Filled on first access of CmdImportTypeSelect and reused afterwards.
        /// </summary>
        private ICommand _CmdImportTypeSelect;








        #region Constructors

        
        /// <summary>
        /// Stores the arguments as given without checks; the library name properties dereference
        /// ActiveLibrary on both folders when read.
        /// </summary>
        public ConflictResolveVM(BarDefFolderVM soureFolderVM, BarDefFolderVM targetFolderVM, ImportType type) : base()
        {
            SourceFolderVM = soureFolderVM;
            TargetFolderVM = targetFolderVM;
            ImportType = type;
        }



        #endregion



        #region Properties



        public BarDefFolderVM SourceFolderVM { get; }

        public BarDefFolderVM TargetFolderVM { get; }

        public string SourceLibraryName => SourceFolderVM.ActiveLibrary.Name;

        public string TargetLibraryName => TargetFolderVM.ActiveLibrary.Name;

        /// <summary>
        /// Chooses between two text entries depending on whether exactly one item conflicts; each
        /// read recomputes the full conflict count.
        /// </summary>
        public string ConflictMsg
        {
            get
            {
                return ConflictingItemsCount == 1
                           ? Text.DB["PLT_ConflictListDlg_016", "Es gibt"]
                           : Text.DB["PLT_ConflictListDlg_017", "Es gibt"];
            }
        }

        /// <summary>
        /// Part mode counts the target's conflicts for the selected parts, and Bar mode uses the
        /// helper that also counts nested parts; None, Folder and any other mode report zero.
        /// </summary>
        public int ConflictingItemsCount
        {
            get
            {
                switch (ImportType)
                {
                    case ImportType.None:
                        return 0;
                    case ImportType.Part:
                        return
                            TargetFolderVM.ActiveLibrary.GetConflictDefinitions(
                                SourceFolderVM.SelectedParts.Select(vm => vm.Part).ToList()).Count;
                    case ImportType.Bar:

                        return
                            GetConflictingDefinitionsCount(
                                SourceFolderVM.SelectedBars.Select(p => p.Definition as BarDefinition).ToList());
                    case ImportType.Folder:
                    default:
                        return 0;

                }

            }
        }

        /// <summary>
        /// In Bar mode this is the total number of parts across the selected bars, taken from the
        /// source library, not the number of bars.
        /// </summary>
        public int ImportingItemsCount
        {
            get
            {
                switch (ImportType)
                {
                    case ImportType.None:
                        return 0;
                    case ImportType.Part:
                        return (SourceFolderVM.SelectedParts.Count);
                    case ImportType.Bar:
                        return GetImportingItemsCount(SourceFolderVM.SelectedBars.Select(p => p.Definition as BarDefinition).ToList());
                    case ImportType.Folder:

                    default:
                        return 0;

                }
            }
        }



        public ImportType ImportType { get; }

        public DialogResult ReturnCode { get; private set; }


        #endregion



        #region Methods











        public ICommand CmdImportTypeSelect
        {
            get
            {
                // Built once and kept; its CanExecute always returns true.
                return _CmdImportTypeSelect ?? (_CmdImportTypeSelect = new RelayCommand(param =>
                    {
                        DialogResult returnCode;

                        // A parameter that is not a DialogResult is ignored and leaves ReturnCode
                        // unchanged.
                        if (param is DialogResult)
                        {
                            returnCode = (DialogResult)param;
                        }
                        else
                        {
                            return;
                        }

                        ReturnCode = returnCode;

                        // OK passes 0 to CompleteAction; every other answer passes 1.
                        CompleteAction(returnCode == DialogResult.OK ? 0 : 1);
                    },
                     param => true));
            }
        }











        /// <summary>
        /// Bars that already exist in the target are counted once per bar, while conflicting parts
        /// are de-duplicated by Id across all bars. Example: bar A exists in the target and has
        /// conflicting parts P and Q, and bar B is new but also conflicts on P; the parts P, Q, P
        /// reduce to 2, and with 1 bar the result is 3.
        /// </summary>
        private int GetConflictingDefinitionsCount(ICollection<BarDefinition> barDefs)
        {
            var conflictingParts = new List<IBarPartDefinition>();
            var conflictingBars = new List<IBarDefinition>();

            foreach (var barDef in barDefs)
            {
                if (TargetFolderVM.ActiveLibrary.IsDefExist(barDef))
                {
                    conflictingBars.Add(barDef);
                }

                foreach (var partDef in TargetFolderVM.ActiveLibrary.GetConflictDefinitions(barDef, true))
                {
                    conflictingParts.Add(partDef);
                }
            }

            return conflictingParts.GroupBy(x => x.Id).Select(y => y.First()).ToList().Count + conflictingBars.Count;
        }

        /// <summary>
        /// Adds up the source library's TotalPartsCount for each bar; an empty list gives 0.
        /// </summary>
        private int GetImportingItemsCount(ICollection<BarDefinition> barDefs)
        {
            int count = 0;
            foreach (var barDef in barDefs)
            {
                count += SourceFolderVM.ActiveLibrary.TotalPartsCount(barDef);
            }
            return count;
        }

        /// <summary>
        /// Rebuilt by GetBarConflicts on every read.
        /// </summary>
        public List<System.Tuple<BarDefinition, BarDefinition>> BarsConflicts => GetBarConflicts();

        /// <summary>
        /// returns list of tuples of sourceBar(in SourceFolder) - conflictingBar (in TargetFolder)
        /// </summary>
        private List<System.Tuple<BarDefinition, BarDefinition>> GetBarConflicts()
        {
            // A missing folder yields an empty list rather than an exception.
            if(SourceFolderVM == null || TargetFolderVM == null)
                return new List<System.Tuple<BarDefinition, BarDefinition>>();

            var result = new List<System.Tuple<BarDefinition, BarDefinition>>();

            foreach (var barVM in SourceFolderVM.SelectedBars)
            {
                if (TargetFolderVM.ActiveLibrary.IsDefExist(barVM.Definition))
                {
                    // Pairs the source definition with the target library's item that has the same
                    // Id.
                    result.Add(System.Tuple.Create(barVM.Definition as BarDefinition, TargetFolderVM.ActiveLibrary.FindItem(barVM.Id)));
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilt by GetPartsConflicts on every read.
        /// </summary>
        public List<System.Tuple<BarPartDefinition, BarPartDefinition>> PartsConflicts => GetPartsConflicts();


        /// <summary>
        /// returns list of tuples of sourcePart(in SourceFolder) - conflictingPart(in TargetFolder)
        /// </summary>
        private List<System.Tuple<BarPartDefinition, BarPartDefinition>> GetPartsConflicts()
        {
            if (SourceFolderVM == null || TargetFolderVM == null)
                return new List<System.Tuple<BarPartDefinition, BarPartDefinition>>();

            var result = new List<System.Tuple<BarPartDefinition, BarPartDefinition>>();

            foreach (var barVM in SourceFolderVM.SelectedBars)
            {
                foreach (var partDef in TargetFolderVM.ActiveLibrary.GetConflictDefinitions(barVM.Definition, true))
                {
                    // Pairs each conflicting part definition with the target library's part of the
                    // same Id.
                    result.Add(System.Tuple.Create(partDef as BarPartDefinition, TargetFolderVM.ActiveLibrary.FindPart(partDef.Id)));

                }
            }
            // Keeps only the first pair per part Id, so a part shared by several selected bars
            // appears once.
            return result.GroupBy(x => x.Item1.Id).Select(y => y.First()).ToList();

        }

        /// <summary>
        /// Rebuilds the whole conflict list just to test whether it is empty.
        /// </summary>
        public bool HasBarConflicts => BarsConflicts.Count > 0;

        /// <summary>
        /// Imports the selected parts, bars or the source folder into the target folder as the
        /// chosen answer says: Replace and Overwrite overwrite the conflicting items, Copy imports
        /// them as copies, Skip imports only the items without conflict. Cancel and SelfDecide
        /// import nothing here.
        /// </summary>
        protected override bool OnApply()
        {
            BarDefLibrary.ImportConflictBehavior behavior;
            switch (ReturnCode)
            {
                case DialogResult.Replace:
                case DialogResult.Overwrite:
                    behavior = BarDefLibrary.ImportConflictBehavior.Overwrite;
                    break;
                case DialogResult.Copy:
                    behavior = BarDefLibrary.ImportConflictBehavior.Copy;
                    break;
                case DialogResult.Skip:
                    behavior = BarDefLibrary.ImportConflictBehavior.ImportNonConflicts;
                    break;
                default:
                    // Any other answer returns false before anything is imported, so the target is
                    // not refreshed.
                    return false;
            }

            var target = TargetFolderVM.ActiveLibrary;
            var destination = TargetFolderVM.Folder;
            switch (ImportType)
            {
                case ImportType.Part:
                    var parts = SourceFolderVM.SelectedParts.Select(vm => vm.Part).ToList();
                    // The conflicts are computed once, before any part is imported, so imports
                    // within this loop do not change which parts are skipped.
                    var conflicts = target.GetConflictDefinitions(parts);
                    foreach (var part in parts)
                    {
                        // In Skip mode a part is left out when any conflict shares its Id; the
                        // other modes pass every part to Import.
                        if (behavior == BarDefLibrary.ImportConflictBehavior.ImportNonConflicts && conflicts.Any(conflict => conflict.Id == part.Id))
                            continue;
                        target.Import(part, destination, behavior);
                    }
                    break;
                case ImportType.Bar:
                    foreach (var bar in SourceFolderVM.SelectedBars.Select(vm => vm.Definition).ToList())
                    {
                        // In Skip mode a bar is left out if the bar itself exists in the target or
                        // if any of its parts conflict.
                        if (behavior == BarDefLibrary.ImportConflictBehavior.ImportNonConflicts
                            && (target.IsDefExist(bar) || target.GetConflictDefinitions(bar, true).Count > 0))
                            continue;
                        target.Import(bar, destination, behavior);
                    }
                    break;
                case ImportType.Folder:
                    // The whole source folder is handed to the library with the chosen behaviour;
                    // no per-item filtering happens here.
                    target.ImportFolder(SourceFolderVM.Folder, destination, behavior);
                    break;
                default:
                    return false;
            }

            // Reached only when an import branch ran, so the target folder is re-read after
            // changes.
            TargetFolderVM.Refresh();
            return true;
        }














        #endregion
















    }
}
