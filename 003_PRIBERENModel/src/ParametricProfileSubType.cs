namespace PRIBEREN.Model
{
    public enum ParametricProfileSubType
    {
        Unknown,
        Rounded,
        Sharp,
        Flanged,
        Default,
        Different,
        Undefined = Unknown,
    }
}
