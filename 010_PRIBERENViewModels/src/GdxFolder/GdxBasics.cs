/*
 * Static geometry helpers for drawing CAD data into a GDI image. getViewMtx builds the
 * world-to-pixel matrix, the split methods replace arc (bulge) vertices with short straight
 * pieces, and the measure and hatch methods cut lines into dashes that follow linetype or hatch
 * pattern arrays. bravatec_gdx_pattern_test uses the view matrix to decide whether a hatch is too
 * dense to draw, and it loads the pattern lines that bravatec_gdx_image_reg_hatch2 then uses. The
 * hatch routine lays parallel lines across the region and clips them with
 * bravatec_gdx_pattern_break_pts. The methods share no state and return results through return
 * values or ref parameters.
 */
using DalreLor;
using System;
using System.Collections.Generic;
using System.Linq;
using DalreLor;
using static DalreLor.Main;

namespace PRIBEREN.ViewModels.GdxFolder
{
    public class GdxBasics
    {
        /// <summary>
        /// Uses a margin of 5 % on each side, taken from the larger of the box's width and height.
        /// </summary>
        public static Matrix3d getViewMtx(Point3d pMin, Point3d pMax, int height, int width)
        {
            return getViewMtx(pMin, pMax, height, width, 0.05);
        }

        /// <summary>
        /// Maps the box pMin–pMax into a width×height pixel area with one uniform scale, centred
        /// along the shorter direction, with y flipped. A zero height or width falls back to 240 or
        /// 320. Example with pMin (0,0), pMax (100,50), oversize 0.05 and 320×240: the offset of 5
        /// gives a 110×60 box. Since 110/60 &gt; 320/240, the x ratio 320/110 ≈ 2.91 is used, and
        /// pMin.y moves down by (240/2.91 − 60)/2 = 11.25 to centre the box vertically.
        /// </summary>
        public static Matrix3d getViewMtx(Point3d pMin, Point3d pMax, int height, int width, double oversize)
        {
            if (height == 0) height = 240;
            if (width == 0) width = 320;


            //前置処理：描画域の大きさを少しだけ拡げておく。
            //ここでは、図形の大きさのoversize倍拡げることにより
            //境界線のラインが片切れしない処理を行なう。
            double doffset = oversize * Math.Max( ((pMax.x) - (pMin.x)) , ((pMax.y) - (pMin.y)));
            // z is widened as well, although only x and y feed the scale.
            pMax = pMax.move(new Vector3d(doffset, doffset, doffset));
            pMin = pMin.move(new Vector3d(-doffset, -doffset, -doffset));


    

            double ddx = pMax.x - pMin.x;//描画域の横の長さ
            double ddy = pMax.y - pMin.y;//描画域の縦の長さ
            // A box with no extent in x or y even after widening (for example a single point)
            // returns the identity instead of dividing by zero below.
            if (ddx == 0 || ddy == 0) return Matrix3d.kIdentity;

            //図形の描画域のx軸方向の長さと、y軸方向の長さとの比率。
            //ウィンドウの縦の長さと横の長さとの比率とを比較し、
            //変換の倍率「fRatio」の値を決定する。
            //この処理により、細長い図形は表示欄の大きさに
            //合わせて余白ができた状態で描画され切れることはなくなる。
            double fRatio = 1d;


            //アスペクト比率（横／縦）を比較する
            if ((ddx / ddy) < ((double)width/(double)height))
            {
                //アスペクト比率が、縦のほうが大きい（縦に長細い）場合
                fRatio = (double)height / ddy;  //ビューポートの縦の比率を採用し比率を決定
                // width/fRatio is the world width that the viewport shows, and half of the surplus
                // goes to each side.
                pMin.x = pMin.x - ((((double)width/(double)fRatio)-ddx)*0.5d);//左に余白ぶんずらす
            }
            else
            {
                //アスペクト比率が、横のほうが大きい（横に長細い）場合
                fRatio = (double)width / ddx;//ビューポートの横の比率を採用し比率を決定
                pMin.y = pMin.y - ((((double)height/(double)fRatio)-ddy)*0.5d);//下に余白ぶんずらす
            }


            //ビューポート流し込みの基本変換順序、移動/拡大/座標変換をここで実施します。
            Matrix3d mtx0 = new Matrix3d();
            Matrix3d mtx1 = new Matrix3d();
            Matrix3d mtx = new Matrix3d();
            // Translating by −pMin puts the adjusted corner at the origin, so after scaling and
            // the flip it lands at pixel (0, height), the bottom-left of the image.
            mtx0.setToTranslation(new Vector3d(pMin.asVector()).scale(-1d));//移動変換行列を生成
            mtx1.setToScaling(fRatio);//拡大縮小変換行列を生成
            // The frame with origin (0, height) and y axis (0, −1) turns y into height − y.
            mtx.setCoordSystem(new Point3d(0, height), Vector3d.kXAxis, new Vector3d(0d, -1d), Vector3d.kZAxis);//GDIは左上が原点
            // As written, this product applies the translation first, then the scale, then the
            // flip.
            return mtx.multiply(mtx1.multiply(mtx0));//逆順乗算はあかん
            //※Y成分を反転した変換行列をWindowsのロジックに変換し代入し、３つの行列を乗じる。
            //※並びは「変換基をGDIに合わせる」⇒「Scale」⇒「Move」
        }

