/*
 * Turns mouse input on a 3D viewport into moves of an orthographic camera around a fixed bounding
 * box. The constructor derives the box's enclosing sphere, installs the camera and hooks
 * mouse-down, wheel and resize. A press picks one drag mode, snapshots the camera frame and cursor
 * position, and attaches a MouseMove handler plus a matching MouseUp handler that releases capture
 * and detaches both. Each move rebuilds the camera from that snapshot and the total cursor offset,
 * so drags never accumulate rounding. Preset views set look and up directions and then call Focus
 * to refit width and position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace PRIBEREN.Views.Controls.GeometryPreviewBox
{
    public class CameraController3D : IDisposable
    {
#region Private Member
        private OrthographicCamera _Camera;
        private UIElement _MouseControl;
        private Viewport3D _View3d;
        /// <summary>
        /// Half the length of the box diagonal; a 2×4×4 box has the half-size vector (1, 2, 2),
        /// giving 3.
        /// </summary>
        private double _BoundingSphereRadius;
        /// <summary>
        /// Centre of the box, used as the pivot for every orbit and as the point Focus aims at.
        /// </summary>
        private Point3D _BoundingSpherePosition;
        /// <summary>
        /// Kept for Focus, which fits the camera width from its X, Y and Z sizes.
        /// </summary>
        private Rect3D _Bounds;
#endregion

        /// <summary>
        /// Degrees of rotation per pixel of cursor travel: a 100-pixel drag turns the view by 30
        /// degrees.
        /// </summary>
        public const double MouseRotationRatio = 0.3;

        /// <summary>
        /// Cursor position at the press that started the current drag, in _MouseControl
        /// coordinates; move handlers subtract it from the live position.
        /// </summary>
        private Point _InitialMousePosition;
        /// <summary>
        /// Camera frame captured at that press; move handlers transform this snapshot rather than
        /// the live camera, so each result depends only on the total offset since the press.
        /// </summary>
        private CameraSystem _InitialCameraSystem;

        /// <summary>
        /// Camera frame: position plus right, up and viewing axes, as built by GetCameraSystem.
        /// </summary>
        private struct CameraSystem
        {
            public Point3D origin;
            public Vector3D xAxis;
            public Vector3D yAxis;
            public Vector3D zAxis;
        }

        /// <summary>
        /// Raised on every cursor move of the three rotation drags; panning, zooming, resizing and
        /// preset views do not raise it.
        /// </summary>
        public event EventHandler ViewDirectionChanged;

        public CameraController3D(Viewport3D viewport, UIElement mouseControl, Rect3D bounds)
        {
            _Bounds = bounds;
            // Half-size vector, reaching from the box corner at Location to the box centre.
            var V = new Vector3D(bounds.Size.X / 2, bounds.Size.Y / 2, bounds.Size.Z / 2);
            _BoundingSphereRadius = V.Length;
            _BoundingSpherePosition = Point3D.Add(bounds.Location, V);

            // A zero near plane keeps geometry close to the camera from being clipped; Focus also
            // places the camera two radii back so the whole sphere lies in front of it.
            _Camera = new OrthographicCamera { NearPlaneDistance = 0 };

            viewport.Camera = _Camera;

            _View3d = viewport;

            _MouseControl = mouseControl;
            // Only MouseDown stays attached permanently; move and release handlers are added per
            // drag.
            _MouseControl.MouseDown += MouseControl_MouseDown;

            _MouseControl.PreviewMouseWheel += WheelControl_ViewZoom;

            _View3d.SizeChanged += Viewport_SizeChanged;
        }

        /// <summary>
        /// Detaches the three permanently attached handlers so the controls stop calling into this
        /// instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _MouseControl.PreviewMouseWheel -= WheelControl_ViewZoom;
            _MouseControl.MouseDown -= MouseControl_MouseDown;

            _View3d.SizeChanged -= Viewport_SizeChanged;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CameraController3D()
        {
            Dispose(false);
        }
        /// <summary>
        /// Each axis view only sets look and up directions; Focus must follow because the old
        /// position and width would not frame the box from the new side.
        /// </summary>
        public void Topview()
        {
            _Camera.LookDirection = new Vector3D(0, -1, 0);
            _Camera.UpDirection = new Vector3D(-1, 0, 0);
            Focus();
        }
        public void Bottomview()
        {
            _Camera.LookDirection = new Vector3D(0, 1, 0);
            _Camera.UpDirection = new Vector3D(1, 0, 0);
            Focus();
        }
        public void Leftview()
        {
            _Camera.LookDirection = new Vector3D(0, 0, -1);
            _Camera.UpDirection = new Vector3D(0, 1, 0);
            Focus();
        }

        public void Rightview()
        {
            _Camera.LookDirection = new Vector3D(0, 0, 1);
            _Camera.UpDirection = new Vector3D(0, 1, 0);
            Focus();
        }

        public void FrontView()
        {
            _Camera.LookDirection = new Vector3D(-1, 0, 0);
            _Camera.UpDirection = new Vector3D(0, 1, 0);
            Focus();
        }

        public void RearView()
        {
            _Camera.LookDirection = new Vector3D(1, 0, 0);
            _Camera.UpDirection = new Vector3D(0, 1, 0);
            Focus();
        }

        public void SoutWestView()
        {
            // Corner views look along a normalized body diagonal of the box, with up tilted
            // towards +Y.
            var vec = new Vector3D(-1, -1, -1);
            vec.Normalize();
            _Camera.LookDirection = vec;

            var up = new Vector3D(-1, 1, -1);
            up.Normalize();
            _Camera.UpDirection = up;

            Focus();
        }

        public void NorthWestView()
        {
            var vec = new Vector3D(1, -1, -1);
            vec.Normalize();
            _Camera.LookDirection = vec;

            var up = new Vector3D(1, 1, -1);
            up.Normalize();
            _Camera.UpDirection = up;

            Focus();
        }
        public void SouthEastView()
        {
            var vec = new Vector3D(-1, -1, 1);
            vec.Normalize();
            _Camera.LookDirection = vec;

            var up = new Vector3D(-1, 1, 1);
            up.Normalize();
            _Camera.UpDirection = up;

            Focus();
        }
        public void NorthEastView()
        {
            var vec = new Vector3D(1, -1, 1);
            vec.Normalize();
            _Camera.LookDirection = vec;

            var up = new Vector3D(1, 1, 1);
            up.Normalize();
            _Camera.UpDirection = up;

            Focus();
        }

        /// <summary>
        /// Scales camera width by the change in viewport width so the model keeps its on-screen
        /// size: 400 to 600 pixels turns width 20 into 30. The first layout, with previous width 0,
        /// is skipped to avoid dividing by zero.
        /// </summary>
        private void Viewport_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var PrevSize = e.PreviousSize;
            var NewSize = e.NewSize;

            if (PrevSize.Width <= 0 || NewSize.Width <= 0)
                return;

            var Ratio = NewSize.Width / PrevSize.Width;

            _Camera.Width *= Ratio;
        }

        private void MouseControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Detaching every move handler first ensures a new press never leaves an earlier drag
            // mode running alongside the new one.
            _MouseControl.MouseMove -= MouseControl_ViewTranslation;
            _MouseControl.MouseMove -= MouseControl_ViewRotation;
            _MouseControl.MouseMove -= MouseControl_XViewRotation;
            _MouseControl.MouseMove -= MouseControl_YViewRotation;

            // A double middle click refits the view and marks the event handled.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Middle)
            {
                Focus();
                e.Handled = true;
            }
            else if (e.ClickCount == 1 && e.ChangedButton == MouseButton.Middle && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Shift with middle button starts a free rotation; this test must come before the
                // plain middle-button branch, which would match as well. Modifiers must be exactly
                // Shift, so Ctrl+Shift starts nothing here, and capture keeps move and up events
                // arriving when the cursor leaves the control.
                _MouseControl.CaptureMouse();

                _MouseControl.MouseMove += MouseControl_ViewRotation;
                _MouseControl.MouseUp += MouseControl_StopViewRotation;

                _InitialCameraSystem = GetCameraSystem();
                _InitialMousePosition = e.GetPosition(_MouseControl);
            }
            else if (e.ClickCount == 1 && e.ChangedButton == MouseButton.Middle)
            {
                // Middle button without the Shift-only modifier state starts a pan.
                _MouseControl.CaptureMouse();

                _MouseControl.MouseMove += MouseControl_ViewTranslation;
                _MouseControl.MouseUp += MouseControl_StopViewTranslation;

                _InitialCameraSystem = GetCameraSystem();
                _InitialMousePosition = e.GetPosition(_MouseControl);
            }
            else if (e.ClickCount == 1 && e.ChangedButton == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Shift with left button tilts about the camera's right axis.
                _MouseControl.CaptureMouse();

                _MouseControl.MouseMove += MouseControl_XViewRotation;
                _MouseControl.MouseUp += MouseControl_StopXViewRotation;

                _InitialCameraSystem = GetCameraSystem();
                _InitialMousePosition = e.GetPosition(_MouseControl);
            }
            else if (e.ClickCount == 1 && e.ChangedButton == MouseButton.Right && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Shift with right button turns about the camera's up axis.
                _MouseControl.CaptureMouse();

                _MouseControl.MouseMove += MouseControl_YViewRotation;
                _MouseControl.MouseUp += MouseControl_StopYViewRotation;

                _InitialCameraSystem = GetCameraSystem();
                _InitialMousePosition = e.GetPosition(_MouseControl);
            }
        }
        /// <summary>
        /// Snapshots the camera as a frame whose right axis is up × look. Only the look axis is
        /// normalized, so the up and right axes keep whatever length the camera's up vector gives
        /// them.
        /// </summary>
        private CameraSystem GetCameraSystem()
        {
            CameraSystem CameraSystem;

            CameraSystem.origin = _Camera.Position;
            CameraSystem.yAxis = _Camera.UpDirection;
            CameraSystem.zAxis = _Camera.LookDirection;
            CameraSystem.zAxis.Normalize();

            CameraSystem.xAxis = Vector3D.CrossProduct(CameraSystem.yAxis, CameraSystem.zAxis);

            return CameraSystem;
        }

        private void MouseControl_XViewRotation(object sender, MouseEventArgs e)
        {
            ViewDirectionChanged?.Invoke(this, new EventArgs());
            // Vertical cursor offset drives the tilt: 50 pixels down gives 15 degrees.
            var mouseDiff = Point.Subtract(e.GetPosition(_MouseControl), _InitialMousePosition);
            var horizontalAngle = mouseDiff.Y * MouseRotationRatio;

            // Update camera
            RotateTransform3D HorizontalRotation = new RotateTransform3D(new AxisAngleRotation3D(_InitialCameraSystem.xAxis, horizontalAngle), _BoundingSpherePosition);

            var RotationTransform = new Transform3DGroup();
            RotationTransform.Children.Add(HorizontalRotation);

            // Position is a point, so the rotation centre at the bounding sphere applies and the
            // camera orbits the box; Vector3D.Multiply ignores the translation part, so the look
            // direction only turns.
            _Camera.Position = Point3D.Multiply(_InitialCameraSystem.origin, RotationTransform.Value);
            _Camera.LookDirection = Vector3D.Multiply(_InitialCameraSystem.zAxis, RotationTransform.Value);
            // Up is rebuilt as look × right so it stays perpendicular to the new look direction.
            _Camera.UpDirection = Vector3D.CrossProduct(_Camera.LookDirection, _InitialCameraSystem.xAxis);
        }

        private void MouseControl_YViewRotation(object sender, MouseEventArgs e)
        {
            ViewDirectionChanged?.Invoke(this, new EventArgs());
            var mouseDiff = Point.Subtract(e.GetPosition(_MouseControl), _InitialMousePosition);
            // Horizontal offset drives the turn; the angle is negated below, so the turn's sign is
            // opposite to that of the X offset.
            var verticalAngle = mouseDiff.X * MouseRotationRatio;

            // Update camera
            RotateTransform3D VerticalRotation = new RotateTransform3D(new AxisAngleRotation3D(_InitialCameraSystem.yAxis, -verticalAngle), _BoundingSpherePosition);

            var RotationTransform = new Transform3DGroup();
            RotationTransform.Children.Add(VerticalRotation);

            _Camera.Position = Point3D.Multiply(_InitialCameraSystem.origin, RotationTransform.Value);
            // Up is left alone because a rotation about the up axis does not change it.
            _Camera.LookDirection = Vector3D.Multiply(_InitialCameraSystem.zAxis, RotationTransform.Value);
        }

        private void MouseControl_ViewRotation(object sender, MouseEventArgs e)
        {
            ViewDirectionChanged?.Invoke(this, new EventArgs());
            var mouseDiff = Point.Subtract(e.GetPosition(_MouseControl), _InitialMousePosition);
            // Cursor distance sets the angle and cursor direction sets the axis, through
            // calculateRotationAxis.
            var mouseDistance = Math.Sqrt(Math.Pow(mouseDiff.X, 2) + Math.Pow(mouseDiff.Y, 2));

            var RotationAxis = calculateRotationAxis(mouseDiff);
            var RotationAngle = -mouseDistance * MouseRotationRatio;

            // Update camera
            RotateTransform3D RotationAxisTransform = new RotateTransform3D(new AxisAngleRotation3D(RotationAxis, RotationAngle), _BoundingSpherePosition);

            var RotationTransform = new Transform3DGroup();
            RotationTransform.Children.Add(RotationAxisTransform);

            _Camera.Position = Point3D.Multiply(_InitialCameraSystem.origin, RotationTransform.Value);
            _Camera.LookDirection = Vector3D.Multiply(_InitialCameraSystem.zAxis, RotationTransform.Value);
            // Up turns with the same transform as look, so the whole frame rotates rigidly.
            _Camera.UpDirection = Vector3D.Multiply(_InitialCameraSystem.yAxis, RotationTransform.Value);
        }
        private void MouseControl_ViewTranslation(object sender, MouseEventArgs e)
        {
            // World units per screen pixel: camera width 20 over a 400-pixel viewport gives 0.05,
            // so a 40-pixel drag moves the camera 2 units along the right axis. Only position
            // changes; directions stay as they were.
            var Scale = _Camera.Width / _View3d.ActualWidth;

            var mouseDiff = Point.Subtract(e.GetPosition(_MouseControl), _InitialMousePosition);

            var MoveX = Vector3D.Multiply(mouseDiff.X * Scale, _InitialCameraSystem.xAxis);
            var MoveY = Vector3D.Multiply(mouseDiff.Y * Scale, _InitialCameraSystem.yAxis);
            var Move = MoveX + MoveY;

            _Camera.Position = Point3D.Add(_InitialCameraSystem.origin, Move);
        }

        /// <summary>
        /// Delta / 120 is integer division, so each ±120 step adds or removes a tenth of the
        /// current width: width 10 becomes 11 or 9. A larger width shows more of the scene.
        /// </summary>
        public void WheelControl_ViewZoom(object sender, MouseWheelEventArgs e)
        {
            double width = _Camera.Width + e.Delta / 120 * (_Camera.Width / 10);
            _Camera.Width = width;
        }

        /// <summary>
        /// Fits the camera to the box along the current look direction. scaleVerticalCamera is the
        /// height the box needs when its X size spans the viewport width, counting half of the Z
        /// size; when that exceeds the viewport height, the scale factor grows. Viewports narrower
        /// than tall use that factor, the others use the aspect ratio, each with a 20% margin: a
        /// 10-unit X size in a 200×100 viewport gives width 10 × 2 × 1.2 = 24.
        /// </summary>
        public void Focus()
        {
            double scaleVerticalCamera = _View3d.ActualWidth / _Bounds.SizeX * (_Bounds.SizeY + _Bounds.SizeZ * 0.5);
            double scaleHorizontalCamera = _View3d.ActualHeight;
            double scale = 1;

            if (scaleVerticalCamera > scaleHorizontalCamera)
                scale = scaleVerticalCamera / scaleHorizontalCamera;

            var ratio = _View3d.ActualWidth / _View3d.ActualHeight;

            _Camera.Width = _View3d.ActualWidth < _View3d.ActualHeight ? _Bounds.SizeX * scale * 1.2 : _Bounds.SizeX * ratio * 1.2;

            var lookDir = _Camera.LookDirection;
            lookDir.Normalize();

            // Places the camera two sphere radii behind the centre along the look direction, so
            // the whole box lies in front of it.
            _Camera.Position = Point3D.Add(_BoundingSpherePosition, Vector3D.Multiply(lookDir, -_BoundingSphereRadius * 2));
        }
        /// <summary>
        /// Each stop handler undoes its own start: it releases capture and detaches its move and up
        /// handlers, leaving no drag handler attached.
        /// </summary>
        private void MouseControl_StopViewTranslation(object sender, MouseEventArgs e)
        {
            _MouseControl.ReleaseMouseCapture();

            _MouseControl.MouseMove -= MouseControl_ViewTranslation;
            _MouseControl.MouseUp -= MouseControl_StopViewTranslation;
        }
        private void MouseControl_StopViewRotation(object sender, MouseButtonEventArgs e)
        {
            _MouseControl.ReleaseMouseCapture();

            _MouseControl.MouseMove -= MouseControl_ViewRotation;
            _MouseControl.MouseUp -= MouseControl_StopViewRotation;
        }
        private void MouseControl_StopXViewRotation(object sender, MouseButtonEventArgs e)
        {
            _MouseControl.ReleaseMouseCapture();

            _MouseControl.MouseMove -= MouseControl_XViewRotation;
            _MouseControl.MouseUp -= MouseControl_StopXViewRotation;
        }
        private void MouseControl_StopYViewRotation(object sender, MouseButtonEventArgs e)
        {
            _MouseControl.ReleaseMouseCapture();

            _MouseControl.MouseMove -= MouseControl_YViewRotation;
            _MouseControl.MouseUp -= MouseControl_StopYViewRotation;
        }

        /// <summary>
        /// Builds the axis for a free drag: Atan2(x, −y) measures the drag direction from screen
        /// up, since screen Y grows downward, and the camera's right axis is turned by that angle
        /// about the look axis. A straight upward drag gives 0 degrees and the right axis itself; a
        /// straight right drag gives 90 degrees, an axis along the camera's up line. The rotation
        /// centre has no effect because transforming a vector ignores translation.
        /// </summary>
        private Vector3D calculateRotationAxis(Vector mouseDiff)
        {
            // Calculate rotation angle
            double mouseAngle;
            mouseAngle = Math.Atan2(mouseDiff.X, -mouseDiff.Y);		// Angle of mouse vector is relative (view from infinity) to window Y axis anti-clockwise
            mouseAngle = mouseAngle * 180 / Math.PI;                // Use degrees from here on

            // Transform rotation axis to world
            RotateTransform3D Transform = new RotateTransform3D(new AxisAngleRotation3D(_InitialCameraSystem.zAxis, mouseAngle), _InitialCameraSystem.origin);

            var RotationTransform = new Transform3DGroup();
            RotationTransform.Children.Add(Transform);

            return Vector3D.Multiply(_InitialCameraSystem.xAxis, RotationTransform.Value);
        }
    }
}
