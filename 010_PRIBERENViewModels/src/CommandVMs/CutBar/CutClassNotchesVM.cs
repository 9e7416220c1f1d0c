/*
 * Builds the notch selection state for one cut class on a latch bar and turns it into preview
 * geometry and work parameters. The constructor gathers the bar's chains in that cut class whose
 * start or end segment carries notch contours. The connection point decides which of the two
 * segments is checked. It then creates one NotchViewData per contour, either fresh with zero gaps
 * or rebuilt from stored parameters. Each NotchViewData gets callbacks into this object, so
 * changes to offsets, edges or visibility lead back to UpdatePreviewItems, which re-raises
 * PreviewItems. GenerateParameters later reads NotchesData back out chain by chain, in notch-index
 * order.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PRIBEREN.ViewModels.CommandVMs.CutBar
{
    // Die Klasse CutClassNotchesVM stellt die Verfügbarkeit, Darstellung und Auswahl von Notches dar
    // für eine CutClass.
    // Es wird der Wert der Notches (Nutmaße) dargestellt, 
    // sowie ob LNOpen bzw. LNClose als einstellbare und aktive Parameter zur Verfügung stehen
    public class CutClassNotchesVM : BaseVM
    {
        #region Private/Internal Properties

        /// <summary>
        /// Full-alpha red marks the active notch's own contour; the ARGB alpha byte comes first, so
        /// 255 is opaque.
        /// </summary>
        private static Color AktivOutsideColor = Color.FromArgb(255, 255, 0, 0);
        private static Color AktiveFillColor = Color.FromArgb(255, 255, 0, 0);

        /// <summary>
        /// Alpha 80 makes the offset outlines of the non-active notches translucent red; the orange
        /// pair below draws the active notch's offset outline and, while the offset view is open,
        /// its selected edge.
        /// </summary>
        private static Color OutsideColor = Color.FromArgb(80, 255, 0, 0);
        private static Color OutsideFillColor = Color.FromArgb(80, 255, 0, 0);
        private static Color OutsideColor1 = Color.FromArgb(180, 255, 165, 0);
        private static Color OutsideFillColor1 = Color.FromArgb(40, 255, 165, 0);

        /// <summary>
        /// Opaque blue draws the selected edge while the offset view is hidden.
        /// </summary>
        private static Color EdgeColor = Color.FromArgb(255, 0, 0, 255);
        private static Color EdgeFillColor = Color.FromArgb(255, 0, 0, 255);

        private bool _IsActive;

        /// <summary>
        /// Decides, here and in the constructor, whether each chain's first or last segment is the
        /// one whose notches are used.
        /// </summary>
        private AxisPointType BarConnectionPoint { get; }

        internal CutClassData CutClass { get; }

        #endregion Private/Internal Properties

        /// <summary>
        /// Every notch of every collected chain, in chain order; an entry's Id together with its
        /// 1-based NotchIndex locates it, which getData relies on.
        /// </summary>
        public List<NotchViewData> NotchesData { get; }

        /// <summary>
        /// Set through SetOffsetNotch by a notch's open command, just before the offset view is
        /// shown.
        /// </summary>
        public NotchViewData SelectedOffsetNotch { get; private set; }

        /// <summary>
        /// Aggregates over the selection: null when nothing is selected, Millimeter.Different when
        /// the selected notches disagree, otherwise the shared value; e.g. two notches at 5 and 5
        /// give 5, at 5 and 7 give Different. The setter gives each selected notch its own new
        /// Millimeter built from value.Value.
        /// </summary>
        public Millimeter AxisGapLatch
        {
            get
            {
                if (SelectedNotches == null || !SelectedNotches.Any()) { return null; }

                Millimeter firstValue = SelectedNotches.First().AxisGapLatch;
                if (SelectedNotches.Any(item => item.AxisGapLatch != firstValue)) { return Millimeter.Different; }
                return firstValue;
            }
            set
            {
                if (SelectedNotches != null && SelectedNotches.Any())
                {
                    foreach (var item in SelectedNotches)
                    {
                        item.AxisGapLatch = new Millimeter(value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Same aggregation and write-through as AxisGapLatch, applied to the notch-side gap of
        /// each selected notch.
        /// </summary>
        public Millimeter AxisGapNotch
        {
            get
            {
                if (SelectedNotches == null || !SelectedNotches.Any()) { return null; }

                Millimeter firstValue = SelectedNotches.First().AxisGapNotch;
                if (SelectedNotches.Any(item => item.AxisGapNotch != firstValue)) { return Millimeter.Different; }
                return firstValue;
            }
            set
            {
                foreach (var item in SelectedNotches)
                {
                    item.AxisGapNotch = new Millimeter(value.Value);
                }
            }
        }

        /// <summary>
        /// Holds only chains of this cut class whose relevant end segment has notch contours;
        /// GenerateParameters walks it in this order.
        /// </summary>
        public IList<IBarPartChain> Chains { get; }

        public Visibility PartVisibility
        {
            get
            {
                if (!SelectedNotches.Any())
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// NotchIndex of the notch selected at construction; indexes are 1-based, so a fresh build
        /// gives 1.
        /// </summary>
        public int FirstNotchIndex { get; }

        /// <summary>
        /// The change handler is attached at the end of the constructor, so the initial selection
        /// made there triggers no handling; every later change runs ActiveNotchesChanged.
        /// </summary>
        public ObservableCollection<NotchViewData> SelectedNotches { get; } = new ObservableCollection<NotchViewData>();

        /// <summary>
        /// Stays collapsed until a notch's open command runs ShowOffsets; UpdateEdge also uses it
        /// to choose the edge colour.
        /// </summary>
        public Visibility OffsetsVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Set to true when the view model is rebuilt from existing parameters; notifies only on an
        /// actual change.
        /// </summary>
        internal bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                if (_IsActive != value)
                {
                    _IsActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Callback handed to each NotchViewData, so the notch whose open command ran becomes the
        /// one edited in the offset view.
        /// </summary>
        private void SetOffsetNotch(NotchViewData notchViewData)
        {
            SelectedOffsetNotch = notchViewData;
            NotifyPropertyChanged(nameof(SelectedOffsetNotch));
        }

        // Sichtbarkeit des NotchOffsetView setzen
        private void ShowOffsets()
        {
            // Both visibility helpers refresh the preview because UpdateEdge colours the selected
            // edge differently for an open and a closed offset view.
            OffsetsVisibility = Visibility.Visible;
            NotifyPropertyChanged(nameof(OffsetsVisibility));
            UpdatePreviewItems();
        }

        // Sichtbarkeit des NotchOffsetView setzen
        private void HideOffsets()
        {
            OffsetsVisibility = Visibility.Collapsed;
            NotifyPropertyChanged(nameof(OffsetsVisibility));
            UpdatePreviewItems();
        }

        // Die markierten Notches sind geändert
        private void ActiveNotchesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A selection change always closes the offset view and re-raises the gap values and
            // part visibility, since they are all computed from SelectedNotches.
            UpdatePreviewItems();
            HideOffsets();
            NotifyPropertyChanged(nameof(AxisGapLatch));
            NotifyPropertyChanged(nameof(AxisGapNotch));
            NotifyPropertyChanged(nameof(PartVisibility));
        }

        /// <summary>
        /// Rebuilt from scratch on every read, so re-raising PreviewItems is enough to give the
        /// view fresh geometry.
        /// </summary>
        public ICollection<GeometryPreviewItem> PreviewItems
        {
            get
            {
                List<GeometryPreviewItem> items = new List<GeometryPreviewItem>();

                foreach (NotchViewData selectedNotch in SelectedNotches)
                {
                    var segment = selectedNotch?.Segment;
                    if (selectedNotch != null && segment != null)
                    {
                        // Counts contours from 1 to match NotchViewData.NotchIndex; e.g. with
                        // three contours and a selected NotchIndex of 2, contours 1 and 3 are
                        // drawn as translucent offset outlines, and contour 2 as its opaque raw
                        // shape plus an orange offset outline.
                        int index = 1;
                        bool swap = false;
                        MaterialRegion activeOutside = null;
                        MaterialRegion activeInside = null;
                        MaterialRegion outside = null;

                        if (segment.Definition.NotchContours != null)
                        {
                            foreach (MaterialRegion notch in segment.Definition.NotchContours)
                            {
                                // Offsets are looked up through the selected notch's Id and the
                                // notch index, counted from 1 per contour of this segment.
                                NotchViewData notchViewData = getData(selectedNotch.Id, index);
                                // Per-edge offsets are converted to centimetres before they are
                                // passed to OffsetCalculator.
                                List<double> offsets = new List<double>();
                                foreach (NotchOffset item in notchViewData.OffsetPerEdge)
                                {
                                    offsets.Add(item.Value.ToCentimeter().Value);
                                }

                                // Ermittle die Geometrie des akturellen Notches
                                if (selectedNotch.NotchIndex == index)
                                {
                                    // Zero-offset copy of the active contour, kept so the selected
                                    // edge can be drawn from it later.
                                    activeInside = OffsetCalculator.CalculateOffset(notch, 0);
                                    if (activeInside.Equals(notch))
                                    {
                                        swap = false;
                                    }
                                    activeOutside = OffsetCalculator.CalculateOffset(notch, offsets, false);
                                    // The active notch is drawn unoffset here; its offset outline
                                    // is added only after the profiles.
                                    items.Add(new GeometryPreviewItem(notch, AktivOutsideColor, AktiveFillColor, GeometryPreviewItem.Dashtype.Solid));
                                }
                                else
                                {
                                    // Ermittle die Geometrie für alle anderen Notches davon
                                    outside = OffsetCalculator.CalculateOffset(notch, offsets, false);
                                    items.Add(new GeometryPreviewItem(outside, OutsideColor, OutsideFillColor, GeometryPreviewItem.Dashtype.Solid));
                                }
                                index++;
                            }
                        }

                        // Profiles follow the notch contours in the item list.
                        foreach (MaterialProfile profile in segment.Definition.Profiles)
                        {
                            items.Add(new GeometryPreviewItem(profile));
                        }

                        // Only set when one of the contours matched the selected notch's index.
                        if (activeOutside != null)
                        {
                            if (swap)
                            {
                                activeInside.SwapDirection();
                            }

                            items.Add(new GeometryPreviewItem(activeOutside, OutsideColor1, OutsideFillColor1, GeometryPreviewItem.Dashtype.Solid));
                            // Edge highlighting happens only for an EdgeIndex of zero or more.
                            if (selectedNotch.EdgeIndex >= 0)
                            {
                                UpdateEdge(items, activeInside, selectedNotch);
                            }
                        }
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// Adds the selected edge of the active notch as its own preview item, blue while the
        /// offset view is closed and orange while it is open; currentNotch is the zero-offset
        /// contour built in PreviewItems.
        /// </summary>
        private void UpdateEdge(List<GeometryPreviewItem> previewItems, MaterialRegion currentNotch, NotchViewData activeNotch)
        {
            if (OffsetsVisibility == Visibility.Collapsed)
            {
                if (activeNotch?.Segment.Definition.NotchContours != null)
                {
                    MaterialRegion edge = currentNotch.CreateEdge(activeNotch.EdgeIndex);
                    previewItems.Add(new GeometryPreviewItem(edge, EdgeColor, EdgeFillColor, GeometryPreviewItem.Dashtype.Solid));
                }
            }
            else
            {
                if (activeNotch?.Segment.Definition.NotchContours != null)
                {
                    MaterialRegion edge = currentNotch.CreateEdge(activeNotch.EdgeIndex);
                    previewItems.Add(new GeometryPreviewItem(edge, OutsideColor1, OutsideFillColor1, GeometryPreviewItem.Dashtype.Solid));
                }
            }
        }

        internal void UpdatePreviewItems()
        {
            // The PreviewItems notification is posted to the current thread's dispatcher instead
            // of being raised at once, so it runs after the code that triggered it has finished
            // its own changes.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                NotifyPropertyChanged(nameof(PreviewItems));
            }));
        }

        /// <summary>
        /// Collects the work parameters of one chain by probing NotchIndex 1, 2, 3 and so on until
        /// getData finds none, so a chain's indexes must run without gaps from 1. A notch counts as
        /// active only when both the cut class and the notch itself are active.
        /// </summary>
        private List<LNWorkParameters> GetNotchContoursData(BarPartDefinitionOccurenceID id, bool isCutClassActive)
        {
            List<LNWorkParameters> result = new List<LNWorkParameters>();

            int index = 0;
            NotchViewData notchData = getData(id, ++index);
            while (notchData != null)
            {
                List<Millimeter> offsets = notchData.Contour.OffsetPerEdge.Select(item => item.Value).ToList();
                result.Add(new LNWorkParameters(isCutClassActive && notchData.IsActive, offsets, notchData.AxisGapLatch, notchData.AxisGapNotch, notchData.Contour.LatchChainId));
                notchData = getData(id, ++index);
            }

            return result;
        }

        /// <summary>
        /// Linear search over NotchesData by chain Id and 1-based index; returns null when no such
        /// notch exists.
        /// </summary>
        private NotchViewData getData(BarPartDefinitionOccurenceID id, int index)
        {
            foreach (var item in NotchesData)
            {
                if (item.Id == id && item.NotchIndex == index)
                {
                    return item;
                }
            }

            return null;
        }

        // Erstellt und liefert das LNWorkParameters Objekt
        //
        // @param isActive
        // Cut Klasse ist aktiv/inaktiv
        // @return
        // LNWorkParameters der CutClass
        internal CutClassLNWorkParameters GenerateParameters(bool isActive)
        {
            // Results are concatenated chain by chain, each chain's notches in index order, which
            // is the grouping the restore branch of the constructor reads back.
            List<LNWorkParameters> results = new List<LNWorkParameters>();
            foreach (var item in Chains)
            {
                results.AddRange(GetNotchContoursData(item.Definition.Id, isActive));
            }

            return new CutClassLNWorkParameters(CutClass, results);
        }

        /// <summary>
        /// Collects the matching chains, then creates the notch entries either fresh or from
        /// initData, and finally selects the first entry.
        /// </summary>
        internal CutClassNotchesVM(IBar latchBar, AxisPointType barConnectionPoint, CutClassData cutClass, CutClassLNWorkParameters initData)
        {
            BarConnectionPoint = barConnectionPoint;
            CutClass = cutClass;
            Chains = new List<IBarPartChain>();
            NotchesData = new List<NotchViewData>();

            // Innerhalb der CutClass die entsprechenen Chains suchen
            foreach (IBarPartChain chain in latchBar.PartChains)
            {
                // A chain is kept only if it belongs to this cut class and its relevant end
                // segment carries notch contours.
                if (chain.CutClass.Equals(cutClass))
                {
                    // Start- od. Endsegment abprüfen, je nach Lage des Bauteils
                    IBarPartSegment segment = barConnectionPoint == AxisPointType.Start
                        ? chain.Segments.First()
                        : chain.Segments.Last();

                    if (segment.Definition.NotchContours != null)
                    {
                        Chains.Add(chain);
                    }
                }
            }

            if (initData == null)
            {
                // Neuanlage
                foreach (IBarPartChain chain in Chains)
                {
                    IBarPartSegment segment = BarConnectionPoint == AxisPointType.Start
                        ? chain.Segments.First()
                        : chain.Segments.Last();

                    // Passed as 0-based; NotchViewData stores index + 1.
                    int index = 0;
                    // Daten für jeden Notch holen
                    foreach (MaterialRegion notch in (List<MaterialRegion>)segment.Definition.NotchContours)
                    {
                        Millimeter axisGapLatch = new Millimeter(0.0);
                        Millimeter axisGapNotch = new Millimeter(0.0);

                        NotchViewData vm = new NotchViewData(chain.Definition.Id, chain.Definition.PartDefinition.Name, segment, index++, axisGapLatch, axisGapNotch, ShowOffsets, HideOffsets, UpdatePreviewItems, SetOffsetNotch);

                        // The contour's element count and vm.UpdateOffset are handed to the
                        // contour data, which uses the callback to report offset changes back to
                        // this notch.
                        vm.Contour = new NotchContourData(chain.Definition.Id, notch.Count(), vm.UpdateOffset);
                        NotchesData.Add(vm);
                    }
                }
            }
            else
            {
                // wenn schon Daten vorhanden sind
                IsActive = true;

                int count = 0;
                // Entries of one latch chain are expected to be consecutive in initData.Contours;
                // count restarts at 0 whenever the chain Id changes and indexes that segment's
                // NotchContours list. E.g. Ids A, A, B give counts 0, 1, 0 and NotchIndex 1, 2, 1.
                BarPartDefinitionOccurenceID currentLatchChainId = initData.Contours.First().LatchChainId;

                // Daten für jeden Notch von der BarPart holen
                foreach (LNWorkParameters item in initData.Contours)
                {
                    // Ist der erste bzw. der nächste Notch des Latch Bauteils?
                    if (currentLatchChainId != item.LatchChainId)
                    {
                        count = 0;
                    }
                    currentLatchChainId = item.LatchChainId;

                    IBarPartChain chain = latchBar.GetChain(item.LatchChainId);
                    IBarPartSegment segment = BarConnectionPoint == AxisPointType.Start
                        ? chain.Segments.First()
                        : chain.Segments.Last();

                    NotchViewData vm = new NotchViewData(item.LatchChainId, chain.Definition.PartDefinition.Name, segment, count, item.AxisGapLatch, item.AxisGapNotch, ShowOffsets, HideOffsets, UpdatePreviewItems, SetOffsetNotch);

                    vm.Contour = new NotchContourData(item, ((List<MaterialRegion>)segment.Definition.NotchContours)[count].Count(), vm.UpdateOffset);
                    NotchesData.Add(vm);
                    count++;
                }
            }
            // Pre-selecting the first notch gives the preview and the gap fields a value right
            // away.
            if (NotchesData != null && NotchesData.Any())
            {
                SelectedNotches.Add(NotchesData.First());
                FirstNotchIndex = NotchesData.First().NotchIndex;
            }
            SelectedNotches.CollectionChanged += ActiveNotchesChanged;
            NotifyPropertyChanged(nameof(Chains));
        }

    }
}
