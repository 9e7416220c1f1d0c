using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    /// <summary>
    /// Represents Z-like parametric profile which has inner radius. This profile inherit from <see cref="ZProfile"/> abstract class.
    /// </summary>
    internal class ZProfileRounded : ZProfile
    {
        #region Constructor & Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ZProfileRounded"/> class. Parameterless constructor.
        /// </summary>
        internal ZProfileRounded()
            : base(ParametricProfileSubType.Rounded)
        {
            //------------------------- Set member variables
            base.Add(_InnerRadius, new Millimeter(6));
        } //End of ZProfileRounded()
        #endregion

        #region Private Methods
        /// <summary>
        /// Calculates the geometry of the profile. The Z profile is created and the bounding box of the profile and the dimensions are added.
        /// </summary>
        /// <param name="widthLeft">The width left.</param>
        /// <param name="widthRight">The width right.</param>
        /// <param name="height">The height.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="thickness">The thickness.</param>
        private void CalculateGeometry(double widthLeft, double widthRight, double height, double radius,
            double thickness)
        {
            // The outline is built in centimetres. The flanges share the web: widthLeft spans x0
            // to x3 and widthRight spans x2 to x5, so the total width is widthLeft + widthRight -
            // thickness. For example, 5, 4 and 0.5 give x5 = 8.5.
            const double x0 = 0;
            // x1 is the column of the lower-left arc centre. It stays above zero only while
            // widthLeft > thickness + radius, which ValidateWidthLeft enforces.
            var x1 = widthLeft - thickness - radius;
            var x2 = widthLeft - thickness;
            var x3 = widthLeft;
            // x4 is where the upper-right arc ends. It stays left of x5 only while widthRight >
            // thickness + radius, which ValidateWidthRight enforces.
            var x4 = widthLeft + radius;
            var x5 = widthLeft + widthRight - thickness;

            const double y0 = 0;
            var y1 = thickness;

            // y3 stays below y2 only while height > 2·thickness + 2·radius, which ValidateHeight
            // enforces. For example, height 10, thickness 0.5 and radius 0.6 give y3 = 1.1 and y2
            // = 8.9.
            var y3 = thickness + radius;
            var y2 = height - thickness - radius;
            var y1_ = height - thickness;
            var y0_ = height;

            // p0 to p9 run round the outline in order. p4_ and p8_ are arc centres, not outline
            // vertices.
            var p0 = new Point2D(x0, y1_);
            var p1 = new Point2D(x0, y0_);
            var p2 = new Point2D(x3, y0_);
            var p3 = new Point2D(x3, y3);
            var p4 = new Point2D(x4, y1);
            var p5 = new Point2D(x5, y1);
            var p6 = new Point2D(x5, y0);
            var p7 = new Point2D(x2, y0);
            var p8 = new Point2D(x2, y2);
            var p9 = new Point2D(x1, y1_);
            var p4_ = new Point2D(x4, y3);
            var p8_ = new Point2D(x1, y2);

            var anglesPIHalf = 0.5 * Math.PI;
            // Each inner corner is a quarter circle centred one radius away from both faces it
            // joins, so it meets them tangentially. p4_ joins p3 to p4, and p8_ joins p8 to p9.
            var arcTopRight = new Arc2D(p4_, radius, Math.PI, anglesPIHalf);
            var arcBottomLeft = new Arc2D(p8_, radius, 0, anglesPIHalf);

            var lnTopLeft = new LineSegment2D(p0, p1);
            var lnTopRight = new LineSegment2D(p1, p2);
            var lnMidRight = new LineSegment2D(p2, p3);
            // This line starts at p4, not p3, because the arc covers p3 to p4. In the same way,
            // lnBottomLeft starts at p9.
            var lnTopMid = new LineSegment2D(p4, p5);
            var lnBottomRight = new LineSegment2D(p5, p6);
            var lnBottomMid = new LineSegment2D(p6, p7);
            var lnMidLeft = new LineSegment2D(p7, p8);
            var lnBottomLeft = new LineSegment2D(p9, p0);

            // TryCreate and the Constraints indices read segments by position. 0 is the left end
            // (thickness long), 1 the top (widthLeft), 2 the right web face, 3 and 8 the arcs, 5
            // the right end and 6 the bottom (widthRight). The order must stay in step with them.
            _Geometry = new List<ISegment2D>() {
                lnTopLeft, lnTopRight, lnMidRight, arcTopRight, lnTopMid, lnBottomRight, lnBottomMid, lnMidLeft,
                arcBottomLeft, lnBottomLeft
            };

            // At this point the box covers only the outline. The dimensions are added to it at the
            // end.
            var min = new Point2D(x0, y0);
            var max = new Point2D(x5, y0_);

            _Bounds = new BBox2D();
            _Bounds.Add(min);
            _Bounds.Add(max);

            // The centre is the middle of the web across and half the height up. It equals the box
            // centre only when widthLeft equals widthRight.
            var xCenter = (x2 + x3) / 2;
            var yCenter = (max.Y + min.Y) / 2;

            // BottomCenter and TopCenter are the web corners at x2 and x3, not midpoints of the
            // box.
            _InsertionPoints = new Dictionary<InsertPosition, Point2D> {
                {InsertPosition.BottomLeft, new Point2D(x0, y0)},
                {InsertPosition.TopLeft, new Point2D(x0, y0_)},
                {InsertPosition.BottomCenter, new Point2D(x2, y0)},
                {InsertPosition.Center, new Point2D(xCenter, yCenter)},
                {InsertPosition.TopCenter, new Point2D(x3, y0_)},
                {InsertPosition.BottomRight, new Point2D(x5, y0)},
                {InsertPosition.TopRight, new Point2D(x5, y0_)},
            };

            // Every dimension receives the outline-only box. None is added to _Bounds until all
            // five have been built.
            var dimensionLeft = SetDimension(_WidthLeft, DimensionType.Horizontal, DimensionDirection.Up, p1, p2,
                _Bounds);
            var dimensionRight = SetDimension(_WidthRight, DimensionType.Horizontal, DimensionDirection.Down, p6, p7,
                _Bounds);
            var dimensionHeight = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, new Point2D(x0, y0),
                p1, _Bounds);
            var dimensionThickness = SetDimension(_Thickness, DimensionType.Vertical, DimensionDirection.Right, p5, p6,
                _Bounds);
            // This measures the upper-right arc from its midpoint to its centre. The lower-left
            // arc has the same radius and gets no dimension of its own.
            var dimensionRadius = SetDimension(_InnerRadius, DimensionType.Radial, DimensionDirection.Right,
                arcTopRight.MiddlePoint, arcTopRight.Center, _Bounds);

            _Bounds.Add(dimensionLeft);
            _Bounds.Add(dimensionRight);
            _Bounds.Add(dimensionHeight);
            _Bounds.Add(dimensionThickness);
            _Bounds.Add(dimensionRadius);
        } //End of CalculateGeometry()

        /// <summary>
        /// Overridden method of base class to get the geometry. 
        /// </summary>
        protected override void CalculateGeometry()
        {
            // Parameters are stored in millimetres and the outline is built in centimetres.
            // TryCreate converts back from centimetres to millimetres.
            CalculateGeometry(_Parameters[_WidthLeft].Value.ToCentimeter().Value,
                _Parameters[_WidthRight].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_InnerRadius].Value.ToCentimeter().Value,
                _Parameters[_Thickness].Value.ToCentimeter().Value);
        } //End of CalculateGeometry()

        /// <summary>
        /// Determines whether [Validate width left] , if the WidthLeft parameter respects all the necessary constraints.
        /// To avoid crash in ROBO, Width left value must be greater than the sum of thickness and radius.
        /// </summary>
        /// <param name="conflictingParameters">The conflicting parameters.</param>
        /// <returns>
        ///   <c>true</c> if [is width left valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool ValidateWidthLeft(out ParametricProfileParameter[] conflictingParameters)
        {
            // The inequality is strict because equality makes x1 zero, which puts p9 on p0 and
            // gives lnBottomLeft zero length. On failure, all three parameters are reported, since
            // changing any one of them can restore the rule.
            var isWidthLeftValid = GetValue(_WidthLeft) > GetValue(_InnerRadius) + GetValue(_Thickness);
            conflictingParameters = isWidthLeftValid
                ? null
                : new[]
                {
                    _Parameters[_WidthLeft],
                    _Parameters[_InnerRadius],
                    _Parameters[_Thickness]
                };
            return isWidthLeftValid;
        } //End of ValidateWidthLeft()

        /// <summary>
        /// Determines whether [the WidthRight parameter] ,if the WidthRight parameter respects all the necessary constraints.
        /// To avoid crash in ROBO, WidthRight value must be greater than the sum of thickness and radius.
        /// </summary>
        /// <param name="conflictingParameters">The conflicting parameters.</param>
        /// <returns>
        ///   <c>true</c> if [is width right valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool ValidateWidthRight(out ParametricProfileParameter[] conflictingParameters)
        {
            // Equality would put x4 on x5 and give lnTopMid zero length.
            var isWidthRightValid = GetValue(_WidthRight) > GetValue(_InnerRadius) + GetValue(_Thickness);
            conflictingParameters = isWidthRightValid
                ? null
                : new[]
                {
                    _Parameters[_WidthRight],
                    _Parameters[_InnerRadius],
                    _Parameters[_Thickness]
                };
            return isWidthRightValid;
        } //End of ValidateWidthRight()

        /// <summary>
        /// Determines whether [the height] parameter ,if the height parameter respects all the necessary constraints.
        /// To avoid crash in ROBO, Height value must be greater than twice the thickness plus twice the radius.
        /// </summary>
        /// <param name="conflictingParameters">The conflicting parameters.</param>
        /// <returns>
        ///   <c>true</c> if [is height valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // This is the same as requiring y3 < y2. For example, thickness 0.5 and radius 0.6
            // need a height above 2.2.
            var isHeightValid = GetValue(_Height) > GetValue(_InnerRadius) * 2 + GetValue(_Thickness) * 2;
            conflictingParameters = isHeightValid
                ? null
                : new[]
                {
                    _Parameters[_Height],
                    _Parameters[_InnerRadius],
                    _Parameters[_Thickness]
                };
            return isHeightValid;
        } //End of ValidateHeight()

        /// <summary>
        /// Gets the list of validators to check if the given parametric profile parameter has been respecting all the conditions.
        /// </summary>
        /// <param name="param">Parametric profile parameter.</param>
        /// <returns>A list of method to validate.</returns>
        /// <exception cref="System.ArgumentException">Unknown parameter: {param.Name}</exception>
        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _WidthLeft:
                    return new List<ParamValidator>
                    {
                        ValidateWidthLeft
                    };
                case _WidthRight:
                    return new List<ParamValidator>
                    {
                        ValidateWidthRight
                    };
                case _Height:
                    return new List<ParamValidator>
                    {
                        ValidateHeight
                    };
                // Radius and thickness appear in every rule, so changing either one re-runs all
                // three checks.
                case _InnerRadius:
                    return new List<ParamValidator>
                    {
                        ValidateWidthLeft,
                        ValidateWidthRight,
                        ValidateHeight
                    };
                case _Thickness:
                    return new List<ParamValidator>
                    {
                        ValidateWidthLeft,
                        ValidateWidthRight,
                        ValidateHeight
                    };
            }

            // This is reached for any name other than the five handled above.
            throw new ArgumentException(string.Format("Unknown parameter: {0}", param.Name));
        } //End of GetValidators()
        #endregion

        #region Internal Methods
        /// <summary>
        /// Tries to create a Z-like profile from the given surface.
        /// </summary>
        /// <param name="geometry">ZLikeRounded-like material region geometry.</param>
        /// <returns>ParametricProfile if the creation of ZLikeRounded element is OK, if not null.</returns>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            // Nothing is read from the outline unless every constraint holds.
            if (!AreConstraintsMet(Constraints, geometry))
            {
                return null;
            }

            // The radius can only be read if segment 3 is an arc; any other segment type yields
            // null.
            var arc = geometry[3] as Arc2D;

            if (arc == null)
            {
                return null;
            }

            var radius = arc.Radius;
            var widthLeft = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);
            var widthRight = geometry[6].StartPoint.DistanceTo(geometry[6].EndPoint);
            var thickness = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
            // Segment 2 runs from the top down to where the arc starts, so its length is height -
            // thickness - radius. For example, a length of 8.9 with thickness 0.5 and radius 0.6
            // gives height 10.
            var height = geometry[2].StartPoint.DistanceTo(geometry[2].EndPoint) + thickness + radius;

            var parametricProfile = new ZProfileRounded();
            // The measured lengths are in centimetres and are converted to match the millimetre
            // parameters.
            parametricProfile.SetValue(_InnerRadius, new Centimeter(radius).ToMillimeter());
            parametricProfile.SetValue(_WidthLeft, new Centimeter(widthLeft).ToMillimeter());
            parametricProfile.SetValue(_WidthRight, new Centimeter(widthRight).ToMillimeter());
            parametricProfile.SetValue(_Height, new Centimeter(height).ToMillimeter());
            parametricProfile.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());

            return parametricProfile;
        } //End of TryCreate()

        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;
        #endregion

        #region Private Variables
        /// <summary>
        /// This variable contains geometry constraints for the current profile.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints =
            new Lazy<IReadOnlyList<IGeometryConstraint>>(() =>
            {
                // The list is built lazily because Pattern is declared further down and static
                // initializers run in textual order, so an eager list would read Pattern before it
                // is set. Indices are positions in the outline list: 0 and 5 are the flange ends,
                // both thickness long; 2 and 7 are the web faces; 3 and 8 are arcs that must each
                // sweep a quarter turn.
                var constraints = new List<IGeometryConstraint>
                {
                    new SizeConstraint(Pattern.Count),
                    new AxisAlignmentConstraint(0, Vector2D.YAxis),
                    new SignedAngleConstraint(1, 2, new Radian(-Math.PI / 2)),
                    new SignedAngleConstraint(6, 7, new Radian(-Math.PI / 2)),
                    new LengthEqualityConstraint(0, 5),
                    new LengthEqualityConstraint(2, 7),
                    new ParallelismConstraint(0, 2),
                    new ParallelismConstraint(0, 5),
                    new ParallelismConstraint(0, 7),
                    new ParallelismConstraint(1, 4),
                    new ParallelismConstraint(1, 6),
                    new ParallelismConstraint(1, 9),
                    new ArcSweepConstraint(3, new Radian(Math.PI / 2)),
                    new ArcSweepConstraint(8, new Radian(Math.PI / 2))
                };
                return constraints;
            });

        /// <summary>
        /// Gets the pattern.
        /// </summary>
        /// <value>The pattern.</value>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D)
        };
        #endregion
    } //End of ZProfileRounded
} //End of namespace
