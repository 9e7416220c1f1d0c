using PRIBEREN.Model.Definitions;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces
{
    /// <summary>
    /// The property panel of the fastener window: one fastener or several merged.
    /// </summary>
    public interface IPropertyVM
    {
        FastenerDefinition GetCurrentDefinition();
    }
}
