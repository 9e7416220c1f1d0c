/*
 * Keeps a display list of drawable items (polylines, points, regions, text, pictures) and the
 * screen extents they cover. Each image* method turns its optional arguments into a DisplayItem
 * and appends it. Unless the item is flagged F_FIX or F_NOEXT, it then grows mExtMin/mExtMax by
 * its geometry, transformed by mProjMtx × mDirectionMtx × the item's own matrix. Changing the
 * projection or view direction recomputes the extents from the whole list. Query methods read
 * per-item properties by index and fall back to Gdx-wide defaults, and the list can be reordered
 * by drawing priority or exchanged with a GdxInterface.
 */
using System;
using System.Collections.Generic;

using DalreLor;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.GdxFolder {
	public class Gdx {
		public enum type {
			T_VL = 1,	// VertexArray
			T_PT = 2,	// Point3d
			T_REG = 3,	// Vertex2Array
			T_ELL = 4,	// Ellipse
			T_TXT = 5,	// flag | color | (align) | 0, txt, n * [m | (i x j)]
			T_PIC = 6
		}
		public const int F_FILL = 1;
		public const int F_HATCH = 2;
		public const int F_INVIS = 4;       // dsp: invisible (only geometry data), inp: don't use origin
		public const int F_NOEXT = 8;       // dsp: don't calculate extents
		public const int F_BORDER = 16;     // tab-buttons
		public const int F_SCALE = 32;      // dsp: use pdsize for width calculation
		public const int F_TRANSP = 64;     // don't draw white color
		public const int F_FIX = 128;     // start of vector is reference point (no extents)
		public const int F_INDEX = 3840;    // (val >> 8) & 0x0F: color index from list
		public const int PT_EMPTY = 1;
		public const int PT_PLUS = 2;		//  +
		public const int PT_DASH = 4;		//  -
		public const int PT_FSQUARE = 8;
		public const int PT_CIRCLE = 32;
		public const int PT_SQUARE = 64;	//  []
		public enum color {
			COLOR_PARM = 0,		// variable
			COLOR_HL,			// highlight
			COLOR_REF,			// reference
			COLOR_AXIS,			// coordinate axis
			COLOR_BASE,			// base (structure)
			COLOR_AUX,			// for helpness only
			COLOR_USER1,
			COLOR_USER2,
			COLOR_USER3,
			COLOR_USER4,
			COLOR_USER5,
			COLOR_USER6,
			COLOR_USER7,
			COLOR_USER8,
			COLOR_USER9,
			CMODE_INVERSE,		// inverse screen color (graphic color)
		}
		public const int kWhite = 7;

		private Color mBackColor;
		/// <summary>
		/// Default marker size; pdSizeGet returns it for items whose own pdSize is null or 0.
		/// </summary>
		private double mPDSize;
		/// <summary>
		/// Default marker mode; pdModeGet returns it for items whose own pdMode is null or -1.
		/// </summary>
		private int mPDMode;
		private Matrix3d mProjMtx;
		private Matrix3d mViewMtx; // View Matrix regarding displaying without __GDX.
		private Matrix3d mZoomMtx; // Zoom Matrix regarding displaying without __GDX.
		/// <summary>
		/// Bounding box of the counted geometry in projected coordinates; null means nothing has
		/// been counted yet. Only x and y are ever widened.
		/// </summary>
		private Point3d mExtMin, mExtMax;
		private Point3d mViewMin;
		private Point3d mViewMax;
		/// <summary>
		/// Items are addressed by their index in this list, so every per-item query expects an
		/// index valid for the current order.
		/// </summary>
		private List<DisplayItem> mDisplList;
		/// <summary>
		/// Element k holds the colour for color value k + 1; COLOR_PARM has no slot (see
		/// colorTabRef).
		/// </summary>
		private List<Color> mColorTab;
		private Matrix3d mDirectionMtx;

		public Gdx() {
			this.mBackColor = new Color();
			this.mProjMtx = new Matrix3d();
			this.mViewMtx = new Matrix3d();
			this.mZoomMtx = new Matrix3d();
			mExtMin = this.mExtMax = null;
			this.mViewMin = new Point3d();
			this.mViewMax = new Point3d();
			this.mDisplList = new List<DisplayItem>();
			this.mColorTab = new List<Color>();
			this.mDirectionMtx = new Matrix3d();

			{   // set defaults:
				// The defaults are read from configuration at construction, so later configuration
				// changes do not reach an existing Gdx.
				this.mBackColor.setOleColor(AppPtr.BgColor());
				Main.cfgGet(new string[] { "ATH_MENU", "COLOR", "PDSIZE" }, ref mPDSize);	// marker size
				Main.cfgGet(new string[] { "ATH_MENU", "COLOR", "PDMODE" }, ref mPDMode);	// marker type
				Color localColor = new Color();	// type COLOR_xxx
				int ii = 0;
				// ii advances only when a value was actually read, so the colours that are found
				// fill consecutive slots starting at COLOR_HL. If HIGHLIGHT is missing, REFER
				// lands in the COLOR_HL slot.
				foreach (string item in new string[] { "HIGHLIGHT", "REFER", "AXIS", "BASE", "AUX" }) {
					if (Main.cfgGet(new string[] { "ATH_MENU", "COLOR", item }, ref localColor)) {
						ColorTabSet((color)(++ii), localColor);
					}
				}
				this.mColorTab.TrimExcess();
			}
		}

		/// <summary>
		/// Copies every field, including the view and zoom matrices, into fresh objects. The
		/// display list and colour table become new lists, so adding or removing items on one Gdx
		/// does not change the other's list.
		/// </summary>
		public Gdx(Gdx other) {
			this.mBackColor = new Color(other.mBackColor);
			this.mPDSize = other.mPDSize;
			this.mPDMode = other.mPDMode;
			this.mProjMtx = new Matrix3d(other.mProjMtx);
			// Null extents stay null so the copy still reports "no extents".
			this.mExtMin = other.mExtMin == null ? null : new Point3d(other.mExtMin);
			this.mExtMax = other.mExtMax == null ? null : new Point3d(other.mExtMax);
			this.mViewMin = new Point3d(other.mViewMin);
			this.mViewMax = new Point3d(other.mViewMax);
			this.mDisplList = new List<DisplayItem>(other.mDisplList);
			this.mColorTab = new List<Color>(other.mColorTab);
			this.mDirectionMtx = new Matrix3d(other.mDirectionMtx);
			this.mViewMtx = new Matrix3d(other.mViewMtx);
			this.mZoomMtx = new Matrix3d(other.mZoomMtx);
		}

		/// <summary>
		/// Resets the items, the view box and the extents. The colour table, background, marker
		/// defaults and all matrices are kept.
		/// </summary>
		public void clear() {
			this.mDisplList.Clear();
			this.mViewMin = new Point3d();
			this.mViewMax = new Point3d();
			mExtMin = mExtMax = null;
		}

		public int lenGet() {
			return this.mDisplList.Count;
		}

		/// <summary>
		/// Widens the extents by one point after transforming it with mtx; a null point counts as
		/// the origin. The first point seeds both corners. Example: extents (0,0)-(10,5) plus point
		/// (12,-1) give (0,-1)-(12,5).
		/// </summary>
		private void refresh_ext(Point3d pt, Matrix3d mtx) {
			Point3d ptt = (pt == null ? new Point3d() : pt).getTransformedCopy(mtx);
			if (this.mExtMin == null) {
				this.mExtMin = new Point3d(ptt);
				this.mExtMax = new Point3d(ptt);
				return;
			}
			if (ptt.x < this.mExtMin.x) {
				this.mExtMin.x = ptt.x;
			}
			if (ptt.y < this.mExtMin.y) {
				this.mExtMin.y = ptt.y;
			}
			if (ptt.x > this.mExtMax.x) {
				this.mExtMax.x = ptt.x;
			}
			if (ptt.y > this.mExtMax.y) {
				this.mExtMax.y = ptt.y;
			}
		}

		/// <summary>
		/// Widens the extents by the x/y bounding box of the transformed polyline, using the same
		/// seeding and comparison rules as the point overload.
		/// </summary>
		private void refresh_ext(VertexArray vl, Matrix3d mtx) {
			Point3d min = null, max = null;
			vl.getTransformedCopy(mtx).extents(ref min, ref max);
			if (this.mExtMin == null) {
				this.mExtMin = new Point3d(min);
				this.mExtMax = new Point3d(max);
				return;
			}
			if (min.x < this.mExtMin.x) {
				this.mExtMin.x = min.x;
			}
			if (min.y < this.mExtMin.y) {
				this.mExtMin.y = min.y;
			}
			if (max.x > this.mExtMax.x) {
				this.mExtMax.x = max.x;
			}
			if (max.y > this.mExtMax.y) {
				this.mExtMax.y = max.y;
			}
		}

		private void refresh_ext() { // refresh mExt[MinMax]
			mExtMin = mExtMax = null;
			// Rebuilds from nothing with the current projection and direction, so it must run
			// after either matrix changes.
			Matrix3d matrix = this.mProjMtx.multiply(this.mDirectionMtx);
			for (int ii = 0; ii < this.mDisplList.Count; ii++) {
				// flag is nullable, and a null flag makes this test false, so items without a flag
				// are counted.
				if ((this.mDisplList[ii].flag & (F_FIX | F_NOEXT)) > 0) {
					continue;
				}
				Matrix3d mtx = this.mDisplList[ii].mtxGet();
				// An item matrix is applied first and the projection last, as in the image*
				// methods, so incremental and full rebuilds agree.
				Matrix3d mm = mtx == null ? matrix : matrix.multiply(mtx);
				switch (this.mDisplList[ii].type) {
					case type.T_VL:
						this.refresh_ext(this.mDisplList[ii].geomVlGet(), mm);
						break;
					case type.T_PT:
						this.refresh_ext(this.mDisplList[ii].geomPtGet(), mm);
						break;
					case type.T_REG:
						// For regions and text glyphs only the first vertex array of each region
						// is measured. T_PIC and T_ELL items never contribute.
						this.refresh_ext(this.mDisplList[ii].geomRegGet().getVertexArray(0), mm);
						break;
					case type.T_TXT:
						Vertex3Array reglTxt = this.mDisplList[ii].geomTxtGet();
						for (int jj = 0; jj < reglTxt.len(); jj++) {
							this.refresh_ext(reglTxt.getVertex2Array(jj).getVertexArray(0), mm);
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Builds the region geometry of a string-based text item at index item and stores it with
		/// geomTxtSet. Glyphs are laid left to right in font units, each shifted by the item's base
		/// point, and the whole string is then moved by its alignment code. The item must already
		/// be in the list.
		/// </summary>
		private void txtReglUpd(int item) {
			// Check initialization of ascii font tables.
			if (!Ascii.gdx_asci_lst_is_init()) {	// test for init
				// Only the glyph table of codes 91 to 96 exists; other characters have no glyph
				// and are skipped below.
				Ascii.gdx_init_ascii_list4();
			}

			Vertex3Array total = new Vertex3Array();
			string txt = this.mDisplList[item].txt;
			string align = this.mDisplList[item].txtAlign;
			double len = 0;
			double hei = 0;
			// Without a base point, the glyphs stay at their font coordinates.
			Vector3d pos = this.mDisplList[item].geomPtGet() is Point3d pt ? pt.asVector() : null;
			for (int ii = 0; ii < txt.Length; ii++) {
				string cc = txt.Substring(ii, 1); // get current character

				// handle 'white spaces in special case
				if (cc[0] == ' ') {
					// A space advances the pen by one unit and adds no geometry.
					len += 1;
					continue;
				}

				// other characters:
				Vertex3Array cTxt = Ascii.get_ascii_from_map(cc[0]);
				// Characters without a glyph are skipped without advancing the pen.
				if (cTxt == null || cTxt.len() == 0) {
					continue;
				}
				if (pos != null) {
					cTxt.move(pos);
				}
				// The glyph moves first to the base point and then right by the pen position, so
				// its measured min/max already include both shifts.
				cTxt.move(new Vector3d(len, 0, 0));
				Point3d min = new Point3d();
				Point3d max = new Point3d();
				Point3d maxx = new Point3d(); // maximum
				Point3d minn = new Point3d(); // minimum

				for (int jj = 0; jj < cTxt.len(); jj++) {
					Vertex2Array cReg = cTxt.getVertex2Array(jj);
					// Each region's orientation is set before it is measured and appended to the
					// combined result.
					Main.gVllOrientSet(ref cReg);
					cReg.getVertexArray(0).extents(ref min, ref max);
					if (jj == 0) {
						minn = new Point3d(min); // initialize with values of first operator
						maxx = new Point3d(max); // initialize with values of first operator
					} else {		// consider values of next operators
						if (maxx.x < max.x) {
							maxx.x = max.x;
						}
						if (maxx.y < max.y) {
							maxx.y = max.y;
						}
						if (minn.x > min.x) {
							minn.x = min.x;
						}
						if (minn.y > min.y) {
							minn.y = min.y;
						}
					}
					total.append(cReg);
				}
				// The pen advances by the glyph's width plus a gap of 0.5. The width is measured
				// fresh for each character from its own regions.
				len += Math.Abs(minn.x - maxx.x) + 0.5;
				// hei is the largest top y among the placed glyphs, in the shifted coordinates.
				hei = Math.Max(hei, maxx.y);
			}
			// Removes part of the trailing gap. Example: two glyphs 1.0 wide give len = 1.5 + 1.5
			// − 0.3 = 2.7.
			len -= 0.3;
			Vector3d v = new Vector3d();
			// The first letter picks the vertical anchor (T, C or B) and the second picks the
			// horizontal one (L, C or R). Any other code, including "BL" or null, leaves the text
			// unshifted. Example: "CC" with len 2.7 and hei 1 moves it by (−1.35, −0.5).
			if (align == "TL") {
				v.set(0, -hei, 0);
			} else if (align == "TC") {
				v.set(-0.5 * len, -hei, 0);
			} else if (align == "TR") {
				v.set(-len, -hei, 0);
			} else if (align == "CL") {
				v.set(0, -0.5 * hei, 0);
			} else if (align == "CC") {
				v.set(-0.5 * len, -0.5 * hei, 0);
			} else if (align == "CR") {
				v.set(-len, -0.5 * hei, 0);
			} else if (align == "BC") {
				v.set(-0.5 * len, 0, 0);
			} else if (align == "BR") {
				v.set(-len, 0, 0);
			}
			total.move(v);
			this.mDisplList[item].geomTxtSet(total);
		}

		/// <summary>
		/// Reorders items into drawing groups while keeping the original order inside each group.
		/// The groups are hatched or plain regions, other items, reference colour, highlighted
		/// regions, the rest, and pictures last.
		/// </summary>
		public void displListSort() { // sort display-list according to drawing priority index
			int len = this.lenGet();
			if (len < 2) {
				return;
			}
			List<int> priolst_pix = new List<int>(); // priority list picture
			List<int> priolst_hat = new List<int>(); // priority list hatched region
			List<int> priolst_reg = new List<int>(); // priority list region
			List<int> priolst_ref = new List<int>(); // priority list color-ref
			List<int> priolst_hl = new List<int>(); // priority list highlight
			List<int> priolst_oth = new List<int>(); // priority list others

			for (int ii = 0; ii < len; ii++) {
				type type = this.typeGet(ii);
				// The group depends on the colour index carried in the item's flag, together with
				// its type.
				color clr = GdxBasics.color_index(this.flagGet(ii));
				if (type == type.T_PIC) {
					priolst_pix.Add(ii);
				} else if (type == type.T_REG && (clr == color.COLOR_PARM || clr > color.COLOR_REF)) {
					priolst_hat.Add(ii);
				} else if (clr == color.COLOR_PARM || clr > color.COLOR_REF) {
					priolst_reg.Add(ii);
				} else if (clr == color.COLOR_REF) {
					priolst_ref.Add(ii);
				} else if (clr == color.COLOR_HL && type == type.T_REG) {
					priolst_hl.Add(ii);
				} else {
					priolst_oth.Add(ii);
				}
			}

			// combine priority categories:
			List<int> priolst = new List<int>(len);
			priolst.AddRange(priolst_hat);
			priolst.AddRange(priolst_reg);
			priolst.AddRange(priolst_ref);
			priolst.AddRange(priolst_hl);
			priolst.AddRange(priolst_oth);
			priolst.AddRange(priolst_pix);

			// check if display-list is already sorted:
			{
				// The flag is set as soon as the combined index order is not ascending, that is,
				// when the list is not already in group order. Otherwise the method returns
				// without rebuilding.
				bool equal = false;
				for (int ii = 1; ii < len; ii++) {
					if (priolst[ii - 1] > priolst[ii]) {
						equal = true;
						break;
					}
				}
				if (!equal) {	// then do nothing
					return;
				}
			}

			// sort display-list:
			List<DisplayItem> tmp = new List<DisplayItem>(len);
			for (int ii = 0; ii < len; ii++) {
				tmp.Add(this.mDisplList[priolst[ii]]);
			}
			// The sorted list replaces the old one, so indices held by callers from before the
			// sort no longer refer to the same items.
			this.mDisplList = tmp;
		}

		/// <summary>
		/// Releases spare capacity; call it once the list is complete, because later additions grow
		/// it again.
		/// </summary>
		public void reduceMemory() {
			this.mDisplList.TrimExcess();
		}

		/// <summary>
		/// The shorter overloads pass null for each missing trailing argument. The full overload
		/// treats null as "not set".
		/// </summary>
		public void imageVl(int[] stack, uint? flag, VertexArray vl) {
			this.imageVl(stack, flag, vl, null);
		}

		public void imageVl(int[] stack, uint? flag, VertexArray vl, Color color) {
			this.imageVl(stack, flag, vl, color, null);
		}

		public void imageVl(int[] stack, uint? flag, VertexArray vl, Color color, Matrix3d mtx) {
			this.imageVl(stack, flag, vl, color, mtx, null);
		}

		public void imageVl(int[] stack, uint? flag, VertexArray vl, Color color, Matrix3d mtx, double[] line_type) {
			this.imageVl(stack, flag, vl, color, mtx, line_type, null);
		}

		public void imageVl(int[] stack, uint? flag, VertexArray vl, Color color, Matrix3d mtx, double[] line_type, double? lt_scale) {
			this.imageVl(stack, flag, vl, color, mtx, line_type, lt_scale, null);
		}

		public void imageVl(int[] stack, uint? flag, VertexArray vl, Color color, Matrix3d mtx, double[] line_type, double? lt_scale, uint? l_thickn) {
			this.imageVl(stack, flag, vl, color, mtx, line_type, lt_scale, l_thickn, null);
		}

		/// <summary>
		/// Stores only the arguments that differ from their defaults. The item therefore keeps null
		/// for a missing stack, a flag of 0, lt_scale 1 and thickness 0, and the reading side falls
		/// back to defaults.
		/// </summary>
		public void imageVl(int[] stack, uint? flag, VertexArray vl, Color color, Matrix3d mtx, double[] line_type, double? lt_scale, uint? l_thickn, Point3d p_fix) {
			DisplayItem cItem = new DisplayItem(type.T_VL);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			if (flag != null && flag > 0) {
				cItem.flag = flag;
			}
			if (line_type != null) {
				cItem.ltypeSet(line_type);
			}
			if (lt_scale != null && lt_scale != 1) {
				cItem.lt_scale = lt_scale;
			}
			if (mtx != null) {
				cItem.mtxSet(mtx);
			}
			if (l_thickn != null && l_thickn > 0) {
				cItem.l_thickn = l_thickn;
			}
			cItem.geomVlSet(vl);
			if (color != null) {
				cItem.colorSet(color);
			}
			// For a fixed polyline the reference point is kept in the point slot, which the
			// polyline itself does not use.
			if (flag != null && ((flag & F_FIX) > 0) && p_fix != null) {
				cItem.geomPtSet(p_fix);
			}
			this.mDisplList.Add(cItem);
			// Extents are widened as the item is added, so nothing has to be recomputed later
			// unless a matrix changes.
			if (flag == null || (flag & (F_FIX | F_NOEXT)) == 0) {
				this.refresh_ext(vl, mtx == null ? this.mProjMtx.multiply(this.mDirectionMtx) : this.mProjMtx.multiply(this.mDirectionMtx).multiply(mtx));
			}
		}

		public void imagePt(int[] stack, uint? flag, Point3d pt, Color color) {
			this.imagePt(stack, flag, pt, color, null);
		}

		public void imagePt(int[] stack, uint? flag, Point3d pt, Color color, Matrix3d mtx) {
			this.imagePt(stack, flag, pt, color, mtx, null);
		}

		public void imagePt(int[] stack, uint? flag, Point3d pt, Color color, Matrix3d mtx, double? pdSize) {
			this.imagePt(stack, flag, pt, color, mtx, pdSize, null);
		}

		public void imagePt(int[] stack, uint? flag, Point3d pt, Color color, Matrix3d mtx, double? pdSize, int? pdMode) {
			this.imagePt(stack, flag, pt, color, mtx, pdSize, pdMode, null);
		}

		/// <summary>
		/// Adds a marker item. A pdMode of -1 or a pdSize of 0 is not stored, so
		/// pdModeGet/pdSizeGet return the Gdx defaults for it.
		/// </summary>
		public void imagePt(int[] stack, uint? flag, Point3d pt, Color color, Matrix3d mtx, double? pdSize, int? pdMode, Point3d p_fix) {
			DisplayItem cItem = new DisplayItem(type.T_PT);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			if (flag != null && flag > 0) {
				cItem.flag = flag;
			}
			if (pdMode != null && pdMode != -1) {
				cItem.pdMode = pdMode;
			}
			if (pdSize != null && pdSize != 0) {
				cItem.pdSize = pdSize;
			}
			if (mtx != null) {
				cItem.mtxSet(mtx);
			}
			if (pt != null) {
				cItem.geomPtSet(pt);
			}
			if (color != null) {
				cItem.colorSet(color);
			}
			// For fixed markers the reference point is stored as the first end of a vertex to the
			// origin, held in the polyline slot.
			if (flag != null && ((flag & F_FIX) > 0) && p_fix != null) {
				cItem.geomVlSet(new VertexArray(new Vertex(p_fix, Point3d.kOrigin)));
			}
			this.mDisplList.Add(cItem);
			if (flag == null || (flag & (F_FIX | F_NOEXT)) == 0) {
				// A marker without a point still widens the extents by the transformed origin.
				this.refresh_ext(pt == null ? Point3d.kOrigin : pt, mtx == null ? this.mProjMtx.multiply(this.mDirectionMtx) : this.mProjMtx.multiply(this.mDirectionMtx).multiply(mtx));
			}
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll) {
			this.imageReg(stack, flag, vll, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color) {
			this.imageReg(stack, flag, vll, color, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx) {
			this.imageReg(stack, flag, vll, color, mtx, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx, double[] line_type) {
			this.imageReg(stack, flag, vll, color, mtx, line_type, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx, double[] line_type, double? lt_scale) {
			this.imageReg(stack, flag, vll, color, mtx, line_type, lt_scale, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx, double[] line_type, double? lt_scale, uint? l_thickn) {
			this.imageReg(stack, flag, vll, color, mtx, line_type, lt_scale, l_thickn, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx, double[] line_type, double? lt_scale, uint? l_thickn, Color fcolor) {
			this.imageReg(stack, flag, vll, color, mtx, line_type, lt_scale, l_thickn, fcolor, null);
		}

		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx, double[] line_type, double? lt_scale, uint? l_thickn, Color fcolor, HatchPropGdx hatch) {
			this.imageReg(stack, flag, vll, color, mtx, line_type, lt_scale, l_thickn, fcolor, hatch, null);
		}

		/// <summary>
		/// Region flag is not nullable, so a flag of 0 simply leaves the item's flag unset.
		/// </summary>
		public void imageReg(int[] stack, uint flag, Vertex2Array vll, Color color, Matrix3d mtx, double[] line_type, double? lt_scale, uint? l_thickn, Color fcolor, HatchPropGdx hatch, Point3d p_fix) {
			DisplayItem cItem = new DisplayItem(type.T_REG);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			if (flag > 0) {
				cItem.flag = flag;
			}
			if (line_type != null) {
				cItem.ltypeSet(line_type);
			}
			if (lt_scale != null && lt_scale != 1) {
				cItem.lt_scale = lt_scale;
			}
			if (mtx != null) {
				cItem.mtxSet(mtx);
			}
			if (l_thickn != null && l_thickn != 0) {
				cItem.l_thickn = l_thickn;
			}
			if (hatch != null) {
				cItem.hatchSet(hatch);
			}
			cItem.geomRegSet(vll);
			if (color != null) {
				cItem.colorSet(color);
			}
			// A filled or hatched region gets fcolor when it is given with a non-negative colour
			// index. Otherwise it gets the outline colour, and it gets no fill colour when both
			// are missing.
			if (((flag & F_FILL) != 0 || (flag & F_HATCH) != 0)) {
				if ((fcolor == null || fcolor.colorIndex() < 0)) {
					if (color != null) {
						cItem.fcolorSet(color);
					}
				} else {
					cItem.fcolorSet(fcolor);
				}
			}
			if ((flag & F_FIX) > 0 && p_fix != null) {
				cItem.geomPtSet(p_fix);
			}
			this.mDisplList.Add(cItem);
			// Only the first vertex array of the region is measured for the extents.
			if ((flag & (F_FIX | F_NOEXT)) == 0) {
				this.refresh_ext(vll.getVertexArray(0), mtx == null ? this.mProjMtx.multiply(this.mDirectionMtx) : this.mProjMtx.multiply(this.mDirectionMtx).multiply(mtx));
			}
		}

		public void imagePic(int[] stack, uint? flag, string filename) {
			this.imagePic(stack, flag, filename, null, null);
		}

		/// <summary>
		/// Adds a picture by file name, which is kept in the text field. Pictures never change the
		/// extents.
		/// </summary>
		public void imagePic(int[] stack, uint? flag, string filename, Point3d p_start, Point3d p_end) {
			DisplayItem cItem = new DisplayItem(type.T_PIC);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			if (flag != null && flag > 0) {
				cItem.flag = flag;
			}
			cItem.txt = filename;
			// The placement rectangle is stored only when p_start lies strictly left of and below
			// p_end; otherwise the item has no geometry.
			if (p_start != null && p_end != null && p_start.x < p_end.x && p_start.y < p_end.y) {
				cItem.geomVlSet(new VertexArray(new Vertex(p_start, p_end)));
			}
			this.mDisplList.Add(cItem);
		}

		public void imagePic(int[] stack, uint? flag, int rsc_name) {
			this.imagePic(stack, flag, rsc_name, null, null);
		}

		public void imagePic(int[] stack, uint? flag, int rsc_name, Point3d p_start, Point3d p_end) {
			DisplayItem cItem = new DisplayItem(type.T_PIC);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			if (flag != null && flag > 0) {
				cItem.flag = flag;
			}
			// The resource number is kept in the pdMode field, so pdModeGet on a picture item
			// returns it.
			cItem.pdMode = rsc_name;
			if (p_start != null && p_end != null && p_start.x < p_end.x && p_start.y < p_end.y) {
				cItem.geomVlSet(new VertexArray(new Vertex(p_start, p_end)));
			}
			this.mDisplList.Add(cItem);
		}

		// query

		public type typeGet(int item) {
			return this.mDisplList[item].type;
		}

		public uint? flagGet(int item) {
			return this.mDisplList[item].flag;
		}

		public double[] linetypeGet(int item) {
			return this.mDisplList[item].ltypeGet();
		}

		public void linetypeSet(int item, double[] ltype) {
			this.mDisplList[item].ltypeSet(ltype);
		}

		/// <summary>
		/// Turns the stored dash pattern into drawing lengths. Zero entries become pt_len, and the
		/// other entries are multiplied by the item's scale when one is stored. Example: {5, 0,
		/// -2}, scale 2, pt_len 0.1 give {10, 0.1, -4}. The entries are rewritten in the array that
		/// ltypeGet returns.
		/// </summary>
		public double[] linetypeCalc(int item, double pt_len) {
			double[] ltype = this.linetypeGet(item);
			if (ltype != null && ltype.Length != 0) {
				double? lt_scale = this.ltscaleGet(item);
				for (int ii = 0; ii < ltype.Length; ii++) {
					if (ltype[ii] == 0) {
						ltype[ii] = pt_len;
					} else if (lt_scale != null) {
						ltype[ii] *= lt_scale.Value;
					}
				}
			}
			return ltype;
		}

		public double? ltscaleGet(int item) {
			return this.mDisplList[item].lt_scale;
		}

		/// <summary>
		/// -1 and null both mean "not set", matching what imagePt leaves unstored.
		/// </summary>
		public int pdModeGet(int item) {
			int? mode = this.mDisplList[item].pdMode;
			if (mode != null && mode != -1) {
				return mode.Value;
			}
			return this.mPDMode;
		}

		/// <summary>
		/// 0 and null both mean "not set", matching what imagePt leaves unstored.
		/// </summary>
		public double pdSizeGet(int item) {
			double? size = this.mDisplList[item].pdSize;
			if (size != null && size != 0) {
				return size.Value;
			}
			return this.mPDSize;
		}

		public Matrix3d mtxGet(int item) {
			return this.mDisplList[item].mtxGet();
		}

		public uint? l_thicknGet(int item) {
			return this.mDisplList[item].l_thickn;
		}

		public HatchPropGdx hatchGet(int item) {
			return this.mDisplList[item].hatchGet();
		}

		public string txtGet(int item) {
			return this.mDisplList[item].txt;
		}

		public string txtAlignGet(int item) {
			return this.mDisplList[item].txtAlign;
		}

		public void geomGet(ref Point3d pt, int item) {
			pt = this.mDisplList[item].geomPtGet();
		}

		public void geomGet(ref VertexArray vl, int item) {
			vl = this.mDisplList[item].geomVlGet();
		}

		public void geomGet(ref Vertex2Array reg, int item) {
			reg = this.mDisplList[item].geomRegGet();
		}

		public void geomGet(ref Vertex3Array reglTxt, int item) {
			reglTxt = this.mDisplList[item].geomTxtGet();
		}

		public Color colorRef(int item) {
			return this.mDisplList[item].colorRef();
		}

		public Color fcolorRef(int item) {
			return this.mDisplList[item].fcolorRef();
		}

		/// <summary>
		/// The table is 1-based by color value: COLOR_HL is element 0. COLOR_PARM (0) has no
		/// entry and returns false.
		/// </summary>
		public bool colorTabRef(ref Color clr, color cIndex) {
			if ((int)cIndex < 1 || (int)cIndex > this.mColorTab.Count) {
				return false;
			}
			clr = this.mColorTab[(int)cIndex - 1];
			return true;
		}

		public bool ColorTabSet(color cIndex, Color color) {
			// Accepts COLOR_HL up to COLOR_USER9; COLOR_PARM and CMODE_INVERSE have no table
			// entry.
			if ((cIndex == Gdx.color.COLOR_PARM) || (cIndex > Gdx.color.CMODE_INVERSE - 1)) {
				return false;
			}
			// Inserts rather than replaces, so later entries move up by one. List.Insert throws
			// when cIndex − 1 is larger than the current count.
			this.mColorTab.Insert((int)cIndex - 1, new Color(color));
			return true;
		}

		/// <summary>
		/// Background colour is copied in and out, so callers never share the stored object.
		/// </summary>
		public Color backColorGet() {
			return new Color(this.mBackColor);
		}

		public void backColorSet(Color color) {
			this.mBackColor = new Color(color);
		}

		/// <summary>
		/// Returns false, leaving the arguments untouched, when no geometry has been counted, for
		/// example on an empty list or when every item is F_FIX or F_NOEXT.
		/// </summary>
		public bool extmaxGet(ref Point3d p_min, ref Point3d p_max) {
			if (this.mExtMin == null) {
				return false;
			}
			p_min = new Point3d(this.mExtMin);
			p_max = new Point3d(this.mExtMax);
			return true;
		}

		public void extMaxViewGet(ref Point3d p_min, ref Point3d p_max) { // maximize view
			// A view box of zero size, as left by construction or clear, falls back to the
			// geometry extents.
			if (this.mViewMin.distanceTo(this.mViewMax) == 0) {
				extmaxGet(ref p_min, ref p_max);
			} else {
				p_min = new Point3d(this.mViewMin);
				p_max = new Point3d(this.mViewMax);
			}
		}

		public Matrix3d projMtxGet() {
			return new Matrix3d(this.mProjMtx);
		}

		/// <summary>
		/// Replacing the projection recomputes the extents over the whole list, so its cost grows
		/// with the number of items.
		/// </summary>
		public void projMtxSet(Matrix3d mtx) { // shift to position of origin
			this.mProjMtx = new Matrix3d(mtx);
			this.refresh_ext();
		}

		public Matrix3d zoomMtxGet() {
			return new Matrix3d(this.mZoomMtx);
		}

		/// <summary>
		/// The zoom and view matrices are only stored and returned; they do not affect the extents.
		/// </summary>
		public void zoomMtxSet(Matrix3d mtx) { // shift to position of origin
			this.mZoomMtx = new Matrix3d(mtx);
		}

		public Matrix3d viewMtxGet() {
			return new Matrix3d(this.mViewMtx);
		}

		public void viewMtxSet(Matrix3d mtx) {
			this.mViewMtx = new Matrix3d(mtx);
		}

		public Matrix3d viewDirectionMtxGet() {
			return new Matrix3d(this.mDirectionMtx);
		}

		public void viewDirectionMtxSet(Matrix3d mtx) {
			this.mDirectionMtx = new Matrix3d(mtx);
			// Passing the current projection back in triggers the full extents rebuild with the
			// new direction.
			this.projMtxSet(this.mProjMtx);
		}

		public bool AddDisplayList(GdxInterface gdx) {
			return this.AddDisplayList(gdx, false);
		}

		/// <summary>
		/// Appends copies built from the other display's items. The extents are widened only by the
		/// other display's extent corners, which are taken as already projected (identity matrix)
		/// rather than re-measured.
		/// </summary>
		public bool AddDisplayList(GdxInterface gdx, bool copy_colors) {
			if (gdx == null) {
				return false;
			}

			List<DisplayItemInterface> dl = gdx.getDisplayList();
			if (dl.Count > 0) {
				for (int ii = 0; ii < dl.Count; ii++) {
					this.mDisplList.Add(new DisplayItem(dl[ii]));
				}

				Point3d min = null, max = null, viewMin = null, viewMax = null;
				Matrix3d projMtx = null, viewMtx = null;
				gdx.getData(ref viewMax, ref viewMin, ref min, ref max, ref projMtx, ref viewMtx);
				this.refresh_ext(min, Matrix3d.kIdentity);
				// If the other display reports no extents, these points may be null, and
				// refresh_ext counts a null point as the origin.
				this.refresh_ext(max, Matrix3d.kIdentity);
			}
			if (copy_colors) {
				// The colour table is replaced by the returned list, even when no items were
				// added.
				this.mColorTab = gdx.getColorTab();
			}
			// The result says whether any item was added, not whether colours were copied.
			return dl.Count > 0;
		}

		/// <summary>
		/// Exports each item in list order. Unset values are written as the same values the image
		/// methods treat as unset: flag 0, lt_scale 1, pdMode -1, pdSize 0 and thickness 0.
		/// </summary>
		public List<DisplayItemInterface> getDisplayList() {
			List<DisplayItemInterface> result = new List<DisplayItemInterface>(this.mDisplList.Count);
			for (int ii = 0; ii < this.mDisplList.Count; ii++) {
				DisplayItemInterface item = new DisplayItemInterface();

				item.type = (int)this.mDisplList[ii].type;
				item.stack = this.mDisplList[ii].stackGet();
				if (this.mDisplList[ii].flag != null) {
					item.flag = this.mDisplList[ii].flag.Value;
				} else {
					item.flag = 0;
				}
				item.line_type = this.mDisplList[ii].ltypeGet();
				if (this.mDisplList[ii].lt_scale != null) {
					item.lt_scale = this.mDisplList[ii].lt_scale.Value;
				} else {
					item.lt_scale = 1;
				}
				if (this.mDisplList[ii].pdMode != null) {
					item.pdMode = this.mDisplList[ii].pdMode.Value;
				} else {
					item.pdMode = -1;
				}
				if (this.mDisplList[ii].pdSize != null) {
					item.pdSize = this.mDisplList[ii].pdSize.Value;
				} else {
					item.pdSize = 0;
				}
				item.mtx = this.mDisplList[ii].mtxGet();
				if (this.mDisplList[ii].l_thickn != null) {
					item.l_thickn = this.mDisplList[ii].l_thickn.Value;
				} else {
					item.l_thickn = 0;
				}
				HatchPropGdx hatch = this.mDisplList[ii].hatchGet();
				if (hatch == null) {
					// Items without hatch settings export the values of a default HatchPropGdx.
					hatch = new HatchPropGdx();
				}
				item.hpAng = hatch.angle;
				item.hpDouble = hatch.cross;
				item.hpSpace = hatch.scale;
				item.hpMode = hatch.pattern;

				item.txt = this.mDisplList[ii].txt;
				item.txtAlign = this.mDisplList[ii].txtAlign;
				item.geomPt = this.mDisplList[ii].geomPtGet();
				item.geomVl = this.mDisplList[ii].geomVlGet();
				item.geomReg = this.mDisplList[ii].geomRegGet();
				item.geomTxt = this.mDisplList[ii].geomTxtGet();
				Color color = this.mDisplList[ii].colorRef();
				// Colours are exported as new Color objects, and a missing colour becomes a
				// default Color.
				item.color = color == null ? new Color() : new Color(color);
				color = this.mDisplList[ii].fcolorRef();
				item.fcolor = color == null ? new Color() : new Color(color);
				result.Add(item);
			}
			return result;
		}

		public void imageTxt(int[] stack, uint flag, string txt, Color color, Matrix3d mtx, string align) {
			this.imageTxt(stack, flag, txt, color, mtx, align, null);
		}

		public void imageTxt(int[] stack, uint flag, string txt, Color color, Matrix3d mtx, string align, Point3d p0) {
			this.imageTxt(stack, flag, txt, color, mtx, align, p0, null);
		}

		/// <summary>
		/// Adds a text item built from a plain string. Its glyph regions are generated by
		/// txtReglUpd from txt, align and the base point p0.
		/// </summary>
		public void imageTxt(int[] stack, uint flag, string txt, Color color, Matrix3d mtx, string align, Point3d p0, Point3d p_fix) {
			DisplayItem cItem = new DisplayItem(type.T_TXT);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			// The flag is stored as given, including 0.
			cItem.flag = flag;
			if (mtx != null) {
				cItem.mtxSet(mtx);
			}
			cItem.txt = txt;
			cItem.txtAlign = align;
			if (p0 != null) {
				cItem.geomPtSet(p0);
			}
			if (color != null) {
				cItem.colorSet(color);
			}
			// For fixed text the reference point is stored as a vertex to the origin in the
			// polyline slot.
			if ((flag & F_FIX) > 0 && p_fix != null) {
				cItem.geomVlSet(new VertexArray(new Vertex(p_fix, Point3d.kOrigin)));
			}
			this.mDisplList.Add(cItem);
			int item = this.mDisplList.Count - 1; // index of added item
			// txtReglUpd works by index on the stored item, so it can only run after the item has
			// been added.
			this.txtReglUpd(item);
			if ((flag & (F_FIX | F_NOEXT)) == 0) {
				for (int ii = 0; ii < this.mDisplList[item].geomTxtGet().len(); ii++) {
					this.refresh_ext(this.mDisplList[item].geomTxtGet().getVertex2Array(ii).getVertexArray(0), mtx == null ? this.mProjMtx.multiply(this.mDirectionMtx) : this.mProjMtx.multiply(this.mDirectionMtx).multiply(mtx));
				}
			}
		}

		public void imageTxt(int[] stack, uint flag, DataItem obj, Color color) {
			// Default matrix is identity and default fuzz is 20.
			this.imageTxt(stack, flag, obj, color, Matrix3d.kIdentity, 20);
		}

		public void imageTxt(int[] stack, uint flag, DataItem obj, Color color, Matrix3d mtx) {
			this.imageTxt(stack, flag, obj, color, mtx, 20);
		}

		public void imageTxt(int[] stack, uint flag, DataItem obj, Color color, Matrix3d mtx, double fuzz) {
			this.imageTxt(stack, flag, obj, color, mtx, fuzz, null);
		}

		/// <summary>
		/// Adds a text item whose regions come from converting a data item. It adds nothing when
		/// obj is null or the conversion fails. No string or alignment is stored, so txtReglUpd is
		/// not used for it.
		/// </summary>
		public void imageTxt(int[] stack, uint flag, DataItem obj, Color color, Matrix3d mtx, double fuzz, Point3d p_fix) {
			if (obj == null) {
				return;
			}
			Vertex3Array reglTxt = new Vertex3Array();
			if (!Main.text_to_regl(obj, ref reglTxt, fuzz)) {
				return;
			}

			DisplayItem cItem = new DisplayItem(type.T_TXT);
			if (stack != null && stack.Length != 0) {
				cItem.stackSet(stack);
			}
			cItem.flag = flag;
			if (mtx != null) {
				cItem.mtxSet(mtx);
			}
			if (color != null) {
				cItem.colorSet(color);
			} else {
				Color tmpColor = new Color();
				// Without a colour, the item gets a default Color instead of none.
				cItem.colorSet(tmpColor);
			}
			cItem.geomTxtSet(reglTxt);
			if ((flag & F_FIX) > 0 && p_fix != null) {
				cItem.geomVlSet(new VertexArray(new Vertex(p_fix, Point3d.kOrigin)));
			}
			this.mDisplList.Add(cItem);
			// Each generated region widens the extents by its first vertex array under the
			// combined matrix.
			if ((flag & (F_FIX | F_NOEXT)) == 0) {
				int item = this.mDisplList.Count - 1; // index of added item
				for (int ii = 0; ii < this.mDisplList[item].geomTxtGet().len(); ii++) {
					this.refresh_ext(this.mDisplList[item].geomTxtGet().getVertex2Array(ii).getVertexArray(0), mtx == null ? this.mProjMtx.multiply(this.mDirectionMtx) : this.mProjMtx.multiply(this.mDirectionMtx).multiply(mtx));
				}
			}
		}
	}
}
