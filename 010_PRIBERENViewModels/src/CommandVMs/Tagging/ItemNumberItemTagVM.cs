/*
 * Holds one item number row of the tagging window: its tag, a check state that calls the owner
 * back on each real change, a visibility the owner sets, and one preview per profile passed in.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.ViewModels.Core;

using System;
using System.Collections.Generic;
using System.Windows;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// One item number row of the tagging window with the tag its parts get and the preview of
    /// the profiles, where the part has any.
    /// </summary>
    public class ItemNumberItemTagVM : BaseVM
    {
        /// <summary>
        /// Rows start checked and visible, so every item number is tagged until the user unchecks
        /// it.
        /// </summary>
        private bool _ItemNumberIsChecked = true;
        private Visibility _ItemNumberEntryVisibility = Visibility.Visible;

        public ItemNumberItemTagVM(ItemNumber itemNumber, string tag, string displayName, Action notifyItemNumbers, IEnumerable<MaterialProfile> profiles)
        {
            ItemNumber = itemNumber;
            DisplayName = displayName;
            Tag = tag;
            NotifyItemNumbers = notifyItemNumbers;
            // A null profile list leaves PartPreviews empty, and the row then shows no preview.
            if (profiles != null)
            {
                // Each profile gets the default look of GeometryPreviewItem: black solid outline
                // with light grey fill.
                foreach (var profile in profiles)
                    PartPreviews.Add(new GeometryPreviewItem(profile));
            }
        }

        public ItemNumber ItemNumber { get; }

        public string DisplayName { get; }

        public string Tag { get; set; }

        public Action NotifyItemNumbers { get; set; }

        public ICollection<GeometryPreviewItem> PartPreviews { get; } = new List<GeometryPreviewItem>();

        public bool ItemNumberIsChecked
        {
            get => _ItemNumberIsChecked;
            set
            {
                // Setting the value it already has raises nothing, so a callback that writes the
                // same value back stops here.
                if (_ItemNumberIsChecked != value)
                {
                    _ItemNumberIsChecked = value;
                    NotifyPropertyChanged();
                    // The owner is called after the field and PropertyChanged are updated, so it
                    // reads the new state. A null callback is skipped.
                    NotifyItemNumbers?.Invoke();
                }
            }
        }

        /// <summary>Collapsed while no checked category holds this item number.</summary>
        public Visibility ItemNumberEntryVisibility
        {
            get => _ItemNumberEntryVisibility;
            set
            {
                if (_ItemNumberEntryVisibility != value)
                {
                    _ItemNumberEntryVisibility = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
