/*
 * Defines the Footer user control and its single bindable option, UsePlusButton, which any markup
 * can bind to or set; the rest of its behaviour comes from its initialized component.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Interaction logic for Footer.xaml
    /// </summary>
    public partial class Footer : UserControl
    {
        /// <summary>
        /// Defaults to true, so a Footer on which the property is never set reports that the plus
        /// button is in use.
        /// </summary>
        public static readonly DependencyProperty UsePlusButtonProperty = DependencyProperty.Register("UsePlusButton",
                                                                                                                                                  typeof(bool),
                                                                                                                                                  typeof(Footer),
                                                                                                                                                  new PropertyMetadata(true));

        public Footer()
        {
            this.InitializeComponent();
        }

        public bool UsePlusButton
        {
            get
            {
                return (bool)GetValue(UsePlusButtonProperty);
            }

            set
            {
                SetValue(UsePlusButtonProperty, value);
            }
        }
    }
}
