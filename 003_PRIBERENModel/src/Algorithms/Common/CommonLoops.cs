/*
 * Keeps a set of CommonLoop instances in a HashSet, so duplicates are detected through
 * CommonLoop.Equals and GetHashCode, which compare edge ids regardless of order.
 */
using System.Collections.Generic;
using System;
using System.Collections;

namespace PRIBEREN.Model.Algorithms.Common
{
    public class CommonLoops : IEnumerable<CommonLoop>
    {
        public CommonLoops ()
        {
            _Container = new HashSet<CommonLoop>();
        }

        public int Count
        {
            get
            {
                return _Container.Count;
            }
        }

        public bool Add(CommonLoop loop)
        {
            // Returns false and keeps the existing loop when a loop with the same edge ids is
            // already present.
            return _Container.Add(loop);
        }

        public IEnumerator<CommonLoop> GetEnumerator()
        {
            return ((IEnumerable<CommonLoop>)_Container).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(CommonLoop loop)
        {
            return _Container.Contains(loop);
        }

        public bool Remove(CommonLoop loop)
        {
            return _Container.Remove(loop);
        }

        public override string ToString()
        {
            // Prints only the number of loops, e.g. "Count 3".
            return "Count " + Count;
        }

        private readonly HashSet<CommonLoop> _Container;
    }
}
