using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Windows.Interactivity;

// this behavior is for textBoxes that are part of combined list textBox Controls
// to skip to the next textBox when the Enter key is pressed
namespace PRIBEREN.Views.Behaviors
{
    /// <summary>
    /// On Enter, focus moves to the next element and the key is marked handled, so the TextBox
    /// never processes it.
    /// </summary>
    public class LooseFocusOnEnterBehavior : Behavior<UIElement>
    {

        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                // KeyDown bubbles, so a child that already handled Enter does not reach this
                // handler.
                AssociatedObject.KeyDown += AssociatedObjectKeyDown;
            }
        }

        private void AssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            // for all textBoxes in a combinedList, pressing 
            // Enter key with Binding AcceptsReturn={False} 
            // will halt any updating of values in the viewModel
            // quickfix: override this:
            if (!(sender is UIElement) || e == null)
            {
                return;
            }

            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                var element = e.OriginalSource as UIElement;
                if (element != null)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    // The key is marked handled only when focus was moved; otherwise Enter passes
                    // on.
                    e.Handled = true;
                }
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                base.OnDetaching();
                AssociatedObject.KeyDown -= AssociatedObjectKeyDown;
            }
        }
    }
}
