/*
 * Moves keyboard focus to the previous or next element when Up or Down is pressed, and resets the
 * caret of a TextBox it is attached to. The handler sits on PreviewKeyDown, so it sees the arrow
 * keys on their way down, before the focused element handles them.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Windows.Interactivity;

namespace PRIBEREN.Views.Behaviors
{
    public class MoveFocusOnUpAndDownBehavior : Behavior<UIElement>
    {

        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.PreviewKeyDown += AssociatedObjectKeyDown;
            }
        }

        private void AssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is UIElement) || e == null)
            {
                return;
            }
            if (e.Key == Key.Up)
            {
                var element = e.OriginalSource as UIElement;
                // Focus moves from the element that raised the key, which may be a child of the
                // attached element; e.Handled stays false, so the key continues its route.
                element?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));

                TextBox tbsender = sender as TextBox;
                if (tbsender != null)
                {
                    // sender is the attached element, so a TextBox that focus leaves behind keeps
                    // its caret at position 0.
                    tbsender.CaretIndex = 0;
                    return;
                }
            }
            else 
            if (e.Key == Key.Down)
            {
                var element = e.OriginalSource as UIElement;
                element?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                TextBox tbsender = sender as TextBox;
                if (tbsender != null)
                {
                    tbsender.CaretIndex = 0;
                }
            }
        }        

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                base.OnDetaching();
                AssociatedObject.PreviewKeyDown -= AssociatedObjectKeyDown;
            }
        }
    }
}
