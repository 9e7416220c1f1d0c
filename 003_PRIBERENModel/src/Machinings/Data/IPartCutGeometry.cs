/*
 * Part cut geometry as a binary data object that can produce its own copy.
 */
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model.Machinings.Data
{
	public interface IPartCutGeometry : IBinaryDataObject
	{
		IPartCutGeometry Copy(); 
	}
}
