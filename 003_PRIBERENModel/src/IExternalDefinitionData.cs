/*
 * A binary data object for external definition data; it adds no members.
 */
namespace PRIBEREN.Model
{
    public interface IExternalDefinitionData : Data.IBinaryDataObject
    {
    }
}
