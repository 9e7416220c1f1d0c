using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace DalreLor
{
	//---------------------------------------------------------------------------

	public partial class DisplayItemInterface : IDisposable
	{
		public int type;                        //-- typ objektu, který je zobrazován (CC_DISPLAY_ from Bravatec_CC_Common)
		public int[] stack;                     //-- sada vnořování (zatím nevyužito)
		public uint flag;                       //-- jednotlivé bitové znaky atributů (BRAVATEC_DISPLAY_ from Bravatec_Display_Item)
		public double[] line_type;              //-- typ čáry, pokud je použit
		public double lt_scale;                 //-- měřítko čáry, pokud je použito
		public int pdMode;                      //-- pro použití stylu PointDisplayMode (CC_POINT_DISPLAY_ from Bravatec_CC_Common) pokud obsahuje BRAVATEC_DISPLAY_POINT
		public double pdSize;                   //-- pro použití stylu PointDisplayMode (CC_POINT_DISPLAY_ from Bravatec_CC_Common) pokud obsahuje BRAVATEC_DISPLAY_POINT
		public Matrix3d mtx;                    //-- transformační matice, pokud je zde uvedena odpovídá BRAVATEC_DISPLAY_MATRIX
		public uint l_thickn;                   //-- šířka čáry v bodech, pokud je nastavena (BRAVATEC_DISPLAY_TYPE_X) odpovídá BRAVATEC_DISPLAY_TYPE_THICKNESS
		public double hpAng;                    //-- úhel šrafy
		public bool hpDouble;                   //-- dvojitá šrafa
		public double hpSpace;                  //-- krok šrafy (šablony šrafy obsahující více definic velice často používají tento krok pro více definic)
		public string hpMode;                   //-- strojový název šablony (vnitřní název šablony šrafy)
		public string txt;                      //-- zobrazovaný textový řetězec
		public string txtAlign;                 //-- styl zarovnání textu
		public Point3d geomPt;                  //-- vlastní geomerická informace u huly se jedná o liniový model (BRAVATEC_DISPLAY_POINT)
		public VertexArray geomVl;              //-- vlastní geomerická informace mohou být pouze křivky(CC_DISPLAY_CC_VERTEX_INFO)
		public Vertex2Array geomReg;            //-- vlastní geomerická informace může být pouze oblast (CC_DISPLAY_CC_REGION_INFO)
		public Vertex3Array geomTxt;            //-- vlastní geomerická informace text (CC_DISPLAY_STRING)
		public Color color;                     //-- pokud uvedena odpovídá siplay_CC_COLOR_PARAM
		public Color fcolor;                    //-- pokud uvedena odpovídá siplay_CC_COLOR_PARAM

		unsafe public CBravatecDisplayItem *pItem;

		//----------

		unsafe public DisplayItemInterface()
		{
			// The display item needs a 616-byte native block; if allocation fails, pItem is null.
			pItem = (CBravatecDisplayItem*)Module1.NewNative(616);
			pItem = (pItem != null) ? Module1.ConstructDisplayItem(pItem) : null;
		}

		~DisplayItemInterface() {
			Dispose(false);
		}

		private void destroy() {
			this.uniqueDestructor();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				this.destroy();
			}
			else {
				this.uniqueDestructor();
			}
		}

		//-- vypouští objekt
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Deep-copies every field from orig into this and returns this; assigning an object to
		/// itself returns at once.
		/// </summary>
		unsafe public DisplayItemInterface op_Assign( ref DisplayItemInterface orig ) {
			DisplayItemInterface  This = this;
			if (This == orig) return This;
			{
				double[] tmp4;
				int[] tmp5;
				
				This.type = orig.type;
				// A null array or geometry of orig, as on a fresh item, stays null in the copy.
				tmp5 = orig.stack == null ? null : new int[orig.stack.Length];
				This.stack = tmp5;
				orig.stack?.CopyTo(tmp5, 0);
				This.flag = orig.flag;
				tmp4 = orig.line_type == null ? null : new double[orig.line_type.Length];
				This.line_type = tmp4;
				orig.line_type?.CopyTo(tmp4, 0);
				This.lt_scale = orig.lt_scale;
				This.pdMode = orig.pdMode;
				This.pdSize = orig.pdSize;
				This.mtx = new Matrix3d(orig.mtx);
				This.l_thickn = orig.l_thickn;
				This.hpAng = orig.hpAng;
				This.hpDouble = orig.hpDouble;
				This.hpSpace = orig.hpSpace;
				// Strings are immutable, so sharing the references is enough here.
				This.hpMode = orig.hpMode;
				This.txt = orig.txt;
				This.txtAlign = orig.txtAlign;
				This.geomPt = orig.geomPt == null ? null : new Point3d(orig.geomPt);
				// Each geometry holder is rebuilt through its copy constructor, so this and orig
				// share no geometry.
				This.geomVl = orig.geomVl == null ? null : new VertexArray(orig.geomVl);
				This.geomReg = orig.geomReg == null ? null : new Vertex2Array(orig.geomReg);
				This.geomTxt = orig.geomTxt == null ? null : new Vertex3Array(orig.geomTxt);
				This.color = new Color(orig.color);
				This.fcolor = new Color(orig.fcolor);
				// The native item already held is released before a new one is allocated.
				This.uniqueDestructor();
				This.pItem = (CBravatecDisplayItem*)Module1.NewNative(616);
				This.pItem = (This.pItem != null) ? Module1.ConstructDisplayItem(This.pItem,orig.pItem) : null;
				return This;
			}
		}

		/// <summary>
		/// setData runs before the pointer is returned, so the native item is refreshed from the
		/// managed fields first.
		/// </summary>
		unsafe public CBravatecDisplayItem* data() { setData(); return pItem; }
	}

	//---------------------------------------------------------------------------

	// *** Standardní Gdx - povinné
	public partial class GdxInterface : IDisposable
	{
		public unsafe CBravatecGDX* NativeGdx;
		unsafe public GdxInterface(CBravatecGDX *Gdx) {
			// The native GDX takes 776 bytes; this overload builds it from the given Gdx.
			NativeGdx = (CBravatecGDX*)Module1.NewNative(776);
			NativeGdx = (NativeGdx != null) ? Module1.ConstructGdx(NativeGdx,Gdx) : null;
		}
		unsafe public GdxInterface() {
			NativeGdx = (CBravatecGDX*)Module1.NewNative(776);
			NativeGdx = (NativeGdx != null) ? Module1.ConstructGdx(NativeGdx) : null;
		}

		~GdxInterface() {
			Dispose(false);
		}

		private void destroy() {
			this.uniqueDestructor();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				this.destroy();
			}
			else {
				this.uniqueDestructor();
			}
		}

		unsafe public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The native pointer is returned as a long so callers can hold it without unsafe code.
		/// </summary>
		unsafe public long internalPtr() { return (long)NativeGdx; }

		unsafe public List<Color> getColorTab() {
			int i;
			int tmp;
			
			// The list's initial capacity is set to the native colour count.
			List<Color> r = new List<Color>(Module1.GdxColorCount(NativeGdx));
			for(i = 0; i < Module1.GdxColorCount(NativeGdx); i = i + 1) {
				// Colour modes are numbered from 1, so loop index 0 asks for mode 1; with 3
				// colours, modes 1 to 3 are read.
				tmp = i + 1;
				r.Add(new Color(Module1.GdxGetColor(NativeGdx,(BRAVATEC.GdxColorMode)tmp)));
			}
			return r;
		}
	}

	//-- hodnoty z GDX
	public class Statics
	{
		/// <summary>
		/// Centroid has no initial value and stays null until it is set.
		/// </summary>
		public Point3d Centroid;
		public double Area = 0.0;
		public double InertiaX = 0.0;
		public double InertiaY = 0.0;
		public double InertiaXY = 0.0;
		public double imax = 0.0;
		public double imin = 0.0;
		public double rot = 0.0;
		public double EccentricityAngle = 0.0;
	}

}
