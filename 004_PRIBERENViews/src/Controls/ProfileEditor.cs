/*
 * Draws a parametric profile on a WPF canvas, scaled to fit. It adds dimension lines, value boxes
 * bound to view-model items, and markers for the insertion points. A change to SourceProfile,
 * DimensionParameters or SelectedInsertPoint runs UpdateProfile, which queues GenerateProfile on
 * the dispatcher. GenerateProfile clears the canvas, works out one uniform scale and centring
 * offsets, then calls AddGeometry, AddDimensioning and AddInsertPoints in that order, so later
 * elements sit above earlier ones. Every element is placed the same way: its model point goes
 * through the shared transform, is multiplied by the scale and has the offsets added, so all parts
 * line up.
 */
using PRIBEREN.Model;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Nothing is updated in place: each redraw removes every child and builds the whole drawing
    /// again from the profile.
    /// </summary>
    public class ProfileEditor : Canvas
    {
        public ProfileEditor()
        {
            this.UseLayoutRounding = true;
            // A new DataContext only empties the canvas; the next drawing comes from a bound
            // property change.
            this.DataContextChanged += OnDataContextChanged;
            // The scale and offsets depend on ActualWidth and ActualHeight, so a resize has to
            // rebuild the drawing.
            this.SizeChanged += OnSizeChanged;
        }

        #region Dependency Properties

        /// <summary>
        /// Typed as object so it can take any binding value; only a ParametricProfile is drawn, and
        /// anything else, null included, clears the canvas.
        /// </summary>
        public static readonly DependencyProperty SourceProfileProperty = DependencyProperty.Register(
            "SourceProfile", typeof(object), typeof(ProfileEditor), new PropertyMetadata(null, UpdateProfile));

        /// <summary>
        /// Read as a dictionary from parameter name to DimensionItem; changing it redraws so the
        /// value boxes bind to the new items.
        /// </summary>
        public static readonly DependencyProperty DimensionParametersProperty = DependencyProperty.Register(
            "DimensionParameters", typeof(object), typeof(ProfileEditor), new PropertyMetadata(null, UpdateProfile));

        /// <summary>
        /// Has no change callback, so a new value is only used at the next redraw triggered by
        /// another property or a resize.
        /// </summary>
        public static readonly DependencyProperty InsertParametersProperty = DependencyProperty.Register(
            "InsertParameters", typeof(object), typeof(ProfileEditor), new PropertyMetadata(null));

        /// <summary>
        /// Changing the selection redraws the canvas, so the marker colours are recomputed.
        /// </summary>
        public static readonly DependencyProperty SelectedInsertPointProperty = DependencyProperty.Register(
            "SelectedInsertPoint", typeof(Point2D?), typeof(ProfileEditor), new PropertyMetadata(null, UpdateProfile));

        /// <summary>
        /// The brushes have no change callback, so a new brush shows only after the next redraw.
        /// Each default brush instance lives in the metadata and is shared by all editors.
        /// </summary>
        public static readonly DependencyProperty StrokeBrushProperty = DependencyProperty.Register(
            "StrokeBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.DarkGray)));

        public static readonly DependencyProperty FillBrushProperty = DependencyProperty.Register(
            "FillBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.AliceBlue)));

        public static readonly DependencyProperty CavityBrushProperty = DependencyProperty.Register(
            "CavityBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static readonly DependencyProperty DimensioningBrushProperty = DependencyProperty.Register(
            "DimensioningBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        public static readonly DependencyProperty InsertPointBrushProperty = DependencyProperty.Register(
            "InsertPointBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.IndianRed)));

        public static readonly DependencyProperty SelectedInsertPointBrushProperty = DependencyProperty.Register(
            "SelectedInsertPointBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.DeepSkyBlue)));

        /// <summary>
        /// Used both as the height of each value box and as the margin kept free above and below
        /// the profile.
        /// </summary>
        public static readonly DependencyProperty TextBoxHeightProperty = DependencyProperty.Register(
            "TextBoxHeight", typeof(double), typeof(ProfileEditor), new PropertyMetadata(22.0));

        /// <summary>
        /// Used both as the width of each value box and as the margin kept free left and right of
        /// the profile.
        /// </summary>
        public static readonly DependencyProperty TextBoxWidthProperty = DependencyProperty.Register(
            "TextBoxWidth", typeof(double), typeof(ProfileEditor), new PropertyMetadata(70.0));

        public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register(
            "TextBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty TextBackgroundBrushProperty = DependencyProperty.Register(
            "TextBackgroundBrush", typeof(Brush), typeof(ProfileEditor), new PropertyMetadata(new SolidColorBrush(Colors.White)));
        #endregion

        #region Properties
        public object SourceProfile
        {
            get { return GetValue(SourceProfileProperty); }
            set { SetValue(SourceProfileProperty, value); }
        }

        public object DimensionParameters
        {
            get { return GetValue(DimensionParametersProperty); }
            set { SetValue(DimensionParametersProperty, value); }
        }

        public object InsertParameters
        {
            get { return GetValue(InsertParametersProperty); }
            set { SetValue(InsertParametersProperty, value); }
        }

        public Point2D? SelectedInsertPoint
        {
            get { return (Point2D?)GetValue(SelectedInsertPointProperty); }
            set { SetValue(SelectedInsertPointProperty, value); }
        }

        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }

        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set { SetValue(FillBrushProperty, value); }
        }

        public Brush CavityBrush
        {
            get { return (Brush)GetValue(CavityBrushProperty); }
            set { SetValue(CavityBrushProperty, value); }
        }

        public Brush DimensioningBrush
        {
            get { return (Brush)GetValue(DimensioningBrushProperty); }
            set { SetValue(DimensioningBrushProperty, value); }
        }

        public Brush InsertPointBrush
        {
            get { return (Brush)GetValue(InsertPointBrushProperty); }
            set { SetValue(InsertPointBrushProperty, value); }
        }

        public Brush SelectedInsertPointBrush
        {
            get { return (Brush)GetValue(SelectedInsertPointBrushProperty); }
            set { SetValue(SelectedInsertPointBrushProperty, value); }
        }

        public double TextBoxHeight
        {
            get { return (double)GetValue(TextBoxHeightProperty); }
            set { SetValue(TextBoxHeightProperty, value); }
        }

        public double TextBoxWidth
        {
            get { return (double)GetValue(TextBoxWidthProperty); }
            set { SetValue(TextBoxWidthProperty, value); }
        }

        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        public Brush TextBackgroundBrush
        {
            get { return (Brush)GetValue(TextBackgroundBrushProperty); }
            set { SetValue(TextBackgroundBrushProperty, value); }
        }
        #endregion

        #region Dependency Property Callbacks
        /// <summary>
        /// Shared by three properties and by OnSizeChanged. It ignores the event args and always
        /// reads SourceProfile from the control, so any trigger redraws the current profile.
        /// </summary>
        private static void UpdateProfile(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ProfileEditor profileEditor))
            {
                return;
            }

            object newValue = profileEditor.SourceProfile;

            // A missing or foreign source profile clears the canvas at once, without waiting for
            // the dispatcher.
            if (!(newValue is ParametricProfile profile))
            {
                profileEditor.Children.Clear();
                return;
            }


            // Queued at Loaded priority so it runs after the layout pass, when ActualWidth and
            // ActualHeight are current. Several changes in a row each queue their own full redraw,
            // and each one uses the profile captured here.
            _ = Dispatcher.CurrentDispatcher.InvokeAsync(() =>
              {
                  GenerateProfile(profileEditor, profile);
              }, System.Windows.Threading.DispatcherPriority.Loaded);
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// The sender is this control. Clearing and then forcing layout removes the old drawing at
        /// once, before any new data is bound.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Canvas canvas) || canvas.Children.Count == 0)
            {
                return;
            }

            canvas.Children.Clear();
            canvas.UpdateLayout();
        }

        /// <summary>
        /// Redraws only when something is already drawn. An empty canvas stays empty on resize
        /// until a bound property changes.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!(sender is Canvas canvas) || canvas.Children.Count == 0)
            {
                return;
            }

            UpdateProfile(this, default);
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Draws one profile. It runs only through the dispatcher call in UpdateProfile, so the
        /// size it reads is the size after layout.
        /// </summary>
        private static void GenerateProfile(ProfileEditor profileEditor, ParametricProfile profile)
        {
            if (profileEditor == null)
            {
                throw new ArgumentNullException(nameof(profileEditor));
            }

            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // If validation fails, a default profile of the same Type and SubType is drawn
            // instead. Its dimensions still bind to value boxes by parameter name.
            var testProfile = profile.Validate() ? profile : ParametricProfileGenerator.CreateDefaultProfile(profile.Type, profile.SubType);
            var validProfile = testProfile?.GetGeometry();

            // Returns before clearing, so a profile with no geometry leaves the previous drawing
            // on screen.
            if (validProfile == null || validProfile.Count == 0)
            {
                return;
            }

            profileEditor.Children.Clear();
            // Keeps one value-box size free on each side. Example: a 400×300 canvas with 70×22
            // boxes leaves a 260×256 drawing area.
            double actualHeight = profileEditor.ActualHeight - (profileEditor.TextBoxHeight * 2);
            double actualWidth = profileEditor.ActualWidth - (profileEditor.TextBoxWidth * 2);

            // A canvas too small for the margins ends up empty, because it was already cleared
            // above.
            if (actualWidth <= 0 || actualHeight <= 0)
            {
                return;
            }

            var profileBounds = testProfile.GetBounds();
            double profileWidth = profileBounds.Max.X - profileBounds.Min.X;
            double profileHeight = profileBounds.Max.Y - profileBounds.Min.Y;

            if (profileWidth <= 0)
                throw new Exception("The profileWidth cannot be zero or smaller.");

            if (profileHeight <= 0)
                throw new Exception("The profileHeight cannot be zero or smaller.");

            // Takes the smaller of the two ratios so the whole profile fits and keeps its
            // proportions. Example: a 100×50 profile in 260×256 gives 2.6 against 5.12, so the
            // scale is 2.6.
            double scaleFactor = actualWidth / profileWidth < actualHeight / profileHeight ? actualWidth / profileWidth : actualHeight / profileHeight;

            double heightOffset = profileEditor.TextBoxHeight;
            double widthOffset = profileEditor.TextBoxWidth;

            // Centres the scaled profile in the space left after the margins. Example:
            // heightOffset = 22 + (300 − 130 − 44) / 2 = 85, and widthOffset = 70 + (400 − 260 −
            // 140) / 2 = 70.
            heightOffset += (profileEditor.ActualHeight - (profileHeight * scaleFactor) - (profileEditor.TextBoxHeight * 2)) / 2;
            widthOffset += (profileEditor.ActualWidth - (profileWidth * scaleFactor) - (profileEditor.TextBoxWidth * 2)) / 2;

            // The origin is the top-left corner of the bounds, (Min.X, Max.Y), and the Y axis is
            // reversed, to match canvas coordinates where Y grows downwards.
            var coordinateTransform = Matrix2D.ToCoordinateSystem(new Point2D(profileBounds.Min.X, profileBounds.Max.Y), Vector2D.XAxis, Vector2D.YAxis * -1);

            // The order sets the stacking: filled shapes first, then dimensions and value boxes,
            // then insert markers and buttons on top.
            AddGeometry(profileEditor, validProfile, widthOffset, heightOffset, scaleFactor, coordinateTransform);
            AddDimensioning(profileEditor, testProfile.GetDimensionInfos(), scaleFactor, widthOffset, heightOffset, coordinateTransform);
            AddInsertPoints(profileEditor, new List<Point2D>(testProfile.GetInsertionPoints().Values), scaleFactor, widthOffset, heightOffset, coordinateTransform);
        }

        /// <summary>
        /// Splits the segment list into closed loops. A loop ends when a segment's end point
        /// matches the loop's start within 1e-10. The first loop is filled with FillBrush and each
        /// later loop with CavityBrush. Segments after the last closing segment are never drawn.
        /// The caller has already made sure the list is not empty.
        /// </summary>
        private static void AddGeometry(ProfileEditor profileEditor, IList<ISegment2D> geometry, double widthOffset, double heightOffset, double scaleFactor, Matrix2D coordinateTransform)
        {
            // This value is replaced in the first loop pass; it only gives the variable a start
            // value.
            Point2D firstSegmentStart = geometry[0].StartPoint;
            List<ISegment2D> segmentsToPath = new List<ISegment2D>();

            var fillBrush = profileEditor.FillBrush;

            foreach (var segment in geometry)
            {
                if (segmentsToPath.Count == 0)
                    firstSegmentStart = segment.StartPoint;

                segmentsToPath.Add(segment);

                if (segment.EndPoint.Equals(firstSegmentStart, 1e-10))
                {
                    AddPath(profileEditor, segmentsToPath, fillBrush, widthOffset, heightOffset, scaleFactor, coordinateTransform);
                    segmentsToPath.Clear();
                    // From the second loop on, each loop is drawn as a cavity inside the outer
                    // shape.
                    fillBrush = profileEditor.CavityBrush;
                }
            }
        }

        /// <summary>
        /// Builds one closed PathFigure from consecutive segments. Each segment adds only its end
        /// point, and the figure's start point comes from the first segment, so the segments must
        /// join end to start.
        /// </summary>
        private static void AddPath(ProfileEditor profileEditor, IList<ISegment2D> geometry, Brush fillBrush, double widthOffset, double heightOffset, double scaleFactor, Matrix2D coordinateTransform)
        {
            var path = new Path
            {
                Stroke = profileEditor.StrokeBrush,
                StrokeThickness = 2,
                Fill = fillBrush
            };

            List<PathSegment> pathSegments = new List<PathSegment>();

            foreach (var segment in geometry)
            {
                PathSegment pathSegment;

                if (segment is Arc2D arc)
                {
                    // The transform mirrors Y, which reverses the turning sense of the arc in canvas space.
                    var arcEndPoint = arc.EndPoint.Transformed(coordinateTransform);
                    // The radius is scaled on both axes with no rotation. isLargeArc is false, so
                    // WPF draws the shorter of the two arcs that join the points with that radius.
                    pathSegment = new ArcSegment(new Point(arcEndPoint.X * scaleFactor + widthOffset, arcEndPoint.Y * scaleFactor + heightOffset),
                        new Size(arc.Radius * scaleFactor, arc.Radius * scaleFactor), 0, false,
                        arc.IsClockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true);
                }
                else
                {
                    var endPoint = segment.EndPoint.Transformed(coordinateTransform);
                    // The line is stroked, so the outline shows with StrokeBrush.
                    pathSegment = new LineSegment(new Point(endPoint.X * scaleFactor + widthOffset, endPoint.Y * scaleFactor + heightOffset), true);
                }

                pathSegments.Add(pathSegment);
            }

            var startPoint = geometry[0].StartPoint.Transformed(coordinateTransform);

            // The figure is marked closed, so WPF draws an edge back to the start point and the
            // fill covers the enclosed area.
            var pathFigure = new PathFigure(new Point(startPoint.X * scaleFactor + widthOffset, startPoint.Y * scaleFactor + heightOffset), pathSegments, true);
            var pathFigureCollection = new PathFigureCollection { pathFigure };

            path.Data = new PathGeometry(pathFigureCollection);

            profileEditor.Children.Add(path);
        }

        /// <summary>
        /// For each dimension it draws thin lines, then arrowheads as closed paths filled with the
        /// dimensioning brush, then one value box. A dimension whose Lines is null is skipped
        /// entirely, arrowheads and box included.
        /// </summary>
        private static void AddDimensioning(ProfileEditor profileEditor, IList<DimensionInfo> dimensionInfos, double scaleFactor, double widthOffset, double heightOffset, Matrix2D coordinateTransform)
        {
            if (dimensionInfos == null || dimensionInfos.Count == 0)
            {
                return;
            }

            foreach (var dimension in dimensionInfos)
            {
                if (dimension.Lines == null)
                    continue;

                foreach (var line in dimension.Lines)
                {
                    var startPoint = line.StartPoint.Transformed(coordinateTransform);
                    var endPoint = line.EndPoint.Transformed(coordinateTransform);

                    var shape = new System.Windows.Shapes.Line
                    {
                        X1 = startPoint.X * scaleFactor + widthOffset,
                        Y1 = startPoint.Y * scaleFactor + heightOffset,
                        X2 = endPoint.X * scaleFactor + widthOffset,
                        Y2 = endPoint.Y * scaleFactor + heightOffset,
                        Stroke = profileEditor.DimensioningBrush,
                        StrokeThickness = 1,
                    };

                    profileEditor.Children.Add(shape);
                }

                if (dimension.ArrowHeads != null)
                {
                    foreach (var arrowhead in dimension.ArrowHeads)
                    {
                        // Copied into a list because AddPath needs an IList and reads its first
                        // element.
                        var geometry = new List<ISegment2D>();
                        foreach (var segment in arrowhead)
                            geometry.Add(segment);

                        AddPath(profileEditor, geometry, profileEditor.DimensioningBrush, widthOffset, heightOffset, scaleFactor, coordinateTransform);
                    }
                }

                AddPhysicalQuantityBox(profileEditor, dimension, scaleFactor, widthOffset, heightOffset, coordinateTransform);
            }
        }

        /// <summary>
        /// The box has the same size as the margins kept free in GenerateProfile, so a box placed
        /// at the edge of the profile still fits on the canvas. The hover background equals the
        /// normal one, so hovering leaves it unchanged.
        /// </summary>
        private static void AddPhysicalQuantityBox(ProfileEditor profileEditor, DimensionInfo dimension, double scaleFactor, double widthOffset, double heightOffset, Matrix2D coordinateTransform)
        {
            var textBox = new PhysicalQuantityBox()
            {
                Height = profileEditor.TextBoxHeight,
                Width = profileEditor.TextBoxWidth,
                Foreground = profileEditor.TextBrush,
                Background = profileEditor.TextBackgroundBrush,
                MouseOverBackgroundBrush = profileEditor.TextBackgroundBrush,
                BorderThickness = new Thickness(0)
            };

            // Binds only when the parameter name is a key in the dictionary; otherwise the box is
            // shown without a binding.
            if (profileEditor.DimensionParameters is IDictionary<string, ViewModels.CommandVMs.ParametricProfiles.ParametricProfileVM.DimensionItem> dictionary && dictionary.ContainsKey(dimension.Parameter.Name))
            {
                // Two-way with LostFocus, so an edited value goes back to the view-model when the
                // box loses focus, not on each keystroke.
                var binding = new Binding
                {
                    Source = dictionary[dimension.Parameter.Name],
                    Path = new PropertyPath(nameof(ViewModels.CommandVMs.ParametricProfiles.ParametricProfileVM.DimensionItem.Value)),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                };

                textBox.SetBinding(PhysicalQuantityBox.TextProperty, binding);

                // OneWay from the view-model's Warning to the box. UpdateSourceTrigger only
                // affects target-to-source updates, so it changes nothing for this binding.
                var warningBinding = new Binding
                {
                    Source = dictionary[dimension.Parameter.Name],
                    Path = new PropertyPath(nameof(ViewModels.CommandVMs.ParametricProfiles.ParametricProfileVM.DimensionItem.Warning)),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit
                };

                textBox.SetBinding(PhysicalQuantityBox.WarningTextProperty, warningBinding);
            }

            double widthDivider = 0.0;
            double heightDivider = 0.0;

            // Shifts the box relative to the dimension anchor. Up puts the box to the left of the
            // anchor, centred vertically. Down puts its left edge at the anchor, centred
            // vertically. Left centres it horizontally above the anchor. Right centres it
            // horizontally below the anchor. Other directions leave the top-left corner at the
            // anchor.
            switch (dimension.Direction)
            {
                case DimensionDirection.Up:
                    // Example with a 70×22 box: the box moves 70 left and 11 up, so its right edge
                    // meets the anchor and it is centred on it vertically.
                    widthDivider = -textBox.Width;
                    heightDivider = -textBox.Height / 2;
                    break;
                case DimensionDirection.Down:
                    heightDivider = -textBox.Height / 2;
                    break;
                case DimensionDirection.Left:
                    widthDivider = -textBox.Width / 2;
                    heightDivider = -textBox.Height;
                    break;
                case DimensionDirection.Right:
                    widthDivider = -textBox.Width / 2;
                    break;
                default:
                    break;
            }

            // The anchor goes through the same transform, scale and offsets as the geometry, so
            // the box stays next to its dimension lines.
            var position = dimension.Position.Transformed(coordinateTransform);

            Canvas.SetLeft(textBox, position.X * scaleFactor + widthDivider + widthOffset);
            Canvas.SetTop(textBox, position.Y * scaleFactor + heightDivider + heightOffset);
            profileEditor.Children.Add(textBox);
        }

        /// <summary>
        /// Each insertion point gets a 6×6 marker centred on it, then possibly a button over it.
        /// The marker colour shows whether that point is the selected one.
        /// </summary>
        private static void AddInsertPoints(ProfileEditor profileEditor, IList<Point2D> insertPoints, double scaleFactor, double widthOffset, double heightOffset, Matrix2D coordinateTransform)
        {
            if (insertPoints == null || insertPoints.Count == 0)
            {
                return;
            }

            foreach (var insertPoint in insertPoints)
            {
                var ellipse = new Ellipse()
                {
                    Width = 6,
                    Height = 6,
                    Opacity = 0.85,
                    StrokeThickness = 2,
                };

                // update selectedInsertPoint value with wpf mvvm binding has latency
                // so force update here in the foreach loop
                var selectedDependencyObject = profileEditor.GetBindingExpression(SelectedInsertPointProperty);
                // Without a binding, GetBindingExpression returns null and the locally stored
                // value is used.
                selectedDependencyObject?.UpdateTarget();

                // A null SelectedInsertPoint matches no point, so all markers then get
                // InsertPointBrush.
                if (profileEditor.SelectedInsertPoint == insertPoint)
                {
                    ellipse.Fill = profileEditor.SelectedInsertPointBrush;
                    ellipse.Stroke = profileEditor.SelectedInsertPointBrush;
                }
                else
                {
                    ellipse.Fill = profileEditor.InsertPointBrush;
                    ellipse.Stroke = profileEditor.InsertPointBrush;
                }

                var position = insertPoint.Transformed(coordinateTransform);

                // Subtracting half the marker size centres the ellipse on the point, not its
                // top-left corner.
                Canvas.SetLeft(ellipse, position.X * scaleFactor - ellipse.Width / 2 + widthOffset);
                Canvas.SetTop(ellipse, position.Y * scaleFactor - ellipse.Height / 2 + heightOffset);

                profileEditor.Children.Add(ellipse);

                // Passes the point already transformed, so the button only needs to be scaled and
                // offset.
                AddInsertButton(profileEditor, insertPoint, position, scaleFactor, widthOffset, heightOffset);
            }
        }

        /// <summary>
        /// Adds a transparent 12×12 button centred on the marker, twice its size, which makes the
        /// point easier to click. The point is looked up as a key in InsertParameters, so lookup
        /// relies on Point2D equality. A point with no entry gets no button. The button is added
        /// after the ellipse, so it lies on top and takes the clicks.
        /// </summary>
        private static void AddInsertButton(ProfileEditor profileEditor, Point2D insertPoint, Point2D position, double scaleFactor, double widthOffset, double heightOffset)
        {
            if (profileEditor.InsertParameters is IDictionary<Point2D, ViewModels.CommandVMs.ParametricProfiles.ParametricProfileVM.InsertItem> dictionary && dictionary.ContainsKey(insertPoint))
            {
                var button = new Button()
                {
                    Width = 12,
                    Height = 12,
                    Opacity = 0.5,
                    BorderThickness = new Thickness(0),
                    Background = new SolidColorBrush(Colors.Transparent),
                    BorderBrush = new SolidColorBrush(Colors.Transparent)
                };

                // OneWay from the InsertItem's CmdChangeInsertPosition, so clicking the button
                // runs that item's command.
                var binding = new Binding()
                {
                    Source = dictionary[insertPoint],
                    Path = new PropertyPath(nameof(ViewModels.CommandVMs.ParametricProfiles.ParametricProfileVM.InsertItem.CmdChangeInsertPosition)),
                    Mode = BindingMode.OneWay,

                };

                button.SetBinding(System.Windows.Controls.Primitives.ButtonBase.CommandProperty, binding);

                // Centred the same way as the marker, using the button's own size.
                Canvas.SetLeft(button, position.X * scaleFactor - button.Width / 2 + widthOffset);
                Canvas.SetTop(button, position.Y * scaleFactor - button.Height / 2 + heightOffset);

                profileEditor.Children.Add(button);
            }
        }

        #endregion
    }
}
