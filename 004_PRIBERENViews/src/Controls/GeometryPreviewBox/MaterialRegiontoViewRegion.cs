/*
 * Draws 2D material profiles as filled, outlined paths on a Canvas. DrawRegion2Dmore pools the
 * points of every item to compute one shared fit, so all profiles use the same scale and offset.
 * computeDrawingData stores that fit in the fields getProfilMatrix reads, so it must run before
 * DrawProfile2D. Each item's profile is split into one outer region and inner regions, combined as
 * outer minus inner, mapped through the fit matrix and a Y flip, and added as a Path. Per-item
 * colours overwrite those set through setColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using PRIBEREN.ViewModels.Core;
namespace PRIBEREN.Views.Controls.GeometryPreviewBox;
class MaterialRegiontoViewRegion
{
    private double centerx = 0;
    private double centery = 0;
    private double deltax = 0;
    private double deltay = 0;
    private double grafic_scale = 1;
    private Color _background;
    private Color _out_color;
    private Color _fill_color;
    /// <summary>
    /// Dash length for the next path drawn; 0 gives solid lines.
    /// </summary>
    private double _dash_type;
    internal MaterialRegiontoViewRegion()
    {

    }
    public void setColor(Color back, Color outside, Color fill)
    {
        _background = back;
        _out_color = outside;
        _fill_color = fill;
    }

    public bool DrawRegion2Dmore(Canvas drawing, IEnumerable<GeometryPreviewItem> allProfiles)
    {
        if (drawing == null) return false;
        if (allProfiles == null) return false;
        if (allProfiles.Count() == 0) return false;

        // The canvas is cleared before the per-item checks below, so a later false return can
        // leave it with no paths.
        ClearCanvas(drawing);
        var myprofmore = new Point3DCollection();
        foreach (var a in allProfiles)
        {
            if (a.Geometry == null) return false;
            foreach (var x in MaterialtoProfil.CreatePointCollection(a.Geometry)) myprofmore.Add(x);
        }

        if (myprofmore.Count == 0) return false;
        var myminMax = MaterialtoProfil.GetMinMax(myprofmore);

        // The shared fit is computed once from the pooled points of all items, before any drawing.
        this.computeDrawingData(drawing, myminMax, 0);

        foreach (var a in allProfiles)
        {
            var prof = getProfilfromRegion(a.Geometry);
            // Items whose material yields no regions are skipped without failing the call.
            if (prof != null)
            {
                var myinvent = getInventorOutside(prof);
                _out_color = a.Color;
                _fill_color = a.FillColor;
                // Dash length grows with the fit scale: a scale of 1.8 gives 0.18.
                if (a.LineType == GeometryPreviewItem.Dashtype.Special) _dash_type = 0.1 * grafic_scale;
                else _dash_type = 0;
                DrawProfile2D(drawing, myinvent);

            }

        }
        return true;
    }

    private void ClearCanvas(Canvas canvas)
    {
        // Only Path children are removed; other children remain. ToList takes a snapshot, because
        // removing from Children while enumerating it would fail.
        foreach (var path in canvas.Children.OfType<Path>().ToList())
        {
            canvas.Children.Remove(path);
        }
    }
    public bool DrawProfile2D(Canvas drawing, GeometryProfilMore profilmore)
    {
        // Flips Y for screen coordinates: y' = height − y, so with height 300 a model Y of 0 lands
        // on the bottom row at 300.
        var MatTrans = new Matrix
        {
            M11 = 1,
            M12 = 0,
            M22 = -1,
            M21 = 0,
            OffsetX = 0,
            OffsetY = drawing.ActualHeight
        };//negative because computermath, reflects xachse;
        Brush brush_m = new SolidColorBrush(_out_color);
        Brush brush_2 = new SolidColorBrush(_fill_color);
        // The fit matrix applies first, the flip second.
        Matrix myM = this.getProfilMatrix() * MatTrans;
        CombinedGeometry complgrafic = this.createwpfProfil(profilmore, myM, grafic_scale);
        if (complgrafic != null) AddDrawing(drawing, complgrafic, brush_m, brush_2);

        return true;
    }
    /// <summary>
    /// Maps a model point p to (p + centre) × scale + delta; in WPF matrix products the left factor
    /// applies first.
    /// </summary>
    private Matrix getProfilMatrix()
    {
        var translmat_center = new Matrix
        {
            
        };
        translmat_center.Translate(this.centerx, this.centery);

        var translmat_delta = new Matrix();
        translmat_delta.Translate(this.deltax, this.deltay);

        var scalemat = new Matrix();
        scalemat.Scale(this.grafic_scale, this.grafic_scale);

        Matrix centermat = translmat_center * scalemat;

        return centermat * translmat_delta;
    }
    /// <summary>
    /// Fits the bounding box, taking minmax[0] as the lower corner and minmax[1] as the upper, into
    /// 90% of the canvas using the smaller of the width and height ratios; both branches set the
    /// offsets the same way and differ only in which ratio is scaled. With a 100×100 profile on a
    /// 400×200 canvas the height ratio 2 wins, the scale becomes 1.8, and the deltas centre the
    /// 180×180 drawing at x 110 to 290 and y 10 to 190.
    /// </summary>
    public void computeDrawingData(Canvas drawing1, Point3DCollection minmax, double thickness)
    {
        double myh = drawing1.ActualHeight;
        double myw = drawing1.ActualWidth;
        double oberkante = 0;
        double seitenkante = 0;
        double profilbreite = minmax[1].X - minmax[0].X;
        double profilhöhe = minmax[1].Y - minmax[0].Y;
        double x1 = myw / profilbreite;
        double y1 = myh / profilhöhe;
        if (x1 > y1)
        {
            this.grafic_scale = y1 * 0.9;
            this.centerx = profilbreite / 2;
            oberkante = minmax[0].X + minmax[1].X;

            this.deltax = (myw - oberkante * this.grafic_scale - profilbreite * this.grafic_scale) / 2;
            this.deltay = -((profilhöhe * this.grafic_scale - seitenkante - myh) / 2);

        }
        else
        {
            this.grafic_scale = x1 * 0.9;
            this.centerx = profilbreite / 2;
            oberkante = minmax[0].X + minmax[1].X;

            this.deltax = (myw - oberkante * this.grafic_scale - profilbreite * this.grafic_scale) / 2;
            this.deltay = -((profilhöhe * this.grafic_scale - seitenkante - myh) / 2);

        }
        this.centery = -(minmax[0].Y);

    }
    public void AddDrawing(Canvas drawing1, CombinedGeometry comb_profil, Brush linecolor, Brush fillcolor)
    {

        Path path = new()
        {
            Stroke = linecolor,
            Fill = fillcolor,
            StrokeThickness = 1,
            Data = comb_profil,
            Margin = new Thickness(0),
        };
        // A single dash entry gives dashes and gaps of equal length, measured in stroke
        // thicknesses.
        if (_dash_type > 0) path.StrokeDashArray = new DoubleCollection { _dash_type };
        drawing1.Children.Add(path);
    }
    public GeometryProfilMore getInventorOutside(GeometryProfilSingle inventorRegion)
    {
        var mygeo = new List<GeometryProfilSingle> { inventorRegion };
        return new GeometryProfilMore(mygeo);
    }
    /// <summary>
    /// Builds the union of outer regions minus the union of inner regions, with the fit matrix set
    /// as the geometry's transform so the figures stay in model units. Every non-empty inner figure
    /// goes into one shared PathGeometry, so the inner side covers all of them; profiles from
    /// createProfilSingle carry exactly one outer region.
    /// </summary>
    public CombinedGeometry createwpfProfil(GeometryProfilMore profil, Matrix mat, double grafic_scale)
    {
        CombinedGeometry _Drawing = new();
        CombinedGeometry _DrawingOutsides = new();
        CombinedGeometry _DrawingInsides = new();
        for (int a = 0; a < profil.Profile.Count; a++)
        {
            var notfirst = true;
            var mypath = new PathGeometry();
            var myprofile = profil.Profile.ElementAt(a);
            for (int u = 0; u < myprofile.Outside.Count; u++)
            {
                mypath = new PathGeometry();
                var myregion = myprofile.Outside.ElementAt(u);
                if (myregion.Outside.Segments.Count > 0) mypath.Figures.Add(myregion.Outside);

                if (notfirst)
                {
                    notfirst = false;
                    _DrawingOutsides.Geometry1 = mypath;
                    _DrawingOutsides.GeometryCombineMode = GeometryCombineMode.Union;
                }
                else _DrawingOutsides.Geometry2 = mypath;

            }
            notfirst = true;
            var mypath1 = new PathGeometry();
            for (int u = 0; u < myprofile.Inside.Count; u++)
            {
                var myregion = myprofile.Inside.ElementAt(u);
                if (myregion.Outside.Segments.Count > 0)
                {
                    mypath1.Figures.Add(myregion.Outside);
                    if (notfirst)
                    {
                        notfirst = false;
                        _DrawingInsides.Geometry1 = mypath1;
                        _DrawingInsides.GeometryCombineMode = GeometryCombineMode.Union;
                    }
                    else _DrawingInsides.Geometry2 = mypath1;
                }
            }


        }
        _Drawing.GeometryCombineMode = GeometryCombineMode.Exclude;
        var mat_trans = new MatrixTransform(mat);

        _Drawing.Transform = mat_trans;
        _Drawing.Geometry1 = _DrawingOutsides;
        _Drawing.Geometry2 = _DrawingInsides;
        return _Drawing;

    }

    /// <summary>
    /// Splits regions by bounding-box area: the largest becomes the outer boundary and the rest
    /// become inner regions. Boxes of 10×5 and 2×2 give areas 50 and 4, so the first is outer. The
    /// strict comparison keeps the first of equal areas, and the start value −1 lets even a
    /// zero-area region be chosen. Returns null when there are no regions.
    /// </summary>
    private GeometryProfilSingle createProfilSingle(MaterialtoProfil graf2d)
    {
        var mypfade = graf2d.createMaterialRegions();
        if (mypfade == null || mypfade.Count == 0) return null;
        var profilsegents = new List<GeometryRegion>();
        var inner = new List<GeometryRegion>();
        if (mypfade.Count == 1) profilsegents.Add(mypfade[0]);
        else
        {
            var mymin = -1.0;
            GeometryRegion pfadsegents = null;
            foreach (var a in mypfade)
            {
                var mypts = MaterialtoProfil.GetMinMax(MaterialtoProfil.GetRegionPoints(a));
                var w1 = Math.Abs(mypts[1].X - mypts[0].X);
                var h1 = Math.Abs(mypts[1].Y - mypts[0].Y);
                if (w1 * h1 > mymin)
                {
                   pfadsegents = a;
                    mymin = w1 * h1;
                }
            }
            foreach (var a in mypfade)
            {

                if (a != pfadsegents) inner.Add(a);
            }
            profilsegents.Add(pfadsegents);

        }
        return new GeometryProfilSingle(profilsegents, inner);
    }

    private GeometryProfilSingle getProfilfromRegion(Model.Geometry.MaterialProfile mymat )
    {
        var mygraf = new MaterialtoProfil(mymat);
        return this.createProfilSingle( mygraf);
    }

}
