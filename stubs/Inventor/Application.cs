// Stand-in for the Autodesk Inventor API: the host application, its events, transactions and the add-in contract.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    /// <summary>The host: open documents, transient factories, transactions and events, all kept in memory.</summary>
    public class Application
    {
        Document _ActiveDocument;

        /// <summary>Drops a closed document from being active, without activation events.</summary>
        internal void Deactivate(_Document document)
        {
            if (_ActiveDocument == document) _ActiveDocument = null;
            if (_ActiveEditDocument == document) _ActiveEditDocument = null;
        }

        public Application()
        {
            Documents = new Documents(this);
            TransientGeometry = new TransientGeometry();
            TransientObjects = new TransientObjects();
            TransientBRep = new TransientBRep();
            TransactionManager = new TransactionManager(this);
            FileManager = new FileManager(this);
        }

        public Documents Documents { get; }
        public TransientGeometry TransientGeometry { get; }
        public TransientObjects TransientObjects { get; }
        public TransientBRep TransientBRep { get; }
        public TransactionManager TransactionManager { get; }
        public FileManager FileManager { get; }
        public ApplicationEvents ApplicationEvents { get; } = new ApplicationEvents();
        public AssemblyEvents AssemblyEvents { get; } = new AssemblyEvents();
        public ApplicationAddIns ApplicationAddIns { get; } = new ApplicationAddIns();
        public CommandManager CommandManager { get; } = new CommandManager();
        public ColorScheme ActiveColorScheme { get; set; } = new ColorScheme { Name = "Default" };
        public SoftwareVersion SoftwareVersion { get; } = new SoftwareVersion { DisplayVersion = "stand-in" };
        public int MainFrameHWND { get; set; }

        /// <summary>Setting the active document raises OnActivateDocument before and after.</summary>
        public Document ActiveDocument
        {
            get => _ActiveDocument;
            set
            {
                ApplicationEvents.RaiseActivateDocument(value, () => _ActiveDocument = value);
            }
        }

        /// <summary>The document being edited in place; the active document unless one is set.</summary>
        public _Document ActiveEditDocument
        {
            get => _ActiveEditDocument ?? _ActiveDocument;
            set
            {
                ApplicationEvents.RaiseNewEditObject(value, () => _ActiveEditDocument = value);
            }
        }
        _Document _ActiveEditDocument;

        /// <summary>
        /// Builds a relative path from the document type and the unit alone, ignoring
        /// DraftingStandard and DocumentSubType, whereas Inventor returns the template file from
        /// its configured templates folder.
        /// </summary>
        public string GetTemplateFile(DocumentTypeEnum DocumentType, SystemOfMeasureEnum SystemOfMeasure = SystemOfMeasureEnum.kDefaultSystemOfMeasure,
            DraftingStandardEnum DraftingStandard = DraftingStandardEnum.kDefault_DraftingStandard, object DocumentSubType = null)
        {
            string ext = DocumentType == DocumentTypeEnum.kAssemblyDocumentObject ? ".iam"
                : DocumentType == DocumentTypeEnum.kDrawingDocumentObject ? ".idw"
                : DocumentType == DocumentTypeEnum.kPresentationDocumentObject ? ".ipn" : ".ipt";
            string unit = SystemOfMeasure == SystemOfMeasureEnum.kEnglishSystemOfMeasure ? "English" : "Metric";
            return System.IO.Path.Combine("Templates", unit, "Standard" + ext);
        }
    }

    public class ColorScheme { public string Name { get; set; } }

    public class SoftwareVersion { public string DisplayVersion { get; set; } }

    public class FileManager
    {
        readonly Application _App;
        internal FileManager(Application app) => _App = app;

        public string GetTemplateFile(DocumentTypeEnum DocumentType, SystemOfMeasureEnum SystemOfMeasure = SystemOfMeasureEnum.kDefaultSystemOfMeasure,
            DraftingStandardEnum DraftingStandard = DraftingStandardEnum.kDefault_DraftingStandard, object DocumentSubType = null)
            => _App.GetTemplateFile(DocumentType, SystemOfMeasure, DraftingStandard, DocumentSubType);
    }

    #region Events

    public delegate void ApplicationEventsSink_OnQuitEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void ApplicationEventsSink_OnNewEditObjectEventHandler(object EditObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void ApplicationEventsSink_OnActivateDocumentEventHandler(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void ApplicationEventsSink_OnCloseDocumentEventHandler(_Document DocumentObject, string FullDocumentName, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void TransactionEventsSink_OnUndoEventHandler(Transaction TransactionObject, NameValueMap Context, EventTimingEnum BeforeOrAfter, out HandlingCodeEnum HandlingCode);
    public delegate void TransactionEventsSink_OnRedoEventHandler(Transaction TransactionObject, NameValueMap Context, EventTimingEnum BeforeOrAfter, out HandlingCodeEnum HandlingCode);
    public delegate void AssemblyEventsSink_OnAssemblyLoadStateChangeEventHandler(_AssemblyDocument DocumentObject, DocumentLoadStateEnum NewLoadState, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void DocumentEventsSink_OnDeleteEventHandler(object Entity, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    /// <summary>Keeps the handlers of one event; raising calls them before and after the change.</summary>
    public class EventSink
    {
        /// <summary>
        /// The handling code each handler gives back is discarded and the change always runs, so no
        /// handler can cancel it; in Inventor a handler may answer kEventCanceled before a
        /// cancellable event.
        /// </summary>
        internal void Raise(Func<Delegate, EventTimingEnum, NameValueMap, HandlingCodeEnum> call, Func<IEnumerable<Delegate>> handlers, Action change)
        {
            foreach (var h in handlers().ToList())
                call(h, EventTimingEnum.kBefore, new NameValueMap());
            change();
            foreach (var h in handlers().ToList())
                call(h, EventTimingEnum.kAfter, new NameValueMap());
        }

        internal static IEnumerable<Delegate> List(Delegate d) => d?.GetInvocationList() ?? new Delegate[0];
    }

    public class ApplicationEvents : EventSink
    {
        /// <summary>
        /// OnQuit is never raised in this stub, while Inventor fires it when the application shuts
        /// down.
        /// </summary>
        public event ApplicationEventsSink_OnQuitEventHandler OnQuit;
        public event ApplicationEventsSink_OnNewEditObjectEventHandler OnNewEditObject;
        public event ApplicationEventsSink_OnActivateDocumentEventHandler OnActivateDocument;
        public event ApplicationEventsSink_OnCloseDocumentEventHandler OnCloseDocument;

        internal void RaiseNewEditObject(object editObject, Action change)
            => Raise((d, t, c) => { ((ApplicationEventsSink_OnNewEditObjectEventHandler)d)(editObject, t, c, out var code); return code; },
                () => List(OnNewEditObject), change);

        internal void RaiseActivateDocument(_Document doc, Action change)
            => Raise((d, t, c) => { ((ApplicationEventsSink_OnActivateDocumentEventHandler)d)(doc, t, c, out var code); return code; },
                () => List(OnActivateDocument), change);

        internal void RaiseCloseDocument(_Document doc, Action change)
            => Raise((d, t, c) => { ((ApplicationEventsSink_OnCloseDocumentEventHandler)d)(doc, doc.FullFileName, t, c, out var code); return code; },
                () => List(OnCloseDocument), change);
    }

    public class TransactionEvents : EventSink
    {
        /// <summary>
        /// OnUndo and OnRedo are never raised here, unlike Inventor, which fires them when a
        /// transaction is undone or redone.
        /// </summary>
        public event TransactionEventsSink_OnUndoEventHandler OnUndo;
        public event TransactionEventsSink_OnRedoEventHandler OnRedo;
    }

    public class AssemblyEvents : EventSink
    {
        public event AssemblyEventsSink_OnAssemblyLoadStateChangeEventHandler OnAssemblyLoadStateChange;

        internal void RaiseLoadStateChange(_AssemblyDocument doc, DocumentLoadStateEnum state)
            => Raise((d, t, c) => { ((AssemblyEventsSink_OnAssemblyLoadStateChangeEventHandler)d)(doc, state, t, c, out var code); return code; },
                () => List(OnAssemblyLoadStateChange), () => { });
    }

    public class DocumentEvents : EventSink
    {
        public event DocumentEventsSink_OnDeleteEventHandler OnDelete;

        internal void RaiseDelete(object entity, Action change)
            => Raise((d, t, c) => { ((DocumentEventsSink_OnDeleteEventHandler)d)(entity, t, c, out var code); return code; }, () => List(OnDelete), change);
    }

    #endregion

    #region Transactions

    /// <summary>A named group of changes on a document; End or Abort closes it. Nothing is rolled back.</summary>
    public class Transaction
    {
        readonly TransactionManager _Manager;

        internal Transaction(TransactionManager manager, _Document document)
        {
            _Manager = manager;
            Document = document;
        }

        public _Document Document { get; }
        /// <summary>Open, Ended or Aborted.</summary>
        public string State { get; private set; } = "Open";

        public void End() => Close("Ended");

        public void Abort() => Close("Aborted");

        void Close(string state)
        {
            if (State != "Open")
                throw new InvalidOperationException("The transaction is already " + State.ToLowerInvariant() + ".");
            State = state;
            _Manager.Closed(this);
        }
    }

    public class TransactionManager
    {
        readonly Application _App;
        readonly List<Transaction> _Open = new List<Transaction>();

        internal TransactionManager(Application app) => _App = app;

        public TransactionEvents TransactionEvents { get; } = new TransactionEvents();

        public Transaction CurrentTransaction => _Open.LastOrDefault();

        public Transaction _StartUnidentifiedTransaction() => Start(_App.ActiveDocument);

        /// <summary>
        /// DisplayName is ignored, whereas Inventor shows it as the name of the entry in the undo
        /// list.
        /// </summary>
        public Transaction StartTransaction(_Document DocumentObject, string DisplayName) => Start(DocumentObject);

        public Transaction StartGlobalTransaction(_Document DocumentObject, string DisplayName) => Start(DocumentObject);

        Transaction Start(_Document document)
        {
            var t = new Transaction(this, document);
            _Open.Add(t);
            return t;
        }

        internal void Closed(Transaction t) => _Open.Remove(t);
    }

    #endregion

    #region Add-ins

    /// <summary>The contract the host calls on an add-in.</summary>
    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime);
        void Deactivate();
        void ExecuteCommand(int CommandID);
        object AutomationInterface { get; }
    }

    /// <summary>What the host hands an add-in on activation.</summary>
    public class ApplicationAddInSite
    {
        public ApplicationAddInSite(Application application) => Application = application;
        public Application Application { get; }
    }

    public class ApplicationAddIn
    {
        public string ClassIdString { get; set; }
    }

    /// <summary>A translator writes a document to another format; the stand-in writes nothing.</summary>
    public class TranslatorAddIn : ApplicationAddIn
    {
        /// <summary>
        /// Always answers true whatever the source or options, whereas Inventor asks the translator
        /// whether it offers options for that source.
        /// </summary>
        public bool get_HasSaveCopyAsOptions(object SourceObject, TranslationContext Context, NameValueMap Options) => true;

        public void SaveCopyAs(object SourceObject, TranslationContext Context, NameValueMap Options, DataMedium TargetData) { }
    }

    public class ApplicationAddIns : ItemList<ApplicationAddIn>
    {
        public ApplicationAddIn get_ItemById(string ClassIdString)
            => Items.FirstOrDefault(a => string.Equals(a.ClassIdString, ClassIdString, StringComparison.OrdinalIgnoreCase));
    }

    public class CommandManager
    {
        public ControlDefinitions ControlDefinitions { get; } = new ControlDefinitions();
    }

    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap Context);

    /// <summary>A command button.</summary>
    public class ButtonDefinition
    {
        internal ControlDefinitions Owner;
        public string DisplayName { get; set; }
        public string InternalName { get; set; }
        /// <summary>
        /// OnExecute is never raised, because the stub has no Execute method and no user interface,
        /// whereas Inventor fires it when the button is clicked or its Execute is called.
        /// </summary>
        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;

        public void Delete() => Owner?.Items.Remove(this);
    }

    public class ControlDefinitions : ItemList<ButtonDefinition>
    {
        protected override string NameOf(ButtonDefinition item) => item.InternalName;

        /// <summary>
        /// DescriptionText is ignored and only the two names are kept, whereas Inventor stores the
        /// description with the command.
        /// </summary>
        public ButtonDefinition AddButtonDefinition(string DisplayName, string InternalName, string DescriptionText = null)
        {
            if (Items.Any(b => b.InternalName == InternalName))
                throw new ArgumentException("A control definition named " + InternalName + " already exists.");
            var button = new ButtonDefinition { Owner = this, DisplayName = DisplayName, InternalName = InternalName };
            Items.Add(button);
            return button;
        }
    }

    #endregion
}
