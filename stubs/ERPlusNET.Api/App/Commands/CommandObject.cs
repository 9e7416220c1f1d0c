// Stand-in for ERPlus's command objects: ERPlus2Impl hands them to Convert.ChangeType with the interface type, so they convert to what they implement.
using System;

namespace ERPlusNET.App.Commands
{
    internal abstract class CommandObject : IConvertible
    {
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType.IsInstanceOfType(this))
                return this;
            throw new InvalidCastException(GetType().Name + " does not implement " + conversionType.Name);
        }

        public TypeCode GetTypeCode() { return TypeCode.Object; }

        private InvalidCastException NoValue() { return new InvalidCastException(GetType().Name + " is no value"); }

        public bool ToBoolean(IFormatProvider provider) { throw NoValue(); }
        public byte ToByte(IFormatProvider provider) { throw NoValue(); }
        public char ToChar(IFormatProvider provider) { throw NoValue(); }
        public DateTime ToDateTime(IFormatProvider provider) { throw NoValue(); }
        public decimal ToDecimal(IFormatProvider provider) { throw NoValue(); }
        public double ToDouble(IFormatProvider provider) { throw NoValue(); }
        public short ToInt16(IFormatProvider provider) { throw NoValue(); }
        public int ToInt32(IFormatProvider provider) { throw NoValue(); }
        public long ToInt64(IFormatProvider provider) { throw NoValue(); }
        public sbyte ToSByte(IFormatProvider provider) { throw NoValue(); }
        public float ToSingle(IFormatProvider provider) { throw NoValue(); }
        public string ToString(IFormatProvider provider) { return ToString(); }
        public ushort ToUInt16(IFormatProvider provider) { throw NoValue(); }
        public uint ToUInt32(IFormatProvider provider) { throw NoValue(); }
        public ulong ToUInt64(IFormatProvider provider) { throw NoValue(); }
    }
}
