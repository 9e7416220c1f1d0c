/*
 * The two ways a part reference's connection is made: geometric or manual.
 */
namespace PRIBEREN.Model.Enums
{
    public enum ConnectionType
    {
        Geometric,
        Manual,
    }
}
