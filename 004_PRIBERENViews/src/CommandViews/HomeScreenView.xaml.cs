/*
 * Code-behind for a view that exposes two dependency properties, one for whether documents are
 * available and one for how they are shown. It also turns user actions into effects.
 * Double-clicking a list item or grid row runs the document's open command, and clicking a
 * hyperlink starts its target through Process.Start. Two handlers switch the display between the
 * large and detailed modes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;

using PRIBEREN.ViewModels.CommandVMs;
using System.Diagnostics;
using System.Windows.Navigation;


namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for HomeScreenView.xaml
    /// </summary>
    public partial class HomeScreenView : CommandView
    {
        /// <summary>
        /// Defaults to false until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty AreDocumentsAvailableProperty =
            DependencyProperty.Register(nameof(AreDocumentsAvailable), typeof(Boolean), typeof(HomeScreenView),
                new PropertyMetadata(false));

        /// <summary>
        /// Starts in the Large display mode.
        /// </summary>
        public static readonly DependencyProperty DocumentViewProperty =
            DependencyProperty.Register(nameof(DocumentView), typeof(DocumentViewType), typeof(HomeScreenView),
                new PropertyMetadata(DocumentViewType.Large));

        public HomeScreenView()
        {
            InitializeComponent();
        }

        public Boolean AreDocumentsAvailable
        {
            get => (Boolean)GetValue(AreDocumentsAvailableProperty);
            set => SetValue(AreDocumentsAvailableProperty, value);
        }

        public DocumentViewType DocumentView
        {
            get => (DocumentViewType)GetValue(DocumentViewProperty);
            set => SetValue(DocumentViewProperty, value);
        }

        /// <summary>
        /// A link with no NavigateUri, or whose text form is empty, is ignored and the event keeps
        /// routing; otherwise the event is marked handled once the link is started.
        /// </summary>
        private void HyperlinkRequestNavigate(Object sender, RequestNavigateEventArgs e)
        {
            if (sender is Hyperlink link && link.NavigateUri != null)
            {
                var uri = link.NavigateUri.ToString();
                if (!String.IsNullOrEmpty(uri))
                {
                    Process.Start(uri);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// One handler serves both list items and grid rows; each branch checks its own container
        /// type and its bound Document, and any other sender is ignored.
        /// </summary>
        private void ListBoxItemMouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            //File Flag
            if (sender is ListBoxItem itemControl && itemControl.Content is HomeScreenVM.Document document)
            {
                OpenDocument(document);
                e.Handled = true;
                return;
            }

            //Folder Flag
            if (sender is DataGridRow gridRow && gridRow.Item is HomeScreenVM.Document grDocument)
            {
                OpenDocument(grDocument);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs the document's command with no parameter, and only when the command exists and
        /// CanExecute agrees, so a disabled command is skipped silently.
        /// </summary>
        private static void OpenDocument(HomeScreenVM.Document document)
        {
            if (document == null)
            {
                return;
            }

            if (document.OpenDocumentCmd != null && document.OpenDocumentCmd.CanExecute(null))
            {
                document.OpenDocumentCmd.Execute(null);
            }
        }

        private void OnLargeItemView(Object sender, RoutedEventArgs e)
        {
            DocumentView = DocumentViewType.Large;
            // When a binding expression is attached, this pushes the bound source's value to the
            // property again; the null check skips the refresh otherwise.
            GetBindingExpression(DocumentViewProperty)?.UpdateTarget();
        }

        private void OnDetailedItemView(Object sender, RoutedEventArgs e)
        {
            DocumentView = DocumentViewType.Detailed;
            GetBindingExpression(DocumentViewProperty)?.UpdateTarget();
        }
    }
}
