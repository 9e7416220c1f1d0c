/*
 * Static helpers that turn model geometry into drawing instructions for a Gdx object. They cover
 * flag words that carry a colour mode in bits 8 to 11, view matrices built from compass-letter
 * directions or the current UCS, and a 2D fit-to-window matrix with a flipped y axis. The hatch
 * and linetype routines cut geometry into dashes and hatch lines: bravatec_gdx_pattern_test can
 * load the pattern lines that bravatec_gdx_image_reg_hatch2 consumes. That method sweeps parallel
 * copies of each pattern line across a region and clips every copy through
 * bravatec_gdx_pattern_break_pts. The image functions read their input from DtaFilePointer files
 * and configuration keys such as *PANEL_EDIT* or *WALL_EDIT*, and write into a Gdx or a
 * GdxInterface display list. The class has no fields, so no state is kept between calls except
 * what is written back to files or configuration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using DalreLor;
using PRIBEREN.ViewModels.GdxFolder;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// Zusammen gruppierte statische Methoden für class Gdx und abhängige Funktionen 
    /// </summary>
    public class GdxBasics
    {
        /// <summary>
        /// Erzeugen der Flag-Variable zur zweckorientierten Definition des Anzeigemodus
        /// </summary>
        /// <param name="cmode">
        ///  Anzeigemodus der Attributs-Farben
        ///  0 = Farbe0 ist Original
        ///  1 = Farbe1 ist Original
        ///  2 = COLOR_MONO
        ///  3 = COLOR_OTHER
        /// </param>
        /// <returns>
        /// 32-bit Flag-Variable  
        /// </returns>
        public static uint flag_make(Gdx.color cmode)
        {
            // Shifts the colour mode into bits 8 to 11 and masks with 3840 (0xF00), so only its
            // low four bits survive and every other bit of the result is zero. Example: cmode 3
            // gives 3 << 8 = 768. color_index reads this field back.
            return (uint)((int)cmode << 8) & 3840;
        }

        /// <summary>
        /// Erzeugen der Flag-Variable zur zweckorientierten Definition des Anzeigemodus
        /// </summary>
        /// <param name="flag">
        /// 32-bit Flag-Variable, Ergebnis von gdx_flag_make
        /// </param>
        /// <param name="cmode">
        ///  Anzeigemodus der Attributs-Farben
        ///  0 = Farbe0 ist Original
        ///  1 = Farbe1 ist Original
        ///  2 = COLOR_MONO
        ///  3 = COLOR_OTHER
        /// </param>
        /// <returns>
        /// 32-bit Flag-Variable  
        /// </returns>
        public static uint flag_make(uint flag, Gdx.color cmode)
        {
            // Keeps bits 0 to 7 of the given flag (mask 255) and replaces bits 8 to 11 with the
            // colour mode. Bits 12 and up of the old flag are dropped. Example: flag 0x1234 with
            // cmode 2 gives 0x34 | 0x200 = 0x234.
            return (flag & 255) | (((uint)cmode << 8) & 3840);
        }

        /// <summary>
        /// Herausziehen des Anzeigemodus aus einer zweckorientierten 32-bit Flag-Variable
        /// </summary>
        /// <param name="flag">
        /// 32-bit Flag-Variable 
        /// </param>
        /// <returns>
        /// Anzeigemodus der Attributs-Farben
        ///  0 = Farbe0
        ///  1 = Farbe1
        ///  2 = COLOR_MONO
        ///  3 = COLOR_OTHER
        /// </returns>      
        public static Gdx.color color_index(uint? flag)
        {
            // A null flag means no flag word was given, so the caller gets COLOR_PARM instead of a
            // mode decoded from bits.
            if (!flag.HasValue)
                return Gdx.color.COLOR_PARM;
            // Reverses flag_make: masks bits 8 to 11 and shifts them down, so a flag built by
            // flag_make with a mode from 0 to 15 yields that mode again. Example: 0x234 gives 2.
            return (Gdx.color)((flag & 0xF00) >> 8);
        }

        /// <summary>
        /// View-Richtung des aktuellen UCS-Koordinatensystem als Zeichenachse für x-, y- und z-Richtung
        /// </summary>
        /// <param name='view'>
        ///  Viewrichtungs-Kürzel, die die View-Richtung bezeichnet:  
        ///   'N' : View-Richtung ist Norden
        ///   'O' : View-Richtung ist Osten
        ///   'S' : View-Richtung ist Süden
        ///   'W' : View-Richtung ist Westen
        ///   'NO': View-Richtung ist Nordost, entspricht 'NE'
        ///   'NW': View-Richtung ist Nordwest
        ///   'SO': View-Richtung ist Südost, entspricht 'SE'
        ///   'SW': View-Richtung ist Südwest
        /// </param>
        /// <returns>
        /// Zeichenachse
        /// </returns>
        /// <remarks>
        /// Geht von einem rechtsdrehenden UCS-Koordinatensystem aus:
        /// x-Richtung geht nach Osten, y-Richtung geht nach Norden, z-Richtung nach oben.
        /// </remarks>
        public static Vector3d bravatec_gdx_view_vdir_get(string view)
        {
            // Starts at +Z, which is also the result for any string not matched below, including
            // null, an empty string and lower-case codes, because == compares strings exactly. 'E'
            // is accepted as an alias of 'O', and 'U' returns -Z; neither appears in the parameter
            // list above.
            Vector3d vdir = new Vector3d(0, 0, 1);
            // The diagonal views are not normalized and have a z component of 1, so they look at
            // the model from above at an angle. Their length is sqrt(3). Callers normalize later,
            // as bravatec_g_mtx_view_get does.
            if (view == "SW")
                vdir.set(-1, -1, 1);
            else if (view == "SO" || view == "SE")
                vdir.set(1, -1, 1);
            else if (view == "NO" || view == "NE")
                vdir.set(1, 1, 1);
            else if (view == "NW")
                vdir.set(-1, 1, 1);
            else if (view == "N")
                vdir = Vector3d.kYAxis;
            else if (view == "S")
                vdir = new Vector3d(0, -1, 0);
            else if (view == "O" || view == "E")
                vdir = Vector3d.kXAxis;
            else if (view == "W")
                vdir = new Vector3d(-1, 0, 0);
            else if (view == "U")
                vdir = new Vector3d(0, 0, -1);
            // The axis views N, S, O/E and W are horizontal unit vectors with z = 0. Only the
            // diagonal views combine a horizontal and a vertical part.
            return vdir;
        }

        /// <summary>
        /// Ermittelt eine Projektions-Transformationsmatrix mit der aktuellen Viewrichtung, 
        /// wobei die Auto-Koordinate den Ursprung darstellt
        /// </summary>
        /// <param name='vdir'>
        /// Viewrichtung oder deren Kürzel 'N','O','S' 'W', 'NW, 'NO', 'SW' oder 'SO'
        /// </param>
        /// <returns>
        /// Projektions-Transformationsmatrix
        /// </returns>
        /// <remarks>
        /// Es wird der Nullpunkt des gewählten Koordinatensystems als View-Point verwendet.
        /// </remarks>
        public static Matrix3d bravatec_g_mtx_view_dir(string vdir)
        {
            // Uses the coordinate origin as view point and forwards to the two-argument overload.
            return bravatec_g_mtx_view_dir(vdir, Point3d.kOrigin);
        }

        /// <summary>
        /// Ermittelt eine Projektions-Transformationsmatrix mit den übergebenen Parametern
        /// </summary>
        /// <param name='vdir'>
        /// Viewrichtung
        /// </param>
        /// <param name="vctr">
        /// Viewpoint / Blickpunkt
        /// </param>
        /// <returns>
        /// Projektions-Transformationsmatrix
        /// </returns>
        public static Matrix3d bravatec_g_mtx_view_dir(string vdir, Point3d vctr)
        {
            // Converts the letter code with bravatec_gdx_view_vdir_get and hands the resulting
            // direction, unnormalized for diagonals, together with the view point and true, to
            // Main.gMtxView. This path does not go through bravatec_g_mtx_view_get of this class.
            return Main.gMtxView(bravatec_gdx_view_vdir_get(vdir), vctr, true);
        }

        /// <summary>
        /// Ermittelt eine Projektions-Transformationsmatrix mit den übergebenen Parametern
        /// </summary>
        /// <param name='vdir'>
        /// Viewrichtung
        /// </param>
        /// <param name="vctr">
        /// Viewpoint / Blickpunkt
        /// </param>
        /// <param name="wcs">
        ///  true  = Koordinaten sind WCS
        ///  false = Koordinaten sind UCS
        /// </param>
        /// <returns>
        /// Projektions-Transformationsmatrix
        /// </returns>
        public static Matrix3d bravatec_g_mtx_view_get(Vector3d vdir, Point3d vctr, bool wcs)
        {
            // Builds a frame whose origin is the view point and whose z axis is the normalized
            // view direction, then returns its inverse. The result therefore maps world points
            // into view coordinates, where x and y span the drawing plane and z runs along the
            // view direction.
            Matrix3d mtxView = new Matrix3d();
            Matrix3d mtx = new Matrix3d();

            // Z Achse des UCS Koordinatensystems
            Matrix3d mtxWcs = new Matrix3d();
            // The UCS matrix is read from AppPtr on every call. Its z axis, and the matrix itself,
            // are used only when wcs is false.
            AppPtr.ucsMtx(ref mtxWcs);
            Vector3d z = mtxWcs.axis(Main.Z);

            // Wenn die Koordinaten nicht im WCS gegeben sind, wird vom UCS-System ausgegangen
            Point3d ctr = new Point3d();
            // The view centre is also fetched on every call, even when wcs is true and it is not
            // needed.
            AppPtr.viewCtr(ref ctr);    // Ansichtsmittelpunkt
            // With wcs false, both caller arguments are discarded. The direction becomes the UCS z
            // axis and the view point becomes the current view centre, each passed through the UCS
            // matrix.
            if (!wcs)
            {
                vdir = z;
                vdir.transformBy(mtxWcs);
                vctr = ctr;
                vctr.transformBy(mtxWcs);
            }

            Vector3d _x, _y;
            Vector3d _z = vdir.normal();
            // When the direction is within 0.01 per component of +Z or -Z, its cross product with
            // +Z (multiply is used as the cross product below) would be near zero and could not be
            // normalized. In that case the x axis is set directly: +X for +Z, -X for -Z. Example:
            // view 'S' gives _z = (0,-1,0), which goes to the else branch, where Z × _z = (1,0,0).
            if ((Math.Abs(0.0 - _z.x) <= 0.01) && (Math.Abs(0.0 - _z.y) <= 0.01) && (Math.Abs(1.0 - _z.z) <= 0.01))
                _x = Vector3d.kXAxis;
            else if ((Math.Abs(0.0 - _z.x) <= 0.01) && (Math.Abs(0.0 - _z.y) <= 0.01) && (Math.Abs(-1.0 - _z.z) <= 0.01))
                _x = new Vector3d(-1, 0, 0);
            else
                _x = (Vector3d.kZAxis.multiply(_z)).normal();

            // _y completes a right-handed frame as _z × _x. For view 'S' this is (0,-1,0) ×
            // (1,0,0) = (0,0,1), so screen x runs east and screen y runs up. Because _z was
            // normalized, the √3 length of a diagonal such as 'SW' makes no difference.
            _y = _z.multiply(_x).normal();

            // vctr becomes the origin of the frame, so after the inverse the view point lands at
            // (0,0,0) in view coordinates.
            mtxView.setCoordSystem(vctr, _x, _y, _z);
            return mtxView.inverse();
        }

        /// <summary>
        /// 2D-Viewtransformationsmatrix zur Umsetzung der räumlichen Modell-Koordinaten in Bildschirm-
        /// Koordinaten für einen HLR-Viewport eines Grafikbildschirms mit (Basis-)Mittelpunkt in der linken,
        /// oberen Ecke.
        /// </summary>
        /// <param name='pMin'>
        /// Minimum-Punkt des MFC-Rechtecks
        /// </param>
        /// <param name='pMax'>
        /// Maximum-Punkt des MFC-Rechtecks
        /// </param>
        /// <param name='height'>
        /// Bildschirm-Höhe in Punkten
        /// </param>
        /// <param name='width'>
        /// Bildschirm-Breite in Punkten
        /// </param>
        /// <returns>
        /// Kombinierte 2D-Transformationsmatrix
        /// </returns>
        public static Matrix3d getViewMtx(Point3d pMin, Point3d pMax, int height, int width)
        {
            // Default margin 0.05: the rectangle grows on each side by 5% of its larger extent.
            return getViewMtx(pMin, pMax, height, width, 0.05);
        }

        /// <summary>
        /// Erweiterte 2D-Viewtransformationsmatrix zur Umsetzung der räumlichen Modell-Koordinaten in Bildschirm-
        /// Koordinaten für einen HLR-Viewport eines Grafikbildschirms mit (Basis-)Mittelpunkt in der linken,
        /// oberen Ecke.
        /// </summary>
        /// <param name='pMin'>
        /// Minimum-Punkt des MFC-Rechtecks
        /// </param>
        /// <param name='pMax'>
        /// Maximum-Punkt des MFC-Rechtecks
        /// </param>
        /// <param name='height'>
        /// Bildschirm-Höhe in Punkten
        /// </param>
        /// <param name='width'>
        /// Bildschirm-Breite in Punkten
        /// </param>
        /// <param name="oversize">
        /// Vergrößerung des Rechtecks, z. B. oversize = 0.05 macht das Rechteck um 5% größer
        /// </param>
        /// <returns>
        /// Kombinierte 2D-Transformationsmatrix
        /// </returns>
        /// <remarks>
        /// Die Funktion bestimmt Translation und Skalierung einer 2D-Transformationsmatrix 
        /// für eine Modell-Fläche in Fenster-Koordinaten, sodass das Rechteck das Fenster füllt. 
        /// Die Y-Achse wird gespiegelt, damit der Ursprung oben links liegt. 
        /// Fuer das Windows-Bildschirmfenster entspricht (0,0) der oberen linken Ecke eines Viewports.
        /// </remarks>
        public static Matrix3d getViewMtx(Point3d pMin, Point3d pMax, int height, int width, double oversize)
        {
            // Falls keine Fenster-Abmessungen angegeben sind, werden Default-Werte verwendet
            if (height == 0) height = 240;
            // Zero window sizes are replaced by 320 wide and 240 high. Nonzero sizes, negative
            // ones included, are used as given.
            if (width == 0) width = 320;

            // Puffer, damit die Rechteck-Spitzen auch noch zu sehen sind
            double offset = oversize * Math.Max(pMax.x - pMin.x, pMax.y - pMin.y);
            // The margin is a single value, taken from the larger of the x and y extents and added
            // on every side, z included. Example: pMin (0,0), pMax (100,50) and oversize 0.05 give
            // an offset of 5, so the box becomes (-5,-5) to (105,55) with um = 110 and vm = 60.
            pMax = pMax.move(new Vector3d(offset, offset, offset));
            pMin = pMin.move(new Vector3d(-offset, -offset, -offset));

            // Breite und Länge des Rechtecks in Model-Space
            double um = pMax.x - pMin.x;
            // Both extents grew by twice the offset. A rectangle of width 10 and zero height
            // therefore gets vm = 1 at oversize 0.05. With pMax not below pMin, the identity
            // return below is reached only when both extents are zero or oversize is zero.
            double vm = pMax.y - pMin.y;
            // Falls das Rechteck "plattgedrückt" ist, soll alles so bleiben, wie es ist
            if (um == 0.0 || vm == 0.0)
                return Matrix3d.kIdentity;

            // The scale comes from whichever window side is tighter, so the whole box fits. The
            // other axis is then centred by moving pMin back by half of the unused model length.
            // The comparison divides in double because of the 0.0.
            double m_dScale = 1; // Scale-Faktor d.h., wie stark werden Modell-Koordinaten in Viewport-Koordinaten vergrößert
            // Example: um/vm = 110/60 ≈ 1.83 is not below 320/240 ≈ 1.33, so the width decides.
            // scale = 320/110 ≈ 2.909 and height/scale = 82.5 model units. pMin.y drops by (82.5 -
            // 60)/2 = 11.25 to -16.25, which leaves equal margins above and below.
            if (um / vm < (width - 0) / (height - 0.0))
            { // Höhe ist maßgebend
                m_dScale = height / vm;
                pMin.x -= (width / m_dScale - um) / 2.0; // in der Breite zentrieren
            }
            else
            {// Breite ist maßgebend
                m_dScale = width / um;
                pMin.y -= (height / m_dScale - vm) / 2.0; // in der Höhe zentrieren
            }

            // Translation, so daß Minimum-Punkt im Ursprung liegt
            Matrix3d to_origin_mtx = new Matrix3d();
            // Moves pMin to the origin. In the example this is a shift of (5, 16.25, 5).
            to_origin_mtx.setToTranslation(pMin.asVector().scale(-1.0));

            // Zoom des Rechtecks auf die Größe des View-Fensters
            Matrix3d scale_mtx = new Matrix3d();
            // Uniform scaling by m_dScale, which also applies to z.
            scale_mtx.setToScaling(m_dScale);

            // Die y-Achse des (virtuellen) Viewports zeigt nach oben
            // Die y-Achse des (physikalischen) Windows zeigt nach unten
            Matrix3d mirror_mtx = new Matrix3d();
            // A frame at (0, height) with its y axis pointing down maps (x, y) to (x, height - y),
            // so model y up becomes window y down. Example: the bottom of the fitted box, y = 0
            // after scaling, lands at window y = 240.
            mirror_mtx.setCoordSystem(new Point3d(0.0, height), Vector3d.kXAxis, new Vector3d(0.0, -1.0), Vector3d.kZAxis);

            // The matrix products apply right to left: translation first, then scaling, then the
            // mirror.
            return mirror_mtx.multiply((scale_mtx.multiply(to_origin_mtx)));  // spiegeln
        }

        /// <summary>
        /// Transformiert eine in WCS-Koordinaten gegebene Punkt-Array mit einer in WCS-Koordinaten gegebene Projektionsmatrix
        /// </summary>
        /// <param name='vl'>
        /// WCS-Punkt-Array des Vertex-Arrays
        /// </param>
        /// <param name='vdir'>
        /// View-Richtung im WCS
        /// </param>
        /// <param name="vctr">
        /// View-Point im WCS
        /// </param>
        /// <param name="wcs">
        ///  true  = Koordinaten sind WCS
        ///  false = Koordinaten sind UCS
        /// </param>
        /// <returns>
        /// Koordinaten sind View-Koordinaten
        /// x=Breite, y=Höhe
        /// </returns>
        public static VertexArray bravatec_g_vl_mtx_view(VertexArray vl, Vector3d vdir, Point3d vctr, bool wcs)
        {
            // The matrix comes from bravatec_g_mtx_view_get, so with wcs false the given vdir and
            // vctr are replaced by the UCS z axis and the view centre. Main.g2d is then applied to
            // the transformed array before it is returned.
            VertexArray vl2 = vl.getTransformedCopy(bravatec_g_mtx_view_get(vdir, vctr, wcs));
            Main.g2d(ref vl2);
            return vl2;
        }

        /// <summary>
        ///  Wandelt eine Region in Schraffurlinien in Modell-Koordinaten um
        /// </summary>
        /// <param name='reg0'>
        /// Region, die schraffiert werden soll. Der erste Eintrag ist die äußere Berandung, alle weiteren Umrandungen stellen Öffnungen dar. 
        /// </param>
        /// <param name='prop'>
        /// Schraffur-Eigenschaften (Muster, Winkel in Bogenmaß, Skalierung, Kreuzschraffur)
        /// </param>
        /// <param name="patLines">
        /// Musterlinien des Schraffurmusters
        /// </param>
        /// <returns>
        /// Schraffurlinien als Vertex-Array
        /// </returns>
        /// <remarks>
        /// Das Schraffurmuster wird über die gesamte Fläche erzeugt und an der Umrandung 
        /// sowie an den Öffnungen abgeschnitten.
        /// </remarks>
        public static VertexArray bravatec_gdx_image_reg_hatch2(Vertex2Array reg0, HatchPropGdx prop, List<double[]> patLines)
        {
            // Without pattern lines nothing is drawn, and null is returned instead of an empty
            // array, so callers must handle both.
            if (patLines == null) return null;

            // arr0 collects the segments of every pattern line and every shifted copy. For a
            // cross-hatched user pattern it already holds the rotated pass before the main loop
            // appends to it.
            VertexArray arr0 = new VertexArray();
            if (prop.pattern == "_USER" || prop.pattern == "_U")
            {// Benutzerdefiniertes Muster: bei Kreuzschraffur die um 90° gedrehte Schraffur erzeugen
                if (prop.cross)
                {
                    // The recursive call turns the angle by a quarter turn and passes cross =
                    // false, so it recurses exactly one level. For patterns other than _USER and
                    // _U the cross flag is not checked here.
                    arr0 = bravatec_gdx_image_reg_hatch2(reg0, new HatchPropGdx(prop.pattern, Main.gAng(prop.angle + Math.PI / 2.0), prop.scale, false), patLines);
                }
            }

            // Main.g2d and the orientation step are applied to reg1, which is built from reg0.
            Vertex2Array reg1 = new Vertex2Array(reg0);
            Main.g2d(ref reg1);
            // The outline orientation is normalized before intersecting, so the pairs returned by
            // bravatec_gdx_pattern_break_pts are inside-spans no matter which way the input loops run.
            Main.gVllOrientSet(ref reg1);
            // Only the outer outline (index 0) sizes the sweep below. Holes take part only in the
            // clipping step.
            VertexArray reg1_0 = reg1.getVertexArray(0);
            // strukDist is the length given to zero entries (dots) in a dash list. It is 0.2,
            // converted by Main.acad_unit_cv with lUnit.U_MM when that call succeeds. It is
            // computed at the first zero entry and reused for every later pattern line in this
            // call.
            double? strukDist = null;

            // Each pattern line is an array: [0] angle in degrees, [1],[2] base point, [3],[4]
            // offset from one parallel copy to the next, [5..] dash lengths. In the dash list
            // positive values are drawn, negative values are gaps and zero is a dot. The base
            // point, the offset and the dashes are multiplied by prop.scale.
            for (int i = 0; i < patLines.Count; i++)
            {
                double patLinesAngle = Main.gRad(patLines[i][0]);
                Matrix3d revMtx = new Matrix3d();
                revMtx.setToRotation(-patLinesAngle);
                // The region is rotated back by the pattern line's own angle, so the work below
                // happens in a frame where that angle is removed. The clipped segments are rotated
                // forward again by patLinesAngle before they are stored.
                Vertex2Array reg2 = reg1.getTransformedCopy(revMtx);

                // Strichfolge zeichnen
                double[] arrStrokes = new double[patLines[i].Length - 5];
                // strokesLength is the length of one full dash sequence. Nonzero entries add their
                // absolute scaled length, while each zero entry adds 1 rather than strukDist.
                // Example: dashes {10, -4} at scale 0.5 give arrStrokes {5, -2} and strokesLength
                // 7.
                double strokesLength = 0;
                for (int s = 0; s < patLines[i].Length - 5; s++)
                {
                    double stroke = patLines[i][s + 5];
                    if (stroke != 0)
                    {
                        arrStrokes[s] = stroke * prop.scale;
                        strokesLength += Math.Abs(arrStrokes[s]);
                    }
                    else
                    {
                        if (!strukDist.HasValue)
                        {
                            strukDist = 0.2;
                            double strukDistTmp = (double)strukDist;
                            if (Main.acad_unit_cv(ref strukDistTmp, lUnit.U_MM))
                                strukDist = strukDistTmp;
                        }
                        arrStrokes[s] = (double)strukDist;
                        strokesLength++;
                    }
                }

                // A dash list with zero or one entry is treated as a solid line. The inside spans
                // are then used whole, without being cut into dashes.
                bool with_strokes = (arrStrokes.Length > 1);

                // Ursprung der Schraffur-Muster-Linie.
                Vector3d origin = new Vector3d(patLines[i].Length > 3 ? patLines[i][3] * prop.scale : 0,
                                               patLines[i].Length > 4 ? patLines[i][4] * prop.scale : 0);

                Vertex lRef = null;

                // iBottom and iTop bound the index j of the parallel copies. Copy j is the
                // reference line moved by j times the offset vector origin.
                int iTop = 0, iBottom = 0;
                // The scaled base point is rotated by revMtx into the same frame as reg2. ref0 is
                // a horizontal line of length 100 starting there; only its position and direction
                // matter, because its extent is replaced later.
                Point3d gRot2Point = new Point3d(patLines[i][1] * prop.scale,
                                                 patLines[i][2] * prop.scale).getTransformedCopy(revMtx);

                // Referenzlinie durch den gedrehten Basispunkt
                Vertex ref0 = new Vertex(gRot2Point, new Point3d(gRot2Point.x + 100, gRot2Point.y));

                // Rotation um Muster-Linienwinkel
                double patternAngle = prop.angle + patLinesAngle;
                Matrix3d tmp1Mtx = new Matrix3d();
                // patternAngle is the full hatch direction: prop.angle plus the pattern line's own
                // angle.
                tmp1Mtx.setToRotation(patternAngle);

                Point3d rotMinTmp1 = new Point3d(), rotMaxTmp1 = new Point3d();
                // The outer outline is rotated by -patternAngle, its axis-aligned extents are
                // taken, and the two corner points are rotated back. The result is two corners of
                // a box that encloses the outline and is aligned with the hatch direction.
                reg1_0.getTransformedCopy(tmp1Mtx.inverse()).extents(ref rotMinTmp1, ref rotMaxTmp1);

                // Zurücktransformieren
                rotMinTmp1.transformBy(tmp1Mtx);
                rotMaxTmp1.transformBy(tmp1Mtx);
                Vertex refTmp1 = new Vertex(ref0).transformBy(tmp1Mtx);

                // von der Bandbreite der Parallel-Verschiebung ausgehend
                double distRefTmp11 = refTmp1.lotp(rotMinTmp1).distanceTo(rotMinTmp1);
                // distRefTmp11 and distRefTmp12 are the perpendicular distances from the rotated
                // reference line to those two corners. Each is found by dropping a perpendicular
                // with lotp and measuring it. They tell how far the copies must reach on each
                // side, across the hatch direction.
                double distRefTmp12 = refTmp1.lotp(rotMaxTmp1).distanceTo(rotMaxTmp1);
                // distYMsr is the reciprocal of the spacing between neighbouring copies across the
                // line, so multiplying a distance by it counts copies.
                double distYMsr = 1.0 / Math.Abs(origin.y);

                // Bereich der Indizes der Muster-Linien, um die die Musterlinie parallel verschoben werden muss,
                // damit die Region von unten bis oben abgedeckt ist
                if (origin.y < 0)
                {
                    // Which distance bounds which end depends on the sign of origin.y, because a
                    // negative offset moves increasing j to the other side. Example: origin.y = 2
                    // with distances 9 and 5 gives iBottom = -(int)4.5 = -4 and iTop = (int)2.5 =
                    // 2, so seven copies j = -4..2.
                    iBottom = -(int)(distRefTmp12 * distYMsr);
                    iTop = (int)(distRefTmp11 * distYMsr);
                }
                else
                {
                    iBottom = -(int)(distRefTmp11 * distYMsr);
                    iTop = (int)(distRefTmp12 * distYMsr);
                }

                // Vergrösserung der x-Ausdehnung 
                Matrix3d tmp2Mtx = new Matrix3d();
                // A second box is built the same way, aligned to patternAngle minus a quarter
                // turn. Its corners bound how far the line must reach along the hatch direction.
                tmp2Mtx.setToRotation(patternAngle - Math.PI / 2.0);

                Point3d rotMinTmp2 = new Point3d(), rotMaxTmp2 = new Point3d();
                reg1_0.getTransformedCopy(tmp2Mtx.inverse()).extents(ref rotMinTmp2, ref rotMaxTmp2);
                // Zurücktransformieren
                rotMinTmp2.transformBy(tmp2Mtx);
                rotMaxTmp2.transformBy(tmp2Mtx);

                // refTmp2 and refTmp3 are the reference line shifted to the first (iBottom) and
                // the last (iTop) copy and rotated to the hatch direction, so the reach along the
                // line is measured for both extreme copies.
                Vertex refTmp2 = new Vertex(ref0).move(new Vector3d(origin).scale(iBottom));
                refTmp2.rotate(patternAngle);

                // Ausgehend vom Referenzpunkt bis zum Rand der Umrandung
                double distLeft0 = refTmp2.lotp(rotMinTmp2).distanceTo(refTmp2.p1);
                // lotp gives the foot of the perpendicular from a box corner onto the line, and
                // the distance is measured from that foot to the start p1. Main.angle from the
                // foot to p1 is compared with patternAngle. A difference above 1 radian makes the
                // left distance negative; for the right distance the sign flips when the
                // difference is below 1 radian. Each value is thus signed by the side of p1 on
                // which the foot lies.
                if (Math.Abs(Main.angle(refTmp2.lotp(rotMinTmp2), refTmp2.p1) - patternAngle) > 1.0)
                    distLeft0 = -distLeft0;
                double distRight0 = refTmp2.lotp(rotMaxTmp2).distanceTo(refTmp2.p1);
                if (Math.Abs(Main.angle(refTmp2.lotp(rotMaxTmp2), refTmp2.p1) - patternAngle) < 1.0)
                    distRight0 = -distRight0;

                Vertex refTmp3 = new Vertex(ref0).move(new Vector3d(origin).scale(iTop));
                refTmp3.rotate(patternAngle);

                // Ausgehend vom Referenzpunkt bis zum Rand der Umrandung
                double distLeft1 = refTmp3.lotp(rotMinTmp2).distanceTo(refTmp3.p1);
                if (Math.Abs(Main.angle(refTmp3.lotp(rotMinTmp2), refTmp3.p1) - patternAngle) > 1.0)
                    distLeft1 = -distLeft1;
                double distRight1 = refTmp3.lotp(rotMaxTmp2).distanceTo(refTmp3.p1);
                if (Math.Abs(Main.angle(refTmp3.lotp(rotMaxTmp2), refTmp3.p1) - patternAngle) < 1.0)
                    distRight1 = -distRight1;

                // Taking the larger value over the first and the last copy gives one line length
                // that covers every copy in between, since all copies share lRef and differ only
                // by their shift.
                double dLeft = Math.Max(distLeft0, distLeft1);
                double dRight = Math.Max(distRight0, distRight1);

                if (with_strokes)
                {
                    double spaceReciprocal = 1.0 / strokesLength;
                    
                    // With dashes, the line is extended by whole sequences, so the dash phase at
                    // the base point is the same for every copy. Example: dLeft = 30 and
                    // strokesLength = 12 give iMinX = floor(2.5) + 1 = 3, so the line starts 36
                    // before ref0.p1.x. The +1 keeps one extra sequence even when dLeft is an
                    // exact multiple.
                    int iMinX = (int)Math.Floor(dLeft * spaceReciprocal) + 1;
                    int iMaxX = (int)Math.Floor(dRight * spaceReciprocal) + 1;

                    // So ausdehnen, dass das gedrehte Rechteck auch seitlich mit ganzen  
                    // Strichfolgen ausgefüllt ist.
                    lRef = new Vertex(new Point3d(ref0.p1.x - iMinX * strokesLength, ref0.p1.y),
                                      new Point3d(ref0.p1.x + iMaxX * strokesLength, ref0.p1.y));
                }
                else
                {
                    // A solid line only has to reach past the box, so one unit of margin is added
                    // on each side.
                    lRef = new Vertex(new Point3d(ref0.p1.x - (dLeft + 1.0), ref0.p1.y),
                                      new Point3d(ref0.p1.x + (dRight + 1.0), ref0.p1.y));
                }

                VertexArray strokes = null;
                if (with_strokes)
                {
                    // The dash sequence is measured once along lRef, and the resulting pieces are
                    // joined into the flat array strokes. Every copy j reuses it, shifted and
                    // rotated exactly like tempArr, so dashes and line stay aligned.
                    Vertex2Array strokesArray = Main.gVlMeasure(new VertexArray(lRef), 1.0, arrStrokes);

                    // Teillinien vorbereiten
                    strokes = strokesArray.getVertexArray(0);
                    for (int c = 1; c < strokesArray.len(); c++)
                    {
                        strokes.append(strokesArray.getVertexArray(c));
                    }
                }

                // Musterlinie schrittweise parallel verschieben
                for (int j = iBottom; j <= iTop; j++)
                {
                    // tempArr is the line of copy j. It is lRef shifted by j times origin, which
                    // moves it across the line (origin.y) and along it (origin.x), then rotated by
                    // prop.angle only, because reg2 no longer contains the pattern line's own
                    // angle.
                    VertexArray tempArr = new VertexArray(lRef);
                    tempArr.move(new Vector3d(origin).scale(j));
                    tempArr.rotate(prop.angle);

                    VertexArray hatchLines = new VertexArray();

                    // The break points come back sorted along the line in pairs, each pair
                    // enclosing one span that is inside the region and outside every hole. null or
                    // an empty array means that this copy misses the region.
                    Point3dArray patternBreakPts = bravatec_gdx_pattern_break_pts(reg2, tempArr);

                    if (patternBreakPts != null && patternBreakPts.len() != 0)
                    {
                        if (!with_strokes)
                        {
                            // For a solid line each pair (a, a+1) becomes one segment. The even
                            // count enforced in bravatec_gdx_pattern_break_pts keeps a + 1 in
                            // range.
                            for (int a = 0; a < patternBreakPts.len(); a += 2)
                            {
                                hatchLines.append(new Vertex(patternBreakPts.getPt(a), patternBreakPts.getPt(a + 1)));
                            }
                        }
                        else
                        {
                            // Striche der verschobenen Musterlinie mit den Abschnitten innerhalb der Region schneiden
                            VertexArray _strokes = new VertexArray(strokes);
                            _strokes.move(new Vector3d(origin).scale(j));
                            _strokes.rotate(prop.angle);

                            // All positions are compared as distances from the start of tempArr.
                            // This works because the spans and the strokes lie on the same
                            // straight line beyond that start.
                            Point3d start = tempArr.getVertex(0).p1;

                            // fIdx holds the first stroke that may still reach a later span, so
                            // strokes already passed are not scanned again. This relies on both
                            // spans and strokes being ordered along the line.
                            int fIdx = 0;
                            for (int kk = 0; kk < patternBreakPts.len(); kk += 2)
                            {
                                Vertex pAct = new Vertex(patternBreakPts.getPt(kk), patternBreakPts.getPt(kk + 1));

                                double pWd1 = start.distanceTo(pAct.p1);
                                double pWd2 = start.distanceTo(pAct.p2);

                                // indef stays true until a stroke reaching into the current span
                                // has been handled. While it is true, strokes that end before the
                                // span start are skipped.
                                bool indef = true;

                                for (int ll = fIdx; ll < _strokes.len(); ll++)
                                {
                                    Vertex vl = _strokes.getVertex(ll);

                                    double wl2 = start.distanceTo(vl.p2);
                                    // Example: span 5..20 and strokes [0,3], [4,8], [10,14],
                                    // [16,25]. [0,3] ends before 5 and is skipped. [4,8] contains
                                    // the span start and gives [5,8]. [10,14] lies inside and is
                                    // kept whole. [16,25] contains the span end and gives [16,20],
                                    // and fIdx points to it, since its remainder may reach the
                                    // next span.
                                    if (!indef || wl2 >= pWd1) // weiter als pAct.p1!
                                    {
                                        double wl1 = start.distanceTo(vl.p1);

                                        // Strich liegt hinter dem Ende des Abschnitts
                                        if (pWd2 < wl1)
                                        {
                                            // A stroke that starts after the span end belongs to a
                                            // later span. It is remembered, and the search moves
                                            // on to the next span.
                                            fIdx = ll;
                                            break;
                                        }

                                        // Strich liegt vollständig im Abschnitt
                                        if (pWd1 <= wl1 && wl2 <= pWd2)
                                        {
                                            hatchLines.append(vl);
                                            indef = false;
                                            continue;
                                        }
                                        // A single stroke longer than the whole span yields the
                                        // span itself. fIdx stays on that stroke because it may
                                        // cover the next span too.
                                        if (indef && wl1 < pWd1 && pWd2 < wl2)// der Strich überdeckt den ganzen Abschnitt
                                        {
                                            hatchLines.append(pAct);
                                            fIdx = ll;
                                            break;
                                        }

                                        // Startpunkt enthalten?
                                        if (indef && (wl1 < pWd1) && (pWd1 < wl2))
                                        {
                                            hatchLines.append(new Vertex(pAct.p1, vl.p2));
                                            indef = false;
                                            continue;
                                        }

                                        // Endpunkt enthalten?
                                        if ((wl1 < pWd2) && (pWd2 < wl2))
                                        {
                                            // Only the part up to the span end is kept. The search
                                            // stops here because later strokes start after this
                                            // one.
                                            hatchLines.append(new Vertex(vl.p1, pAct.p2));
                                            fIdx = ll;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // A copy that crosses the region but falls entirely into gaps of the dash
                        // sequence adds nothing.
                        if (hatchLines.len() == 0)
                            continue;

                        // Rotating by patLinesAngle undoes revMtx, which brings the segments back
                        // into the region's frame before they join the result.
                        hatchLines.rotate(patLinesAngle);
                        arr0.append(hatchLines);
                    }
                }
            }
            // When patLines has entries but no copy reaches the region, the result is empty, not
            // null.
            return arr0;
        }

        /// <summary>
        /// Ausmessung einer Vertex-Array nach Linientyp
        /// </summary>
        /// <param name="vl">
        /// Punktfolge
        /// </param>
        /// <param name='ltype'>
        /// Array von Abständen
        /// </param>
        public static bool bravatec_gdx_image_vl_measure(ref VertexArray vl, double[] ltype)
        {
            // Defaults to mode 1, which stretches the gaps so that each segment ends on a whole
            // pattern.
            return bravatec_gdx_image_vl_measure(ref vl, ltype, 1);
        }

        /// <summary>
        /// Ausmessung einer Vertex-Array nach Linientyp
        /// </summary>
        /// <param name="vl">Vertex-Array</param>
        /// <param name='ltype'>
        /// Array von Abständen
        /// </param>
        /// <param name="mode">
        /// 0: direkte Linientypausmessung
        /// 1: Ausmessung je Segment, wobei die Lücken des Linientyps an die Segmentlänge 
        /// angepasst werden
        /// </param>
        /// <returns>
        /// false, falls der Linientyp leer ist
        /// </returns>
        public static bool bravatec_gdx_image_vl_measure(ref VertexArray vl, double[] ltype, int mode)
        {
            // An empty linetype returns false and leaves vl as it was.
            if (ltype.Length == 0)
                return false;

            // ltype zunächst anpassen
            if (mode == 1)
            {
                int i;
                // Mode 1 looks for a start made of a dash longer than 0.21 followed by a gap,
                // rotating the list with Main.lstRot after each failed test, for at most Length -
                // 1 tests. When one is found, that dash is halved and the other half is appended,
                // so every segment begins and ends with half a dash. Example: {10, -2} becomes {5,
                // -2, 5}.
                for (i = 0; i < ltype.Length - 1; i++)
                {
                    if (!(ltype[0] > 0.21 && ltype[1] < 0))
                    {
                        // Rotieren, bis ein langer Strich mit folgender Lücke am Anfang steht
                        Main.lstRot(ref ltype, 1);
                        continue;
                    }
                    // Diesen Strich halbieren
                    ltype[0] *= 0.5;
                    // die andere Hälfte am Ende anhängen
                    int len = ltype.Length;
                    Array.Resize(ref ltype, len + 1);
                    ltype[len] = ltype[0];
                    break;
                }
            }

            // Gesamte Länge des Pattern-Arrays aufsummieren
            double dLen = 0;
            double? strukDist = null;
            // dLen is the length of one sequence. Each zero entry is overwritten in ltype with
            // strukDist (0.2, converted to lUnit.U_MM when Main.acad_unit_cv succeeds), but counts
            // as 1 toward dLen.
            for (int i = 0; i < ltype.Length; i++)
            {
                if (ltype[i] == 0)
                {
                    if (!strukDist.HasValue)
                    {
                        strukDist = 0.2;
                        double strukDistTmp = (double)strukDist;
                        if (Main.acad_unit_cv(ref strukDistTmp, lUnit.U_MM))
                            strukDist = strukDistTmp;
                    }
                    ltype[i] = (double)strukDist;
                    dLen++;
                }
                else
                {
                    dLen += Math.Abs(ltype[i]);
                }
            }

            // vl is split into parts with Main.gVlToVll, emptied with setLogicalLength(0) and then
            // refilled with the measured pieces. On return it holds the dashes, not the input
            // path.
            Vertex2Array vll = Main.gVlToVll(vl);
            vl.setLogicalLength(0);
            for (int j = 0; j < vll.len(); j++)
            {
                VertexArray vl0 = vll.getVertexArray(j);
                // Mode 0 measures each part as a whole with the unchanged pattern, after Main.g2d.
                if (mode == 0)
                {
                    Main.g2d(ref vl0);
                    Vertex2Array vl1 = Main.gVlMeasure(vl0, 1.0, ltype);
                    for (int k = 0; k < vl1.len(); k++)
                    {
                        vl.append(vl1.getVertexArray(k));
                    }
                }
                else
                {
                    // Anzahl der Lücken im Linientyp
                    int iLen = 0;
                    // iLen counts the gaps (negative entries); the leftover length of a segment is
                    // spread over them.
                    for (int i = 0; i < ltype.Length; i++)
                    {
                        if (ltype[i] < 0)
                        {
                            iLen++;
                        }
                    }

                    for (int i = 0; i < vl0.len(); i++)
                    {
                        Vertex vx = vl0.getVertex(i);
                        // Each segment gets its own copy of the pattern, so the gap stretching for
                        // one segment does not carry over to the next.
                        double[] ltypeTmp = new double[ltype.Length];
                        ltype.CopyTo(ltypeTmp, 0);

                        if (dLen > 0)
                        {
                            double dMLWidth = vx.bulgLen();
                            double dMLErr = dMLWidth - dLen;
                            // A segment no longer than one pattern is kept whole, undashed.
                            if (dMLErr <= 0.0)
                            {
                                // Segment ist kürzer als das Muster: unverändert übernehmen
                                vl.append(vx);
                                continue;
                            }

                            // Example: dLen 12 (dash 10, gap -2) and a segment of 50 give ilen1 =
                            // 4 repetitions and a remainder of 50 - 48 = 2. With iLen 1, dAdd = 2
                            // / 4 = 0.5 and the gap becomes -2.5, so four sequences of 12.5 fill
                            // exactly 50. After the mode 1 split into {5, -2, 5} the sum is still
                            // 12.
                            int ilen1 = (int)(dMLWidth / dLen);

                            // der Restfehler wird auf die Anzahl der Wiederholungen 
                            // und auf die Anzahl der Lücken im Linientyp aufgeteilt
                            double dAdd = Math.Abs((dMLWidth - dLen * ilen1) / (ilen1 * iLen));

                            // Subtracting dAdd makes the negative gap entries longer.
                            for (int l = 0; l < ltypeTmp.Length; l++)
                            {
                                // Lücken verlängern
                                if (ltypeTmp[l] < 0) ltypeTmp[l] -= dAdd;
                            }
                        }

                        // Sicherung gegen eventuelle geringe Abweichungen
                        vx.p1.z = vx.p2.z = 0;
                        // Each segment is measured on its own. Arcs (bulg != 0) are first exploded
                        // into line segments with a split value of 0.1, and the stretched pattern
                        // is laid along those segments.
                        VertexArray vl01 = new VertexArray(vx);

                        // Bögen werden in Liniensegmente zerlegt
                        if (vx.bulg != 0)
                        {
                            vl01 = Main.gVlExpl(vl01, Main.gVxSplitDif(vx, 0.1));
                        }
                        Vertex2Array vl1 = Main.gVlMeasure(vl01, 1.0, ltypeTmp);
                        for (int k = 0; k < vl1.len(); k++)
                        {
                            vl.append(vl1.getVertexArray(k));
                        }

                    }// nächstes Vertex-Entry
                }
            }

            // Returns true whenever ltype was not empty, even if vl contained no segments.
            return true;
        }

        /// <summary>
        /// Alle Bögen durch Liniensegmente darstellen
        /// </summary>
        /// <param name="vl">Offen-Array</param>
        /// <returns>
        /// Gibt an, ob Bögen enthalten waren 
        /// </returns>
        public static bool bravatec_gdx_image_vl_split(ref VertexArray vl)
        {
            // A first pass only looks for arcs. If there is none, vl is left as given and the
            // result is false.
            bool bArcFound = false;
            for (int i = 0; i < vl.len(); i++)
            {
                if (vl.getVertex(i).bulg != 0)
                {
                    bArcFound = true;
                    break;
                }
            }

            if (bArcFound)
            {
                /* Hier werden alle Bögen transformiert durch Liniensegmente dargestellt */
                Matrix3d ma = new Matrix3d();
                // One plane matrix, built from the normal of the whole path, serves every arc.
                // Each arc is moved into plane coordinates with its inverse, split there, and
                // moved back with ma.
                ma.setToPlaneToWorld(vl.normal());
                Matrix3d minv = ma.inverse();

                VertexArray vl1 = new VertexArray();
                for (int i = 0; i < vl.len(); i++)
                {
                    Vertex vx = vl.getVertex(i);
                    if (vx.bulg != 0)
                    {
                        vx.transformBy(minv);
                        // Short arcs (bulgLen below 4) get the finer split value 0.01, longer ones
                        // 0.05.
                        vl1.append(Main.gVlExpl(new VertexArray(vx), Main.gVxSplitDif(vx, (vx.bulgLen() < 4.0) ? 0.01 : 0.05)).transformBy(ma));
                    }
                    else
                    {
                        vl1.append(vx);
                    }
                }
                // vl is replaced by the new array, into which straight segments are appended as
                // they are.
                vl = vl1;
            }
            return bArcFound;
        }

        /// <summary>
        /// Alle Bögen in allen Outlines der Vertex2Array durch Liniensegmente darstellen
        /// </summary>
        /// <param name="reg">Region</param>
        /// <returns>
        /// Gibt an, ob Bögen enthalten waren 
        /// </returns>
        public static bool bravatec_gdx_image_reg_split(ref Vertex2Array reg)
        {
            bool bArcFound = false;
            // The break leaves only the inner loop, so the scan still runs over the remaining
            // outlines; the flag is already set by then.
            for (int i = 0; i < reg.len(); i++)
            {
                VertexArray vl = reg.getVertexArray(i);
                for (int j = 0; j < vl.len(); j++)
                {
                    if (vl.getVertex(j).bulg != 0)
                    {
                        bArcFound = true;
                        break;
                    }
                }
            }

            if (bArcFound)
            {
                /* Hier werden alle Bögen transformiert durch Liniensegmente dargestellt */
                Matrix3d m = new Matrix3d();
                Matrix3d minv = null;
                for (int i = 0; i < reg.len(); i++)
                {
                    VertexArray vl1 = new VertexArray();
                    VertexArray vl = reg.getVertexArray(i);
                    // Unlike the single-path version, each outline gets its own plane matrix from
                    // its own normal, so outlines in different planes are handled.
                    m.setToPlaneToWorld(vl.normal());
                    minv = m.inverse();
                    for (int j = 0; j < vl.len(); j++)
                    {
                        Vertex vx = vl.getVertex(j);
                        if (vx.bulg != 0)
                        {
                            vx.transformBy(minv);
                            vl1.append(Main.gVlExpl(new VertexArray(vx), Main.gVxSplitDif(vx, (vx.bulgLen() < 4.0) ? 0.01 : 0.05)).transformBy(m));
                        }
                        else
                        {
                            vl1.append(vx);
                        }
                    }
                    // Once an arc is found anywhere, every outline is rebuilt and written back in
                    // place, including those without arcs.
                    reg.setVertexArrayAt(i, vl1);
                }
            }
            return bArcFound;
        }


        /// <summary>
        /// Kann ein Hatch-Muster nachgebildet werden?
        /// </summary>
        /// <remarks>
        /// Ist der Abstand der Musterlinien kleiner als die Toleranz, kann das Muster nicht 
        /// sinnvoll dargestellt werden.
        /// </remarks>
        /// <param name="prop">
        /// Eigenschaften eines zu prüfenden HATCH-Patterns
        /// </param>
        /// <param name='mtx'>
        /// Matrix, die in wirkliche Koordinaten zurücktransformiert
        /// </param>
        /// <param name='patLines'>
        /// Musterlinien des HATCH-Patterns; werden bei Bedarf ermittelt
        /// </param>
        /// <returns>
        /// true  => Hatch-Muster kann dargestellt werden
        /// false => Abstand der Musterlinien ist zu klein
        /// </returns>
        public static bool bravatec_gdx_pattern_test(HatchPropGdx prop, Matrix3d mtx, ref List<double[]> patLines)
        {
            // patLines is loaded only when the caller passes null. Because it is a ref parameter,
            // the loaded list goes back to the caller for later use, for example by
            // bravatec_gdx_image_reg_hatch2.
            if (patLines == null)
            {
                if (prop.pattern == "_USER" || prop.pattern == "_U")
                {
                    patLines = new List<double[]>();
                    // User patterns get a single line: angle 0, base (0,0), offset (0,1) and no
                    // dashes, that is, solid parallel lines one unit apart before scaling.
                    patLines.Add(new double[] { 0, 0, 0, 0, 1 });
                }
                else
                {
                    AppPtr.patternGet(prop.pattern, ref patLines);
                    // A pattern for which AppPtr.patternGet supplies nothing counts as
                    // displayable, and no test is made.
                    if (patLines == null)
                        return true;
                }
            }

            // 2.3 Einheiten im Bild sollen mindestens zwischen zwei Musterlinien liegen
            Vector3d v1 = new Vector3d(1, 0.0);
            // kTol is 2.3 divided by the product of the length that mtx gives a unit x vector and
            // prop.scale, so a pattern offset below it puts fewer than 2.3 display units between
            // lines. Example: a matrix that scales by 10 with scale 1 gives kTol = 0.23, so a line
            // with offset 0.2 fails.
            double kTol = 2.3 / (v1.transformBy(mtx).abs() * prop.scale);

            for (int i = 0; i < patLines.Count; i++)
            {
                // The x and y offset components are checked separately and zero components are
                // skipped, so a line whose offset parts are both zero always passes.
                if (patLines[i].Length > 3 && patLines[i][3] != 0 && Math.Abs(patLines[i][3]) < kTol)
                    return false;
                if (patLines[i].Length > 4 && patLines[i][4] != 0 && Math.Abs(patLines[i][4]) < kTol)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ermittlung der Schnittpunkte einer Schraffurlinie mit allen Umrandungen einer Region
        /// </summary>
        /// <param name="reg">
        /// Region, definiert die zu schraffierende Fläche
        /// </param>
        /// <param name="vl">
        /// Offen-Array der Schraffurlinie
        /// </param>
        /// <returns>
        /// Sortiertes Punkt-Array der Schnittpunkte, paarweise Anfang und Ende der sichtbaren Abschnitte,
        /// oder null, falls keine gerade Anzahl von Schnittpunkten gefunden wurde
        /// </returns>
        public static Point3dArray bravatec_gdx_pattern_break_pts(Vertex2Array reg, VertexArray vl)
        {
            VertexIntFlag bIntSortCtl = VertexIntFlag.kDefaults | VertexIntFlag.kDistinctPoints;
            // 1) Schnittpunkte mit der äußeren Umrandung
            VertexArray vlReg;
            vlReg = reg.getVertexArray(0);
            // Fewer than two hits on the outer outline means this line cannot cross the region,
            // and the holes are not checked at all.
            Point3dArray iPtsArr = vl.intersectWith(vlReg, bIntSortCtl);
            if (iPtsArr.len() < 2)
            {
                return null;
            }

            Point3dArray vlRegPtsArr = vlReg.pts();

            int index;
            Vertex aVl0 = vl.getVertex(0);
            // dAng1 is the line direction at its start and dAng2 the opposite direction. An
            // outline corner is crossed when exactly one of these two directions lies between the
            // directions of its two edges.
            double dAng1 = aVl0.wTan(aVl0.p1);
            double dAng2 = Main.gAng(dAng1 + Math.PI);

            // Richtung der Musterlinie
            Vector3d dAmVl = aVl0.p2.subtract(aVl0.p1);

            // Sortieren in Richtung der Musterlinie. Schnittpunkte in Eckpunkten der Umrandung 
            // werden gesondert geprüft.
            iPtsArr.sort(dAmVl);
            Point3dArray pPoints = new Point3dArray();
            index = -1;
            double? rapt = null;
            // rapt keeps an edge direction from the first end of an outline edge that lies along
            // the line, and aptEnd records whether the point count was odd (inside) when that edge
            // was reached. At the far end both are used, so the run is judged as one corner made
            // of the edges on either side of it.
            bool? aptEnd = null;

            // Toleranz für Winkelvergleiche
            double eps = 0.001;
            for (int i = 0; i < iPtsArr.len(); i++)
            {
                Point3d pt0 = iPtsArr.getPt(i);
                // Jeder Schnittpunkt wird nur einmal aufgenommen.
                if (pPoints.indexOf(pt0) >= 0) continue;

                // A hit on an outline vertex needs extra checks, since the line may only touch
                // there; any other hit is a plain crossing and is kept. v0WpTan is the direction
                // leaving the vertex along the next edge, and v1WpTan the direction leaving it
                // back along the previous edge.
                if ((index = vlRegPtsArr.indexOf(pt0)) != -1)
                {
                    Vertex v0Vl = vlReg.getVertex(index);
                    double v0WpTan = v0Vl.wTan(v0Vl.p1);
                    Vertex v1Vl = vlReg.getVertex(index - 1);
                    double v1WpTan = Main.gAng(v1Vl.wTan(v1Vl.p2) + Math.PI);
                    // Schnittpunkt ist ein Eckpunkt der Umrandung
                    if (Math.Abs(v0WpTan - v1WpTan) < eps)
                        continue; // wegwerfen, weil abbiegende Linie

                    // Liegt eine Kante auf der Musterlinie, wird deren Richtung für den nächsten Eckpunkt gemerkt
                    if (rapt.HasValue)
                    {
                        // Far end of an edge lying on the line: that edge's direction is replaced
                        // by the one stored at the first end, so bPar compares the edges on either
                        // side of the collinear run. rapt is then cleared.
                        if (Math.Abs(dAng1 - v0WpTan) < eps || Math.Abs(dAng2 - v0WpTan) < eps)
                            v0WpTan = (double)rapt;
                        else
                            v1WpTan = (double)rapt;
                        rapt = null;
                    }
                    else
                    {
                        // First end of an edge lying on the line: the other edge's direction is
                        // stored. The point is kept only if the count so far is even, that is, the
                        // line reaches the edge from outside. aptEnd keeps this state for the far
                        // end.
                        if (Math.Abs(dAng1 - v0WpTan) < eps || Math.Abs(dAng2 - v0WpTan) < eps)
                            rapt = v1WpTan;
                        else if (Math.Abs(dAng1 - v1WpTan) < eps || Math.Abs(dAng2 - v1WpTan) < eps)
                            rapt = v0WpTan;
                        if (rapt != null)
                        {
                            aptEnd = pPoints.len() % 2 != 0;
                            if ((bool)aptEnd)
                                continue;
                            pPoints.append(pt0);
                            continue;
                        }
                        else
                            aptEnd = null;
                    }

                    // Example with a horizontal line, dAng1 = 0 and dAng2 = π: edges leaving at
                    // π/2 and 3π/2 give a = π/2 and b = 3π/2. Only π lies between them, so bPar is
                    // true and the line crosses. Edges at π/4 and 3π/4 enclose neither direction,
                    // so bPar is false and the corner is only touched.
                    double a = Math.Min(v0WpTan, v1WpTan);
                    double b = Math.Max(v0WpTan, v1WpTan);

                    // bPar is true when exactly one of the two line directions lies in [a, b],
                    // meaning the two edges lie on opposite sides of the line.
                    bool bPar = (a <= dAng1 && dAng1 <= b && (!(a <= dAng2) || !(dAng2 <= b))) ||
                                (a <= dAng2 && dAng2 <= b && (!(a <= dAng1) || !(dAng1 <= b)));

                    // Musterlinie berührt die Ecke nur, ohne die Region zu betreten oder zu verlassen
                    if ((aptEnd == null && !bPar) || (aptEnd != null && (bool)aptEnd == true && !bPar))
                        continue;
                    // With no collinear edge, only crossings are kept. After an edge entered from
                    // outside (aptEnd false, start kept), a crossing at the far end is dropped and
                    // a touch is kept as the end of the span. After one entered from inside
                    // (aptEnd true, start dropped), a touch is dropped and a crossing is kept.
                    if (aptEnd != null && (bool)aptEnd == false && bPar)
                        continue;
                }

                // Punkt aufnehmen
                pPoints.append(pt0);
            }

            // 2) Schnittpunkte mit den Öffnungen der Region
            for (int j = 1; j < reg.len(); j++)
            {
                // Each hole is intersected separately, and a hole hit fewer than twice is skipped.
                // Its hits join the same pPoints list, which is why that list is sorted again at
                // the end.
                vlReg = reg.getVertexArray(j);
                iPtsArr = vl.intersectWith(vlReg, bIntSortCtl);
                if (iPtsArr.len() < 2)
                {
                    continue;
                }

                iPtsArr.sort(dAmVl);
                vlRegPtsArr = vlReg.pts();

                for (int i = 0; i < iPtsArr.len(); i++)
                {
                    Point3d pt0 = iPtsArr.getPt(i);
                    // Jeder Schnittpunkt wird nur einmal aufgenommen.
                    if (pPoints.indexOf(pt0) >= 0) continue;

                    if ((index = vlRegPtsArr.indexOf(pt0)) != -1)
                    {
                        Vertex v0Vl = vlReg.getVertex(index);
                        double v0WpTan = v0Vl.wTan(v0Vl.p1);
                        Vertex v1Vl = vlReg.getVertex(index - 1);
                        double v1WpTan = Main.gAng(v1Vl.wTan(v1Vl.p2) + Math.PI);
                        // Schnittpunkt ist ein Eckpunkt der Öffnung
                        if (Math.Abs(v0WpTan - v1WpTan) < eps)
                            continue;

                        if (rapt.HasValue)
                        {
                            if (Math.Abs(dAng1 - v0WpTan) < eps || Math.Abs(dAng2 - v0WpTan) < eps)
                                v0WpTan = (double)rapt;
                            else
                                v1WpTan = (double)rapt;
                            rapt = null;
                        }
                        else
                        {
                            if (Math.Abs(dAng1 - v0WpTan) < eps || Math.Abs(dAng2 - v0WpTan) < eps)
                                rapt = v1WpTan;
                            else if (Math.Abs(dAng1 - v1WpTan) < eps || Math.Abs(dAng2 - v1WpTan) < eps)
                                rapt = v0WpTan;
                            if (rapt != null)
                            {
                                // For holes the rule is mirrored: the start of an edge lying on
                                // the line is kept only when the count is odd, because inside the
                                // region the line then reaches a hole and the fill ends there.
                                aptEnd = pPoints.len() % 2 != 0;
                                if (!(bool)aptEnd)
                                    continue;
                                pPoints.append(pt0);
                                continue;
                            }
                            else
                                aptEnd = null;
                        }

                        double a = Math.Min(v0WpTan, v1WpTan);
                        double b = Math.Max(v0WpTan, v1WpTan);

                        bool bPar = (a <= dAng1 && dAng1 <= b && (!(a <= dAng2) || !(dAng2 <= b))) ||
                                    (a <= dAng2 && dAng2 <= b && (!(a <= dAng1) || !(dAng1 <= b)));

                        // Musterlinie berührt die Ecke nur, ohne die Öffnung zu betreten oder zu verlassen
                        if (aptEnd == null && !bPar || aptEnd != null && (bool)aptEnd == false && !bPar)
                            continue;
                        // The far-end rules are the outer ones with aptEnd inverted. After a kept
                        // start (aptEnd true), a touch ends the span and a crossing is dropped;
                        // after a dropped start, a crossing is kept and a touch is dropped.
                        if (aptEnd != null && (bool)aptEnd == true && bPar)
                            continue;
                    }

                    // Punkt aufnehmen
                    pPoints.append(pt0);
                }
            }
            // An odd count cannot be split into inside spans, so null is returned and nothing is
            // drawn for this copy.
            if ((pPoints.len() % 2) != 0)
                return null;
            // The final sort along the line direction merges outer and hole points so that
            // consecutive pairs are spans. Example: outer hits at 0 and 10 with hole hits at 3 and
            // 6 sort to 0, 3, 6, 10, giving the spans 0..3 and 6..10.
            pPoints.sort(dAmVl);
            return pPoints;
        }

        /// <summary>
        /// Herausfinden, ob der gegebene Punkt im Region der Umrandungen (mit eventuellen Öffnungen) enthalten sind
        /// </summary>
        /// <param name="reg">Region</param>
        /// <param name="pt">Referenzpunkt</param>
        /// <returns>
        /// Im Region enthalten?
        /// </returns>
        public static bool bravatec_gdx_pattern_reg_pt_inside(Vertex2Array reg, Point3d pt)
        {
            // A point counts as inside when the outer outline (index 0) contains it and no hole
            // does. The hole loop stops at the first hole that contains the point, and how points
            // on an outline count is left to Main.gVlPtInside.
            bool regInside = true;
            if (!Main.gVlPtInside(reg.getVertexArray(0), pt))
            {
                regInside = false;
            }
            else
            {
                for (int i = 1; i < reg.len(); i++)
                {
                    if (Main.gVlPtInside(reg.getVertexArray(i), pt))
                    {
                        regInside = false;
                        break;
                    }
                }
            }
            return regInside;
        }

        /// <summary>
        /// Füllt eine Region mit horizontalen Linien im Abstand 1
        /// </summary>
        /// <param name="reg">
        /// Region
        /// </param>
        /// <returns>
        /// Innenliegende Liniensegmente
        /// </returns>
        public static Vertex2Array bravatec_gdx_image_reg_fill(Vertex2Array reg)
        {
            Point3d pMin0 = new Point3d();
            Point3d pMax0 = new Point3d();
            // The extents come from the outer outline before any flattening. If either extreme has
            // z ≠ 0, the whole region goes through Main.g2d, while the extents used for the scan
            // lines keep their values.
            reg.getVertexArray(0).extents(ref pMin0, ref pMax0);

            if ((pMin0.z != 0.0) || (pMax0.z != 0.0))
                Main.g2d(ref reg);

            Vertex2Array vll = new Vertex2Array();
            VertexArray vlPunch = new VertexArray();
            // Scan lines lie at whole y values from (int)pMin0.y up to but not including
            // (int)pMax0.y, and the cast truncates toward zero. Example: y from 2.7 to 6.2 gives
            // lines at 2, 3, 4 and 5, the first of them below the outline.
            for (int i = (int)pMin0.y; i < (int)pMax0.y; i++)
            {
                // A single VertexArray is reused: setVertexAt(0) overwrites its one segment on
                // each pass with a line spanning the full x extent, and the result of
                // Main.gVlPunchReg for that line is appended to vll.
                vlPunch.setVertexAt(0, new Vertex(new Point3d(pMin0.x, i), new Point3d(pMax0.x, i)));
                vll.append(Main.gVlPunchReg(vlPunch, reg, true));
            }
            return vll;
        }

        /// <summary>
        /// Erstellt die Darstellung einer Shell (Linien und Schraffur aus der DTA-Datei) 
        /// </summary>
        /// <param name='pGdx'>
        /// Gdx-Zeichenobjekt in dem die erzeugten Zeichenanweisungen gespeichert werden
        /// </param>
        /// <param name="pLobjFp">
        /// Objekt-Datei
        /// </param>
        /// <param name="pParmFp">
        /// Parameter-Datei; falls null, wird eine temporäre Datei geöffnet
        /// </param>
        public static void bravatec_gdx_image_shell(Gdx pGdx, DtaFilePointer pLobjFp, DtaFilePointer pParmFp)
        {

            // stack_, coord and cmode come from the parameter file. When that file is null they
            // stay null, 0 and 0, so no coordinate point is drawn and colour mode 0 is used.
            int[] stack_ = null;
            int coord = 0;
            int cmode = 0;
            bool pParmOwer = false; // Falls die ParmFp selber geöffnet wurde

            if (pParmFp == null)
            {
                // A private temporary parameter file is opened read-write and owned here. It is
                // closed right after Main.shellVll has used it, before anything is drawn.
                pParmFp = DtaFilePointer.open(DtaType.LOBJ_PARM_PRIVATE_TMP, DtaFilePointer.kReadWrite);
                pParmOwer = true;
            }
            else
            {
                int stackTmp = 0;
                // STACK may be stored as a single int or as an array. A single value is wrapped
                // into a one-element array, so both forms reach the Gdx calls the same way.
                if (pParmFp.@get("STACK", ref stackTmp))//StackArray
                {
                    stack_ = new int[1];
                    stack_[0] = stackTmp;
                }
                else
                {
                    pParmFp.@get("STACK", ref stack_);
                }
                pParmFp.@get("COORD", ref coord);
                pParmFp.@get("CMODE", ref cmode);
            }

            string strType = "", strPartFill = "", strPartCon = "";

            Color clr_con0 = new Color();
            Color clr_fill0 = new Color();
            double[] lt_con = null;
            double? modelSpaceUnit = null;

            HatchPropGdx hatch = null;

            // DRAW selects the drawing type, where "H" adds a hatch. PART_CON and PART_FILL name
            // the layers whose colours are used for contour and fill.
            pLobjFp.get(new object[] { "GEN", "DRAW" }, ref strType);
            pLobjFp.get(new object[] { "GEN", "PART_CON" }, ref strPartCon);
            pLobjFp.get(new object[] { "GEN", "PART_FILL" }, ref strPartFill);

            Main.layerColor(ref clr_con0, strPartCon);

            LayerProp layer_0 = new LayerProp();
            // The contour linetype comes from the PART_CON layer. Only when both the layer and the
            // linetype lookups succeed is DEFUNIT read. The conversion of 1.0 into that unit
            // becomes modelSpaceUnit only if it differs from 1; otherwise null is passed to
            // imageVl.
            if (Main.layerPropGet(strPartCon, ref layer_0) &&
                Main.lineTypeGet(layer_0.lineType(), ref lt_con))
            {
                int defUnitTmp = 0;
                if (pParmFp.get("DEFUNIT", ref defUnitTmp))
                {
                    lUnit unit = (lUnit)defUnitTmp;
                    double transFactor = 1.0;
                    if (Main.acad_unit_cv(ref transFactor, unit))
                    {
                        if (transFactor != 1.0)
                            modelSpaceUnit = transFactor;
                    }
                }
            }

            if (strType == "H")
            {
                Main.layerColor(ref clr_fill0, strPartFill);
                // Hatch
                hatch = new HatchPropGdx();
                // Pattern name, scale and angle are read straight into the fields of the new
                // HatchPropGdx.
                pLobjFp.get(new object[] { "GEN", "HPNAME" }, ref hatch.pattern);
                pLobjFp.get(new object[] { "GEN", "HPSCALE" }, ref hatch.scale);
                pLobjFp.get(new object[] { "GEN", "HPANG" }, ref hatch.angle);
            }

            // Main.shellVll yields the data file with the VLL outlines and, for type H, the HATCH
            // outline. It is called while pParmFp is still open.
            DtaFilePointer pVllFp = Main.shellVll(pLobjFp, pParmFp);

            if (pParmOwer)
            {
                DtaFilePointer.close(ref pParmFp);
            }

            // Koordinatenpunkt
            if (coord != 0)
            {
                // Bit 10 (0x400) is set in the point flag; gdx_test uses the same bit with
                // imagePt.
                uint ityp0 = 0x400;
                pGdx.imagePt(stack_, ityp0, null, null);
            }

            // Linienzüge
            Vertex2Array vll = new Vertex2Array();
            if (pVllFp.get("VLL", ref vll))
            {
                // Same layout as flag_make, with cmode in bits 8 to 11. Each outline is drawn by
                // its own imageVl call with the contour colour and linetype.
                uint ityp0 = (uint)((cmode << 8) & 0xF00);
                for (int i = 0; i < vll.len(); i++)
                {
                    pGdx.imageVl(stack_, ityp0, vll.getVertexArray(i), clr_con0, null, lt_con, modelSpaceUnit);
                }
            }

            // hatch
            VertexArray vlHatch = new VertexArray();
            if ((strType == "H") && pVllFp.get("HATCH", ref vlHatch))
            {
                // Bit 1 is added for the hatched region. The hatch outline is wrapped as a region
                // with a single outline, so it has no holes.
                uint ityp0 = (uint)((cmode << 8 & 0xF00) | 2);
                pGdx.imageReg(stack_, ityp0,
                              new Vertex2Array(vlHatch), new Color(), null, null, 1.0, 0, clr_fill0, hatch);
            }

            // pVllFp is closed before return on this path, after all drawing calls.
            DtaFilePointer.close(ref  pVllFp);

            return;
        }

        /// <summary>
        /// Anzeige der Wand-Bearbeitung
        /// </summary>
        /// <param name="pGdx">Zeichenelement</param>
        /// <param name="pLobjFp">Objekt-Datei der Wand</param>
        /// <returns>
        /// Flag für das Vorhandensein einer Darstellung
        /// </returns>
        public static bool bravatec_wall_edit_image(Gdx pGdx, DtaFilePointer pLobjFp)
        {
            // Returns false at once when there is no Gdx, before the temporary parameter file is
            // opened.
            if (pGdx == null) return false;

            // The temporary parameter file collects VL, ACT and COORD for Main.gdx_image_by_type.
            // It is closed before return whether or not anything is drawn.
            DtaFilePointer ppLobjFp = DtaFilePointer.open(DtaType.LOBJ_PARM_PRIVATE_TMP, DtaFilePointer.kRead);
            object[] bravatec_dcl_get_key_1 = new object[] { };
            DataKey kpos = new DataKey();
            VertexArray vvl = new VertexArray();
            int act = 0;
            string sMode = "";
            string sCMode = "";
            bool wallEditVisible = false;

            // The keys under SN of the object file, when SN is a directory, are the valid values
            // for act. Without SN the list stays empty.
            kpos.set("SN");
            if (pLobjFp.get(kpos) != null && pLobjFp.get(kpos).isDir())
                pLobjFp.get(kpos).getKeyList(ref bravatec_dcl_get_key_1);

            object[] dk = { "*WALL_EDIT*", "BT" };
            kpos.set(dk);
            wallEditVisible = Main.cfgGet(kpos, ref act);
            object[] keyArr = new object[] { act };
            if (Array.IndexOf(bravatec_dcl_get_key_1, keyArr[0]) == -1 && bravatec_dcl_get_key_1.Length != 0)
            {
                wallEditVisible = true;
                act = (int)bravatec_dcl_get_key_1[0];
            }

            dk = new object[] { "*WALL_EDIT*", "MODE" };
            kpos.set(dk);
            Main.cfgGet(kpos, ref sMode);

            dk = new object[] { "*WALL_EDIT*", "VL" };
            kpos.set(dk);
            Main.cfgGet(kpos, ref vvl);

            dk = new object[] { "CORNER", "MODE" };
            kpos.set(dk);
            pLobjFp.get(kpos, ref sCMode);
            // VL is written only when the configured polyline has vertices.
            if (vvl.len() > 0)
            {
                ppLobjFp.set("VL", vvl);
            }

            // ACT is written only in SHELL mode, or in CORNER mode when the wall's own corner mode
            // is SHELL. COORD is set to 1 in every branch.
            if (sMode == "SHELL")
            {
                kpos.set("ACT");
                ppLobjFp.set(kpos, act);
                kpos.set("COORD");
                ppLobjFp.set(kpos, 1);
            }
            else if ((sMode == "CORNER") && (sCMode == "SHELL"))
            {
                kpos.set("ACT");
                ppLobjFp.set(kpos, act);
                kpos.set("COORD");
                ppLobjFp.set(kpos, 1);
            }
            else
            {
                kpos.set("COORD");
                ppLobjFp.set(kpos, 1);
            }

            // The wall image is built only when visible, and its display list is added to pGdx.
            if (wallEditVisible)
                pGdx.AddDisplayList(Main.gdx_image_by_type("WALL", pLobjFp, ppLobjFp));
            DtaFilePointer.close(ref ppLobjFp);
            return wallEditVisible;
        }

        /// <summary>
        /// Zeichnet die Panel-Outline im 2D Ansichtsfenster
        /// </summary>
        /// <param name="pGdx">
        /// 2D-Ansichtsfenster-Symbol
        /// </param>
        public static void bravatec_dcl_image_panel_outl(Gdx pGdx)
        {
            DataItem paneledit = Main.cfgGet("*PANEL_EDIT*");
            VertexArray vvlOutl = new VertexArray();
            if (!Main.cfgGet(new string[] { "*PANEL_EDIT*", "VL" }, ref vvlOutl))
                return; // falls keine Paneloutline existiert: fertig

            // Rücktransformation der 2D-Kontur
            Matrix3d dTrans = new Matrix3d();
            // When MTX is present, its inverse is applied to the stored outline to bring it back
            // from that frame.
            if (Main.cfgGet(new string[] { "*PANEL_EDIT*", "MTX" }, ref dTrans))
            {
                vvlOutl.transformBy(dTrans.inverse());
            }

            // aktuelle Kante
            int actual = 0;
            Main.cfgGet(new string[] { "*PANEL_EDIT*", "ACT_VX" }, ref actual);
            // ACT_VX is clamped to a valid segment index. Example: with 4 segments, 7 becomes 3
            // and -2 becomes 0.
            if (actual < 0) actual = 0;
            else if (actual >= vvlOutl.len()) actual = vvlOutl.len() - 1;

            double? strunkAbstand = null;

            // Begrenzungslinien sammeln
            Dictionary<object, List<double>> posByDx = new Dictionary<object, List<double>>();
            // LIM_SN holds groups, each with its own DX and an SN list of entries that carry a DX
            // each. A position is the sum of both DX values, and positions are gathered per inner
            // SN key across all groups. A missing LIM_SN or inner SN leaves its key list empty, so
            // the loops do not run.
            DataItem limSN = Main.cfgGet(new string[] { "*PANEL_EDIT*", "LIM_SN" });
            object[] bravatec_dcl_get_key_1 = new object[] { };
            if (limSN != null)
                limSN.getKeyList(ref bravatec_dcl_get_key_1);

            for (int i = 0; i < bravatec_dcl_get_key_1.Length; i++)
            {
                double limitDx = 0.0;
                limSN.get(new object[] { bravatec_dcl_get_key_1[i], "DX" }, ref limitDx);
                object[] bravatec_dcl_get_key_2 = new object[] { };
                DataItem lims = limSN.get(new object[] { bravatec_dcl_get_key_1[i], "SN" });
                if (lims != null)
                {
                    // The inner SN list is sorted before its keys are read, so within a group the
                    // position lists are filled in that order.
                    lims.sort();
                    lims.getKeyList(ref bravatec_dcl_get_key_2);
                }

                for (int j = 0; j < bravatec_dcl_get_key_2.Length; j++)
                {
                    double dx = 0.0;
                    lims.get(new object[] { bravatec_dcl_get_key_2[j], "DX" }, ref dx);
                    double relativ = limitDx + dx;
                    if (strunkAbstand != null)
                        relativ *= (double)strunkAbstand;
                    // Example: group A (DX 10) with entry k1 (DX 2) and group B (DX 20) with entry
                    // k1 (DX 5) give posByDx[k1] = {12, 25}.
                    if (posByDx.ContainsKey(bravatec_dcl_get_key_2[j]))
                        posByDx[bravatec_dcl_get_key_2[j]].Add(relativ);
                    else
                    {
                        posByDx[bravatec_dcl_get_key_2[j]] = new List<double>();
                        posByDx[bravatec_dcl_get_key_2[j]].Add(relativ);
                    }
                }
            }
            // limits lines
            foreach (List<double> posList in posByDx.Values)
            {
                VertexArray vvl = new VertexArray(vvlOutl);
                // Each collected list of limit positions gives one offset line, whatever the SN
                // keys are.
                vvl.offset(posList.ToArray());
                // Limit lines are drawn first, in COLOR_REF, with the low byte of the flag zero.
                pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_REF), vvl);
            }

            // Panel-Außenkontur
            pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_AXIS), vvlOutl);
            // aktuelle Kante hervorheben
            pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_HL), new VertexArray(vvlOutl.getVertex(actual)));
            // The current edge is drawn again in COLOR_HL, with a point at its middle; -10 and 3
            // are passed to imagePt as given.
            pGdx.imagePt(null, flag_make(0, Gdx.color.COLOR_HL), vvlOutl.getVertex(actual).mid(), null, null, -10, 3);

            // Ausdehnung der Darstellung
            Point3d pMin = new Point3d(), pMax = new Point3d();
            pGdx.extmaxGet(ref pMin, ref pMax);

            Point3dArray extmax = new Point3dArray();
            extmax.append(pMin);
            extmax.append(pMax);

            Main.cfgSet(new string[] { "*PANEL_OUTL*", "EXT" }, extmax);
            // Außenkontur
            Main.cfgSet(new string[] { "*PANEL_OUTL*", "VL" }, vvlOutl);
        }
        /// <summary>
        /// Zeichnet die Panel-Outline im 2D Ansichtsfenster
        /// </summary>
        /// <returns>
        /// 2D-Ansichtsfenster-Symbol
        /// </returns>
        public static GdxInterface bravatec_dcl_image_panel_outl()
        {
            GdxInterface panelOutl = null;

            Gdx pGdx = new Gdx();

            bravatec_dcl_image_panel_outl(pGdx);

            // An empty drawing returns null instead of an empty GdxInterface.
            if (pGdx.lenGet() > 0)
            {
                // Nur dann Panel-Outline anzeigen, falls sie sichtbar ist
                panelOutl = new GdxInterface();
                panelOutl.setDisplayList(pGdx.getDisplayList());
            }
            return panelOutl;
        }

        /// <summary>
        /// Zeichnet das Symbol der Orientierung von Paneelen im 3D-Raum
        /// im 2D-Ansichtsfenster
        /// </summary>
        /// <param name="w">
        /// Winkel des Symbols im 2D-Ansichtsfenster
        /// </param>
        /// <returns>
        ///  ausgefüllter Gdx-Puffer, in dem die Orientierung in 2D-Darstellung angezeigt wird
        /// </returns>
        public static GdxInterface ath_st3d_panel_orient(ref double w)
        {
            GdxInterface pGdxPuffer = null;

            Gdx pGdx = new Gdx();
            // w receives the symbol angle in degrees from the drawing overload; the buffer is
            // returned only when pGdx has entries.
            w = ath_st3d_panel_orient(pGdx);

            if (pGdx.lenGet() > 0)
            {
                pGdxPuffer = new GdxInterface();
                pGdxPuffer.setDisplayList(pGdx.getDisplayList());
            }

            return pGdxPuffer;
        }

        /// <summary>
        /// Zeichnet das Symbol der Orientierung von Paneelen im 3D-Raum
        /// im 2D-Ansichtsfenster
        /// </summary>
        /// <param name='pGdx'>
        /// Zeichen-Element, das zum Zurückliefern der Zeichenanweisungen dient
        /// </param>
        /// <returns>
        /// Winkel des Symbols im 2D-Ansichtsfenster
        /// </returns>
        public static double ath_st3d_panel_orient(Gdx pGdx)
        {
            // Richtung des Panels
            Vector3d hvc = new Vector3d(0, 0, -1);
            // The panel direction defaults to (0,0,-1) when HVC is not configured. The mere
            // presence of REVERT flips it.
            Main.cfgGet(new string[] { "*PANEL_EDIT*", "HVC" }, ref hvc);
            if (Main.cfgGet(new string[] { "*PANEL_EDIT*", "REVERT" }) != null)
                hvc.scale(-1);

            // Außenlinie
            VertexArray outl = Main.gOutline(22, new double[] { -1.0 });

            // nach unten zeigender Pfeil
            VertexArray vlPfeil01 = Main.gOutline(19, new double[] { 2, 1 });
            // The arrow outline is turned by three quarters of a turn and moved to (1.2, 1.0),
            // beside the outline at the origin.
            vlPfeil01.rotate(3.0 * Math.PI / 2.0);
            vlPfeil01.move(new Vector3d(1.2, 1.0));

            // Pfeile für die 3D-Situation der Panelstruktur
            Vertex vlPfeil03 = null;
            Vertex vlPfeil02 = null;

            // The plan arrows exist only when the direction has an xy part. vlPfeil03 points 0.5
            // along that part, and vlPfeil02 is a line of length 2 across it through the origin.
            if ((hvc.x != 0) || (hvc.y != 0))
            {// projizierte Pfeilrichtung in der xy-Ebene
                double dH200 = Main.angle(Point3d.kOrigin, new Point3d(hvc.x, hvc.y));

                vlPfeil03 = new Vertex(Point3d.kOrigin, Main.polar(dH200, 0.5).asPoint());
                vlPfeil02 = new Vertex(Main.polar(dH200 + Math.PI / 2.0, 1.0).asPoint(), Main.polar(dH200 - Math.PI / 2.0, 1.0).asPoint());
            }

            // Projektion des Normalenvektors auf die Bildebene
            double dR200 = Main.angle(Point3d.kOrigin, new Point3d(Point3d.kOrigin.distanceTo(new Point3d(hvc.x, hvc.y)), hvc.z));
            // dR200 is the elevation of the direction: the angle of the point (horizontal length,
            // z). vlPfeil00 is built from this raw angle, before the adjustment below.
            Vertex vlPfeil00 = new Vertex(Point3d.kOrigin, Main.polar(dR200, 0.5).asPoint());

            // Wegen der Pfeilrichtung muss dR200 in die obere Hälfte gebracht werden.
            if (dR200 > Math.PI) dR200 -= Math.PI;
            // dHMin300 is dR200 turned a quarter turn toward zero, giving the line perpendicular
            // to the direction in the side view. Example: for the default (0,0,-1), Main.angle may
            // report (0,-1) as 3π/2 (reduced to π/2, minus π/2) or as -π/2 (plus π/2); either way
            // dHMin300 is 0 and 0 degrees is returned. For (1,0,0), dR200 = 0 gives -π/2 and 90
            // degrees.
            double dHMin300 = dR200 + (dR200 < 0 ? 1.0 / 2.0 : -1.0 / 2.0) * Math.PI;
            // vlPfeil04 is that perpendicular with length 1, moved right by 1.2. vlPfeil00 is
            // moved to its midpoint, so the elevation arrow sits on it.
            Vertex vlPfeil04 = new Vertex(Point3d.kOrigin, Main.polar(dHMin300, 1.0).asPoint());
            vlPfeil04.move(new Vector3d(1.2, 0.0));
            vlPfeil00.move(vlPfeil04.mid().asVector());

            Color clrBlue = new Color();
            // The outline and the down arrow use this fixed colour with flag 0, so they carry no
            // colour mode bits; the other arrows use flag_make colour modes instead.
            clrBlue.setOleColor(0x00FF);
            // Symbol auffüllen
            pGdx.imageVl(null, 0, outl, clrBlue);
            pGdx.imageVl(null, 0, vlPfeil01, clrBlue);
            if (vlPfeil02 != null)
            {
                pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_AUX),
                        new VertexArray(vlPfeil02));
            }
            if (vlPfeil03 != null)
                pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_BASE),
                             new VertexArray(vlPfeil03));

            pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_AUX),
                         new VertexArray(vlPfeil04));
            pGdx.imageVl(null, flag_make(0, Gdx.color.COLOR_BASE),
                         new VertexArray(vlPfeil00));

            // The returned angle is the absolute value of dHMin300, converted to degrees.
            return Main.gDeg(Math.Abs(dHMin300));
        }

        /// <summary>
        /// Testausgabe verschiedener Zeichenelemente (Schraffuren, Texte, Flags, Bilder, Punkte)
        /// </summary>
        /// <param name="pGdx">Zeichenobjekt</param>
        /// <param name="clr_con0">Konturfarbe oder null</param>
        /// <param name="clr_fill0">Füllfarbe oder null</param>
        /// <param name="lt_con0">Linientyp der Kontur</param>
        /// <param name="hatch0">Schraffur oder null</param>
        public static void gdx_test(
                        Gdx pGdx,
                        Color clr_con0,
                        Color clr_fill0,
                        double[] lt_con0,
                        HatchPropGdx hatch0)
        {
            if (pGdx == null) return;
            // Only sections whose bool is true draw. As set, that is the initial point (iModus 1)
            // and the text alignment section. The shapes and matrices are still built for disabled
            // sections, and vl and dTransMatrix carry their changes from one section to the next.
            int iModus = 1;
            bool bHatchTest1 = false;
            bool bHatchTest2 = false;
            bool bStringTest = false;
            bool bAlignTest = true;
            bool bFlagTest = false;
            bool bFlipTest = false;
            bool bDrwModTest = false;
            bool bClipTest = false;
            bool bMskTest = false;
            bool bOverlapTest = false;
            bool bHoleTest = false;
            bool bPicTest = false;
            bool bPointTest = false;
            bool bAnnotScaleTest = false;
            // Flag für die Anzeige-Logik
            uint iFlg = 1 << 10;
            if (iModus != 0)
            {
                // Bit 10 with no point and no colour; bravatec_gdx_image_shell uses the same bit
                // for its coordinate point.
                pGdx.imagePt(null, iFlg, null, null);
            }

            // default
            Color clr_con = (clr_con0 != null) ? clr_con0 : new Color();
            // A null contour colour becomes a new Color, and a null fill colour becomes colour
            // index 1.
            Color clr_fill = clr_fill0;
            if (clr_fill == null)
            {
                clr_fill = new Color();
                clr_fill.setColorIndex(1);
            }

            VertexArray vl = new VertexArray();
            vl.append(new Vertex(new Point3d(-100, 0), new Point3d(-100, -20)));
            vl.append(new Point3d(100, -20));
            vl.append(new Point3d(100, 0));
            vl.append(new Point3d(-100, 0));
            // iFlg switches to bit 1, the flag used for the hatched regions below.
            iFlg = (1 << 1);

            HatchPropGdx hatch = new HatchPropGdx();
            hatch.pattern = "ANSI31";
            hatch.scale = 4;

            // Hatch an einem Rechteck testen.
            if (bHatchTest1)
            {
                pGdx.imageVl(null, 0, vl, clr_con, null, lt_con0, 1.0, 0);
                pGdx.imageReg(null, iFlg, new Vertex2Array(vl), clr_con,
                              null,
                              null,
                              1.0, 0,
                              clr_fill,
                              hatch0 != null ? hatch0 : hatch);
            }

            // ein komplexeres Beispiel
            hatch.angle = Math.PI / 4.0;
            hatch.pattern = "ANSI33";
            hatch.scale = 4.0;
            // setLogicalLength(0) empties vl, so the L-shaped outline replaces the rectangle.
            // Later sections do the same before building new shapes.
            vl.setLogicalLength(0);
            vl.append(new Vertex(new Point3d(0, 0), new Point3d(0, -20)));
            vl.append(new Point3d(180, -20));
            vl.append(new Point3d(180, -220));
            vl.append(new Point3d(400, -220));
            vl.append(new Point3d(400, -200));
            vl.append(new Point3d(200, -200));
            vl.append(new Point3d(200, 0.0));
            vl.append(new Point3d(0, 0));
            // hatch
            if (bHatchTest2)
            {
                pGdx.imageVl(null, 0, vl, clr_con, null, lt_con0, 1.0, 0);
                pGdx.imageReg(null, iFlg, new Vertex2Array(vl), clr_con,
                              null,
                              null,
                              1.0, 0,
                              clr_fill,
                              hatch0 != null ? hatch0 : hatch);
            }

            Matrix3d dTransMatrix = new Matrix3d();
            dTransMatrix.setToTranslation(new Vector3d(250, 0));
            // The translation, and after it the rotation, are applied to vl itself, so later
            // sections start from the moved and rotated outline unless they rebuild vl.
            vl.transformBy(dTransMatrix);
            if (bHatchTest2)
            {
                pGdx.imageVl(null, 0, vl, clr_con, null, lt_con0, 1.0, 0);
                pGdx.imageReg(null, iFlg, new Vertex2Array(vl), clr_con,
                              null,
                              null,
                              1.0, 0,
                              clr_fill,
                              hatch0 != null ? hatch0 : hatch);
            }

            Matrix3d rotateMatrix = new Matrix3d();
            rotateMatrix.setToRotation(Math.PI / 4.0);
            vl.transformBy(rotateMatrix);
            if (bHatchTest2)
            {
                pGdx.imageVl(null, 0, vl, clr_con, null, lt_con0, 1.0, 0);
                pGdx.imageReg(null, iFlg, new Vertex2Array(vl), clr_con,
                              null,
                              null,
                              1.0, 0,
                              clr_fill,
                              hatch0 != null ? hatch0 : hatch);
            }

            // 2) imageTxt
            if (bStringTest)
            {
                pGdx.imageTxt(null, (1 << 4), "Hallo1", clr_con, null, null);
                dTransMatrix.setToTranslation(new Vector3d(0, 2));
                pGdx.imageTxt(null, 1, "Hallo2", clr_con, dTransMatrix, null);
                dTransMatrix.setToTranslation(new Vector3d(0, 4));
                Color clr_c = new Color(), clr_l = new Color();
                clr_c.setColor(255 * 65536);
                clr_l.setColor(255 * 256);
                pGdx.imageTxt(null, (1 << 4) | 1, "Hallo3", clr_c, dTransMatrix, null);
                dTransMatrix.setToTranslation(new Vector3d(0, 6));
                clr_c.setColor(16777215 /*255 * 65536 + 255 * 256 + 255*/);
                pGdx.imageTxt(null, (1 << 4) | 1, "Hallo4", clr_c, dTransMatrix, null);
                dTransMatrix.setToTranslation(new Vector3d(0, 8));
                clr_c.setColor(0);
                pGdx.imageTxt(null, (1 << 4) | 1, "Hallo5", clr_c, dTransMatrix, null);
                dTransMatrix.setToTranslation(new Vector3d(10, 0));
                DataItem dt = new DataItem();
                dt.set("TEXT", "Juchu1");
                dt.set("HEIGHT", 2);
                pGdx.imageTxt(null, (1 << 4) | 1, dt, clr_c, dTransMatrix);
            }

            // 3.1) Textausrichtung an einem Punkt
            if (bAlignTest)
            {
                DataItem dt = new DataItem();
                dTransMatrix.setToTranslation(new Vector3d(20, 0));
                pGdx.imagePt(null, 0, Point3d.kOrigin, clr_con, dTransMatrix);
                // Each anchor is drawn three times at one point: as a string with an alignment
                // code, and as a DataItem at height 2 and at height 3, the last with an int-pair
                // alignment. flag_make(1, ...) keeps low byte 1 and sets the colour mode.
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_BASE), "BLg", clr_con0, dTransMatrix, "BL");
                dt.set("TEXT", "BLg");
                dt.set("ALIGN", "BL");
                dt.set("HEIGHT", 2);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_AUX), dt, clr_con0, dTransMatrix);
                dt.set("ALIGN", new int[] { 0, 0 });
                dt.set("HEIGHT", 3);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_HL), dt, clr_con0, dTransMatrix);

                dTransMatrix.setToTranslation(new Vector3d(20, 10));
                pGdx.imagePt(null, 0, Point3d.kOrigin, clr_con, dTransMatrix);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_BASE), "CCg", clr_con0, dTransMatrix, "CC");
                dt.set("TEXT", "CCg");
                dt.set("ALIGN", "CC");
                dt.set("HEIGHT", 2);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_AUX), dt, clr_con0, dTransMatrix);
                dt.set("ALIGN", new int[] { 1, 2 });
                dt.set("HEIGHT", 3);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_HL), dt, clr_con0, dTransMatrix);

                dTransMatrix.setToTranslation(new Vector3d(20, 20));
                pGdx.imagePt(null, 0, Point3d.kOrigin, clr_con, dTransMatrix);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_BASE), "TRg", clr_con0, dTransMatrix, "TR");
                dt.set("TEXT", "TRg");
                dt.set("ALIGN", "TR");
                dt.set("HEIGHT", 2);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_AUX), dt, clr_con0, dTransMatrix);
                dt.set("ALIGN", new int[] { 2, 3 });
                dt.set("HEIGHT", 3);
                pGdx.imageTxt(null, flag_make(1, Gdx.color.COLOR_HL), dt, clr_con0, dTransMatrix);
            }

            // 3.2) flag-Kombinationen
            dTransMatrix.setToTranslation(new Vector3d(0, -100));
            // From here on iFlg is bit 10 again, for the flag, draw-mode, clip and mask sections.
            iFlg = (1 << 10);
            if (bFlagTest)
            {
                pGdx.imagePt(null, iFlg, null, new Color());
                pGdx.imageVl(null, iFlg, vl);
                pGdx.imageReg(null, iFlg | (1 << 4), new Vertex2Array(vl), null, dTransMatrix);
                pGdx.imageTxt(null, (1 << 10) | (1 << 4) | 1, "Hallo3", null, null, null, null);
            }
            if (bFlipTest)
            {
                pGdx.imagePt(null, 0, null, null);
                pGdx.imageVl(null, 0, vl);
                pGdx.imageReg(null, (1 << 4) + (1 << 1), new Vertex2Array(vl), null, dTransMatrix);
                pGdx.imageTxt(null, (1 << 4), "Hallo4", null, null, null, null);
            }

            // 3.3) zusätzliche Zeichenmodi
            if (bDrwModTest)
            {
                dTransMatrix.setToTranslation(new Vector3d(-150, 0));
                pGdx.imageVl(null, iFlg, vl, null, dTransMatrix, null, 0, 1);
                dTransMatrix.setToTranslation(new Vector3d(-150, -100));
                pGdx.imageReg(null, iFlg | (1 << 4), new Vertex2Array(vl), null, dTransMatrix, null, 0, 1);
                dTransMatrix.setToTranslation(new Vector3d(0, 0));
                pGdx.imageVl(null, iFlg, vl, null, dTransMatrix, null, 0, 6);
                dTransMatrix.setToTranslation(new Vector3d(0, -100));
                pGdx.imageReg(null, iFlg | (1 << 4), new Vertex2Array(vl), null, dTransMatrix, null, 0, 6);
            }

            // 3.4) Linientypen mit unterschiedlicher Skalierung
            double[] lt_pat = new[] { 10.0, -4.0 };
            // The same dash list {10, -4} is drawn with the factor 1.0 and then 3.0 as last
            // argument, at four offsets.
            if (bClipTest)
            {
                dTransMatrix.setToTranslation(new Vector3d(-150, 0));
                pGdx.imageVl(null, iFlg, vl, null, dTransMatrix, lt_pat, 1.0);
                dTransMatrix.setToTranslation(new Vector3d(-150, -100));
                pGdx.imageReg(null, iFlg | (1 << 4), new Vertex2Array(vl), null, dTransMatrix, lt_pat, 1.0);
                dTransMatrix.setToTranslation(new Vector3d(0, 0));
                pGdx.imageVl(null, iFlg, vl, null, dTransMatrix, lt_pat, 3.0);
                dTransMatrix.setToTranslation(new Vector3d(0, -100));
                pGdx.imageReg(null, iFlg | (1 << 4), new Vertex2Array(vl), null, dTransMatrix, lt_pat, 3.0);
            }

            // Schrägstellung bzgl. der x-Achse
            Matrix3d rotMtx2 = new Matrix3d();
            // rotMtx2 tilts about the x axis by π/4, so shapes leave the xy plane. The mask
            // section draws each shape flat, with the tilt in the placement matrix, and with the
            // tilt applied to the geometry.
            rotMtx2.setToRotation(Math.PI / 4.0, Vector3d.kXAxis);
            Vertex2Array vlReg = new Vertex2Array();
            if (bMskTest)
            {
                Matrix3d scaleMtx = new Matrix3d();
                scaleMtx.setToScaling(20);
                dTransMatrix.setToTranslation(new Vector3d(0, 80));
                pGdx.imageTxt(null, iFlg | (1 << 4) | 1, "Hallo5", clr_con, dTransMatrix.multiply(scaleMtx), null);
                dTransMatrix.setToTranslation(new Vector3d(-250, 80));
                pGdx.imageTxt(null, iFlg | (1 << 4) | 1, "Hallo6", clr_con, dTransMatrix.multiply(rotMtx2).multiply(scaleMtx), null);

                vl.setLogicalLength(0);
                vl.append(new Vertex(new Point3d(-50, 0), new Point3d(-50, -70)));
                vl.append(new Point3d(50, -70));
                vl.append(new Point3d(50, 0));
                vl.append(new Point3d(-50, 0));
                dTransMatrix.setToTranslation(new Vector3d(0, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix, lt_con0);
                dTransMatrix.setToTranslation(new Vector3d(-250, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix.multiply(rotMtx2), lt_con0);
                vl.transformBy(rotMtx2);
                dTransMatrix.setToTranslation(new Vector3d(-500, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix, lt_con0);

                vl = Main.gOutline(901, new Vector3d(), new double[] { 6, 100, 80 });
                dTransMatrix.setToTranslation(new Vector3d(0, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix, lt_con0);
                dTransMatrix.setToTranslation(new Vector3d(-250, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix.multiply(rotMtx2), lt_con0);
                vl.transformBy(rotMtx2);
                dTransMatrix.setToTranslation(new Vector3d(-500, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix, lt_con0);

                vl = Main.gOutline(22, new Vector3d(), new double[] { -70 });
                dTransMatrix.setToTranslation(new Vector3d(0, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix, lt_con0);
                dTransMatrix.setToTranslation(new Vector3d(-250, 0));
                pGdx.imageVl(null, iFlg, vl, clr_con, dTransMatrix.multiply(rotMtx2), lt_con0);
                dTransMatrix.setToTranslation(new Vector3d(-500, 0));
                pGdx.imageVl(null, iFlg, vl.getTransformedCopy(rotMtx2), clr_con, dTransMatrix, lt_con0);

                dTransMatrix.setToTranslation(new Vector3d(0, -150));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(-250, -150));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, dTransMatrix.multiply(rotMtx2), lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vl.transformBy(rotMtx2);
                dTransMatrix.setToTranslation(new Vector3d(-500, -150));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                // Region mit Öffnungen
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -70 }));
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -20 }));
                vl.setLogicalLength(0);
                vl.append(new Vertex(new Point3d(30, -10), new Point3d(30, 35)));
                vl.append(new Point3d(55, 35));
                vl.append(new Point3d(55, -10));
                vl.append(new Point3d(30, -10));
                vlReg.append(vl);
                dTransMatrix.setToTranslation(new Vector3d(0, -300));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(-250, -300));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix.multiply(rotMtx2), lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vlReg.transformBy(rotMtx2);
                dTransMatrix.setToTranslation(new Vector3d(-500, -300));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                // The region is rebuilt because vlReg was tilted in place just before. This copy
                // is drawn with bit 0 instead of bit 1.
                vlReg.setLogicalLength(0);
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -70 }));
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -20 }));
                vl.setLogicalLength(0);
                vl.append(new Vertex(new Point3d(30, -10), new Point3d(30, 35)));
                vl.append(new Point3d(55, 35));
                vl.append(new Point3d(55, -10));
                vl.append(new Point3d(30, -10));
                vlReg.append(vl);
                dTransMatrix.setToTranslation(new Vector3d(0, -450));
                pGdx.imageReg(null, iFlg | 1 | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(-250, -450));
                pGdx.imageReg(null, iFlg | 1 | (1 << 4), vlReg, clr_con, dTransMatrix.multiply(rotMtx2), lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vlReg.transformBy(rotMtx2);
                dTransMatrix.setToTranslation(new Vector3d(-500, -450));
                pGdx.imageReg(null, iFlg | 1 | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
            }

            // 4) überlappende Regionen
            if (bOverlapTest)
            {
                Matrix3d shiftMtx = new Matrix3d();
                shiftMtx.setToTranslation(new Vector3d(20, -5));
                vl.setLogicalLength(0);
                vl.append(new Vertex(new Point3d(0, 0), new Point3d(0, 50)));
                vl.append(new Point3d(70, 50));
                vl.append(new Point3d(70, 0));
                vl.append(new Point3d(0, 0));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, null, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vl.transformBy(shiftMtx);
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, null, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                dTransMatrix.setToTranslation(new Vector3d(0, -70));
                vl = Main.gOutline(22, new Vector3d(), new double[] { -50 });
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vl.transformBy(shiftMtx);
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), new Vertex2Array(vl), clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                dTransMatrix.setToTranslation(new Vector3d(150, -70));
                vlReg.setLogicalLength(0);
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -50 }));
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -8 }));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vlReg.transformBy(shiftMtx);
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                dTransMatrix.setToTranslation(new Vector3d(300, -70));
                vlReg.setLogicalLength(0);
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -50 }));
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -20 }));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vlReg.transformBy(shiftMtx);
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                dTransMatrix.setToTranslation(new Vector3d(450, -70));
                vlReg.setLogicalLength(0);
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -50 }));
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -20 }));
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg.getTransformedCopy(rotMtx2), clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                vlReg.transformBy(shiftMtx);
                pGdx.imageReg(null, iFlg | (1 << 1) | (1 << 4), vlReg.getTransformedCopy(rotMtx2), clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
            }

            // 5) Öffnungen mit verschiedenen Formen
            if (bHoleTest)
            {
                Matrix3d holeMtx = new Matrix3d();
                Matrix3d innerMtx = new Matrix3d();
                innerMtx.setToTranslation(new Vector3d(20, 20));
                vl.setLogicalLength(0);
                vl.append(new Vertex(new Point3d(0, 0), new Point3d(80, 0)));
                vl.append(new Point3d(80, 80));
                vl.append(new Point3d(0, 80));
                vl.append(new Point3d(0, 0));
                vlReg.setLogicalLength(0);
                vlReg.append(vl);

                // Eckpunkte der Öffnungen als x,y-Folgen
                double[][] holeShapes = new double[][]
                {
                    new double[] { 0, 0, 20, 20, 40, 0, 40, 40, 0, 40, 0, 0 },
                    new double[] { 0, 0, 10, 20, 30, 20, 40, 0, 40, 40, 0, 40, 0, 0 },
                    new double[] { 0, 0, 10, 20, 20, 20, 30, 20, 40, 0, 40, 40, 0, 40, 0, 0 },
                    new double[] { 0, 0, 40, 0, 40, 40, 20, 40, 20, 20, 0, 20, 0, 0 },
                    new double[] { 0, 0, 40, 0, 40, 40, 20, 40, 20, 20, 10, 20, 0, 20, 0, 0 },
                    new double[] { 0, 0, 40, 0, 40, 40, 20, 40, 20, 10, 10, 20, 0, 10, 0, 0 },
                    new double[] { 0, 0, 40, 0, 40, 40, 20, 40, 20, 10, 15, 20, 0, 20, 0, 0 },
                    new double[] { 0, 0, 40, 0, 40, 40, 20, 40, 20, 10, 15, 20, 10, 20, 0, 20, 0, 0 },
                    new double[] { 0, 0, 20, 0, 20, 20, 40, 20, 40, 40, 0, 40, 0, 0 },
                    new double[] { 0, 0, 20, 0, 20, 20, 30, 20, 40, 20, 40, 40, 0, 40, 0, 0 }
                };
                double[][] holeOffsets = new double[][]
                {
                    new double[] { 0, 0 }, new double[] { 100, 0 }, new double[] { 200, 0 }, new double[] { 300, 0 }, new double[] { 400, 0 },
                    new double[] { 0, 200 }, new double[] { 100, 200 }, new double[] { 200, 200 }, new double[] { 300, 200 }, new double[] { 400, 200 }
                };

                // Each shape is a flat x,y list: the first two points form the first vertex, and
                // each further pair is appended. Every shape is drawn alone at its offset, then
                // again 100 higher as the second outline inside the 80 by 80 square, shifted by
                // (20, 20).
                for (int k = 0; k < holeShapes.Length; k++)
                {
                    double[] c = holeShapes[k];
                    vl.setLogicalLength(0);
                    vl.append(new Vertex(new Point3d(c[0], c[1]), new Point3d(c[2], c[3])));
                    for (int n = 4; n < c.Length; n += 2)
                        vl.append(new Point3d(c[n], c[n + 1]));

                    // Form allein
                    holeMtx.setToTranslation(new Vector3d(holeOffsets[k][0], holeOffsets[k][1]));
                    pGdx.imageReg(null, (1 << 4) | (1 << 1), new Vertex2Array(vl), clr_con, holeMtx, lt_con0,
                                  1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                    // Form als Öffnung im Quadrat
                    vlReg.setVertexArrayAt(1, vl.getTransformedCopy(innerMtx));
                    holeMtx.setToTranslation(new Vector3d(holeOffsets[k][0], holeOffsets[k][1] + 100));
                    pGdx.imageReg(null, (1 << 4) | (1 << 1), vlReg, clr_con, holeMtx, lt_con0,
                                  1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                }
            }

            // 6) Bilder
            if (bPicTest)
            {
                int kPicY = 0;
                // Pictures are placed by two corner points, with kPicY stepping up per row. Names
                // and numeric ids are passed as given, including names without extension or
                // unknown names, and some entries pass 64 as the second argument.
                pGdx.imagePic(null, null, "annoscale", new Point3d(0, kPicY), new Point3d(32, kPicY + 32));
                pGdx.imagePic(null, null, "annoscale.ico", new Point3d(50, kPicY), new Point3d(82, kPicY + 32));
                kPicY += 50;
                pGdx.imagePic(null, null, "brand-logo.ico", new Point3d(0, kPicY), new Point3d(32, kPicY + 32));
                pGdx.imagePic(null, null, "eckrohr_.ico", new Point3d(50, kPicY), new Point3d(82, kPicY + 32));
                pGdx.imagePic(null, 64, "s_l_einfach.bmp", new Point3d(100, kPicY), new Point3d(116, kPicY + 16));
                pGdx.imagePic(null, null, "links_eckig.bmp", new Point3d(130, kPicY), new Point3d(157, kPicY + 25));
                kPicY += 50;
                pGdx.imagePic(null, null, "Error.ico", new Point3d(0, kPicY), new Point3d(16, kPicY + 16));
                kPicY += 20;
                // System-Icons nach Ressourcen-ID
                pGdx.imagePic(null, null, 32512, new Point3d(0, kPicY), new Point3d(32, kPicY + 32));
                pGdx.imagePic(null, null, 32513, new Point3d(40, kPicY), new Point3d(72, kPicY + 32));
                pGdx.imagePic(null, null, 32514, new Point3d(80, kPicY), new Point3d(112, kPicY + 32));
                pGdx.imagePic(null, null, 32515, new Point3d(120, kPicY), new Point3d(152, kPicY + 32));
                pGdx.imagePic(null, null, 32516, new Point3d(160, kPicY), new Point3d(192, kPicY + 32));
                pGdx.imagePic(null, null, 32517, new Point3d(200, kPicY), new Point3d(232, kPicY + 32));
                pGdx.imagePic(null, null, 32518, new Point3d(240, kPicY), new Point3d(272, kPicY + 32));
                kPicY += 70;
                pGdx.imagePic(null, null, "test_schwarz.bmp", new Point3d(0, kPicY), new Point3d(40, kPicY + 20));
                pGdx.imagePic(null, null, "test_weiss.bmp", new Point3d(50, kPicY), new Point3d(90, kPicY + 20));
                pGdx.imagePic(null, null, "test_rot.bmp", new Point3d(100, kPicY), new Point3d(140, kPicY + 20));
                pGdx.imagePic(null, null, "test_schwarz.bmp", new Point3d(170, kPicY), new Point3d(260, kPicY + 35));
                kPicY += 30;
                pGdx.imagePic(null, 64, "test_schwarz.bmp", new Point3d(0, kPicY), new Point3d(40, kPicY + 20));
                pGdx.imagePic(null, 64, "test_weiss.bmp", new Point3d(50, kPicY), new Point3d(90, kPicY + 20));
                pGdx.imagePic(null, 64, "test_rot.bmp", new Point3d(100, kPicY), new Point3d(140, kPicY + 20));
                kPicY += 30;
                pGdx.imagePic(null, null, "test_1bit.ico", new Point3d(0, kPicY), new Point3d(16, kPicY + 16));
                pGdx.imagePic(null, null, "test_4bit.ico", new Point3d(30, kPicY), new Point3d(46, kPicY + 16));
                pGdx.imagePic(null, null, "test_8bit.ico", new Point3d(60, kPicY), new Point3d(76, kPicY + 16));
                pGdx.imagePic(null, null, "test_24bit.ico", new Point3d(90, kPicY), new Point3d(106, kPicY + 16));
                pGdx.imagePic(null, null, "test_32bit.ico", new Point3d(120, kPicY), new Point3d(136, kPicY + 16));
                kPicY += 30;
                pGdx.imagePic(null, null, "unbekannt", new Point3d(0, kPicY), new Point3d(32, kPicY + 32));
                pGdx.imagePic(null, null, 123, new Point3d(50, kPicY), new Point3d(82, kPicY + 32));
                kPicY += 50;
            }

            // 7) Punktsymbole in verschiedenen Größen
            if (bPointTest)
            {
                // Draws a grid of point symbols 5 units apart: column k uses symbols[k] and each
                // row uses sizes[row]. Null entries leave size or symbol to imagePt, and the third
                // row uses a changed colour.
                int?[] symbols = { null, 2, 4, 8, 32, 64, 3, 102 };
                double?[] sizes = { null, 2.0, 4.0 };
                Color clrPt = new Color();
                for (int row = 0; row < sizes.Length; row++)
                {
                    if (row == 2)
                        clrPt.setColor(255 * 65536);
                    for (int k = 0; k < symbols.Length; k++)
                    {
                        pGdx.imagePt(null, 0, new Point3d(5 * k, 5 * row), clrPt, null, sizes[row], symbols[k]);
                    }
                }
            }

            // 8) Skalierung von Bildern, Punkten, Linien, Regionen und Texten
            if (bAnnotScaleTest)
            {
                int kTblNo = 0;
                int kDist = 50;
                Color clr1 = new Color(), clr2 = new Color();
                clr1.setColor(255 * 65536);
                clr2.setColor(255 * 256);
                double[] lt_pat1 = new[] { 2.0, -1.0 };
                double vFactor = 3.0;
                // flgVal (bit 2) is passed as the extra flag, and vFactor 3.0 as the factor, to
                // the line and region calls below.
                uint flgVal = (1 << 2);

                // Bilder
                pGdx.imagePic(null, null, "annoscale", new Point3d(0, kTblNo), new Point3d(32, 32 + kTblNo));
                pGdx.imagePic(null, null, "brand-logo.ico", new Point3d(40, kTblNo), new Point3d(72, 32 + kTblNo));
                pGdx.imagePic(null, null, "eckrohr_.ico", new Point3d(80, kTblNo), new Point3d(112, 32 + kTblNo));
                pGdx.imagePic(null, 64, "s_l_einfach.bmp", new Point3d(120, kTblNo), new Point3d(136, 16 + kTblNo));
                pGdx.imagePic(null, null, "links_eckig.bmp", new Point3d(140, kTblNo), new Point3d(167, 25 + kTblNo));
                pGdx.imagePic(null, null, "Error.ico", new Point3d(170, kTblNo), new Point3d(186, 16 + kTblNo));
                pGdx.imagePic(null, null, 32512, new Point3d(190, kTblNo), new Point3d(222, 32 + kTblNo));
                pGdx.imagePic(null, null, "test_schwarz.bmp", new Point3d(230, kTblNo), new Point3d(240, 35 + kTblNo));

                // Punkte
                kTblNo -= 30;
                pGdx.imagePt(null, 0, new Point3d(0, kTblNo), clr_con);
                pGdx.imagePt(null, 0, new Point3d(5, kTblNo), clr1);
                pGdx.imagePt(null, 0, new Point3d(10, kTblNo), clr1, null, 4.0);
                pGdx.imagePt(null, 0, new Point3d(15, kTblNo), clr1, null, 4.0, 3);
                pGdx.imagePt(null, (1 << 10), new Point3d(20, kTblNo), clr1, null, 4.0, 3);

                // Linienzüge
                vl = Main.gOutline(22, new Vector3d(), new double[] { -20 });
                dTransMatrix.setToTranslation(new Vector3d(0, kTblNo));
                pGdx.imageVl(null, 0, vl, clr_con, dTransMatrix);
                kTblNo -= kDist;
                dTransMatrix.setToTranslation(new Vector3d(0, kTblNo));
                pGdx.imageVl(null, 0, vl, clr1, dTransMatrix, lt_pat1);
                dTransMatrix.setToTranslation(new Vector3d(kDist, kTblNo));
                pGdx.imageVl(null, 0, vl, clr1, dTransMatrix, lt_pat1, vFactor);
                dTransMatrix.setToTranslation(new Vector3d(2 * kDist, kTblNo));
                pGdx.imageVl(null, 0, vl, clr1, dTransMatrix, lt_pat1, vFactor, flgVal);
                dTransMatrix.setToTranslation(new Vector3d(3 * kDist, kTblNo));
                pGdx.imageVl(null, (1 << 10), vl, clr1, dTransMatrix, null, vFactor, flgVal);

                // Regionen
                kTblNo -= kDist;
                // vlReg is appended to without being cleared. With only this section enabled it
                // starts empty and ends with these three outlines.
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -20 }));
                vlReg.append(Main.gOutline(22, new Vector3d(), new double[] { -5 }));
                vl.setLogicalLength(0);
                vl.append(new Vertex(new Point3d(10, -3), new Point3d(10, 10)));
                vl.append(new Point3d(15, 10));
                vl.append(new Point3d(15, -3));
                vl.append(new Point3d(10, -3));
                vlReg.append(vl);
                dTransMatrix.setToTranslation(new Vector3d(0, kTblNo));
                pGdx.imageReg(null, (1 << 4), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(kDist, kTblNo));
                pGdx.imageReg(null, (1 << 1), vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(2 * kDist, kTblNo));
                pGdx.imageReg(null, 1, vlReg, clr_con, dTransMatrix, lt_con0,
                              1.0, 0, clr_fill, hatch0 != null ? hatch0 : hatch);

                kTblNo -= kDist;
                dTransMatrix.setToTranslation(new Vector3d(0, kTblNo));
                pGdx.imageReg(null, (1 << 4) | 1, vlReg, clr1, dTransMatrix, lt_pat1,
                              1.0, 0, clr2, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(kDist, kTblNo));
                pGdx.imageReg(null, (1 << 4) | (1 << 1), vlReg, clr1, dTransMatrix, lt_pat1,
                              vFactor, 0, clr2, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(2 * kDist, kTblNo));
                pGdx.imageReg(null, (1 << 4) | 1, vlReg, clr1, dTransMatrix, lt_pat1,
                              vFactor, flgVal, clr2, hatch0 != null ? hatch0 : hatch);
                dTransMatrix.setToTranslation(new Vector3d(3 * kDist, kTblNo));
                pGdx.imageReg(null, (1 << 10) | (1 << 4) | 1, vlReg, clr1, dTransMatrix, null,
                              vFactor, flgVal, clr2, hatch0 != null ? hatch0 : hatch);

                // Texte
                kTblNo -= kDist;
                Matrix3d txtScaleMtx = new Matrix3d();
                txtScaleMtx.setToScaling(15);
                dTransMatrix.setToTranslation(new Vector3d(0, kTblNo));
                pGdx.imageTxt(null, (1 << 4), "Abc", clr_con, dTransMatrix.multiply(txtScaleMtx), null);
                dTransMatrix.setToTranslation(new Vector3d(2 * kDist, kTblNo));
                pGdx.imageTxt(null, 1, "Abc", clr_con, dTransMatrix.multiply(txtScaleMtx), null);
                kTblNo -= 20;
                dTransMatrix.setToTranslation(new Vector3d(0, kTblNo));
                pGdx.imageTxt(null, (1 << 4) | 1, "Abc", clr1, dTransMatrix.multiply(txtScaleMtx), null);
                dTransMatrix.setToTranslation(new Vector3d(3 * kDist, kTblNo));
                pGdx.imageTxt(null, (1 << 10) | (1 << 4) | 1, "Abc", clr1, dTransMatrix.multiply(txtScaleMtx), null);
            }

            return;
        }
		
        /// <summary>
        /// Erzeugt die Testausgabe der Zeichenfunktionen
        /// </summary>
        /// <returns>
        ///  ausgefüllter Gdx-Puffer
        /// </returns>
        public static GdxInterface gdx_test_interface()
        {
            GdxInterface pGdxPuffer = null;
            Gdx pGdx = new Gdx();
            // All colour, linetype and hatch arguments are null, so gdx_test falls back to its
            // defaults.
            gdx_test(pGdx, null, null, null, null);
            if (pGdx.lenGet() > 0)
            {
                pGdxPuffer = new GdxInterface();
                pGdxPuffer.setDisplayList(pGdx.getDisplayList());
            }
            return pGdxPuffer;
        }


    }// class GdxBasics
}// namespace
