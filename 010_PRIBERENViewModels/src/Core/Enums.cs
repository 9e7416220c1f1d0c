/*
 * Angle units and match kinds.
 */
namespace PRIBEREN.ViewModels.Core
{
    public enum AngleUnit
    {
        Degrees,
        Radians,
        Gradient
    }

    /// <summary>
    /// Values are explicit; NodeAndSubNodeMatch is 4, not NodeMatch | SubNodeMatch, which gives 3.
    /// </summary>
    public enum MatchType
    {
        NoMatch = 0,
        NodeMatch = 1,
        SubNodeMatch = 2,
        NodeAndSubNodeMatch = 4
    }
}
