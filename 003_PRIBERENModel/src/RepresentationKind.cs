/*
 * How an object is represented: regular, not shown, invalid or deactivated.
 */
namespace PRIBEREN.Model
{
    public enum RepresentationKind
    {
        Regular,
        NotShown,
        Invalid,
        Deactivated,
    }
}
