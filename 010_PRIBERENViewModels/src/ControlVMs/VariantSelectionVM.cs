/*
 * Lets the user tick which bar part definitions count as variants of a base definition, and
 * previews a chosen candidate against the base. The constructor builds the candidate list from a
 * folder, keeping only definitions with a compatible profile count, a different Id, a matching or
 * unset panel side and the same part type. Variants already preselected are then checked, and any
 * not found among the candidates are appended. OnApply rewrites SelectedVariants from the checked
 * items, and OnComplete detaches the preview collection handler.
 */
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Model;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using PRIBEREN.Model.Enums;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class VariantSelectionVM : CommandVM
    {
        /// <summary>
        /// Pairs a definition with the checkbox state bound in the variant list.
        /// </summary>
        public class CheckableBarDefinition
        {
            public IBarPartDefinition BarPartDefinition { get; set; }
            public bool IsChecked { get; set; }
            internal CheckableBarDefinition(IBarPartDefinition barPartDefinition, bool isChecked = false)
            {
                BarPartDefinition = barPartDefinition;
                IsChecked = isChecked;
            }
        }

        #region Properties
        public IBarPartDefinition BaseDefinition { get; private set; }

        private IBarPartDefinition _SelectedDefinition;
        public IBarPartDefinition SelectedDefinition
        {
            get => _SelectedDefinition;
            // Each change rebuilds the whole preview: the base profiles in their default style,
            // then the chosen definition's profiles as red dashed outlines. Setting null leaves
            // only the base profiles.
            set
            {
                if (_SelectedDefinition != value)
                {
                    _SelectedDefinition = value;

                    GeometryItems.Clear();
                    foreach (var profile in BaseDefinition.Profiles)
                        GeometryItems.Add(new GeometryPreviewItem(profile));
                    if (SelectedDefinition != null)
                        foreach (var profile in SelectedDefinition.Profiles)
                            GeometryItems.Add(new GeometryPreviewItem(profile, Colors.Red, Colors.Transparent, GeometryPreviewItem.Dashtype.Dashed));
                    NotifyPropertyChanged("SelectedDefinition");
                }
            }
        }

        private ObservableCollection<GeometryPreviewItem> _GeometryItems;
        /// <summary>Wraps _GeometryItems</summary>
        public ObservableCollection<GeometryPreviewItem> GeometryItems
        {
            get => _GeometryItems;
            set
            {
                if (_GeometryItems != value)
                {
                    _GeometryItems = value;
                    NotifyPropertyChanged("GeometryItems");
                }
            }
        }

        /// <summary>
        /// Starts as a copy of the caller's variants, so ticking items does not change the caller's
        /// collection until it reads this list after OnApply.
        /// </summary>
        public List<IBarPartDefinition> SelectedVariants { get; private set; }
        public List<CheckableBarDefinition> AllVariants { get; private set; }
        #endregion Properties

        internal VariantSelectionVM(IBarPartDefinition baseDefinition, PanelSide sector, ICollection<IBarPartDefinition> variants, BarDefFolder selectionFolder)
        {
            BaseDefinition = baseDefinition;
            // Decides which folder parts can match: a single-profile base accepts only
            // single-profile parts, and a multi-profile base accepts only multi-profile parts.
            var multiProfile = BaseDefinition.Profiles.Count > 1;
            var geometryItems = new List<GeometryPreviewItem>();

            foreach (var profile in BaseDefinition.Profiles)
                geometryItems.Add(new GeometryPreviewItem(profile));

            GeometryItems = new ObservableCollection<GeometryPreviewItem>(geometryItems);
            // Every Clear and Add on the preview raises GeometryItems changed, so bindings that
            // read the whole collection refresh.
            GeometryItems.CollectionChanged += GeometryItemsCollectionChanged;
            SelectedVariants = new List<IBarPartDefinition>(variants ?? new List<IBarPartDefinition>());
            AllVariants = new List<CheckableBarDefinition>();

            var type = PartDefinitionFactory.GetPartType(baseDefinition);
            foreach (var definition in selectionFolder.Parts)
            {
                // For a base with two profiles, a part with one profile is skipped. Parts with
                // zero profiles pass this check whichever kind of base it is.
                if ((multiProfile && definition.Profiles.Count == 1) || (!multiProfile && definition.Profiles.Count > 1))
                    continue;

                if (definition.Id == baseDefinition.Id)
                    continue;

                // A part whose panel side is NotSet is accepted for any sector.
                if (definition.PanelSide != PanelSide.NotSet && definition.PanelSide != sector)
                    continue;

                if (type != PartDefinitionFactory.GetPartType(definition))
                    continue;

                AllVariants.Add(new CheckableBarDefinition(definition));
            }

            // Preselected variants are appended even if the folder filters above would have
            // rejected them, so an existing selection is never silently dropped. The Id lookup
            // then checks the matching item.
            foreach (var selectedVariant in SelectedVariants)
            {
                if (!IsDuplicate(selectedVariant.Id))
                {
                    AllVariants.Add(new CheckableBarDefinition(selectedVariant));
                }

                var tempContainer = AllVariants.Find(o => o.BarPartDefinition.Id == selectedVariant.Id);
                if (tempContainer != null)
                    tempContainer.IsChecked = true;
            }
        }

        private void GeometryItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("GeometryItems");
        }

        /// <summary>
        /// Compares by Id and returns true on the first match. It returns false while AllVariants
        /// is still null.
        /// </summary>
        private bool IsDuplicate(PartDefinitionID id)
        {
            if (AllVariants == null) return false;

            foreach (var _ in AllVariants.Where(item => item.BarPartDefinition.Id == id))
                return true;
            return false;
        }

        #region CommandVM
        protected override bool CanApply()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the result in AllVariants order, meaning folder candidates first and appended
        /// preselected variants after them.
        /// </summary>
        protected override bool OnApply()
        {
            SelectedVariants.Clear();
            foreach (var item in AllVariants.Where(item => item.IsChecked))
                SelectedVariants.Add(item.BarPartDefinition);
            return true;
        }

        /// <summary>
        /// After this, changes to GeometryItems no longer raise property notifications.
        /// </summary>
        protected override void OnComplete()
        {
            GeometryItems.CollectionChanged -= GeometryItemsCollectionChanged;
        }
        #endregion CommandVM
    }
}
