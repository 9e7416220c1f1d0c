/*
 * Parametric profile subtypes; Undefined equals Unknown and Default equals Sharp.
 */
namespace PRIBEREN.Model
{
    public enum ParametricProfileSubType
    {
        Unknown,
        Rounded,
        Sharp,
        Flanged,
        Different,
        Undefined = Unknown,
        Default = Sharp,
    }
}
