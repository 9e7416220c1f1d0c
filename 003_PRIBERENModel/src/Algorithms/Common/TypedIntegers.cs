/*
 * Small wrapper classes that give integer ids distinct types, so a sketch line id, a sketch arc
 * id, an edge id and a node id cannot be mixed up. EdgeId and NodeId compare by value and convert
 * implicitly from int. The two sketch id classes define no equality, so they compare by reference.
 */
namespace PRIBEREN.Model.Algorithms.Common
{
    public class SketchArcId
    {
        public readonly int Value;

        public SketchArcId(int value)
        {
            Value = value;
        }
    }

    public class SketchLineId
    {
        public readonly int Value;

        public SketchLineId(int value)
        {
            Value = value;
        }
    }

    public class EdgeId
    {
        public int Value { get; }
        public EdgeId(int val)
        {
             Value = val;
        }

        /// <summary>
        /// Lets code write (EdgeId)someInt, as CommonEdge does, or assign an int directly.
        /// </summary>
        public static implicit operator EdgeId(int i)
        {
            return new EdgeId(i);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EdgeId other))
                return false;

            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// A null operand is equal only to another null.
        /// </summary>
        public static bool operator ==(EdgeId id0, EdgeId id1)
        {
            // Without this null check, id0.Value would throw when an id is compared with null.
            if (ReferenceEquals(id0, null) || ReferenceEquals(id1, null))
                return ReferenceEquals(id0, id1);
            return id0.Value == id1.Value;
        }

        public static bool operator !=(EdgeId id0, EdgeId id1)
        {
            return !(id0 == id1);
        }
    }

    public class NodeId
    {
        public int Value { get; }

        public NodeId(int val)
        {
            Value = val;            
        }

        /// <summary>
        /// NodeId overrides Equals but does not overload ==, so == between two NodeId instances
        /// compares references; use Equals to compare values.
        /// </summary>
        public static implicit operator NodeId(int i)
        { 
            return new NodeId(i);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is NodeId other))
                return false;

            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
    
}
