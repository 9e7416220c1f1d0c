/*
 * Builds the tagging dialog's state from the given bars and panels and hands the user's choices to
 * the tagging calculator. The constructor walks every bar segment and every panel. It fills three
 * deduplicated tag lists: categories keyed by cut class (plus one shared panel category),
 * materials, and item numbers. Each category records the material names and item-number values it
 * contains. Checkbox changes raise PropertyChanged on the items, and the handlers enforce that at
 * least one tag per list stays checked, using guard flags to suppress re-entry during bulk
 * re-checks. Checking categories also shows or hides the material and item-number entries that
 * those categories reference. Persisted checked states are copied onto the freshly built lists
 * after loading. OnApply turns the current selection into a tagging mode, cut-class and extended
 * taggings, and a tag dictionary, then calls the calculator for bars first and panels second.
 */
using PRIBEREN.Model.Algorithms.Tagging;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.ViewModels.CommandVMs.VisibilityFilter;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using System;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// Command view model whose OnApply computes tags. The tag lists are built once in the
    /// constructor from the bars and panels passed in.
    /// </summary>
    public class TaggingVM : CommandVM
    {
        #region bars and panels
        /// <summary>
        /// Enumerated anew by the constructor, CategoriesVisibility and OnApply. The tag lists
        /// built in the constructor match the segments tagged in OnApply only if this sequence
        /// yields the same bars each time.
        /// </summary>
        private readonly IEnumerable<IBar> _Bars;
        /// <summary>
        /// Counted and enumerated several times. The first panel's definition name labels the
        /// single panel category.
        /// </summary>
        private readonly IEnumerable<IPanel> _Panels;
        #endregion

        /// <summary>
        /// Passed unchanged to both TaggingCalculator calls in OnApply.
        /// </summary>
        private readonly IPartComparer _Comparer;

        #region categories
        /// <summary>
        /// Collection of cutclass item tags for bars from the definition occurence of each segment
        /// of <see cref="TaggingVM._Bars"/>.
        /// Moreover can contain a panel category generated automatically if <see cref="TaggingVM._Panels"/>.Count() > 0.
        /// </summary>
        [Persistent(LoadValue = false)]
        public ICollection<CategoryItemTagVM> CategoryItemTagVMs { get; set; } = new List<CategoryItemTagVM>();
        #endregion

        #region ALL category
        /// <summary>
        /// Visibility of ALL category tag (not visible if <see cref="ShowAllCategories"/> equals <see cref="Visibility.Collapsed"/>).
        /// </summary>
        private Visibility _ShowAllCategories = Visibility.Collapsed;

        /// <summary>
        /// Can be null (or false if IsThreeState = False), then some category tags are visible and some not.
        /// Is true, if all category tags are visible.
        /// Is false, if all category tags are not visible.
        /// </summary>
        private bool? _AreAllCategoriesVisible = true;

        /// <summary>
        /// If <see cref="AreAllCategoriesVisible"/> == true, then the hide not tagged checkbox and the
        /// all categories tag are enabled and <see cref="ShowAllCategories"/> is collapsed.
        /// Else AllCategoriesTagIsEnabled is false and ShowAllCategories is visible.
        /// </summary>
        [Persistent]
        public bool? AreAllCategoriesVisible
        {
            get { return _AreAllCategoriesVisible; }
            set
            {
                // True enables the hide-not-tagged checkbox and the all-categories tag, and
                // collapses the per-category area. Null and false both take the else branch.
                if (value == true)
                {
                    HideNotTaggedCheckboxIsEnabled = true;
                    AllCategoriesTagIsEnabled = true;
                    ShowAllCategories = Visibility.Collapsed;
                }
                else
                {
                    // HideNotTaggedCheckboxIsEnabled is left unchanged here, so it keeps whatever
                    // value it had.
                    AllCategoriesTagIsEnabled = false;
                    ShowAllCategories = Visibility.Visible;
                }

                // The dependent properties are updated before the field is stored. Listeners to
                // those properties therefore still see the old AreAllCategoriesVisible value.
                _AreAllCategoriesVisible = value;
                NotifyPropertyChanged(nameof(AreAllCategoriesVisible));
            }
        }

        /// <summary>
        /// Starts true to match the initial AreAllCategoriesVisible value of true.
        /// </summary>
        private bool _AllCategoriesTagIsEnabled = true;

        /// <summary>
        /// Gets / sets if the selection of <see cref="AllCategoriesSelectedTag"/> is enabled.
        /// </summary>
        public bool AllCategoriesTagIsEnabled
        {
            get
            {
                return _AllCategoriesTagIsEnabled;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value does not change.
                _AllCategoriesTagIsEnabled = value;
                NotifyPropertyChanged(nameof(AllCategoriesTagIsEnabled));
            }
        }

        /// <summary>
        /// Contains / gets / sets the tag used when all categories are tagged.
        /// </summary>
        private string _AllCategoriesSelectedTag = Text.DB["PLT_Tagging_004", "Tag-"];
        /// <summary>
        /// Used in OnApply as the only tag key when the mode is All. The setter raises no change
        /// notification. The initial value comes from the text database, with the second argument
        /// as fallback.
        /// </summary>
        public string AllCategoriesSelectedTag
        {
            get
            {
                return _AllCategoriesSelectedTag;
            }
            set
            {
                _AllCategoriesSelectedTag = value;
            }
        }
        #endregion

        #region materials and material filter
        /// <summary>
        /// Collection of material item tags.
        /// </summary>
        [Persistent(LoadValue = false)]
        public ICollection<MaterialItemTagVM> Materials { get; set; }
            = new List<MaterialItemTagVM>();

        #region filter
        /// <summary>
        /// List of the selectable filter categories.
        /// </summary>
        public ObservableCollection<Tuple<FilterCategory, string>> Filters { get; } = new ObservableCollection<Tuple<FilterCategory, string>>
        {
            Tuple.Create(FilterCategory.None, Text.DB["PLT_VisibilityFilter_003", "Keiner"]),
            Tuple.Create(FilterCategory.Material, Text.DB["PLT_VisibilityFilter_004", "Material"])
        };

        /// <summary>
        /// Visibility of <see cref="Materials"/>.
        /// </summary>
        public Visibility MaterialFilterVisibility
        {
            get
            {
                // Visible only while the material filter is selected and at least one material tag
                // exists. The value is recomputed whenever SelectedFilter raises a notification
                // for it.
                if (SelectedFilter == FilterCategory.Material)
                {
                    return Materials.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visibility of <see cref="ItemNumbers"/>.
        /// </summary>
        public Visibility ItemNumberFilterVisibility
        {
            get
            {
                // Same rule as MaterialFilterVisibility, applied to the ItemNumber filter and the
                // ItemNumbers list.
                if (SelectedFilter == FilterCategory.ItemNumber)
                {
                    return ItemNumbers.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Saved <see cref="PRIBEREN.ViewModels.CommandVMs.VisibilityFilter.FilterCategory"/> value.
        /// </summary>
        private FilterCategory _SelectedFilter;

        /// <summary>
        /// Saves / gets / sets the <see cref="SelectedFilter"/> category for the selected <see cref="Materials"/>.
        /// </summary>
        [Persistent()]
        public FilterCategory SelectedFilter
        {
            get { return _SelectedFilter; }
            set
            {
                // Acts only on a real change, so assigning the current value raises no
                // notifications.
                if (_SelectedFilter != value)
                {
                    _SelectedFilter = value;
                    // Both filter visibilities are computed getters without a backing field, so
                    // they must be notified explicitly whenever their input changes.
                    NotifyPropertyChanged(nameof(MaterialFilterVisibility));
                    NotifyPropertyChanged(nameof(ItemNumberFilterVisibility));

                    // Category tags show only with no filter. The field is written directly and
                    // then notified once below.
                    if (_SelectedFilter == FilterCategory.None)
                        _CategoryTagsVisibility = Visibility.Visible;
                    else
                        _CategoryTagsVisibility = Visibility.Collapsed;

                    NotifyPropertyChanged(nameof(CategoryTagsVisibility));
                    NotifyPropertyChanged(nameof(SelectedFilter));
                }
            }
        }

        /// <summary>
        /// Visibility of the category tags, visible if no filter is selected.
        /// </summary>
        private Visibility _CategoryTagsVisibility;

        /// <summary>
        /// Initialised in the constructor from CategoriesVisibility, then switched by
        /// SelectedFilter.
        /// </summary>
        public Visibility CategoryTagsVisibility
        {
            get
            {
                return _CategoryTagsVisibility;
            }
            set
            {
                _CategoryTagsVisibility = value;
                NotifyPropertyChanged(nameof(CategoryTagsVisibility));
            }
        }
        #endregion
        #endregion

        #region item number
        /// <summary>
        /// Collection of item number item tags.
        /// </summary>
        [Persistent(LoadValue = false)]
        public ICollection<ItemNumberItemTagVM> ItemNumbers { get; set; }
            = new List<ItemNumberItemTagVM>();

        #endregion

        #region kategory filter
        /// <summary>
        /// Gets the <see cref="Visibility"/> of the categories (bars, panels).
        /// Is visible if _Bars.Count() + _Panels.Count() > 0.
        /// </summary>
        public Visibility CategoriesVisibility
        {
            get
            {
                // Counts both sequences on every read. For example, 0 bars and 0 panels gives
                // Collapsed, while 2 bars and 0 panels gives Visible.
                if (_Bars.Count() + _Panels.Count() <= 0)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the all <see cref="Visibility"/> based lists.
        /// </summary>
        /// <param name="comparer">Comperator for tags.</param>
        /// <param name="bars">Bars for tagging.</param>
        /// <param name="panels">Panels for tagging.</param>
        public TaggingVM(
            IPartComparer comparer,
            IEnumerable<IBar> bars,
            IEnumerable<IPanel> panels)
        {
            // Dependencies are stored first because the loops below and CategoriesVisibility read
            // the fields.
            _Comparer = comparer;
            _Bars = bars;
            _Panels = panels;

            #region init category tag item list with bars, profiles and windows
            // Each bar's definition is classified in order: parametric profile, then norm bar,
            // otherwise cut class.
            foreach (IBar bar in _Bars)
            {
                CategoryItemType categoryType = CategoryItemType.None;
                {
                    //Profiles and windows
                    if (BarDefinition.IsParametricProfile(bar.Definition))
                        categoryType = CategoryItemType.ParametricProfile;
                    else if (BarDefinition.IsNormBar(bar.Definition))
                        categoryType = CategoryItemType.NormBar;
                    else
                        categoryType = CategoryItemType.CutClass;
                }

                // Every segment of every part chain contributes to the category, material and
                // item-number lists.
                foreach (IBarPartChain partChain in bar.PartChains)
                {
                    foreach (IBarPartSegment segment in partChain.Segments)
                    {
                        //kategory tags
                        if (categoryType == CategoryItemType.CutClass ||
                           categoryType == CategoryItemType.NormBar ||
                           categoryType == CategoryItemType.ParametricProfile)
                        {
                            // Categories are keyed by the cut class of the segment's definition occurrence.
                            CategoryItemTagVM categoryItemTagVM = CategoryItemTagVMs.FirstOrDefault((item) => item.CutClass == segment.DefinitionOccurence.CutClass);
                            // One category per distinct cut class. Its tag is the first three
                            // characters of the cut class display name plus "-", so a name such as
                            // "Frame" gives "Fra-".
                            if (categoryItemTagVM == null)
                            {
                                categoryItemTagVM =
                                    new CategoryItemTagVM(segment.DefinitionOccurence.CutClass,
                                                          segment.DefinitionOccurence.CutClass.CutClass.DisplayName,
                                                          segment.DefinitionOccurence.CutClass.PanelSide,
                                                          segment.DefinitionOccurence.CutClass.CutClass.DisplayName.Substring(0, 3) + "-",
                                                          false,
                                                          CategoryItemType.CutClass,
                                                          NotifyCategories);

                                //# link material to category
                                if (segment.Definition.Material != null)
                                    categoryItemTagVM.materials.Add(segment.Definition.Material.InternalName);
                                //# link item number to category
                                if (segment.Definition.ItemNumber != null)
                                    categoryItemTagVM.itemNumbers.Add(segment.Definition.ItemNumber.Value);

                                // Subscribed before the item is added, so every later checkbox
                                // change on it reaches CategoryVisibilityHasChanged.
                                categoryItemTagVM.PropertyChanged += CategoryVisibilityHasChanged;
                                CategoryItemTagVMs.Add(categoryItemTagVM);
                            }
                            else
                            {
                                //# link material to category
                                if (segment.Definition.Material != null && categoryItemTagVM.materials.FirstOrDefault((entry) => entry == segment.Definition.Material.InternalName) == null)
                                    categoryItemTagVM.materials.Add(segment.Definition.Material.InternalName);
                                //# link item number to category
                                if (segment.Definition.ItemNumber != null && categoryItemTagVM.itemNumbers.FirstOrDefault((entry) => entry == segment.Definition.ItemNumber.Value) == null)
                                    categoryItemTagVM.itemNumbers.Add(segment.Definition.ItemNumber.Value);
                            }
                        }

                        //material tags
                        Material material = segment.Definition.Material;
                        // Materials are deduplicated with Material's == operator. The tag prefix
                        // is clamped with Math.Min, so a two-character name such as "Al" gives
                        // "Al-".
                        if (material != null && !Materials.Any((item) => item.Material == material))
                        {
                            MaterialItemTagVM materialItemTagVM = new MaterialItemTagVM(material, material.DisplayName, material.InternalName, material.DisplayName.Substring(0, Math.Min(3, material.DisplayName.Length)) + "-", NotifyMaterials);
                            // Routes this material's checkbox changes to
                            // MaterialVisibilityHasChanged.
                            materialItemTagVM.PropertyChanged += MaterialVisibilityHasChanged;
                            Materials.Add(materialItemTagVM);
                        }

                        //item number tags
                        ItemNumber itemNumber = segment.Definition.ItemNumber;
                        // Skips null and Empty item numbers. Only the first segment with a given
                        // item number creates the entry, so its DisplayName and Profiles are the
                        // ones kept.
                        if (itemNumber != null && itemNumber != ItemNumber.Empty && !ItemNumbers.Any((item) => item.ItemNumber == itemNumber))
                        {
                            // Bar entries keep the full item-number value and the definition's
                            // profiles.
                            ItemNumberItemTagVM itemNumberItemTagVM = new ItemNumberItemTagVM(itemNumber, segment.DisplayName, itemNumber.Value, NotifyItemNumbers, segment.Definition.Profiles);
                            itemNumberItemTagVM.PropertyChanged += ItemNumberVisibilityHasChanged;
                            ItemNumbers.Add(itemNumberItemTagVM);
                        }
                    }
                }
            }
            #endregion

            #region init category tag item list with panels
            // Stays null when there are no panels. The panel loop below then runs zero times, so
            // it is never dereferenced.
            CategoryItemTagVM panelCategoryItemTagVM = null;
            // All panels share one category, named after the first panel's definition.
            if (_Panels.Count() > 0) //First panelanel in. All panels are the same cut class.
            {
                 // Built with an empty cut-class record and IsPanel set to true, so OnApply passes
                 // it on as a panel category.
                 panelCategoryItemTagVM =
                    new CategoryItemTagVM(new CutClassData(PanelSide.None, null),
                                          _Panels.First().Definition.Name,
                                          PanelSide.None,
                                          Text.DB["PLT_Tagging_005", "Füllung-"],
                                          true,
                                          CategoryItemType.Panel,
                                          NotifyCategories);

                // Unchecking the panel category goes through the same handler as the bar
                // categories.
                panelCategoryItemTagVM.PropertyChanged += CategoryVisibilityHasChanged;
                CategoryItemTagVMs.Add(panelCategoryItemTagVM);
            }

            // Each panel's material falls into one of three cases: a new material, no material
            // (defaults to the library's Multi), or an already known material that only needs
            // linking.
            foreach (IPanel panel in _Panels)
            {
                //material tags
                Material material = panel.Definition.Material;

                // A material not yet listed gets its own tag entry and is linked to the panel
                // category.
                if (material != null && !Materials.Any((item) => item.Material == material))
                {
                    Material multi = Material.Multi;

                    string str;
                    // The Multi entry takes its label from Material.Multi instead of the panel
                    // material's own display name.
                    if (material.InternalName == "Multi")
                        str = multi.DisplayName;
                    else
                        str = material.DisplayName;

                    // The tag prefix is clamped to the label length, as for bar materials.
                    MaterialItemTagVM materialItemTagVM = new MaterialItemTagVM(material, str, material.InternalName, str.Substring(0, Math.Min(3, str.Length)) + "-", NotifyMaterials);
                    materialItemTagVM.PropertyChanged += MaterialVisibilityHasChanged;
                    Materials.Add(materialItemTagVM);

                    //# link material to category
                    if (panelCategoryItemTagVM.materials.FirstOrDefault((entry) => entry == material.InternalName) == null)
                        panelCategoryItemTagVM.materials.Add(material.InternalName);
                }
                else if (material == null) //If empty, minimum default - "Multi".
                {
                    // A panel without a material is treated as Multi from the material library.
                    // The tag entry is added once, but the category link is checked for every such
                    // panel.
                    Material panelDefaultMaterial = MaterialLib.Find("Multi");
                    if (!Materials.Any((item) => item.Material == panelDefaultMaterial))
                    {
                        MaterialItemTagVM materialItemTagVM = new MaterialItemTagVM(panelDefaultMaterial, panelDefaultMaterial.DisplayName, panelDefaultMaterial.InternalName, panelDefaultMaterial.DisplayName.Substring(0, 3) + "-", NotifyMaterials);
                        materialItemTagVM.PropertyChanged += MaterialVisibilityHasChanged;
                        Materials.Add(materialItemTagVM);
                    }
                    //# link material to category
                    if (panelCategoryItemTagVM.materials.FirstOrDefault((entry) => entry == panelDefaultMaterial.InternalName) == null)
                        panelCategoryItemTagVM.materials.Add(panelDefaultMaterial.InternalName);
                }
                else
                {
                    //# link material to category
                    if (panelCategoryItemTagVM.materials.FirstOrDefault((entry) => entry == material.InternalName) == null)
                        panelCategoryItemTagVM.materials.Add(material.InternalName);
                }

                //item number tags
                ItemNumber itemNumber = panel.Definition.ItemNumber;
                // Panel item numbers need more than three characters to get a tag entry, and the
                // entry shows only the first three, so "12345" appears as "123". The category link
                // below uses the full value and ignores the length test.
                if (itemNumber != null &&
                    itemNumber != ItemNumber.Empty &&
                    itemNumber.Value.Length > 3 &&
                    !ItemNumbers.Any((item) => item.ItemNumber == itemNumber))
                {
                    // Panel entries carry no profiles.
                    ItemNumberItemTagVM itemNumberItemTagVM = new ItemNumberItemTagVM(itemNumber, panel.DisplayName, itemNumber.Value.Substring(0, 3), NotifyItemNumbers, null);
                    itemNumberItemTagVM.PropertyChanged += ItemNumberVisibilityHasChanged;
                    ItemNumbers.Add(itemNumberItemTagVM);
                }
                //# link item number to category
                if (itemNumber != null && panelCategoryItemTagVM.itemNumbers.FirstOrDefault((entry) => entry == itemNumber.Value) == null)
                    panelCategoryItemTagVM.itemNumbers.Add(itemNumber.Value);
            }

            // Set through the field so the constructor raises no notification.
            _CategoryTagsVisibility = CategoriesVisibility;
            #endregion

            #region add item numbers to VisibilityFilter list
            // The item-number filter is offered only when at least one item-number tag exists.
            // CheckIfItemNumberIsReferencedInAnyCategory may later remove it or add it back.
            if (ItemNumbers.Count > 0)
            {
                Filters.Add(Tuple.Create(FilterCategory.ItemNumber, Text.DB["PLT_VisibilityFilter_005", "Artikelnummer"]));
            }
            #endregion

            // Persistent properties are grouped under the key "TaggingVM". Loaded values arrive
            // through PersistentPropertiesLoaded.
            PersistentPropertyVM = new PersistentPropertyVM(this, "TaggingVM");
            PersistentPropertyVM.PropertyGroupLoadedEventHandler += PersistentPropertiesLoaded;
        }
        #endregion

        #region private bool _HideNotTaggedCheckboxIsEnabled  
        /// <summary>
        /// Starts enabled, matching the initial AreAllCategoriesVisible of true.
        /// </summary>
        private bool _HideNotTaggedCheckboxIsEnabled = true;

        /// <summary>
        /// Gets / sets if the hide not tagged checkbox is enabled.
        /// </summary>
        public bool HideNotTaggedCheckboxIsEnabled
        {
            get
            {
                return _HideNotTaggedCheckboxIsEnabled;
            }
            set
            {
                // Notifies only on change. CategoryVisibilityHasChanged assigns this property
                // repeatedly.
                if (_HideNotTaggedCheckboxIsEnabled != value)
                {
                    _HideNotTaggedCheckboxIsEnabled = value;
                    NotifyPropertyChanged(nameof(HideNotTaggedCheckboxIsEnabled));
                }
            }
        }
        #endregion
        #region HideNotTagged
        /// <summary>
        /// Persisted. OnApply applies it only while HideNotTaggedCheckboxIsEnabled is also true.
        /// </summary>
        private bool _HideNotTagged;

        [Persistent]
        public bool HideNotTagged
        {
            get { return _HideNotTagged; }
            set
            {
                if (_HideNotTagged != value)
                {
                    _HideNotTagged = value;
                    NotifyPropertyChanged(nameof(HideNotTagged));
                }
            }
        }
        #endregion
        /// <summary>
        /// Driven by the AreAllCategoriesVisible setter: collapsed when all categories are visible,
        /// visible otherwise.
        /// </summary>
        public Visibility ShowAllCategories
        {
            get
            {
                return _ShowAllCategories;
            }
            set
            {
                _ShowAllCategories = value;
                NotifyPropertyChanged(nameof(ShowAllCategories));
            }
        }
        #region PersistentPropertiesLoaded
        /// <summary>
        /// The three lists are rebuilt from the current bars and panels, so the saved lists are
        /// only used to copy checked states onto entries with the same key. Saved entries without a
        /// match are ignored, and current entries without a saved counterpart keep their state.
        /// </summary>
        public void PersistentPropertiesLoaded(PersistentPropertyGroup group)
        {
            foreach (var property in group)
            {
                if (property.Name == nameof(CategoryItemTagVMs))
                {
                    // Ignored unless the saved value really is a list of CategoryItemTagVM.
                    if (property.Value is List<CategoryItemTagVM> categories)
                    {
                        foreach (var itemVM in CategoryItemTagVMs)
                        {
                            // Categories are matched by CutClass equality.
                            var categoryitem = categories.Where((x) => x.CutClass == itemVM.CutClass).FirstOrDefault();
                            if (categoryitem != null)
                            {
                                itemVM.CategoryIsChecked = categoryitem.CategoryIsChecked;
                                // The notify callback is reassigned alongside the copied checked
                                // state.
                                itemVM.NotifyCategories = NotifyCategories;
                            }
                        }
                    }
                }

                if (property.Name == nameof(Materials))
                {
                    if (property.Value is List<MaterialItemTagVM> materials)
                    {
                        foreach (var materialVM in Materials)
                        {
                            // Materials are matched by InternalName, not by Material reference.
                            var materialitem = materials.Where((x) => x.InternalName == materialVM.InternalName).FirstOrDefault();
                            if (materialitem != null)
                            {
                                materialVM.MaterialIsChecked = materialitem.MaterialIsChecked;
                                materialVM.NotifyMaterials = NotifyMaterials;
                            }
                        }
                        // Raised once after all material states are copied, so bindings refresh
                        // the list.
                        NotifyPropertyChanged(nameof(Materials));
                    }
                }

                if (property.Name == nameof(ItemNumbers))
                {
                    if (property.Value is List<ItemNumberItemTagVM> itemnumbers)
                    {
                        foreach (var itemNumberVM in ItemNumbers)
                        {
                            // Item numbers are matched by ItemNumber equality.
                            var itemnumberitem = itemnumbers.Where((x) => x.ItemNumber == itemNumberVM.ItemNumber).FirstOrDefault();
                            if (itemnumberitem != null)
                            {
                                itemNumberVM.ItemNumberIsChecked = itemnumberitem.ItemNumberIsChecked;
                                itemNumberVM.NotifyItemNumbers = NotifyItemNumbers;
                            }
                        }
                        NotifyPropertyChanged(nameof(ItemNumbers));
                    }
                }
            }
        }
        #endregion
        #region Category tag visibility has changed
        /// <summary>
        /// Runs on any PropertyChanged of a category item. While at least one category is checked,
        /// it refreshes which materials and item numbers are shown. When none is checked, it
        /// switches back to all categories and re-checks every category, with the guard flag
        /// suppressing the nested events.
        /// </summary>
        public void CategoryVisibilityHasChanged(object sender, EventArgs e)
        {
            if (isActivatingAllCategoryCheckBoxes)
                return;
            if (CategoryItemTagVMs.Any((partItemTagVM) => partItemTagVM.CategoryIsChecked == false))
            {
                HideNotTaggedCheckboxIsEnabled = true;
            }
            else
            {
                HideNotTaggedCheckboxIsEnabled = true;
            }
            // With a checked category present, only the dependent entry visibilities are
            // refreshed.
            if (CategoryItemTagVMs.Any((partItemTagVM) => partItemTagVM.CategoryIsChecked == true))
            {
                CheckIfMaterialIsReferencedInAnyCategory();
                CheckIfItemNumberIsReferencedInAnyCategory();
                return; //Minimum of one tag item type must be checked.
            }
            // Reaching this line means no category is checked. Setting this to true enables the
            // all-categories tag and collapses the individual categories.
            AreAllCategoriesVisible = true;
            // Each assignment in the loop fires this handler again, and the flag makes those calls
            // return immediately.
            isActivatingAllCategoryCheckBoxes = true;
            foreach (var cutCategoryItemTagVM in CategoryItemTagVMs)
                cutCategoryItemTagVM.CategoryIsChecked = true;
            isActivatingAllCategoryCheckBoxes = false;

            // Runs after the bulk re-check so the visibilities reflect all categories being
            // checked.
            CheckIfMaterialIsReferencedInAnyCategory();
            CheckIfItemNumberIsReferencedInAnyCategory();

        }
        /// <summary>
        /// A material entry stays visible only if its InternalName appears in the material list of
        /// at least one checked category. For example, unchecking the only category that contains a
        /// material collapses that material.
        /// </summary>
        private void CheckIfMaterialIsReferencedInAnyCategory()
        {
            foreach (var materialItemTagVM in Materials)
            {
                bool found = false;
                foreach (var categoryItemTagVM in CategoryItemTagVMs)
                { 
                    if (categoryItemTagVM.CategoryIsChecked)
                    {
                        //# link material to category
                        foreach (var materialTAG in categoryItemTagVM.materials)
                        {
                            if (materialItemTagVM.InternalName == materialTAG)
                            {
                                found = true;
                            }

                        }
                    }
                }
                // Collapsed entries are excluded from the minimum-one-checked rule and from
                // OnApply.
                if (found)
                {
                    materialItemTagVM.MaterialEntryVisibility = Visibility.Visible;
                }
                else
                {
                    materialItemTagVM.MaterialEntryVisibility = Visibility.Collapsed;
                }

            }
        }
        /// <summary>
        /// Same rule as for materials, comparing full item-number values. It also keeps the
        /// item-number filter option in step with whether any entry remains visible.
        /// </summary>
        private void CheckIfItemNumberIsReferencedInAnyCategory()
        {
            // Counts the entries left visible, which decides whether the filter option stays.
            int numberOfVisibleItems = 0;

            foreach (var itemNumberItemTagVM in ItemNumbers)
            {
                bool found = false;
                foreach (var categoryItemTagVM in CategoryItemTagVMs)
                {
                    if (categoryItemTagVM.CategoryIsChecked)
                    {
                        //# link item number to category
                        foreach (var itemNumberTAG in categoryItemTagVM.itemNumbers)
                        {
                            // Matching uses the full item number value, not DisplayName. For panel
                            // entries the display value is only the three-character prefix.
                            if (itemNumberItemTagVM.ItemNumber.Value == itemNumberTAG)
                            {
                                found = true;
                            }

                        }
                    }
                }
                if (found)
                {
                    numberOfVisibleItems += 1;
                    itemNumberItemTagVM.ItemNumberEntryVisibility = Visibility.Visible;
                }
                else
                {
                    itemNumberItemTagVM.ItemNumberEntryVisibility = Visibility.Collapsed;
                }
            }
            // A freshly created tuple matches the listed one because Tuple compares by value.
            // Removing an absent entry does nothing, and Contains prevents a second copy.
            if (numberOfVisibleItems == 0)
            {
                Filters.Remove(Tuple.Create(FilterCategory.ItemNumber, Text.DB["PLT_VisibilityFilter_005", "Artikelnummer"]));
            }
            else if (!Filters.Contains(Tuple.Create(FilterCategory.ItemNumber, Text.DB["PLT_VisibilityFilter_005", "Artikelnummer"])))
            {
                Filters.Add(Tuple.Create(FilterCategory.ItemNumber, Text.DB["PLT_VisibilityFilter_005", "Artikelnummer"]));
            }
        }

        /// <summary>
        /// Notifies entry list of <see cref="CategoryItemTagVMs"/>.
        /// </summary>
        private void NotifyCategories()
        {
            // Passed to every category item as its callback, so any item can trigger a refresh of
            // the whole list.
            NotifyPropertyChanged(nameof(CategoryItemTagVMs));
        }
        #endregion
        #region Material tag visibility has changed
        private void NotifyMaterials()
        {
            // Passed to every material item as its callback.
            NotifyPropertyChanged(nameof(Materials));
        }

        /// <summary>
        /// When no visible material remains checked, the filter is reset to None and every material
        /// is re-checked. Checked but collapsed materials do not count.
        /// </summary>
        public void MaterialVisibilityHasChanged(object sender, EventArgs e)
        {
            if (isActivatingAllMaterialCheckBoxes) 
                return;
            if (Materials.Any((materialItemTagVM) => materialItemTagVM.MaterialIsChecked && materialItemTagVM.MaterialEntryVisibility == Visibility.Visible))
                return; //Minimum of one material tag must be checked.
            // Resetting to None also makes the category tags visible again through the
            // SelectedFilter setter.
            SelectedFilter = FilterCategory.None;
            isActivatingAllMaterialCheckBoxes = true;
            foreach (var materialItemTagVM in Materials)
                materialItemTagVM.MaterialIsChecked = true;
            isActivatingAllMaterialCheckBoxes = false;
        }
        #endregion
        #region Item numbers tag visibility has changed
        private void NotifyItemNumbers()
        {
            // Passed to every item-number item as its callback.
            NotifyPropertyChanged(nameof(ItemNumbers));
        }

        /// <summary>
        /// Same minimum-one rule for item numbers. The filter is reset only when the item-number
        /// filter is the active one.
        /// </summary>
        public void ItemNumberVisibilityHasChanged(object sender, EventArgs e)
        {
            if (isActivatingAllItemNumberCheckBoxes) 
                return;
            if (ItemNumbers.Any((itemNumberTagVM) => itemNumberTagVM.ItemNumberIsChecked && itemNumberTagVM.ItemNumberEntryVisibility == Visibility.Visible))
                return; //Minimum of one item number tag must be checked.
            if (SelectedFilter == FilterCategory.ItemNumber) SelectedFilter = FilterCategory.None;
            isActivatingAllItemNumberCheckBoxes = true;
            foreach (var itemNumberTagVM in ItemNumbers)
                itemNumberTagVM.ItemNumberIsChecked = true;
            isActivatingAllItemNumberCheckBoxes = false;
        }
        #endregion
        #region bool field isActivatingAllCategoryCheckBoxes
        /// <summary>
        /// Set only while the matching handler re-checks all items itself. Each of the three flags
        /// silences its own handler during that loop.
        /// </summary>
        private bool isActivatingAllCategoryCheckBoxes;
        #endregion
        #region bool field isActivatingAllMaterialCheckBoxes
        private bool isActivatingAllMaterialCheckBoxes;
        #endregion
        #region bool field isActivatingAllItemNumberCheckBoxes
        private bool isActivatingAllItemNumberCheckBoxes;
        #endregion

        #region Apply
        /// <summary>
        /// Translates the selection into the calculator's inputs. For example, with all categories
        /// visible and no filter, the mode is All and the only tag is AllCategoriesSelectedTag.
        /// With the material filter, the mode is ExtendedMaterial and the tags come from checked,
        /// visible materials.
        /// </summary>
        protected override bool OnApply()
        {
            IList<CutClassTagging> CutClasses = new List<CutClassTagging>();

            // Every value is 1. The ContainsKey checks stop Add from throwing when two entries
            // produce the same tag, such as two names starting with "Fra".
            var ppt = new Dictionary<string, int>(); //Key = tag, Value = count.
            TaggingMode taggingMode = TaggingMode.None;

            // Null and false both take the default branch and use the individually checked
            // categories.
            switch (AreAllCategoriesVisible)
            {
                case true:
                    if (SelectedFilter == FilterCategory.None)
                    {
                        taggingMode = TaggingMode.All;
                        ppt.Add(AllCategoriesSelectedTag, 1);
                    }
                    break;
                default:
                    foreach (CategoryItemTagVM CutCategory in CategoryItemTagVMs)
                    {
                        CutClassTagging cc = new CutClassTagging(CutCategory.DisplayName, CutCategory.PanelSide, CutCategory.Tag, CutCategory.IsPanel);
                        // Only checked categories are passed on as cut classes.
                        if (CutCategory.CategoryIsChecked)
                        {
                            if (AreAllCategoriesVisible != true)
                                CutClasses.Add(cc);

                            // With a filter active the mode is not set here; the filter block
                            // below decides it.
                            if (SelectedFilter == FilterCategory.None)
                            {
                                taggingMode = TaggingMode.CutClasses;
                                if (!ppt.ContainsKey(CutCategory.Tag)) ppt.Add(CutCategory.Tag, 1);
                            }
                        }
                    }
                    break;
            }

            List<ExtendedTagging> extendedTaggings = new List<ExtendedTagging>();
            // A selected filter overrides the mode chosen above. Only entries that are both
            // checked and visible contribute a tagging and a tag.
            if (SelectedFilter == FilterCategory.Material)
            {
                taggingMode = TaggingMode.ExtendedMaterial;
                foreach (MaterialItemTagVM MaterialItem in Materials)
                {
                    if (MaterialItem.MaterialIsChecked && MaterialItem.MaterialEntryVisibility == Visibility.Visible)
                    {
                        extendedTaggings.Add(new ExtendedTagging(MaterialItem.InternalName, MaterialItem.Tag));
                        if (!ppt.ContainsKey(MaterialItem.Tag)) ppt.Add(MaterialItem.Tag, 1);
                    }
                }
            }
            else if (SelectedFilter == FilterCategory.ItemNumber)
            {
                taggingMode = TaggingMode.ExtendedItemnumber;
                foreach (ItemNumberItemTagVM ItemNumberItem in ItemNumbers)
                {
                    if (ItemNumberItem.ItemNumberIsChecked && ItemNumberItem.ItemNumberEntryVisibility == Visibility.Visible)
                    {
                        // Item-number taggings are keyed by the entry's DisplayName, not by
                        // ItemNumber.Value.
                        extendedTaggings.Add(new ExtendedTagging(ItemNumberItem.DisplayName, ItemNumberItem.Tag));
                        if (!ppt.ContainsKey(ItemNumberItem.Tag)) ppt.Add(ItemNumberItem.Tag, 1);
                    }
                }
            }

            // Every segment of every bar is passed on, not only those in checked categories.
            IList<IBarPartSegment> RegenBarParts = new List<IBarPartSegment>();
            foreach (IBar bar in _Bars)
            {
                foreach (var part in bar.PartChains)
                {
                    foreach (IBarPartSegment segment in part.Segments)
                    {
                        RegenBarParts.Add(segment);
                    }
                }
            }

            // Hiding untagged parts applies only when the checkbox is both enabled and checked.
            bool hideNotTaggedIsVisible = HideNotTaggedCheckboxIsEnabled && HideNotTagged;

            // Bars are tagged first, then panels, with the same inputs and the same tag
            // dictionary.
            TaggingCalculator.CalculateBarTags(RegenBarParts, CutClasses, extendedTaggings, ppt, taggingMode, hideNotTaggedIsVisible, _Comparer);
            TaggingCalculator.CalculatePanelTags(_Panels, CutClasses, extendedTaggings, ppt, taggingMode, hideNotTaggedIsVisible, _Comparer);

            // Always reports success.
            return true;
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            // Detaches the load handler after completion so later group loads no longer reach this
            // instance.
            PersistentPropertyVM.PropertyGroupLoadedEventHandler -= PersistentPropertiesLoaded;
        }
        #endregion
    }
}
