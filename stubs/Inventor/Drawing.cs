// Stand-in for the Autodesk Inventor API: drawing sheets, views, breaks, custom tables and notes as plain records.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class Sheets : ItemList<Sheet>
    {
        readonly DrawingDocument _Document;
        internal Sheets(DrawingDocument document) => _Document = document;

        protected override string NameOf(Sheet item) => item.Name;

        /// <summary>A new sheet, of the same size as the given one (A4 landscape in cm when none is given).</summary>
        public Sheet _Add(object Sheet = null)
        {
            var like = Sheet as Sheet;
            var sheet = new Sheet(_Document, this) { Name = "Sheet:" + (Items.Count + 1), Width = like?.Width ?? 29.7, Height = like?.Height ?? 21.0 };
            sheet.TitleBlock.Location = like?.TitleBlock.Location ?? TitleBlockLocationEnum.kBottomRightPosition;
            Items.Add(sheet);
            return sheet;
        }
    }

    public class Sheet : InvObject
    {
        readonly Sheets _Sheets;

        internal Sheet(DrawingDocument document, Sheets sheets) : base(document)
        {
            _Sheets = sheets;
            DrawingViews = new DrawingViews(this);
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public DrawingViews DrawingViews { get; }
        public CustomTables CustomTables { get; } = new CustomTables();
        public DrawingNotes DrawingNotes { get; } = new DrawingNotes();
        public TitleBlock TitleBlock { get; } = new TitleBlock();
        /// <summary>
        /// The border is always inset by one unit from the sheet edges, not taken from Inventor's
        /// border geometry.
        /// </summary>
        public Border Border => new Border { RangeBox = new Box2d(new Point2d(1, 1), new Point2d(Width - 1, Height - 1)) };

        public void Delete(bool RetainDependentObjects = false) => _Sheets.Items.Remove(this);
    }

    public class Border { public Box2d RangeBox { get; internal set; } }

    /// <summary>The title block in a corner of the sheet; its box follows the corner.</summary>
    public class TitleBlock
    {
        public TitleBlockLocationEnum Location { get; set; }

        /// <summary>
        /// The box is always (0,0) to (18,4), whatever the Location and sheet size, whereas
        /// Inventor gives the title block's placed extent.
        /// </summary>
        public Box2d RangeBox => new Box2d(new Point2d(0, 0), new Point2d(18, 4));
    }

    public class DrawingView
    {
        readonly Dictionary<object, bool> _Visibility = new Dictionary<object, bool>();

        internal DrawingView(Sheet parent, _Document document, Point2d position, double scale, DrawingViewStyleEnum style, Camera camera)
        {
            Parent = parent;
            ReferencedDocumentDescriptor = new DocumentDescriptor(document);
            Position = position.Copy();
            Scale = scale;
            ViewStyle = style;
            Camera = camera ?? new Camera();
            BreakOperations = new BreakOperations(this);
        }

        public Sheet Parent { get; }
        public DocumentDescriptor ReferencedDocumentDescriptor { get; }
        public Point2d Position { get; set; }
        public Point2d Center => Position.Copy();
        public double Scale { get; set; }
        public bool ScaleFromBase { get; set; }
        public bool InheritBreak { get; set; }
        public DrawingViewStyleEnum ViewStyle { get; set; }
        public Camera Camera { get; }
        public BreakOperations BreakOperations { get; }
        /// <summary>The stand-in has no model extents: a view's size is taken as its scale times ten.</summary>
        public double Width => Scale * 10;

        public bool GetVisibility(object Object) => !_Visibility.TryGetValue(Object, out var v) || v;
        public void SetVisibility(object Object, bool Visible) => _Visibility[Object] = Visible;

        public void Delete() => Parent.DrawingViews.Items.Remove(this);
    }

    public class DrawingViews : ItemList<DrawingView>
    {
        readonly Sheet _Sheet;
        internal DrawingViews(Sheet sheet) => _Sheet = sheet;

        public DrawingView AddBaseView(_Document Model, Point2d Position, double Scale, ViewOrientationTypeEnum ViewOrientation,
            DrawingViewStyleEnum ViewStyle, string ModelViewName = "", object ArbitraryCamera = null, object AdditionalOptions = null)
        {
            // ViewOrientation, ModelViewName and AdditionalOptions are ignored; the camera is
            // ArbitraryCamera or a default one, so the view is not oriented as Inventor would
            // orient it.
            var view = new DrawingView(_Sheet, Model, Position, Scale, ViewStyle, ArbitraryCamera as Camera);
            Items.Add(view);
            return view;
        }

        public DrawingView AddProjectedView(DrawingView ParentView, Point2d Position, DrawingViewStyleEnum ViewStyle, object Scale = null)
        {
            // The new view gets a default camera, not one projected from the parent according to
            // Position as in Inventor.
            var view = new DrawingView(_Sheet, (_Document)ParentView.ReferencedDocumentDescriptor.ReferencedDocument, Position,
                Scale == null ? ParentView.Scale : Convert.ToDouble(Scale), ViewStyle, null) { ScaleFromBase = Scale == null, InheritBreak = true };
            Items.Add(view);
            return view;
        }
    }

    public class BreakOperation
    {
    }

    public class BreakOperations : ItemList<BreakOperation>
    {
        internal BreakOperations(DrawingView view) { }

        public BreakOperation Add(BreakOrientationEnum Orientation, Point2d StartPoint, Point2d EndPoint, BreakStyleEnum BreakStyle = BreakStyleEnum.kStructuralBreakStyle,
            double DisplayLevel = 5, object Gap = null, object SymbolCount = null, object AdditionalOptions = null)
        {
            // Every argument is ignored; the break is an empty record and the view is left
            // unchanged.
            var b = new BreakOperation();
            Items.Add(b);
            return b;
        }
    }

    #region Tables and notes

    public class TextStyle { public double FontSize { get; set; } = 0.35; }

    public class Cell { public string Value { get; set; } = ""; }

    public class Row : ItemList<Cell>
    {
        internal Row(IEnumerable<Cell> cells) : base(cells) { }
    }

    public class Rows : ItemList<Row>
    {
        internal void Add(Row row) => Items.Add(row);
    }

    public class Column
    {
        public double Width { get; set; } = 2;
    }

    public class Columns : ItemList<Column>
    {
        internal void Add(Column column) => Items.Add(column);
    }

    /// <summary>A table of text: titled columns and rows of cells; its box is the sum of the column widths by the row heights.</summary>
    public class CustomTable
    {
        public Point2d Position { get; set; }
        public bool ShowTitle { get; set; } = true;
        public TextStyle DataTextStyle { get; set; } = new TextStyle();
        public Columns Columns { get; } = new Columns();
        public Rows Rows { get; } = new Rows();

        public Box2d RangeBox
        {
            get
            {
                double w = Columns.Sum(c => c.Width), h = (Rows.Count + 1 + (ShowTitle ? 1 : 0)) * DataTextStyle.FontSize * 2;
                return new Box2d(new Point2d(Position.X, Position.Y - h), new Point2d(Position.X + w, Position.Y));
            }
        }
    }

    public class CustomTables : ItemList<CustomTable>
    {
        public CustomTable Add(string Title, Point2d PlacementPoint, int NumberOfColumns, int NumberOfRows, object ColumnTitles = null, object Contents = null,
            object ColumnWidths = null, object RowHeights = null, object MoreInfo = null)
        {
            // Title, ColumnTitles, ColumnWidths and RowHeights are ignored, and every column is 2
            // wide. Contents fill the cells row by row, so with 2 columns, item 3 lands in row 1,
            // column 1 (counting from zero).
            var table = new CustomTable { Position = PlacementPoint.Copy() };
            var contents = (Contents as System.Collections.IEnumerable)?.Cast<object>().Select(o => o?.ToString()).ToList() ?? new List<string>();
            for (int c = 0; c < NumberOfColumns; c++)
                table.Columns.Add(new Column());
            for (int r = 0; r < NumberOfRows; r++)
                table.Rows.Add(new Row(Enumerable.Range(0, NumberOfColumns).Select(c => new Cell { Value = r * NumberOfColumns + c < contents.Count ? contents[r * NumberOfColumns + c] : "" })));
            Items.Add(table);
            return table;
        }
    }

    public class GeneralNote
    {
        internal GeneralNotes Owner;
        /// <summary>The stand-in measures a text as its length times the font size by six tenths.</summary>
        public double FittedTextWidth { get; internal set; }
        public void Delete() => Owner.Items.Remove(this);
    }

    public class GeneralNotes : ItemList<GeneralNote>
    {
        public GeneralNote AddFitted(Point2d PlacementPoint, string FormattedText, object TextStyle = null)
        {
            double size = (TextStyle as TextStyle)?.FontSize ?? 0.35;
            var note = new GeneralNote { Owner = this, FittedTextWidth = (FormattedText ?? "").Length * size * 0.6 };
            Items.Add(note);
            return note;
        }
    }

    public class DrawingNotes { public GeneralNotes GeneralNotes { get; } = new GeneralNotes(); }

    #endregion
}
