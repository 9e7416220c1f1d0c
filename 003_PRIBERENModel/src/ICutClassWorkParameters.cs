using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Work parameters tied to a cut class, with a flag that reports emptiness.
    /// </summary>
    public interface ICutClassWorkParameters
    {
        CutClassData CutClass { get; }
        bool IsEmpty { get; }
    }
}
