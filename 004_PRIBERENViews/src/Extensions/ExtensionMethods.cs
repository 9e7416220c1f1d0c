/*
 * Shows WPF views as windows and adjusts native window styles. A UserControl gets a CommandVM as
 * its DataContext and is hosted in a BaseWindow. The view model ends the dialog through
 * CompleteAction, whose value becomes the ReturnCode that ShowWindow returns.
 */
using PRIBEREN.Views.Controls;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PRIBEREN.Views.Extensions;

public static class ExtensionMethods
{
    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hwnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

    /// <summary>
    /// Style index for GetWindowLong and SetWindowLong; the other constants are bits cleared from
    /// that style.
    /// </summary>
    private const int _GWLStyle = -16;
    private const int _WsSysMenu = 0x00080000;
    private const int _WsMaximizeBox = 0x10000;
    private const int _WsMinimizeBox = 0x20000;

    /// <summary>
    /// Wraps the view in a new BaseWindow for the native parent and shows it modally with the
    /// default options.
    /// </summary>
    public static int ShowWindow(this UserControl view, CommandVM dataContext, IntPtr parent, bool isHeightResizeable = true, bool isWidthResizeable = true)
    {
        var window = new BaseWindow(view, parent);
        return ShowWindow(view, window, dataContext, isHeightResizeable, isWidthResizeable);
    }

    public static int ShowWindow(this UserControl view, BaseWindow window, CommandVM dataContext, bool isHeightResizeable = true, bool isWidthResizeable = true, bool hideMinMaxCloseButtons = false, bool isModelLessDlg = false, SizeToContent sizeToContent = SizeToContent.Manual)
    {
        view.DataContext = dataContext;
        window.IsHeightResizeable = isHeightResizeable;
        window.IsWidthResizeable = isWidthResizeable;
        // CompleteAction's argument is unboxed as int, which sets the return code and closes the
        // window.
        dataContext.CompleteAction = o => window.SetReturnCodeAndClose((int)o);

        if (hideMinMaxCloseButtons)
        {
            window.HideMinMaxCloseButtons();
        }

        window.Closing += dataContext.ClosingHandler;
        window.BaseWindowSizeToContent = sizeToContent;
        
        // Show returns at once, so a modeless window yields its ReturnCode at that moment and
        // keeps ClosingHandler attached; ShowDialog blocks until the window closes, then detaches
        // it.
        if(isModelLessDlg)
        {
            window.Show();
        }
        else
        {
            window.ShowDialog();
            window.Closing -= dataContext.ClosingHandler;
        }

        return window.ReturnCode;
    }

    public static void ShowWindow(this Window window, IntPtr parent)
    {
        // Owner is null when parent is zero, when no HwndSource wraps the handle, or when its root
        // visual is not a Window.
        var wpfParent = parent == IntPtr.Zero ? null : HwndSource.FromHwnd(parent)?.RootVisual as Window;
        window.Owner = wpfParent;
        window.ShowDialog();
    }

    public static void HideMinimizeAndMaximizeButtons(this Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        var value = GetWindowLong(hwnd, _GWLStyle);

        // Disabling maximize- and minimize-button.
        _ = SetWindowLong(hwnd, _GWLStyle, value & ~_WsMaximizeBox & ~_WsMinimizeBox);
    }

    public static void HideMinMaxCloseButtons(this Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        var value = GetWindowLong(hwnd, _GWLStyle);

        // Disabling close button
        _ = SetWindowLong(hwnd, _GWLStyle, value & ~_WsSysMenu);
    }

    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        // Runs eagerly, calling action on each item in enumeration order.
        foreach (var item in enumerable)
            action(item);
    }
}
