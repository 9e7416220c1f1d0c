using System.Collections.Generic;
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.PlatformObjects;
using AssemblyDocument = Inventor.AssemblyDocument;

namespace Model.Impl.Inventor
{
    /// <summary>
    /// Start and stop of the application on the host: its handlers are joined to the host's
    /// events, and the model gets the platform factory.
    /// </summary>
    public abstract partial class InvAddinApplication
    {
        /// <summary>
        /// Joins the handlers to the host's application, transaction and assembly events, registers
        /// the platform factory, and gives the already active assembly its delete handler.
        /// </summary>
        internal void SubscribeEvents()
        {
            _ApplicationEvents = InventorApplication.ApplicationEvents;
            _ApplicationEvents.OnQuit += OnQuitApplication;
            _ApplicationEvents.OnNewEditObject += OnOnNewEditObject;
            _ApplicationEvents.OnActivateDocument += OnActivateDocumentEvent;
            _ApplicationEvents.OnCloseDocument += OnOnCloseDocumentEvent;

            _TransactionEvents = InventorApplication.TransactionManager.TransactionEvents;
            _TransactionEvents.OnUndo += OnTransactionEventsUndo;
            _TransactionEvents.OnRedo += OnTransactionEventsRedo;

            _AssemblyEvents = InventorApplication.AssemblyEvents;
            _AssemblyEvents.OnAssemblyLoadStateChange += OnAssemblyLoadStateChange;

            InstanceHelper.PlatformFactory = new PlatformObjectsFactory(this);
            InitDeleteHandler(InventorApplication.ActiveDocument as AssemblyDocument);
        }

        internal void UnsubscribeEvents()
        {
            if (_ApplicationEvents != null)
            {
                _ApplicationEvents.OnQuit -= OnQuitApplication;
                _ApplicationEvents.OnNewEditObject -= OnOnNewEditObject;
                _ApplicationEvents.OnActivateDocument -= OnActivateDocumentEvent;
                _ApplicationEvents.OnCloseDocument -= OnOnCloseDocumentEvent;
                _ApplicationEvents = null;
            }
            if (_TransactionEvents != null)
            {
                _TransactionEvents.OnUndo -= OnTransactionEventsUndo;
                _TransactionEvents.OnRedo -= OnTransactionEventsRedo;
                _TransactionEvents = null;
            }
            if (_AssemblyEvents != null)
            {
                _AssemblyEvents.OnAssemblyLoadStateChange -= OnAssemblyLoadStateChange;
                _AssemblyEvents = null;
            }
        }

        /// <summary>
        /// The model's platform side (InstanceHelper.PlatformFactory): the nested factory's work,
        /// plus the platform objects, panels, machining updates and drawings the model asks for.
        /// </summary>
        class PlatformObjectsFactory : ModelFactory, IPlatformObjectsFactory
        {
            readonly InvAddinApplication _App;

            internal PlatformObjectsFactory(InvAddinApplication app) => _App = app;

            public IPlatformObject CreatePlatformObject(IInstanceRef instance) => ModelObjectFactory.CreatePlatformObject(instance);

            /// <summary>Unique instances are references too; any other kind has no platform object.</summary>
            public IPlatformObject CreatePlatformObject(IInstance instance) => instance is IInstanceRef instanceRef ? CreatePlatformObject(instanceRef) : null;

            /// <summary>The same platform object is kept, with its body deleted.</summary>
            public IPlatformObject ResetBody(IPlatformObject platformObject)
            {
                (platformObject as PlatformObjects.InvPartOccurrence)?.DeleteBody();
                return platformObject;
            }

            public IPanel CreatePanel(IPanelDefinition definition, IPlanarSurface surface, IElement owner) => new PanelImpl(definition, surface, owner);

            /// <summary>The element's machinings are built by the model; the host document is then brought up to date.</summary>
            public void UpdateMachinings(ElementRef elementRef, List<ContextDependentInstance> instances)
            {
                (ComponentHelper.NativeDefinition(elementRef.Source)?.Document as _Document)?.Update();
            }

            /// <summary>A drawing of the current element, for one cut class or (null) for all.</summary>
            public IManufacturingDrawing CreateManufacturingDrawing(ManufacturingDrawingSettings settings, CutClass cutClass)
                => new ManufacturingDrawing(_App.CurrentObject, settings, null, _App, cutClass);
        }
    }
}
