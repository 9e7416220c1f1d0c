/*
 * Holds the machining data attached to bars: cuts, notches and latches keyed by bar ID, plus plane
 * cuts keyed by cut plane ID and a list of plane splits. Notch, latch and simple-notch data share
 * BarWorkParameters<T>, which keeps one entry per cut class and finds entries by a linear search.
 * BarLNWorkParameters merges notch and latch data into combined contour records per cut class, and
 * can split those records back into notch and latch parameters. Notch contours are linked to latch
 * contours through chain IDs. CutClassLatchParameters keeps its contours and its chain IDs in two
 * lists that line up by index.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;

#endregion

namespace PRIBEREN.Model.Bar
{
    /// <summary>
    /// One plane cut entry: a cut class, a fixed offset, and an OnEndOrStart flag that only Invert
    /// can change.
    /// </summary>
    public class BarCutPlaneData
    {
        #region Construction/Destruction

        public BarCutPlaneData(CutClassData cutClass, Millimeter offset, bool onEndOrStart)
        {
            CutClass = cutClass;
            Offset = offset;
            OnEndOrStart = onEndOrStart;
        }

        #endregion

        #region Public Properties

        public CutClassData CutClass { get; }

        public Millimeter Offset { get; }

        /// <summary>
        /// The setter is private, so after construction only the internal Invert method changes
        /// this flag.
        /// </summary>
        public bool OnEndOrStart { get; private set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// BarMachiningParameters.InvertPlaneCuts calls this for every entry, so calling it twice
        /// restores the original value.
        /// </summary>
        internal void Invert()
        {
            OnEndOrStart = !OnEndOrStart;
        }

        #endregion
    }

    /// <summary>
    ///     Model bar cuts internal data
    /// </summary>
    public class BarMachiningParameters
    {
        #region Fields //class BarMachiningParameters

        /// <summary>
        /// These three dictionaries are all keyed by bar ID. Replace and Remove update all three
        /// together but leave plane cuts and plane splits alone.
        /// </summary>
        private readonly Dictionary<BarID, BarCutParams> _Cuts;
        private readonly Dictionary<BarID, BarNotchParameters> _Notches;
        private readonly Dictionary<BarID, BarLatchParameters> _Latches;

        /// <summary>
        ///     Dictionary Key - PlaneCutID, Value - cut data
        /// </summary>
        private readonly Dictionary<CutPlaneID, List<BarCutPlaneData>> _PlaneCuts;

        /// <summary>
        /// Only RemoveSplitsAndPlaneCuts changes this list.
        /// </summary>
        private readonly List<BarPlaneSplit> _PlaneSplits;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// A null argument is replaced by an empty collection, so no property ever returns null. A
        /// non-null argument is stored by reference, so the caller's collection is the one that
        /// Replace, Remove and the clear methods change.
        /// </summary>
        public BarMachiningParameters(Dictionary<BarID, BarCutParams> cuts,
                                      Dictionary<BarID, BarNotchParameters> notches,
                                      Dictionary<BarID, BarLatchParameters> latches,
                                      Dictionary<CutPlaneID, List<BarCutPlaneData>> planeCuts,
                                      List<BarPlaneSplit> planeSplits)
        {
            _Cuts = cuts ?? new Dictionary<BarID, BarCutParams>();
            _Notches = notches ?? new Dictionary<BarID, BarNotchParameters>();
            _Latches = latches ?? new Dictionary<BarID, BarLatchParameters>();
            _PlaneCuts = planeCuts ?? new Dictionary<CutPlaneID, List<BarCutPlaneData>>();
            _PlaneSplits = planeSplits ?? new List<BarPlaneSplit>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// These are read-only views over the same instances, so later changes made by this class
        /// show through them. The lists stored inside PlaneCuts can still be changed through their
        /// own type.
        /// </summary>
        public IReadOnlyDictionary<BarID, BarCutParams> Cuts => _Cuts;
        public IReadOnlyDictionary<BarID, BarNotchParameters> Notches => _Notches;
        public IReadOnlyDictionary<BarID, BarLatchParameters> Latches => _Latches;
        public IReadOnlyDictionary<CutPlaneID, List<BarCutPlaneData>> PlaneCuts => _PlaneCuts;
        public IReadOnlyList<BarPlaneSplit> PlaneSplits => _PlaneSplits;

        #endregion

        #region Public Methods

        /// <summary>
        ///     Detects is notch costs has an asymmetrical cuts
        /// </summary>
        /// <returns>true for asymmetrical cuts</returns>
        public bool HasAsymmetricalCuts()
        {
            // Returns true at the first bar whose cut parameters report asymmetry. It returns
            // false when there are no cuts at all.
            foreach (BarCutParams costs in _Cuts.Values)
            {
                if (costs.HasAsymmetricalCuts())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves each entry found under oldId to newId in the cuts, notches and latches. A
        /// dictionary with no oldId entry is left unchanged. Dictionary.Add throws
        /// ArgumentException if newId already has an entry in that dictionary, and by then oldId
        /// has already been removed from it.
        /// </summary>
        public void Replace(BarID oldId, BarID newId)
        {
            if (_Cuts.TryGetValue(oldId, out BarCutParams costs))
            {
                _Cuts.Remove(oldId);
                _Cuts.Add(newId, costs);
            }

            if (_Notches.TryGetValue(oldId, out BarNotchParameters notchParameters))
            {
                _Notches.Remove(oldId);
                _Notches.Add(newId, notchParameters);
            }

            if (_Latches.TryGetValue(oldId, out BarLatchParameters latchParameters))
            {
                _Latches.Remove(oldId);
                _Latches.Add(newId, latchParameters);
            }
        }

        /// <summary>
        ///     Removes data for the bar cut
        /// </summary>
        /// <param name="id">bar cut ID</param>
        public void Remove(BarID id)
        {
            // Dictionary.Remove ignores a missing key, so an id that has no data in one of the
            // dictionaries causes no error.
            _Cuts.Remove(id);
            _Notches.Remove(id);
            _Latches.Remove(id);
        }

        /// <summary>
        /// Inverts offsets
        /// </summary>
        public void InvertPlaneCuts()
        {
            // Flips the flag of every plane cut entry in every list; the offsets themselves stay
            // as they are.
            foreach (var list in _PlaneCuts.Values)
            {
                foreach (var x in list)
                {
                    x.Invert();
                }
            }
        }

        public void RemoveSplitsAndPlaneCuts()
        {
            // Bar-keyed cuts, notches and latches are kept; only the plane-based data is cleared.
            _PlaneCuts.Clear();
            _PlaneSplits.Clear();
        }

        #endregion
    }

    public class BarNotchParameters : BarWorkParameters<CutClassNotchParameters>
    {
        #region Construction/Destruction

        public BarNotchParameters(Dictionary<CutClassData, CutClassNotchParameters> parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// HasCutClass skips entries that have no contours. An existing empty entry for the same
        /// cut class therefore does not block this add. After such an add, the indexer still
        /// returns the earlier entry because it comes first in the list.
        /// </summary>
        public void Add(CutClassNotchParameters partNotch)
        {
            if (HasCutClass(partNotch.CutClass))
            {
                throw new Exception("Has this cut class already");
            }

            // The entry is appended at the end of the list; the list is never sorted.
            _CutClassParams.Add(partNotch);
        }
        #endregion
    }

    public class BarNotchSimpleParameters : BarWorkParameters<CutClassNotchSimpleParameters>
    {
        #region Construction/Destruction

        public BarNotchSimpleParameters(Dictionary<CutClassData, CutClassNotchSimpleParameters> parameters)
            : base(parameters)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Same rule as BarNotchParameters.Add, where an entry counts as empty when its Geometry is
        /// null.
        /// </summary>
        public void Add(CutClassNotchSimpleParameters partNotch)
        {
            if (HasCutClass(partNotch.CutClass))
            {
                throw new Exception("Has this cut class already");
            }

            _CutClassParams.Add(partNotch);
        }

        #endregion
    }

    /// <summary>
    /// Latch data per cut class. There is no Add method here; entries come only from the
    /// constructor's dictionary.
    /// </summary>
    public class BarLatchParameters : BarWorkParameters<CutClassLatchParameters>
    {
        #region Construction/Destruction

        public BarLatchParameters(Dictionary<CutClassData, CutClassLatchParameters> parameters)
            : base(parameters)
        {
        }

        #endregion
    }
    public class BarLNWorkParameters : BarWorkParameters<CutClassLNWorkParameters>
    {
        #region Construction/Destruction

        public BarLNWorkParameters(Dictionary<CutClassData, CutClassLNWorkParameters> parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// Builds the combined contour records through Merge before the base constructor copies
        /// them into its list.
        /// </summary>
        public BarLNWorkParameters(BarNotchParameters notchParams, BarLatchParameters latchParams)
            : base(Merge(notchParams, latchParams))
        {
        }

        /// <summary>
        /// There are three cases. If both arguments are null, the result is empty. If only latches
        /// are given, each latch contour becomes a record with null edge offsets and a
        /// Millimeter.Null notch gap. If notches are given, the result follows the notch cut
        /// classes, so a cut class that appears only in the latches is dropped.
        /// </summary>
        private static Dictionary<CutClassData, CutClassLNWorkParameters> Merge(BarNotchParameters notchParams, BarLatchParameters latchParams)
        {
            var cutClassParams = new Dictionary<CutClassData, CutClassLNWorkParameters>();
            if (notchParams == null)
            {
                if (latchParams == null)
                {
                    return cutClassParams;
                }
                foreach (CutClassLatchParameters cutClass in latchParams.CutClassParams)
                {
                    List<LNWorkParameters> contours = new List<LNWorkParameters>();
                    // i picks the chain ID that has the same index as the contour, so
                    // LatchChainIds must be at least as long as Contours. Otherwise the list
                    // indexer throws ArgumentOutOfRangeException.
                    int i = 0;
                    foreach (LatchContourParams latch in cutClass.Contours)
                    {
                        contours.Add(new LNWorkParameters(latch.IsActive, null, latch.AxisGapLatch, Millimeter.Null, cutClass.LatchChainIds[i]));
                        i++;
                    }
                    cutClassParams.Add(cutClass.CutClass, new CutClassLNWorkParameters(cutClass.CutClass, contours));
                }
            }
            else
            {
                foreach (CutClassNotchParameters cutClass in notchParams.CutClassParams)
                {
                    List<LNWorkParameters> contours = new List<LNWorkParameters>();
                    int i = 0;
                    // The indexer returns null when the latch data has no entry for this cut
                    // class. In that case every record gets Millimeter.Null as its latch gap.
                    CutClassLatchParameters latch = latchParams?[cutClass.CutClass];
                    // i counts the position inside a run of consecutive notch contours that share
                    // a chain ID. For example, chain IDs A, A, B, A give i = 0, 1, 0, 0, so the
                    // last A contour pairs with the first latch contour of chain A again.
                    BarPartDefinitionOccurenceID lastId = BarPartDefinitionOccurenceID.Empty;
                    foreach (NotchContourParams notchContour in cutClass.Contours)
                    {
                        if (lastId != notchContour.LatchChainId)
                        {
                            i = 0;
                            lastId = notchContour.LatchChainId;
                        }
                        var latchContour = latch?.GetContours(notchContour.LatchChainId);
                        Millimeter axisGapLatch = Millimeter.Null;
                        // When a chain has fewer latch contours than notch contours, the extra
                        // notch records keep Millimeter.Null as their latch gap.
                        if (latchContour != null && i < latchContour.Count)
                        {
                            axisGapLatch = latchContour[i].AxisGapLatch;
                        }
                        contours.Add(new LNWorkParameters(notchContour.IsActive, notchContour.EdgesOffsets, axisGapLatch, notchContour.AxisGapNotch, notchContour.LatchChainId));
                        i++;
                    }

                    cutClassParams.Add(cutClass.CutClass, new CutClassLNWorkParameters(cutClass.CutClass, contours));
                }
            }

            return cutClassParams;
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Rebuilds one notch entry per cut class from the combined records. The last two
        /// NotchContourParams arguments are always -1 and null, because the combined records do not
        /// carry them. Dictionary.Add throws if two entries share a cut class.
        /// </summary>
        public BarNotchParameters GetNotchParameters()
        {
            Dictionary<CutClassData, CutClassNotchParameters> notchParameters = new Dictionary<CutClassData, CutClassNotchParameters>();
            foreach (CutClassLNWorkParameters cutClassParam in CutClassParams)
            {
                notchParameters.Add(cutClassParam.CutClass,
                        new CutClassNotchParameters(cutClassParam.CutClass,
                                                    cutClassParam.Contours.Select(p => new NotchContourParams(p.IsActive, p.EdgesOffsets,
                            p.AxisGapNotch, p.LatchChainId, -1, null)).ToList()));
            }
            return new BarNotchParameters(notchParameters);
        }

        /// <summary>
        /// The contour list and the chain ID list are built from the same sequence of records, so
        /// they have equal length and line up by index as GetContours and Add require.
        /// </summary>
        public BarLatchParameters GetLatchParameters()
        {
            Dictionary<CutClassData, CutClassLatchParameters> latchParameters = new Dictionary<CutClassData, CutClassLatchParameters>();
            foreach (CutClassLNWorkParameters cutClassParam in CutClassParams)
            {
                latchParameters.Add(cutClassParam.CutClass,
                    new CutClassLatchParameters(cutClassParam.CutClass, cutClassParam.Contours.Select(p => new LatchContourParams(p.IsActive, p.AxisGapLatch)).ToList(), cutClassParam.Contours.Select(p => p.LatchChainId).ToList()));
            }
            return new BarLatchParameters(latchParameters);
        }

        /// <summary>
        /// Looks up, on latchBar, the chain named by each notch contour. Lookups that return null
        /// are skipped. A chain is added once for each contour that names it, so the result can
        /// contain repeats.
        /// </summary>
        public static ICollection<IBarPartChain> GetLatchChains(IBar latchBar, CutClassNotchParameters notchParams)
        {
            var chains = new List<IBarPartChain>();
            foreach (NotchContourParams notchContourParams in notchParams.Contours)
            {
                IBarPartChain chain = latchBar.GetChain(notchContourParams.LatchChainId);
                if (chain != null)
                {
                    chains.Add(chain);
                }
            }
            return chains;
        }
        #endregion

    }

    /// <summary>
    /// Base for the per-cut-class collections. Entries sit in a list in the order that the
    /// constructor's dictionary enumerated its values.
    /// </summary>
    public class BarWorkParameters<T> where T : class, ICutClassWorkParameters
    {
        #region Fields

        protected readonly List<T> _CutClassParams;

        #endregion
        #region Construction/Destruction

        /// <summary>
        /// ToList copies the values, so later changes to the caller's dictionary do not reach this
        /// list. A null dictionary gives an empty list.
        /// </summary>
        protected BarWorkParameters(Dictionary<CutClassData, T> partWorkParameters)
        {
            _CutClassParams = partWorkParameters?.Values.ToList()
                              ?? new List<T>();
        }

        #endregion
        #region Public Properties

        public IReadOnlyCollection<T> CutClassParams => _CutClassParams;

        /// <summary>
        /// Linear search that returns the first entry whose cut class is equal, even if that entry
        /// is empty. When nothing matches, it returns default(T), which is null because T is a
        /// class.
        /// </summary>
        public T this[CutClassData cutClass]
        {
            get
            {
                foreach (T cutClassNotchParameter in CutClassParams)
                {
                    if (cutClassNotchParameter.CutClass.Equals(cutClass))
                    {
                        return cutClassNotchParameter;
                    }
                }
                return default(T);
            }
        }

        /// <summary>
        /// _CutClassParams is never null, so in practice this is true only when there are no
        /// entries.
        /// </summary>
        public bool Empty => CutClassParams == null || CutClassParams.Count == 0;

        #endregion
        #region Public Methods
        /// <summary>
        /// Only entries that are non-null and not empty count here. This is unlike the indexer,
        /// which also matches empty entries.
        /// </summary>
        public bool HasCutClass(CutClassData cutClass)
        {
            foreach (T cutClassNotchParameter in CutClassParams)
            {
                if (cutClassNotchParameter != null && !cutClassNotchParameter.IsEmpty && cutClassNotchParameter.CutClass.Equals(cutClass))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Notch entry described by a region, a placement matrix and an extrude length. It counts as
    /// empty when there is no geometry.
    /// </summary>
    public class CutClassNotchSimpleParameters : ICutClassWorkParameters
    {
        #region Construction/Destruction

        public CutClassNotchSimpleParameters(CutClassData cutClass, Matrix3D position, MaterialRegion geometry, Millimeter extrudeLength)
        {
            CutClass = cutClass;
            Geometry = geometry;
            Position = position;
            Length = extrudeLength;
        }
        #endregion
        #region Public Properties

        public CutClassData CutClass { get; }
        public MaterialRegion Geometry { get; }
        public Matrix3D Position { get; }
        public Millimeter Length { get; }
        public bool IsEmpty => Geometry == null;
        #endregion
    }

    public class CutClassNotchParameters : ICutClassWorkParameters
    {
        #region Fields

        private readonly List<NotchContourParams> _Contours;
        #endregion

        #region Construction/Destruction

        public CutClassNotchParameters(CutClassData cutClass, List<NotchContourParams> contours)
        {
            CutClass = cutClass;
            // The contours are copied, so later Add calls do not change the caller's list. A null
            // argument makes ToList throw ArgumentNullException.
            _Contours = contours.ToList();
        }
        #endregion
        #region Public Properties

        public CutClassData CutClass { get; }

        public IReadOnlyList<NotchContourParams> Contours => _Contours;

        /// <summary>
        /// True when there are no contours. For example, with a count of 0, the test 0 &gt; 0 is
        /// false, and false != true gives true.
        /// </summary>
        public bool IsEmpty => Contours?.Count > 0 != true;

        #endregion
        #region Public Methods

        /// <summary>
        /// Appends the other entry's contours after the current ones without checking for
        /// duplicates. It throws if the cut classes differ.
        /// </summary>
        public void Add(CutClassNotchParameters notch)
        {
            if (!CutClass.Equals(notch.CutClass))
            {
                throw new Exception("Wrong cut class");
            }
            foreach (NotchContourParams notchContour in notch.Contours)
            {
                _Contours.Add(notchContour);
            }
        }

        #endregion
    }

    /// <summary>
    /// Latch entry for one cut class. The chain ID at each index belongs to the contour at the same
    /// index.
    /// </summary>
    public class CutClassLatchParameters : ICutClassWorkParameters
    {
        #region Fields

        private readonly List<LatchContourParams> _Contours;
        private readonly List<BarPartDefinitionOccurenceID> _LatchChainIds;

        #endregion

        #region Construction/Destruction

        public CutClassLatchParameters(CutClassData cutClass, IReadOnlyList<LatchContourParams> contours, List<BarPartDefinitionOccurenceID> chainIds)
        {
            CutClass = cutClass;
            _Contours = contours.ToList();
            _LatchChainIds = chainIds.ToList();
        }

        /// <summary>
        /// Gives the same chain ID to every contour, so the two lists always have equal length.
        /// </summary>
        public CutClassLatchParameters(CutClassData cutClass, IReadOnlyList<LatchContourParams> contours, BarPartDefinitionOccurenceID chainId)
        {
            CutClass = cutClass;
            _Contours = contours.ToList();
            _LatchChainIds = new List<BarPartDefinitionOccurenceID>();
            foreach (LatchContourParams latchContourParams in _Contours)
            {
                _LatchChainIds.Add(chainId);
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns, in their original order, the contours whose chain ID equals id, or an empty
        /// list if none match. The loop runs over Contours.Count, so LatchChainIds must be at least
        /// that long.
        /// </summary>
        public List<LatchContourParams> GetContours(BarPartDefinitionOccurenceID id)
        {
            List<LatchContourParams> res = new List<LatchContourParams>();
            for (var index = 0; index < Contours.Count; index++)
            {
                if (LatchChainIds[index] == id)
                {
                    res.Add(Contours[index]);
                }
            }
            return res;
        }
        #endregion
        #region Public Properties

        public CutClassData CutClass { get; }

        public IReadOnlyList<LatchContourParams> Contours => _Contours;

        public IReadOnlyList<BarPartDefinitionOccurenceID> LatchChainIds => _LatchChainIds;

        public bool IsEmpty => Contours?.Count > 0 != true;

        #endregion
        #region Public Methods

        /// <summary>
        /// Appends each incoming contour together with its chain ID, so the two lists stay aligned.
        /// j indexes the incoming entry's chain ID list.
        /// </summary>
        public void Add(CutClassLatchParameters latch)
        {
            if (!CutClass.Equals(latch.CutClass))
            {
                throw new Exception("Wrong cut class");
            }
            int j = 0;
            foreach (LatchContourParams latchContour in latch.Contours)
            {
                _Contours.Add(latchContour);
                _LatchChainIds.Add(latch.LatchChainIds[j++]);
            }
        }

        #endregion
    }

    /// <summary>
    /// Combined notch-and-latch record list for one cut class.
    /// </summary>
    public class CutClassLNWorkParameters : ICutClassWorkParameters
    {
        #region Construction/Destruction

        public CutClassLNWorkParameters(CutClassData cutClass, List<LNWorkParameters> contours)
        {
            CutClass = cutClass;
            // The list is stored by reference and not copied, so changes the caller makes to it
            // show through Contours.
            Contours = contours;
        }

        #endregion

        #region Public Properties

        public CutClassData CutClass { get; }

        public IReadOnlyList<LNWorkParameters> Contours { get; }

        public bool IsEmpty => Contours == null || Contours.Count == 0;

        #endregion
    }
}
