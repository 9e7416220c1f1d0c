/*
 * A ToggleButton subclass that adds an image source and three brushes as dependency properties for
 * its markup. The brushes are MouseoverBrush, SelectedBorderBrush and SelectedBackgroundBrush.
 * Checked state and click handling come unchanged from ToggleButton.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// ToggleImage.xaml の相互作用ロジック
    /// </summary>
    public partial class ToggleImage : ToggleButton
    {
        #region DependencyProperty
        /// <summary>
        /// Null by default, so no image is supplied until one is set or bound.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ToggleImage), new PropertyMetadata(null));
        /// <summary>
        /// Each default brush is parsed once from its hex string at type initialisation, and that
        /// single object is the default shared by all instances.
        /// </summary>
        public static readonly DependencyProperty MouseoverBrushProperty =
            DependencyProperty.Register("MouseoverBrush", typeof(Brush), typeof(ToggleImage),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#3D828282")));
        public static readonly DependencyProperty SelectedBorderBrushProperty =
            DependencyProperty.Register("SelectedBorderBrush", typeof(Brush), typeof(ToggleImage),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#FF26A0DA")));
        public static readonly DependencyProperty SelectedBackgroundBrushProperty =
            DependencyProperty.Register("SelectedBackgroundBrush", typeof(Brush), typeof(ToggleImage),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#3D26A0DA")));
        #endregion DependencyProperty

        #region Property
        public ImageSource ImageSource
        {
            get { return (ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        public Brush MouseoverBrush
        {
            get { return (Brush)GetValue(MouseoverBrushProperty); }
            set { SetValue(MouseoverBrushProperty, value); }
        }

        public Brush SelectedBorderBrush
        {
            get { return (Brush)GetValue(SelectedBorderBrushProperty); }
            set { SetValue(SelectedBorderBrushProperty, value); }
        }

        public Brush SelectedBackgroundBrush
        {
            get { return (Brush)GetValue(SelectedBackgroundBrushProperty); }
            set { SetValue(SelectedBackgroundBrushProperty, value); }
        }
        #endregion Property

        public ToggleImage()
        {
            InitializeComponent();
        }
    }
}
