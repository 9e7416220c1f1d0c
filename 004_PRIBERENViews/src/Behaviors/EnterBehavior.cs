using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace PRIBEREN.Views.Behaviors
{
    /// <summary>
    /// Attached Command runs when Return is pressed inside the element, unless the key's source has
    /// a validation error.
    /// </summary>
    public class EnterBehavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command",
                typeof(ICommand), typeof(EnterBehavior), new PropertyMetadata(OnCommandChanged));

        public static ICommand GetCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(UIElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter",
                typeof(object), typeof(EnterBehavior), new PropertyMetadata(null));

        public static object GetCommandParameter(UIElement element)
        {
            return element.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(UIElement element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }
        
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only UIElements raise PreviewKeyDown; other targets get no handler.
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            // this will not stop the singleLine dialogWindow from closing
            // it will prevent to go on a new line first, then close the window again
            element.PreviewKeyDown += (sender, args) =>
            {
                // An input holding a validation error blocks the command, so an invalid value is
                // never submitted by Enter.
                if (args.Key == Key.Return && (Validation.GetHasError((args.OriginalSource as DependencyObject)) == false))
                {
                    // The command is read when the key is pressed, so a later change to Command
                    // takes effect here.
                    ICommand command = GetCommand(element);
                    // A null command is skipped. The key is not marked handled, so the element
                    // still receives it.
                    command?.Execute(GetCommandParameter(element));
                }
            };
        }
    }
}
