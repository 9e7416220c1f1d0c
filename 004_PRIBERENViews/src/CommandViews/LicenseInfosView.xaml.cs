/*
 * Loads its markup, asks for keyboard focus right after, and opens clicked hyperlinks through
 * Process.Start.
 */
using System;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Documents;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for LicenseInfosView.xaml
    /// </summary>
    public partial class LicenseInfosView : CommandView
    {
        public LicenseInfosView()
        {
            InitializeComponent();
            Focus();
        }

        /// <summary>
        /// Links with no NavigateUri or an empty text form are skipped; a started link marks the
        /// event handled so it stops routing.
        /// </summary>
        private void HyperlinkRequestNavigate(Object sender, RequestNavigateEventArgs e)
        {
            if (sender is Hyperlink link && link.NavigateUri != null)
            {
                String uri = link.NavigateUri.ToString();
                if (!String.IsNullOrEmpty(uri))
                {
                    Process.Start(uri);
                    e.Handled = true;
                }
            }
        }
    }
}
