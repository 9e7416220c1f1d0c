/*
 * Pans and zooms a canvas by driving a scale followed by a translation, which the constructor
 * installs as the canvas's render transform. Setting Enabled hooks wheel and mouse-down handlers
 * on a separate input element. Ctrl plus the wheel zooms by a fixed step and shifts the
 * translation so the point under the cursor stays put. A middle-button drag moves the view, with
 * mouse capture and move/up handlers attached only while the drag lasts. Focus, Move and Zoom let
 * callers reset or change the view directly, and disposal unhooks the input handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PRIBEREN.NetMath;

namespace PRIBEREN.Views.Controls.GeometryPreviewBox
{
  /// <summary>
  /// Zoom in / out a UIElement (UIElement.RenderTransform.[Translate-Scale]Transform)
  /// </summary>
  public class CameraController2D : IDisposable
  {
    /// <summary>
    /// Element receiving the mouse input
    /// </summary>
    System.Windows.UIElement _MouseControl = null;

    /// <summary>
    /// View container element
    /// </summary>
    System.Windows.Controls.Canvas _View2d = null;

    /// <summary>
    /// From where the the translate motion started
    /// </summary>
    Point _InitialMousePosition;

    /// <summary>
    /// From where the view effect started
    /// </summary>
    Point _InitialViewPosition;

    /// <summary>
    /// Tracks whether the wheel and mouse-down handlers are attached, so Enable and Disable never
    /// add or remove them twice.
    /// </summary>
    bool _Enabled = false;

    private TranslateTransform _Tranlation = new TranslateTransform();
    private ScaleTransform _Scaling = new ScaleTransform();

    /// <summary>
    /// Zoom step per wheel event: four steps in the same direction double or halve the scale.
    /// </summary>
    private double _ScaleFactor = Math.Pow(2.0, 0.25);

    public CameraController2D(System.Windows.Controls.Canvas viewport, UIElement mouseControl)
    {
      _View2d = viewport;
      _MouseControl = mouseControl;

      // Scale comes first and translation second, so translation values are in the parent's units
      // and are not multiplied by the zoom.
      TransformGroup AllTransforms = new TransformGroup();
      AllTransforms.Children.Add(_Scaling);
      AllTransforms.Children.Add(_Tranlation);
      _View2d.RenderTransform = AllTransforms;
    }

    protected virtual void Dispose(bool disposing)
    {
      // Only unhooks the input handlers; the transforms stay on the canvas.
      Disable();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~CameraController2D()
    {
      Dispose(false);
    }

    public void View2d_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Shifts the translation so the content point under currentMousePosition stays there after a
    /// zoom step in the direction of delta's sign. With translation 0, point (100, 0) and zoom in,
    /// the vector X is 100, d1 is about 118.9, and translation X becomes about -18.9. Only the sign
    /// of delta matters, and zero counts as zoom out.
    /// </summary>
    public void setTranslation(Point currentMousePosition, double delta)
    {
      double d1 = 0;
      double d2 = 0;

      var vectorToApply = currentMousePosition - new Point(_Tranlation.X, _Tranlation.Y);

      if (delta > 0)
      {
        d1 = vectorToApply.X * _ScaleFactor;
        d2 = vectorToApply.Y * _ScaleFactor;
      }
      else
      {
        d1 = vectorToApply.X / _ScaleFactor;
        d2 = vectorToApply.Y / _ScaleFactor;
      }

      _Tranlation.X += vectorToApply.X - d1;
      _Tranlation.Y += vectorToApply.Y - d2;

    }


    /// <summary>
    /// Zoom effect
    /// </summary>
    public void WheelControl_ViewZoom(object sender, MouseWheelEventArgs e)
    {
      // Unless Ctrl alone is held, the wheel event passes on unhandled.
      if (Keyboard.Modifiers != ModifierKeys.Control)
      {
        return;
      }
      // Marked handled so elements further along the route do not also act on this wheel event.
      e.Handled = true;
      Point pt = e.GetPosition(_MouseControl);

      if (e.Delta > 0)
      {
        _Scaling.ScaleX *= _ScaleFactor;
        _Scaling.ScaleY *= _ScaleFactor;
      }
      else
      {
        _Scaling.ScaleX /= _ScaleFactor;
        _Scaling.ScaleY /= _ScaleFactor;
      }
      // Must follow the scale change, because it compensates the translation for the step just
      // applied.
      this.setTranslation(pt, e.Delta);
    }

    /// <summary>
    /// Translation
    /// </summary>
    private void MouseControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Detaching first keeps repeated mouse-downs from stacking move handlers. Delegates to the
      // same method on this instance compare equal, so the new instance removes the earlier one.
      _MouseControl.MouseMove -= new MouseEventHandler(MouseControl_ViewTranslation);

      // A middle double-click resets the view instead of starting a drag.
      if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Middle)
      {
        Focus();
        e.Handled = true;
      }
      else if (e.ClickCount == 1 && e.ChangedButton == MouseButton.Middle)
      {
        // Capture keeps move and up events arriving while the pointer is outside the element.
        _MouseControl.CaptureMouse();
        _MouseControl.MouseMove += new MouseEventHandler(MouseControl_ViewTranslation);
        _MouseControl.MouseUp += new MouseButtonEventHandler(MouseControl_StopViewTranslation);

        _InitialMousePosition = e.GetPosition(_MouseControl);
        _InitialViewPosition.X = _Tranlation.X;
        _InitialViewPosition.Y = _Tranlation.Y;
      }
    }

    /// <summary>
    /// Sets the translation from the start point plus the total mouse travel, not by adding
    /// per-move deltas, so no rounding accumulates.
    /// </summary>
    private void MouseControl_ViewTranslation(object sender, MouseEventArgs e)
    {
      Vector mouseTranslation = Point.Subtract(e.GetPosition(_MouseControl), _InitialMousePosition);

      _Tranlation.X = _InitialViewPosition.X + mouseTranslation.X;
      _Tranlation.Y = _InitialViewPosition.Y + mouseTranslation.Y;
    }

    /// <summary>
    /// Runs on any mouse-up while attached, ending the drag and detaching itself.
    /// </summary>
    private void MouseControl_StopViewTranslation(object sender, MouseEventArgs e)
    {
      _MouseControl.ReleaseMouseCapture();
      _MouseControl.MouseMove -= new MouseEventHandler(MouseControl_ViewTranslation);
      _MouseControl.MouseUp -= new MouseButtonEventHandler(MouseControl_StopViewTranslation);
    }

    /// <summary>
    /// Move View2d to position (0; 0) and reset the zoom
    /// </summary>
    public void Focus()
    {
      _Tranlation.X = 0;
      _Tranlation.Y = 0;
      _Scaling.ScaleX = 1;
      _Scaling.ScaleY = 1;
      _Scaling.CenterX = 0;
      _Scaling.CenterY = 0;
    }

    /// <summary>
    /// Move scene by offset
    /// </summary>
    public void Move(Vector2D offset)
    {
      _Tranlation.X += offset.X;
      _Tranlation.Y += offset.Y;
    }

    /// <summary>
    /// Zoom scene by factor
    /// </summary>
    public void Zoom(double factor)
    {
      // Scales about the canvas origin without adjusting the translation, unlike the wheel zoom.
      _Scaling.ScaleX *= factor;
      _Scaling.ScaleY *= factor;
    }

    /// <summary>
    /// Mouse translation and zoom control
    /// </summary>
    public bool Enabled
    {
      get
      {
        return _Enabled;
      }
      set
      {
        // Only a change of state acts; setting the current value does nothing.
        if (value == true && _Enabled == false)
        {
          Enable();
        }
        else if (value == false && _Enabled == true)
        {
          Disable();
        }
      }
    }

    /// <summary>
    /// Activate mouse control (zoom and translate)
    /// </summary>
    private void Enable()
    {
      if (!_Enabled)
      {
        _MouseControl.PreviewMouseWheel += new MouseWheelEventHandler(WheelControl_ViewZoom);
        _MouseControl.MouseDown += new MouseButtonEventHandler(MouseControl_MouseDown);
        _View2d.SizeChanged += new SizeChangedEventHandler(View2d_SizeChanged);
        _Enabled = true;
      }
    }

    /// <summary>
    /// Deactivate mouse control 
    /// </summary>
    private void Disable()
    {
      if (_Enabled)
      {
        _MouseControl.PreviewMouseWheel -= new MouseWheelEventHandler(WheelControl_ViewZoom);
        _MouseControl.MouseDown -= new MouseButtonEventHandler(MouseControl_MouseDown);
        _View2d.SizeChanged -= new SizeChangedEventHandler(View2d_SizeChanged);
        _Enabled = false;
      }
    }

  }
}
