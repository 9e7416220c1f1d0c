namespace PRIBEREN.Model
{
    /// <summary>
    /// A base class for typed object ids, constructible with an attribute name and an int value.
    /// </summary>
    public class PlatformObjectID
    {
        /// <summary>
        /// Construct a task id associated with an obj attribute.
        /// </summary>
        /// <param name="Name">attribute name</param>
        /// <param name="Value">initial value</param>
        public PlatformObjectID(string Name, int Value)
        {
            // Every constructor stores the value as a string, so IDs built from an int, an enum or
            // a Guid with equal text are indistinguishable by Value.
            _AttrName = Name;
            _AttrValue = Value.ToString();
        }

        /// <summary>
        /// Construct a task id from an enum, associated with an obj attribute.
        /// </summary>
        /// <param name="Name">attribute name</param>
        /// <param name="Value">initial enum value</param>
        public PlatformObjectID(string Name, System.Enum Value)
        {
            _AttrName = Name;
            _AttrValue = Value.ToString();
        }
        /// <summary>
        /// Construct a task id associated with an obj attribute.
        /// </summary>
        /// <param name="Name">attribute name</param>
        /// <param name="guid">initial value</param>
        public PlatformObjectID(string Name, System.Guid guid)
        {
            _AttrName = Name;
            _AttrValue = guid.ToString();
        }
        /// <summary>
        /// Construct a task id associated with an obj attribute, without a value.
        /// </summary>
        /// <param name="Name">attribute name</param>
        public PlatformObjectID(string Name)
        {
            _AttrName = Name;
            // Value is null for a name-only ID, so callers of Value must handle null.
            _AttrValue = null;
        }

        /// <summary>
        /// get attribute name
        /// </summary>
        public string Name { get { return _AttrName; } }
        /// <summary>
        /// get attribute value
        /// </summary>
        public string Value { get { return _AttrValue; } }

        private string _AttrName;
        private string _AttrValue;
    }
}
