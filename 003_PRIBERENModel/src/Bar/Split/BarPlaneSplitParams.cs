/*
 * Wraps a Dictionary that maps each cut class entry to its offset and gap, and passes every
 * IDictionary member straight to it. Duplicate keys, missing keys in the indexer getter and
 * lookups therefore behave exactly as they do for Dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Bar.Split
{
	public class BarPlaneSplitParams : IDictionary<CutClassData, OffsetAndGap>
	{
		readonly IDictionary<CutClassData, OffsetAndGap> _Data;

		public BarPlaneSplitParams()
		{
			this._Data = new Dictionary<CutClassData, OffsetAndGap>();
		}

		/// <summary>
		/// Sets the initial capacity to the stored entry count. This constructor is internal; the
		/// readers in BarPlaneSplit use it.
		/// </summary>
		internal BarPlaneSplitParams(Int32 count)
		{
			this._Data = new Dictionary<CutClassData, OffsetAndGap>(count);
		}

		// Implementation of IDictionary<> (indexer, properties)

		public OffsetAndGap this[CutClassData key]
		{
			get => this._Data[key];
			set => this._Data[key] = value;
		}

		public ICollection<CutClassData> Keys => this._Data.Keys;

		public ICollection<OffsetAndGap> Values => this._Data.Values;

		public Int32 Count => this._Data.Count;

		public Boolean IsReadOnly => this._Data.IsReadOnly;

		// Implementation of IDictionary<> (methods)

		public void Add(CutClassData key, OffsetAndGap value)
		{
			// Throws if the key is already present, so one cut class cannot appear twice in a
			// split.
			this._Data.Add(key, value);
		}

		public void Add(KeyValuePair<CutClassData, OffsetAndGap> item)
		{
			this._Data.Add(item);
		}

		public void Clear()
		{
			this._Data.Clear();
		}

		public Boolean Contains(KeyValuePair<CutClassData, OffsetAndGap> item)
		{
			return this._Data.Contains(item);
		}

		public Boolean ContainsKey(CutClassData key)
		{
			return this._Data.ContainsKey(key);
		}

		public void CopyTo(KeyValuePair<CutClassData, OffsetAndGap>[] array, Int32 arrayIndex)
		{
			this._Data.CopyTo(array, arrayIndex);
		}

		public IEnumerator<KeyValuePair<CutClassData, OffsetAndGap>> GetEnumerator()
		{
			return this._Data.GetEnumerator();
		}

		public Boolean Remove(CutClassData key)
		{
			return this._Data.Remove(key);
		}

		public Boolean Remove(KeyValuePair<CutClassData, OffsetAndGap> item)
		{
			return this._Data.Remove(item);
		}

		public Boolean TryGetValue(CutClassData key, out OffsetAndGap value)
		{
			return this._Data.TryGetValue(key, out value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)this._Data).GetEnumerator();
		}
	}
}
