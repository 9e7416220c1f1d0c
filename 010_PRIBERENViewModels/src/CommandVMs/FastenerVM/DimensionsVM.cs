/*
 * Holds the length and clamp-size choices for one nominal fastener size and keeps them consistent
 * for a bound view. The constructor turns the size's length list and clamp-range entries into
 * millimetre values and appends a Different sentinel to both. Choosing a standard length picks a
 * clamp size for it. Typing a clamp size outside the current length's range switches to a length
 * whose range holds it, so the two setters call each other. PreviewUpdater counts these nested
 * changes so the preview action runs once, after the outermost change ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BRAVATEC.Wrappers;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces;
using PRIBEREN.ViewModels.Core;


namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    /// <summary>
    /// Groups nested changes into one preview update: each InvalidatePreview must be matched by one
    /// Call, and only the Call that brings the count back to zero runs the action.
    /// </summary>
    internal class PreviewUpdater
    {
        private UpdatePreviewAction _PreviewUpdate;
        /// <summary>
        /// Number of changes begun but not yet finished.
        /// </summary>
        private int _PreviewCounter;

        internal PreviewUpdater(UpdatePreviewAction action)
        {
            _PreviewUpdate = action;
        }

        internal void InvalidatePreview()
        {
            _PreviewCounter++;
        }

        /// <summary>
        /// Example: the clamp setter invalidates (1), switches the length, whose setter invalidates
        /// (2) and sets the clamp again (3, then back to 2). The length setter calls (1), then the
        /// outer clamp setter calls (0), so the action runs only once.
        /// </summary>
        internal void Call(bool isGraphicUpdating)
        {
            _PreviewCounter--;

            if (_PreviewCounter == 0)
            {
                _PreviewUpdate?.Invoke(isGraphicUpdating);
            }
        }

    }


    /// <summary>
    /// View model for one nominal size; the selected standard length decides which clamp range
    /// applies to ClampSize.
    /// </summary>
    public class DimensionsVM : BaseVM, IDimensionsVM, INotifyPropertyChanged, IEquatable<DimensionsVM>
    {
        private readonly PreviewUpdater _PreviewUpdater;


        #region Public API

        public UnitTypes DimensionUnit { get; } = UnitTypes.Undefined;
        public List<Millimeter> StandardLengths { get; set; } = new List<Millimeter>();
        /// <summary>
        /// The last in-range clamp size chosen for each length, restored when that length is
        /// selected again.
        /// </summary>
        private Dictionary<Millimeter, Millimeter> _SavedClampSizes = new Dictionary<Millimeter, Millimeter>();
        private Millimeter _SelectedStdLength = Millimeter.Null;
        public Dictionary<Millimeter, Tuple<Millimeter, Millimeter>> ClampInfos { get; private set; } = new Dictionary<Millimeter, Tuple<Millimeter, Millimeter>>();
        private Millimeter _ClampSize = Millimeter.Null;
        /// <summary>
        /// Overall clamp bounds across all lengths, used to reject typed values that no length can
        /// hold.
        /// </summary>
        private Millimeter MinAllowedClampSize { get; } = Millimeter.Null;
        private Millimeter MaxAllowedClampSize { get; } = Millimeter.Null;

        public DimensionsVM(DataContainerNominalSize dimensionData, UpdatePreviewAction previewAction, FastenersMainVM mainVM)
        {
            DimensionData = dimensionData;
            _PreviewUpdater = new PreviewUpdater(previewAction);
            MainVM = mainVM;

            DimensionName = dimensionData._nominalSizeName;
            List<double> dimensionEntriesCompleteCalculation = dimensionData._lengthEntries;
            List<KLMInfos> klmEntries = dimensionData._KLM_Entries;

            if (dimensionEntriesCompleteCalculation != null && dimensionEntriesCompleteCalculation.Count > 0)
            {
                // Negative length entries are taken by their magnitude.
                List<double> absoluteLengths = dimensionEntriesCompleteCalculation
                    .Select(entry => entry < 0 ? -(entry) : entry)
                    .ToList();
                DimensionUnit = MapModelUnits(DimensionData._UnitType);
                if (DimensionData._UnitType == AthUnitTypes.ATHUnit_Inch)
                {
                    StandardLengths = absoluteLengths
                        .Select(entry => new Inch(entry).ToMillimeter())
                        .ToList();
                }
                else
                {
                    StandardLengths = absoluteLengths
                        .Select(entry => new Millimeter(entry))
                        .ToList();
                }

                // Different is appended after the real lengths, so the first item is a real
                // length.
                StandardLengths.Add(Millimeter.Different);
                if (klmEntries != null && klmEntries.Count > 0)
                {
                    foreach (KLMInfos entry in klmEntries)
                    {
                        Millimeter length = new Millimeter(entry._len);
                        Millimeter minClampSize = new Millimeter(entry._min);
                        Millimeter maxClampSize = new Millimeter(entry._max);
                        // Dictionary.Add throws if two entries share the same length.
                        ClampInfos.Add(length, Tuple.Create(minClampSize, maxClampSize));
                    }

                    // The overall bounds are taken before the Different entry is added, so the
                    // sentinel does not affect them.
                    MinAllowedClampSize = new Millimeter(ClampInfos.Values.Select(e => e.Item1.Value).Min());
                    MaxAllowedClampSize = new Millimeter(ClampInfos.Values.Select(e => e.Item2.Value).Max());

                    ClampInfos.Add(Millimeter.Different, Tuple.Create(Millimeter.Different, Millimeter.Different));
                }

                // StandardLengths is never empty here, so this picks the first real length.
                _SelectedStdLength = StandardLengths.FirstOrDefault();
            }

            // Starts at the maximum of the first enumerated clamp range, or Null when there are no
            // clamp entries.
            _ClampSize = ClampInfos.Count > 0 ? ClampInfos.First().Value.Item2 : Millimeter.Null;
        }

        /// <summary>
        /// Any model unit other than inch or millimetre maps to Undefined.
        /// </summary>
        private UnitTypes MapModelUnits(AthUnitTypes unit)
        {
            switch (unit)
            {
                case AthUnitTypes.ATHUnit_Inch:
                    return UnitTypes.Inches;
                case AthUnitTypes.ATHUnit_MilliMeter:
                    return UnitTypes.Millimeter;
                default:
                    return UnitTypes.Undefined;
            }
        }

        private DataContainerNominalSize DimensionData { get; }

        public string DimensionName { get; }

        private FastenersMainVM MainVM { get; }

        public bool IsStdLengthsAvailable => StandardLengths.Count > 0;

        public Millimeter SelectedStdLength
        {
            get => _SelectedStdLength;

            set
            {
                if (_SelectedStdLength != value)
                {
                    // Saves the clamp size under the old length before switching, so that
                    // returning to it restores the value.
                    SaveClampSizes();

                    _SelectedStdLength = value;
                    // Choosing Different changes no real length, so it starts no preview update.
                    bool lengthInvalidated = _SelectedStdLength != Millimeter.Different;
                    if (lengthInvalidated)
                    {
                        _PreviewUpdater.InvalidatePreview();
                    }

                    NotifyPropertyChanged(nameof(SelectedStdLength));
                    // GetCurrentClampSize runs after the new length is stored, so it checks
                    // against the new length's range.
                    ClampSize = GetCurrentClampSize();
                    if (lengthInvalidated)
                    {
                        _PreviewUpdater.Call(true);
                    }
                    NotifyPropertyChanged(nameof(LengthLimit));
                }
            }
        }

        private void SaveClampSizes()
        {
            // Only a value inside the current length's own range is saved.
            if (_ClampSize >= MinClampSize && _ClampSize <= MaxClampSize)
            {
                if (_SavedClampSizes.ContainsKey(_SelectedStdLength))
                {
                    _SavedClampSizes[_SelectedStdLength] = _ClampSize;
                }
                else
                {
                    _SavedClampSizes.Add(_SelectedStdLength, _ClampSize);
                }
            }
        }

        public string LengthLimit
        {
            get
            {
                // The range is shown for real lengths only; Different shows an empty label.
                if (SelectedStdLength != Millimeter.Different)
                {
                    var klemmlaenge = Text.DB["PLT_Dimensions_001", "Klemmlänge"];
                    return string.Format("{0} {1} - {2}",
                        klemmlaenge,
                        MinClampSize,
                        MaxClampSize);
                }

                return string.Empty;
            }
        }

        public Millimeter ClampSize
        {
            get => _ClampSize;

            set
            {
                if (_ClampSize != value)
                {
                    // On rejection the value is kept unchanged, but the change is still raised so
                    // a bound control shows the old value again.
                    if (!ValidateClampSize(value))
                    {
                        NotifyPropertyChanged(nameof(ClampSize));
                        return;
                    }

                    _ClampSize = value;

                    bool clampInvalidated = _ClampSize != Millimeter.Different;
                    if (clampInvalidated)
                    {
                        _PreviewUpdater.InvalidatePreview();
                    }

                    // A value outside the current length's range selects the length whose range
                    // holds it. The length setter then assigns a clamp size of its own, which the
                    // code below overrides.
                    if (_ClampSize < MinClampSize || _ClampSize > MaxClampSize)
                    {
                        SelectedStdLength = GetSelectedLength();

                        // Keeps the typed value over any value remembered for the new length.
                        if (SelectedStdLength != Millimeter.Null)
                        {
                            _ClampSize = value;
                        }
                    }

                    if (clampInvalidated)
                    {
                        _PreviewUpdater.Call(true);
                    }
                    NotifyPropertyChanged(nameof(ClampSize));
                    NotifyPropertyChanged(nameof(IsClampSizeAvailable));
                }
            }
        }

        /// <summary>
        /// Accepts Different, or any value between the lowest minimum and the highest maximum over
        /// all clamp ranges. Otherwise it shows that overall range in a message and returns false.
        /// </summary>
        private bool ValidateClampSize(Millimeter value)
        {
            if ((value >= MinAllowedClampSize && value <= MaxAllowedClampSize) || value == Millimeter.Different)
            {
                return true;
            }

            MainVM?.MessageBox(string.Format(Text.DB["PLT_Dimensions_002", "Klemmlänge {0} - {1}"],
                MinAllowedClampSize, MaxAllowedClampSize), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// Returns the first enumerated length whose min-max range holds the current ClampSize.
        /// When ranges overlap, the first enumerated entry wins, e.g. 20 within both 10-20 and
        /// 20-30.
        /// </summary>
        private Millimeter GetSelectedLength()
        {
            if (ClampInfos.Count > 0)
            {
                foreach (var info in ClampInfos)
                {
                    var min = info.Value.Item1;
                    var max = info.Value.Item2;
                    if (ClampSize >= min && ClampSize <= max)
                    {
                        return info.Key;
                    }
                }
            }

            return Millimeter.Null;
        }

        /// <summary>
        /// Picks a clamp size for the newly selected length. It prefers a value saved for that
        /// length, then the current size if it fits the new range, then the new range's maximum.
        /// Example: the new range is 20-30, nothing is saved and the current size is 15, so it
        /// returns 30.
        /// </summary>
        private Millimeter GetCurrentClampSize()
        {
            if (SelectedStdLength != Millimeter.Null && ClampInfos.Count > 0 && ClampInfos.ContainsKey(SelectedStdLength))
            {
                var klmInfo = ClampInfos[SelectedStdLength];
                if (_SavedClampSizes.TryGetValue(SelectedStdLength, out var savedSize))
                {
                    return savedSize;
                }

                if (ClampSize >= MinClampSize && ClampSize <= MaxClampSize)
                {
                    return ClampSize;
                }
                return klmInfo.Item2;
            }

            return Millimeter.Null;
        }

        public Millimeter MinClampSize => GetMinClampSize();

        private Millimeter GetMinClampSize()
        {
            if (SelectedStdLength != Millimeter.Null && ClampInfos.Count > 0 && ClampInfos.ContainsKey(SelectedStdLength))
            {
                return ClampInfos[SelectedStdLength].Item1;
            }

            return Millimeter.Null;
        }

        public Millimeter MaxClampSize => GetMaxClampSize();

        private Millimeter GetMaxClampSize()
        {
            if (SelectedStdLength != Millimeter.Null && ClampInfos.Count > 0 && ClampInfos.ContainsKey(SelectedStdLength))
            {
                return ClampInfos[SelectedStdLength].Item2;
            }

            return Millimeter.Null;
        }

        /// <summary>
        /// True when the selected length is a real one that has its own clamp range.
        /// </summary>
        public bool IsClampSizeAvailable =>
            ClampInfos.Count > 0 && SelectedStdLength != Millimeter.Different && SelectedStdLength != null &&
            ClampInfos.ContainsKey(SelectedStdLength);


        public override string ToString() => DimensionName;

        #endregion

        #region IEquatable<DimensionsVM>

        /// <summary>
        /// Two instances are equal when their nominal size names match; null is never equal.
        /// </summary>
        public bool Equals(DimensionsVM other)
        {
            if (other != null && other.DimensionName == DimensionName)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
