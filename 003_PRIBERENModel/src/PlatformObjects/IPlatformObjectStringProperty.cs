/*
 * A platform object property that holds a string; it adds no members.
 */
namespace PRIBEREN.Model.PlatformObjects
{
	public interface IPlatformObjectStringProperty : IPlatformObjectProperty<string>
	{
	}
}
