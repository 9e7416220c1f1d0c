/*
 * Holds the offset, gap and split flag of one cut class on a bar. Each setter raises a change
 * notice only when the value really changes. BarEditData keeps one copy as loaded from the bar and
 * one as edited, and compares them through HasSameValues.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>
    /// The split or cut plane values of one cut class of a bar: whether it is split (or cut) and
    /// at which offset from the plane, with which gap.
    /// </summary>
    public class BarEditCutClass : BaseVM
    {
        private Millimeter _Offset;
        private Millimeter _Gap;
        private bool _DoSplit;

        public BarEditCutClass(CutClassData cutClassData, Millimeter offset, Millimeter gap, bool doSplit)
        {
            CutClassData = cutClassData;
            _Offset = offset;
            _Gap = gap;
            _DoSplit = doSplit;
        }

        public CutClassData CutClassData { get; }

        public string DisplayName => CutClassData?.DisplayName;

        public Millimeter Offset
        {
            get => _Offset;
            set
            {
                // Skipping equal values keeps bound views from refreshing and notifying for no
                // change.
                if (_Offset != value)
                {
                    _Offset = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public Millimeter Gap
        {
            get => _Gap;
            set
            {
                if (_Gap != value)
                {
                    _Gap = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool DoSplit
        {
            get => _DoSplit;
            set
            {
                if (_DoSplit != value)
                {
                    _DoSplit = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Matches by cut class alone, ignoring the values, so the same cut class can be found on
        /// another bar; a null other gives false.
        /// </summary>
        public bool EqualsCutClassData(BarEditCutClass other)
        {
            return other != null && Equals(CutClassData, other.CutClassData);
        }

        /// <summary>Same cut class with the same values.</summary>
        internal bool HasSameValues(BarEditCutClass other)
        {
            // The static Equals counts two null offsets or gaps as equal.
            return EqualsCutClassData(other) && Equals(Offset, other.Offset) && Equals(Gap, other.Gap) && DoSplit == other.DoSplit;
        }
    }
}
