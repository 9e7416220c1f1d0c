using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>
    /// One bar of the split or cut plane window with the values of each of its cut classes, as
    /// loaded from the bar and as edited, and the limits the offsets and gaps must keep.
    /// </summary>
    public class BarEditData : BaseVM
    {
        private readonly Action<BarEditData> _RemoveCallback;
        private List<BarEditCutClass> _Loaded = new List<BarEditCutClass>();
        private bool _HasLoadedData;
        private bool _OnEndOrStart;
        private bool _LoadedOnEndOrStart;
        private ICommand _CmdRemove;

        /// <summary>A bar for a split; with the bar's existing split of the tool when it has one.</summary>
        public BarEditData(IBar bar, Action<BarEditData> removeCallback, BarPlaneSplit split = null, bool onEndOrStart = true)
        {
            Bar = bar;
            _RemoveCallback = removeCallback;
            _OnEndOrStart = _LoadedOnEndOrStart = onEndOrStart;
            if (split != null)
                Update(split);
            else
                Fill(cutClass => new BarEditCutClass(cutClass, Millimeter.Null, Millimeter.Null, true));
        }

        /// <summary>A bar for a cut plane, with the bar's existing cut plane data of the tool.</summary>
        public BarEditData(IBar bar, Action<BarEditData> removeCallback, List<BarCutPlaneData> cutPlaneData, bool onEndOrStart)
        {
            Bar = bar;
            _RemoveCallback = removeCallback;
            _OnEndOrStart = _LoadedOnEndOrStart = onEndOrStart;
            if (cutPlaneData != null && cutPlaneData.Count > 0)
                Update(cutPlaneData);
            else
                Fill(cutClass => new BarEditCutClass(cutClass, Millimeter.Null, Millimeter.Null, true));
        }

        public IBar Bar { get; }

        public string DisplayName => Bar?.DisplayName;

        public ObservableCollection<BarEditCutClass> SplitCutClassData { get; } = new ObservableCollection<BarEditCutClass>();

        public ObservableCollection<BarEditCutClass> SelectedCutClasses { get; } = new ObservableCollection<BarEditCutClass>();

        /// <summary>Limits of the offsets and gaps on this bar; null where there is none.</summary>
        public Millimeter MinOffset { get; set; }

        public Millimeter MaxOffset { get; set; }

        public Millimeter MinGap { get; set; } = Millimeter.Null;

        public Millimeter MaxGap { get; set; }

        /// <summary>Whether the cut plane cuts the bar at its end or start side.</summary>
        public bool OnEndOrStart => _OnEndOrStart;

        /// <summary>True when the side was loaded from the bar's existing cut plane.</summary>
        public bool OnEndOrStart_IsLoaded { get; private set; }

        public ICommand CmdRemove => _CmdRemove ?? (_CmdRemove = new RelayCommand(parameter => _RemoveCallback?.Invoke(this)));

        /// <summary>Sets the side as found for the picked plane; this is no change by the user.</summary>
        public void SetOnEndOrStart_Initial(bool onEndOrStart)
        {
            _OnEndOrStart = _LoadedOnEndOrStart = onEndOrStart;
            NotifyPropertyChanged(nameof(OnEndOrStart));
        }

        public void SetOnEndOrStart(bool onEndOrStart)
        {
            if (_OnEndOrStart != onEndOrStart)
            {
                _OnEndOrStart = onEndOrStart;
                NotifyPropertyChanged(nameof(OnEndOrStart));
            }
        }

        /// <summary>
        /// A bar without data of the tool changes when any cut class is to be split; a bar with
        /// data when any value differs from the loaded one.
        /// </summary>
        public bool HasChanges()
        {
            if (!_HasLoadedData)
                return SplitCutClassData.Any(cutClass => cutClass.DoSplit);
            if (_OnEndOrStart != _LoadedOnEndOrStart)
                return true;
            return SplitCutClassData.Any(cutClass => !_Loaded.Any(loaded => loaded.HasSameValues(cutClass)));
        }

        /// <summary>True when a split cut class has an offset or gap outside the limits of this bar.</summary>
        public bool HasInvalidOffset()
        {
            return SplitCutClassData.Any(cutClass => cutClass.DoSplit
                && (!BarEditCutClassGui.IsWithin(cutClass.Offset, MinOffset, MaxOffset)
                    || !BarEditCutClassGui.IsWithin(cutClass.Gap, MinGap, MaxGap)));
        }

        /// <summary>Offset and gap of every cut class to be split, as the split stores them.</summary>
        public BarPlaneSplitParams GetActiveCutClassOffsets()
        {
            var result = new BarPlaneSplitParams();
            foreach (var cutClass in SplitCutClassData.Where(cutClass => cutClass.DoSplit))
                result[cutClass.CutClassData] = new OffsetAndGap(cutClass.Offset, cutClass.Gap);
            return result;
        }

        /// <summary>Takes over the values of the cut classes the other bar shares with this one.</summary>
        public void SetFrom(BarEditData other)
        {
            foreach (var cutClass in SplitCutClassData)
            {
                var source = other.SplitCutClassData.FirstOrDefault(item => item.EqualsCutClassData(cutClass));
                if (source == null)
                    continue;
                cutClass.Offset = source.Offset;
                cutClass.Gap = source.Gap;
                cutClass.DoSplit = source.DoSplit;
            }
        }

        /// <summary>The bar's split of the tool as now stored: cut classes missing in it are not split.</summary>
        public void Update(BarPlaneSplit split)
        {
            Fill(cutClass => split.OffsetsAndGaps.TryGetValue(cutClass, out var offsetAndGap)
                ? new BarEditCutClass(cutClass, offsetAndGap.Offset, offsetAndGap.Gap, true)
                : new BarEditCutClass(cutClass, Millimeter.Null, Millimeter.Null, false));
            Load();
        }

        /// <summary>The bar's cut plane data of the tool as now stored.</summary>
        public void Update(List<BarCutPlaneData> cutPlaneData)
        {
            Fill(cutClass =>
            {
                var data = cutPlaneData.FirstOrDefault(item => Equals(item.CutClass, cutClass));
                return data != null
                    ? new BarEditCutClass(cutClass, data.Offset, Millimeter.Null, true)
                    : new BarEditCutClass(cutClass, Millimeter.Null, Millimeter.Null, false);
            });
            var first = cutPlaneData.FirstOrDefault();
            if (first != null)
            {
                _OnEndOrStart = _LoadedOnEndOrStart = first.OnEndOrStart;
                OnEndOrStart_IsLoaded = true;
            }
            Load();
        }

        private void Fill(Func<CutClassData, BarEditCutClass> create)
        {
            SplitCutClassData.Clear();
            var cutClasses = Bar.PartChains.Select(chain => chain.CutClass).Where(cutClass => cutClass != null).Distinct();
            foreach (var cutClass in cutClasses)
                SplitCutClassData.Add(create(cutClass));
        }

        private void Load()
        {
            _HasLoadedData = true;
            _Loaded = SplitCutClassData.Select(item => new BarEditCutClass(item.CutClassData, item.Offset, item.Gap, item.DoSplit)).ToList();
        }
    }
}
