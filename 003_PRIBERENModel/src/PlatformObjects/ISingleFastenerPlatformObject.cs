/*
 * The platform object of a single fastener, which is both a fastener object and a part object.
 */
namespace PRIBEREN.Model.PlatformObjects
{
	public interface ISingleFastenerPlatformObject : IFastenerPlatformObject, IPlatformPartObject
	{
	}
}
