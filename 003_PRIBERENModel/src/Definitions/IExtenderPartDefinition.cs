using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// An injector part definition that also carries a default glass alignment.
    /// </summary>
    public interface IExtenderPartDefinition : IInjectorPartDefinition
    {
        GlassAlignment DefaultAlignment { get; set; }
    }
}
