// Stand-in for the Autodesk Inventor API: documents (part, assembly, drawing, presentation), their files, units, views and styles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Inventor
{
    /// <summary>The open documents of the host; Open finds a document by its file name among those the host holds.</summary>
    public class Documents : ItemList<_Document>
    {
        readonly global::Inventor.Application _App;
        int _Counter;

        internal Documents(global::Inventor.Application app) => _App = app;

        public DocumentsEnumerator VisibleDocuments => new DocumentsEnumerator(Items.Where(d => d.Visible));

        public _Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true)
        {
            _Counter++;
            Document doc;
            switch (DocumentType)
            {
                case DocumentTypeEnum.kAssemblyDocumentObject: doc = new AssemblyDocument(_App, "Assembly" + _Counter); break;
                case DocumentTypeEnum.kDrawingDocumentObject: doc = new DrawingDocument(_App, "Drawing" + _Counter); break;
                case DocumentTypeEnum.kPartDocumentObject: doc = new PartDocument(_App, "Part" + _Counter); break;
                case DocumentTypeEnum.kPresentationDocumentObject: doc = new PresentationDocument(_App, "Presentation" + _Counter); break;
                default: throw new ArgumentException("Documents of type " + DocumentType + " are not held by the stand-in.");
            }
            doc.TemplateFileName = TemplateFileName;
            doc.Visible = CreateVisible;
            // Inventor builds a new document from the template file itself, but this stub only
            // keeps the template name and switches length units to inches when that name contains
            // "English".
            if (TemplateFileName != null && TemplateFileName.IndexOf("English", StringComparison.OrdinalIgnoreCase) >= 0)
                doc.UnitsOfMeasure.LengthUnits = UnitsTypeEnum.kInchLengthUnits;
            Items.Add(doc);
            return doc;
        }

        /// <summary>Opens a document the host already holds under that file name (open or closed before).</summary>
        public _Document Open(string FullDocumentName, bool OpenVisible = true)
        {
            // Inventor reads the named file from disk, but this stub can only reopen documents it
            // already holds, whether open or closed; any other name throws FileNotFoundException.
            var doc = Items.FirstOrDefault(d => string.Equals(d.FullFileName, FullDocumentName, StringComparison.OrdinalIgnoreCase))
                ?? _Closed.FirstOrDefault(d => string.Equals(d.FullFileName, FullDocumentName, StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException("No document is held under " + FullDocumentName + ".", FullDocumentName);
            if (!Items.Contains(doc))
            {
                _Closed.Remove(doc);
                doc.Open = true;
                doc.Visible = OpenVisible;
                Items.Add(doc);
                if (doc is AssemblyDocument asm)
                    _App.AssemblyEvents.RaiseLoadStateChange(asm, DocumentLoadStateEnum.kDocumentLoadState_FullyLoaded);
            }
            return doc;
        }

        readonly List<_Document> _Closed = new List<_Document>();

        /// <summary>The host's recent documents: the files of the documents closed before, the last closed first.</summary>
        public IEnumerable<string> RecentFiles => Enumerable.Reverse(_Closed).Select(d => d.FullFileName).Where(f => f != "").Distinct();

        internal void Closed(_Document doc)
        {
            Items.Remove(doc);
            _Closed.Add(doc);
        }
    }

    public class DocumentsEnumerator : ItemList<_Document>
    {
        internal DocumentsEnumerator(IEnumerable<_Document> items) : base(items) { }
    }

    /// <summary>A document: names, file, property sets, attributes, units and one view.</summary>
    public class _Document : InvObject
    {
        internal _Document(global::Inventor.Application app, string displayName) : base(null)
        {
            OwnerDocument = this as Document;
            HostApplication = app;
            DisplayName = displayName;
            InternalName = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            foreach (var (set, props) in new[] { ("Design Tracking Properties", new[] { "Description", "Part Number" }), ("Inventor Summary Information", new[] { "Comments" }) })
            {
                var propertySet = PropertySets.Add(set);
                foreach (var prop in props)
                    propertySet.Add("", prop);
            }
            PropertySets.Add("Inventor User Defined Properties");
            Views = new Views(new[] { new View { Camera = new Camera() } });
        }

        internal global::Inventor.Application HostApplication { get; }
        internal string TemplateFileName { get; set; }

        public string InternalName { get; set; }
        public string DisplayName { get; set; }
        public string FullFileName { get; set; } = "";
        public File File => new File { FullFileName = FullFileName };
        public int FileSaveCounter { get; set; }
        public bool Open { get; internal set; } = true;
        public bool Visible { get; set; }
        public bool RequiresUpdate { get; set; }
        public DocumentTypeEnum DocumentType { get; protected set; }
        public AttributeManager AttributeManager { get; } = new AttributeManager();
        public PropertySets PropertySets { get; } = new PropertySets();
        public UnitsOfMeasure UnitsOfMeasure { get; } = new UnitsOfMeasure();
        public RenderStyles RenderStyles { get; } = new RenderStyles();
        public Assets Assets { get; } = new Assets();
        public Views Views { get; }
        public DocumentEvents DocumentEvents { get; } = new DocumentEvents();

        /// <summary>Brings the document up to date.</summary>
        public void Update() => RequiresUpdate = false;

        /// <summary>
        /// AcceptErrorsAndContinue is ignored, and like Update this only clears RequiresUpdate,
        /// whereas Inventor recomputes the document.
        /// </summary>
        public void Update2(bool AcceptErrorsAndContinue = false) => Update();

        /// <summary>
        /// This does nothing here, whereas Inventor releases its reference to the document so that
        /// it can be unloaded.
        /// </summary>
        public void ReleaseReference() { }

        /// <summary>Makes the document the active one.</summary>
        public void Activate() => HostApplication.ActiveDocument = this as Document;

        /// <summary>Closes the document: raises OnCloseDocument and drops it from the open documents.</summary>
        public void Close(bool SkipSave = false)
        {
            // SkipSave is ignored and nothing is ever written to a file, whereas Inventor can save
            // the document on close when SkipSave is false.
            if (!Open)
                return;
            HostApplication.ApplicationEvents.RaiseCloseDocument(this, () =>
            {
                Open = false;
                HostApplication.Documents.Closed(this);
                HostApplication.Deactivate(this);
            });
        }
    }

    public class Document : _Document
    {
        internal Document(global::Inventor.Application app, string displayName) : base(app, displayName) { }
    }

    public class _AssemblyDocument : Document
    {
        internal _AssemblyDocument(global::Inventor.Application app, string displayName) : base(app, displayName) { }
    }

    public class AssemblyDocument : _AssemblyDocument
    {
        internal AssemblyDocument(global::Inventor.Application app, string displayName) : base(app, displayName)
        {
            DocumentType = DocumentTypeEnum.kAssemblyDocumentObject;
            ComponentDefinition = new AssemblyComponentDefinition(this);
        }

        public AssemblyComponentDefinition ComponentDefinition { get; }
    }

    public class PartDocument : Document
    {
        internal PartDocument(global::Inventor.Application app, string displayName) : base(app, displayName)
        {
            DocumentType = DocumentTypeEnum.kPartDocumentObject;
            ComponentDefinition = new PartComponentDefinition(this);
            BrowserPanes = new BrowserPanes(new[] { new BrowserPane("PmDefault", ComponentDefinition) });
        }

        public PartComponentDefinition ComponentDefinition { get; }
        public RenderStyle ActiveRenderStyle { get; set; }
        public Materials Materials { get; } = new Materials();
        public BrowserPanes BrowserPanes { get; }
    }

    public class DrawingDocument : Document
    {
        internal DrawingDocument(global::Inventor.Application app, string displayName) : base(app, displayName)
        {
            DocumentType = DocumentTypeEnum.kDrawingDocumentObject;
            Sheets = new Sheets(this);
            Sheets._Add();
        }

        public Sheets Sheets { get; }
        public DrawingSettings DrawingSettings { get; } = new DrawingSettings();
    }

    public class DrawingSettings { public bool DeferUpdates { get; set; } }

    /// <summary>A presentation of an assembly; the program only makes new ones.</summary>
    public class PresentationDocument : Document
    {
        internal PresentationDocument(global::Inventor.Application app, string displayName) : base(app, displayName)
            => DocumentType = DocumentTypeEnum.kPresentationDocumentObject;
    }

    public class File { public string FullFileName { get; set; } }

    public class FileDescriptor
    {
        public string FullFileName { get; set; }
        public bool ReferenceMissing { get; set; }
        /// <summary>
        /// This returns the descriptor itself, whereas Inventor's ReferencedFile returns a File
        /// object.
        /// </summary>
        public FileDescriptor ReferencedFile => this;
    }

    /// <summary>How an occurrence or a view refers to its document.</summary>
    public class DocumentDescriptor
    {
        internal DocumentDescriptor(_Document document) => ReferencedDocument = document;

        public object ReferencedDocument { get; }
        public DocumentTypeEnum ReferencedDocumentType => ((_Document)ReferencedDocument).DocumentType;
        public FileDescriptor ReferencedFileDescriptor => new FileDescriptor { FullFileName = ((_Document)ReferencedDocument).FullFileName, ReferenceMissing = ReferenceMissing };
        public bool ReferenceMissing { get; set; }
        public bool ReferenceSuppressed { get; set; }
    }

    public class UnitsOfMeasure
    {
        public UnitsTypeEnum LengthUnits { get; set; } = UnitsTypeEnum.kMillimeterLengthUnits;
        public int LengthDisplayPrecision { get; set; } = 3;

        public string GetStringFromType(UnitsTypeEnum UnitsType)
        {
            switch (UnitsType)
            {
                case UnitsTypeEnum.kMillimeterLengthUnits: return "mm";
                case UnitsTypeEnum.kCentimeterLengthUnits: return "cm";
                case UnitsTypeEnum.kMeterLengthUnits: return "m";
                case UnitsTypeEnum.kMicronLengthUnits: return "micron";
                case UnitsTypeEnum.kInchLengthUnits: return "in";
                case UnitsTypeEnum.kFootLengthUnits: return "ft";
                case UnitsTypeEnum.kYardLengthUnits: return "yd";
                case UnitsTypeEnum.kMileLengthUnits: return "mi";
                default: return UnitsType.ToString();
            }
        }
    }

    public class Camera
    {
        public Point Eye { get; set; } = new Point(0, 0, 1);
        public Point Target { get; set; } = new Point(0, 0, 0);
        public UnitVector UpVector { get; set; } = new UnitVector(0, 1, 0);
        public ViewOrientationTypeEnum ViewOrientationType { get; set; } = ViewOrientationTypeEnum.kArbitraryViewOrientation;
    }

    public class View { public Camera Camera { get; set; } }

    public class Views : ItemList<View>
    {
        internal Views(IEnumerable<View> views) : base(views) { }
    }

    #region Styles, materials, appearances

    public class RenderStyle
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public double Opacity { get; set; } = 1;

        /// <summary>The stand-in's styles are black.</summary>
        public void GetAmbientColor(out byte Red, out byte Green, out byte Blue) => Red = Green = Blue = 0;
        public void GetDiffuseColor(out byte Red, out byte Green, out byte Blue) => Red = Green = Blue = 0;
        public void GetEmissiveColor(out byte Red, out byte Green, out byte Blue) => Red = Green = Blue = 0;
        public void GetSpecularColor(out byte Red, out byte Green, out byte Blue) => Red = Green = Blue = 0;
    }

    public class RenderStyles : ItemList<RenderStyle>
    {
        protected override string NameOf(RenderStyle item) => item.Name;
    }

    public class Material
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public double Density { get; set; }
        public RenderStyle RenderStyle { get; set; }
    }

    public class Materials : ItemList<Material>
    {
        protected override string NameOf(Material item) => item.Name;
    }

    public class Asset
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    public class Assets : ItemList<Asset>
    {
        protected override string NameOf(Asset item) => item.Name;
        public void Add(Asset asset) => Items.Add(asset);
    }

    public class Color
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public double Opacity { get; set; } = 1;
    }

    #endregion

    #region Browser

    /// <summary>A node of the model browser: a feature of the part, or the part itself at the top.</summary>
    public class BrowserNode
    {
        readonly Func<IEnumerable<BrowserNode>> _Children;

        internal BrowserNode(object nativeObject, Func<IEnumerable<BrowserNode>> children)
        {
            NativeObject = nativeObject;
            _Children = children;
        }

        public object NativeObject { get; }
        public BrowserNodesEnumerator BrowserNodes => new BrowserNodesEnumerator(_Children?.Invoke() ?? new BrowserNode[0]);
    }

    public class BrowserNodesEnumerator : ItemList<BrowserNode>
    {
        internal BrowserNodesEnumerator(IEnumerable<BrowserNode> items) : base(items) { }
    }

    /// <summary>The part's browser: its top node lists the features in their order; Reorder moves them.</summary>
    public class BrowserPane
    {
        readonly PartComponentDefinition _Definition;

        internal BrowserPane(string name, PartComponentDefinition definition)
        {
            Name = name;
            _Definition = definition;
        }

        public string Name { get; }

        public BrowserNode TopNode => new BrowserNode(_Definition.Document, () => _Definition.Features.Items.Select(f => new BrowserNode(f, null)));

        public BrowserNode GetBrowserNodeFromObject(object NativeObject) => new BrowserNode(NativeObject, null);

        /// <summary>Moves the features of the given nodes before or after the target's feature.</summary>
        public void Reorder(BrowserNode TargetNode, bool Before, object NodesToMove)
        {
            var items = _Definition.Features.Items;
            var moving = (NodesToMove is BrowserNode one ? new[] { one } : ((IEnumerable<object>)NodesToMove).Cast<BrowserNode>())
                .Select(n => (PartFeature)n.NativeObject).ToList();
            foreach (var f in moving)
                items.Remove(f);
            int at = items.IndexOf((PartFeature)TargetNode.NativeObject) + (Before ? 0 : 1);
            items.InsertRange(at, moving);
        }

        /// <summary>
        /// This body is empty, whereas Inventor refreshes the browser pane.
        /// </summary>
        public void Update() { }
    }

    public class BrowserPanes : ItemList<BrowserPane>
    {
        internal BrowserPanes(IEnumerable<BrowserPane> panes) : base(panes) { }
        protected override string NameOf(BrowserPane item) => item.Name;
    }

    #endregion
}
