/*
 * A bar part segment platform object for multiple parts; it adds no members.
 */
namespace PRIBEREN.Model.PlatformObjects
{
	public interface IBarMultiplePartSegmentPlatformObject : IBarPartSegmentPlatformObject
	{
	}
}
