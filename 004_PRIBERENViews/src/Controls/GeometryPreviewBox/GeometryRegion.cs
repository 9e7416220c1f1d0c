/*
 * Holds outline data for 2D profiles: a GeometryRegion wraps one PathFigure, a
 * GeometryProfilSingle groups outer and inner regions, and GeometryProfilMore groups several
 * singles. Null constructor arguments become empty figures or lists, so the getters never return
 * null.
 */
namespace PRIBEREN.Views.Controls.GeometryPreviewBox;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

public class GeometryRegion
{
    private PathFigure _Outside;

    public GeometryRegion(PathFigure region)
    {
        _Outside = region ?? new PathFigure();
    }

    public PathFigure Outside
    {
        get { return _Outside; }
    }
    /// <summary>
    /// Returns the start point followed by the end point of each segment; arcs add only their end
    /// point, so their curvature is not sampled. A figure with no segments yields an empty
    /// collection, without even its start point.
    /// </summary>
    public PointCollection getPoints()
    {
        var myp = new PointCollection();
        if (_Outside.Segments.Count > 0)
        {
            myp.Add(new Point(_Outside.StartPoint.X, _Outside.StartPoint.Y));
            for (var b = 0; b < _Outside.Segments.Count; b++)
            {
                if (_Outside.Segments[b] is LineSegment myline)
                {
                    myp.Add(new Point(myline.Point.X, myline.Point.Y));
                }
                else
                {
                    var myarc = _Outside.Segments[b] as ArcSegment;
                    myp.Add(new Point(myarc.Point.X, myarc.Point.Y));
                }
            }


        }
        return myp;
    }
}

public class GeometryProfilSingle
{
    public String profilname;
    public int wo_liegt_teil;
    private ICollection<GeometryRegion> _Outsides;
    /// <summary>
    /// In the drawing code these regions are subtracted from the outer area, leaving holes.
    /// </summary>
    private ICollection<GeometryRegion> _Insides;
    public GeometryProfilSingle(ICollection<GeometryRegion> outside, ICollection<GeometryRegion> inside)
    {
        _Outsides = outside ?? new List<GeometryRegion>();
        _Insides = inside ?? new List<GeometryRegion>();
    }

    public ICollection<GeometryRegion> Outside
    {
        get { return _Outsides; }
    }

    public ICollection<GeometryRegion> Inside
    {
        get { return _Insides; }
    }


}
public class GeometryProfilMore
{
    public String profilname;
    public int wo_liegt_teil;
    private ICollection<GeometryProfilSingle> _Profiles;
    public GeometryProfilMore(ICollection<GeometryProfilSingle> lines)
    {
        _Profiles = lines ?? new List<GeometryProfilSingle>();
    }

    public ICollection<GeometryProfilSingle> Profile
    {
        get { return _Profiles; }
    }




}
