/*
 * Small LINQ-style helpers for copying dictionaries, rotating sequences and lazily transforming
 * segments or vectors by a matrix.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Copies entries into a new dictionary sized to the source; keys and values themselves are
        /// not copied.
        /// </summary>
        public static Dictionary<TKey, TValue> Copy<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict)
        {
            var dict2 = new Dictionary<TKey, TValue>(dict.Count);
            foreach (var p in dict)
                dict2.Add(p.Key, p.Value);

            return dict2;
        }

        /// <summary>
        /// Rotates left: [a,b,c,d] shifted by 1 gives [b,c,d,a]. A position of zero or less, or at
        /// least the count, gives the original order. The source is enumerated twice.
        /// </summary>
        public static IEnumerable<T> ShiftBy<T>(this IEnumerable<T> enumerable, int pos)
        {
            return enumerable.Skip(pos).Concat(enumerable.Take(pos));
        }

        public static IEnumerable<LineSegment3D> Transformed(this IEnumerable<LineSegment3D> enumerable, Matrix3D transformation)
        {
            return enumerable.Select(x => x.Transformed(transformation));
        }

        public static IEnumerable<UnitVector3D> Transformed(this IEnumerable<UnitVector3D> enumerable, Matrix3D transformation)
        {
            return enumerable.Select(x => x.Transformed(transformation));
        }
    }
}
