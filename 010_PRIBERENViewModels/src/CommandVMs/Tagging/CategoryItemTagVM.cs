using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.Core;

using System;
using System.Collections.Generic;

namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// One category row of the tagging window: a cut class of the bars, or the panels, with the
    /// tag its parts get and the materials and item numbers found in it.
    /// </summary>
    public class CategoryItemTagVM : BaseVM
    {
        private bool _CategoryIsChecked = true;

        public CategoryItemTagVM(CutClassData cutClass, string displayName, PanelSide panelSide, string tag, bool isPanel, CategoryItemType type, Action notifyCategories)
        {
            CutClass = cutClass;
            DisplayName = displayName;
            PanelSide = panelSide;
            Tag = tag;
            IsPanel = isPanel;
            Type = type;
            NotifyCategories = notifyCategories;
        }

        public CutClassData CutClass { get; }

        public string DisplayName { get; }

        public PanelSide PanelSide { get; }

        public string Tag { get; set; }

        public bool IsPanel { get; }

        public CategoryItemType Type { get; }

        public Action NotifyCategories { get; set; }

        /// <summary>Internal names of the materials of the parts in this category.</summary>
        public List<string> materials { get; } = new List<string>();

        /// <summary>Item number values of the parts in this category.</summary>
        public List<string> itemNumbers { get; } = new List<string>();

        public bool CategoryIsChecked
        {
            get => _CategoryIsChecked;
            set
            {
                if (_CategoryIsChecked != value)
                {
                    _CategoryIsChecked = value;
                    NotifyPropertyChanged();
                    NotifyCategories?.Invoke();
                }
            }
        }
    }
}
