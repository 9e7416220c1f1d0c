/*
 * Hosts the add-in side of the model on Inventor. It keeps one current element built from the
 * active assembly, rebuilds it only when the document or the element's definition hash changes,
 * and reacts to host events. UpdateCurrentObject is the central path: both CurrentObject and
 * DocumentDeleteHandler call it. It builds the element inside a transaction, subscribes to the
 * element's definition changes and registers a DocumentDeleteHandler for the element's document.
 * ResetCurrentElement tears that state down and is called from quit, close, undo, redo, error
 * paths, UpdateCurrentObject and Dispose. The rest creates manufacturing drawings, applies contour
 * colors and supplies a model factory.
 */
using System;
using System.Collections.Generic;
using Inventor;
using System.Linq;
using System.IO;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using DalreLor;
using AssemblyDocument = Inventor.AssemblyDocument;
using ComponentDefinition = Inventor.ComponentDefinition;
using AssemblyComponentDefinition = Inventor.AssemblyComponentDefinition;
using PartComponentDefinition = Inventor.PartComponentDefinition;
using PartDocument = Inventor.PartDocument;
using System.Linq.Expressions;

namespace Model.Impl.Inventor
{
    public abstract partial class InvAddinApplication : PriberenApplication, IDisposable
    {
        ApplicationEvents _ApplicationEvents;
        TransactionEvents _TransactionEvents;
        AssemblyEvents _AssemblyEvents;    

        ///<summary>Hash of the currently available elevation.</summary>
        /// <remarks>
        /// <para>
        /// The hash is used to determine, wether something with the elevation changed. As soon as a change
        /// in the elevation is detected the current element will be reset (see
        /// <see cref="ResetCurrentElement"/>).
        /// </para>
        /// </remarks>
        string _CurrentElementHash;

        /// <summary>
        /// The current element. UpdateCurrentObject fills it, ResetCurrentElement releases its
        /// document and nulls it, and every rebuild attempt mirrors it into
        /// ModelHelper.__CurrentObject_DoNotUseIt.
        /// </summary>
        IElementRef _CurrentObject;
 
        /// <summary>
        /// Only the main assembly is updated, without the delete handler the cfr generator would completely regenerate
        /// nc modules whenever a module is deleted. That's why we want to handle the deletion separately to avoid that.
        /// </summary>
        readonly Dictionary<AssemblyDocument, DocumentDeleteHandler> _DocumentOnDeleteHandlers = new();


        /// <summary>
        /// The add-in side of the application on the given host.
        /// </summary>
        protected InvAddinApplication(Application inventorApplication, PRIBEREN.Model.Application.ApplicationDescription appDescription)
            : base(appDescription)
        {
            PlatformApplication = inventorApplication;
            // new part and assembly documents are made on this host (InvOccurenceDefinition)
            ComponentHelper.CurrentApplication = inventorApplication;
        }

        /// <summary>
        /// Disposes the delete handlers and drops the current element.
        /// </summary>
        public virtual void Dispose()
        {
            // Each handler is disposed, removing its OnDelete subscription, before the map is
            // cleared; then the current element is released.
            foreach (var handler in _DocumentOnDeleteHandlers.Values)
            {
                handler.Dispose();
            }
            _DocumentOnDeleteHandlers.Clear();
            ResetCurrentElement();
        }

        #region Event Handlers

        void OnQuitApplication(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            // Only the before-timing releases the current element, while its document is still
            // open.
            if (BeforeOrAfter == EventTimingEnum.kBefore)
                ResetCurrentElement();

            HandlingCode = HandlingCodeEnum.kEventHandled;
        }

        /// <summary>
        /// Hides undesired parts of the elevation which are created by the used api for generating elevations.
        /// These unwanted parts are subparts of the <see cref="PartComponentDefinition"/>s with surfacebodies.
        /// </summary>
        void OnAssemblyLoadStateChange(_AssemblyDocument DocumentObject, DocumentLoadStateEnum NewLoadState,
            EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventHandled;

            // Only the after-timing of a full load is acted on, because the element occurrences and
            // their subparts can be read only once the document is fully loaded.
            if (BeforeOrAfter != EventTimingEnum.kAfter)
                return;

            if (NewLoadState != DocumentLoadStateEnum.kDocumentLoadState_FullyLoaded)
                return;

            var components = FacadeImpl.GetOccurrences(((AssemblyDocument)DocumentObject).ComponentDefinition, PRIBEREN.Model.Enums.ElementComponentType.Element);

            // For each element occurrence only the first sub-occurrence whose part definition has
            // surface bodies is hidden. The break ends the search for that occurrence, so a second
            // such sub-occurrence stays visible.
            foreach (ComponentOccurrence component in components)
            {
                foreach (ComponentOccurrenceProxy subOcc in component.SubOccurrences)
                {
                    if (subOcc.Definition is PartComponentDefinition definition
                        && ElementFrameworkImpl.FindSurfaceBodies(definition) != null )
                    {
                        subOcc.Visible = false;
                        break;
                    }
                }
            }
        }

