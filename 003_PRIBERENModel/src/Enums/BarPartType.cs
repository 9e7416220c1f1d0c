/*
 * Roles of a bar part: main, additional, sealing or extender, or undefined.
 */
namespace PRIBEREN.Model.Enums
{
    public enum BarPartType
    {
        Undefined,
        Main,
        MainPart,
        Additional,
        Sealing,
        Extender,
    }
}
