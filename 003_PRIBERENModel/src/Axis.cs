/*
 * Axis models a straight axis in 3D: a line segment with a unit normal, optional left and right
 * surface normals, an alignment and the angle between the surfaces on either side. Most tests
 * against other axes rest on ContainsPoint, which counts a point as on the axis within 0.02.
 * GetConnectionVertexType and GetConnectionVertex build on ContainsPoint. GetConnectionType
 * combines the vertex types of both axes into an L, T or cross join, and falls back to
 * IntersectWith for axes that touch nowhere. Coordinate systems, inverted copies and transformed
 * copies are derived from the same segment and normals, and the Id may be set only once.
 */
using System;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System.Security.Cryptography;
using PRIBEREN.Model.Enums;

namespace PRIBEREN.Model
{
    public class Axis
    {
        /// <summary>
        /// Classifies how ax1 meets ax2. For example, ax1's Start on ax2 and ax2's End on ax1 gives
        /// Start/End, which is an LJoin. ax1 ending inside ax2 gives Start/Middle, which is TJoinV.
        /// ax2 ending inside ax1 gives Middle/Start, which is TJoinH. A null axis gives None.
        /// </summary>
        public static AxisJoinType GetConnectionType(Axis ax1, Axis ax2)
        {
            if (ax1 == null || ax2 == null)
                return AxisJoinType.None;

            AxisPointType t1 = ax1.GetConnectionVertexType(ax2);

            switch (t1)
            {
                case AxisPointType.None:
                    {
                        // Neither axis has an endpoint on the other, so only a true crossing
                        // inside both segments counts.
                        var isect = ax1.IntersectWith(ax2);
                        if (!isect.IsNull())
                            return AxisJoinType.CrossJoin;

                        return AxisJoinType.None;
                    }

                case AxisPointType.Start:
                case AxisPointType.End:
                case AxisPointType.Middle:
                    {
                        // Once ax1 reports a vertex type, ax2's own query finds that point on
                        // itself, so t2 is never None here. A t2 of None would fall through to the
                        // exception below.
                        AxisPointType t2 = ax2.GetConnectionVertexType(ax1);

                        switch (t2)
                        {
                            case AxisPointType.Start:
                            case AxisPointType.End:
                                {
                                    if (t1 == AxisPointType.Middle)
                                        return AxisJoinType.TJoinH;
                                    return AxisJoinType.LJoin;
                                }

                            case AxisPointType.Middle:
                                {
                                    if (t1 != AxisPointType.Middle)
                                        return AxisJoinType.TJoinV;
                                    return AxisJoinType.CrossJoin;
                                }
                        }

                        break;
                    }
            }

            throw new Exception("Unknown connectionType");
        }


        /// <summary>
        /// Tolerance for direction comparisons and plane projections in GetConnectionKindTo and
        /// IsNeighbour.
        /// </summary>
        private const double epsilon = 0.00001;

        private readonly LineSegment3D _LineSegment;

        /// <summary>
        /// Distance within which a point counts as lying on the axis or coinciding with an
        /// endpoint.
        /// </summary>
        public static readonly double _TolerancePointOnAxis = 0.02;
        public const double _ToleranceCollinearity = 0.001;

        private AxisID _Id;

        #region Constructors

        public Axis(Point3D start, Point3D end, UnitVector3D normal)
            : this(start, end, normal, null, null, AxisAlignment.None)
        {
        }

        /// <summary>
        /// The axis a coordinate system of <see cref="GetCoordinateSystem"/> stands for: it starts at
        /// the origin and runs the given length against the z axis, with the y axis as its normal.
        /// </summary>
        public Axis(Matrix3D coordinateSystem, Millimeter length)
            : this(coordinateSystem.Origin,
                   coordinateSystem.Origin - coordinateSystem.ZAxis.Normalized() * length.ToCentimeter().Value,
                   new UnitVector3D(coordinateSystem.YAxis.X, coordinateSystem.YAxis.Y, coordinateSystem.YAxis.Z))
        {
        }

