/*
 * Five corner joint kinds, including continuous, butt-jointed and mitered variants.
 */
namespace PRIBEREN.Model.Data.Objects
{
    public enum CornerJointType
    {
        Continous,
        ContinousMiter,
        Buttjointed,
        ButtjointedMiter,
        Miter,
    }
}
