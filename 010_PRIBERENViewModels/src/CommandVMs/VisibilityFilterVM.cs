/*
 * Lets the user choose which parts of an elevation are shown: bar segments grouped by cut class,
 * panels and fasteners, optionally narrowed by material or item number. The constructor gathers
 * every bar, panel and fastener of the elevation, and IsAllSelected picks between those and
 * SelectedInstances as the working set. A selection change either restores a saved property group
 * or runs UpdateParts, UpdateFilter and UpdateVisibility in that order, each reading what the
 * previous one built. Part items call back into this view model, and FindInstancesWithVisibility
 * turns the resulting state into per-instance visibilities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;

using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.ViewModels.ControlVMs;

namespace PRIBEREN.ViewModels.CommandVMs {
    /// <summary>
    /// The command view model for filtering visible parts.
    /// </summary>
    public class VisibilityFilterVM : CommandVM
    {
        #region -- fields

        /// <summary>
        /// Single panel and fastener group items, created once in the constructor and re-added to
        /// Parts by every UpdateParts call instead of being recreated, with their visibility
        /// overwritten from the first matching instance.
        /// </summary>
        private readonly PartItem _PanelItem;
        private readonly PartItem _FastenerItem;

        /// <summary>
        /// An enum field starts at its first member, FilterCategory.None, so no material or item
        /// number narrowing applies until a category is chosen.
        /// </summary>
        private FilterCategory _SelectedFilter;
        /// <summary>
        /// When true, parts with an empty item number stay visible under the item number filter;
        /// UpdateFilter resets it to false on every rebuild.
        /// </summary>
        private bool _WithoutItemNumber;
        private bool _IsAllSelected;
        private bool _AreOtherObjectsHidden;
        private ICommand _CmdClearSelection;

        #endregion

        #region -- public properties

        /// <summary>
        /// Gets all instances.
        /// </summary>
        protected IReadOnlyCollection<ContextDependentInstance> AllInstances { get; }
            = new List<ContextDependentInstance>();

        /// <summary>
        /// Gets the selected instances.
        /// </summary>
        protected IReadOnlyCollection<IInstanceRef> SelectedInstances { get; set; }
            = new List<IInstanceRef>();

        /// <summary>
        /// Gets the filter items.
        /// </summary>
        public ICollection<Tuple<FilterCategory, string>> Filters { get; }
            = new List<Tuple<FilterCategory, string>>
            {
                Tuple.Create(FilterCategory.None, Text.DB["PLT_VisibilityFilter_003", "Keiner"]),
                Tuple.Create(FilterCategory.Material, Text.DB["PLT_VisibilityFilter_004", "Material"]),
                Tuple.Create(FilterCategory.ItemNumber, Text.DB["PLT_VisibilityFilter_005", "Artikelnummer"]),
            };

        /// <summary>
        /// Top-level list entries: one CutClassItem per distinct cut class, plus at most one panel
        /// item and one fastener item. The setter only notifies when a different list object is
        /// assigned, so items added to the current list need an explicit NotifyPropertyChanged.
        /// </summary>
        private ICollection<PartItem> _Parts = new List<PartItem>();
        /// <summary>
        /// Gets or sets the parts.
        /// </summary>
        [Persistent]
        public ICollection<PartItem> Parts
        {
            get => _Parts;
            set
            {
                if (_Parts != value)
                {
                    _Parts = value;
                    NotifyPropertyChanged(nameof(Parts));
                }
            }
        }

        /// <summary>
        /// Rebuilt by UpdateFilter from the materials of part groups that are fully visible; every
        /// rebuilt item starts unchecked.
        /// </summary>
        private ICollection<MaterialItem> _Materials = new List<MaterialItem>();
        /// <summary>
        /// Gets or sets the materials.
        /// </summary>
        [Persistent]
        public ICollection<MaterialItem> Materials
        {
            get => _Materials;
            set
            {
                if (_Materials != value)
                {
                    _Materials = value;
                    NotifyPropertyChanged(nameof(Materials));
                }
            }
        }

        /// <summary>
        /// Rebuilt by UpdateFilter from the item numbers of part groups that are fully visible;
        /// empty numbers are left out and handled by WithoutItemNumber.
        /// </summary>
        private ICollection<ItemNumberItem> _ItemNumbers = new List<ItemNumberItem>();
        /// <summary>
        /// Gets or sets the itemnumbers.
        /// </summary>
        [Persistent]
        public ICollection<ItemNumberItem> ItemNumbers
        {
            get => _ItemNumbers;
            set
            {
                if (_ItemNumbers != value)
                {
                    _ItemNumbers = value;
                    NotifyPropertyChanged(nameof(ItemNumbers));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected filter.
        /// </summary>
        [Persistent]
        public FilterCategory SelectedFilter
        {
            get => _SelectedFilter;
            set
            {
                if (_SelectedFilter != value)
                {
                    _SelectedFilter = value;
                    // Both filter grid visibilities depend on SelectedFilter, so their bindings
                    // are refreshed together with it.
                    NotifyPropertyChanged(nameof(MaterialFilterVisibility));
                    NotifyPropertyChanged(nameof(ItemNumberFilterVisibility));
                    NotifyPropertyChanged(nameof(SelectedFilter));
                }
            }
        }

        /// <summary>
        /// Gets the visibility of the list of parts.
        /// </summary>
        public Visibility PartsVisibility
        {
            get
            {
                // Counts whole instances from the active source, not the segments GetSubInstances
                // expands them into; one selected bar with three segments still counts as one.
                if (IsAllSelected ? AllInstances.Count > 0 : SelectedInstances.Count > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the material filter grid.
        /// </summary>
        public Visibility MaterialFilterVisibility
        {
            get
            {
                // Shown only when the material category is chosen and at least one material was
                // collected; an empty list collapses the grid even under the material filter.
                if (SelectedFilter == FilterCategory.Material)
                {
                    if (Materials.Count > 0)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility of the item number filter grid.
        /// </summary>
        public Visibility ItemNumberFilterVisibility
        {
            get
            {
                // Same rule as for the material grid, applied to the item number list.
                if (SelectedFilter == FilterCategory.ItemNumber)
                {
                    if (ItemNumbers.Count > 0)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Tri-state summary of Parts as computed by CompareVisibilities: true or false when all
        /// parts agree, null when they differ or when Parts is empty.
        /// </summary>
        private bool? _AreAllPartsVisible = false;
        /// <summary>
        /// Gets or sets if all items of the panel items are visible or not.
        /// </summary>
        public bool? AreAllPartsVisible
        {
            get => _AreAllPartsVisible;
            set
            {
                if (_AreAllPartsVisible != value)
                {
                    // The new value is stored before the loop because each part change calls back
                    // into UpdateVisibility. Example with three hidden parts set to true: after
                    // the first part the summary becomes null, the second leaves it null, and the
                    // third sets it back to true, so the final value matches the parts.
                    _AreAllPartsVisible = value;
                    // Null only ever comes from the recompute of mixed parts and is never pushed
                    // down to the parts.
                    if (value != null)
                    {
                        foreach (var item in Parts)
                        {
                            // Parts that already match are skipped, which avoids firing their
                            // callbacks, each of which rebuilds the filter lists.
                            if (item.IsVisible != value.Value)
                            {
                                item.IsVisible = value.Value;
                            }
                        }
                    }
                    NotifyPropertyChanged(nameof(AreAllPartsVisible));
                }
            }
        }

        /// <summary>
        /// Gets or sets if parts without an itemnumber should be filtered or not.
        /// </summary>
        public bool WithoutItemNumber
        {
            get => _WithoutItemNumber;
            set
            {
                if (_WithoutItemNumber != value)
                {
                    _WithoutItemNumber = value;
                    NotifyPropertyChanged(nameof(WithoutItemNumber));
                }
            }
        }

        /// <summary>
        /// Starts true, so individual parts can be selected until IsAllSelected is set.
        /// </summary>
        private bool _IsSelectionEnabled = true;
        /// <summary>
        /// Gets or sets if an instance/instances can be selected in the model or not.
        /// </summary>
        public bool IsSelectionEnabled
        {
            get => _IsSelectionEnabled;
            set
            {
                if (_IsSelectionEnabled != value)
                {
                    _IsSelectionEnabled = value;
                    // Either way the flag flips, the StartSelection hook runs without a
                    // preselection and then OnSelectionChanged rebuilds all lists.
                    StartSelection(null);
                    OnSelectionChanged();
                    NotifyPropertyChanged(nameof(IsSelectionEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets if all instances are selected.
        /// </summary>
        public bool IsAllSelected
        {
            get => _IsAllSelected;
            set
            {
                if (_IsAllSelected != value)
                {
                    _IsAllSelected = value;
                    // No rebuild is started here directly; switching the source relies on the
                    // IsSelectionEnabled setter, which only runs OnSelectionChanged when that flag
                    // really changes.
                    IsSelectionEnabled = !value;
                }
            }
        }

        #region -- persistent properties

        /// <summary>
        /// Gets or sets if the visibility of all objects except one or more known objects should be changed.
        /// </summary>
        [Persistent]
        public bool AreOtherObjectsHidden
        {
            get => _AreOtherObjectsHidden;
            set
            {
                if (_AreOtherObjectsHidden != value)
                {
                    _AreOtherObjectsHidden = value;
                    NotifyPropertyChanged(nameof(AreOtherObjectsHidden));
                }
            }
        }

        #endregion -- persistent properties

        /// <summary>
        /// Gets the description text of the parts selected in the model.
        /// </summary>
        public string SelectionText
        {
            get
            {
                // Whole instances are counted: with IsAllSelected and five gathered instances the
                // result is "5 " followed by the plural text, one instance gives the singular text
                // and zero the empty text.
                var numSelected = IsAllSelected ? AllInstances.Count : SelectedInstances.Count;

                if (numSelected == 1)
                {
                    return Text.DB["PLT_VisibilityFilter_006", "1 Bauteil ausgewählt"];
                }
                else if (numSelected > 1)
                {
                    return $"{numSelected} {Text.DB["PLT_VisibilityFilter_007", "Bauteile ausgewählt"]}";
                }

                return Text.DB["PLT_VisibilityFilter_008", "Kein Bauteil ausgewählt"];
            }
        }

        /// <summary>
        /// Gets the command to clear the model selection.
        /// </summary>
        public ICommand CmdClearSelection
        {
            get
            {
                // Created on first access and reused afterwards; executing it calls the
                // ClearSelection hook, which does nothing in this class.
                if(_CmdClearSelection == null)
                {
                    _CmdClearSelection = new RelayCommand(o => ClearSelection());
                }
                return _CmdClearSelection;
            }
        }

        #endregion

        #region -- constructors

        /// <summary>
        /// Initializes a new instance of the VisibilityFilterVM class.
        /// </summary>
        /// <param name="elevation">The current selected elevation.</param>
        public VisibilityFilterVM(IElementRef elevation)
        {
            // Both group items start hidden; UpdateParts overwrites their IsVisible from the first
            // panel or fastener each time it runs.
            _PanelItem = new PartItem(PartType.Panel,
                                      PanelSide.Undefined,
                                      Text.DB["PLT_VisibilityFilter_001", "Füllungen"],
                                      false,
                                      UpdateFilter,
                                      UpdateVisibility,
                                      NotifyParts);
            _FastenerItem = new PartItem(PartType.Fastener,
                                         PanelSide.Undefined,
                                         Text.DB["PLT_VisibilityFilter_002", "Verbindungsteile"],
                                         false,
                                         UpdateFilter,
                                         UpdateVisibility,
                                         NotifyParts);

            // Bars, panels and fasteners are appended in that order; bars stay whole here and are
            // only split into segments later by GetSubInstances.
            var list = new List<ContextDependentInstance>();
            list.AddRange(ModelRequester.GetBars(elevation));
            list.AddRange(ModelRequester.GetPanels(elevation));
            list.AddRange(ModelRequester.GetFasteners(elevation));
            // AllInstances has no setter, so this assignment in the constructor is the only one.
            AllInstances = list;

            // OnSelectionChanged and LoadPersistentPartsAndFilter both check PersistentPropertyVM
            // for null, so until this line runs they take their fallback paths.
            this.PersistentPropertyVM = new PersistentPropertyVM(this, nameof(VisibilityFilterVM));
        }

        #endregion

        #region -- events

        /// <summary>
        /// Handles a changed selection.
        /// </summary>
        protected void OnSelectionChanged()
        {
            // A saved group is reapplied only when one other than the default is selected and
            // there are no unsaved edits; otherwise the lists are rebuilt with their default
            // visibilities.
            if (PersistentPropertyVM != null && !PersistentPropertyVM.IsDirty && !PersistentPropertyVM.IsDefaultSelected)
            {
                LoadPersistentPartsAndFilter(PersistentPropertyVM.SelectedPropertyGroup);
            }
            else
            {
                // The order matters: UpdateFilter reads the IsVisible of Parts and
                // UpdateVisibility summarises Parts, so both need the freshly built part list.
                UpdateParts();
                UpdateFilter();
                UpdateVisibility();
            }

            // SelectionText is raised here because the counts it is based on may have changed with
            // the selection.
            RefreshWindow();
            NotifyPropertyChanged(nameof(SelectionText));
        }

        #endregion

        #region -- methods

        /// <summary>
        /// Starts the selection of parts in the active view of the model.
        /// </summary>
        /// <param name="preSelection">The preselected instances before the selection window is opened.</param>
        protected virtual void StartSelection(IReadOnlyCollection<IInstanceRef> preSelection) { }

        /// <summary>
        /// Clears all selected parts in the active view of the model.
        /// </summary>
        protected virtual void ClearSelection() { }

        /// <summary>
        /// Gets all sub parts of a given enumration of instances.
        /// </summary>
        /// <param name="instances">The enumeration of instances.</param>
        private IEnumerable<IInstanceRef> GetSubInstances(IEnumerable<IInstanceRef> instances)
        {
            // The body of an iterator runs lazily, so this null check fires on the first
            // enumeration, not when the method is called.
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            foreach (var instance in instances)
            {
                // Bars are replaced by their segments, panels and fasteners pass through
                // unchanged, and any other instance type is dropped.
                if (instance is IBar bar)
                {
                    foreach (var barPart in bar.Segments())
                    {
                        yield return barPart;
                    }
                }
                else if(instance is IPanel panel)
                {
                    yield return panel;
                }
                else if(instance is IFastener fastener)
                {
                    yield return fastener;
                }
            }
        }

        /// <summary>
        /// Gets all instances with the visibility set to zero.
        /// </summary>
        /// <param name="instances">All collected instances.</param>
        protected virtual IEnumerable<Tuple<IInstanceRef, bool>> AssignVisibilityToInstances(IEnumerable<IInstanceRef> instances)
        {
            // The base behaviour pairs every instance with false; an override can supply each
            // instance's real state, which UpdateParts uses to seed the group items.
            if(instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            foreach (var instance in instances)
            {
                yield return Tuple.Create(instance, false);
            }
        }

        #region -- parts

        /// <summary>
        /// Updates the list of parts in the 'Parts' property.
        /// </summary>
        protected void UpdateParts()
        {
            // A new list replaces the old one, so items of the previous selection are dropped;
            // items added below raise no change notification, hence the explicit ones at the end.
            Parts = new List<PartItem>();

            // IsAllSelected chooses between every gathered instance and the current model
            // selection; bars are expanded to their segments.
            var subInstances = GetSubInstances(IsAllSelected ? AllInstances.Select(i => i.Reference) : SelectedInstances);

            foreach (var instance in AssignVisibilityToInstances(subInstances))
            {
                var reference = instance.Item1;
                // Segments are grouped by the cut class of their definition occurrence; the first
                // segment of a class creates its item with that segment's visibility.
                if (reference is IBarPartSegment barPart) // is bar part
                {
                    var cutClass = Parts.OfType<CutClassItem>().FirstOrDefault(item => item.CutClass == barPart.DefinitionOccurence.CutClass);
                    if (cutClass == null)
                    {
                        cutClass = new CutClassItem(barPart.DefinitionOccurence.CutClass,
                                                    barPart.DefinitionOccurence.CutClass.PanelSide,
                                                    barPart.DefinitionOccurence.CutClass.CutClass.DisplayName,
                                                    instance.Item2,
                                                    UpdateFilter,
                                                    UpdateVisibility,
                                                    NotifyParts);
                        Parts.Add(cutClass);
                    }
                    else
                    {
                        // A later member with a different visibility marks the group as mixed.
                        // Example: visibilities false, true, false give an item that starts false,
                        // turns null at the second segment and stays null at the third.
                        if (instance.Item2 != cutClass.IsVisible)
                        {
                            cutClass.IsVisible = null;
                        }
                    }
                }
                else if (instance.Item1 is IPanel panel)
                {
                    // All panels share the reused _PanelItem; its IsVisible is set before it is
                    // added, so the callbacks it fires still see Parts without it.
                    var panelItem = Parts.FirstOrDefault(item => item.PartType == PartType.Panel);
                    if (panelItem == null)
                    {
                        _PanelItem.IsVisible = instance.Item2;
                        Parts.Add(_PanelItem);
                    }
                    else
                    {
                        if (instance.Item2 != panelItem.IsVisible)
                        {
                            panelItem.IsVisible = null;
                        }
                    }
                }
                else if (instance.Item1 is IFastener fastener)
                {
                    // Same scheme as for panels, using _FastenerItem.
                    var fastenerItem = Parts.FirstOrDefault(item => item.PartType == PartType.Fastener);
                    if (fastenerItem == null)
                    {
                        _FastenerItem.IsVisible = instance.Item2;
                        Parts.Add(_FastenerItem);
                    }
                    else
                    {
                        if (instance.Item2 != fastenerItem.IsVisible)
                        {
                            fastenerItem.IsVisible = null;
                        }
                    }
                }
            }

            // The sorted copy is assigned as a new list, which also notifies through the setter.
            Parts = SortParts(Parts).ToList();
            NotifyPropertyChanged(nameof(Parts));
            NotifyPropertyChanged(nameof(PartsVisibility));
        }

        /// <summary>
        /// Orders items with a defined PanelSide first (false sorts before true), then by PanelSide
        /// value, then Base cut classes, then Sealing ones, then the rest, and finally by display
        /// name. Example: on the same side a Base item precedes a Sealing item, and the panel and
        /// fastener groups, whose side is Undefined, follow every item with a defined side.
        /// </summary>
        private IOrderedEnumerable<PartItem> SortParts(ICollection<PartItem> parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException(nameof(parts));
            }

            return parts.OrderBy(item => item.PanelSide == PanelSide.Undefined)
                        .ThenBy(item => item.PanelSide)
                        .ThenByDescending(item => item is CutClassItem cutClass && cutClass.CutClass.CutClass == CutClass.Base)
                        .ThenByDescending(item => item is CutClassItem cutClass && cutClass.CutClass.CutClass == CutClass.Sealing)
                        .ThenBy(item => item.DisplayName);
        }

        #endregion

        #region -- material and itemnumber

        /// <summary>
        /// Updates the list of materials in the 'Materials' property.
        /// and the list of itemnumbers in the 'ItemNumbers' property.
        /// </summary>
        protected void UpdateFilter()
        {
            // All three filter values are reset, so earlier material and item number choices are
            // lost and the new items start unchecked. Since every PartItem visibility change calls
            // this method, toggling a part also clears these choices.
            Materials = new List<MaterialItem>();
            ItemNumbers = new List<ItemNumberItem>();
            WithoutItemNumber = false;

            var subInstances = GetSubInstances(IsAllSelected ? AllInstances.Select(i => i.Reference) : SelectedInstances);

            foreach (var instance in subInstances)
            {
                if (instance is IBarPartSegment barPart) // is bar part
                {
                    // Only groups whose IsVisible is exactly true contribute; hidden and mixed
                    // (null) groups add nothing to the filter lists.
                    if (Parts.OfType<CutClassItem>().Any(item => item.IsVisible == true && item.CutClass == barPart.DefinitionOccurence.CutClass))
                    {
                        // A bar definition can have several profiles, each adding its own
                        // material.
                        foreach (var profile in barPart.Definition.Profiles)
                        {
                            TryAddMaterial(profile.Material);
                        }

                        TryAddItemNumber(barPart.Definition.ItemNumber);
                    }

                }
                else if (instance is IPanel panel)
                {
                    if (Parts.Any(item => item.PartType == PartType.Panel && item.IsVisible == true))
                    {
                        TryAddItemNumber(panel.Definition.ItemNumber);

                        foreach (var part in panel.Definition.Parts)
                        {
                            // Layers of type FillingGas add no material.
                            if (part.LayerType != PanelLayerType.FillingGas)
                            {
                                TryAddMaterial(part.Material);
                            }
                        }
                    }
                }
                else if (instance is IFastener fastener)
                {
                    if (Parts.Any(item => item.PartType == PartType.Fastener && item.IsVisible == true))
                    {
                        TryAddMaterial(fastener.Definition.Material);
                        TryAddItemNumber(fastener.Definition.ItemNumber);
                    }
                }
            }

            // Sorted copies replace the lists and notify through the setters; the grid
            // visibilities are raised as well because they depend on the list counts.
            Materials = Materials.OrderBy(item => item.DisplayName).ToList();
            ItemNumbers = ItemNumbers.OrderBy(item => item.DisplayName).ToList();

            NotifyPropertyChanged(nameof(Materials));
            NotifyPropertyChanged(nameof(ItemNumbers));
            NotifyPropertyChanged(nameof(MaterialFilterVisibility));
            NotifyPropertyChanged(nameof(ItemNumberFilterVisibility));
        }

        private void TryAddMaterial(Material material)
        {
            // Null materials are ignored, and a material already listed, compared with ==, is not
            // added twice; the new item is labelled with the material's DisplayName and starts
            // unchecked.
            if (material == null)
            {
                return;
            }

            if (!Materials.Any(item => item.Material == material))
            {
                Materials.Add(new MaterialItem(material, material.DisplayName, NotifyMaterials));
            }
        }

        private void TryAddItemNumber(ItemNumber itemNumber)
        {
            // Null and ItemNumber.Empty are not listed; parts without a number are governed by
            // WithoutItemNumber instead. The label is the number's Value.
            if (itemNumber == null || itemNumber == ItemNumber.Empty)
            {
                return;
            }

            if (!ItemNumbers.Any(item => item.ItemNumber == itemNumber))
            {
                ItemNumbers.Add(new ItemNumberItem(itemNumber, itemNumber.Value, NotifyItemNumbers));
            }
        }

        #endregion

        #region -- visibility

        /// <summary>
        /// Updates the visibility
        /// </summary>
        protected void UpdateVisibility()
        {
            // Assigning the recomputed summary pushes nothing to the parts, because a non-null
            // value can only result when every part already has it.
            AreAllPartsVisible = CompareVisibilities();
        }

        private bool? CompareVisibilities()
        {
            // The first item's value is the reference and any difference yields null. Examples:
            // [true, true] gives true, [false, null] gives null, and an empty Parts gives null
            // through the null-conditional access.
            var first = Parts.FirstOrDefault()?.IsVisible;
            foreach (var part in Parts)
            {
                if (first != part.IsVisible)
                {
                    return default(bool?);
                }
            }
            return first;
        }

        /// <summary>
        /// Gets an enumeration of instances with the calculated visibilities.
        /// </summary>
        protected IEnumerable<Tuple<IInstanceRef, bool>> FindInstancesWithVisibility()
        {
            // Yields an (instance, visible) pair per segment, panel or fastener of the active
            // source; instances whose group item is missing or mixed yield nothing. The sequence
            // is lazy, so Parts and the filters are read when it is enumerated.
            var instances = GetSubInstances(IsAllSelected ? AllInstances.Select(i => i.Reference) : SelectedInstances);

            foreach (var instance in instances)
            {
                if (instance is IBarPartSegment barPart)
                {
                    var item = FindBarPartVisibility(barPart);
                    if (item != null)
                    {
                        yield return item;
                    }
                }
                else if (instance is IPanel panel)
                {
                    var item = FindPanelVisibility(panel);
                    if (item != null)
                    {
                        yield return item;
                    }
                }
                else if (instance is IFastener fastener)
                {
                    var item = FindFastenerVisibility(fastener);
                    if (item != null)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// A missing or mixed cut class item gives null and a hidden one gives false; a visible
        /// item is then narrowed by the selected material or item number filter, or stays true when
        /// no filter is selected.
        /// </summary>
        private Tuple<IInstanceRef, bool> FindBarPartVisibility(IBarPartSegment barPart)
        {
            var definition = barPart.Definition;
            var cutClass = Parts.OfType<CutClassItem>().FirstOrDefault(item => item.CutClass == barPart.DefinitionOccurence.CutClass);

            if (cutClass == null)
            {
                return null;
            }
            if (cutClass.IsVisible == null)
            {
                return null;
            }

            if (cutClass.IsVisible == false)
            {
                return Tuple.Create((IInstanceRef)barPart, false);
            }

            if (SelectedFilter == FilterCategory.Material)
            {
                var foundMaterial = false;
                // The segment stays visible if at least one of its profiles has a checked
                // material; a definition with no profiles is hidden under this filter.
                foreach (var profile in definition.Profiles)
                {
                    if (Materials.Any(item => item.Material == profile.Material && item.IsVisible))
                    {
                        foundMaterial = true;
                        break;
                    }
                }

                if (!foundMaterial)
                {
                    return Tuple.Create((IInstanceRef)barPart, false);
                }
                else
                {
                    return Tuple.Create((IInstanceRef)barPart, true);
                }
            }
            else if (SelectedFilter == FilterCategory.ItemNumber)
            {
                // An empty item number never appears in ItemNumbers, so WithoutItemNumber alone
                // decides for these segments.
                if (definition.ItemNumber == ItemNumber.Empty)
                {
                    if (!WithoutItemNumber)
                    {
                        return Tuple.Create((IInstanceRef)barPart, false);
                    }
                    else
                    {
                        return Tuple.Create((IInstanceRef)barPart, true);
                    }
                }

                // Otherwise the segment's own number must be listed and checked.
                if (!ItemNumbers.Any(item => item.ItemNumber == definition.ItemNumber && item.IsVisible))
                {
                    return Tuple.Create((IInstanceRef)barPart, false);
                }
                else
                {
                    return Tuple.Create((IInstanceRef)barPart, true);
                }
            }
            else
            {
                // IsVisible is true at this point, since null and false returned earlier.
                return Tuple.Create((IInstanceRef)barPart, (bool)cutClass.IsVisible);
            }
        }

        /// <summary>
        /// Same decision as for bar segments, based on the single panel group item.
        /// </summary>
        private Tuple<IInstanceRef, bool> FindPanelVisibility(IPanel panel)
        {
            // The lookup already skips a mixed panel item, so a mixed group yields null through
            // the first check below.
            var panelItem = Parts.FirstOrDefault(item => item.PartType == PartType.Panel && item.IsVisible != null);

            if (panelItem == null)
            {
                return null;
            }
            if (panelItem.IsVisible == null)
            {
                return null;
            }

            if (panelItem.IsVisible == false)
            {
                return Tuple.Create((IInstanceRef)panel, false);
            }

            if (SelectedFilter == FilterCategory.Material)
            {
                // A panel stays visible if any checked material is used by any part of its
                // definition; here every part is compared, FillingGas layers included.
                if (!Materials.Any(matItem => panel.Definition.Parts.Any(part => part.Material == matItem.Material) && matItem.IsVisible))
                {
                    return Tuple.Create((IInstanceRef)panel, false);
                }
                else
                {
                    return Tuple.Create((IInstanceRef)panel, true);
                }
            }
            else if (SelectedFilter == FilterCategory.ItemNumber)
            {
                if (panel.Definition.ItemNumber == ItemNumber.Empty)
                {
                    if (!WithoutItemNumber)
                    {
                        return Tuple.Create((IInstanceRef)panel, false);
                    }
                    else
                    {
                        return Tuple.Create((IInstanceRef)panel, true);
                    }
                }

                if (!ItemNumbers.Any(item => item.ItemNumber == panel.Definition.ItemNumber && item.IsVisible))
                {
                    return Tuple.Create((IInstanceRef)panel, false);
                }
                else
                {
                    return Tuple.Create((IInstanceRef)panel, true);
                }
            }
            else
            {
                return Tuple.Create((IInstanceRef)panel, (bool)panelItem.IsVisible);
            }
        }

        /// <summary>
        /// Same decision for fasteners; the material filter compares the definition's single
        /// material.
        /// </summary>
        private Tuple<IInstanceRef, bool> FindFastenerVisibility(IFastener fastener)
        {
            var fastenerItem = Parts.FirstOrDefault(item => item.PartType == PartType.Fastener && item.IsVisible != null);

            if (fastenerItem == null)
            {
                return null;
            }
            if (fastenerItem.IsVisible == null)
            {
                return null;
            }

            if (fastenerItem.IsVisible == false)
            {
                return Tuple.Create((IInstanceRef)fastener, false);
            }

            if (SelectedFilter == FilterCategory.Material)
            {
                if (!Materials.Any(item => item.Material == fastener.Definition.Material && item.IsVisible))
                {
                    return Tuple.Create((IInstanceRef)fastener, false);
                }
                else
                {
                    return Tuple.Create((IInstanceRef)fastener, true);
                }
            }
            else if (SelectedFilter == FilterCategory.ItemNumber)
            {
                // Fasteners compare against PieceItemNumber.Empty rather than ItemNumber.Empty.
                if (fastener.Definition.ItemNumber == PieceItemNumber.Empty)
                {
                    if (!WithoutItemNumber)
                    {
                        return Tuple.Create((IInstanceRef)fastener, false);
                    }
                    else
                    {
                        return Tuple.Create((IInstanceRef)fastener, true);
                    }
                }

                if (!ItemNumbers.Any(item => item.ItemNumber == fastener.Definition.ItemNumber && item.IsVisible))
                {
                    return Tuple.Create((IInstanceRef)fastener, false);
                }
                else
                {
                    return Tuple.Create((IInstanceRef)fastener, true);
                }
            }
            else
            {
                return Tuple.Create((IInstanceRef)fastener, (bool)fastenerItem.IsVisible);
            }
        }

        #endregion

        /// <summary>
        /// These helpers are handed to the items as callbacks so that a change inside an item
        /// refreshes the binding of the whole list.
        /// </summary>
        private void NotifyParts()
        {
            NotifyPropertyChanged(nameof(Parts));
        }

        private void NotifyMaterials()
        {
            NotifyPropertyChanged(nameof(Materials));
        }

        private void NotifyItemNumbers()
        {
            NotifyPropertyChanged(nameof(ItemNumbers));
        }

        /// <summary>
        /// Loads the persistent properties.
        /// </summary>
        /// <param name="group">The persistent group returned from the database.</param>
        public override void PersistentPropertiesLoaded(PersistentPropertyGroup group)
        {
            // The base class handles the group first; the part, material and item number
            // visibilities are then overlaid onto lists rebuilt from the current selection.
            base.PersistentPropertiesLoaded(group);

            LoadPersistentPartsAndFilter(group);
        }

        /// <summary>
        /// Saved values are matched onto current items: cut class items by CutClass, panel and
        /// fastener items by PartType, materials by Material and item numbers by ItemNumber. Saved
        /// entries without a current counterpart are ignored, and current items without a saved
        /// match keep their rebuilt value.
        /// </summary>
        private void LoadPersistentPartsAndFilter(PersistentPropertyGroup group)
        {
            // Without a PersistentPropertyVM nothing is rebuilt or restored.
            if (this.PersistentPropertyVM == null)
            {
                return;
            }

            // Rebuilding first makes the saved values land on the items of the current selection.
            UpdateParts();
            UpdateFilter();

            var persistentParts = group.FirstOrDefault(item => item.Name == nameof(Parts));
            var persistentMaterials = group.FirstOrDefault(item => item.Name == nameof(Materials));
            var persistentItemNumbers = group.FirstOrDefault(item => item.Name == nameof(ItemNumbers));

            // Parts are restored before materials and item numbers because each part IsVisible
            // change calls UpdateFilter, which recreates Materials and ItemNumbers with unchecked
            // items; restoring those first would be undone.
            if (persistentParts != null)
            {
                // A value of any other type is skipped without error.
                if (persistentParts.Value is List<PartItem> partsFromDB)
                {
                    var persistentCutClasses = partsFromDB.OfType<CutClassItem>();

                    foreach (var part in Parts)
                    {
                        if (part is CutClassItem cutClassItem)
                        {
                            var matchingPersistentCutClass = persistentCutClasses.FirstOrDefault(item => item.CutClass == cutClassItem.CutClass);
                            if (matchingPersistentCutClass != null)
                            {
                                cutClassItem.IsVisible = matchingPersistentCutClass.IsVisible;
                            }
                        }
                        else
                        {
                            // Panel and fastener items exist at most once per type, so PartType
                            // alone identifies their saved counterpart.
                            var matchingPersistentPartItem = partsFromDB.FirstOrDefault(item => item.PartType == part.PartType);
                            if (matchingPersistentPartItem != null)
                            {
                                part.IsVisible = matchingPersistentPartItem.IsVisible;
                            }
                        }
                    }
                }
            }

            if (persistentMaterials != null)
            {
                if (persistentMaterials.Value is List<MaterialItem> materialsFromDB)
                {
                    foreach (var material in Materials)
                    {
                        var matchingPersistentMaterial = materialsFromDB.FirstOrDefault(item => item.Material == material.Material);
                        if (matchingPersistentMaterial != null)
                        {
                            material.IsVisible = matchingPersistentMaterial.IsVisible;
                        }
                    }
                }
            }

            if (persistentItemNumbers != null)
            {
                if (persistentItemNumbers.Value is List<ItemNumberItem> itemNumbersFromDB)
                {
                    foreach (var itemNumber in ItemNumbers)
                    {
                        var matchingPersistentNumber = itemNumbersFromDB.FirstOrDefault(item => item.ItemNumber == itemNumber.ItemNumber);
                        if (matchingPersistentNumber != null)
                        {
                            itemNumber.IsVisible = matchingPersistentNumber.IsVisible;
                        }
                    }
                }
            }

            // The dirty flag is cleared once all saved values are applied, and the tri-state
            // summary is then recomputed from the restored parts.
            this.PersistentPropertyVM.IsDirty = false;
            UpdateVisibility();
        }

        /// <summary>
        /// Checks, if the apply command can be started.
        /// </summary>
        /// <param name="errorMessage">An error message to show in a message box.</param>
        protected override bool CanApply(out string errorMessage)
        {
            // The message stays empty when validation errors alone stop the command.
            errorMessage = "";

            if (HasValidationErrors)
            {
                return false;
            }

            // Checks whichever source is active: with IsAllSelected the gathered instances must
            // not be empty, otherwise the model selection must not be empty.
            if (IsAllSelected)
            {
                if(AllInstances.Count < 1)
                {
                    errorMessage = Text.DB["PLT_VisibilityFilter_009", "Kein Bauteil vorhanden."];
                    return false;
                }
            }
            else if(SelectedInstances.Count < 1)
            {
                errorMessage = Text.DB["PLT_VisibilityFilter_010", "Kein Bauteil ausgewählt."];
                return false;
            }

            // The remaining checks are left to the base class.
            return base.CanApply();
        }

        /// <summary>
        /// Applies the command.
        /// </summary>
        protected override bool OnApply()
        {
            // Applying does nothing here and reports success.
            return true;
        }

        #endregion

        #region -- enums

        /// <summary>
        /// Defines part categories for filtering.
        /// </summary>
        public enum PartType
        {
            /// <summary>
            /// CutClass of base or sealing elements.
            /// </summary>
            CutClass,

            /// <summary>
            /// Defines a ctegory for all panels.
            /// </summary>
            Panel,

            /// <summary>
            /// Defines a ctegory for all fasteners.
            /// </summary>
            Fastener
        }

        /// <summary>
        /// Defines filter categories.
        /// </summary>
        public enum FilterCategory
        {
            /// <summary>
            /// No filter.
            /// </summary>
            None,

            /// <summary>
            /// Filter on material.
            /// </summary>
            Material,

            /// <summary>
            /// Filter on itemnumber.
            /// </summary>
            ItemNumber
        }

        #endregion

        #region -- nested classes

        /// <summary>
        /// Represents a persistent item for parts.
        /// </summary>
        [DataContract]
        public class PartItem : INotifyPropertyChanged, IPersistentEquivalence
        {
            /// <summary>
            /// Occurs on changed properties.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets or sets the UpdateFilter action for view model communication.
            /// </summary>
            public Action UpdateFilter { get; set; }

            /// <summary>
            /// Gets or sets the UpdateVisibility action for view model communication.
            /// </summary>
            public Action UpdateVisibility { get; set; }

            /// <summary>
            /// Gets or sets the NotifyParts action for view model communication.
            /// </summary>
            public Action NotifyParts { get; set; }

            /// <summary>
            /// Gets or sets the type of the part.
            /// </summary>
            [DataMember]
            public PartType PartType { get; set; }

            /// <summary>
            /// Gets or sets the panel side of the part.
            /// </summary>
            [DataMember]
            public PanelSide PanelSide { get; set; }

            /// <summary>
            /// Gets or sets the display name of the part.
            /// </summary>
            [DataMember]
            public string DisplayName { get; set; }

            /// <summary>
            /// Starts false; null means the group holds members with different visibilities.
            /// </summary>
            private bool? _IsVisible = false;
            /// <summary>
            /// Gets or sets if an part is visible or not.
            /// </summary>
            [DataMember]
            public bool? IsVisible
            {
                get => _IsVisible;
                set
                {
                    // The callbacks run only on a real change: first the filter lists are rebuilt,
                    // then the tri-state summary, then the bindings of this item and of the Parts
                    // list are notified.
                    if (_IsVisible != value)
                    {
                        _IsVisible = value;
                        UpdateFilter?.Invoke();
                        UpdateVisibility?.Invoke();
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
                        NotifyParts?.Invoke();
                    }
                }
            }

            /// <summary>
            /// Initializes a new instance of the PartItem class.
            /// </summary>
            public PartItem(PartType partType, PanelSide panelSide, string displayName, bool? isVisible, Action updateFilter, Action updateVisibility, Action notifyParts)
            {
                this.PartType = partType;
                this.PanelSide = panelSide;
                this.DisplayName = displayName;
                // IsVisible is assigned before the callbacks are stored, so the initial value
                // never triggers UpdateFilter, UpdateVisibility or NotifyParts.
                this.IsVisible = isVisible;

                this.UpdateFilter = updateFilter;
                this.UpdateVisibility = updateVisibility;
                this.NotifyParts = notifyParts;
            }

            /// <summary>
            /// Gets if this instance is equal to the given instance.
            /// </summary>
            /// <param name="other">The reference to compare to this instance.</param>
            public virtual bool IsEquivalentTo(object other)
            {
                // The exact runtime type must match, so a CutClassItem is never equivalent to a
                // plain PartItem. PartType is not compared; DisplayName, PanelSide and the
                // nullable IsVisible are, with two null visibilities counting as equal.
                if (other == null || !GetType().Equals(other.GetType()))
                {
                    return false;
                }

                var otherItem = (PartItem)other;

                if (DisplayName.Equals(otherItem.DisplayName)
                    && PanelSide.Equals(otherItem.PanelSide)
                    && IsVisible.Equals(otherItem.IsVisible))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Represents a persistent item for CutClasses.
        /// </summary>
        [DataContract]
        public class CutClassItem : PartItem, IPersistentEquivalence
        {
            #region -- public properties

            /// <summary>
            /// Gets or sets the cutclass item.
            /// </summary>
            [DataMember]
            public CutClassData CutClass { get; set; }

            #endregion

            #region -- constructors

            /// <summary>
            /// Initializes a new instance of the CutClassItem class.
            /// </summary>
            /// <param name="updateVisibility">The action to update the model visibility</param>
            public CutClassItem(CutClassData cutClass, PanelSide panelSide, string displayName, bool? isVisible, Action updateFilter, Action updateVisibility, Action notifyParts)
                : base(PartType.CutClass, panelSide, displayName, isVisible, updateFilter, updateVisibility, notifyParts)
            {
                this.CutClass = cutClass;
            }

            #endregion

            /// <summary>
            /// Gets if this instance is equal to the given instance.
            /// </summary>
            /// <param name="other">The reference to compare to this instance.</param>
            public override bool IsEquivalentTo(object other)
            {
                // Compares CutClass in place of DisplayName, together with PanelSide and
                // IsVisible.
                if (other == null || !GetType().Equals(other.GetType()))
                {
                    return false;
                }

                var otherItem = (CutClassItem)other;

                if(CutClass.Equals(otherItem.CutClass)
                    && PanelSide.Equals(otherItem.PanelSide)
                    && IsVisible.Equals(otherItem.IsVisible))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Represents a persistent item for materials.
        /// </summary>
        [DataContract]
        public class MaterialItem : IPersistentEquivalence
        {
            #region -- fields

            /// <summary>
            /// Unchecked by default; under the material filter only checked materials keep parts
            /// visible.
            /// </summary>
            private bool _IsVisible;

            #endregion

            #region -- public properties

            /// <summary>
            /// Gets or sets the action for view model communication.
            /// </summary>
            public Action NotifyMaterials { get; set; }

            /// <summary>
            /// Gets or sets the material.
            /// </summary>
            [DataMember]
            public Material Material { get; set; }

            /// <summary>
            /// Gets or sets the label text.
            /// </summary>
            [DataMember]
            public string DisplayName { get; set; }

            /// <summary>
            /// Gets or sets if this material should be filtered or not.
            /// </summary>
            [DataMember]
            public bool IsVisible
            {
                get => _IsVisible;
                set
                {
                    if (_IsVisible != value)
                    {
                        _IsVisible = value;
                        // The callback runs only on a real change and raises the Materials
                        // notification.
                        NotifyMaterials?.Invoke();
                    }
                }
            }

            #endregion

            #region -- constructors

            /// <summary>
            /// Initializes a new instance of the MaterialItem class.
            /// </summary>
            public MaterialItem(Material material, string displayName, Action notifyMaterials, bool isVisible = false)
            {
                this.Material = material;
                this.DisplayName = displayName;
                this.NotifyMaterials = notifyMaterials;
                // Unlike PartItem, the callback is stored before IsVisible is set, so passing true
                // raises the Materials notification during construction; the default false raises
                // nothing.
                this.IsVisible = isVisible;
            }

            #endregion

            #region -- methods

            /// <summary>
            /// Gets if this instance is equal to the given instance.
            /// </summary>
            /// <param name="other">The reference to compare to this instance.</param>
            public bool IsEquivalentTo(object other)
            {
                // Requires the same runtime type and compares Material and IsVisible; DisplayName
                // is not compared.
                if (other == null || !GetType().Equals(other.GetType()))
                {
                    return false;
                }

                var otherItem = (MaterialItem)other;

                if (Material.Equals(otherItem.Material)
                    && IsVisible.Equals(otherItem.IsVisible))
                {
                    return true;
                }

                return false;
            }

            #endregion
        }

        /// <summary>
        /// Represents a persistent item for item numbers.
        /// </summary>
        [DataContract]
        public class ItemNumberItem : IPersistentEquivalence
        {
            #region -- fields

            /// <summary>
            /// Unchecked by default; under the item number filter only checked numbers keep parts
            /// visible.
            /// </summary>
            private bool _IsVisible;


            #endregion

            #region -- public properties

            /// <summary>
            /// Gets or sets the action for view model communication.
            /// </summary>
            public Action NotifyItemNumbers { get; set; }

            /// <summary>
            /// Gets or sets the itemnumber.
            /// </summary>
            [DataMember]
            public ItemNumber ItemNumber { get; set; }

            /// <summary>
            /// Gets or sets the label text.
            /// </summary>
            [DataMember]
            public string DisplayName { get; set; }


            /// <summary>
            /// Gets or sets if this item number should be filtered or not.
            /// </summary>
            [DataMember]
            public bool IsVisible
            {
                get => _IsVisible;
                set
                {
                    if (_IsVisible != value)
                    {
                        _IsVisible = value;
                        // The callback runs only on a real change and raises the ItemNumbers
                        // notification.
                        NotifyItemNumbers?.Invoke();
                    }
                }
            }

            #endregion

            #region -- constructors

            /// <summary>
            /// Initializes a new instance of the ItemNumberItem class.
            /// </summary>
            public ItemNumberItem(ItemNumber itemNumber, string displayName, Action notifyItemNumbers, bool isVisible = false)
            {
                this.ItemNumber = itemNumber;
                this.DisplayName = displayName;
                this.NotifyItemNumbers = notifyItemNumbers;
                // The callback is stored first, so passing true raises the ItemNumbers
                // notification during construction; the default false raises nothing.
                this.IsVisible = isVisible;
            }

            #endregion

            #region -- methods

            /// <summary>
            /// Gets if this instance is equal to the given instance.
            /// </summary>
            /// <param name="other">The reference to compare to this instance.</param>
            public bool IsEquivalentTo(object other)
            {
                // Requires the same runtime type and compares ItemNumber and IsVisible only;
                // DisplayName is not compared.
                if (other == null || !GetType().Equals(other.GetType()))
                {
                    return false;
                }

                var otherItem = (ItemNumberItem)other;

                if (ItemNumber.Equals(otherItem.ItemNumber)
                    && IsVisible.Equals(otherItem.IsVisible))
                {
                    return true;
                }

                return false;
            }

            #endregion
        }

        #endregion
    }
}
