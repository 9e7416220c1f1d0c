/*
 * Kinds of bar cut: none, mitered, diagonal, butt and continuous variants, clinched joins and
 * T-joins, automatic, external and weld cuts.
 */
namespace PRIBEREN.Model.Enums
{
    public enum BarCutKind
    {
        NONE,
        MITERED,
        DIAGONAL,
        PROFILED_BUTT,
        PLAIN_BUTT,
        PLAIN_BUTT_AXIS,
        CONTINUOUS_PROFILED,
        CONTINUOUS_PLAIN,
        CLINCHED_THROUGHOUT,
        CLINCHED_T_JOIN_H,
        CLINCHED_T_JOIN_V,
        T_JOIN_H,
        T_JOIN_V,
        AUTO,
        EXTERNAL_CUT,
        MY_CUT_OTHER,
        WELD_VERTICAL,
        VAPA,
    }
}
