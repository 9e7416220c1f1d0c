/*
 * Finds or creates an Inventor attribute set named "GEN" on model objects (sheets, drawings,
 * sketches, features, faces, edge proxies, occurrences, work planes and others) and wraps it as
 * Model.IGenData. Both the set and its wrapper are cached per object in one static dictionary. The
 * typed overloads all pass through GetGenSet, which fetches or adds the set and caches a tuple
 * whose wrapper is still empty. Get then fills that wrapper by calling GenDataImpl.Create on first
 * access. Delete drops the cache entry before deleting the set, and ClearCache empties this cache
 * and GeometryHelper's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor.Helpers
{
    using Inventor = global::Inventor;
    using Model =  PRIBEREN.Model;

    public static class AttributeHelper
    {
        /// <summary>
        /// Keyed by the Inventor object itself. Each value pairs the wrapper, which stays null
        /// until Get builds it, with the GEN attribute set. Entries stay until ClearCache or Delete
        /// removes them.
        /// </summary>
        static readonly Dictionary<object, Tuple<Model.IGenData, Inventor.AttributeSet>> _Cache = new Dictionary<object, Tuple<Model.IGenData, Inventor.AttributeSet>>();
        /// <summary>
        /// Name of the attribute set looked up or added on every object.
        /// </summary>
        internal const string GEN = "GEN";
        
        /// <summary>
        /// Also clears GeometryHelper's cache, so both caches are reset together.
        /// </summary>
        public static void ClearCache()
        {
            _Cache.Clear();
            GeometryHelper.ClearCache();
        }
        /// <summary>
        /// On a cache miss, looks up the GEN set and adds it only when addIfNotExists is true; the
        /// false passed to Add is forwarded unchanged. A found or new set is cached with a null
        /// wrapper so Get knows the wrapper is still to be built. A null object, null attribute
        /// sets, or a missing set without addIfNotExists gives null and caches nothing.
        /// </summary>
        static Tuple<Model.IGenData, Inventor.AttributeSet> GetGenSet(object Object, Inventor.AttributeSets attributeSets, bool addIfNotExists)
        {
            if (Object == null)
                return null;

            if (attributeSets != null)
            {
                // A cache hit returns before addIfNotExists is considered, so a no-create lookup
                // still returns a set that was cached earlier.
                if (_Cache.ContainsKey(Object))
                { 
                    return _Cache[Object];
                }

                Inventor.AttributeSet attrSet = null;
                if (attributeSets.get_NameIsUsed(GEN))
                    attrSet = attributeSets[GEN];
                else if (addIfNotExists)
                    attrSet = attributeSets.Add(GEN, false);

                if (attrSet != null)
                {
                    var tuple = Tuple.Create<Model.IGenData, Inventor.AttributeSet>(null, attrSet);
                    _Cache[Object] = tuple;
                    return tuple;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the cached wrapper when one is present. Otherwise it builds one from the
        /// attribute set with GenDataImpl.Create and stores it with the same set, so later calls
        /// skip creation. If Create returns null, the tuple with the null wrapper stays cached and
        /// the next call tries again.
        /// </summary>
        static Model.IGenData Get(object Object, Inventor.AttributeSets attributeSets,bool addIfNotExists)
        {
            if (Object == null || attributeSets == null)
                return null;

            var tuple = GetGenSet(Object, attributeSets, addIfNotExists);
            if (tuple == null)
                return null;

            if (tuple.Item1 != null)
                return tuple.Item1;

            Model.IGenData gen = GenDataImpl.Create(tuple.Item2);
            if (gen != null)
            {
                var tuple2 = Tuple.Create(gen, tuple.Item2);
                _Cache[Object] = tuple2;
            }

            return gen;
        }



        /// <summary>
        /// A null set does nothing and leaves the cache as it is. With onlyIfEmpty, a set that
        /// still holds attributes is kept.
        /// </summary>
        static void Delete(Object Object, Inventor.AttributeSet attrset, bool onlyIfEmpty)
        {
            if (attrset == null)
                return;

            if (onlyIfEmpty && attrset.Count > 0)
                return;

            // The cache entry goes first, so a later lookup queries the object again instead of
            // returning the deleted set.
            if (_Cache.ContainsKey(Object))
                _Cache.Remove(Object);

            attrset.Delete();
        }

        /// <summary>
        /// These overloads pass the object's AttributeSets to GetGenSet and return only the set;
        /// through Object?. a null object yields null.
        /// </summary>
        static Inventor.AttributeSet GetAttributeSet(Inventor.ExtrudeFeature Object, bool addIfNotExists)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;
        static Inventor.AttributeSet GetAttributeSet(Inventor.PlanarSketch Object, bool addIfNotExists)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;
        internal static Inventor.AttributeSet GetAttributeSet(Inventor.Face Object, bool addIfNotExists)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;
        static Inventor.AttributeSet GetAttributeSet(Inventor.FaceProxy Object, bool addIfNotExists)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;
        internal static Inventor.AttributeSet GetAttributeSet(this Inventor.EdgeProxy Object, bool addIfNotExists = false)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;
        static Inventor.AttributeSet GetAttributeSet(Inventor.ComponentOccurrence Object, bool addIfNotExists)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;
        static Inventor.AttributeSet GetAttributeSet(Inventor.WorkPlane Object, bool addIfNotExists)
        => GetGenSet(Object, Object?.AttributeSets, addIfNotExists)?.Item2;

        /// <summary>
        /// The GetGenData overloads default to adding the GEN set when it is missing; pass false
        /// for a pure lookup that may return null.
        /// </summary>
        internal static Model.IGenData GetGenData(Inventor.Sheet Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.DrawingDocument Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        public static Model.IGenData GetGenData(Inventor.SketchLine Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.ExtrudeFeature Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.NonParametricBaseFeature Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.PlanarSketch Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        public static Model.IGenData GetGenData(Inventor.Sketch3D Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        public static Model.IGenData GetGenData(Inventor.SketchPoint3D Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.WorkPlane Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.ComponentDefinition Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);
        internal static Model.IGenData GetGenData(Inventor.ComponentOccurrence Object, bool createIfnotExists = true)
        {
            if (Object != null)
            {
                bool en = Object.Enabled; //for lazy properties
            }

            return Get(Object, Object?.AttributeSets, createIfnotExists);
        }
        internal static Model.IGenData GetGenData(this Inventor.ClientFeature Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);

        internal static Model.IGenData GetGenData(this Inventor.EdgeProxy Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);

        internal static Model.IGenData GetGenData(this Inventor.Face Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);

        internal static Model.IGenData GetGenData(this Inventor.FaceProxy Object, bool createIfnotExists = true)
        => Get(Object, Object?.AttributeSets, createIfnotExists);



        /// <summary>
        /// The set is looked up with creation off, so an object without a GEN set is left unchanged
        /// and no set is added just to be deleted.
        /// </summary>
        internal static void DeleteAttributeSet(Inventor.ExtrudeFeature Object, bool onlyIfEmpty = false)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);
        internal static void DeleteAttributeSet(Inventor.WorkPlane Object, bool onlyIfEmpty = false)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);
        internal static void DeleteAttributeSet(this Inventor.EdgeProxy Object, bool onlyIfEmpty)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);
        internal static void DeleteAttributeSet(Inventor.Face Object, bool onlyIfEmpty)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);
        internal static void DeleteAttributeSet(this Inventor.FaceProxy Object, bool onlyIfEmpty)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);
        internal static void DeleteAttributeSet(Inventor.PlanarSketch Object, bool onlyIfEmpty = false)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);
        internal static void DeleteAttributeSet(Inventor.ComponentOccurrence Object, bool onlyIfEmpty)
        => Delete(Object, Helpers.AttributeHelper.GetAttributeSet(Object, false), onlyIfEmpty);

        /// <summary>
        /// A non-empty string value is read as space-separated invariant-culture numbers, and only
        /// the first three parts are used: for example, "0 0 1" gives (0, 0, 1). An empty or
        /// missing string falls back to the numeric entries name_x, name_y and name_z, each
        /// defaulting to 0. A null gen gives UnitVector3D.Invalid.
        /// </summary>
        public static UnitVector3D Get(string name, Model.IGenData gen)
        {
            if (gen == null)
                return UnitVector3D.Invalid;

            string s = gen.Get(name, "");
            if (string.IsNullOrEmpty(s))
            {
                var x = gen.Get(name + "_x", 0.0);
                var y = gen.Get(name + "_y", 0.0);
                var z = gen.Get(name + "_z", 0.0);
                return new UnitVector3D(x, y, z);
            }

            // Any exception from splitting, conversion or construction gives Invalid. Examples are
            // fewer than three parts, a non-numeric part, or an empty part produced by doubled
            // spaces.
            try
            {
                var split = s.Split(' ');
                var x = Convert.ToDouble(split[0], CultureInfo.InvariantCulture);
                var y = Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                var z = Convert.ToDouble(split[2], CultureInfo.InvariantCulture);
                return new UnitVector3D(x, y, z);
            }
            catch
            {
                return UnitVector3D.Invalid;
            }
        }
    }
}
