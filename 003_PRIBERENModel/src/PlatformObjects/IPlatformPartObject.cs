/*
 * A platform object whose material can be set and whose body is generated from an instance
 * definition or deleted.
 */
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IPlatformPartObject : IPlatformObject
	{
		void SetMaterial(Material material);
		void GenerateBody(IInstanceDefinition definition);
		void DeleteBody();
	}
}
