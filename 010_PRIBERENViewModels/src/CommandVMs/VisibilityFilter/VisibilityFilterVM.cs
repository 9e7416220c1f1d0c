/*
 * Lets the user choose which parts of an elevation are shown: bar segments grouped by cut class,
 * panels and fasteners, optionally narrowed by material, item number or tag. The constructor
 * collects every bar, panel and fastener of the elevation into AllInstances. Subclasses implement
 * selection and fill SelectedInstances, then call OnSelectionChanged. That method either reapplies
 * a saved property group or rebuilds Parts, then the filter lists, then the aggregate checkbox, in
 * that order, because each step reads the result of the one before. FindInstancesWithVisibility
 * combines the part checkboxes with the active filter into one visible/hidden flag per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Model;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Persistence;
using System.Windows.Input;
using System.Windows;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using System.Collections.ObjectModel;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.ControlVMs;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    /// <summary>
    /// Abstract base that keeps the filter lists and the decision logic; subclasses own selection
    /// and whatever is done with the yielded visibility pairs.
    /// </summary>
    public abstract class VisibilityFilterVM : CommandVM
    {
        /// <summary>
        /// Zugehöriges Bauteil "Panel"
        /// </summary>
        private readonly PartItem _PanelItem;

        /// <summary>
        /// Zugehöriges Bauteil "Fastener"
        /// </summary>
        private readonly PartItem _FastenerItem;

        #region Abstract Methods

        /// <summary>
        /// Startet die Selektion mit einer Vorauswahl.
        /// </summary>
        /// <param name="preSelection">Liste von vorselektierten Bauteilen.</param>
        protected abstract void StartSelection(IReadOnlyCollection<ContextDependentInstance> preSelection);

        /// <summary>
        /// Selektiert alle Bauteile im aktuellen Kontext.
        /// </summary>
        protected abstract void SelectAll();

        /// <summary>
        /// Entfernt die aktuelle Selektion der Bauteile.
        /// </summary>
        protected abstract void ClearSelection();

        #endregion

        /// <summary>
        /// Selektierte Bauteiltypen
        /// </summary>
        public ICollection<Tuple<FilterCategory, string>> Filters { get; } = new List<Tuple<FilterCategory, string>>
        {
            Tuple.Create(FilterCategory.None, Text.DB["PLT_VisibilityFilter_003", "Keiner"]),
            Tuple.Create(FilterCategory.Material, Text.DB["PLT_VisibilityFilter_004", "Material"]),
            Tuple.Create(FilterCategory.ItemNumber, Text.DB["PLT_VisibilityFilter_005", "Artikelnummer"]),
            Tuple.Create(FilterCategory.Tag, Text.DB["PLT_VisibilityFilter_020", "Tag"]),
        };

        #region Parts

        /// <summary>
        /// UpdateParts replaces this list wholesale and adds items to it in place;
        /// LoadPersistentPartsAndFilter then copies saved visibility onto those items.
        /// </summary>
        private ICollection<PartItem> _Parts = new List<PartItem>();

        /// <summary>
        /// Saved with the property group under the name "Parts", which is the name
        /// LoadPersistentPartsAndFilter searches for when restoring part visibility.
        /// </summary>
        [Persistent]
        public ICollection<PartItem> Parts
        {
            get { return _Parts; }
            set
            {
                if (_Parts != value)
                {
                    _Parts = value;
                    NotifyPropertyChanged(nameof(Parts));
                }
            }
        }

        #endregion

        #region Materials

        /// <summary>
        /// Rebuilt by UpdateFilter from the materials of checked parts; entries are unique per
        /// Material.
        /// </summary>
        private ICollection<MaterialItem> _Materials = new List<MaterialItem>();

        [Persistent]
        public ICollection<MaterialItem> Materials
        {
            get { return _Materials; }
            set
            {
                if (_Materials != value)
                {
                    _Materials = value;
                    NotifyPropertyChanged(nameof(Materials));
                }
            }
        }

        #endregion

        #region ItemNumbers

        /// <summary>
        /// Rebuilt by UpdateFilter; holds one entry per distinct item number, excluding null and
        /// ItemNumber.Empty.
        /// </summary>
        private ICollection<ItemNumberItem> _ItemNumbers = new List<ItemNumberItem>();

        [Persistent]
        public ICollection<ItemNumberItem> ItemNumbers
        {
            get { return _ItemNumbers; }
            set
            {
                if (_ItemNumbers != value)
                {
                    _ItemNumbers = value;
                    NotifyPropertyChanged(nameof(ItemNumbers));
                }
            }
        }

        #endregion

        #region Tags

        private ICollection<TagItem> _Tags = new List<TagItem>();

        /// <summary>
        /// Rebuilt by UpdateFilter like Materials and ItemNumbers; TagFilterVisibility depends on
        /// how many entries it holds.
        /// </summary>
        public ICollection<TagItem> Tags
        {
            get { return _Tags; }
            set
            {
                if (_Tags != value)
                {
                    _Tags = value;
                    NotifyPropertyChanged(nameof(Tags));
                }
            }
        }

        #endregion

        #region SelectedFilter

        /// <summary>
        /// Verwendeter Filter
        /// </summary>
        private FilterCategory _SelectedFilter;

        /// <summary>
        /// Besides storing the value, the setter shows the search box for any category except None
        /// and raises the three per-category visibility properties, because each of their getters
        /// reads SelectedFilter.
        /// </summary>
        [Persistent]
        public FilterCategory SelectedFilter
        {
            get { return _SelectedFilter; }
            set
            {
                if (_SelectedFilter != value)
                {
                    _SelectedFilter = value;
                    // Example: switching from Material to None collapses the search box; switching
                    // from None to Tag shows it.
                    FilterSearchVisibility = value == FilterCategory.None ? Visibility.Collapsed : Visibility.Visible;

                    NotifyPropertyChanged(nameof(MaterialFilterVisibility));
                    NotifyPropertyChanged(nameof(ItemNumberFilterVisibility));
                    NotifyPropertyChanged(nameof(TagFilterVisibility));
                    NotifyPropertyChanged(nameof(SelectedFilter));
                }
            }
        }

        #endregion

        #region Visibility-Properties

        /// <summary>
        /// Depends only on SelectedInstances, so UpdateParts raises it explicitly after each
        /// rebuild.
        /// </summary>
        public Visibility PartsVisibility
        {
            get { return SelectedInstances.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Shown only when Material is the active filter and at least one material was collected;
        /// with the Material filter on and no checked part carrying a material, the list stays
        /// collapsed.
        /// </summary>
        public Visibility MaterialFilterVisibility
        {
            get
            {
                if (SelectedFilter == FilterCategory.Material)
                {
                    return Materials.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Same rule as MaterialFilterVisibility, for the item number list.
        /// </summary>
        public Visibility ItemNumberFilterVisibility
        {
            get
            {
                if (SelectedFilter == FilterCategory.ItemNumber)
                {
                    return ItemNumbers.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Same rule as MaterialFilterVisibility, for the tag list.
        /// </summary>
        public Visibility TagFilterVisibility
        {
            get
            {
                if (SelectedFilter == FilterCategory.Tag)
                {
                    return Tags.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region AreAllPartsVisible

        /// <summary>
        /// Checkbox "Alle Bauteile sichtbar"
        /// </summary>
        private bool? _AreAllPartsVisible = false;

        /// <summary>
        /// Tri-state checkbox: true when all parts are visible, false when none are, null when
        /// mixed. UpdateVisibility sets it from CompareVisibilities.
        /// </summary>
        public bool? AreAllPartsVisible
        {
            get { return _AreAllPartsVisible; }
            set
            {
                if (_AreAllPartsVisible != value)
                {
                    _AreAllPartsVisible = value;

                    // Only a definite true or false is pushed down to the parts; setting null (the
                    // mixed state) leaves each part as it is.
                    if (value != null)
                    {
                        // Check/uncheck all parts
                        foreach (PartItem part in Parts)
                        {
                            // Parts are assigned only when their value differs. A part in the
                            // mixed state (null) differs from both true and false, so it is always
                            // overwritten.
                            if (part.IsVisible != value.Value)
                            {
                                part.IsVisible = value;
                            }
                        }
                    }

                    NotifyPropertyChanged(nameof(AreAllPartsVisible));
                }
            }
        }

        #endregion

        #region WithoutItemNumber

        /// <summary>
        /// Decides visibility of parts that have no item number while the ItemNumber filter is
        /// active; UpdateFilter resets it to false on every rebuild.
        /// </summary>
        private bool _WithoutItemNumber;

        public bool WithoutItemNumber
        {
            get { return _WithoutItemNumber; }
            set
            {
                if (_WithoutItemNumber != value)
                {
                    _WithoutItemNumber = value;
                    NotifyPropertyChanged(nameof(WithoutItemNumber));
                }
            }
        }

        #endregion

        #region WithoutTag

        /// <summary>
        /// Decides visibility of untagged parts while the Tag filter is active; UpdateFilter resets
        /// it to false on every rebuild.
        /// </summary>
        private bool _WithoutTag;

        public bool WithoutTag
        {
            get { return _WithoutTag; }
            set
            {
                if (_WithoutTag != value)
                {
                    _WithoutTag = value;
                    NotifyPropertyChanged(nameof(WithoutTag));
                }
            }
        }

        #endregion

        #region CmdSelectAll

        /// <summary>
        /// Link "Alle Bautile selektieren"
        /// </summary>
        private ICommand _CmdSelectAll;

        /// <summary>
        /// The command is created once and cached. After SelectAll it calls OnSelectionChanged so
        /// that the part and filter lists follow the new selection.
        /// </summary>
        public ICommand CmdSelectAll
        {
            get
            {
                _CmdSelectAll = _CmdSelectAll ?? new RelayCommand(execute =>
                {
                    SelectAll();
                    OnSelectionChanged();
                });
                return _CmdSelectAll;
            }
        }

        #endregion

        #region AreOtherObjectsHidden

        /// <summary>
        /// Checkbox "Alle anderen Gebäudeobjekte ausblenden"
        /// </summary>
        private bool _AreOtherObjectsHidden;

        /// <summary>
        /// Persisted checkbox value. It is only stored and change-notified in this class.
        /// </summary>
        [Persistent]
        public bool AreOtherObjectsHidden
        {
            get { return _AreOtherObjectsHidden; }
            set
            {
                if (_AreOtherObjectsHidden != value)
                {
                    _AreOtherObjectsHidden = value;
                    NotifyPropertyChanged(nameof(AreOtherObjectsHidden));
                }
            }
        }

        #endregion

        #region SelectionText
        /// <summary>
        /// Ausgabe über Selektion von Bauteilen
        /// </summary>
        public string SelectionText {
            get
            {
                // Example: 0 gives "Kein Bauteil ausgewählt", 1 gives the singular text, 5 gives
                // "5 Bauteile ausgewählt".
                int count = SelectedInstances.Count;
                if (count == 1)
                {
                    return Text.DB["PLT_VisibilityFilter_006", "1 Bauteil ausgewählt"];
                }
                else if (count > 1)
                {
                    return string.Format("{0} {1}", count, Text.DB["PLT_VisibilityFilter_007", "Bauteile ausgewählt"]);
                }
                return Text.DB["PLT_VisibilityFilter_008", "Kein Bauteil ausgewählt"];
            }
        }
        #endregion

        #region FilterSearch

        /// <summary>
        /// Liefert eine alle Bauteile im Model.
        /// </summary>
        protected IReadOnlyCollection<ContextDependentInstance> AllInstances { get; } = new List<ContextDependentInstance>();

        /// <summary>
        /// Liefert eine alle selektierten Bauteile.
        /// </summary>
        protected IReadOnlyCollection<ContextDependentInstance> SelectedInstances { get; set; } = new List<ContextDependentInstance>();

        /// <summary>
        /// Last applied search text. Getter and setter raise no property-changed notification for
        /// it.
        /// </summary>
        private string _FilterSearchText = string.Empty;

        public string FilterSearchText
        {
            get { return _FilterSearchText; }
            set
            {
                // The new text is applied to the filter lists before it is stored, using the
                // filter category active at that moment.
                if (_FilterSearchText != value)
                {
                    SearchInFilter(value, SelectedFilter);
                    _FilterSearchText = value;
                }
            }
        }

        #endregion

        #region FilterSearchVisibility

        /// <summary>
        /// Sichtbarkeit des Such-Reiters
        /// </summary>
        private Visibility _FilterSearchVisibility = Visibility.Collapsed;

        /// <summary>
        /// Driven by SelectedFilter, which sets it to Collapsed for None and to Visible otherwise.
        /// </summary>
        public Visibility FilterSearchVisibility
        {
            get { return _FilterSearchVisibility; }
            set
            {
                if (_FilterSearchVisibility != value)
                {
                    _FilterSearchVisibility = value;
                    NotifyPropertyChanged(nameof(FilterSearchVisibility));
                }
            }
        }

        #endregion

        #region CmdClearSelection

        /// <summary>
        /// Link "Auswahl löschen"
        /// </summary>
        private ICommand _CmdClearSelection;

        /// <summary>
        /// Cached like CmdSelectAll but does not call OnSelectionChanged, so the override of
        /// ClearSelection decides whether lists are rebuilt.
        /// </summary>
        public ICommand CmdClearSelection
        {
            get
            {
                _CmdClearSelection = _CmdClearSelection ?? new RelayCommand(o =>
                {
                    ClearSelection();
                });

                return _CmdClearSelection;
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Builds the two shared part items, gathers all bars, panels and fasteners of the
        /// elevation, and hooks persistence. The handler added here is removed again in OnComplete.
        /// </summary>
        public VisibilityFilterVM(IElementRef elevation)
        {
            // Each part item receives UpdateFilter, UpdateVisibility and a Parts notification as
            // callbacks, the same set that UpdateParts passes to cut class items.
            _PanelItem = new PartItem(PartType.Panel, PanelSide.Undefined, Text.DB["PLT_VisibilityFilter_001", "Füllungen"], false, UpdateFilter, UpdateVisibility, () => NotifyPropertyChanged(nameof(Parts)));
            _FastenerItem = new PartItem(PartType.Fastener, PanelSide.Undefined, Text.DB["PLT_VisibilityFilter_002", "Verbindungsteile"], false, UpdateFilter, UpdateVisibility, () => NotifyPropertyChanged(nameof(Parts)));

            // Initialize AllInstances
            List<ContextDependentInstance> allInstances = new List<ContextDependentInstance>();
            allInstances.AddRange(ModelRequester.GetBars(elevation));
            allInstances.AddRange(ModelRequester.GetPanels(elevation));
            allInstances.AddRange(ModelRequester.GetFasteners(elevation));
            // AllInstances is a get-only property, so it can only be assigned here in the
            // constructor.
            AllInstances = allInstances;

            // Init persistence
            PersistentPropertyVM = new PersistentPropertyVM(this, "VisibilityFilterVM");
            // Loading a saved property group reapplies its visibility through
            // LoadPersistentPartsAndFilter.
            PersistentPropertyVM.PropertyGroupLoadedEventHandler += LoadPersistentPartsAndFilter;
        }

        #endregion

        /// <summary>
        /// Wird aufgerufen, wenn sich die Bauteilselektion ändert.
        /// </summary>
        protected void OnSelectionChanged()
        {
            // With a saved, non-default group selected and no unsaved edits, the group is
            // reapplied; it rebuilds parts and filters itself before copying visibility. Otherwise
            // the lists are rebuilt with default visibility.
            if (PersistentPropertyVM != null && !PersistentPropertyVM.IsDirty && PersistentPropertyVM.IsDefaultSelected == false)
            {
                LoadPersistentPartsAndFilter(PersistentPropertyVM.SelectedPropertyGroup);
            }
            else
            {
                // Order matters: UpdateFilter reads the IsVisible of the part items built here,
                // and UpdateVisibility aggregates those same items.
                UpdateParts();
                UpdateFilter();
                UpdateVisibility();
            }

            RefreshWindow();
            NotifyPropertyChanged(nameof(SelectionText));
        }

        /// <summary>
        /// Expands bars into one instance per segment from BarHelper.Segments, keeping the bar's
        /// context. Panels and fasteners pass through unchanged, and any other reference is
        /// dropped. As an iterator, it runs its null check only when enumeration starts.
        /// </summary>
        private IEnumerable<ContextDependentInstance> GetSubInstances(IEnumerable<ContextDependentInstance> instances)
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            foreach (var instance in instances)
            {
                if (instance.Reference is IBar bar)
                {
                    foreach (IBarPartSegment barPart in BarHelper.Segments(bar))
                    {
                        // Each segment gets its own context-dependent instance so it can be
                        // grouped by its cut class.
                        yield return ContextDependentInstance.Create(barPart, instance.Context);
                    }
                    continue;
                }
                if (instance.Reference is IPanel)
                {
                    yield return instance;
                    continue;
                }
                if (instance.Reference is IFastener)
                {
                    yield return instance;
                    continue;
                }
            }
        }

        /// <summary>
        /// Supplies the starting visibility of each instance for UpdateParts. This base version
        /// yields false for all of them, so new part items start unchecked unless a subclass
        /// overrides it.
        /// </summary>
        protected virtual IEnumerable<Tuple<ContextDependentInstance, bool>> AssignVisibilityToInstances(IEnumerable<ContextDependentInstance> instances)
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            foreach (var instance in instances)
            {
                yield return Tuple.Create(instance, false);
            }
        }

        /// <summary>
        /// Versucht, die Bauteile zu identifizieren und ordnet sie als ParItem der ListBox zu
        /// </summary>
        protected void UpdateParts()
        {
            // Starts from an empty list; items found below are added to it in place before it is
            // sorted.
            Parts = new List<PartItem>();

            IEnumerable<ContextDependentInstance> instances = GetSubInstances(SelectedInstances);
            foreach (Tuple<ContextDependentInstance, bool> visibility in AssignVisibilityToInstances(instances))
            {
                IInstanceRef reference = visibility.Item1.Reference;

                // One CutClassItem per distinct cut class. The first segment sets its visibility,
                // and any later segment that disagrees turns it into the mixed state.
                if (reference is IBarPartSegment barPart)
                {
                    // Suche die Item-Instanz für die Cutklasse
                    CutClassItem part = Parts.OfType<CutClassItem>().FirstOrDefault(item => item.CutClass == barPart.DefinitionOccurence.CutClass);
                    if (part == null)
                    {
                        part = new CutClassItem(
                            cutClass: barPart.DefinitionOccurence.CutClass,
                            panelSide: barPart.DefinitionOccurence.CutClass.PanelSide,
                            displayName: barPart.DefinitionOccurence.CutClass.CutClass.DisplayName,
                            isVisible: visibility.Item2,
                            updateFilter: UpdateFilter,
                            updateVisibility: UpdateVisibility,
                            notifyParts: () => NotifyPropertyChanged(nameof(Parts)));
                        Parts.Add(part);
                    }
                    else if (visibility.Item2 != part.IsVisible)
                    {
                        // Example: three segments of one cut class with false, true, false give an
                        // item created as false, then null; the third (false) still differs from
                        // null, so the item stays null.
                        part.IsVisible = null;
                    }
                }
                else if (visibility.Item1.Reference is IPanel)
                {
                    // All panels share _PanelItem. Its state is taken from the first panel, and
                    // any disagreeing later panel sets it to null.
                    PartItem part = Parts.FirstOrDefault(item => item.PartType == PartType.Panel);
                    if (part == null)
                    {
                        _PanelItem.IsVisible = visibility.Item2;
                        Parts.Add(_PanelItem);
                    }
                    else if (visibility.Item2 != part.IsVisible)
                    {
                        part.IsVisible = null;
                    }
                }
                else if (visibility.Item1.Reference is IFastener)
                {
                    // Fasteners follow the same first-wins, then-mixed rule as panels, using
                    // _FastenerItem.
                    PartItem part = Parts.FirstOrDefault(item => item.PartType == PartType.Fastener);
                    if (part == null)
                    {
                        _FastenerItem.IsVisible = visibility.Item2;
                        Parts.Add(_FastenerItem);
                    }
                    else if (visibility.Item2 != part.IsVisible)
                    {
                        part.IsVisible = null;
                    }
                }
            }
            // The sorted copy is assigned through the setter, which raises the Parts notification
            // because the list instance is new.
            Parts = SortParts(Parts).ToList();

            NotifyPropertyChanged(nameof(Parts));
            NotifyPropertyChanged(nameof(PartsVisibility));
        }

        /// <summary>
        /// Sortiert die Bauteile nach Lage und Positionsnummer.
        /// </summary>
        /// <param name="parts">Collection von Bauteilen.</param>
        private IOrderedEnumerable<PartItem> SortParts(ICollection<PartItem> parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException(nameof(parts));
            }

            // False sorts before true, so items with a defined panel side come first, ordered by
            // side. Within a side, Base cut classes come first, then Sealing, then the rest by
            // name. Panel and fastener items have an undefined side and end up last, sorted by
            // name.
            return parts.OrderBy(item => item.PanelSide == PanelSide.Undefined)
                .ThenBy(item => item.PanelSide)
                .ThenByDescending(item => item is CutClassItem itemWithCutClass && itemWithCutClass.CutClass.CutClass == CutClass.Base)
                .ThenByDescending(item => item is CutClassItem itemWithCutClass && itemWithCutClass.CutClass.CutClass == CutClass.Sealing)
                .ThenBy(item => item.DisplayName);
        }

        /// <summary>
        /// Sucht Filterkriterien (Materialien, Positions/Artikelnummern, Tags) aus den Bauteilen heraus.
        /// </summary>
        protected void UpdateFilter()
        {
            // Clears all three lists and both "without" flags, then collects entries only from
            // instances whose part item is fully checked (IsVisible == true). Unchecked and mixed
            // parts contribute nothing.
            Materials = new List<MaterialItem>();
            ItemNumbers = new List<ItemNumberItem>();
            Tags = new List<TagItem>();

            WithoutItemNumber = false;
            WithoutTag = false;

            foreach (var instance in GetSubInstances(SelectedInstances))
            {
                IInstanceRef reference = instance.Reference;
                if (reference is IBarPartSegment barPart)
                {
                    // A segment contributes only when the item for its cut class is checked. Its
                    // materials come from every profile of its definition.
                    if (Parts.OfType<CutClassItem>().Any(item => item.IsVisible == true && item.CutClass == barPart.DefinitionOccurence.CutClass))
                    {
                        foreach (MaterialProfile profile in barPart.Definition.Profiles)
                        {
                            TryAddMaterial(profile.Material);
                        }

                        // Bars also pass their profiles, so their item number and tag entries get
                        // geometry previews.
                        TryAddItemNumber(barPart.Definition.ItemNumber, barPart.DisplayName, barPart.Definition.Profiles);
                        TryAddTag(barPart.Tag, barPart.DisplayName, barPart.Definition.Profiles);
                    }
                }
                else if (instance.Reference is IPanel panel)
                {
                    // Panels contribute only while the shared panel item is checked.
                    if (Parts.Any(item => item.PartType == PartType.Panel && item.IsVisible == true))
                    {
                        TryAddItemNumber(panel.Definition.ItemNumber, panel.DisplayName);
                        TryAddTag(panel.Tag, panel.DisplayName);

                        foreach (IPanelPartDefinition panelPart in panel.Definition.Parts)
                        {
                            // Panel layers of type Impost add no material to the list.
                            if (panelPart.LayerType != PanelLayerType.Impost)
                            {
                                TryAddMaterial(panelPart.Material);
                            }
                        }
                    }
                }
                else if (instance.Reference is IFastener fastener)
                {
                    if (Parts.Any(item => item.PartType == PartType.Fastener && item.IsVisible == true))
                    {
                        TryAddMaterial(fastener.Definition.Material);
                        TryAddItemNumber(fastener.Definition.ItemNumber, fastener.DisplayName);
                        TryAddTag(fastener.Tag, fastener.DisplayName);
                    }
                }
            }

            // Each list is replaced by a copy sorted alphabetically by display name, which also
            // raises its notification through the setter.
            Materials = Materials.OrderBy(item => item.DisplayName).ToList();
            ItemNumbers = ItemNumbers.OrderBy(item => item.DisplayName).ToList();
            Tags = Tags.OrderBy(item => item.DisplayName).ToList();

            NotifyPropertyChanged(nameof(Materials));
            NotifyPropertyChanged(nameof(ItemNumbers));
            NotifyPropertyChanged(nameof(Tags));

            // These getters depend on the list counts that just changed.
            NotifyPropertyChanged(nameof(MaterialFilterVisibility));
            NotifyPropertyChanged(nameof(ItemNumberFilterVisibility));
            NotifyPropertyChanged(nameof(TagFilterVisibility));
        }

        /// <summary>
        /// Null materials are ignored and duplicates are detected by Material equality, so the
        /// first occurrence creates the entry.
        /// </summary>
        private void TryAddMaterial(Material material)
        {
            if (material == null)
            {
                return;
            }

            if (!Materials.Any(item => item.Material == material))
            {
                Materials.Add(new MaterialItem(material, material.DisplayName, () => NotifyPropertyChanged(nameof(Materials))));
            }
        }

        /// <summary>
        /// Null and ItemNumber.Empty are ignored. Entries are unique per item number, and the first
        /// part seen determines the display name.
        /// </summary>
        private void TryAddItemNumber(ItemNumber itemNumber, string partName, MaterialProfiles partProfiles = null)
        {
            if (itemNumber == null || itemNumber == ItemNumber.Empty)
            {
                return;
            }

            if (!ItemNumbers.Any(item => item.ItemNumber == itemNumber))
            {
                // Example: item number value "4711" on part "Riegel" gives "4711 – Riegel".
                // SearchInFilter matches against this text.
                string displayname = itemNumber.Value + " – " + partName;
                ItemNumberItem item = new ItemNumberItem(itemNumber, displayname, () => NotifyPropertyChanged(nameof(ItemNumbers)));

                // Previews are added only for callers that pass profiles (bar segments) and only
                // when the item exposes a preview collection.
                if (partProfiles != null && item.PartPreviews != null)
                {
                    foreach (MaterialProfile profile in partProfiles)
                    {
                        item.PartPreviews.Add(new GeometryPreviewItem(profile));

                    }
                }
                ItemNumbers.Add(item);
            }
        }

        /// <summary>
        /// Mirrors TryAddItemNumber: null and Tag.Empty are ignored, duplicates are detected by
        /// tag, and the display name is "value – first part name".
        /// </summary>
        private void TryAddTag(Tag tag, string partName, MaterialProfiles partProfiles = null)
        {
            if (tag == null || tag == Tag.Empty)
            {
                return;
            }

            if (!Tags.Any(item => item.Tag == tag))
            {
                string displayname = tag.Value + " – " + partName;
                TagItem item = new TagItem(tag, displayname, () => NotifyPropertyChanged(nameof(Tags)));

                if (partProfiles != null && item.PartPreviews != null)
                {
                    foreach (MaterialProfile profile in partProfiles)
                    {
                        item.PartPreviews.Add(new GeometryPreviewItem(profile));

                    }
                }

                Tags.Add(item);
            }
        }

        /// <summary>
        /// Aktualisiert die Sichtbarkeit der Bauteile im Fenster.
        /// </summary>
        protected void UpdateVisibility()
        {
            // Goes through the AreAllPartsVisible setter; when the result is true or false, that
            // setter writes the value back onto every part.
            AreAllPartsVisible = CompareVisibilities();
        }

        /// <summary>
        /// Liefert true wenn alle sichtbar, false wenn alle unsichtbar, null wenn gemischt.
        /// </summary>
        private bool? CompareVisibilities()
        {
            // Example: [true, true] gives true; [true, null] gives null; [false, false] gives
            // false. An empty Parts list gives null from FirstOrDefault, and so does a list whose
            // first item is mixed.
            bool? firstVisibility = Parts.FirstOrDefault()?.IsVisible;
            foreach (PartItem item in Parts)
            {
                if (firstVisibility != item.IsVisible)
                {
                    return null;
                }
            }
            return firstVisibility;
        }

        /// <summary>
        /// Pairs each sub-instance of the selection with its computed visibility. Instances for
        /// which FindInstanceVisibility returns null are omitted.
        /// </summary>
        protected IEnumerable<Tuple<ContextDependentInstance, bool>> FindInstancesWithVisibility()
        {
            IEnumerable<ContextDependentInstance> instances = GetSubInstances(SelectedInstances);
            foreach (ContextDependentInstance instance in instances)
            {
                Tuple<ContextDependentInstance, bool> tuple = FindInstanceVisibility(instance);
                if (tuple != null)
                {
                    yield return tuple;
                }
            }
        }

        /// <summary>
        /// Decision chain: find the part type, then the matching part item. A missing or mixed item
        /// yields null, and an unchecked item yields false. A checked item is then tested against
        /// the active filter, or yields true when the filter is None.
        /// </summary>
        private Tuple<ContextDependentInstance, bool> FindInstanceVisibility(ContextDependentInstance instance)
        {
            // Bestimme den Teiltyp
            PartType partType = PartType.CutClass;
            if (instance.Reference is IBarPartSegment)
            {
                partType = PartType.CutClass;
            }
            else if (instance.Reference is IPanel)
            {
                partType = PartType.Panel;
            }
            else if (instance.Reference is IFastener)
            {
                partType = PartType.Fastener;
            }
            else
            {
                // Alles ignorieren, was nicht in Bauteile eingeteilt werden kann
                return null;
            }

            // Bestimme die Sichtbarkeit des Teils
            PartItem part = null;
            if (partType == PartType.CutClass)
            {
                IBarPartSegment segment = instance.Reference as IBarPartSegment;
                part = Parts.OfType<CutClassItem>().FirstOrDefault(item => item.CutClass == segment.DefinitionOccurence.CutClass);
            }
            else
            {
                part = Parts.FirstOrDefault(item => item.PartType == partType);
            }

            // A mixed (null) part item cannot decide for the instance, so the instance is omitted.
            // An unchecked item hides it regardless of any filter.
            if (part == null || part.IsVisible == null)
            {
                return null;
            }
            else if (part.IsVisible == false)
            {
                return Tuple.Create(instance, false);
            }


            // Bestimme die Sichtbarkeit anhand des Filters
            bool visibility = false;
            // Material filter: a bar or panel is visible when any of its profile or layer
            // materials has a checked entry; a fastener is visible when its single material does.
            if (SelectedFilter == FilterCategory.Material)
            {
                if (instance.Reference is IBarPartSegment barPart)
                {
                    foreach (MaterialProfile profile in barPart.Definition.Profiles)
                    {
                        if (Materials.Any(item => item.Material == profile.Material && item.IsVisible))
                        {
                            visibility = true;
                            break;
                        }
                    }
                }
                else if (instance.Reference is IPanel panel)
                {
                    foreach (IPanelPartDefinition panelPart in panel.Definition.Parts)
                    {
                        if (Materials.Any(item => item.Material == panelPart.Material && item.IsVisible))
                        {
                            visibility = true;
                            break;
                        }
                    }
                }
                else if (instance.Reference is IFastener fastener)
                {
                    visibility = Materials.Any(item => item.Material == fastener.Definition.Material && item.IsVisible);
                }
            }
            else if (SelectedFilter == FilterCategory.ItemNumber)
            {
                // Suche die Positions/Artikelnummer aus der Bauteil-Instanz
                ItemNumber itemNumber = null;
                // IPart is tested before IFastener, so the fastener branch is reached only for
                // references that are not also an IPart.
                if (instance.Reference is IPart anyPart)
                {
                    itemNumber = anyPart.Definition.ItemNumber;
                }
                else if (instance.Reference is IFastener fastener)
                {
                    itemNumber = fastener.Definition.ItemNumber;
                }

                // Prüfe, ob die gefundene Positions/Artikelnummer aktuell angezeigt wird
                if (itemNumber == null || itemNumber == ItemNumber.Empty)
                {
                    visibility = WithoutItemNumber;
                }
                else
                {
                    // Otherwise the instance is visible only if its item number's entry exists and
                    // is checked.
                    visibility = ItemNumbers.Any(item => item.ItemNumber == itemNumber && item.IsVisible);
                }
            }
            else if (SelectedFilter == FilterCategory.Tag)
            {
                // Suche den Tag aus der Bauteil-Instanz
                Tag tag = null;
                // Tags are read through ITagable; a reference that does not implement it counts as
                // untagged and follows WithoutTag.
                if (instance.Reference is ITagable tagable)
                {
                    tag = tagable.Tag;
                }

                // Prüfe, ob der gefundene Tag aktuell angezeigt wird
                if (tag == null || tag == Tag.Empty)
                {
                    visibility = WithoutTag;
                }
                else
                {
                    visibility = Tags.Any(item => item.Tag == tag && item.IsVisible);
                }
            }
            else
            {
                // Sichtbarkeit wurde nicht über Filter bestimmt. Überspringe Bauteil.
                return Tuple.Create(instance, true);
            }

            return Tuple.Create(instance, visibility);
        }

        /// <summary>
        /// Empty or whitespace text makes every entry of all three lists visible again. Otherwise
        /// the text is trimmed and matched case-insensitively as a substring of each display name,
        /// and only the list of the given category changes.
        /// </summary>
        private void SearchInFilter(string searchText, FilterCategory filter)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Wenn Suchtext leer, Sichtbarkeit wieder aktivieren
                foreach (MaterialItem item in Materials)
                {
                    item.Visibility = Visibility.Visible;
                }

                foreach (ItemNumberItem item in ItemNumbers)
                {
                    item.Visibility = Visibility.Visible;
                }

                foreach (TagItem item in Tags)
                {
                    item.Visibility = Visibility.Visible;
                }

                return;
            }

            // Example: " alu " becomes "alu", which matches a material named "Aluminium" but not
            // "Stahl".
            searchText = searchText.Trim();
            switch (filter)
            {
                case FilterCategory.Material:
                    foreach (MaterialItem item in Materials)
                    {
                        bool isVisible = item.DisplayName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                        item.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                    break;
                case FilterCategory.ItemNumber:
                    foreach (ItemNumberItem item in ItemNumbers)
                    {
                        bool isVisible = item.DisplayName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                        item.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                    break;
                case FilterCategory.Tag:
                    foreach (TagItem item in Tags)
                    {
                        bool isVisible = item.DisplayName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                        item.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                    break;
                // FilterCategory.None has no list to search.
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds parts and filter lists first so there are current items to copy onto. Saved
        /// values are matched to those items, saved entries without a counterpart are ignored, and
        /// current items without a saved counterpart keep their default state.
        /// </summary>
        private void LoadPersistentPartsAndFilter(PersistentPropertyGroup group)
        {
            if (PersistentPropertyVM == null)
            {
                return;
            }

            UpdateParts();
            UpdateFilter();

            // Saved values are located by property name within the group.
            PersistentProperty partsProperty = group.FirstOrDefault(item => item.Name == nameof(Parts));
            PersistentProperty materialsProperty = group.FirstOrDefault(item => item.Name == nameof(Materials));
            PersistentProperty itemNumbersProperty = group.FirstOrDefault(item => item.Name == nameof(ItemNumbers));
            PersistentProperty tagsProperty = group.FirstOrDefault(item => item.Name == nameof(Tags));

            // Übernimm die Sichtbarkeiten der Bauteile
            if (partsProperty != null)
            {
                // The saved value is used only if it is a List<PartItem>; anything else leaves
                // part visibility unchanged.
                if (partsProperty.Value is List<PartItem> loadedParts)
                {
                    IEnumerable<CutClassItem> loadedCutClassParts = loadedParts.OfType<CutClassItem>();
                    foreach (PartItem part in Parts)
                    {
                        // Cut class items are matched by cut class; the shared panel and fastener
                        // items are matched by part type.
                        if (part is CutClassItem itemWithCutClass)
                        {
                            CutClassItem loadedPart = loadedCutClassParts.FirstOrDefault(item => item.CutClass == itemWithCutClass.CutClass);
                            if (loadedPart != null)
                            {
                                itemWithCutClass.IsVisible = loadedPart.IsVisible;
                            }
                        }
                        else
                        {
                            PartItem loadedPart = loadedParts.FirstOrDefault(item => item.PartType == part.PartType);
                            if (loadedPart != null)
                            {
                                part.IsVisible = loadedPart.IsVisible;
                            }
                        }
                    }
                }
            }

            // Übernimm Sichtbarkeiten der Materialien
            if (materialsProperty != null)
            {
                if (materialsProperty.Value is List<MaterialItem> loadedMaterials)
                {
                    foreach (MaterialItem material in Materials)
                    {
                        // Materials are matched by Material equality, the same key TryAddMaterial
                        // uses to deduplicate.
                        MaterialItem loadedMaterial = loadedMaterials.FirstOrDefault(item => item.Material == material.Material);
                        if (loadedMaterial != null)
                        {
                            material.IsVisible = loadedMaterial.IsVisible;
                        }
                    }
                }
            }

            // Übernimm Sichtbarkeiten der Positions- und Artikelnummern
            if (itemNumbersProperty != null)
            {
                if (itemNumbersProperty.Value is List<ItemNumberItem> loadedItemNumbers)
                {
                    foreach (ItemNumberItem itemNumber in ItemNumbers)
                    {
                        // Item number entries are matched by item number value, the same key
                        // TryAddItemNumber uses.
                        ItemNumberItem loadedMaterial = loadedItemNumbers.FirstOrDefault(item => item.ItemNumber == itemNumber.ItemNumber);
                        if (loadedMaterial != null)
                        {
                            itemNumber.IsVisible = loadedMaterial.IsVisible;
                        }
                    }
                }
            }

            // Marks the group as unchanged after the restore, then recomputes the aggregate
            // checkbox from the restored part states.
            PersistentPropertyVM.IsDirty = false;
            UpdateVisibility();
        }

        /// <summary>
        /// Validation errors fail with an empty message; an empty selection fails with a message;
        /// otherwise the base check decides.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";
            if (HasValidationErrors)
            {
                return false;
            }
            if (SelectedInstances.Count < 1)
            {
                errorMessage = Text.DB["PLT_VisibilityFilter_010", "Kein Bauteil ausgewählt."];
                return false;
            }
            return base.CanApply();
        }

        protected override bool OnApply()
        {
            // Returns success without doing anything further at this level.
            return true;
        }

        #region Dispose pattern

        protected override void OnComplete()
        {
            // Removes the handler added in the constructor, so a group loaded afterwards no longer
            // reaches this instance.
            base.OnComplete();
            PersistentPropertyVM.PropertyGroupLoadedEventHandler -= LoadPersistentPartsAndFilter;
        }

        #endregion
    }
}
