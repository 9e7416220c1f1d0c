/*
 * Holds the view state of one notch contour on a chain's end segment: its 1-based index, gaps,
 * per-edge offsets, active flag and selected edge. Its only link to the owner is the four
 * callbacks passed in. It calls them to show or hide the offset view, to mark itself as the notch
 * being edited and to refresh the preview. Offset and activity values live in the NotchContourData
 * assigned to Contour, which must be set before IsActive, Offset or OffsetVisibility are read.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.ViewModels.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.CutBar
{
    public class NotchViewData : BaseVM
    {
        internal NotchViewData(BarPartDefinitionOccurenceID partOccurenceId, string label, IBarPartSegment segment, int notchIndex,
            Millimeter axisGapLatch, Millimeter axisGapNotch,
            Action showOffsets, Action hideOffsets, Action updatePreview, Action<NotchViewData> setOffsetNotch
        )
        {
            // Stored 1-based; callers pass a 0-based position.
            NotchIndex = notchIndex + 1;
            Label = label;
            Segment = segment;
            Id = partOccurenceId;
            AxisGapLatch = axisGapLatch;
            AxisGapNotch = axisGapNotch;
            _ShowOffsets = showOffsets;
            _HideOffsets = hideOffsets;
            _UpdatePreview = updatePreview;
            _SetOffsetNotch = setOffsetNotch;
        }

        internal BarPartDefinitionOccurenceID Id { get; }

        public string Label { get; }

        internal IBarPartSegment Segment { get; }

        internal NotchContourData Contour
        {
            get
            {
                return _Contour;
            }
            set
            {
                // Assigning the list shares the contour's offset list rather than copying it, so
                // writes through Offset land in the contour data.
                if (_Contour != value)
                {
                    _Contour = value;
                    // Nbotwenig um NotchOffsetView.xaml mit Bindung aktualisieren
                    OffsetPerEdge = value.OffsetPerEdge;
                }
            }
        }

        public int NotchIndex { get; }

        /// <summary>
        /// Changing the edge refreshes the preview, where an index of zero or more highlights that
        /// edge.
        /// </summary>
        public int EdgeIndex
        {
            get { return _EdgeIndex; }
            set
            {
                if (_EdgeIndex != value)
                {
                    _EdgeIndex = value;
                    _UpdatePreview?.Invoke();
                }
            }
        }

        private readonly Action _ShowOffsets;
        private readonly Action _HideOffsets;
        private readonly Action _UpdatePreview;
        private readonly Action<NotchViewData> _SetOffsetNotch;
        private NotchContourData _Contour;
        private int _EdgeIndex;
        private ICommand _CmdOpenNotch;

        /// <summary>
        /// Stored on the contour data, so the value flows into the generated work parameters;
        /// deactivating also closes the offset view.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return Contour.Active;
            }
            set
            {
                if (Contour.Active != value)
                {
                    Contour.Active = value;
                    if (!value)
                    {
                        _HideOffsets?.Invoke();
                    }
                    NotifyPropertyChanged(nameof(OffsetVisibility));
                }
            }
        }

        public ICommand CmdOpenNotch
        {
            get
            {
                if (_CmdOpenNotch == null)
                {
                    // Created once, on first access; running it makes this notch the offset notch
                    // before the offset view is shown.
                    _CmdOpenNotch = new RelayCommand((object o) =>
                    {
                        // Schließe allen NotchOffsetView außer den von den ausgewähltem Notch
                        _SetOffsetNotch?.Invoke(this);
                        _ShowOffsets?.Invoke();
                    });
                }

                return _CmdOpenNotch;
            }
        }

        /// <summary>
        /// Reads as Millimeter.Different when the edges disagree, otherwise as the common value;
        /// setting it writes the same value to every edge and then refreshes the preview.
        /// </summary>
        public Millimeter Offset
        {
            get
            {
                NotchOffset firstValue = OffsetPerEdge.FirstOrDefault();
                foreach (var item in OffsetPerEdge)
                {
                    if (firstValue.Value != item.Value)
                    {
                        return Millimeter.Different;
                    }
                }

                return firstValue.Value;
            }
            set
            {
                for (int i = 0; i < OffsetPerEdge.Count; i++)
                {
                    OffsetPerEdge[i].Value = value;
                }
                _UpdatePreview?.Invoke();
            }
        }

        public System.Collections.Generic.List<NotchOffset> OffsetPerEdge { get; private set; }

        public Millimeter AxisGapLatch { get; set; } = new Millimeter(0.0);

        public Millimeter AxisGapNotch { get; set; } = new Millimeter(0.0);

        public Visibility OffsetVisibility
        {
            get
            {
                if (!IsActive)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Handed to NotchContourData as its callback, so offset changes made there re-raise Offset
        /// and refresh the preview.
        /// </summary>
        internal void UpdateOffset()
        {
            NotifyPropertyChanged(nameof(Offset));
            _UpdatePreview?.Invoke();
        }
    }
}
