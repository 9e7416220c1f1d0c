/*
 * A part definition used in bars: a cut class, a cut contour and notch contours, profiles, a panel
 * side with a default, and profile keys. Copy takes an overwrite flag and an optional destination.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Definitions
{
    public interface IBarPartDefinition : IPartDefinition
    {
        IBarPartDefinition Copy(bool doOverwrite = false, IBarPartDefinition dest = null);
        CutClass CutClass { get; set; }
        MaterialRegion CutContour { get; }
        PanelSide DefaultPanelSide { get; set; }
        MaterialRegions NotchContours { get; set; }
        PanelSide PanelSide { get; set; }
        ProfileDefinitionKey ProfileDefinitionKey { get; }
        ProfileItemNumber ProfileItemNumber { get; }
        MaterialProfiles Profiles { get; }
        PartDefinitionVersionID VersionID { get; }
    }
}
