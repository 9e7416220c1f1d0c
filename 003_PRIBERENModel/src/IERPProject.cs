/*
 * An interface without members, so it serves only as a type marker.
 */
namespace PRIBEREN.Model
{
    public interface IERPProject
    {
    }
}
