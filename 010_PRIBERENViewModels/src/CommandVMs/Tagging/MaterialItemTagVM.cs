/*
 * Holds one material row of the tagging window: its tag, a check state that calls the owner back
 * on each real change, and a visibility the owner sets.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

using System;
using System.Windows;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// One material row of the tagging window with the tag its parts get.
    /// </summary>
    public class MaterialItemTagVM : BaseVM
    {
        /// <summary>
        /// A new row starts checked and visible.
        /// </summary>
        private bool _MaterialIsChecked = true;
        private Visibility _MaterialEntryVisibility = Visibility.Visible;

        public MaterialItemTagVM(Material material, string displayName, string internalName, string tag, Action notifyMaterials)
        {
            Material = material;
            DisplayName = displayName;
            InternalName = internalName;
            Tag = tag;
            NotifyMaterials = notifyMaterials;
        }

        public Material Material { get; }

        public string DisplayName { get; }

        /// <summary>
        /// CategoryItemTagVM.materials holds internal names, so this name, not DisplayName, is the
        /// form those lists share.
        /// </summary>
        public string InternalName { get; }

        public string Tag { get; set; }

        public Action NotifyMaterials { get; set; }

        public bool MaterialIsChecked
        {
            get => _MaterialIsChecked;
            set
            {
                // An unchanged value returns early, so NotifyMaterials fires only on a real
                // toggle.
                if (_MaterialIsChecked != value)
                {
                    _MaterialIsChecked = value;
                    NotifyPropertyChanged();
                    // The callback runs after the new value is stored and announced, so the owner
                    // sees it. A null callback is skipped.
                    NotifyMaterials?.Invoke();
                }
            }
        }

        /// <summary>Collapsed while no checked category holds this material.</summary>
        public Visibility MaterialEntryVisibility
        {
            get => _MaterialEntryVisibility;
            set
            {
                if (_MaterialEntryVisibility != value)
                {
                    _MaterialEntryVisibility = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
