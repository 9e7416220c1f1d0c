/*
 * Panel side values: outside, inside, both, center, front, and several unset states.
 */
namespace PRIBEREN.Model.Enums
{
    public enum PanelSide
    {
        None,
        Outside,
        Inside,
        Both,
        Undefined,
        Unknown,
        NotSet,
        Center,
        Front,
    }
}
