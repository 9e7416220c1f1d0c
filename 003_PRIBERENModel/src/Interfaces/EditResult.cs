/*
 * Outcomes of an edit call, from success to specific failure causes.
 */
namespace PRIBEREN.Model.Interfaces
{
    public enum EditResult
    {
        Success,
        Fail,
        NotLogiKalApi,
        ElementDefinition,
        PositionOrProjectNotFound,
    }
}
