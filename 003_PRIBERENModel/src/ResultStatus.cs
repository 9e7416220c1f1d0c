/*
 * Result codes of operations: OK and Valid for success, plus errors about properties, item
 * numbers, empty, missing or completed projects, and conflicts with unfinished projects.
 */
namespace PRIBEREN.Model
{
    public enum ResultStatus
    {
        OK,
        Error,
        ErrorOccured,
        UnknowError,
        Valid,
        InvalidProperty,
        InvalidArtikelnumber,
        FalseArtikelnumber,
        ItemNumberNotValid,
        InvalidItemNumbers,
        NoItemNumbers,
        EmptyProject,
        ProjectIsEmpty,
        NotFound,
        ProjectNotFound,
        ReferencedProjectNotFound,
        ProjectCompleted,
        ProjectIsAlreadyCompleted,
        ConfictWithNotFinishedProject,
    }
}
