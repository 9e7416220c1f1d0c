using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    /// <summary>
    /// Represents Z-like parametric profile which has a sharped form/corners. This profile inherit from <see cref="ZProfile"/> abstract class.
    /// </summary>
    internal class ZProfileSharp : ZProfile
    {
        #region Constructor & Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ZProfileSharp"/> class. Parameterless constructor.
        /// </summary>
        internal ZProfileSharp()
            : base(ParametricProfileSubType.Sharp)
        {
        } //End of ZProfileSharp()
        #endregion

        #region Private Methods
        /// <summary>
        /// Calculates the geometry of the profile. The Z profile is created and the bounding box of the profile and the dimensions are added.
        /// </summary>
        /// <param name="widthLeft">The width left.</param>
        /// <param name="widthRight">The width right.</param>
        /// <param name="height">The height.</param>
        /// <param name="thickness">The thickness.</param>
        private void CalculateGeometry(double widthLeft, double widthRight, double height, double thickness)
        {
            // As in the rounded profile, the flanges share the web: widthLeft spans x1 to x3 and
            // widthRight spans x2 to x4, so the total width is widthLeft + widthRight - thickness.
            // For example, 5, 4 and 0.5 give x4 = 8.5. Units are centimetres.
            const double x1 = 0;
            // x2 stays above zero only while widthLeft > thickness, which ValidateWidthLeft
            // enforces.
            var x2 = widthLeft - thickness;
            var x3 = widthLeft;
            // x4 stays right of x3 only while widthRight > thickness, which ValidateWidthRight
            // enforces.
            var x4 = widthLeft + widthRight - thickness;

            const double y1 = 0;
            var y2 = thickness;
            // y2 stays below y3 only while height > 2·thickness, which ValidateHeight enforces.
            // For example, height 10 and thickness 0.5 give y2 = 0.5 and y3 = 9.5.
            var y3 = height - thickness;
            var y4 = height;

            var p0 = new Point2D(x1, y3);
            var p1 = new Point2D(x1, y4);
            var p2 = new Point2D(x3, y4);
            var p3 = new Point2D(x3, y2);
            var p4 = new Point2D(x4, y2);
            var p5 = new Point2D(x4, y1);
            var p6 = new Point2D(x2, y1);
            var p7 = new Point2D(x2, y3);

            var lnTopLeft = new LineSegment2D(p0, p1);
            var lnTopRight = new LineSegment2D(p1, p2);
            var lnMidRight = new LineSegment2D(p2, p3);
            var lnTopMid = new LineSegment2D(p3, p4);
            var lnBottomRight = new LineSegment2D(p4, p5);
            var lnBottomMid = new LineSegment2D(p5, p6);
            var lnMidLeft = new LineSegment2D(p6, p7);
            var lnBottomLeft = new LineSegment2D(p7, p0);

            // TryCreate and the Constraints indices read segments by position. 0 and 4 are the
            // flange ends (thickness long), 1 is the top (widthLeft), 2 and 6 are the web faces,
            // and 5 is the bottom (widthRight). The order must stay in step with them.
            _Geometry = new List<ISegment2D>
            {
                lnTopLeft,
                lnTopRight,
                lnMidRight,
                lnTopMid,
                lnBottomRight,
                lnBottomMid,
                lnMidLeft,
                lnBottomLeft
            };

            // At this point the box covers only the outline. The dimensions are added to it at the
            // end.
            var min = new Point2D(x1, y1);
            var max = new Point2D(x4, y4);

            _Bounds = new BBox2D();
            _Bounds.Add(min);
            _Bounds.Add(max);

            // The centre is the middle of the web across and half the height up. It equals the box
            // centre only when widthLeft equals widthRight.
            var xCenter = (x2 + x3) / 2;
            var yCenter = (max.Y + min.Y) / 2;

            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                {InsertPosition.BottomLeft, new Point2D(x1, y1)},
                {InsertPosition.TopLeft, new Point2D(x1, y4)},
                {InsertPosition.BottomCenter, new Point2D(x2, y1)},
                {InsertPosition.Center, new Point2D(xCenter, yCenter)},
                {InsertPosition.TopCenter, new Point2D(x3, y4)},
                {InsertPosition.BottomRight, new Point2D(x4, y1)},
                {InsertPosition.TopRight, new Point2D(x4, y4)}
            };

            // All four dimensions receive the outline-only box and are added to it afterwards.
            var dimensionLeft = SetDimension(_WidthLeft, DimensionType.Horizontal, DimensionDirection.Up, p1, p2,
                _Bounds);
            var dimensionRight = SetDimension(_WidthRight, DimensionType.Horizontal, DimensionDirection.Down, p5, p6,
                _Bounds);
            var dimensionHeight = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left,
                new Point2D(x1, y1), p1, _Bounds);
            // Thickness is measured on the right flange end, from p4 to p5.
            var dimensionThickness = SetDimension(_Thickness, DimensionType.Vertical, DimensionDirection.Right, p4, p5,
                _Bounds);

            _Bounds.Add(dimensionLeft);
            _Bounds.Add(dimensionRight);
            _Bounds.Add(dimensionHeight);
            _Bounds.Add(dimensionThickness);
        } //End of CalculateGeometry()

        /// <summary>
        /// Overridden method of base class to get the geometry. 
        /// </summary>
        protected override void CalculateGeometry()
        {
            // Parameters are stored in millimetres and the outline is built in centimetres.
            CalculateGeometry(_Parameters[_WidthLeft].Value.ToCentimeter().Value,
                _Parameters[_WidthRight].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_Thickness].Value.ToCentimeter().Value);
        } //End of CalculateGeometry()

        /// <summary>
        /// Determines whether [the WidthLeft parameter ] , if the WidthLeft parameter respects all the necessary constraints.
        /// To avoid crash in ROBO, Width left value must be greater than thickness
        /// </summary>
        /// <param name="conflictingParameters">The conflicting parameters.</param>
        /// <returns>
        ///   <c>true</c> if [is width left valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool ValidateWidthLeft(out ParametricProfileParameter[] conflictingParameters)
        {
            // Equality would put x2 at zero, which places p7 on p0 and gives lnBottomLeft zero
            // length.
            var isWidthLeftValid = GetValue(_WidthLeft) > GetValue(_Thickness);
            conflictingParameters = isWidthLeftValid
                ? null
                : new[]
                {
                    _Parameters[_WidthLeft],
                    _Parameters[_Thickness]
                };
            return isWidthLeftValid;
        } //End of ValidateWidthLeft()

        /// <summary>
        /// Determines whether [the WidthRight parameter ],if the WidthRight parameter respects all the necessary constraints.
        /// To avoid crash in ROBO, WidthRight value must be greater than Thickness.
        /// </summary>
        /// <param name="conflictingParameters">The conflicting parameters.</param>
        /// <returns>
        ///   <c>true</c> if [is width right valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool ValidateWidthRight(out ParametricProfileParameter[] conflictingParameters)
        {
            // Equality would put x4 on x3 and give lnTopMid zero length.
            var isWidthRightValid = GetValue(_WidthRight) > GetValue(_Thickness);
            conflictingParameters = isWidthRightValid
                ? null
                : new[]
                {
                    _Parameters[_WidthRight],
                    _Parameters[_Thickness]
                };
            return isWidthRightValid;
        } //End of ValidateWidthRight()

        /// <summary>
        /// Determines whether [the height] is valid.
        /// To avoid crash in ROBO, Height value must be greater than the double of thickness.
        /// </summary>
        /// <param name="conflictingParameters">The list of parameters conflicting with the actual validator parameter.</param>
        /// <returns>
        ///   <c>true</c> if [is height valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // This is the same as requiring y2 < y3, which keeps the upper flange's underside
            // above the lower flange's top face.
            var isHeightValid = GetValue(_Height) > GetValue(_Thickness) * 2;
            conflictingParameters = isHeightValid
                ? null
                : new[]
                {
                    _Parameters[_Height],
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
                // Thickness appears in all three rules, so changing it re-runs every check.
                case _Thickness:
                    return new List<ParamValidator>
                    {
                        ValidateWidthLeft,
                        ValidateWidthRight,
                        ValidateHeight
                    };
            }

            // This is reached for any name other than the four handled above.
            throw new ArgumentException(string.Format("Unknown parameter: {0}", param.Name));
        } //End of GetValidators()
        #endregion

        #region Internal Methods
        /// <summary>
        /// Tries to create a Z-like profile from the given surface.
        /// </summary>
        /// <param name="geometry">ZLikeSharped-like material region geometry.</param>
        /// <returns>ParametricProfile if the creation of ZLikeSharped element is OK, if not null.</returns>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            // Nothing is read from the outline unless every constraint holds.
            if (!AreConstraintsMet(Constraints, geometry))
            {
                return null;
            }

            var widthLeft = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);
            // Segment 5 is the bottom edge, which is widthRight long.
            var widthRight = geometry[5].StartPoint.DistanceTo(geometry[5].EndPoint);
            var thickness = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
            // Segment 2 runs from the top down to the lower flange, so its length is height -
            // thickness. For example, 9.5 plus 0.5 gives a height of 10.
            var height = geometry[2].StartPoint.DistanceTo(geometry[2].EndPoint) + thickness;

            var parametricProfile = new ZProfileSharp();
            // The measured lengths are in centimetres and are converted to match the millimetre
            // parameters.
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
                // is set. 0 and 4 are the flange ends and must match in length; 2 and 6 are the
                // web faces and must also match.
                var constraints = new List<IGeometryConstraint>
                {
                    new SizeConstraint(Pattern.Count),
                    new AxisAlignmentConstraint(0, Vector2D.YAxis),
                    new SignedAngleConstraint(1, 2, new Radian(-Math.PI / 2)),
                    new SignedAngleConstraint(5, 6, new Radian(-Math.PI / 2)),
                    new LengthEqualityConstraint(0, 4),
                    new LengthEqualityConstraint(2, 6),
                    new ParallelismConstraint(0, 2),
                    new ParallelismConstraint(0, 4),
                    new ParallelismConstraint(0, 6),
                    new ParallelismConstraint(1, 3),
                    new ParallelismConstraint(1, 5),
                    new ParallelismConstraint(1, 7)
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
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D)
        };
        #endregion
    } //End of ZProfileSharp
} //End of namespace
