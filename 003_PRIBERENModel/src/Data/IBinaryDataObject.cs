using System;

namespace PRIBEREN.Model.Data
{
    /// <summary>
    /// An object stored as bytes under a key of an IGenData; the bytes start with its type id.
    /// </summary>
    public interface IBinaryDataObject
    {
        Byte[] ToBytes();
        void InitFrom(Byte[] bytes);
    }

    /// <summary>
    /// As IBinaryDataObject, but reading needs an initializer (e.g. the cut-class library).
    /// </summary>
    public interface IBinaryDataObject<T>
    {
        Byte[] ToBytes();
        void InitFrom(Byte[] bytes, T initializer);
    }

    /// <summary>
    /// Objects that were stored as single gen values before the binary format.
    /// </summary>
    public interface IBinaryDataObject_old
    {
        bool InitFrom(IGenData gen);
    }
}
