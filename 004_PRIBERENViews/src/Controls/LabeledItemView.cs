/*
 * Defines a user control that pairs a label text with an optional unit text. Both are dependency
 * properties so they can be bound. IsUnitVisible tells whether a unit has been given, by comparing
 * Unit with an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Interaction logic for LabeledItemView.xaml
    /// </summary>
    public partial class LabeledItemView : UserControl
    {
        /// <summary>
        /// Defaults to the text "Unnamed Label" when no label is set.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label",
                                                                                                                              typeof(string),
                                                                                                                              typeof(LabeledItemView),
                                                                                                                              new FrameworkPropertyMetadata("Unnamed Label"));

        /// <summary>
        /// Defaults to an empty string, which makes IsUnitVisible false until a unit is assigned.
        /// </summary>
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit",
                                                                                                                            typeof(string),
                                                                                                                            typeof(LabeledItemView),
                                                                                                                            new FrameworkPropertyMetadata(""));

        public LabeledItemView()
        {
            this.InitializeComponent();
        }

        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }

            set
            {
                SetValue(LabelProperty, value);
            }
        }

        public string Unit
        {
            get
            {
                return (string)GetValue(UnitProperty);
            }

            set
            {
                SetValue(UnitProperty, value);
            }
        }
        /// <summary>
        /// Computed from Unit on every read, with no change notification of its own. Only an
        /// exactly empty string gives false, so a null Unit reports true.
        /// </summary>
        public bool IsUnitVisible
        {
            get
            {
                return Unit != "";
            }
        }
    }
}
