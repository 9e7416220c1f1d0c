/*
 * Group reference exposing source and platform object as group types; failed casts yield null.
 */
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
	public abstract class GroupRef : InstanceRefImpl, IGroupRef
	{
		protected GroupRef(IGroup source)
			: base(source)
		{
		}

		public new IGroup Source => base.Source as IGroup;

		public new IPlatformGroupObject PlatformObject => base.PlatformObject as IPlatformGroupObject;
	}
}