        /// <summary>
        /// Direction and Length are derived once from the two points. SurfaceAngle stays 180
        /// degrees unless both side normals are given. Otherwise CalculateSurfaceAngle turns the
        /// pair around Direction into an angle.
        /// </summary>
        public Axis(Point3D start, Point3D end, UnitVector3D normal, Vector3D? leftNormal, Vector3D? rightNormal, AxisAlignment alignment)
        {
            _LineSegment = new LineSegment3D(start, end);

            Direction = Start.VectorTo(End).AsUnitVector();
            Normal = normal;
            Length = Start.DistanceTo(End);

            LeftNormal = leftNormal;
            RightNormal = rightNormal;
            Alignment = alignment;
            Degree surfaceAngle = Degree.D180;
            if (leftNormal.HasValue && rightNormal.HasValue)
                surfaceAngle = CalculateSurfaceAngle(leftNormal.Value, rightNormal.Value, Direction.AsVector());

            SurfaceAngle = surfaceAngle;
        }

        #endregion

        /// <summary>
        /// Overwrites the geometry in place on the existing segment object, so every reference to
        /// this axis sees the new values. The Id is not copied and keeps its current value.
        /// </summary>
        public void CopyFrom(Axis other)
        {
            _LineSegment.StartPoint = other.Start;
            _LineSegment.EndPoint = other.End;
            Direction = other.Direction;
            Normal = other.Normal;
            LeftNormal = other.LeftNormal;
            RightNormal = other.RightNormal;
            Length = other.Length;
            Alignment = other.Alignment;
            SurfaceAngle = new Degree(other.SurfaceAngle.Value);
        }

        /// <summary>
        /// With ignoreNormal the segments are compared by GeometryEquals alone, and ignoreDirection
        /// is not passed on. Otherwise the check goes to the overload below, which also requires
        /// equal normals.
        /// </summary>
        public bool IsEqualTo(Axis other, bool ignoreDirection, bool ignoreNormal, double tol = 0.000001)
        {
            if (ignoreNormal)
                return _LineSegment.GeometryEquals(other._LineSegment, tol);
            return IsEqualTo(other, ignoreDirection, tol);
        }

        /// <summary>
        /// Normals must always match within tol. With ignoreDirection the axis also matches when
        /// Start and End are swapped. A Start that matches but an End that does not returns false
        /// at once, without trying the reversed pairing.
        /// </summary>
        public bool IsEqualTo(Axis other, bool ignoreDirection = false, double tol = 0.000001)
        {
            if (!Normal.Equals(other.Normal, tol))
                return false;

            if (ignoreDirection)
            {
                if (Start.Equals(other.Start, tol))
                {
                    if (!End.Equals(other.End, tol))
                        return false;
                    return true;
                }

                if (Start.Equals(other.End, tol))
                {
                    if (!End.Equals(other.Start, tol))
                        return false;
                    return true;
                }
            }

            if (!Start.Equals(other.Start, tol))
                return false;
            if (!End.Equals(other.End, tol))
                return false;

            return true;
        }