        #endregion Event Handlers


        #region Nested factory type

        /// <summary>
        /// Each member forwards to the static ModelObjectFactory, except GenerateP, which makes a
        /// new InvPanelOccurrence, and CreateBarWorkTool.
        /// </summary>
        class ModelFactory : IModelFactory
        {
            public IElementFramework CreateFramework(IElement owner)
            {
                return ModelObjectFactory.CreateFramework(owner);
            }

            public IInstanceRef InitializeObject(PRIBEREN.Model.PlatformObjects.IPlatformObject platformObject, IGroup owner)
            {
                return ModelObjectFactory.InitializeObject(platformObject, owner);
            }

            public void Generate(IInstanceRef instance)
            {
                ModelObjectFactory.Generate(instance);
            }

            public PRIBEREN.Model.PlatformObjects.IPanelPlatformObject GenerateP()
            {
                return new InvPanelOccurrence();
            }

            public IPanelPart CreatePanelPart(PRIBEREN.Model.PlatformObjects.IPlatformObject platformObject, IPanel parent)
            {
                return ModelObjectFactory.InitializePanelPart(platformObject, parent);
            }

            public IPanelPart CreatePanelPart(IPanelPartDefinition definition, IPanel parent)
            {
                return ModelObjectFactory.CreatePanelPart(definition, parent);
            }

            public PRIBEREN.Model.Bar.WorkTools.IPlaneTool CreateBarWorkTool(object Entity, bool splitOrCut)
            {
                // True picks the split tool and false the cut plane tool; an Entity that is not a
                // WorkPlane is passed on as null.
                if (splitOrCut)
                    return Model.Impl.Inventor.Bar.WorkTools.InvSplitTool.Create(Entity as WorkPlane);
                return Model.Impl.Inventor.Bar.WorkTools.InvCutPlaneTool.Create(Entity as WorkPlane);
            }
           
        }

        #endregion Nested factory type

        #region Properties

        public override object PlatformApplication {get;}

        /// <summary>
        /// The currently active Inventor application. If there no Inventor application is detected, null is returned.
        /// </summary>
        public Application InventorApplication => PlatformApplication as Application;

        public override IReadOnlyCollection<IManufacturingDrawing> CreateManufacturingDrawings(IElementRef elementRef, ManufacturingDrawingSettings settings, IProgressReporter progressReporter)
        {
            // With one drawing per cut class, the cut classes are scanned twice: once to count
            // those with objects, which sizes the child progress, and once to create the drawings.
            if (settings.OwnDrawingPerCutClass)
            {
                int drawingCount = 0;
                var activeCutClasses = elementRef.CutClassLib.Items;

                foreach (var cutClass in activeCutClasses)
                {
                    // Only the OnlyParts and Visible filters are counted. Any other filter value
                    // counts none and, in the second pass, makes no drawing.
                    switch (settings.ObjectsFilter)
                    {
                        case ManufacturingDrawingObjectsFilter.OnlyParts:
                            if (PRIBEREN.Model.Helpers.ElementHelper.HasPartsOfCutClass(elementRef.Source, cutClass))
                            {
                                drawingCount++;
                            }

                            break;
                        case ManufacturingDrawingObjectsFilter.Visible:
                            if (ElevationHelper.HasVisibleSegmentsOfCutClass(elementRef, cutClass))
                            {
                                drawingCount++;
                            }

                            break;
                    }
                }

                var childProgressReporter = progressReporter.AddChildProgress(drawingCount);
                var drawings = new List<IManufacturingDrawing>();
                foreach (var cutClass in activeCutClasses)
                {
                    var hasObjects = false;

                    switch (settings.ObjectsFilter)
                    {
                        case ManufacturingDrawingObjectsFilter.OnlyParts:
                            if (PRIBEREN.Model.Helpers.ElementHelper.HasPartsOfCutClass(elementRef.Source, cutClass))
                            {
                                hasObjects = true;
                            }

                            break;
                        case ManufacturingDrawingObjectsFilter.Visible:
                            if (ElevationHelper.HasVisibleSegmentsOfCutClass(elementRef, cutClass))
                            {
                                hasObjects = true;
                            }

                            break;
                    }

                    if (hasObjects)
                    {
                        // All drawings share the one child reporter sized by drawingCount.
                        // Example: with 5 cut classes, 3 of them having parts under OnlyParts, the
                        // child progress is 3 and three drawings are made.
                        drawings.Add(new ManufacturingDrawing(elementRef, settings, childProgressReporter, this,
                            cutClass));
                        // Steps the parent reporter once per drawing. When StepWithCheck returns
                        // true the loop stops and the drawings made so far are returned.
                        if (progressReporter.StepWithCheck(string.Empty))
                            break;
                    }
                }

                // With zero drawings the result is null rather than a list. Callers must
                // treat null as this case, for example when no cut class qualified.
                return drawings.Count == 0 ? null : drawings;
            }
            else
            {
                // Without per-cut-class drawings, one drawing covers the element, with no cut
                // class and the parent reporter.
                return new List<IManufacturingDrawing>
                {
                    new ManufacturingDrawing(elementRef, settings, progressReporter, this, null),
                };
            }
        }

