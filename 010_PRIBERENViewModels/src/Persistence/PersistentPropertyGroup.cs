using System;
using System.Collections.Generic;

namespace PRIBEREN.ViewModels.Persistence
{
    /// <summary>
    /// The saved values of one command window, with the time they were last applied.
    /// </summary>
    public class PersistentPropertyGroup : List<PersistentProperty>
    {
        public PersistentPropertyGroup(string name, bool isDefault)
        {
            Name = name;
            IsDefault = isDefault;
        }

        public string Name { get; set; }

        /// <summary>The values the window had before anything was loaded into it.</summary>
        public bool IsDefault { get; }

        public DateTime AccessTime { get; set; }

        public override string ToString() => Name;
    }
}
