/*
 * Defines a user control that holds five bindable settings as dependency properties with plain CLR
 * wrappers, and loads its markup in the constructor. Every wrapper reads and writes through
 * GetValue and SetValue, so any binding, style or animation on a property and code that uses the
 * wrapper always see the same value. No change callbacks are registered, so setting a property
 * runs no code in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Logika interakcji dla klasy AxisSelector.xaml
    /// </summary>
    public partial class AxisSelector : UserControl
    {

        /// <summary>
        /// Distance is typed as object with a null default, so any value type or reference can be
        /// bound here without conversion.
        /// </summary>
        public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register("Distance", typeof(object), typeof(AxisSelector), new PropertyMetadata(null));
        /// <summary>
        /// The three enable flags default to true, so the control starts fully enabled unless a
        /// binding or setter turns a part off.
        /// </summary>
        public static readonly DependencyProperty IsDirectionEnabledProperty = DependencyProperty.Register("IsDirectionEnabled", typeof(bool), typeof(AxisSelector), new PropertyMetadata(true));
        public static readonly DependencyProperty IsAxisSelectionEnabledProperty = DependencyProperty.Register("IsAxisSelectionEnabled", typeof(bool), typeof(AxisSelector), new PropertyMetadata(true));
        public static readonly DependencyProperty IsToPlaneEnabledProperty = DependencyProperty.Register("IsToPlaneEnabled", typeof(bool), typeof(AxisSelector), new PropertyMetadata(true));
        /// <summary>
        /// Unlike the enable flags, ToPlaneActive starts false.
        /// </summary>
        public static readonly DependencyProperty ToPlaneActiveProperty = DependencyProperty.Register("ToPlaneActive", typeof(bool), typeof(AxisSelector), new PropertyMetadata(false));

        public object Distance
        {
            get { return GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }
        public bool IsDirectionEnabled
        {
            // The bool cast cannot fail, because the property is registered as bool with a
            // non-null default.
            get { return (bool)GetValue(IsDirectionEnabledProperty); }
            set { SetValue(IsDirectionEnabledProperty, value); }
        }
        public bool IsAxisSelectionEnabled
        {
            get { return (bool)GetValue(IsAxisSelectionEnabledProperty); }
            set { SetValue(IsAxisSelectionEnabledProperty, value); }
        }
        public bool IsToPlaneEnabled
        {
            get { return (bool)GetValue(IsToPlaneEnabledProperty); }
            set { SetValue(IsToPlaneEnabledProperty, value); }
        }
        public bool ToPlaneActive
        {
            get { return (bool)GetValue(ToPlaneActiveProperty); }
            set { SetValue(ToPlaneActiveProperty, value); }
        }

        /// <summary>
        /// Creates the axis selector; of the properties above the XAML reads IsAxisSelectionEnabled
        /// and IsDirectionEnabled, the others are only stored here.
        /// </summary>
        public AxisSelector() {

            InitializeComponent();

        }
    }
}
