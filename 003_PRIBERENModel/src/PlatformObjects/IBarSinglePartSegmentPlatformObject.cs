/*
 * Combines the segment and part-object contracts, whose matching GenerateBody and DeleteBody
 * declarations one implementation can satisfy, and adds a parametric profile key.
 */
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IBarSinglePartSegmentPlatformObject : IBarPartSegmentPlatformObject, IPlatformPartObject
	{
		ParametricProfileDefinitionKey ProfileKey { get; set; }
	}
}
