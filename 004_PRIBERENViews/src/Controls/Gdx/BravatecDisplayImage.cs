/*
 * Shows a display list held in a Gdx object as a picture control, drawn with GDI+ on every Paint,
 * and lets the user zoom with the wheel, pan by dragging with the middle button and reset the view
 * by double-clicking the middle button, resizing, or using a context-menu item. Paint calls
 * refresh, which walks the entries in index order, chooses a screen matrix for each, switches on
 * the entry type and passes the result to draw_vl, draw_fill and set_color. The wheel,
 * middle-button and resize handlers all read and write the zoom and view matrices stored in m_gdx.
 * MouseDown records a pan origin in m_X, m_Y, m_mouseX and m_mouseY, and MouseMove reads it, so a
 * drag depends on the press that started it. Hatch pattern test results are cached in m_patterns
 * across paints.
 */
using DalreLor;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.GdxFolder;
using PRIBEREN.Views.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace PRIBEREN.Views.Controls.Gdx
{
	public class BravatecDisplayImage : PictureBox
	{
		/// <summary>
		/// Tells draw_vl how to draw a vertex list: I_CLOSED as one polygon, I_CONTINUOUS as one
		/// polyline, I_NO_DOTS as separate segments, and I_UNKNOWN as separate segments where any
		/// segment shorter than the dot length becomes a two-pixel stub.
		/// </summary>
		private enum vl_info
		{
			I_UNKNOWN,
			I_NO_DOTS,
			I_CONTINUOUS,
			I_CLOSED
		}

		/// <summary>
		/// While this is null, Paint only fills the area with the application background colour and
		/// the mouse handlers return without doing anything.
		/// </summary>
		private PRIBEREN.ViewModels.GdxFolder.Gdx m_gdx;

		/// <summary>
		/// Client position of the middle-button press that started the current pan. MouseMove
		/// measures the drag offset from here.
		/// </summary>
		private int m_mouseX;

		private int m_mouseY;

		/// <summary>
		/// Translation of the zoom matrix at the start of a pan, together with m_Y. MouseDown sets
		/// it and so does each wheel zoom, so a drag after a zoom starts from the zoomed position.
		/// </summary>
		private double m_X;

		private double m_Y;

		/// <summary>
		/// When set, refresh uses Color.Transparent instead of the Gdx background for the pen's
		/// starting colour and for set_color's same-as-background test, and it gives the control a
		/// single border.
		/// </summary>
		public bool m_transparent;

		/// <summary>
		/// Results of hatch pattern tests keyed by pattern name, created on the first hatched
		/// region. A cached empty list means the pattern produced nothing, so the hatch is skipped
		/// without testing it again.
		/// </summary>
		private Dictionary<string, List<double[]>> m_patterns;

		private IContainer components;

		private ContextMenuStrip contextMenuStrip1;

		private ToolStripMenuItem ToolStripMenuItem1;

		private ToolStripMenuItem ToolStripMenuItem2;

		/// <summary>
		/// Frees the icon handle that Bitmap.GetHicon creates in the picture branch of refresh.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		public BravatecDisplayImage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates an empty Gdx the first time it is called and then returns that same instance.
		/// Once created, Paint draws it instead of the plain background.
		/// </summary>
		public PRIBEREN.ViewModels.GdxFolder.Gdx gdx()
		{
			if (m_gdx == null)
			{
				m_gdx = new PRIBEREN.ViewModels.GdxFolder.Gdx();
			}
			return m_gdx;
		}

		/// <summary>
		/// Clears the old Gdx before replacing it; if the same instance is passed again, it is
		/// cleared too. The method does not repaint or fit the view, so the caller must call
		/// zoomExtents or Invalidate.
		/// </summary>
		public void SetGdx(PRIBEREN.ViewModels.GdxFolder.Gdx gdx)
		{
			if (m_gdx != null)
			{
				m_gdx.clear();
			}
			m_gdx = gdx;
		}

		protected void DisplayImage_GotFocus(object sender, EventArgs e)
		{
			base.Cursor = Cursors.Cross;
		}

		private void DisplayImage_LostFocus(object sender, EventArgs e)
		{
			base.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Scales the zoom matrix about the cursor, so the drawing point under the pointer stays in
		/// place.
		/// </summary>
		protected void DisplayImage_MouseWheel(object sender, MouseEventArgs e)
		{
			if (m_gdx == null)
			{
				return;
			}
			if (e.Delta != 0)
			{
				// A positive delta gives delta/100 and a negative delta gives its reciprocal, so
				// one notch in and one notch out cancel: a delta of 120 gives 1.2 and a delta of
				// -120 gives 100/120 = 0.833.
				double num = ((e.Delta > 0) ? (e.Delta * 0.01) : (-100.0 / e.Delta));
				Matrix3d matrix3d = new Matrix3d();
				matrix3d.setToScaling(num, new Point3d(e.Location.X, e.Location.Y));
				// The new scaling is put in front of the existing zoom, so it acts in screen space
				// on top of earlier zooms and pans.
				matrix3d = matrix3d.multiply(m_gdx.zoomMtxGet());
				m_gdx.zoomMtxSet(matrix3d);
				// Keeps the pan origin in step with the new translation, so a later drag does not
				// jump back to an older offset.
				Vector3d vector3d = matrix3d.translation();
				m_X = vector3d.x;
				m_Y = vector3d.y;
				Invalidate();
			}
		}

		protected void DisplayImage_MouseDown(object sender, MouseEventArgs e)
		{
			// On the first right press the menu is built and assigned to ContextMenuStrip. After
			// that WinForms shows it and this handler does nothing more.
			if (e.Button == MouseButtons.Right)
			{
				if (ContextMenuStrip == null)
				{
					CreateContextMenu();
				}
				return;
			}
			if (e.Button == MouseButtons.Middle)
			{
				Focus();
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				string name = "Ath_CSharp.res.hmove.cur";
				// The custom pan cursor is used only if the assembly embeds it; otherwise the
				// current cursor stays.
				if (executingAssembly.GetManifestResourceInfo(name) != null)
				{
					base.Cursor = new Cursor(executingAssembly.GetManifestResourceStream(name));
				}
				// A single middle press records where the pan starts. A double press refits the
				// whole drawing instead.
				if (e.Clicks == 1)
				{
					if (m_gdx != null)
					{
						Vector3d vector3d = m_gdx.zoomMtxGet().translation();
						m_X = vector3d.x;
						m_Y = vector3d.y;
						m_mouseX = e.Location.X;
						m_mouseY = e.Location.Y;
					}
				}
				else
				{
					zoomExtents();
				}
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				Focus();
			}
		}

		protected void DisplayImage_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle)
			{
				base.Cursor = Cursors.Cross;
			}
		}

		protected void DisplayImage_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle && m_gdx != null)
			{
				Matrix3d matrix3d = m_gdx.zoomMtxGet();
				// Replaces only the translation of the zoom matrix, keeping its scale. For
				// example, with m_X = 10, a press at x = 100 and the mouse now at x = 130, the new
				// x translation is 10 + 30 = 40.
				matrix3d.setTranslation(new Vector3d(m_X + (e.Location.X - m_mouseX), m_Y + (e.Location.Y - m_mouseY)));
				m_gdx.zoomMtxSet(matrix3d);
				Invalidate();
			}
		}

		/// <summary>
		/// A resize refits the drawing to the new client size, which throws away any zoom and pan.
		/// </summary>
		private void DisplayImage_SizeChanged(object sender, EventArgs e)
		{
			if (m_gdx != null)
			{
				zoomExtents();
			}
		}

		/// <summary>
		/// Maps a client pixel back into drawing coordinates by inverting zoom times view. The
		/// projection matrix is not included. Returns null when no Gdx is set.
		/// </summary>
		public Point3d GetPoint(Point p0)
		{
			if (m_gdx == null)
			{
				return null;
			}
			Point3d point3d = new Point3d(p0.X, p0.Y);
			Matrix3d matrix3d = m_gdx.zoomMtxGet().multiply(m_gdx.viewMtxGet());
			matrix3d.invert();
			point3d.transformBy(matrix3d);
			return point3d;
		}

		/// <summary>
		/// Splits the client area into a 3 by 3 grid and names the cell that holds p: num2 is the
		/// column and num is the row, compass names are used for the outer cells and "0" for the
		/// centre.
		/// </summary>
		public string ViewGet(Point p)
		{
			int num = 1;
			int num2 = 1;
			// The limits use integer division and strict comparisons. With Width 300 they are 100
			// and 200, so x = 100 still falls in column 1 and x = 150 falls in column 2. Width 301
			// gives the same limits.
			if (p.X > 2 * (Width / 3))
			{
				num2 = 3;
			}
			else if (p.X > Width / 3)
			{
				num2 = 2;
			}
			if (p.Y > 2 * (Height / 3))
			{
				num = 3;
			}
			else if (p.Y > Height / 3)
			{
				num = 2;
			}
			string result = "";
			if (num2 == 1)
			{
				if (num == 1)
				{
					result = "NW";
				}
				else if (num == 2)
				{
					result = "W";
				}
				else if (num == 3)
				{
					result = "SW";
				}
			}
			else if (num2 == 2)
			{
				if (num == 1)
				{
					result = "N";
				}
				else if (num == 2)
				{
					result = "0";
				}
				else if (num == 3)
				{
					result = "S";
				}
			}
			else if (num2 == 3)
			{
				if (num == 1)
				{
					result = "NE";
				}
				else if (num == 2)
				{
					result = "E";
				}
				else if (num == 3)
				{
					result = "SE";
				}
			}
			return result;
		}

		/// <summary>
		/// Fits the whole drawing into the client area: it builds a view matrix from the view
		/// extents and resets zoom to identity, so any earlier pan and wheel zoom are discarded.
		/// </summary>
		public void zoomExtents()
		{
			if (m_gdx != null)
			{
				m_gdx.reduceMemory();
				Point3d minPt = new Point3d();
				Point3d maxPt = new Point3d();
				m_gdx.extMaxViewGet(ref minPt, ref maxPt);
				// Extents that collapse to a single point are widened by one unit on each side, so
				// the view matrix is built from a 2 by 2 box instead of a zero-size one.
				if (minPt.Equals(maxPt))
				{
					minPt.x -= 1.0;
					minPt.y -= 1.0;
					maxPt.x += 1.0;
					maxPt.y += 1.0;
				}
				m_gdx.viewMtxSet(GdxBasics.getViewMtx(minPt, maxPt, ClientRectangle.Height, ClientRectangle.Width));
				m_gdx.zoomMtxSet(Matrix3d.kIdentity);
				Invalidate();
			}
		}

		private void DisplayImage_Paint(object sender, PaintEventArgs e)
		{
			if (m_gdx == null)
			{
				DalreLor.Color color = new DalreLor.Color();
				color.setOleColor(AppPtr.BgColor());
				using (SolidBrush brush = new SolidBrush(color.asColor()))
				{
					e.Graphics.FillRectangle(brush, ClientRectangle);
					return;
				}
			}
			refresh(e.Graphics);
		}

		/// <summary>
		/// Draws every entry of m_gdx onto dc. Any exception ends the pass silently and leaves
		/// whatever was already drawn.
		/// </summary>
		private void refresh(Graphics dc)
		{
			try
			{
				// The same colour object is inverted further down to get the contrast colour for
				// inverse-mode entries and for entries whose colour matches the background.
				DalreLor.Color color = m_gdx.backColorGet();
				Color bkColor = color.asColor();
				dc.Clear(bkColor);
				if (m_transparent)
				{
					bkColor = Color.Transparent;
					BorderStyle = BorderStyle.FixedSingle;
				}
				if (m_gdx.lenGet() == 0)
				{
					return;
				}
				// One pen is shared by all entries. set_color changes its colour for each entry,
				// and each branch that widens it sets it back to 1 afterwards.
				using (Pen pen = new Pen(bkColor))
				{
					// Entries are sorted before drawing. Hatch merging below relies on matching
					// regions being consecutive in this order.
					m_gdx.displListSort();
					// len is the dot length passed to linetypeCalc, and a dash entry exactly equal
					// to it marks a dot. len2 is slightly larger and is draw_vl's threshold for
					// drawing a stub, so a segment of length len always falls below it.
					double len = 0.21;
					double len2 = 0.22;
					Main.acad_unit_cv(ref len, lUnit.l_milli);
					Main.acad_unit_cv(ref len2, lUnit.l_milli);
					// Full drawing-to-pixel transform: zoom after view after projection.
					Matrix3d matrix3d = m_gdx.zoomMtxGet().multiply(m_gdx.viewMtxGet().multiply(m_gdx.projMtxGet()));
					// These steps build matrix3d2 for entries with flag bit 128. The unit-square
					// view matrix is reduced to a uniform scale taken from its x axis, matrix3d4
					// flips y about the view origin, and a translation lines the flipped origin up
					// with the zoomed origin. The scale of such entries therefore comes from the
					// client size rather than the zoom.
					Point3d p_pt = Point3d.kOrigin;
					Point3d p_pt2 = new Point3d(1.0, 1.0);
					Matrix3d matrix3d3 = GdxBasics.getViewMtx(p_pt, p_pt2, ClientRectangle.Height, ClientRectangle.Width);
					matrix3d3.setToScaling(matrix3d3.axis(0).x);
					Matrix3d matrix3d4 = new Matrix3d();
					matrix3d4.setCoordSystem(m_gdx.viewMtxGet().translation().asPoint(), Vector3d.kXAxis, new Vector3d(0.0, -1.0), Vector3d.kZAxis);
					Point3d point3d = new Point3d();
					Point3d point3d2 = new Point3d();
					point3d = point3d.transformBy(m_gdx.zoomMtxGet().multiply(m_gdx.viewMtxGet()));
					point3d2 = point3d2.transformBy(matrix3d4.multiply(matrix3d3));
					Matrix3d matrix3d2 = new Matrix3d();
					matrix3d2.setToTranslation(point3d.asVector().sum(point3d2.asVector().scale(-1.0)));
					matrix3d2 = matrix3d2.multiply(matrix3d4.multiply(matrix3d3.multiply(m_gdx.projMtxGet())));
					Matrix3d matrix3d5 = m_gdx.viewDirectionMtxGet();
					bool flag = false;
					VertexArray va = null;
					// Maps the bottom-left and top-right client corners into drawing space. If the
					// drawing extents stick out past either corner, flag is set and each entry is
					// checked against the screen; if everything fits, that check is skipped.
					Point3d transPt = GetPoint(new Point(0, ClientRectangle.Height));
					Point3d transPt2 = GetPoint(new Point(ClientRectangle.Width, 0));
					Point3d minPt = new Point3d();
					Point3d maxPt = new Point3d();
					m_gdx.extmaxGet(ref minPt, ref maxPt);
					if (transPt.x > minPt.x || transPt.y > minPt.y || transPt2.x < maxPt.x || transPt2.y < maxPt.y)
					{
						flag = true;
					}
					color.invert();
					Color bkInvColor = color.asColor();
					color = null;
					// Index of the last region already hatched as part of a merge; later regions
					// up to this index do not hatch again.
					int num2 = -1;
					for (int i = 0; i < m_gdx.lenGet(); i++)
					{
						uint? flag2 = m_gdx.flagGet(i);
						// Entries with bit 4 set are never drawn. The hatch merge loop also stops
						// at them.
						if (flag2.HasValue && (flag2.Value & 4u) != 0)
						{
							continue;
						}
						PRIBEREN.ViewModels.GdxFolder.Gdx.type type = m_gdx.typeGet(i);
						Matrix3d matrix3d6;
						// For bit-128 entries the reference point is the first vertex for points
						// and text, and the stored point for other types. A missing point becomes
						// the origin.
						if (flag2.HasValue && (flag2.Value & 128u) != 0)
						{
							Point3d point3d3 = new Point3d();
							if (type == PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_PT || type == PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_TXT)
							{
								VertexArray geom = new VertexArray();
								m_gdx.geomGet(ref geom, i);
								if (geom != null)
								{
									point3d3 = geom.getVertex(0).p1;
								}
								else
								{
									point3d3 = new Point3d();
								}
							}
							else
							{
								m_gdx.geomGet(ref point3d3, i);
								if (point3d3 == null)
								{
									point3d3 = new Point3d();
								}
							}
							matrix3d6 = new Matrix3d();
							matrix3d6.setToTranslation(point3d3.asVector().transformBy(matrix3d));
							matrix3d6 = matrix3d6.multiply(matrix3d2);
						}
						else
						{
							matrix3d6 = matrix3d;
						}
						switch (type)
						{
						case PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_VL:
						{
							VertexArray vertexArray2 = null;
							m_gdx.geomGet(ref vertexArray2, i);
							// The view-direction matrix is applied to the geometry first, then the
							// entry's own matrix, then the screen matrix.
							vertexArray2.transformBy(matrix3d5);
							Matrix3d matrix3d7 = m_gdx.mtxGet(i);
							Matrix3d pmtx = ((matrix3d7 == null) ? new Matrix3d(matrix3d6) : matrix3d6.multiply(matrix3d7));
							// The entry is skipped when its screen extents lie entirely left,
							// right, above or below the client area. If the extents cannot be
							// computed, it is drawn.
							if (flag)
							{
								Point3d minPt2 = new Point3d();
								Point3d maxPt2 = new Point3d();
								if (vertexArray2.getTransformedCopy(pmtx).extents(ref minPt2, ref maxPt2))
								{
									if (maxPt2.x < 0.0)
									{
										continue;
									}
									if (minPt2.x > ClientRectangle.Width || maxPt2.y < 0.0)
									{
										continue;
									}
									if (minPt2.y > ClientRectangle.Height)
									{
										continue;
									}
								}
							}
							bool flag3 = false;
							// The sum of the absolute dash lengths is one pattern period. A
							// vertical vector of that length is sent through the same transforms,
							// and if it spans less than one pixel the pattern is dropped and the
							// line is drawn solid. For example, dashes 5 and -2.5 give a period of
							// 7.5; if that maps to 0.6 pixels, the line is drawn solid.
							double[] array4 = m_gdx.linetypeCalc(i, len);
							if (array4 != null && array4.Length != 0)
							{
								double num4 = 0.0;
								for (int j = 0; j < array4.Length; j++)
								{
									if (array4[j] == len)
									{
										flag3 = true;
									}
									num4 += Math.Abs(array4[j]);
								}
								Vertex vertex = new Vertex(Point3d.kOrigin, new Point3d(0.0, num4));
								vertex.transformBy(matrix3d5);
								vertex.transformBy(pmtx);
								if (vertex.bulgLen() < 1.0)
								{
									array4 = null;
								}
							}
							if (array4 != null)
							{
								GdxBasics.bravatec_gdx_image_vl_measure(ref vertexArray2, array4);
							}
							// Dashed lines are no longer continuous, so they are drawn segment by
							// segment, and only patterns that contain dots need stub handling.
							// Solid lines are drawn as one polygon or polyline.
							vl_info info = ((!vertexArray2.isContinuous()) ? (flag3 ? vl_info.I_UNKNOWN : vl_info.I_NO_DOTS) : (vertexArray2.isClosed() ? vl_info.I_CLOSED : vl_info.I_CONTINUOUS));
							GdxBasics.bravatec_gdx_image_vl_split(ref vertexArray2);
							set_color(i, flag2, pen, ref bkColor, ref bkInvColor, fcolor: false);
							uint? val = m_gdx.l_thicknGet(i);
							// Width is changed only when a thickness other than 1 is set, and it
							// is reset to 1 afterwards because the pen is shared.
							bool flag4 = val.HasValue && val != 1;
							if (flag4)
							{
								pen.Width = val.Value;
							}
							draw_vl(dc, pen, len2, info, vertexArray2, pmtx);
							if (flag4)
							{
								pen.Width = 1f;
							}
							break;
						}
						case PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_PT:
						{
							Point3d point3d5 = null;
							m_gdx.geomGet(ref point3d5, i);
							if (point3d5 == null)
							{
								point3d5 = new Point3d();
							}
							Matrix3d matrix3d8 = m_gdx.mtxGet(i);
							if (matrix3d8 != null)
							{
								point3d5 = point3d5.transformBy(matrix3d8);
							}
							point3d5 = point3d5.transformBy(matrix3d5);
							point3d5 = point3d5.transformBy(matrix3d6);
							int num5 = (int)point3d5.x;
							int num6 = (int)point3d5.y;
							// A positive point size is in drawing units and is multiplied by the
							// length of the transformed x axis; zero or negative values are used
							// as pixels. For example, size 2 with scale 10 gives 20 pixels with a
							// half-size of 10, and size -5 gives 5 pixels.
							int num7 = (int)m_gdx.pdSizeGet(i);
							if (num7 > 0)
							{
								num7 = (int)((double)new Vector3d(Vector3d.kXAxis).transformBy(matrix3d6).abs() * m_gdx.pdSizeGet(i));
							}
							num7 = Math.Abs(num7);
							int num8 = num7 >> 1;
							set_color(i, flag2, pen, ref bkColor, ref bkInvColor, fcolor: false);
							int num9 = m_gdx.pdModeGet(i);
							// Mode bit 8 draws a filled square and nothing else. Bits 0x20 and
							// 0x40 add a circle or a square outline, which can be combined with
							// the cross shapes below.
							if ((num9 & 8) != 0)
							{
								using (SolidBrush brush = new SolidBrush(pen.Color))
								{
									dc.FillRectangle(brush, num5 - num8, num6 - num8, num7, num7);
								}
								break;
							}
							if ((num9 & 0x20) != 0)
							{
								dc.DrawEllipse(pen, num5 - num8, num6 - num8, num7, num7);
							}
							if ((num9 & 0x40) != 0)
							{
								dc.DrawRectangle(pen, num5 - num8, num6 - num8, num7, num7);
							}
							// Bits 1 and 2 together give a diagonal cross. Bit 1 alone adds no
							// mark. Bit 2 gives an upright cross, bit 4 a tick upward on the
							// screen, and no bit a three-pixel dash.
							if ((num9 & 1) != 0)
							{
								if ((num9 & 2) != 0)
								{
									dc.DrawLine(pen, num5, num6, num5 - num8, num6 - num8);
									dc.DrawLine(pen, num5, num6, num5 - num8, num6 + num8);
									dc.DrawLine(pen, num5, num6, num5 + num8, num6 - num8);
									dc.DrawLine(pen, num5, num6, num5 + num8, num6 + num8);
								}
							}
							else if ((num9 & 2) != 0)
							{
								dc.DrawLine(pen, num5, num6, num5, num6 - num8);
								dc.DrawLine(pen, num5, num6, num5, num6 + num8);
								dc.DrawLine(pen, num5, num6, num5 + num8, num6);
								dc.DrawLine(pen, num5, num6, num5 - num8, num6);
							}
							else if ((num9 & 4) != 0)
							{
								dc.DrawLine(pen, num5, num6, num5, num6 - num8);
							}
							else
							{
								dc.DrawLine(pen, num5 - 1, num6, num5 + 1, num6);
							}
							break;
						}
						case PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_REG:
						{
							Vertex2Array vertex2Array3 = null;
							m_gdx.geomGet(ref vertex2Array3, i);
							if (!flag2.HasValue)
							{
								break;
							}
							// A region is drawn only if at least one of bits 1, 2 or 16 is set;
							// these select fill, hatch and outline below.
							if ((flag2.Value & 19u) == 0)
							{
								break;
							}
							Matrix3d matrix3d11 = m_gdx.mtxGet(i);
							if (flag)
							{
								VertexArray vertexArray4 = vertex2Array3.getVertexArray(0).transformBy(matrix3d5);
								Matrix3d matrix3d12 = ((matrix3d11 == null) ? new Matrix3d(matrix3d6) : matrix3d6.multiply(matrix3d11));
								vertexArray4.transformBy(matrix3d12);
								Point3d minPt7 = new Point3d();
								Point3d maxPt7 = new Point3d();
								if (vertexArray4.extents(ref minPt7, ref maxPt7))
								{
									if (maxPt7.x < 0.0)
									{
										continue;
									}
									if (minPt7.x > ClientRectangle.Width || maxPt7.y < 0.0)
									{
										continue;
									}
									if (minPt7.y > ClientRectangle.Height)
									{
										continue;
									}
								}
							}
							// A region merged into an earlier hatch loses its hatch bit so the
							// same area is not hatched twice. Its fill and outline are still
							// drawn.
							if ((flag2.Value & 2u) != 0 && num2 >= i)
							{
								flag2 = flag2.Value & ~2u;
							}
							HatchPropGdx hatch = null;
							List<double[]> array3 = null;
							if ((flag2.Value & 2u) != 0)
							{
								hatch = m_gdx.hatchGet(i);
								if (hatch != null)
								{
									bool exist = m_patterns != null && m_patterns.ContainsKey(hatch.pattern);
									if (exist)
									{
										array3 = m_patterns[hatch.pattern];
									}
									// A cached empty result means the pattern produced nothing, so
									// the hatch is dropped. Otherwise the pattern is tested
									// against the current matrix. If the test fails, the hatch is
									// turned into a solid fill, and a pattern seen for the first
									// time is cached either way.
									if (exist && array3 != null && array3.Count == 0)
									{
										flag2 = flag2.Value & ~2u;
									}
									else
									{
										Matrix3d matrix3d10 = ((matrix3d11 == null) ? new Matrix3d(matrix3d6) : matrix3d11.multiply(matrix3d6));
										if (!GdxBasics.bravatec_gdx_pattern_test(hatch, matrix3d10, ref array3))
										{
											flag2 = (flag2.Value & ~2u) | 1u;
										}
										if (!exist)
										{
											if (m_patterns == null)
											{
												m_patterns = new Dictionary<string, List<double[]>>();
											}
											m_patterns.Add(hatch.pattern, array3);
										}
									}
								}
							}
							if ((flag2.Value & 1u) != 0 || (flag2.Value & 2u) != 0)
							{
								Matrix3d matrix3d13 = ((matrix3d11 == null) ? matrix3d6.multiply(matrix3d5) : matrix3d6.multiply(matrix3d5.multiply(matrix3d11)));
								set_color(i, flag2, pen, ref bkColor, ref bkInvColor, fcolor: true);
								// Later consecutive regions are absorbed into this hatch while
								// they are hatched, not skipped, have the same pattern, angle,
								// scale, cross flag, colour and entry matrix (null counts as
								// identity), and their union stays a single region. num2 records
								// how far the merge reached.
								if ((flag2.Value & 2u) != 0)
								{
									num2 = i;
									for (int m = i + 1; m < m_gdx.lenGet(); m++)
									{
										uint? flag5 = m_gdx.flagGet(m);
										if (flag5.HasValue && (flag5.Value & 4u) != 0)
										{
											break;
										}
										if (m_gdx.typeGet(m) != PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_REG || !flag5.HasValue)
										{
											break;
										}
										if ((flag5.Value & 2u) == 0)
										{
											break;
										}
										HatchPropGdx hatchPropGdx = m_gdx.hatchGet(m);
										if (hatchPropGdx == null || hatch.pattern != hatchPropGdx.pattern || hatch.angle != hatchPropGdx.angle || hatch.scale != hatchPropGdx.scale || hatch.cross != hatchPropGdx.cross)
										{
											break;
										}
										Color color2 = pen.Color;
										set_color(m, flag5, pen, ref bkColor, ref bkInvColor, fcolor: true);
										// On a colour mismatch the pen gets the merged colour back
										// before the loop stops.
										if (pen.Color != color2)
										{
											pen.Color = color2;
											break;
										}
										Matrix3d matrix3d14 = ((matrix3d11 == null) ? Matrix3d.kIdentity : matrix3d11);
										Matrix3d matrix3d18 = ((m_gdx.mtxGet(m) == null) ? Matrix3d.kIdentity : m_gdx.mtxGet(m));
										if (!matrix3d14.isEqualTo(matrix3d18))
										{
											break;
										}
										Vertex2Array geom6 = null;
										m_gdx.geomGet(ref geom6, m);
										Vertex3Array vertex3Array3 = new Vertex3Array();
										if (!Main.gRegionUnion(vertex2Array3, geom6, ref vertex3Array3) || vertex3Array3.len() != 1)
										{
											break;
										}
										vertex2Array3 = vertex3Array3.getVertex2Array(0);
										num2 = m;
									}
								}
								// When clipping is on and the region is a single flat loop facing
								// the screen, it is intersected with an outline built once from
								// the client width and height. The z offset is removed for the 2D
								// intersection and the result is mapped back into region
								// coordinates, so fill and hatch cover only the visible part.
								if (flag && vertex2Array3.len() == 1)
								{
									VertexArray vertexArray5 = vertex2Array3.getVertexArray(0).transformBy(matrix3d13);
									if (vertexArray5.normal().isEqualTo(Vector3d.kZAxis))
									{
										if (va == null)
										{
											int num29 = 1;
											Vector3d pv_normal = Vector3d.kNull;
											double[] pv_assoc_var = new double[2]
											{
												ClientRectangle.Width,
												ClientRectangle.Height
											};
											va = Main.gOutline(num29, pv_normal, pv_assoc_var);
										}
										Matrix3d matrix3d16 = new Matrix3d().setToTranslation(new Vector3d(0.0, 0.0, vertexArray5.getVertex(0).p1.z));
										vertexArray5.transformBy(matrix3d16.inverse());
										Vertex3Array vertex3Array4 = new Vertex3Array();
										Main.gVlOrientSet(ref vertexArray5);
										if (Main.gRegionSect(new Vertex2Array(vertexArray5), new Vertex2Array(va), ref vertex3Array4) && vertex3Array4.len() == 1)
										{
											vertex2Array3 = vertex3Array4.getVertex2Array(0).transformBy(matrix3d13.inverse().multiply(matrix3d16));
										}
									}
								}
								GdxBasics.bravatec_gdx_image_reg_split(ref vertex2Array3);
								// A solid fill takes precedence over hatching when both bits are
								// set.
								if ((flag2.Value & 1u) != 0)
								{
									draw_fill(dc, pen, vertex2Array3.getTransformedCopy(matrix3d13));
								}
								else if ((flag2.Value & 2u) != 0 && array3 != null && array3.Count > 0)
								{
									VertexArray vertexArray6 = GdxBasics.bravatec_gdx_image_reg_hatch2(vertex2Array3, hatch, array3);
									if (vertexArray6 != null && vertexArray6.len() > 0)
									{
										// A zero anywhere from index 5 onward in a pattern row
										// switches the hatch lines to I_UNKNOWN, so very short
										// segments are drawn as stubs.
										bool info = false;
										for (int n = 0; n < array3.Count && !info; n++)
										{
											for (int num31 = 0; num31 < array3[n].Length - 5; num31++)
											{
												if (array3[n][num31 + 5] == 0.0)
												{
													info = true;
													break;
												}
											}
										}
										vertex2Array3 = null;
										array3 = null;
										hatch = null;
										draw_vl(dc, pen, len2, info ? vl_info.I_UNKNOWN : vl_info.I_NO_DOTS, vertexArray6, matrix3d13);
									}
								}
							}
							if ((flag2.Value & 16u) == 0)
							{
								break;
							}
							// The outline is read again from m_gdx because the merge, clipping and
							// split steps may have replaced the geometry used above.
							m_gdx.geomGet(ref vertex2Array3, i);
							vertex2Array3.transformBy(matrix3d5);
							Matrix3d matrix3d15 = ((matrix3d11 == null) ? new Matrix3d(matrix3d6) : matrix3d6.multiply(matrix3d11));
							set_color(i, flag2, pen, ref bkColor, ref bkInvColor, fcolor: false);
							bool flag3 = false;
							double[] array4 = m_gdx.linetypeCalc(i, len);
							if (array4 != null && array4.Length != 0)
							{
								double num4 = 0.0;
								for (int j = 0; j < array4.Length; j++)
								{
									if (array4[j] == len)
									{
										flag3 = true;
									}
									num4 += Math.Abs(array4[j]);
								}
								Vertex vertex2 = new Vertex(Point3d.kOrigin, new Point3d(0.0, num4));
								vertex2.transformBy(matrix3d5);
								vertex2.transformBy(matrix3d15);
								if (vertex2.bulgLen() < 1.0)
								{
									array4 = null;
								}
							}
							uint? val = m_gdx.l_thicknGet(i);
							bool flag4 = val.HasValue && val != 1;
							if (flag4)
							{
								pen.Width = val.Value;
							}
							// Without a linetype, each loop is drawn as one closed polygon; with
							// one, it is drawn dash by dash.
							vl_info info2 = ((array4 == null) ? vl_info.I_CLOSED : (flag3 ? vl_info.I_UNKNOWN : vl_info.I_NO_DOTS));
							for (int k = 0; k < vertex2Array3.len(); k++)
							{
								VertexArray geom4 = vertex2Array3.getVertexArray(k);
								if (array4 != null)
								{
									GdxBasics.bravatec_gdx_image_vl_measure(ref geom4, array4);
								}
								GdxBasics.bravatec_gdx_image_vl_split(ref geom4);
								draw_vl(dc, pen, len2, info2, geom4, matrix3d15);
							}
							if (flag4)
							{
								pen.Width = 1f;
							}
							break;
						}
						case PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_TXT:
						{
							Vertex3Array vertex3Array = null;
							m_gdx.geomGet(ref vertex3Array, i);
							Matrix3d matrix3d9 = m_gdx.mtxGet(i);
							Matrix3d matrix3d7 = ((matrix3d9 == null) ? matrix3d6.multiply(matrix3d5) : matrix3d6.multiply(matrix3d5.multiply(matrix3d9)));
							vertex3Array.transformBy(matrix3d7);
							set_color(i, flag2, pen, ref bkColor, ref bkInvColor, fcolor: false);
							// Closed glyph loops are filled first, and then all loops are outlined
							// on top. The outlines get a null matrix because the text was already
							// transformed.
							for (int j = 0; j < vertex3Array.len(); j++)
							{
								Vertex2Array vertex2Array5 = vertex3Array.getVertex2Array(j);
								if (vertex2Array5.getVertexArray(0).isClosed())
								{
									draw_fill(dc, pen, vertex2Array5);
								}
							}
							for (int j = 0; j < vertex3Array.len(); j++)
							{
								Vertex2Array vertex2Array6 = vertex3Array.getVertex2Array(j);
								for (int num31 = 0; num31 < vertex2Array6.len(); num31++)
								{
									draw_vl(dc, pen, len2, vl_info.I_CLOSED, vertex2Array6.getVertexArray(num31), null);
								}
							}
							break;
						}
						case PRIBEREN.ViewModels.GdxFolder.Gdx.type.T_PIC:
						{
							VertexArray geom3 = new VertexArray();
							m_gdx.geomGet(ref geom3, i);
							Point3d point3d13 = new Point3d();
							Point3d point3d19 = new Point3d();
							// Bit 32, or missing geometry, stretches the picture over the whole
							// client area. Otherwise the first and last vertices give its corners,
							// and an empty vertex list draws nothing.
							if ((flag2.HasValue && (flag2.Value & 32u) != 0) || geom3 == null)
							{
								point3d19.@set(ClientRectangle.Width, ClientRectangle.Height);
							}
							else
							{
								if (geom3.len() == 0)
								{
									break;
								}
								point3d13 = geom3.getVertex(0).p1;
								point3d19 = geom3.getVertex(-1).p2;
							}
							Rectangle rectangle = new Rectangle((int)point3d13.x, (int)point3d13.y, (int)(point3d19.x - point3d13.x), (int)(point3d19.y - point3d13.y));
							string text = m_gdx.txtGet(i);
							int num17 = m_gdx.pdModeGet(i);
							if (text != null && text.Length > 0)
							{
								string path = "";
								Icon icon = null;
								Bitmap bitmap = null;
								// The name is looked up first in the project resources, then as a
								// file ending in .ico or .bmp (in any case), and last as an icon
								// resource of the WinForms assembly. A failed last lookup is
								// ignored.
								object @object = new ResourceManager("Views.Properties.Resources", typeof(Resources).Assembly).GetObject(text);
								if (@object != null)
								{
									bitmap = (Bitmap)@object;
								}
								else if (Main.bravatec_file_find(text, ref path))
								{
									if (path.Length > 4)
									{
										path = path.ToLower();
										if (path.EndsWith(".ico"))
										{
											icon = new Icon(path);
										}
										else if (path.EndsWith(".bmp"))
										{
											bitmap = new Bitmap(path);
										}
									}
								}
								else
								{
									try
									{
										icon = new Icon(typeof(System.Windows.Forms.Control), text);
									}
									catch (Exception)
									{
									}
								}
								if (bitmap != null)
								{
									icon = Icon.FromHandle(bitmap.GetHicon());
								}
								if (icon != null)
								{
									dc.DrawIcon(icon, rectangle);
									// The icon made from the bitmap does not own its handle, so
									// the handle is destroyed here.
									if (bitmap != null)
									{
										DestroyIcon(icon.Handle);
										bitmap.Dispose();
									}
									icon.Dispose();
								}
							}
							else
							{
								// Without a name, the pdMode value picks one of the stock system
								// icons. Other values draw nothing.
								switch (num17)
								{
								case 32512:
									dc.DrawIcon(SystemIcons.Application, rectangle);
									break;
								case 32513:
									dc.DrawIcon(SystemIcons.Error, rectangle);
									break;
								case 32514:
									dc.DrawIcon(SystemIcons.Question, rectangle);
									break;
								case 32515:
									dc.DrawIcon(SystemIcons.Exclamation, rectangle);
									break;
								case 32516:
									dc.DrawIcon(SystemIcons.Asterisk, rectangle);
									break;
								case 32517:
									dc.DrawIcon(SystemIcons.WinLogo, rectangle);
									break;
								case 32518:
									dc.DrawIcon(SystemIcons.Shield, rectangle);
									break;
								}
							}
							break;
						}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sets the pen colour for entry k. A parameter colour uses the entry's own colour, or its
		/// fill colour when fcolor is set, and a colour index of -1 switches to inverse mode. Other
		/// indices come from the Gdx colour table. In inverse mode, or when the result equals the
		/// background, the inverted background is used instead, so a white entry on a white
		/// background stays visible.
		/// </summary>
		private void set_color(int k, uint? flag, Pen pen, ref Color bkColor, ref Color bkColorInv, bool fcolor)
		{
			PRIBEREN.ViewModels.GdxFolder.Gdx.color color = GdxBasics.color_index(flag);
			if (color == PRIBEREN.ViewModels.GdxFolder.Gdx.color.COLOR_PARM)
			{
				DalreLor.Color color2 = ((!fcolor) ? m_gdx.colorRef(k) : m_gdx.fcolorRef(k));
				if (color2 == null)
				{
					color2 = new DalreLor.Color();
				}
				if (color2.colorIndex() == -1)
				{
					color = PRIBEREN.ViewModels.GdxFolder.Gdx.color.CMODE_INVERSE;
				}
				else
				{
					pen.Color = color2.asColor();
				}
			}
			else if (color != PRIBEREN.ViewModels.GdxFolder.Gdx.color.CMODE_INVERSE)
			{
				DalreLor.Color color3 = new DalreLor.Color();
				m_gdx.colorTabRef(ref color3, color);
				pen.Color = color3.asColor();
			}
			if (color == PRIBEREN.ViewModels.GdxFolder.Gdx.color.CMODE_INVERSE || bkColor == pen.Color)
			{
				pen.Color = bkColorInv;
			}
		}

		/// <summary>
		/// reg_fill turns the region into line segments. Each segment is drawn with its end points
		/// truncated to whole pixels.
		/// </summary>
		private static void draw_fill(Graphics dc, Pen pen, Vertex2Array regl)
		{
			regl = GdxBasics.bravatec_gdx_image_reg_fill(regl);
			for (int i = 0; i < regl.len(); i++)
			{
				VertexArray vertexArray = regl.getVertexArray(i);
				for (int j = 0; j < vertexArray.len(); j++)
				{
					Vertex vertex = vertexArray.getVertex(j);
					dc.DrawLine(pen, (int)vertex.p1.x, (int)vertex.p1.y, (int)vertex.p2.x, (int)vertex.p2.y);
				}
			}
		}

		/// <summary>
		/// Transforms vl in place when mtx is given, so the caller's array is changed.
		/// </summary>
		private static void draw_vl(Graphics dc, Pen pen, double pt_len, vl_info info, VertexArray vl, Matrix3d mtx)
		{
			if (info == vl_info.I_CLOSED || info == vl_info.I_CONTINUOUS)
			{
				if (mtx != null)
				{
					vl.transformBy(mtx);
				}
				Point3dArray point3dArray = vl.pts();
				if (point3dArray.len() == 0)
				{
					return;
				}
				Point[] array = new Point[point3dArray.len()];
				for (int i = 0; i < point3dArray.len(); i++)
				{
					Point3d pt = point3dArray.getPt(i);
					array[i].X = (int)pt.x;
					array[i].Y = (int)pt.y;
				}
				if (info == vl_info.I_CLOSED)
				{
					dc.DrawPolygon(pen, array);
				}
				else
				{
					dc.DrawLines(pen, array);
				}
				return;
			}
			Vertex vertex;
			bool flag = info == vl_info.I_UNKNOWN;
			for (int j = 0; j < vl.len(); j++)
			{
				vertex = vl.getVertex(j);
				// The dot test measures the segment before it is transformed, in the same units as
				// the dot length. A short segment becomes a two-pixel stub along its main screen
				// direction, horizontal or vertical.
				if (flag && vertex.p1.distanceTo(vertex.p2) < pt_len)
				{
					if (mtx != null)
					{
						vertex.transformBy(mtx);
					}
					if (Math.Abs(vertex.p2.x - vertex.p1.x) > Math.Abs(vertex.p2.y - vertex.p1.y))
					{
						dc.DrawLine(pen, (int)vertex.p1.x, (int)vertex.p1.y, (int)vertex.p1.x + 1, (int)vertex.p1.y);
					}
					else
					{
						dc.DrawLine(pen, (int)vertex.p1.x, (int)vertex.p1.y, (int)vertex.p1.x, (int)vertex.p1.y + 1);
					}
				}
				else
				{
					if (mtx != null)
					{
						vertex.transformBy(mtx);
					}
					dc.DrawLine(pen, (int)vertex.p1.x, (int)vertex.p1.y, (int)vertex.p2.x, (int)vertex.p2.y);
				}
			}
		}

		/// <summary>
		/// Builds the two-item menu, whose captions come from the text database with built-in
		/// fallbacks: one item refits the drawing and the other sends it to refreshWmf.
		/// </summary>
		public void CreateContextMenu()
		{
			contextMenuStrip1 = new ContextMenuStrip();
			ToolStripMenuItem1 = new ToolStripMenuItem();
			ToolStripMenuItem1.Size = new Size(136, 22);
			ToolStripMenuItem1.Text = PRIBEREN.ViewModels.Core.Text.DB["PLT_BravatecDplistImage_001", "Zoom alles"];
			ToolStripMenuItem1.Click += ToolStripMenuItem1_ZoomExt;
			ToolStripMenuItem2 = new ToolStripMenuItem();
			ToolStripMenuItem2.Size = new Size(136, 22);
			ToolStripMenuItem2.Text = PRIBEREN.ViewModels.Core.Text.DB["PLT_BravatecDplistImage_002", "Zwischenablage"];
			ToolStripMenuItem2.Click += ToolStripMenuItem2_Clipb;
			contextMenuStrip1.Items.AddRange(new ToolStripItem[2] { ToolStripMenuItem1, ToolStripMenuItem2 });
			contextMenuStrip1.Size = new Size(137, 98);
			ContextMenuStrip = contextMenuStrip1;
		}

		private void ToolStripMenuItem1_ZoomExt(object sender, EventArgs e)
		{
			zoomExtents();
		}

		/// <summary>
		/// Copies the view extents, the zoom matrix and the display list into a new GdxInterface,
		/// then passes it to Main.refreshWmf with the client size. If nothing is loaded, the
		/// interface is passed empty.
		/// </summary>
		private void ToolStripMenuItem2_Clipb(object sender, EventArgs e)
		{
			GdxInterface gdxInterface = new GdxInterface();
			if (m_gdx != null && m_gdx.lenGet() > 0)
			{
				Point3d minPt = new Point3d();
				Point3d maxPt = new Point3d();
				m_gdx.extMaxViewGet(ref minPt, ref maxPt);
				gdxInterface.setData(minPt, maxPt, m_gdx.zoomMtxGet());
				gdxInterface.setDisplayList(m_gdx.getDisplayList());
			}
			Main.refreshWmf(gdxInterface, null, ClientRectangle.Height, ClientRectangle.Width);
		}

		/// <summary>
		/// Hides the inherited Enabled property and ties it to visibility. Disabling puts an empty
		/// group box with the same bounds, anchors and minimum size into the parent and hides this
		/// control; enabling only shows the control again.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return Visible;
			}
			set
			{
				if (!value)
				{
					GroupBox groupBox = new GroupBox();
					groupBox.Location = new Point(Location.X, Location.Y);
					groupBox.Size = new Size(Size.Width, Size.Height);
					groupBox.Text = "";
					groupBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
					groupBox.MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height);
					Control parent = Parent;
					if (parent != null)
					{
						parent.Controls.Add(groupBox);
					}
					base.Visible = false;
				}
				else
				{
					base.Visible = true;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires all mouse, focus, paint and resize handlers. Left and middle presses call Focus,
		/// which triggers the cross cursor.
		/// </summary>
		private void InitializeComponent()
		{
			((ISupportInitialize)this).BeginInit();
			SuspendLayout();
			BackColor = SystemColors.Control;
			base.Cursor = Cursors.Default;
			base.MouseWheel += DisplayImage_MouseWheel;
			base.MouseMove += DisplayImage_MouseMove;
			base.GotFocus += DisplayImage_GotFocus;
			base.MouseDown += DisplayImage_MouseDown;
			base.MouseUp += DisplayImage_MouseUp;
			base.Paint += DisplayImage_Paint;
			base.LostFocus += DisplayImage_LostFocus;
			SizeChanged += DisplayImage_SizeChanged;
			((ISupportInitialize)this).EndInit();
			ResumeLayout(performLayout: false);
		}
	}
}
