using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    /// <summary>
    /// Represents a part available in the visibility filter
    /// </summary>
    [DataContract]
    public class PartItem : INotifyPropertyChanged, IPersistentEquivalence
    {
        /// <summary>
        /// Notifies when property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or Sets the action to perform for notifying the change of visibility
        /// </summary>
        public Action UpdateFilter { get; set; }

        /// <summary>
        /// Gets or Sets the action to perform for updating the item visibility
        /// </summary>
        public Action UpdateVisibility { get; set; }

        /// <summary>
        /// Gets or Sets the action to notify the parts if some change happens
        /// </summary>
        public Action NotifyParts { get; set; }

        /// <summary>
        /// Gets or Sets the part type
        /// </summary>
        [DataMember]
        public PartType PartType { get; set; }

        /// <summary>
        /// Gets or Sets the panel side
        /// </summary>
        [DataMember]
        public PanelSide PanelSide { get; set; }

        /// <summary>
        /// Gets or Sets the display name in the tree view
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or Sets whether or not the current item will be Visible
        /// </summary>
        [DataMember]
        public bool? IsVisible
        {

            get
            {
                return _IsVisible;
            }
            set
            {
                // Nullable comparison, so null, false and true are three distinct states.
                // Assigning the current value raises no callbacks and no change notification.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    // The filter and item visibility are refreshed before the view is told, and
                    // NotifyParts runs last, so every callback already reads the new value.
                    UpdateFilter?.Invoke();
                    UpdateVisibility?.Invoke();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
                    NotifyParts?.Invoke();
                }
            }
        }

        /// <summary>
        /// New items start hidden, so a constructor argument of false changes nothing and raises
        /// nothing.
        /// </summary>
        bool? _IsVisible = false;

        /// <summary>
        /// Creates a new instance of  <see cref="PartItem"/>
        /// </summary>
        /// <param name="isVisible">True if the part is visible</param>
        /// <param name="partType"><see cref="PartType"/></param>
        /// <param name="updateFilter">Action called to notify filterChange</param>
        /// <param name="updateVisibility">Action called to notify visibilityChange</param>
        /// <param name="notifyParts">Action to notify the PartItems and update the visibility</param>
        /// <param name="displayName">The name that will be displayed</param>
        /// <param name="panelSide">The side of the part</param>
        public PartItem(PartType partType, PanelSide panelSide, string displayName, bool? isVisible, Action updateFilter, Action updateVisibility, Action notifyParts)
        {
            PartType = partType;
            PanelSide = panelSide;
            DisplayName = displayName;
            // Assigned before the callbacks below, so constructing an item never invokes
            // UpdateFilter, UpdateVisibility or NotifyParts.
            IsVisible = isVisible;
            UpdateFilter = updateFilter;
            UpdateVisibility = updateVisibility;
            NotifyParts = notifyParts;
        }

        /// <inheritdoc/>
        public virtual bool IsEquivalentTo(object other)
        {
            // Requires the exact same runtime type, so a derived item is never equivalent to a
            // base PartItem.
            if (other == null || !GetType().Equals(other.GetType()))
                return false;
            PartItem b = (PartItem)other;
            // PartType is not compared, so items differing only in type count as equivalent.
            // DisplayName must be non-null on this item.
            return DisplayName.Equals(b.DisplayName)
                && PanelSide.Equals(b.PanelSide)
                && IsVisible.Equals(b.IsVisible);
        }
    }
}
