/*
 * Wraps one bar part definition for a folder list and passes its name, item number and times
 * straight through from it.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

using System;

namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter
{
    /// <summary>
    /// A bar part definition as listed in a folder of the profile definition centre.
    /// </summary>
    public class PartVM : BaseVM
    {
        public PartVM(IBarPartDefinition part)
        {
            Part = part;
        }

        public IBarPartDefinition Part { get; }

        public string Name => Part.Name;

        public ItemNumber ItemNumber => Part.ItemNumber;

        public DateTime ChangedTime => Part.ChangedTime;

        public DateTime CreatedTime => Part.CreatedTime;

        public override bool Equals(object obj)
        {
            // Two wrappers are equal when they hold the same definition. That lets
            // BarDefFolderVM.Refresh keep a selected part across the new wrappers it builds.
            return obj is PartVM that && Equals(Part, that.Part);
        }

        public override int GetHashCode()
        {
            return Part?.GetHashCode() ?? 0;
        }
    }
}
