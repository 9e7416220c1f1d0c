using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.CommandVMs.SplitBar;

using System;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>
    /// A row of the cut class list of the split window. It shows the values the selected bars
    /// share for the cut class (empty where they differ) and hands each edit to the window, which
    /// writes it into every selected bar. For a cut plane the offset is shown the other way round.
    /// </summary>
    public class BarEditCutClassGui : BarEditCutClass
    {
        private readonly Action<BarEditCutClass, bool> _OnDoSplitChanged;
        private readonly Action<BarEditCutClass, Millimeter> _OnOffsetChanged;
        private readonly Action<BarEditCutClass, Millimeter> _OnGapChanged;
        private readonly SplitBarVM.Feature _Feature;
        private bool _OffsetDiffers;
        private bool _GapDiffers;
        private bool _DoSplitDiffers;
        private bool _IsOffsetValid = true;
        private bool _IsGapValid = true;
        private bool _IsNew;

        public BarEditCutClassGui(BarEditCutClass data, Action<BarEditCutClass, bool> onDoSplitChanged,
            Action<BarEditCutClass, Millimeter> onOffsetChanged, Action<BarEditCutClass, Millimeter> onGapChanged,
            SplitBarVM.Feature feature)
            : base(data.CutClassData, data.Offset, data.Gap, data.DoSplit)
        {
            _OnDoSplitChanged = onDoSplitChanged;
            _OnOffsetChanged = onOffsetChanged;
            _OnGapChanged = onGapChanged;
            _Feature = feature;
        }

        /// <summary>The offset as shown; null while the selected bars differ.</summary>
        public Millimeter OffsetGui
        {
            get => _OffsetDiffers || Offset == null ? null : (_Feature == SplitBarVM.Feature.Split ? Offset : -Offset);
            set
            {
                if (value == null)
                    return;
                _OffsetDiffers = false;
                IsNew = false;
                var offset = _Feature == SplitBarVM.Feature.Split ? value : -value;
                _OnOffsetChanged?.Invoke(this, offset);
                Offset = offset;
                NotifyPropertyChanged();
            }
        }

        /// <summary>The gap as shown; null while the selected bars differ.</summary>
        public Millimeter GapGui
        {
            get => _GapDiffers ? null : Gap;
            set
            {
                if (value == null)
                    return;
                _GapDiffers = false;
                IsNew = false;
                _OnGapChanged?.Invoke(this, value);
                Gap = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Whether the cut class is split; null while the selected bars differ.</summary>
        public bool? DoSplitTri
        {
            get => _DoSplitDiffers ? null : DoSplit;
            set
            {
                if (!value.HasValue)
                    return;
                _DoSplitDiffers = false;
                IsNew = false;
                _OnDoSplitChanged?.Invoke(this, value.Value);
                DoSplit = value.Value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>A cut class that came in with an added bar; it must be edited before apply.</summary>
        public bool IsNew
        {
            get => _IsNew;
            set
            {
                if (_IsNew != value)
                {
                    _IsNew = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsOffsetValid
        {
            get => _IsOffsetValid;
            private set
            {
                if (_IsOffsetValid != value)
                {
                    _IsOffsetValid = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsGapValid
        {
            get => _IsGapValid;
            private set
            {
                if (_IsGapValid != value)
                {
                    _IsGapValid = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>Marks the values in which another selected bar differs from this row.</summary>
        public void CheckDifferences(BarEditCutClass cutClass)
        {
            _OffsetDiffers |= !Equals(cutClass.Offset, Offset);
            _GapDiffers |= !Equals(cutClass.Gap, Gap);
            _DoSplitDiffers |= cutClass.DoSplit != DoSplit;
            NotifyGuiValues();
        }

        public void ResetDifferences()
        {
            _OffsetDiffers = false;
            _GapDiffers = false;
            _DoSplitDiffers = false;
            IsOffsetValid = true;
            IsGapValid = true;
            NotifyGuiValues();
        }

        /// <summary>The offset of a split cut class must lie on the bar; limits that are null are not checked.</summary>
        public void CheckOffset(BarEditCutClass cutClass, Millimeter minOffset, Millimeter maxOffset)
        {
            if (cutClass.DoSplit && !IsWithin(cutClass.Offset, minOffset, maxOffset))
                IsOffsetValid = false;
        }

        public void CheckGap(BarEditCutClass cutClass, Millimeter minGap, Millimeter maxGap)
        {
            if (cutClass.DoSplit && !IsWithin(cutClass.Gap, minGap, maxGap))
                IsGapValid = false;
        }

        internal static bool IsWithin(Millimeter value, Millimeter min, Millimeter max)
        {
            if (value == null)
                return true;
            if (min != null && value.Value < min.Value)
                return false;
            if (max != null && value.Value > max.Value)
                return false;
            return true;
        }

        private void NotifyGuiValues()
        {
            NotifyPropertyChanged(nameof(OffsetGui));
            NotifyPropertyChanged(nameof(GapGui));
            NotifyPropertyChanged(nameof(DoSplitTri));
        }
    }
}
