/*
 * Shows a Gdx graphic in WPF by hosting a WinForms BravatecDisplayImage inside a WindowsFormsHost.
 * The host and display are built on Loaded and given the current Graphic. Until then, changes to
 * Graphic only take effect at that point. Once the host exists, the property callbacks push each
 * new value into the display and zoom it to extents. Unloaded disposes the host and clears
 * Content, so a later Loaded builds a fresh one.
 */
using Bravatec;
using PRIBEREN.Views.Controls;
using PRIBEREN.ViewModels.GdxFolder;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace PRIBEREN.Views.Controls.Gdx
{
    /// <summary>
    /// Interaction logic for GdxView.xaml
    /// </summary>
    public partial class GdxView : UserControl
    {
        // The host of the WinForms display; made on Loaded, disposed on Unloaded.
        private WindowsFormsHost Host;

        /// <summary>
        /// Registered with a change callback and a coerce callback; both do nothing while Host is
        /// null, that is before Loaded or after Unloaded.
        /// </summary>
        public static readonly DependencyProperty GraphicProperty =
            DependencyProperty.Register(
            "Graphic",
                typeof(ViewModels.GdxFolder.Gdx),
                typeof(GdxView),
                new FrameworkPropertyMetadata(GraphicChangedCallback, GraphicValueCallback)
                );
        public GdxView()
        {
            InitializeComponent();
        }
        public ViewModels.GdxFolder.Gdx Graphic
        {
            get
            {
                return (ViewModels.GdxFolder.Gdx)GetValue(GraphicProperty);
            }
            set
            {
                SetValue(GraphicProperty, value);
            }
        }

        private static void GraphicChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gdxview = d as GdxView;
            // Host is only ever created in UserControl_Loaded with a BravatecDisplayImage as its
            // child, so the cast below relies on that.
            if (gdxview.Host != null)
            {
                var img = gdxview.Host.Child as BravatecDisplayImage;
                img.SetGdx(e.NewValue as ViewModels.GdxFolder.Gdx);
                img.zoomExtents();
            }
        }

        /// <summary>
        /// Coerce callback that returns the value unchanged; it is used only to refit the existing
        /// display to its extents whenever a non-null graphic is set.
        /// </summary>
        private static object GraphicValueCallback(DependencyObject d, object baseValue)
        {
            if(baseValue!=null)
            {
                var gdxview = d as GdxView;
                if (gdxview.Host != null)
                {
                    var img = gdxview.Host.Child as BravatecDisplayImage;
                    img.zoomExtents();
                }
            }
            return baseValue;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Content is cleared and Host nulled so the Host == null check in Loaded rebuilds the
            // display if the control is loaded again.
            Host?.Dispose();
            Content = null;
            Host = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(Host == null)
            {
                var host = new WindowsFormsHost();
                var displayView = new BravatecDisplayImage();
                // A graphic bound before loading is applied here, since the change callback
                // skipped it while Host was null.
                if (Graphic != null)
                {
                    displayView.SetGdx(Graphic);
                    displayView.zoomExtents();
                }
                host.Child = displayView;
                Host = host;
                Content = Host;
                UpdateLayout();
            }



        }
    }
}
