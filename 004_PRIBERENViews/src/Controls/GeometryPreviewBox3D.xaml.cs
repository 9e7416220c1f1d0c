/*
 * Renders a collection of meshes in a Viewport3D and attaches a camera controller fitted to their
 * bounds. Setting GeometryItems triggers Draw3D, which clears the viewport and, for a non-empty
 * collection, queues DrawItems on the dispatcher at Loaded priority, aborting any draw still
 * queued. DrawItems groups the meshes, measures their bounds before adding four directional
 * lights, shows the group and then replaces the camera controller.
 */
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Interaction logic for GeometryPreviewBox3D.xaml
    /// </summary>
#pragma warning disable CW1900
    public partial class GeometryPreviewBox3D : UserControl
#pragma warning restore CW1900
    {
        public GeometryPreviewBox3D()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The change callback fires when a new value is assigned, so adding items to the same
        /// collection instance does not redraw.
        /// </summary>
        public static readonly DependencyProperty GeometryItemsProperty =
            DependencyProperty.Register("GeometryItems", typeof(ICollection<GeometryPreviewItem3D>), typeof(GeometryPreviewBox3D),
            new FrameworkPropertyMetadata(GraphicChangedCallback));


        public ICollection<GeometryPreviewItem3D> GeometryItems
        {
            get { return (ICollection<GeometryPreviewItem3D>)GetValue(GeometryItemsProperty); }
            set { SetValue(GeometryItemsProperty, value); }
        }

        #endregion


        private static void GraphicChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GeometryPreviewBox3D)?.Draw3D();
        }

        /// <summary>
        /// Each direction comes from SphericalToCartesian with radius 1. Example: theta 2π/3, phi
        /// π/6 gives x 0.75, y -0.5, z 0.433; phi 5π/6 and 3π/2 turn that around the y axis in 120°
        /// steps, and theta 0 gives (0, 1, 0).
        /// </summary>
        public void AddLight(Model3DGroup myModel3DGroup)
        {
            var gray = new System.Windows.Media.Color() { R = 128, G = 128, B = 128 };
            var value = (Math.PI / 3);
            var value2 = (Math.PI / 6);

            SphericalToCartesian(1, value * 2, value2, out var x1, out var y1, out var z1);
            var dl = new DirectionalLight
            {
                Color = gray,
                Direction = new Vector3D(x1, y1, z1)
            };
            myModel3DGroup.Children.Add(dl);
            SphericalToCartesian(1, value * 2, (Math.PI / 6) * 5, out x1, out y1, out z1);
            var dl2 = new DirectionalLight
            {
                Color = gray,
                Direction = new Vector3D(x1, y1, z1)
            };
            myModel3DGroup.Children.Add(dl2);

            SphericalToCartesian(1, value * 2, (Math.PI / 6) * 9, out x1, out y1, out z1);
            var dl3 = new DirectionalLight
            {
                Color = gray,
                Direction = new Vector3D(x1, y1, z1)
            };
            myModel3DGroup.Children.Add(dl3);

            SphericalToCartesian(1, 0, 0, out x1, out y1, out z1);
            var dl4 = new DirectionalLight
            {
                Color = gray,
                Direction = new Vector3D(x1, y1, z1)
            };
            myModel3DGroup.Children.Add(dl4);
        }

        public void AddMeshInside(Model3DGroup visual, MeshGeometry3D mesh_data, Material material)
        {
            var geometry = new GeometryModel3D(mesh_data, material);
            visual.Children.Add(geometry);
        }

        /// <summary>
        /// Each item's mesh and material become one GeometryModel3D in the group, in collection
        /// order.
        /// </summary>
        public void AddMeshtoGroup(Model3DGroup geometry3d, ICollection<GeometryPreviewItem3D> items)
        {
            foreach (var item in items)
            {
                AddMeshInside(geometry3d, item.Mesh, item.Material);
            }
        }

        /// <summary>
        /// The previous controller is disposed before a new one is built from the fresh bounds and
        /// viewport.
        /// </summary>
        private void DefineCamera(Rect3D bounds, Viewport3D viewport)
        {
            _CamControll?.Dispose();
            _CamControll = new GeometryPreviewBox.CameraController3D(viewport, this, bounds);
            // Kameranézet beállítása (Délnyugati)
            _CamControll.SoutWestView();
            //Capture mouse events
            _CamControll.Focus();
        }

        /// <summary>
        /// theta is measured from the +y axis and phi in the x-z plane from +x towards +z, so y
        /// acts as the up axis.
        /// </summary>
        private void SphericalToCartesian(double r, double theta, double phi, out double x, out double y, out double z)
        {
            x = r * Math.Sin(theta) * Math.Cos(phi);
            z = r * Math.Sin(theta) * Math.Sin(phi);
            y = r * Math.Cos(theta);
        }

        public void DrawItems(ICollection<GeometryPreviewItem3D> items)
        {
            Model3DGroup geometry3d = new Model3DGroup();
            AddMeshtoGroup(geometry3d, items);
            // Bounds are taken before the lights are added, so the camera is fitted to the meshes
            // alone.
            var boundary = geometry3d.Bounds;
            AddLight(geometry3d);
            ModelVisual3D visual3D = new ModelVisual3D
            {
                Content = geometry3d
            };
            // When reached through Draw3D the viewport was cleared first, so it holds only this
            // visual.
            Viewport1.Children.Add(visual3D);
            DefineCamera(boundary, Viewport1);
        }

        private GeometryPreviewBox.CameraController3D _CamControll;

        /// <summary>
        /// Holds the queued draw so a later property change can abort it before it runs.
        /// </summary>
        private DispatcherOperation _PendingDraw;

        private void Draw3D()
        {
            // The abort and clear happen even for an empty collection, so setting null or an empty
            // list leaves a blank viewport.
            _PendingDraw?.Abort();
            _PendingDraw = null;
            Viewport1.Children.Clear();
            var items = GeometryItems;
            if ((items == null) || (items.Count == 0))
            {
                return;
            }

            // Loaded priority defers drawing until higher-priority dispatcher work has run; items
            // is captured here, so the queued draw uses the collection current at this call.
            _PendingDraw = Dispatcher.CurrentDispatcher.InvokeAsync(
                new Action(() =>
                {
                    DrawItems(items);

                }), DispatcherPriority.Loaded);
        }
    }
}