        //線種に従って線を破線に分割する
        public static bool bravatec_gdx_image_vl_measure(ref VertexArray vl, double[] ltype)
        {
            // Mode 1 re-centres the pattern and stretches it per segment; see the overload below.
            return bravatec_gdx_image_vl_measure(ref vl, ltype, 1);
        }

        /// <summary>
        /// Rewrites vl as the dash pieces of its own lines, following ltype: negative entries are
        /// gaps, positive entries are dashes, and zero entries are replaced by a short length eps.
        /// Mode 0 measures each polyline as a whole with Main.gVlMeasure. Any other mode treats
        /// every segment on its own and widens the gaps so that the pattern repeats a whole number
        /// of times along it. The method returns false, leaving vl untouched, only when ltype is
        /// empty.
        /// </summary>
        public static bool bravatec_gdx_image_vl_measure(ref VertexArray vl, double[] ltype, int mode)
        {
            if (ltype.Length == 0) return false;

            if (mode == 1)
            {
                // Tries successive Main.lstRot shifts until the pattern begins with a dash longer
                // than 0.21 followed by a gap. It then halves that dash and appends the other half
                // at the end, so each segment starts and ends on half a dash. Example: {1, −0.5}
                // becomes {0.5, −0.5, 0.5}.
                for (int i = 0; i < ltype.Length - 1; i++)
                {
                    if (ltype[0] > 0.21d && ltype[1] < 0d)
                    {
                        ltype[0] *= 0.5;
                        int len0 = ltype.Length;
                        Array.Resize(ref ltype, len0 + 1);
                        ltype[len0] = ltype[0];
                        break;
                    }
                    Main.lstRot(ref ltype, 1);
                }
            }

            double length = 0;
            // eps is computed only once: it starts at 0.2 and becomes the result of
            // Main.acad_unit_cv with lUnit.lsMillimeter when that call succeeds.
            double? eps = null;
            for (int i = 0; i < ltype.Length; i++)
            {
                if (ltype[i] == 0d)
                {
                    if (eps == null)
                    {
                        eps = 0.2d;
                        double tmp = eps.Value; if (Main.acad_unit_cv(ref tmp, lUnit.lsMillimeter)) { eps = tmp; }
                    }
                    ltype[i] = eps.Value;
                    length++;
                }
                else
                {
                    length += Math.Abs(ltype[i]);
                }
            }

            // The result is rebuilt into vl itself: its polylines are taken out into vll0 by
            // Main.gVlToVll, then setLogicalLength(0) empties vl before the pieces are appended.
            Vertex2Array vll0 = Main.gVlToVll(vl);
            vl.setLogicalLength(0);
            for (int i = 0; i < vll0.len(); i++)
            {
                VertexArray vx_0 = vll0.getVertexArray(i);
                if (mode == 0)
                {
                    Main.g2d(ref vx_0);
                    Vertex2Array vll_mes = Main.gVlMeasure(vx_0, 1d, ltype);


                    for (int j = 0; j < vll_mes.len(); j++)
                    {
                        vl.append(vll_mes.getVertexArray(j));
                    }
                }
                else
                {
                    // num counts the gaps, which share out any stretch added below.
                    int num = 0;
                    for (int k = 0; k < ltype.Length; k++)
                        if (ltype[k] < 0) num++;
                    //各線ごとに分割
                    for (int j = 0; j < vx_0.len(); j++)
                    {
                        Vertex vx_1 = vx_0.getVertex(j);
                        double[] ltype2 = new double[ltype.Length];
                        // Each segment gets a fresh copy of the pattern, so stretched gaps never
                        // carry over to the next segment.
                        ltype.CopyTo(ltype2, 0);

                        if (length > 0)
                        {
                            double len2 = vx_1.bulgLen();

                            // A segment no longer than one pattern period is kept solid.
                            if (len2 - length <= 0)
                            {
                                vl.append(vx_1);
                                continue;
                            }

                            // cnt whole periods fit, and the leftover length is spread evenly over
                            // the cnt·num gaps. Example: a segment of 25 with pattern {3, −4, 3}
                            // (period 10, one gap) gives cnt 2 and delta 5/2 = 2.5. The gap
                            // becomes −6.5, and two periods of 12.5 fill the segment exactly. With
                            // no gaps, delta is never applied.
                            int cnt = (int)(len2 / length);
                            double delta = Math.Abs((len2 - length * cnt) / (cnt * num));
                            for (int k = 0; k < ltype2.Length; k++)
                            {
                                if (ltype2[k] < 0) ltype2[k] -= delta;
                            }
                        }

                        // z is zeroed so that measuring happens in the xy plane. An arc is first
                        // split into straight pieces through Main.gVxSplitDif with 0.1.
                        vx_1.p1.z = vx_1.p2.z = 0;
                        VertexArray vx_2 = new VertexArray(vx_1);
                        if (vx_1.bulg != 0)
                        {
                            vx_2 = Main.gVlExpl(vx_2, Main.gVxSplitDif(vx_1, 0.1));
                        }

                        Vertex2Array vll_mes = Main.gVlMeasure(vx_2, 1.0, ltype2);
                        for (int k = 0; k < vll_mes.len(); k++)
                        {
                            vl.append(vll_mes.getVertexArray(k));
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Replaces each arc vertex (nonzero bulg) of vl with straight pieces from Main.gVlExpl,
        /// working in the polyline's own plane. Each arc is moved into plane coordinates with the
        /// inverse of setToPlaneToWorld(normal), exploded, and moved back. Arcs whose bulgLen is
        /// under 4 use the finer split value 0.01; the others use 0.05. Returns whether any arc was
        /// found, and vl is replaced only in that case.
        /// </summary>
        public static bool bravatec_gdx_image_vl_split(ref VertexArray vl)
        {
            bool bulg = false;
            for (int i = 0; i < vl.len(); i++)
            {
                if (vl.getVertex(i).bulg != 0d)
                {
                    bulg = true; break;
                }
            }
            if (bulg)
            {
                Matrix3d pt0 = new Matrix3d();
                pt0.setToPlaneToWorld(vl.normal());
                Matrix3d pt1 = pt0.inverse();
                VertexArray vx0 = new VertexArray();
                for (int i = 0; i < vl.len(); i++)
                {
                    Vertex vx1 = vl.getVertex(i);
                    if (vx1.bulg != 0d)
                    {
                        vx1.transformBy(pt1);
                        vx0.append(Main.gVlExpl(new VertexArray(vx1), Main.gVxSplitDif(vx1, vx1.bulgLen() < 4d ? 0.01d : 0.05d)).transformBy(pt0));
                    }
                    else
                    {
                        vx0.append(vx1);
                    }
                }
                vl = vx0;
            }
            return bulg;
        }

        /// <summary>
        /// Decides whether a hatch is worth drawing at the scale of mtx. It loads patLines on first
        /// use so the caller can pass the same list on to bravatec_gdx_image_reg_hatch2. Entries 3
        /// and 4 of a pattern line are the offset between parallel lines; a nonzero component under
        /// eps0 would put the lines closer than 2.3 units after mtx, and the method returns false.
        /// Example: mtx scaling by 2 with prop.scale 1 gives eps0 = 1.15, so an offset of 1 fails.
        /// A pattern that leaves patLines null returns true.
        /// </summary>
        public static bool bravatec_gdx_pattern_test(HatchPropGdx prop, Matrix3d mtx, ref List<double[]> patLines)
        {
            if (patLines == null)
            {
                if (prop.pattern == "_USER" || prop.pattern == "_U")
                {
                    patLines = new List<double[]>();
                    // The user pattern is one family at angle 0 through the origin, with offset
                    // (0, 1) and no dash entries, so its lines are solid.
                    patLines.Add(new double[5] { 0, 0, 0, 0, 1 });
                }
                else
                {
                    AppPtr.patternGet(prop.pattern, ref patLines);
                    if (patLines == null) return true;
                }
            }

            // The length of the transformed unit x vector gives the drawing scale of mtx.
            double eps = new Vector3d(1, 0, 0).transformBy(mtx).abs();
            double eps0 = 2.3d / (eps * prop.scale);

            for (int i = 0; i < patLines.Count; i++)
            {
                if (patLines[i].Length > 3 && patLines[i][3] != 0 && Math.Abs(patLines[i][3]) < eps0)
                {
                    return false;
                }
                else if (patLines[i].Length > 4 && patLines[i][4] != 0 && Math.Abs(patLines[i][4]) < eps0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the hatch lines of region reg0 as one VertexArray. Each patLines entry is one
        /// family of parallel lines: [0] is the angle passed through Main.gRad, [1] and [2] the
        /// base point, [3] and [4] the offset between neighbouring lines, and [5..] the dash
        /// lengths. Every entry except the angle is multiplied by prop.scale. Lines from index
        /// t_min to t_max cover the region, are cut to the inside by
        /// bravatec_gdx_pattern_break_pts, and, when dashed, are cut again to the dash pieces.
        /// Returns null only when patLines is null.
        /// </summary>
        public static VertexArray bravatec_gdx_image_reg_hatch2(Vertex2Array reg0, HatchPropGdx prop, List<double[]> patLines)
        {
            if (patLines == null) return null;
            VertexArray vlt0 = new VertexArray();
            if (prop.pattern == "_USER" || prop.pattern == "_U")
            {
                if (prop.cross)
                {
                    // A cross user hatch first builds the family turned by 90° with cross off, so
                    // the recursion stops there. This call then appends its own lines to that
                    // result.
                    vlt0= bravatec_gdx_image_reg_hatch2(reg0, new HatchPropGdx(prop.pattern, gAng(prop.angle + (Math.PI*0.5d)), prop.scale, false), patLines);
                }
            }
            
            Vertex2Array reg1 = new Vertex2Array(reg0);
            Main.g2d(ref reg1);//二次元線型に変換させる(Z成分消去)
            Main.gVllOrientSet(ref reg1);//領域の向きを揃える
            // Only the first loop of the region sizes the line range; every loop of reg2 takes
            // part in clipping.
            VertexArray reg = reg1.getVertexArray(0);
            double? eps = null;
            for (int i = 0; i < patLines.Count; i++)
            {
                double theta0 = Main.gRad(patLines[i][0]);
                Matrix3d pt0 = new Matrix3d(); pt0.setToRotation(-theta0);//回転
                Vertex2Array reg2 = reg1.getTransformedCopy(pt0);//指定された角をもとある角に戻す

                // dashes has one slot per entry after index 4, and a zero entry becomes the short
                // length eps.
                double[] dashes = new double[patLines[i].Length - 5];
                double length = 0;
                for (int j = 0; j < patLines[i].Length - 5; j++)
                {
                    double dash = patLines[i][j + 5];
                    if (dash != 0)
                    {
                        dashes[j] = dash * prop.scale;
                        length += Math.Abs(dashes[j]);
                    }
                    else
                    {
                        if (eps == null)
                        {
                            eps = 0.2d;
                            double tmp = eps.Value; if (Main.acad_unit_cv(ref tmp, lUnit.lsMillimeter)) { eps = tmp; }
                        }
                        dashes[j] = eps.Value;
                        length++;
                    }
                }

                // dontDashed is true when the family has two or more dash entries. In that case
                // lines are cut to the dash chain vl1; otherwise inside spans are kept whole.
                bool dontDashed = dashes.Length > 1;

                Vector3d pt2 = new Vector3d((patLines[i].Length > 3 ? patLines[i][3] : 0) * prop.scale, (patLines[i].Length > 4 ? patLines[i][4] : 0) * prop.scale);//ハッチ線間の移動ベクトル
                Vertex opsLine = null;//平行線群算出対象補助線

                int t_min = 0, t_max = 0;
                // The base point is taken into the same rotated frame as reg2, and vx2 is a
                // horizontal reference line of length 100 that starts there.
                Point3d pt3 = new Point3d(patLines[i][1] * prop.scale, patLines[i][2] * prop.scale).getTransformedCopy(pt0);
                pt0 = null;

                Vertex vx2 = new Vertex(pt3, new Point3d(pt3.x +100, pt3.y));//開始線

                //補助処理１
                double theta1 = prop.angle + theta0;
                Matrix3d pt4 = new Matrix3d(); pt4.setToRotation(theta1);
                Point3d pt5 = new Point3d();
                Point3d pt6 = new Point3d();
                reg.getTransformedCopy(pt4.inverse()).extents(ref pt5, ref pt6);
                pt5.transformBy(pt4);
                pt6.transformBy(pt4);
                Vertex vx3 = new Vertex(vx2);
                vx3.transformBy(pt4);
                // dist1 and dist2 are the distances from the two extents corners to the points
                // that vx3.lotp gives for them. They tell how far the region reaches on each side
                // of the base line.
                double dist1 = vx3.lotp(pt5).distanceTo(pt5);
                double dist2 = vx3.lotp(pt6).distanceTo(pt6);

                // The distances become numbers of offset steps. Example: dist1 10, dist2 25 and
                // offset y 5 give eps2 0.2, so t_min is −2 and t_max is 5; the sides swap when the
                // offset y is negative.
                double eps2 = 1d / Math.Abs(pt2.y);
                if (pt2.y < 0)
                {
                    t_min = -(int)(dist2 * eps2);
                    t_max = (int)(dist1 * eps2);
                }
                else
                {
                    t_min = -(int)(dist1 * eps2);
                    t_max = (int)(dist2 * eps2);
                }

                // The same measure is taken along the line direction. Extents in the frame turned
                // back by 90° give corners pt10 and pt11. Their projections onto the first and
                // last lines, signed by comparing angle() with theta1 within 1 radian, tell how
                // far the region reaches before and after the base point.
                Matrix3d pt7 = new Matrix3d(); pt7.setToRotation(theta1 - Math.PI * 0.5d);
                Point3d pt10 = new Point3d();
                Point3d pt11 = new Point3d();
                reg.getTransformedCopy(pt7.inverse()).extents(ref pt10, ref pt11);
                pt10.transformBy(pt7);
                pt11.transformBy(pt7);

                Vertex vx4 = new Vertex(vx2).move(new Vector3d(pt2).scale(t_min));
                vx4.rotate(theta1);

                Point3d pt12 = vx4.lotp(pt10);
                double lp = pt12.distanceTo(vx4.p1);
                if (Math.Abs(angle(pt12, vx4.p1) - theta1 ) > 1) lp = -lp;
                Point3d pt13 = vx4.lotp(pt11);
                double rp = pt13.distanceTo(vx4.p1);
                if (Math.Abs(angle(pt13, vx4.p1) - theta1 ) < 1) rp = -rp;

                Vertex vx5 = new Vertex(vx2).move(new Vector3d(pt2).scale(t_max));
                vx5.rotate(theta1);
                Point3d pt14 = vx5.lotp(pt10);
                double ln = pt14.distanceTo(vx5.p1);
                if (Math.Abs(angle(pt14, vx5.p1) - theta1) > 1) ln = -ln;
                Point3d pt15 = vx5.lotp(pt11);
                double rn = pt15.distanceTo(vx5.p1);
                if (Math.Abs(angle(pt15, vx5.p1) - theta1) < 1) rn = -rn;

                // dist11 and dist12 take the larger reach of the first and last lines, on the left
                // and on the right.
                double dist11 = Math.Max(lp, ln);
                double dist12 = Math.Max(rp, rn);
                // Dashed families extend by whole periods, so the dash phase stays anchored at the
                // base point. Example: dist11 23 and a period of 10 give l1 3, so opsLine starts
                // 30 to the left.
                if (dontDashed) {
                    double unit = 1d / length;
                    int l1 = (int)Math.Floor(dist11 * unit) + 1;
                    int r1 = (int)Math.Floor(dist12 * unit) + 1;
                    opsLine = new Vertex(new Point3d(pt3.x - l1 * length, pt3.y), new Point3d(pt3.x + r1 * length, pt3.y));
                } else
                {
                    // Solid families simply extend one unit past the region on each side.
                    opsLine = new Vertex(new Point3d(pt3.x - (dist11 + 1), pt3.y), new Point3d(pt3.x + (dist12 + 1), pt3.y));
                }

                VertexArray vl1 = null;
                if (dontDashed)
                {
                    // The dash chain is measured once and merged into vl1. Each line below reuses
                    // it with the same move and rotation as its own copy of opsLine.
                    Vertex2Array vll0 = Main.gVlMeasure(new VertexArray(opsLine), 1.0, dashes);
                    vl1 = vll0.getVertexArray(0);
                    for (int k = 1; k < vll0.len(); k++)
                    {
                        vl1.append(vll0.getVertexArray(k));
                    }
                }
                for (int j = t_min; j <= t_max; j++)
                {
                    // Line j is opsLine moved by j offsets and turned by prop.angle.
                    VertexArray vl0 = new VertexArray(opsLine);
                    vl0.move(new Vector3d(pt2).scale(j));
                    vl0.rotate(prop.angle);

                    VertexArray vl1n = new VertexArray();
                    //描画対象領域（境界線）と平行線との交点を求める
                    Point3dArray opsPts = bravatec_gdx_pattern_break_pts(reg2, vl0);
                    if (opsPts != null && opsPts.len() != 0)
                    {
                        if (!dontDashed)
                        {
                            // Crossings come sorted in pairs, so each pair k, k+1 is one span
                            // inside the region.
                            for (int k = 0; k < opsPts.len(); k += 2)
                            {
                                vl1n.append(new Vertex(opsPts.getPt(k), opsPts.getPt(k + 1)));
                            }
                        }
                        else
                        {
                            VertexArray vl2 = new VertexArray(vl1);
                            vl2.move(new Vector3d(pt2).scale(j));
                            vl2.rotate(prop.angle);

                            // Spans and dashes are both walked in order of distance from the line
                            // start pt0x. n remembers where the search for the previous span
                            // stopped, so the search resumes from there.
                            Point3d pt0x = vl0.getVertex(0).p1;
                            int n = 0;
                            for (int k = 0; k < opsPts.len(); k += 2)
                            {
                                Vertex vx0 = new Vertex(opsPts.getPt(k), opsPts.getPt(k + 1));

                                double l = pt0x.distanceTo(vx0.p1);
                                double r = pt0x.distanceTo(vx0.p2);

                                // b stays true until a dash that overlaps the span start has been
                                // taken, and dashes that end before the span start are skipped.
                                bool b = true;
                                //補助点線の要素を追い越すまで
                                for (int m = n; m < vl2.len(); m++)
                                {
                                    Vertex vx1 = vl2.getVertex(m);
                                    double l2 = pt0x.distanceTo(vx1.p2);
                                    if (!b || l2 >= l)
                                    {
                                        double l1 = pt0x.distanceTo(vx1.p1);
                                        // When the dash starts after the span ends, the search
                                        // stops and keeps this dash for the next span.
                                        if (r < l1)
                                        {
                                            n = m;
                                            break;
                                        }
                                        else if (l <= l1 && l2 <= r)
                                        {
                                            // The dash lies wholly inside the span and is kept as
                                            // it is.
                                            vl1n.append(vx1);
                                            b = false;
                                            continue;
                                        }
                                        else if (b && l1 < l && r < l2)
                                        {
                                            // The dash covers the whole span, so the span itself
                                            // is kept.
                                            vl1n.append(vx0);
                                            n = m;
                                            break;
                                        }
                                        else if (b && l1 < l && l < l2)
                                        {
                                            // The dash straddles the span start and is kept from
                                            // the span start to the dash end.
                                            vl1n.append(new Vertex(vx0.p1, vx1.p2));
                                            b = false; continue;
                                        }
                                        else if (l1 < r && r < l2)
                                        {
                                            // The dash straddles the span end and is kept from the
                                            // dash start to the span end, which closes this span.
                                            vl1n.append(new Vertex(vx1.p1, vx0.p2));
                                            n = m;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (vl1n.len() != 0)
                        {
                            //パターン線の角度に戻す
                            vl1n.rotate(theta0);
                            vlt0.append(vl1n);
                        }
                    }
                }
            }
            return vlt0;
        }

        /// <summary>
        /// Applies the same arc splitting as bravatec_gdx_image_vl_split to every loop of reg, each
        /// in its own plane. Each loop is rebuilt and stored back with setVertexArrayAt. Returns
        /// whether any loop had an arc, and reg changes only in that case.
        /// </summary>
        public static bool bravatec_gdx_image_reg_split(ref Vertex2Array reg)
        {
            bool bulg = false;
            for (int i = 0; i < reg.len(); i++)
            {
                VertexArray vl = reg.getVertexArray(i);
                for (int j = 0; j < vl.len(); j++)
                {
                    if (vl.getVertex(j).bulg != 0d)
                    {
                        bulg = true;
                        break;
                    }
                }
            }
            if (bulg)
            {
                Matrix3d p0 = new Matrix3d();
                Matrix3d p1 = null;
                for (int i = 0; i < reg.len(); i++)
                {
                    VertexArray vl0 = new VertexArray();
                    VertexArray vl1 = reg.getVertexArray(i);

                    p0.setToPlaneToWorld(vl1.normal());
                    p1 = p0.inverse();

                    for (int j = 0; j < vl1.len(); j++)
                    {
                        Vertex vx0 = vl1.getVertex(j);
                        if (vx0.bulg != 0d)
                        {
                            vx0.transformBy(p1);
                            vl0.append(Main.gVlExpl(new VertexArray(vx0), Main.gVxSplitDif(vx0, vx0.bulgLen() < 4d ? 0.01d : 0.05d)).transformBy(p0));
                        }
                        else
                        {
                            vl0.append(vx0);
                        }
                    }
                    reg.setVertexArrayAt(i, vl0);
                }
            }
            return bulg;
        }

        public static Gdx.color color_index(uint? flag)
        {
            if (flag == null) return Gdx.color.COLOR_PARM;
            // Example: flag 0x0345 masks to 0x300 and shifts down to color 3. A null flag gives
            // COLOR_PARM instead.
            return (Gdx.color)((flag & 0xF00) >> 8);//フラグの8～11ビット目を色番号として返す
        }

        //break/cut/divide
        public static Point3dArray bravatec_gdx_pattern_break_pts(Vertex2Array reg, VertexArray vl)
        {
            // Returns the points where line vl crosses the boundaries of reg, sorted along the
            // line so that each consecutive pair bounds an inside span. Returns null when the
            // outer loop is crossed fewer than twice or the total count is odd. A crossing at a
            // boundary vertex is kept only when the boundary passes through the line there rather
            // than just touching it.
            const VertexIntFlag eopt = VertexIntFlag.vtfSect | VertexIntFlag.vtfMater;
            VertexArray vl0 = reg.getVertexArray(0);
            Point3dArray pts = vl.intersectWith(vl0, eopt);//描画領域の交点の位置ベクトルを取得
            if (pts.len() < 2) return null;

            Point3dArray pts0 = vl0.pts();
            Vertex vx0 = vl.getVertex(0);
            // theta and theta2 are the line's direction and its reverse, and they are used to spot
            // boundary edges that run along the line.
            double theta = vx0.wTan(vx0.p1);
            double theta2 = gAng(theta + Math.PI);

            Vector3d pt = vx0.p2.subtract(vx0.p1);//線の方向ベクトルを取得
            pts.sort(pt);
            Point3dArray pts2 = new Point3dArray();

            int index = -1;
            double? theta3 = null;
            bool? mode = null;

            double eps = 0.001d;

            for (int i = 0; i < pts.len(); i++)
            {
                Point3d pt0 = pts.getPt(i);
                if (pts2.indexOf(pt0) >= 0) continue;//同じ交点は飛ばす

                // At a boundary vertex, theta4 is the outgoing edge direction and theta5 the
                // reversed incoming one. If the two match within eps, the boundary doubles back on
                // itself and the point is dropped.
                if ((index = pts0.indexOf(pt0)) != -1)
                {
                    Vertex vx1 = vl0.getVertex(index);
                    Vertex vx2 = vl0.getVertex(index - 1);//指定交点を挟んだ一つ前
                    double theta4 = vx1.wTan(vx1.p1);
                    double theta5 = gAng(vx2.wTan(vx2.p2) + Math.PI);
                    if (Math.Abs(theta4 - theta5) < eps) continue;
                    // Where an edge lies along the line, theta3 keeps the other edge's angle from
                    // the first vertex of the run. At the last vertex of the run it replaces the
                    // collinear edge, so the test below compares the edges before and after the
                    // run.
                    if (theta3 != null)
                    {
                        if (Math.Abs(theta - theta4) < eps || Math.Abs(theta2 - theta4) < eps)
                            theta4 = theta3.Value;
                        else
                            theta5 = theta3.Value;
                        theta3 = null;
                    }
                    else
                    {
                        if (Math.Abs(theta - theta4) < eps || Math.Abs(theta2 - theta4) < eps)
                            theta3 = theta5;
                        else if (Math.Abs(theta - theta5) < eps || Math.Abs(theta2 - theta5) < eps)
                            theta3 = theta4;

                        if (theta3 != null)
                        {
                            // At the start of a collinear run, mode records whether the line is
                            // already inside (an odd count so far). The start point is added only
                            // when the line is outside.
                            mode = (pts2.len() % 2) != 0;
                            if (mode.Value) continue;
                            else pts2.append(pt0);
                            continue;
                        }
                        mode = null;
                    }



                    double min = Math.Min(theta4, theta5);
                    double max = Math.Max(theta4, theta5);
                    // b is true when exactly one of theta and theta2 lies between the two edge
                    // angles. In that case the edges sit on opposite sides of the line, and the
                    // line truly crosses the boundary.
                    bool b = (min <= theta && theta <= max && (!(min <= theta2) || !(theta2 <= max))) || (min <= theta2 && theta2 <= max && (!(min <= theta) || !(theta <= max)));

                    // A plain vertex without a crossing is a touch and is dropped. After a run,
                    // the end point is kept when the run began outside and only touches, which
                    // closes the span along the edge, or when it began inside and the line crosses
                    // out.
                    if (!mode.HasValue && !b || mode.HasValue && mode.Value && !b) continue;
                    else if (mode.HasValue && !mode.Value && b) continue;
                }

                pts2.append(pt0);
            }


            // Inner loops follow the same steps, with the parity tests at the start and end of a
            // run reversed.
            for (int i = 1; i < reg.len(); i++)
            {
                VertexArray vl1 = reg.getVertexArray(i);
                pts = vl.intersectWith(vl1, eopt);
                if (pts.len() < 2) continue;

                pts.sort(pt);
                pts0 = vl1.pts();

                for (int k = 0; k < pts.len(); k++)
                {
                    Point3d pt0 = pts.getPt(k);
                    if (pts2.indexOf(pt0) >= 0) continue;

                    if ((index = pts0.indexOf(pt0)) != -1)
                    {
                        Vertex vx1 = vl1.getVertex(index);
                        Vertex vx2 = vl1.getVertex(index - 1);
                        double theta4 = vx1.wTan(vx1.p1);
                        double theta5 = gAng(vx2.wTan(vx2.p2) + Math.PI);
                        if (Math.Abs(theta4 - theta5) < eps) continue;
                        if (theta3 != null)
                        {
                            if (Math.Abs(theta - theta4) < eps || Math.Abs(theta2 - theta4) < eps)
                                theta4 = theta3.Value;
                            else
                                theta5 = theta3.Value;
                            theta3 = null;
                        }
                        else
                        {
                            if (Math.Abs(theta - theta4) < eps || Math.Abs(theta2 - theta4) < eps)
                                theta3 = theta5;
                            else if (Math.Abs(theta - theta5) < eps || Math.Abs(theta2 - theta5) < eps)
                                theta3 = theta4;

                            if (theta3 != null)
                            {
                                mode = (pts2.len() % 2) != 0;
                                if (!mode.Value) continue;
                                else pts2.append(pt0);
                                continue;
                            }
                            mode = null;
                        }

                        double min = Math.Min(theta4, theta5);
                        double max = Math.Max(theta4, theta5);
                        bool b = (min <= theta && theta <= max && (!(min <= theta2) || !(theta2 <= max))) || (min <= theta2 && theta2 <= max && (!(min <= theta) || !(theta <= max)));

                        if (!mode.HasValue && !b || mode.HasValue && !mode.Value && !b) continue;
                        else if (mode.HasValue && mode.Value && b) continue;
                    }

                    pts2.append(pt0);
                }
            }

            // An odd count cannot be paired into spans, so null is returned.
            if (pts2.len() % 2 != 0)
            {
                return null;
            }

            // Points from inner loops were appended after the outer ones, so a final sort puts all
            // of them in order along the line.
            pts2.sort(pt);

            return pts2;
        }

        /// <summary>
        /// Covers region reg with horizontal lines one unit apart, each clipped by
        /// Main.gVlPunchReg, with one result per line. Rows run from (int)min.y up to but not
        /// including (int)max.y of the first loop's extents. For example, y from 2.7 to 6.2 gives
        /// rows 2, 3, 4 and 5, each spanning min.x to max.x before clipping.
        /// </summary>
        public static Vertex2Array bravatec_gdx_image_reg_fill(Vertex2Array reg)
        {
            Point3d min = new Point3d();
            Point3d max = new Point3d();
            reg.getVertexArray(0).extents(ref min, ref max);
            // Extents are taken before flattening, and a loop off the z = 0 plane is flattened
            // with Main.g2d first.
            if (min.z != 0 || max.z != 0)
            {
                Main.g2d(ref reg);
            }

            Vertex2Array vll0 = new Vertex2Array();
            VertexArray vl = new VertexArray();

            //最下段ラインから最上段ラインまで横線で領域を切り取る
            for (int i = (int)min.y; i < (int)max.y; i++)
            {
                // vl is reused, and each row overwrites its first vertex.
                vl.setVertexAt(0, new Vertex(new Point3d(min.x, i), new Point3d(max.x, i)));
                vll0.append(Main.gVlPunchReg(vl, reg, true));
            }
            return vll0;
        }
    }
}
