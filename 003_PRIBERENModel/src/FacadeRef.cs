/*
 * Element reference whose Source is narrowed to the facade type.
 */
namespace PRIBEREN.Model
{
	public class FacadeRef : ElementRef, IFacadeRef
	{
		public FacadeRef(IFacade source)
			: base(source)
		{ }

		public new IFacade Source => base.Source as IFacade;
	}
}
