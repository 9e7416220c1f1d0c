using System;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Represents the id of axes that are attached
    /// to the drawing canvas.
    /// </summary>
    public class AxisID : ObjectID_Ex
    {
        /// <summary>
        /// Getter for an AxisID instance.
        /// </summary>
        /// <param name="gen"></param>
        /// <returns></returns>
        public static AxisID Get(IGenData gen)
        {
            if (gen == null)
            {
                return null;
            }
            // An empty Guid counts as absent and gives null.
            Guid val = gen.Get(_TypeID, Guid.Empty);
            if (val != Guid.Empty)
            {
                return new AxisID(val);
            }
            return null;
        }

        /// <summary>
        /// Clears the id from the given data.
        /// </summary>
        /// <param name="gen"></param>
        public static void Clear(IGenData gen)
        {
            gen.Clear(_TypeID);
        }

        /// <summary>
        /// Get key for the axis id to write appModel.
        /// </summary>
        /// <returns></returns>
        public string GetKey()
        {
            // Built once and cached. The dashes of the Guid text are removed, so the key is the
            // prefix followed by the bare digits.
            if (_Key == null)
            {
                _Key = _KeyPrefix + Value.ToString().Replace("-", "");
            }
            return _Key;
        }

        /// <summary>
        /// Get attribute name.
        /// </summary>
        /// <returns></returns>
        protected override string TypeId() { return _TypeID; }

        private const string _TypeID = "axis_id";

        /// <summary>
        /// Default Constructor, assign unique if for the current axis.
        /// </summary>
        public AxisID() : base(System.Guid.NewGuid()) { }

        public AxisID(System.Guid guid) : base(guid) { }

        public const string _KeyPrefix = "KEY_";

        private string _Key;

        public override bool Equals(object other)
        {
            // The type check keeps IDs of other kinds that happen to hold the same Guid from
            // comparing equal.
            if (!(other is AxisID))
                return false;

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
