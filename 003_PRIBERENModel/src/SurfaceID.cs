/*
 * Identifier type that stores its Guid under a fixed key in an IGenData and can remove that key
 * again.
 */
using System;

namespace PRIBEREN.Model
{
    public class SurfaceID : ObjectID_Ex
    {
        static private readonly string _TypeId = "face_id";
        protected override string TypeId() => _TypeId;
        public SurfaceID() : base(Guid.NewGuid()) { }
        public SurfaceID(Guid value) : base(value) { }

        /// <summary>
        /// A null gen or a missing key yields null instead of the base constructor's empty-Guid
        /// exception.
        /// </summary>
        public static SurfaceID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new SurfaceID(id);
        }
        /// <summary>
        /// Dereferences gen directly, so gen must be non-null, unlike in Get.
        /// </summary>
        public static void Clear(IGenData gen) { gen.Clear(_TypeId); }
        public override bool Equals(object other) => other is SurfaceID && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }
}
