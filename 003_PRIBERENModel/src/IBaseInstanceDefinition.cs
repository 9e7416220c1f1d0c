/*
 * A marker interface with no members, implemented by constant bar part references.
 */
namespace PRIBEREN.Model
{
    public interface IBaseInstanceDefinition
    {
    }
}
