using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.Views.Extensions;

public static class WPFHelper
{
    /// <summary>
    /// Takes the keyboard focus from the element: its focus scope keeps no focused element and
    /// the keyboard focus is cleared, so LostFocus handlers and bindings on lost focus run.
    /// </summary>
    public static void UnfocusElement(FrameworkElement element)
    {
        if (element == null)
        {
            return;
        }

        DependencyObject scope = FocusManager.GetFocusScope(element);
        if (scope != null)
        {
            FocusManager.SetFocusedElement(scope, null);
        }

        Keyboard.ClearFocus();
    }
}
