using DalreLor;

namespace PRIBEREN.ViewModels.GdxFolder
{
    /// <summary>
    /// One entry of a Gdx display list: the item type, its drawing attributes and its geometry.
    /// Attributes that were never set stay null, so the list can tell them from explicit values;
    /// colours are stored as copies, geometry as given.
    /// </summary>
    public class DisplayItem
    {
        public Gdx.type type;
        public uint? flag;
        public double? lt_scale;
        public int? pdMode;
        public double? pdSize;
        public uint? l_thickn;
        public string txt;
        public string txtAlign;

        private int[] _Stack;
        private double[] _LineType;
        private Matrix3d _Mtx;
        private HatchPropGdx _Hatch;
        private Point3d _GeomPt;
        private VertexArray _GeomVl;
        private Vertex2Array _GeomReg;
        private Vertex3Array _GeomTxt;
        private Color _Color;
        private Color _FColor;

        public DisplayItem(Gdx.type itemType)
        {
            type = itemType;
        }

        /// <summary>
        /// Takes over an item of the native display list; the defaults the native list uses for
        /// unset values (flag 0, lt_scale 1, pdMode -1, pdSize 0, thickness 0, empty hatch)
        /// become unset again.
        /// </summary>
        public DisplayItem(DisplayItemInterface item)
        {
            type = (Gdx.type)item.type;
            _Stack = item.stack;
            flag = item.flag != 0 ? item.flag : null;
            _LineType = item.line_type;
            lt_scale = item.lt_scale != 1 ? item.lt_scale : null;
            pdMode = item.pdMode != -1 ? item.pdMode : null;
            pdSize = item.pdSize != 0 ? item.pdSize : null;
            _Mtx = item.mtx;
            l_thickn = item.l_thickn != 0 ? item.l_thickn : null;
            if (!string.IsNullOrEmpty(item.hpMode))
                _Hatch = new HatchPropGdx(item.hpMode, item.hpAng, item.hpSpace, item.hpDouble);
            txt = item.txt;
            txtAlign = item.txtAlign;
            _GeomPt = item.geomPt;
            _GeomVl = item.geomVl;
            _GeomReg = item.geomReg;
            _GeomTxt = item.geomTxt;
            _Color = item.color == null ? null : new Color(item.color);
            _FColor = item.fcolor == null ? null : new Color(item.fcolor);
        }

        public int[] stackGet() => _Stack;

        public void stackSet(int[] stack) => _Stack = stack;

        public double[] ltypeGet() => _LineType;

        public void ltypeSet(double[] lineType) => _LineType = lineType;

        public Matrix3d mtxGet() => _Mtx;

        public void mtxSet(Matrix3d mtx) => _Mtx = mtx;

        public HatchPropGdx hatchGet() => _Hatch;

        public void hatchSet(HatchPropGdx hatch) => _Hatch = hatch == null ? null : new HatchPropGdx(hatch);

        public Point3d geomPtGet() => _GeomPt;

        public void geomPtSet(Point3d pt) => _GeomPt = pt;

        public VertexArray geomVlGet() => _GeomVl;

        public void geomVlSet(VertexArray vl) => _GeomVl = vl;

        public Vertex2Array geomRegGet() => _GeomReg;

        public void geomRegSet(Vertex2Array reg) => _GeomReg = reg;

        public Vertex3Array geomTxtGet() => _GeomTxt;

        public void geomTxtSet(Vertex3Array txtGeometry) => _GeomTxt = txtGeometry;

        /// <summary>The stored colour itself, not a copy; null when none was set.</summary>
        public Color colorRef() => _Color;

        public void colorSet(Color color) => _Color = color == null ? null : new Color(color);

        public Color fcolorRef() => _FColor;

        public void fcolorSet(Color color) => _FColor = color == null ? null : new Color(color);
    }
}
