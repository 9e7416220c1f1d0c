/*
 * Names six states an item can be represented in, from normal to active.
 */
namespace Model.Impl.Inventor.Helpers
{
    public enum RepresentationKind
    {
        Normal, Deactivated, Error, Invalid, Selected, Active
    }

}
