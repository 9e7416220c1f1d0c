/*
 * An enum with no named members; only its zero default exists.
 */
namespace PRIBEREN.Model.Data.Objects
{
    public enum InsulType
    {
    }
}
