/*
 * Represents one selectable entry in a list or grid, identified by an enum value and shown with an
 * image and a tooltip. Its marked and enabled flags can change later and notify the view.
 */
using System;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class ListGridItemVM : BaseVM
    {
        /// <summary>
        /// Assigning through the setters raises a notification only for flags that differ from
        /// false, such as IsEnabled at its default of true.
        /// </summary>
        public ListGridItemVM(Enum enumValue, string imageSource, string toolTipText, bool isMarked = false, bool isEnabled = true)
        {
            EnumValue = enumValue;
            ImageSource = imageSource;
            ToolTipText = toolTipText;
            IsMarked = isMarked;
            IsEnabled = isEnabled;
        }

        public Enum EnumValue { get; }
        public string ImageSource { get; }
        public string ToolTipText { get; }

        private bool _IsMarked;
        public bool IsMarked
        {
            get => _IsMarked;
            // Notifies only on an actual change, so assigning the same value again raises no
            // notification.
            set
            {
                if (_IsMarked != value)
                {
                    _IsMarked = value;
                    NotifyPropertyChanged(nameof(IsMarked));
                }
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    NotifyPropertyChanged(nameof(IsEnabled));
                }
            }
        }
    }
}
