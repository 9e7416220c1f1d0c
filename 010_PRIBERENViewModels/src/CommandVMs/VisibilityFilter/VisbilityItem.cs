using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    /// <summary>
    /// Represents a Visibility Group of Items with Boolean value
    /// </summary>
    [DataContract]
    public class VisbilityItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Notifies when property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or Sets the action to perform after one property has changed
        /// </summary>
        public Action NotifyItems { get; set; }

        /// <summary>
        /// Gets or Sets the Display Name
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        // Backing field
        bool _IsVisible;
        /// <summary>
        /// Gets or Sets True if the panels are visible<br/>
        /// Gets or Sets True if the components are visible<br/>
        /// Gets True if all the Items are visible
        /// </summary>
        [DataMember]
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                // Only NotifyItems is called here. No PropertyChanged is raised for IsVisible.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    // Runs only on an actual change, so reassigning the same value does not notify
                    // the items.
                    NotifyItems?.Invoke();
                }
            }
        }

        // Backing Field
        System.Windows.Visibility _Visibility;
        /// <summary>
        /// Gets or Sets the visibility of the <see cref="VisbilityItem"/> item in the tree.
        /// </summary>
        public System.Windows.Visibility Visibility
        {
            get
            {
                return _Visibility;
            }
            set
            {
                // Not a data member, so it is not saved and restored. A change raises
                // PropertyChanged for the tree.
                if (_Visibility != value)
                {
                    _Visibility = value;
                    var eventArg = new PropertyChangedEventArgs(nameof(Visibility));
                    PropertyChanged?.Invoke(this, eventArg);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="VisbilityItem"/> 
        /// </summary>
        /// <param name="displayName"><see cref="DisplayName"/></param>
        /// <param name="notifyItems"><see cref="VisibilityFilterViewModel.NotifyVisibility"/></param>
        public VisbilityItem(string displayName, Action notifyItems)
        {
            // IsVisible starts false and Visibility starts at Visible, the enum default, until
            // they are set.
            DisplayName = displayName;
            NotifyItems = notifyItems;
        }

    }
}
