using System;

namespace PRIBEREN.ViewModels.Persistence
{
    /// <summary>
    /// Marks a view model property whose value PersistentPropertyVM keeps for the next opening of
    /// the same command window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PersistentAttribute : Attribute
    {
        /// <summary>False: the value is kept once for the command, not per property group.</summary>
        public bool IsGroupable { get; set; } = true;

        /// <summary>False: the value is saved, but only the owner's load handler reads it back.</summary>
        public bool LoadValue { get; set; } = true;

        /// <summary>False: a saved null is not written back to the property.</summary>
        public bool LoadIfNull { get; set; } = true;

        /// <summary>False: a change of the value does not mark the group dirty.</summary>
        public bool CompareValue { get; set; } = true;
    }
}