        /// <summary>
        /// Works out on which side of this axis another non-parallel axis starts, seen along
        /// Direction.
        /// </summary>
        public AxisAlignment GetConnectionKindTo(Axis other)
        {
            if (Direction.Equals(other.Direction, epsilon) || Direction.Equals(other.Direction.Negated(), epsilon))
                return AxisAlignment.None;

            // Projects onto the plane through Start that is perpendicular to Direction. One of the
            // other axis's endpoints must project onto Start, which means it lies on this axis's
            // infinite line.
            Plane p = new Plane(Start, Direction);
            Point3D s1p = p.Project(Start);
            Point3D s2p = p.Project(other.Start);
            Point3D e2p = p.Project(other.End);

            bool s1ps2p = s1p.Equals(s2p, epsilon);
            bool s1ps2e = s1p.Equals(e2p, epsilon);
            if (!s1ps2p && !s1ps2e)
                return AxisAlignment.None;

            // The vector from that shared point to the other endpoint's projection shows, in
            // cross-section, where the other axis leaves.
            Vector3D onPlane = s1ps2p ? s1p.VectorTo(e2p) : s1p.VectorTo(s2p);

            // The signed angle from Normal to that vector is measured around Direction. Near 0 or
            // near pi, the other axis runs along the normal, which gives Middle. A positive angle
            // gives Right and a negative one gives Left.
            double signedAngle = Normal.AsVector().SignedAngleTo(onPlane, Direction.AsVector());
            if (Math.Abs(signedAngle) < epsilon || Math.Abs(signedAngle - Radian.RPi.Value) < epsilon)
                return AxisAlignment.Middle;

            if (signedAngle > 0)
                return AxisAlignment.Right;
            return AxisAlignment.Left;
        }

        #region Properties and Methods

        public Point3D Start
        {
            get { return _LineSegment.StartPoint; }
        }

        public Point3D End
        {
            get { return _LineSegment.EndPoint; }
        }

        public UnitVector3D Direction { get; private set; }
        public UnitVector3D Normal { get; private set; }
        public Vector3D? LeftNormal { get; private set; }
        public Vector3D? RightNormal { get; private set; }
        public double Length { get; private set; }
        public Degree SurfaceAngle { get; private set; }
        public AxisAlignment Alignment { get; private set; }

        public virtual bool IsStatic
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot move this axis by changing the segment they get back.
        /// </summary>
        public LineSegment3D AsLineSegment()
        {
            return _LineSegment.Copy() as LineSegment3D;
        }

        public bool IsCollinearTo(Axis other, double tolerance)
        {
            return _LineSegment.IsCollinearTo(other._LineSegment, tolerance);
        }

        public bool IsCollinearTo(LineSegment3D other, double tolerance)
        {
            return _LineSegment.IsCollinearTo(other, tolerance);
        }

        /// <summary>
        /// Reading the Id before a derived class has assigned it throws. Assigning it a second time
        /// throws as well.
        /// </summary>
        public AxisID Id
        {
            get
            {
                if (_Id == null)
                    throw new InvalidOperationException("AxisId is empty");
                return _Id;
            }

            protected set
            {
                if (_Id == null)
                    _Id = value;
                else
                    throw new InvalidOperationException("Cannot overwrite id");
            }
        }

        /// <summary>
        /// The endpoint checks come before the segment test so that points just past an end, but
        /// within 0.02 of it, still count.
        /// </summary>
        public bool ContainsPoint(Point3D point)
        {
            if (Start.Equals(point, _TolerancePointOnAxis))
                return true;
            if (End.Equals(point, _TolerancePointOnAxis))
                return true;

            return _LineSegment.Contains(point, _TolerancePointOnAxis);
        }

        /// <summary>
        /// Own endpoints are tested before the other axis's endpoints. When an endpoint of this
        /// axis lies on the other one, the result is Start or End, even if the other axis also ends
        /// on this one.
        /// </summary>
        public AxisPointType GetConnectionVertexType(Axis other)
        {
            if (other.ContainsPoint(Start))
                return AxisPointType.Start;
            if (other.ContainsPoint(End))
                return AxisPointType.End;

            if (ContainsPoint(other.Start))
                return AxisPointType.Middle;
            if (ContainsPoint(other.End))
                return AxisPointType.Middle;

            return AxisPointType.None;
        }

        /// <summary>
        /// Uses the same order of tests as GetConnectionVertexType, so the point returned matches
        /// the type reported there. Point3D.Null means the axes do not touch.
        /// </summary>
        public Point3D GetConnectionVertex(Axis other)
        {
            if (other.ContainsPoint(Start))
                return Start;
            if (other.ContainsPoint(End))
                return End;

            if (ContainsPoint(other.Start))
                return other.Start;
            if (ContainsPoint(other.End))
                return other.End;

            return Point3D.Null;
        }


