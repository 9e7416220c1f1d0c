/*
 * Presents the result of one ERP export: the status as localized text, the order id, and a table
 * of exported parts grouped by definition, each with an item status. All data is read from the
 * ERPProjectDataVM filled by ERPlusExportVM.Export. The table combines the project's parts
 * snapshot with the validation errors. IItemNumbersManager is used to find bar segments and
 * fasteners that have no item number.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ERPSystems;
using static PRIBEREN.ViewModels.CommandVMs.ERPlusExportVM;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class ERplusExportedDataVM : CommandVM
    {
        #region Fields

        private IItemNumbersManager _ItemNumbersManager;

        #endregion

        #region Constructors

        public ERplusExportedDataVM(ERPProjectDataVM model, ResultStatus resultStatus, IItemNumbersManager itemNumbersManager)
        {
            ExportedProject = model;
            Status = resultStatus;
            _ItemNumbersManager = itemNumbersManager;
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Applying the result view has nothing to do and always succeeds.
        /// </summary>
        protected override bool OnApply()
        {
            return true;
        }

        #endregion

        #region Properties

        public ERPProjectDataVM ExportedProject { get; }
        public ResultStatus Status { get; }

        /// <summary>
        /// ProjectNotFound inserts the project's name into the text, and statuses without a case,
        /// such as UnknowError, give an empty text.
        /// </summary>
        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case ResultStatus.ProjectIsEmpty:
                        return Text.DB["PLT_ERPlusExport_003", "Keine Einträge zum Exportieren vorhanden."];

                    case ResultStatus.InvalidItemNumbers:
                        return Text.DB["PLT_ERPlusExport_019", "Ungültige Artikel vorhanden."];

                    case ResultStatus.NoItemNumbers:
                        return Text.DB["PLT_ERPlusExport_005", "Keine Einträge zum Exportieren vorhanden."];

                    case ResultStatus.ProjectNotFound:
                        return String.Format(Text.DB["PLT_ERPlusExport_006", "Das Projekt mit dem Namen '{0}' wurde nicht gefunden."], ExportedProject.Name);

                    case ResultStatus.ConfictWithNotFinishedProject:
                        return Text.DB["PLT_ERPlusExport_007", "Das Projekt ist bereits abgeschlossen."];

                    case ResultStatus.OK:
                        return Text.DB["PLT_ERPlusExport_020", "Projekt erfolgreich exportiert."];
                    default: return String.Empty;
                }
            }
        }

        public bool IsExportSuccess => Status == ResultStatus.OK;
        public int OrderID => ExportedProject.OrderID;
        private List<IPart> Components => ExportedProject.ItemsExporting;
        private List<Tuple<IERPItem, ResultStatus>> ErrorComponents => ExportedProject.ERPValidationResult.Errors;
        /// <summary>
        /// Rebuilt on every read from the current snapshot and validation result.
        /// </summary>
        public List<ItemStatus> ExportedItemsCombined => MergeItemsAndResulStatus();

        /// <summary>
        /// Makes one row per part definition, keeping the first part seen for it and counting all
        /// parts with an equal definition. For parts A1 and A2 of definition A and B1 of definition
        /// B, the result has two rows with counts 2 and 1. Statuses are set only when the
        /// validation result has an error list.
        /// </summary>
        private List<ItemStatus> MergeItemsAndResulStatus()
        {
            List<ItemStatus> Combination = new List<ItemStatus>();
            foreach (var item in Components)
            {
                if (!Combination.Any((o) => o.IsSameItem(item)))
                {
                    ItemStatus newItemStatus = new ItemStatus { Item = item, Count = Components.Count((o) => o.Definition.Equals(item.Definition)) };
                    if (ErrorComponents != null)
                    {
                        // The match here is by Definition, and the Find below matches by
                        // Definition as well, so any failing part of that definition gives the
                        // row its status.
                        if (ErrorComponents.Any((o) => o.Item1.Source.Definition.Equals(item.Definition)))
                        {
                            var itemStatus = ErrorComponents.Find(o => o.Item1.Source.Definition.Equals(item.Definition));
                            newItemStatus.Status = itemStatus.Item2;
                        }
                        else if (item is IFastener fastener)
                        {
                            // Without a matching error, a missing item number marks the row
                            // NoItemNumbers. Fasteners and bar segments read it through the
                            // manager and other parts from their definition; rows that have a
                            // number keep the default status.
                            if (string.IsNullOrEmpty(_ItemNumbersManager.GetItemNumberValue(fastener.Definition)))
                                newItemStatus.Status = ResultStatus.NoItemNumbers;
                        }
                        else if (item is IBarPartSegment barPartSegment)
                        {
                            if (string.IsNullOrEmpty(_ItemNumbersManager.GetItemNumberValue(barPartSegment.Definition)))
                                newItemStatus.Status = ResultStatus.NoItemNumbers;
                        }
                        else if (string.IsNullOrEmpty(item.Definition.ItemNumber.Value))
                            newItemStatus.Status = ResultStatus.NoItemNumbers;

                    }
                    Combination.Add(newItemStatus);
                }
            }
            return Combination;
        }

        /// <summary>
        /// True only when validation produced at least one error entry.
        /// </summary>
        public bool HasError => ErrorComponents != null && ErrorComponents.Count > 0;

        public class ItemStatus
        {
            public IPart Item { get; set; }
            public int Count { get; set; }
            public ResultStatus Status { get; set; }

            /// <summary>
            /// Rows are keyed by definition, so different parts that share a definition fall into
            /// the same row.
            /// </summary>
            public bool IsSameItem(IPart source)
            {
                return Item.Definition.Equals(source.Definition);
            }
        }

        #endregion
    }
}
