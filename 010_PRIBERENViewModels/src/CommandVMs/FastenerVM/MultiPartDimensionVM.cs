/*
 * Presents one nominal fastener size as a set of standard lengths, each of which may carry a
 * clamp-length range, and keeps the selected length and the clamp size in step. The constructor
 * fills StandardLengths and ClampInfos from the model container. The SelectedStdLength and
 * ClampSize setters then call into each other: picking a length restores a clamp size for it.
 * Typing a clamp size outside the current length's range switches to a length whose range contains
 * it. Clamp sizes are remembered per length in _SavedClampSizes, so returning to a length brings
 * back its last valid value.
 */
using BRAVATEC.Wrappers;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.CommandVMs.FastenerVM.Interfaces;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    public class MultiPartDimensionVM : BaseVM, IDimensionsVM, IEquatable<MultiPartDimensionVM>
    {
        //------------------------------- Properties --------------------------------

        public UnitTypes DimensionUnit { get; } = UnitTypes.Undefined;

        /// <summary>
        /// Lengths are always held in millimetres; inch input is converted in the constructor.
        /// </summary>
        public List<Millimeter> StandardLengths { get; set; } = new List<Millimeter> { };

        /// <summary>
        /// Keyed by standard length, holding the last clamp size that lay inside that length's
        /// range when the user left it.
        /// </summary>
        private Dictionary<Millimeter, Millimeter> _SavedClampSizes = new Dictionary<Millimeter, Millimeter> { };

        private Millimeter _SelectedStdLength = Millimeter.Null;

        /// <summary>
        /// Maps a standard length to its clamp range as (min, max).
        /// </summary>
        public Dictionary<Millimeter, Tuple<Millimeter, Millimeter>> ClampInfos { get; set; } = new Dictionary<Millimeter, Tuple<Millimeter, Millimeter>> { };

        private Millimeter _ClampSize = Millimeter.Null;

        public string DimensionName { get; } = string.Empty;


        public MultiPartDimensionVM(DataContainerNominalSize nominalSize, FastenersMainVM mainVM)
        {
            DimensionName = nominalSize._nominalSizeName;
            MainVM = mainVM;

            var lengthEntries = nominalSize._lengthEntries;
            var knlEntries = nominalSize._KLM_Entries;
            if (lengthEntries != null && lengthEntries.Count > 0)
            {
                // Negative entries are taken by magnitude, so -25 becomes 25.
                var lengths = lengthEntries.Select(entry => (entry < 0 ? -1 * entry : entry)).ToList();

                DimensionUnit = MapModelUnits(nominalSize._UnitType);

                if (nominalSize._UnitType == AthUnitTypes.atut_inch)
                {
                    StandardLengths = lengths.Select(entry => new Inch(entry).ToMillimeter()).ToList();
                }
                else
                {
                    StandardLengths = lengths.Select(entry => new Millimeter(entry)).ToList();
                }

                // The Different entry is always appended last, so the list is never empty once any
                // length exists.
                StandardLengths.Add(Millimeter.Different);

                // ClampInfos is still empty here, so the setter's GetCurrentClampSize yields null;
                // the clamp size is set after the ranges are loaded.
                SelectedStdLength = StandardLengths.FirstOrDefault();

                if (knlEntries != null && knlEntries.Count > 0)
                {
                    foreach (var klmInfo in knlEntries)
                    {
                        var lenKey = new Millimeter(klmInfo._len);
                        var minValue = new Millimeter(klmInfo._min);
                        var maxValue = new Millimeter(klmInfo._max);

                        // Dictionary.Add throws if two entries share the same length.
                        ClampInfos.Add(lenKey, Tuple.Create(minValue, maxValue));
                    }

                    // The initial clamp size is the upper bound of the first range loaded.
                    ClampSize = ClampInfos.Count > 0 ? ClampInfos.First().Value.Item2 : Millimeter.Null;
                }
            }
        }

        private FastenersMainVM MainVM { get; }

        private UnitTypes MapModelUnits(AthUnitTypes unit)
        {
            switch (unit)
            {
                case AthUnitTypes.atut_inch:
                    return UnitTypes.Inches;
                case AthUnitTypes.atut_mm:
                    return UnitTypes.Millimeter;
                default:
                    return UnitTypes.Undefined;
            }
        }

        public bool IsStdLengthsAvailable { get => StandardLengths.Count > 0; }

        public Millimeter SelectedStdLength
        {
            get => _SelectedStdLength;
            set
            {
                if (_SelectedStdLength != value)
                {
                    // This must run before the field changes, so the clamp size is stored under
                    // the length being left.
                    SaveClampSizes();

                    _SelectedStdLength = value;
                    NotifyPropertyChanged(nameof(SelectedStdLength));

                    // Goes through the ClampSize setter, so the new value is validated and
                    // notified.
                    ClampSize = GetCurrentClampSize();

                    NotifyPropertyChanged(nameof(LengthLimit));
                }
            }
        }

        private void SaveClampSizes()
        {
            // Only a value inside the current length's range is remembered; out-of-range values
            // are dropped.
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

        private bool ValidateClampSize(Millimeter value)
        {
            // Checks against the span of all ranges, not just the selected length's range. Null
            // and Different are always accepted.
            if ((value >= MinAllowedClampSize && value <= MaxAllowedClampSize)
                || value == null || value == Millimeter.Different)
            {
                return true;
            }

            // Shows the overall allowed span, from the smallest minimum to the largest maximum.
            MainVM?.MessageBox(string.Format(Text.DB["PLT_MultiPartDimension_001", "Klemmlänge {0} - {1}"],
                MinAllowedClampSize, MaxAllowedClampSize),
                MessageBoxButton.OK, MessageBoxImage.Exclamation);

            return false;
        }

        /// <summary>
        /// Returns the key of the first range met during enumeration that contains ClampSize, or
        /// null if none does.
        /// </summary>
        private Millimeter GetSelectedLength()
        {
            if (ClampInfos.Count > 0)
            {
                foreach (var kvp in ClampInfos)
                {
                    var minClampLenght = kvp.Value.Item1;
                    var maxClampLength = kvp.Value.Item2;
                    if (ClampSize >= minClampLenght && ClampSize <= maxClampLength)
                    {
                        return kvp.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the saved value for the selected length first. Next it keeps the current clamp
        /// size if it fits the new range. Otherwise it falls back to that range's maximum. It
        /// returns null when the length has no range.
        /// </summary>
        private Millimeter GetCurrentClampSize()
        {
            if (SelectedStdLength != Millimeter.Null
                && ClampInfos.Count > 0
                && SelectedStdLength != null
                && ClampInfos.ContainsKey(SelectedStdLength))
            {
                var legalClampSize = ClampInfos[SelectedStdLength];
                if (_SavedClampSizes.TryGetValue(SelectedStdLength, out Millimeter clampSize))
                {
                    return clampSize;
                }
                if (ClampSize >= MinClampSize && ClampSize <= MaxClampSize)
                {
                    return ClampSize;
                }

                return legalClampSize.Item2;
            }
            return null;
        }

        /// <summary>
        /// Smallest minimum across all ranges; with ranges (10,20) and (20,30) this gives 10.
        /// </summary>
        private Millimeter MinAllowedClampSize
        {
            get
            {
                if (ClampInfos.Count > 0)
                {
                    return new Millimeter(ClampInfos.Values.Select(e => e.Item1.Value).Min());
                }
                return Millimeter.Null;
            }
        }

        /// <summary>
        /// Largest maximum across all ranges; with the same ranges this gives 30.
        /// </summary>
        private Millimeter MaxAllowedClampSize
        {
            get
            {
                if (ClampInfos.Count > 0)
                {
                    return new Millimeter(ClampInfos.Values.Select(e => e.Item2.Value).Max());
                }
                return Millimeter.Null;
            }
        }

        public Millimeter MinClampSize { get => GetMinClampSize(); }

        private Millimeter GetMinClampSize()
        {
            if (SelectedStdLength != null
                && ClampInfos.Count > 0
                && ClampInfos.ContainsKey(SelectedStdLength))
            {
                return ClampInfos[SelectedStdLength].Item1;
            }
            return null;
        }

        public Millimeter MaxClampSize { get => GetMaxClampSize(); }

        private Millimeter GetMaxClampSize()
        {
            if (SelectedStdLength != null && ClampInfos.Count > 0 && ClampInfos.ContainsKey(SelectedStdLength))
            {
                return ClampInfos[SelectedStdLength].Item2;
            }
            return null;
        }

        public Millimeter ClampSize
        {
            get => _ClampSize;
            set
            {
                if (_ClampSize != value)
                {
                    if (!ValidateClampSize(value))
                    {
                        // Re-raising the notification without changing the field lets a bound view
                        // fall back to the previous value.
                        NotifyPropertyChanged(nameof(ClampSize));
                        return;
                    }
                    else
                    {
                        _ClampSize = value;

                        if (_ClampSize < MinClampSize || _ClampSize > MaxClampSize)
                        {
                            // With ranges 40:(10,20) and 50:(20,30), length 40 and clamp 15,
                            // typing 25 passes validation but lies outside 10-20. Length 50 is
                            // then selected, 15 is saved for 40, and GetCurrentClampSize keeps 25
                            // because it fits 20-30.
                            SelectedStdLength = GetSelectedLength();

                            // Keeps the typed value over any value remembered for the new length.
                            if (SelectedStdLength != null)
                            {
                                _ClampSize = value;
                            }
                        }

                        NotifyPropertyChanged(nameof(ClampSize));

                        NotifyPropertyChanged(nameof(IsClampSizeAvailable));
                    }
                }
            }
        }

        /// <summary>
        /// False for the Different entry, for a null selection, or for a length without a clamp
        /// range.
        /// </summary>
        public bool IsClampSizeAvailable { get => ClampInfos.Count > 0 
                    && SelectedStdLength != Millimeter.Different 
                    && SelectedStdLength != null 
                    && ClampInfos.ContainsKey(SelectedStdLength); }

        public string LengthLimit
        {
            get
            {
                // The label text is looked up with a default fallback and combined with the
                // selected length's bounds. It is empty when Different is selected.
                if (SelectedStdLength != Millimeter.Different)
                {
                    string klemmlaenge = Text.DB["PLT_MultiPartDimension_002", "Klemmlänge"];
                    return $"{klemmlaenge} {MinClampSize} - {MaxClampSize}";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Two instances count as equal when their dimension names match; no other state is
        /// compared.
        /// </summary>
        public bool Equals(MultiPartDimensionVM other)
        {
            if (other != null && other.DimensionName == this.DimensionName)
            {
                return true;
            }
            return false;
        }
    }
}
