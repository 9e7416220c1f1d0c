/*
 * Selects all of a TextBox's text when it gets keyboard focus while the Tab key is held down, so
 * tabbing into the field highlights its contents. Focus that arrives by mouse or other keys leaves
 * the caret where it lands. OnAttached subscribes to GotKeyboardFocus, and OnDetaching removes the
 * same handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace PRIBEREN.Views.Behaviors
{
    public class SelectAllOnTabBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.GotKeyboardFocus += AssociatedObjectGotKeyboardFocus;
            }
        }

        private void AssociatedObjectGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // The Tab check reads the key state at the moment focus arrives, not the key that
            // caused the focus move.
            if (textBox != null && e != null && e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                textBox.SelectAll();
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                base.OnDetaching();
                AssociatedObject.GotKeyboardFocus -= AssociatedObjectGotKeyboardFocus;
            }
        }
    }
}
