/*
 * Keeps one PartCutParams per cut class in a map that is serialized as a data contract and can be
 * enumerated as key/value pairs. Callers read and write entries by class, take independent copies
 * with Copy, and compare two sets with IsEqualTo. HasAsymmetricalCuts scans the same pairs through
 * this class's own enumerator.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Class describing bar cut parameters.
    /// </summary>
    [DataContract]
    public class BarCutParams : IEnumerable<KeyValuePair<CutClassData, PartCutParams>>
    {
        /// <summary>
        /// Each CutClassData key appears only once. A key can map to null if SetParams is given
        /// null, and every reader below allows for that.
        /// </summary>
        [DataMember] readonly Dictionary<CutClassData, PartCutParams> _CutClassParams = new Dictionary<CutClassData, PartCutParams>();

        /// <summary>
        /// Given a list, each class starts with a default PartCutParams of Kind NONE. Given null,
        /// the map starts empty, and Copy relies on that before filling it.
        /// </summary>
        public BarCutParams(CutClassList cutClasses = null)
        {
            if (cutClasses != null)
                foreach (CutClassData cutClass in cutClasses)
                    _CutClassParams.Add(cutClass, new PartCutParams());
        }

        public PartCutParams GetParams(PanelSide panelSide, CutClass cutClass)
        {
            CutClassData cutClassData = new CutClassData(panelSide, cutClass);
            return GetParams(cutClassData);
        }

        public PartCutParams GetParams(CutClassData cutClassData)
        {
            // An unknown class yields null instead of throwing.
            if (_CutClassParams.ContainsKey(cutClassData))
                return _CutClassParams[cutClassData];
            return null;
        }

        /// <summary>
        /// Adds or replaces the entry, so only the last value set for a class is kept.
        /// </summary>
        public void SetParams(CutClassData cutClassData, PartCutParams Params)
        {
            if (_CutClassParams.ContainsKey(cutClassData))
                _CutClassParams[cutClassData] = Params;
            else
                _CutClassParams.Add(cutClassData, Params);
        }

        /// <summary>
        /// Keys are reused as they are, but each value is copied, so editing the copy's parameters
        /// leaves this instance unchanged. Null values stay null.
        /// </summary>
        public BarCutParams Copy()
        {
            BarCutParams copyLogiBarCutParams = new BarCutParams(null);
            foreach (KeyValuePair<CutClassData, PartCutParams> pair in _CutClassParams)
            {
                copyLogiBarCutParams._CutClassParams.Add(pair.Key, pair.Value?.Copy());
            }
            return copyLogiBarCutParams;
        }

        #region IEnumerable
        public IEnumerator<KeyValuePair<CutClassData, PartCutParams>> GetEnumerator() => _CutClassParams.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _CutClassParams.GetEnumerator();
        #endregion

        #region testing
        /// <summary>
        /// Returns true at the first non-null entry whose Kind differs from its Invert result. An
        /// empty map returns false.
        /// </summary>
        public bool HasAsymmetricalCuts()
        {
            foreach (KeyValuePair<CutClassData, PartCutParams> kvp in this)
                if (kvp.Value != null && kvp.Value.Kind.Invert() != kvp.Value.Kind)
                    return true;

            return false;
        }

        public bool IsEqualTo(BarCutParams other)
        {
            if (other == null)
                return false;

            if (this == other)
                return true;

            // Keys are unique, so equal counts plus every key of this being found in other means
            // both maps hold the same key set. With 3 entries each and one key absent from other,
            // TryGetValue fails and the result is false.
            if (_CutClassParams.Count != other._CutClassParams.Count)
                return false;

            foreach (KeyValuePair<CutClassData, PartCutParams> kvp in _CutClassParams)
            {
                PartCutParams otherParam;
                if (!other._CutClassParams.TryGetValue(kvp.Key, out otherParam))
                    return false;
                // Two nulls count as equal here; otherwise the comparison goes to
                // PartCutParams.Equals, which checks all six fields.
                if (!object.Equals(kvp.Value, otherParam))
                    return false;
            }

            return true;
        }
        #endregion
    }
}
