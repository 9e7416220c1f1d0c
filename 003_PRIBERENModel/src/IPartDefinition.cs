using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    /// <summary>
    /// An instance definition for parts, with a part-specific ID, item number, material and version
    /// ID; its Id hides the base member.
    /// </summary>
    public interface IPartDefinition : IInstanceDefinition
    {
        new PartDefinitionID Id { get; }
        ItemNumber ItemNumber { get; }
        Material Material { get; }
        PartDefinitionVersionID VersionID { get; }
    }
}
