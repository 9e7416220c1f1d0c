/*
 * Gives an instance a part number: either a counter unique among its siblings or its display name.
 * The counter is stored in the instance's definition data, so it is computed only once per
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model
{
    public class PartNumber
    {
        #region
        private const string partNumber = "PartNumber";
        private readonly IInstance _Owner;
        private readonly int _Index = -1;
        #endregion

		public PartNumber(IInstance owner, bool partNumberIsCounter)
        {
            this._Owner = owner;
            // A stored 0 means no index yet; any other stored value, including -1, is reused as
            // is.
            this._Index = owner.DefinitionGenData.Get(partNumber, 0);
            if (_Index == 0)
            {
                this._Index = partNumberIsCounter ? getNetFreePartIndex(owner) : -1;
                this._Owner.DefinitionGenData.Set(partNumber, this._Index);
            }

            UpdateValue(partNumberIsCounter);

        }

        /// <summary>
        /// Takes the smallest positive index no sibling uses; for example, siblings 1, 2 and 4 give
        /// 3. Without a parent the result is 1.
        /// </summary>
        private static int getNetFreePartIndex(IInstance instance)
        {
            int newIdx = 1;
            IGroup parent = instance.Parent;
            if (parent?.Instances != null)
            {
                var existingIdx = new HashSet<int>();
                foreach (var it in parent.Instances)
                {
                    if (!ReferenceEquals(it, instance))
                    {
                        existingIdx.Add(it.PartNumber._Index);
                    }
                }
                while (existingIdx.Contains(newIdx))
                    ++newIdx;
            }

            return newIdx;
        }

		public void UpdateValue(bool partNumberIsCounter)
        {
            // Counter values are padded to three digits, e.g. index 7 gives "007".
            Value = partNumberIsCounter ? $"{this._Index:D3}" : this._Owner.CreateDisplayName();
        }

        public string Value { get; private set; }

        public string FullValue
        {
            get
            {
                string preValue = this._Owner.Parent?.PartNumber?.FullValue;
                // Children of the root get no prefix, so the root's number never appears; index 3
                // under a child numbered 1 gives "001.003".
                if (String.IsNullOrEmpty(preValue) || this._Owner.Parent?.Parent == null)
                    return this.Value;
                return preValue + "." + this.Value;
            }
        }
    }
}
