/*
 * Holds a property name together with its saved value, both fixed at construction;
 * PersistentPropertyGroup collects these as a list.
 */
namespace PRIBEREN.ViewModels.Persistence
{
    /// <summary>
    /// One saved property value.
    /// </summary>
    public class PersistentProperty
    {
        public PersistentProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
