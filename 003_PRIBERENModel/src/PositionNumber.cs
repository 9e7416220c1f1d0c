/*
 * Assigns and persists a part's position number in its definition's generic data. A stored value
 * of 0 means none was assigned yet. In that case a root owner gets 1 and any other owner gets the
 * parent's next free index. The number is written back, so later Init calls read the same value.
 */
using System;

namespace PRIBEREN.Model
{
    public class PositionNumber
    {
        private const string positionNumber = "PartNumber";

        internal PositionNumber(IInstanceRef owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// Stays -1, and Value stays null, until Init runs with non-null generic data.
        /// </summary>
        internal int Index
        {
            get { return _Index; }
        }

        internal void Init()
        {
            Init(_Owner.Source.DefinitionGenData);
        }

        private void Init(IGenData gen)
        {
            if (gen == null)
                return;

            _Index = gen.Get(positionNumber, 0);
            if (_Index == 0)
            {
                if (_Owner.Parent == null)
                {
                    _Index = 1;
                }
                else
                {
                    _Index = _Owner.Parent.GetFreePartIndex();
                }

                gen.Set(positionNumber, _Index);
            }

            // Zero-padded to three digits: 7 gives "007", while 1234 stays "1234".
            Value = _Index.ToString("D3");
        }
        
        public string Value { get; private set; }

        #region fields

        private readonly IInstanceRef _Owner;

        private int _Index = -1;
        #endregion
    }
}
