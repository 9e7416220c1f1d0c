/*
 * Holds an ordered list of edges that form one loop and refuses to take the same edge twice,
 * whether as an equal object or under a repeated id. Equality and hashing look only at the set of
 * edge ids and ignore order, so CommonLoops can keep loops in a HashSet without duplicates.
 * BadEdgeAmount can be set only inside the assembly and is not read here.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace PRIBEREN.Model.Algorithms.Common
{
    public class CommonLoop : IEnumerable<CommonEdge>
    {
        public CommonLoop()
        {
            _Edges = new List<CommonEdge>();
        }

        /// <summary>
        /// Setting an edge through the indexer bypasses the uniqueness check in Add.
        /// </summary>
        public CommonEdge this[int key]
        {
            get
            {
                return _Edges[key];
            }
            set
            {
                _Edges[key] = value;
            }
        }

        public IEnumerator<CommonEdge> GetEnumerator()
        {
            return ((IEnumerable<CommonEdge>)_Edges).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count
        {
            get
            {
                return _Edges.Count;
            }
        }

        public int BadEdgeAmount { get; internal set; }

        public void Add(CommonEdge edge)
        {
            // Both checks are needed because CommonEdge.Equals also compares start and end nodes,
            // so an edge with a known id but different nodes would pass the first test alone.
            if (_Edges.Contains(edge) || ContainsEdgeId(edge))
            {
                throw new InvalidOperationException("Only unique elements allowed. You tried to add: " + edge);
            }

            _Edges.Add(edge);
        }

        private bool ContainsEdgeId(CommonEdge otherEdge)
        {
            foreach(var edge in _Edges)
            {
                if(edge.Id.Value == otherEdge.Id.Value)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool Equals(Object obj)
        {
            // The loops are equal when they have the same count and every id of the other loop is
            // present here, e.g. edges 3, 5, 7 equal edges 7, 3, 5.
            if(obj is CommonLoop other && _Edges.Count == other.Count)
            {
                foreach(var edge in other)
                {
                    if (!ContainsEdgeId(edge))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            var sum = 0;
            // Summing the ids keeps the hash independent of edge order, as Equals is; 3+5+7 and
            // 7+3+5 both give 15.
            _Edges.ForEach((CommonEdge edge) => { sum += edge.Id.Value; });
            return sum;
        }

        public override string ToString()
        {
            var str = "";
            foreach (var edge in _Edges)
            {
                str += edge + " ";
            }

            return str;
        }

        /// <summary>
        /// Linear scan that returns true as soon as one edge has the given type, and false for an
        /// empty loop.
        /// </summary>
        internal bool ContainsEdgeType(in EdgeType edgeType)
        {
            foreach (var edge in _Edges)
            {
                if (edge.Type == edgeType)
                    return true;
            }

            return false;
        }

        private readonly List<CommonEdge> _Edges;
    }
}
