using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;

namespace PRIBEREN.Model.Definitions
{
    /// <summary>
    /// An injector part definition with a default glass alignment and a sealing gap in millimeters.
    /// </summary>
    public interface ISealingPartDefinition : IInjectorPartDefinition
    {
        GlassAlignment DefaultAlignment { get; set; }
        Millimeter SealingGap { get; set; }
    }
}
