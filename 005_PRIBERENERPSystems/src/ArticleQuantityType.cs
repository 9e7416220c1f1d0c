/*
 * Kinds of article quantity; Undef, value zero, is the default.
 */
namespace PRIBEREN.ERPSystems
{
    public enum ArticleQuantityType
    {
        Undef = 0,
        Piece = 1,
        Profile = 2,
        Plate = 3
    }
}
