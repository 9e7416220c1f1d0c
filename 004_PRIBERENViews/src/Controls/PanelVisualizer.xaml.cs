/*
 * Draws a scaled cross-section of a layered panel: one single-row Grid per layer, stacked
 * vertically, with row heights proportional to layer thickness and horizontal offsets derived from
 * the trims. A change to Layers queues GeneratePreview on the dispatcher at Loaded priority, after
 * layout has given the panel its ActualHeight and ActualWidth. SpacerWidth, PanelWidth and
 * StrokeBrush are read only while drawing, so changing them alone does not redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using PRIBEREN.Model;

namespace PRIBEREN.Views.Controls
{

    public class PanelVisualizer : StackPanel
    {

        #region dp

        /// <summary>
        /// Only assigning a different Layers value triggers a redraw; changing items inside the
        /// same enumerable does not.
        /// </summary>
        public static readonly DependencyProperty LayersProperty = DependencyProperty.Register("Layers", typeof(IEnumerable<(double Thickness, double Trim, PanelLayerType LayerType, Color Color)>), typeof(PanelVisualizer), new PropertyMetadata(null, new PropertyChangedCallback(LayersChanged)));
        /// <summary>
        /// SpacerWidth uses the same unit as Thickness and is scaled vertically. For example, with
        /// a height of 200 and a total thickness of 250, a spacer of 10 becomes 8 px wide.
        /// </summary>
        public static readonly DependencyProperty SpacerWidthProperty = DependencyProperty.Register("SpacerWidth", typeof(double), typeof(PanelVisualizer), new PropertyMetadata(10.0));
        /// <summary>
        /// PanelWidth is the model width that maps to ActualWidth when trims and overlaps are
        /// converted to pixels.
        /// </summary>
        public static readonly DependencyProperty PanelWidthProperty = DependencyProperty.Register("PanelWidth", typeof(double), typeof(PanelVisualizer), new PropertyMetadata(100.0));
        public static readonly DependencyProperty StrokeBrushProperty = DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(PanelVisualizer), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        public IEnumerable<(double Thickness, double Trim, PanelLayerType LayerType, Color Color)> Layers { get => (IEnumerable<(double Thickness, double Trim, PanelLayerType LayerType, Color Color)>)GetValue(LayersProperty); set => SetValue(LayersProperty, value); }
        public double SpacerWidth { get => (double)GetValue(SpacerWidthProperty); set => SetValue(SpacerWidthProperty, value); }
        public double PanelWidth { get => (double)GetValue(PanelWidthProperty); set => SetValue(PanelWidthProperty, value); }
        public Brush StrokeBrush { get => (Brush)GetValue(StrokeBrushProperty); set => SetValue(StrokeBrushProperty, value); }

        #endregion

        public PanelVisualizer()
        {
            SnapsToDevicePixels = true;
        }

        private static void LayersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as PanelVisualizer) is not PanelVisualizer panelVisualizer) return;
            // A null value returns early, leaving the previous drawing in place.
            if ((e.NewValue) is not IEnumerable<(double Thickness, double Trim, PanelLayerType LayerType, Color Color)> newLayers) return;

            // The enumerable is read when the queued call runs, not when the property changes.
            Dispatcher.CurrentDispatcher.InvokeAsync(() => GeneratePreview(panelVisualizer, newLayers), DispatcherPriority.Loaded);

        }

        private static void GeneratePreview(PanelVisualizer? panelVisualizer, IEnumerable<(double Thickness, double Trim, PanelLayerType LayerType, Color Color)>? newLayers)
        {

            if (panelVisualizer == null || newLayers == null || !newLayers.Any()) return;

            double panelHeight = panelVisualizer.ActualHeight;
            double panelWidth = panelVisualizer.ActualWidth;

            double totalThickness = 0;
            double visualWidth = panelVisualizer.PanelWidth;

            foreach ((double Thickness, double Trim, PanelLayerType LayerType, Color Color) item in newLayers)
            {
                totalThickness += item.Thickness;
            }

            // This is computed before the guards; if totalThickness is zero, the result is never
            // used because the next line returns.
            double visSpacerWidth = panelHeight * (panelVisualizer.SpacerWidth / totalThickness);

            // Any failed guard returns before Children.Clear, so the old drawing stays visible.
            if (panelHeight <= 0 || totalThickness <= 0) return;
            if (panelWidth <= 0 || visualWidth <= 0) return;
            if (double.IsNaN(panelHeight) || double.IsNaN(totalThickness)) return;
            if (double.IsNaN(panelWidth) || double.IsNaN(visualWidth)) return;

            panelVisualizer.Children.Clear();

            // CalculateOverlaps returns one offset per layer, in layer order, indexed below by
            // counter.
            var overlaps = CalculateOverlaps(newLayers.Select(item => item.Trim));

            int counter = 0;

            foreach ((double Thickness, double Trim, PanelLayerType LayerType, Color Color) item in newLayers) {

                Grid grid = new();
                panelVisualizer.Children.Add(grid);

                RenderOptions.SetEdgeMode(grid, EdgeMode.Aliased);

                // For example, with a height of 200 and thicknesses [50, 100, 100], the rows are
                // 40, 80 and 80 px tall.
                double visThickness = panelHeight * (item.Thickness / totalThickness);
                double visTrim = panelWidth * (overlaps[counter] / visualWidth);

                double visValueAdd = 0;

                // Only positive trims widen column 1; negative trims feed the overlap offset in
                // column 0 instead.
                if (item.Trim > 0) {
                    visValueAdd = panelWidth * (item.Trim / visualWidth);
                }

                var c0w0 = new ColumnDefinition();
                var c1w1 = new ColumnDefinition();
                var c2w2 = new ColumnDefinition();
                var c3w3 = new ColumnDefinition();

                c0w0.Width = new GridLength(visTrim, GridUnitType.Pixel);
                c1w1.Width = new GridLength(visValueAdd, GridUnitType.Pixel);
                c2w2.Width = new GridLength(visSpacerWidth, GridUnitType.Pixel);
                // Columns are laid out as the overlap offset, then the positive trim, then the
                // spacer body, then the remaining width as a star column.
                c3w3.Width = new GridLength(1, GridUnitType.Star);

                grid.ColumnDefinitions.Add(c0w0);
                grid.ColumnDefinitions.Add(c1w1);
                grid.ColumnDefinitions.Add(c2w2);
                grid.ColumnDefinitions.Add(c3w3);

                var r0h1 = new RowDefinition();

                r0h1.Height = new GridLength(visThickness, GridUnitType.Pixel);

                grid.RowDefinitions.Add(r0h1);

                // The negative right and bottom margins make neighbouring strokes overlap by one
                // pixel instead of doubling.
                var rectangle0 = new Rectangle() { Stroke = panelVisualizer.StrokeBrush, Margin = new Thickness(0, 0, -1, -1) };
                var rectangle1 = new Rectangle() { Stroke = panelVisualizer.StrokeBrush, Margin = new Thickness(0, 0, -1, -1) };

                switch (item.LayerType) {
                    // Concrete spans the spacer and remaining columns in the layer's own colour;
                    // the other types use fixed colours.
                    case PanelLayerType.Concrete:
                        Grid.SetColumnSpan(rectangle0, 2);
                        Grid.SetColumn(rectangle0, 2);
                        Grid.SetRow(rectangle0, 0);
                        rectangle0.Fill = new SolidColorBrush(item.Color);
                        grid.Children.Add(rectangle0);
                        break;
                    case PanelLayerType.Polystyrene:
                        Grid.SetColumn(rectangle0, 2);
                        Grid.SetRow(rectangle0, 0);
                        rectangle0.Fill = new SolidColorBrush(Colors.LightGray);
                        grid.Children.Add(rectangle0);
                        break;
                    // PuR draws a gray rectangle in the spacer column and a sandy brown one in the
                    // remaining column.
                    case PanelLayerType.PuR:
                        Grid.SetColumn(rectangle0, 2);
                        Grid.SetRow(rectangle0, 0);
                        rectangle0.Fill = new SolidColorBrush(Colors.LightGray);
                        grid.Children.Add(rectangle0);
                        Grid.SetColumn(rectangle1, 3);
                        Grid.SetRow(rectangle1, 0);
                        rectangle1.Fill = new SolidColorBrush(Colors.SandyBrown);
                        grid.Children.Add(rectangle1);
                        break;
                    default:
                        continue;
                }

                counter++;

            }
            
        }

        /// <summary>
        /// Computes, for each layer, the sum of the absolute negative trims of all other layers,
        /// then subtracts the smallest sum. For example, trims [0, -20, -5, 10] give pos [0, 20, 5,
        /// 0], sums [25, 5, 20, 25] and a result of [20, 0, 15, 20]. The layer with the deepest
        /// negative trim therefore gets offset 0. The input must be non-empty, because Min throws
        /// on an empty list; GeneratePreview checks for this first.
        /// </summary>
        private static List<double> CalculateOverlaps(IEnumerable<double> trims)
        {
            List<double> pos = new();
            List<double> neg = new();

            foreach (double trim in trims)
            {
                if (trim < 0)
                {
                    pos.Add(Math.Abs(trim));
                }
                else
                {
                    pos.Add(0);
                }
                neg.Add(0);
            }

            for (int i = 0; i < neg.Count; i++)
            {
                for (int j = 0; j < pos.Count; j++)
                {
                    if (i != j)
                    {
                        neg[i] += pos[j];
                    }

                }
            }

            double min = neg.Min();

            for (int i = 0; i < neg.Count; i++)
            {
                neg[i] -= min;
            }

            return neg;
        }

    }
}
