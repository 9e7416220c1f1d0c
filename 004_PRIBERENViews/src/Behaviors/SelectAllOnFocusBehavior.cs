/*
 * Selects the whole text of a TextBox each time it gets focus, with the handler added on attach
 * and removed on detach.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interactivity;

namespace PRIBEREN.Views.Behaviors
{
    public class SelectAllOnFocusBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.GotFocus += AssociatedObjectGotFocus;
            }
        }

        private void AssociatedObjectGotFocus(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null)
            {
                // SelectAll is queued on the dispatcher rather than called here, so it runs after
                // the GotFocus handling has finished.
                Dispatcher.InvokeAsync(textbox.SelectAll);
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                base.OnDetaching();
                AssociatedObject.GotFocus -= AssociatedObjectGotFocus;
            }
        }
    }
}