        /// <summary>
        /// A shared vertex found within 0.02 wins. Failing that, an intersection point is returned
        /// only for non-collinear segments whose four endpoints lie in one plane within 1e-6. That
        /// point must also lie within 1e-6 of both segments.
        /// </summary>
        public Point3D IntersectWith(Axis other)
        {
            var vertex = GetConnectionVertex(other);
            if (!vertex.IsNull())
                return vertex;
            var axisLine = this.AsLineSegment();
            var otherLine = other.AsLineSegment();

            if (axisLine.IsCollinearTo(otherLine, 0.000001))
            {
                // they are collinear and cannot intersect
            }
            else
            {
                Point3D[] lPoints = new Point3D[] { axisLine.StartPoint, axisLine.EndPoint, otherLine.StartPoint, otherLine.EndPoint };
                var pl = Helper.PlaneFromPoints(lPoints, 0.000001);
                if (pl != null && CheckDistanceToPlane(pl, lPoints))
                {
                    Point3D intersection = Helper.LineLineIntersection(axisLine.StartPoint, axisLine.Direction, otherLine.StartPoint, otherLine.Direction);
                    if (intersection.IsNull())
                    {
                        // point not computable
                        return Point3D.Null;
                    }
                    else
                    {
                        if ((axisLine.DistanceTo(intersection) < 0.000001) && (otherLine.DistanceTo(intersection) < 0.000001))
                        {
                            return intersection;
                        }
                    }
                }
            }
            return Point3D.Null;

            // Rejects skew segments: the fitted plane only counts if every endpoint lies on it.
            bool CheckDistanceToPlane(Plane pl, Point3D[] pointsToCheck)
            {
                foreach (var p in pointsToCheck)
                {
                    if (pl.AbsoluteDistanceTo(p) > 0.000001)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Measures from End when the point coincides with Start, so the vector never collapses to
        /// zero length at the start.
        /// </summary>
        public UnitVector3D GetDirectionTo(Point3D other)
        {
            if (Start.Equals(other, _TolerancePointOnAxis))
            {
                return End.VectorTo(other).AsUnitVector();
            }
            return Start.VectorTo(other).AsUnitVector();
        }

        /// <summary>
        /// Swaps the endpoints, swaps the side normals and mirrors the alignment, because left and
        /// right trade places when the axis is reversed. The normal and SurfaceAngle stay the same,
        /// and the Id is not carried over.
        /// </summary>
        public virtual Axis InvertedCopy()
        {
            return new Axis(End, Start, Normal, RightNormal, LeftNormal, Invert(Alignment));
        }

        /// <summary>
        /// x points against Direction, and y is Normal crossed with x. z is then recomputed as x
        /// crossed with y, so the three axes are orthogonal even if Normal was not exactly
        /// perpendicular to Direction. The vectors are handed to Matrix3D in the order y, z, x.
        /// </summary>
        public Matrix3D GetCoordinateSystem()
        {
            UnitVector3D xAxis = Direction.Negated();
            UnitVector3D zAxis = Normal;
            UnitVector3D yAxis = zAxis.VectorProduct(xAxis);
            zAxis = xAxis.VectorProduct(yAxis);

            return new Matrix3D(Start, yAxis.AsVector(), zAxis.AsVector(), xAxis.AsVector());
        }

        public bool IsNeighbour(Axis other)
        {
            return _LineSegment.IsNeighbour(other._LineSegment, epsilon);
        }

        /// <summary>
        /// The sign comes from the projection onto Direction. A point 5 units behind Start gives -5
        /// in millimetres, and a point on the perpendicular through Start counts as positive.
        /// </summary>
        public Millimeter SignedDistanceToStart(Point3D point)
        {
            Millimeter distance = Start.DistanceTo(point).ToMillimeter();
            Vector3D connection = Start.VectorTo(point);
            int sign = (connection.ScalarProduct(Direction.AsVector()) >= 0) ? +1 : -1;
            return distance * sign;
        }

        public UnitVector3D GetNeighbourSurfaceNormal(GlassAlignment side)
        {
            switch (side)
            {
                case GlassAlignment.BOTH:
                    return Normal;
                // A surface's loop names the side it lies on as TOP (left of the axis) or BOTTOM
                // (right of it).
                case GlassAlignment.LEFT:
                case GlassAlignment.TOP:
                    if (LeftNormal.HasValue)
                        return LeftNormal.Value.AsUnitVector();
                    return  Normal;
                   
                case GlassAlignment.RIGHT:
                case GlassAlignment.BOTTOM:
                    if (RightNormal.HasValue)
                        return RightNormal.Value.AsUnitVector();
                    return Normal;
                default:
                    throw new NotImplementedException("unknown glass alignment");
            }
        }

        /// <summary>
        /// The result is pi plus the signed angle from the right normal to the left one around
        /// axisDir, wrapped into the non-negative range. Equal normals give 180 degrees, the flat
        /// case. A signed angle of +pi/2 gives 270 degrees.
        /// </summary>
        public static Degree CalculateSurfaceAngle(
            Vector3D leftNormal,
            Vector3D rightNormal,
            Vector3D axisDir)
        {
            double signedAngle = rightNormal.SignedAngleTo(leftNormal, axisDir);
            
            Radian angle = Radian.RPi + new Radian(signedAngle);
            if (angle.Value < 0)
                angle += Radian.RPi2;

            return angle.ToDegree();
        }

        /// <summary>
        /// The alignment names the side opposite the only face present. A left face alone gives
        /// Right, a right face alone gives Left, both give Middle, and neither gives None.
        /// </summary>
        public static AxisAlignment GetAlignment(bool hasLeftFace, bool hasRightFace)
        {
            if (hasLeftFace && hasRightFace)
            {
                return AxisAlignment.Middle;
            }

            if (hasLeftFace)
            {
                return AxisAlignment.Right;
            }
            if (hasRightFace)
            {
                return AxisAlignment.Left;
            }

            return AxisAlignment.None;
        }

        protected static AxisAlignment Invert(AxisAlignment alignment)
        {
            switch (alignment)
            {
                case AxisAlignment.Left:
                    return AxisAlignment.Right;
                
                case AxisAlignment.Right:
                    return AxisAlignment.Left;
                
                default:
                    return alignment;
            }
        }

        /// <summary>
        /// dirV is turned so that it points away from the horizontal axis, whichever end of the
        /// vertical axis sits on it. A positive signed angle from dirH to dirV around the
        /// horizontal axis's normal means LEFT.
        /// </summary>
        public static GlassAlignment GetTJoinV_Aligment(Axis axJoinH, Axis axJoinV)
        {
            UnitVector3D dirH = axJoinH.Direction;
            UnitVector3D dirV = axJoinH.ContainsPoint(axJoinV.Start) ?
                axJoinV.Direction : axJoinV.Direction.Negated();

            if (dirH.SignedAngleTo(dirV, axJoinH.Normal) > 0)
                return GlassAlignment.LEFT;
            return GlassAlignment.RIGHT;
        }

        /// <summary>
        /// Builds a new axis, so Direction, Length and SurfaceAngle are recomputed from the
        /// transformed points and normals. Alignment is kept as it is, and the Id is not carried
        /// over.
        /// </summary>
        public Axis Transformed(Matrix3D transformation)
        {
            return new Axis(Start.Transformed(transformation),
                End.Transformed(transformation),
                Normal.Transformed(transformation),
                LeftNormal?.Transformed(transformation),
                RightNormal?.Transformed(transformation),
                Alignment);
        }
        #endregion
    }
}
