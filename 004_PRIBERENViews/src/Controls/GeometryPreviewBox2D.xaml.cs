using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// 2D preview of profile outlines: draws its GeometryItems scaled into the box, with mouse
    /// wheel zoom and panning. The 2D counterpart of GeometryPreviewBox3D.
    /// </summary>
    public partial class GeometryPreviewBox2D : UserControl
    {
        public static readonly DependencyProperty GeometryItemsProperty =
            DependencyProperty.Register("GeometryItems", typeof(ICollection<GeometryPreviewItem>), typeof(GeometryPreviewBox2D),
            new FrameworkPropertyMetadata(GraphicChangedCallback));

        private readonly GeometryPreviewBox.MaterialRegiontoViewRegion _Drawer = new GeometryPreviewBox.MaterialRegiontoViewRegion();

        private GeometryPreviewBox.CameraController2D _CamControll;

        public GeometryPreviewBox2D()
        {
            InitializeComponent();
        }

        public ICollection<GeometryPreviewItem> GeometryItems
        {
            get { return (ICollection<GeometryPreviewItem>)GetValue(GeometryItemsProperty); }
            set { SetValue(GeometryItemsProperty, value); }
        }

        private static void GraphicChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GeometryPreviewBox2D)?.Draw2D();
        }

        /// <summary>
        /// The scale follows the canvas size, so the items are drawn anew when the box is resized.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Draw2D();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _CamControll?.Dispose();
            _CamControll = null;
        }

        /// <summary>
        /// Clears the drawing and draws the items again with the view reset; empty or null items
        /// leave the box blank.
        /// </summary>
        private void Draw2D()
        {
            Canvas1.Children.Clear();
            Canvas1.Width = ActualWidth;
            Canvas1.Height = ActualHeight;
            if (GeometryItems == null || GeometryItems.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            Canvas1.UpdateLayout();
            _Drawer.DrawRegion2Dmore(Canvas1, GeometryItems);
            if (_CamControll == null)
            {
                _CamControll = new GeometryPreviewBox.CameraController2D(Canvas1, this) { Enabled = true };
            }

            _CamControll.Focus();
        }
    }
}
