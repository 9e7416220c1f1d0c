/*
 * Surface reconstruction failures: an invalid tolerance value or failed loop cleaning.
 */
namespace PRIBEREN.Model
{
    public enum SurfaceReconstructionError
    {
        InvalidToleranceValue,
        CleanLoopsFailed,
    }
}
