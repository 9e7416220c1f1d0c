/*
 * Represents one cut class on a given panel side as an entry in the visibility filter, and decides
 * when two entries hold the same persisted state.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    [DataContract]
    public class CutClassItem : PartItem, IPersistentEquivalence
    {
        [DataMember]
        public CutClassData CutClass { get; set; }

        /// <summary>
        /// The base part type is always PartType.CutClass, and the three callbacks are passed to
        /// PartItem unchanged.
        /// </summary>
        public CutClassItem(CutClassData cutClass, PanelSide panelSide, string displayName, bool? isVisible,
            Action updateFilter, Action updateVisibility, Action notifyParts) : base(PartType.CutClass, panelSide,
            displayName, isVisible, updateFilter, updateVisibility, notifyParts)
        {
            CutClass = cutClass;
        }

        public override bool IsEquivalentTo(object other)
        {
            // The runtime types must match exactly, so a derived class is never equivalent.
            if ((other == null) || !GetType().Equals(other.GetType()))
            {
                return false;
            }

            var o = (CutClassItem) other;

            // Only the cut class, the panel side and the visibility decide equivalence; the
            // display name and the callbacks are ignored.
            return CutClass.Equals(o.CutClass) && PanelSide.Equals(o.PanelSide) && IsVisible.Equals(o.IsVisible);
        }
    }
}