        public override IManufacturingDrawing UpdateManufacturingDrawing(ManufacturingDrawingObjectsFilter mdoFilter, bool doDelete, IProgressReporter progressReporter)
        {
            // Works on the host's active document rather than on the current element.
            var drawing = new ManufacturingDrawing(InventorApplication.ActiveDocument, this, progressReporter);
            drawing.Update(mdoFilter, doDelete);
            return drawing;
        }

        protected override void ApplySettingsInternal()
        {
            // Pushes the three contour colors from Settings into SketchBlockHelper each time
            // settings are applied.
            SketchBlockHelper.SetCutContourColor(Settings.CutContourColor);
            SketchBlockHelper.SetNotchContourColor(Settings.NotchContourColor);
            SketchBlockHelper.SetHelpContourColor(Settings.HelpContourColor);
        }

        /// <summary>
        /// Each read goes through UpdateCurrentObject. When the active document is not an assembly,
        /// currentDoc is null, so the element is reset and null is returned.
        /// </summary>
        public override IElementRef CurrentObject
            => (UpdateCurrentObject(InventorApplication?.ActiveEditDocument as AssemblyDocument, InventorApplication?.ActiveDocument as AssemblyDocument)) as IElementRef;

        public override PRIBEREN.Model.Definitions.IBarPartDefinition CurrentBarPartDefinition { get; set; }

        public override int MainWindowHandle => InventorApplication.MainFrameHWND;

        public override void ResetCurrentElement()
        {
            // The hash and the attribute cache are cleared even when no element is held, so the
            // next UpdateCurrentObject call rebuilds.
            _CurrentElementHash = string.Empty;
            AttributeHelper.ClearCache();

            if (_CurrentObject != null)
            {
                if (_CurrentObject.Source is ElementImpl element)
                {
                    // Unsubscribed before the object is dropped, so a released element no longer
                    // changes _CurrentElementHash.
                    element.OnDefinitionChanged -= ElementDefinitionChangedEventHandler;
                }

                // Releases the element's document before the reference is cleared.
                ComponentHelper.Definition(_CurrentObject.Source).ReleaseDocument();
                _CurrentObject = null;

                PRIBEREN.Model.Helpers.ModelHelper.__CurrentObject_DoNotUseIt = null;
            }
        }

