/*
 * A platform object whose definition takes a piece item number.
 */
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IFastenerPlatformObject : IPlatformObject
	{
		void SetDefinitionItemNumber(PieceItemNumber itemNumber);
	}
}
