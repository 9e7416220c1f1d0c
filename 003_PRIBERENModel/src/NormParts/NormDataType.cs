/*
 * Kinds of norm tree node; None marks an unrecognised type string.
 */
namespace PRIBEREN.Model.NormParts
{
    public enum NormDataType
    {
        Category = 0,
        Group = 1,
        Norm = 2,
        None = 3
    }
}