        /// <summary>
        /// Bravatec-Code, um aktuelles Objekt upzudatien
        /// </summary>
        internal IInstanceRef UpdateCurrentObject(AssemblyDocument editDoc, AssemblyDocument currentDoc)
        {
            // With no active assembly the current element is dropped and null is returned.
            if (currentDoc == null)
            {
                ResetCurrentElement();
            }
            else
            {
                // The edited document's definition wins over the active document's, so in-place
                // editing of a sub-assembly targets that sub-assembly.
                var def = (editDoc != null ? editDoc.ComponentDefinition : null) ?? currentDoc.ComponentDefinition;

                // Rebuilds when there is no current IElement, when it belongs to another
                // definition, when no hash is stored, or when its recalculated definition hash
                // differs from the stored one. Otherwise the cached element is returned unchanged.
                if (!(_CurrentObject?.Source is IElement source)
                    || ComponentHelper.NativeDefinition(source) != def
                    || string.IsNullOrEmpty(_CurrentElementHash)
                    || _CurrentElementHash != source.CalculateDefinitionHash())
                {
                    if (_CurrentObject != null)
                    {
                        ResetCurrentElement();
                    }

                    // Rebuilding happens only for element, facade or untyped assemblies; any
                    // other component type leaves no current element.
                    var comType = Model.Impl.Inventor.PlatformObjects.InvOccurenceDefinition.GetComponentType(def);
                    if (comType == PRIBEREN.Model.Enums.ElementComponentType.Element ||
                        comType == PRIBEREN.Model.Enums.ElementComponentType.Facade ||
                        comType == PRIBEREN.Model.Enums.ElementComponentType.None)
                    {
                        Transaction transaction =

                            InventorApplication.TransactionManager._StartUnidentifiedTransaction();
                        try
                        {
                            // Example: editing the top assembly itself, or editing nothing, builds
                            // from the active document's definition. Editing a sub-assembly in
                            // place instead searches the active document's top-level occurrences
                            // for one whose definition is the edited one.
                            if (editDoc == currentDoc || editDoc == null)
                            {
                                _CurrentObject = (ModelObjectFactory.InitializeElement(currentDoc.ComponentDefinition));
                            }
                            else
                            {
                                foreach (ComponentOccurrence occ in currentDoc.ComponentDefinition.Occurrences)
                                {
                                    if (Model.Impl.Inventor.Helpers.ComponentHelper.IsValid(occ) &&
                                        occ.Definition == editDoc.ComponentDefinition)
                                    {
                                        // The edited document's length units are handed to
                                        // ComponentHelper before the occurrence is initialized.
                                        ComponentHelper.CurrentUnitsType = editDoc.UnitsOfMeasure.LengthUnits;
                                        // Only the first valid matching occurrence is used. When
                                        // none matches, _CurrentObject stays null and the
                                        // transaction is aborted below.
                                        _CurrentObject = ModelObjectFactory.InitializeObject(
                                            new UnknownInvOccurrence(occ), null) as IElementRef;
                                        break;
                                    }
                                }
                            }

                            // The transaction is ended only when an element was built. If no
                            // element results, it is aborted here.
                            if (_CurrentObject?.Source != null)
                            {
                                // Storing the hash of the element just built lets later calls
                                // reuse it until its definition changes.
                                _CurrentElementHash = _CurrentObject.Source.CalculateDefinitionHash();
                                (_CurrentObject.Source as ElementImpl).OnDefinitionChanged += ElementDefinitionChangedEventHandler;

                                transaction.End();

                                // The delete handler is tied to the document owning the element's
                                // definition, which for an in-place edit is the edited
                                // sub-assembly, and is created once per document. Unlike
                                // InitDeleteHandler, this also registers documents of type None.
                                var currentDocument = ComponentHelper.NativeDefinition(_CurrentObject.Source).Document as AssemblyDocument;
                                if (!_DocumentOnDeleteHandlers.ContainsKey(currentDocument))
                                {
                                    _DocumentOnDeleteHandlers[currentDocument] = new DocumentDeleteHandler(currentDocument, this);
                                }
                            }
                            else
                            {
                                transaction.Abort();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ExceptionLogger.logException(ex);
                            // On any failure the element state is dropped and whatever transaction
                            // is current is aborted.
                            ResetCurrentElement();
                            InventorApplication.TransactionManager.CurrentTransaction.Abort();
                        }
                    }
                    else
                    {
                        // Other component types leave no element; any previous one was already
                        // reset above.
                        _CurrentObject = null;
                    }

                    // Mirrors the result, null included, into the static model helper after every
                    // rebuild attempt.
                    PRIBEREN.Model.Helpers.ModelHelper.__CurrentObject_DoNotUseIt = _CurrentObject;
                }
            }

            return _CurrentObject;
        }

        private void ElementDefinitionChangedEventHandler(IElement sender, string newDefinitionHash)
        {
            // Keeps the stored hash in step with changes made through the element itself, so
            // UpdateCurrentObject does not rebuild after them; events from other elements are
            // ignored.
            if (_CurrentObject.Source == sender)
            {
                _CurrentElementHash = newDefinitionHash;
            }
        }

        /// <summary>
        /// Initializes the document delete event handler if the document is a valid element or facade.
        /// </summary>
        void InitDeleteHandler(AssemblyDocument doc)
        {
            // Null covers documents that are not assemblies, because both callers pass the result
            // of an as-cast.
            if (doc == null)
                return;

            try
            {
                var comType = Model.Impl.Inventor.PlatformObjects.InvOccurenceDefinition.GetComponentType(doc.ComponentDefinition);

                // Only element and facade assemblies get a handler, at most one per document;
                // errors from reading the component type are logged.
                if (comType == PRIBEREN.Model.Enums.ElementComponentType.Element || comType == PRIBEREN.Model.Enums.ElementComponentType.Facade)
                {
                    if (!_DocumentOnDeleteHandlers.ContainsKey(doc))
                    {
                        _DocumentOnDeleteHandlers[doc] = new DocumentDeleteHandler(doc, this);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        void OnOnNewEditObject(object DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            // Registration happens on the after-timing, once the document is the one being edited.
            if (BeforeOrAfter == EventTimingEnum.kAfter)
                InitDeleteHandler(DocumentObject as AssemblyDocument);

            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        void OnActivateDocumentEvent(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            if (BeforeOrAfter == EventTimingEnum.kAfter)
                InitDeleteHandler(DocumentObject as AssemblyDocument);

            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        void OnOnCloseDocumentEvent(_Document DocumentObject, string FullDocumentName,
            EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            try
            {
                if (BeforeOrAfter == EventTimingEnum.kBefore)
                {
                    if (DocumentObject is AssemblyDocument doc)
                    {
                        // Cleanup the document delete hanlder
                        if (_DocumentOnDeleteHandlers.TryGetValue(doc, out DocumentDeleteHandler value))
                        {
                            // Before an assembly closes, its delete handler is disposed and
                            // removed. The work documents of SolidFactory and ProfileHelper are
                            // closed only when this document had a handler.
                            value.Dispose();
                            _DocumentOnDeleteHandlers.Remove(doc);

                            SolidFactory.CloseWorkDocument(InventorApplication);
                            ProfileHelper.CloseWorkDocument(InventorApplication);
                        }

                        // Cleanup current element if needed
                        if (_CurrentObject != null && ComponentHelper.Definition(_CurrentObject.Source).InternalDocName == doc.InternalName)
                        {
                            // The current element is released when it belongs to the closing
                            // document, compared by internal document name.
                            ResetCurrentElement();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        void OnTransactionEventsRedo(Transaction TransactionObject, NameValueMap Context, EventTimingEnum BeforeOrAfter, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            // The attribute cache is cleared on both timings of every redo, whatever the document.
            AttributeHelper.ClearCache();

            try
            {
                // Before a redo on the current element's document the element is reset, so the
                // next read rebuilds it from the restored state.
                if (BeforeOrAfter == EventTimingEnum.kBefore && _CurrentObject != null && ComponentHelper.Definition(_CurrentObject.Source).InternalDocName == TransactionObject.Document.InternalName)
                {
                    ResetCurrentElement();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }

        void OnTransactionEventsUndo(Transaction TransactionObject, NameValueMap Context, EventTimingEnum BeforeOrAfter, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            // As with redo, the attribute cache is cleared on both timings of every undo.
            AttributeHelper.ClearCache();

            try
            {
                // Before an undo on the current element's document the element is reset, so it is
                // rebuilt from the undone state on the next read.
                if (BeforeOrAfter == EventTimingEnum.kBefore && _CurrentObject != null && ComponentHelper.Definition(_CurrentObject.Source).InternalDocName == TransactionObject.Document.InternalName)
                {
                    ResetCurrentElement();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.logException(ex);
            }
        }
        #endregion Properties

        private string GetProjectTemplate(string appName, string invDisplayVersion, string languageCode)
        {
            // Joins the data folder, a host-version folder, a language folder and a file name with
            // a localized suffix; no separator is added after DataFolder. Example: version V and
            // language de-DE give DataFolder + "Inventor V\de-DE\" + appName + " Vorlage.ipj"; any
            // other language uses "template".
            return Settings.DataFolder + "Inventor " + invDisplayVersion + "\\" + languageCode + "\\" + appName + " " + ((languageCode == "de-DE") ? "Vorlage" : "template") + ".ipj";
        }

    }
}
