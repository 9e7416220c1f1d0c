/*
 * Hosts a UserControl in an owned dialog window that has no minimize or maximize buttons, and
 * remembers each dialog's size, minimum size and position from one showing to the next. The memory
 * is kept in static dictionaries shared by every BaseWindow instance. Entries are keyed by the
 * pair of the content's type and its DataContext's type. OnClosing writes the current values.
 * SetWindowLocation, baseWindow_Loaded and Window_ContentRendered read them back on the next
 * showing. The native window handle is created in the constructor so that the style can be changed
 * and the handle can be handed to a CommandVM data context before the window is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using PRIBEREN.ViewModels.Core;
using System.Runtime.InteropServices;
using WF = System.Windows.Forms;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Interaction logic for BaseWindow.xaml
    /// </summary>
    public partial class BaseWindow : Window
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read or write the window's style
        /// bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000; // maximize button
        private const int WS_MINIMIZEBOX = 0x20000; // minimize button

        private UserControl _WindowContent = null;
        /// <summary>
        /// Saved sizes hold width in Item1 and height in Item2. They persist for the lifetime of
        /// the process and are not tied to any one window instance.
        /// </summary>
        public static readonly Dictionary<Tuple<Type, Type>, Tuple<double, double>> _DictSizes = new Dictionary<Tuple<Type, Type>, Tuple<double, double>>();
        public static readonly Dictionary<Tuple<Type, Type>, Tuple<double, double>> _DictMinSizes = new Dictionary<Tuple<Type, Type>, Tuple<double, double>>();
        /// <summary>
        /// Location is stored as (Top, Left), so Item1 is the vertical coordinate and Item2 the
        /// horizontal one, the reverse of a Point's (X, Y).
        /// </summary>
        public static readonly Dictionary<Tuple<Type, Type>, Tuple<double, double>> _DictLocation = new Dictionary<Tuple<Type, Type>, Tuple<double, double>>();
        /// <summary>
        /// Set once a saved size has been applied, so later DataContext changes do not resize or
        /// move the window again.
        /// </summary>
        private bool _IsLocationInitialized = false;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public BaseWindow(UserControl content, IntPtr owner, ResourceDictionary resourceDictionary = null)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            wndHelper.Owner = owner;
            // EnsureHandle creates the native window before the window is shown, so WindowHandle
            // is non-zero from here on and the style change below has a window to act on.
            wndHelper.EnsureHandle();
            WindowHandle = wndHelper.Handle;
            HideMinimizeMaximizeButtons(WindowHandle);
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = BaseWindowSizeToContent;
            // The WindowContent setter may restore the saved placement immediately when the
            // content already has a DataContext. Otherwise restoring waits for
            // Content_DataContextChanged.
            WindowContent = content;

            if (WindowContent?.DataContext is CommandVM commandVM)
            {
                commandVM.WindowHandle = WindowHandle;
            }

            IsHeightResizeable = true;
            IsWidthResizeable = true;
            ReturnCode = 0;
            ShowInTaskbar = false;
            
            // The window is its own DataContext, so its markup binds to properties such as
            // IsHeightResizeable and ReturnCode on this instance.
            DataContext = this;
            InitializeComponent();

            if (resourceDictionary != null)
            {
                Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }
	    
        public IntPtr WindowHandle { get; } = IntPtr.Zero;

        public SizeToContent BaseWindowSizeToContent { get; set; } = SizeToContent.WidthAndHeight;

        private static void HideMinimizeMaximizeButtons(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                // Remove the minimize and maximize buttons from the window style
                int extendedStyle = GetWindowLong(handle, GWL_STYLE);
                // ANDing with the complement of each flag clears just those two bits and leaves
                // every other style bit unchanged.
                SetWindowLong(handle, GWL_STYLE, (extendedStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
            }
        }


        /// <summary>
        /// Moves the handle from the old CommandVM to the new one, so only the view model currently
        /// shown holds this window's handle.
        /// </summary>
        private void Content_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is CommandVM oldValue)
            {
                oldValue.WindowHandle = IntPtr.Zero;
            }

            if (e.NewValue is CommandVM newValue)
            {
                newValue.WindowHandle = WindowHandle;
            }

            // A non-null DataContext makes a dictionary key possible, so the saved placement can
            // now be looked up.
            if (e.NewValue != null)
            {
                SetWindowLocation();
            }
        }

        /// <summary>
        /// Once closing has begun, further calls are ignored, so the first return code to arrive is
        /// the one kept.
        /// </summary>
        public void SetReturnCodeAndClose(int returnCode)
        {
            if (IsClosing == false)
            {
                ReturnCode = returnCode;
                Close();
            }
        }

        /// <summary>
        /// The minimum size comes from an earlier closing of the same key when there is one;
        /// otherwise the desired size measured on first render becomes the minimum. The max limits
        /// are then adjusted through RefreshWindowSettings.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            FrameworkElement content = sender as FrameworkElement;

            SizeToContent = BaseWindowSizeToContent;
            Tuple<Type, Type> typeTuple = CreateDictionaryKey();
            if (typeTuple != null && _DictMinSizes.ContainsKey(typeTuple))
            {
                content.MinWidth = _DictMinSizes[typeTuple].Item1;
                content.MinHeight = _DictMinSizes[typeTuple].Item2;
            }
            else
            {
                content.MinWidth = content.DesiredSize.Width;
                content.MinHeight = content.DesiredSize.Height;
            }

            RefreshWindowSettings();
        }

        /// <summary>
        /// A dimension that is not resizable is pinned by setting its maximum equal to its minimum,
        /// so the window can neither grow nor shrink in that direction.
        /// </summary>
        private void RefreshWindowSettings()
        {
            if (IsWidthResizeable == true)
            {
                MaxWidth = double.PositiveInfinity;
            }
            else
            {
                MaxWidth = MinWidth;
            }
            if (IsHeightResizeable == true)
            {
                MaxHeight = double.PositiveInfinity;
            }
            else
            {
                MaxHeight = MinHeight;
            }
        }

        public UserControl WindowContent
        {
            get
            {
                return _WindowContent;
            }
            // The handler is detached from the old content before it is replaced, so DataContext
            // changes on content that is no longer shown do not touch this window. Assigning null
            // only detaches.
            set
            {
                if (_WindowContent != null)
                {
                    WindowContent.DataContextChanged -= Content_DataContextChanged;
                }
                _WindowContent = value;
                if (_WindowContent != null)
                {
                    SetWindowLocation();
                    WindowContent.DataContextChanged += Content_DataContextChanged;
                }
            }
        }

        /// <summary>
        /// Nothing is restored unless both a size and a location were saved for the current key.
        /// The restore happens at most once per window.
        /// </summary>
        private void SetWindowLocation()
        {
            if (_IsLocationInitialized)
            {
                return;
            }
            var tuple = CreateDictionaryKey();
            if (tuple == null)
            {
                return;
            }
            if (_DictSizes.ContainsKey(tuple) && _DictLocation.ContainsKey(tuple))
            {
                SizeToContent = BaseWindowSizeToContent;
                // Both the top-left and the bottom-right corners must lie on a screen. Example:
                // with a saved location of (Top 100, Left 50) and a size of (800, 600), the points
                // tested are (50, 100) and (850, 700).
                if (IsVisibleArea(new Point(_DictLocation[tuple].Item2, _DictLocation[tuple].Item1)) && 
                   IsVisibleArea(new Point(_DictLocation[tuple].Item2 + _DictSizes[tuple].Item1, _DictLocation[tuple].Item1 + _DictSizes[tuple].Item2)))
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Top = _DictLocation[tuple].Item1;
                    Left = _DictLocation[tuple].Item2;
                }
                // The saved size is applied even when the location test fails. In that case the
                // window keeps its CenterOwner startup placement.
                Width = _DictSizes[tuple].Item1;
                Height = _DictSizes[tuple].Item2;
                _IsLocationInitialized = true;
            }
        }

        /// <summary>
        /// The comparisons are strict, so a point exactly on a screen edge counts as not visible.
        /// The point is converted from WPF units to device pixels before it is compared with the
        /// screen bounds.
        /// </summary>
        private bool IsVisibleArea(Point point)
        {
            HwndSource source = HwndSource.FromHwnd(WindowHandle);
            if (source?.CompositionTarget != null)
            {
                point = source.CompositionTarget.TransformToDevice.Transform(point);
            }
            // A point counts as visible if it lies inside any one of the screens.
            foreach (var Screen in WF.Screen.AllScreens)
            {
                if (point.X < Screen.Bounds.Right && point.X > Screen.Bounds.Left)
                {
                    if (point.Y > Screen.Bounds.Top && point.Y < Screen.Bounds.Bottom)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when there is no content or the content has no DataContext. The same view
        /// shown with two different view model types is therefore remembered under two separate
        /// keys.
        /// </summary>
        private Tuple<Type, Type> CreateDictionaryKey()
        {
            Type windowContentType = WindowContent?.GetType();
            Type dataContextType = WindowContent?.DataContext?.GetType();
            if (windowContentType == null || dataContextType == null)
            {
                return null;
            }
            return Tuple.Create(windowContentType, dataContextType);
        }

        public bool IsHeightResizeable { get; set; }

        public bool IsWidthResizeable { get; set; }

        public int ReturnCode { get; set; }

        private bool IsClosing { get; set; }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Re-entrant calls return at once while a close is already being processed.
            if (IsClosing)
            {
                return;
            }
            IsClosing = true;
            base.OnClosing(e);
            Keyboard.ClearFocus();
            // If a Closing handler cancelled the close, IsClosing is reset to false so that a
            // later SetReturnCodeAndClose or Close can still proceed. Values are saved only for a
            // close that goes ahead.
            IsClosing = !e.Cancel;
            if (IsClosing)
            {
                Tuple<Type, Type> dictKey = CreateDictionaryKey();
                if (dictKey != null)
                {
                    _DictSizes[dictKey] = Tuple.Create(ActualWidth, ActualHeight);
                    _DictLocation[dictKey] = Tuple.Create(Top, Left);

                    // The minimum size is stored only when both minimum dimensions are non-zero,
                    // so a zero minimum never overwrites an earlier saved one.
                    if (MinHeight != 0 && MinWidth != 0)
                    {
                        _DictMinSizes[dictKey] = Tuple.Create(MinWidth, MinHeight);
                    }
                }
            }
        }


        /// <summary>
        /// Clearing WindowContent detaches the DataContextChanged handler. The bindings on the
        /// window, on contentPresenter and on every input binding are then cleared before the input
        /// bindings are removed.
        /// </summary>
        private void baseWindow_Closed(object sender, EventArgs e)
        {
            WindowContent = null;
            BindingOperations.ClearAllBindings(this);
            BindingOperations.ClearAllBindings(contentPresenter);
            for (int i = 0; i < InputBindings.Count; i++)
            {
                BindingOperations.ClearAllBindings(InputBindings[i]);
            }

            InputBindings.Clear();

        }

        /// <summary>
        /// With no key or no saved size, the window takes its measured desired size. Otherwise the
        /// width and height saved at the last close of the same key are applied.
        /// </summary>
        private void baseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Tuple<Type, Type> typeTuple = CreateDictionaryKey();
            Window content = (sender as Window);
            content.SizeToContent = BaseWindowSizeToContent;
            if (typeTuple == null || _DictSizes.ContainsKey(typeTuple) == false)
            {
                Width = content.DesiredSize.Width;
                Height = content.DesiredSize.Height;
            }
            else
            {
                if (_DictSizes.ContainsKey(typeTuple))
                {
                    Width = _DictSizes[typeTuple].Item1;
                    Height = _DictSizes[typeTuple].Item2;
                }
            }
        }
    }

}
