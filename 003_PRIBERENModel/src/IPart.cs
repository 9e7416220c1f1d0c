namespace PRIBEREN.Model
{
    /// <summary>
    /// An instance that is also an instance reference, with a part definition and a body-validity
    /// flag.
    /// </summary>
    public interface IPart : IInstance, IInstanceRef
    {
        new IPartDefinition Definition { get; }
        bool IsBodyValid { get; }
    }
}
