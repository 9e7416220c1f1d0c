/*
 * Keeps an element's bars, panels and fasteners in step with a framework of axes and surfaces, and
 * with a definition library stored in the element's DefinitionGenData. Edits either stand alone or
 * are batched between BeginUpdate and EndUpdate; the Add methods call EndUpdate themselves outside
 * a batch. EndUpdate reruns the full Update pipeline: framework, bar routes, panel surfaces, split
 * positions, bodies, machinings, insertion and representation flags. After a change,
 * NotifyDefinitionChanged raises OnDefinitionChanged with a hash built from the child types and
 * their own hashes. Split and cut plane tools are collected lazily on first access, both from the
 * platform object and from data stored under PLTOOL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Represents a combination of surfaces and straight axes,
    /// each of them may have attached items.
    /// When an element geometry is defined, surfaces are adding one by one,
    /// then surface borders are read to create axes.
    /// Altough it is possible to create an Element without surface,
    /// In this case each bar is created as an independent, non-static axis.
    /// </summary>
    public class ElementImpl : GroupImpl, IElement
    {
        /// <summary>
        /// Keys into DefinitionGenData. LIBRARY holds the serialized definition library, LPROJ
        /// holds the external definition data and PLTOOL holds the geometric plane tools.
        /// </summary>
        private const string LIBRARY = "LIBRARY";
        private const string LPROJ = "LPROJ";
        protected const string PLTOOL = "PLTOOL";

        #region fields

        /// <summary>
        /// Definitions used by this element's bars and panels. UpdateLibrary keeps it in sync with
        /// the LIBRARY entry, and ConnectPlatformObject reads it back when reconnecting.
        /// BarDefinitions, both GetDefinition overloads and CutClassLib all read from it.
        /// </summary>
        private readonly PanelBarDefLibrary _Library = new PanelBarDefLibrary();

        /// <summary>
        /// The base platform object seen through the element interface. It is null when there is no
        /// base object or it has another type, which is why several members check it before use.
        /// </summary>
        public new IElementPlatformObject PlatformObject
        {
            get
            {
                return base.PlatformObject as IElementPlatformObject;
            }
        }

        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate. While it is true, the Add methods skip
        /// their own EndUpdate, AddBar, AddPanel and UpdatePanel skip library updates, and SetCut
        /// skips immediate machining. A batch therefore pays for one full Update at its end.
        /// </summary>
        private bool _InUpdate = false;
        private IElementFramework _Framework;
        private ElementID _Id;
        private ElementVersionID _VersionId;

        /// <summary>
        /// Split and cut tools come from two sources: platform entities and purely geometric tools
        /// kept in _GeometricPlaneTools. InitPlaneTools fills both lists on first use.
        /// </summary>
        protected readonly List<ICutPlaneTool> _CutPlaneTools = new List<ICutPlaneTool>();
        protected readonly List<ISplitTool> _SplitTools = new List<ISplitTool>();
        /// <summary>
        /// Holds the tools that have no platform entity. Update persists it under PLTOOL when its
        /// DataChanged flag is set. It stays null until InitPlaneTools has run with a platform
        /// object present.
        /// </summary>
        protected PlaneTools _GeometricPlaneTools;

        private IExternalDefinitionData _ExternalData;

        #endregion // fields

        #region Constructor

        public ElementImpl()
            : base(null)
        {}

        #endregion // Constructor

        /// <summary>
        /// Create a new element platform object when necessary to call this element
        /// </summary>
        public override void ConnectPlatformObject(bool initialize)
        {
            // The base connect runs first so that PlatformObject is available, and then a
            // framework is built for this element. With initialize true, the in-memory ids are
            // pushed to the platform object. With false, the ids, the dynamic axes, the library
            // and the external data are pulled from the stored object instead.
            base.ConnectPlatformObject(initialize);
            _Framework = InstanceHelper.PlatformFactory.CreateFramework(this);
            if (initialize)
            {
                PlatformObject.Id = Id;
                PlatformObject.VersionId = VersionId;
            }
            else
            {
                _Id = PlatformObject.Id;
                _VersionId = PlatformObject.VersionId;

                // Dynamic axes are only initialised when the framework has content.
                if (!_Framework.IsEmpty)
                    _Framework.InitDynamicAxis();

                _Library.ReadBuffer(DefinitionGenData.Get(LIBRARY, ""));
                // External data is read from the LPROJ entry as LogiElementDefinitionData.
                _ExternalData = BinaryDataFactory.ReadObject<LogiElementDefinitionData>(
                    DefinitionGenData, LPROJ);
            }
        }

        public override string CalculateDefinitionHash()
        {
            var children = PlatformObject.Children;
            if (children == null || children.Count() == 0)
                return "";

            string hash = "E:";
            hash += FrameFaceSide == PanelSide.Inside ? "I" : "O";
            foreach (var child in children)
            {
                switch(child.ComponentType)
                {
                    case ElementComponentType.Bar:
                        hash += "B";
                        break;
                    case ElementComponentType.Panel:
                        hash += "P";
                        break;
                    case ElementComponentType.Fastener:
                        hash += "F";
                        break;
                    case ElementComponentType.Element:
                        hash += "E";
                        break;
                    default:
                        continue;
                }
                if (ModelRequester.FindChild(this, child) != null)
                {
                    hash += child.DefinitionHash;
                }
            }
            return hash;
        }

        #region interface IElement
        /// <summary>
        /// Occurs after element geometry and definition have been changed during geometry and definition update
        /// </summary>
        public event ElementDefinitionChangedEventHandler OnDefinitionChanged;

        /// <summary>
        /// The axes and surfaces that bars and panels follow. ConnectPlatformObject replaces it,
        /// and so does SetFramework.
        /// </summary>
        public IElementFramework Framework
        {
            get { return _Framework; }
        }

        public void SetFramework(IElementFramework frame)
        {
            _Framework = frame;
        }

        /// <summary>
        /// Retrieves bars that belong to this element
        /// </summary>
        public ReadOnlyCollection<IBar> Bars
        {
            // Each access builds a new list from GetInstances. A loop over Bars therefore walks a
            // copy, even when the loop body removes instances.
            get { return new ReadOnlyCollection<IBar>(GetInstances().OfType<IBar>().ToList()); }
        }
        /// <summary>
        /// Retrieves panels that belong to this element
        /// </summary>
        public ReadOnlyCollection<IPanel> Panels
        {
            get { return new ReadOnlyCollection<IPanel>(GetInstances().OfType<IPanel>().ToList()); }
        }

        public ReadOnlyCollection<IFastener> Fasteners
        {
            get
            {
                return new ReadOnlyCollection<IFastener>(GetInstances().OfType<IFastener>().ToList());
            }
        }

        public PanelSide FrameFaceSide
        {
            get
            {
                return _Framework.PanelSide;
            }
        }

        /// <summary>
        /// Reads the profile collection of the 
        /// element definition library
        /// </summary>
        public ReadOnlyCollection<IBarDefinition> BarDefinitions
        {
            get
            {
                // Returns null, not an empty collection, when the library has no main folder or no
                // bars.
                if (_Library?.MainFolder?.Bars != null)
                {
                    return new ReadOnlyCollection<IBarDefinition>(
                        _Library.MainFolder.Bars.Cast<IBarDefinition>().ToList());
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Updates the element internal library
        /// </summary>
        void UpdateLibrary(IGroupDefinition newDefinition = null)
        {
            // Rebuilds the library from scratch out of the definitions of the current bars and
            // panels, plus an optional newDefinition that may not belong to any instance yet. Only
            // when the result differs from the current library is its buffer written to LIBRARY
            // and reloaded, so an unchanged library causes no write. A newDefinition that is
            // neither a BarDefinition nor a PanelDefinition is ignored.
            PanelBarDefLibrary lib = new PanelBarDefLibrary();
            foreach (var it in Bars)
            {
                lib.Add(it.Definition as BarDefinition);
            }
            foreach (var it in Panels)
            {
                lib.Add(it.Definition as PanelDefinition);
            }
            var def = newDefinition as BarDefinition;
            if (def != null)
                lib.Add(def);
            else
            {
                var panelDef = newDefinition as PanelDefinition;
                if(panelDef != null)
                    lib.Add(panelDef);
            }
            if (!lib.IsEqualTo(_Library))
            {
                string buffer = lib.GetBuffer();
                if (DefinitionGenData != null)
                {
                    DefinitionGenData.Set(LIBRARY, buffer);
                }
                // _Library is readonly, so the new content is loaded into it from the same buffer
                // that was just stored.
                _Library.ReadBuffer(buffer); 
            }
        }

        /// <summary>
        /// Identifies this element
        /// </summary>
        public ElementID Id 
        {
            get { return _Id; }
            // Writes through to the platform object only when the value changes. The setter is
            // internal so that Update can assign a fresh ElementID when none exists.
            internal set
            {
                if (Id != value)
                {
                    _Id = value;
                    if (PlatformObject != null)
                        PlatformObject.Id = value;
                }
            }
        }

        /// <summary>
        /// Identifies the current element version
        /// </summary>
        public ElementVersionID VersionId 
        { 
            get { return _VersionId; } 
            // Private, so only EndUpdate changes the version, and only when a new version is
            // passed.
            private set
            {
                if (VersionId != value)
                {
                    _VersionId = value;
                    if (PlatformObject != null)
                        PlatformObject.VersionId = _VersionId;
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
        }

        public void BeginUpdate()
        {
            // There is no nesting counter: a single EndUpdate ends any number of BeginUpdate
            // calls.
            _InUpdate = true;
        }

        public void EndUpdate(ElementVersionID newVersionGuid = null)
        {
            // The flag is cleared first so that Update and later calls behave as they do outside a
            // batch. The library is then refreshed from the definitions now in use, the component
            // type is persisted and listeners are notified. A null newVersionGuid keeps the
            // current version.
            _InUpdate = false;
            Update();
            UpdateLibrary();
            if(PlatformObject != null)
                PlatformObject.PersistComponentType();
            NotifyDefinitionChanged();
            VersionId = newVersionGuid ?? VersionId;
        }

        public void UpdateBar(BarID id, IBarVariantDefinition variantDefinition, bool invertAxis)
        {
            // A null id is ignored. The library takes the new bar definition before the bar is
            // looked up, so it can change even when no bar matches the id.
            if (id == null)
                return;
            UpdateLibrary(variantDefinition.BarDefinition);
            BarImpl bar = GetBar(id) as BarImpl;
            if (bar == null)
                return;
            // Item numbers across all bars are updated for the new definition before the variant
            // is switched.
            ElevationHelper.UpdateItemNumbers(Bars, variantDefinition.BarDefinition);
            if (invertAxis)
            {
                // With invertAxis, the framework axis is flipped when the bar has one, and the
                // route is recomputed before the new variant is applied. This method never calls
                // EndUpdate.
                if (bar.AxisId != null)
                    Framework.InvertAxis(bar.AxisId);
                bar.UpdateRoute(true);
            }
            bar.Variant = variantDefinition;
            var source = variantDefinition.BarDefinition.Source;
            if (source != null)
            {
                bar.SourceLibName = source.Name;
                bar.SourceLibDate = source.ChangeDate;
            }
            NotifyDefinitionChanged();
        }
        
        public virtual void Refresh()
        {
        }

        public virtual void Update()
        {
            // TickCount is sampled to trace the time of the body, the machinings and the whole
            // update.
            int startTime = Environment.TickCount;
            if(Id == null)
            {
                // An element that has never had an id gets a new one here. The Id setter also
                // copies it to the platform object.
                Id = new ElementID();
            }
            // Get axis list
            bool axesChanged = false;
            if (_Framework != null)
            {
                // axesChanged stays false when there is no framework. Each bar then keeps its
                // route unless its own UpdateRoute decides otherwise.
                _Framework.Update(out axesChanged);
            }
            foreach (var bar in Bars)
            {
                bar.UpdateRoute(axesChanged);
            }
            // Get surface list
            foreach (var panel in Panels)
            {
                var surfaceId = panel.SurfaceId;
                if (surfaceId != null)
                {
                    // A panel whose surface id the framework does not know keeps its previous
                    // Surface.
                    IPlanarSurface surface = Framework.GetSurface(surfaceId);
                    if (surface != null)
                        panel.Surface = surface;
                }
            }

            // Splits are repositioned after the routes are final, because split positions are
            // measured along each bar's route.
            UpdateBarSplits();

            int preTime = Environment.TickCount;
            UpdateBody();
            int bodyTime = Environment.TickCount - preTime;
            Trace.WriteLine($"Element::UpdateBody: {bodyTime}");

            preTime = Environment.TickCount;
            UpdateMachinings();
            int machTime = Environment.TickCount - preTime;
            Trace.WriteLine($"Element::UpdateMachinings: {machTime}");

            // Platform machinings get every bar and panel, each paired with a reference to this
            // element.
            var eref = new ElementRef(this);
            var instances = new List<ContextDependentInstance>();
            instances.AddRange(Bars.Select(b => ContextDependentInstance.Create(b, eref)));
            instances.AddRange(Panels.Select(p => ContextDependentInstance.Create(p, eref)));
            InstanceHelper.PlatformFactory.UpdateMachinings(eref, instances);

            // For an element that ModelHelper.IsLogiKalElement accepts, each bar whose Insert
            // returns true has its platform object fixed.
            bool isLogiKal = ModelHelper.IsLogiKalElement(this);
            foreach (var bar in Bars)
            {
                if (bar.Insert())
                {
                    if (isLogiKal)
                        bar.PlatformObject.Fix();
                }
            }

            // Geometric tools are written back under PLTOOL only when they changed. Nothing
            // happens if InitPlaneTools never created them.
            if (_GeometricPlaneTools?.DataChanged == true)
                BinaryDataFactory.WriteObject(DefinitionGenData, PLTOOL, _GeometricPlaneTools);

            var invalidBars = new List<IBar>();
            // A bar is shown as invalid when its definition is invalid or it has an open sealing
            // gap. Otherwise a disconnected bar is not shown and every other bar is shown as
            // regular.
            foreach (var it in Bars)
            {
                if (!it.IsDefinitionValid() || it.HasOpenSealingGap())
                {
                    it.SetRepresentation(RepresentationKind.Invalid);
                    invalidBars.Add(it);
                }
                else
                {
                    it.SetRepresentation(it.Status == BarStatus.Disconnected ? RepresentationKind.NotShown : RepresentationKind.Regular);
                }
            }
            // For each neighbouring bar, the most common distance from the panel to that bar alone
            // is computed. The distances are made distinct with MillimeterComparer, and Skip(1)
            // leaves any second value. Example: 10, 10, 12 gives {10, 12}, one value is left and
            // the panel is invalid. 10, 10 gives {10}, nothing is left and the panel stays valid.
            var invalidPanels = new HashSet<IPanel>();
            foreach (var panel in Panels)
            {
                if (panel.Surface != null)
                {
                    var offsets = ElementHelper.GetNeighbours(this, panel.Surface).
                    Select(b => ModelRequester.CalculateMostCommonDistance(panel, new List<IBar>() { b })).
                    Distinct(new MillimeterComparer()).Skip(1);
                    if (offsets.Count() > 0)
                    {
                        invalidPanels.Add(panel);
                    }
                }
            }
            // A panel without a surface is not shown, a panel flagged above is invalid, and every
            // other panel is regular.
            foreach (var panel in Panels)
            {
                if (invalidPanels.Contains(panel))
                    panel.SetRepresentation(RepresentationKind.Invalid);
                else
                    panel.SetRepresentation(panel.Surface != null ? RepresentationKind.Regular : RepresentationKind.NotShown);
            }
            PlatformObject?.InheritFileNames();
            int endTime = Environment.TickCount - startTime;
            Trace.WriteLine($"Element::Update: {endTime}");
        }

        #endregion // interface IElement

        /// <summary>
        /// Linear search over the Bars copy. A null id or no match returns null.
        /// </summary>
        public IBar GetBar(BarID id)
        {
            if (id == null)
                return null;

            foreach (var it in Bars)
            {
                if (it.Id == id)
                    return it;
            }
            return null;
        }

        public IBar AddBar(Axis axis, IBarVariantDefinition variantDefinition)
        {
            // Outside a batch, the library learns the definition before the bar exists, so the bar
            // can resolve its definition there.
            if(!_InUpdate)
                UpdateLibrary(variantDefinition.BarDefinition);
            // Non-static axes are only registered in the element,
            // Static axes are registered to platform now
            if (!axis.IsStatic)
                _Framework.AddAxis(axis);

            // Item numbers are reconciled among the existing bars before the new bar is created.
            ElevationHelper.UpdateItemNumbers(Bars, variantDefinition.BarDefinition);
            BarImpl bar = new BarImpl(variantDefinition, axis, this);
            var source = variantDefinition.BarDefinition.Source;
            if(source != null)
            {
                bar.SourceLibName = source.Name;
                bar.SourceLibDate = source.ChangeDate;
            }
            bar.Generate();
            // The new bar links to every panel that borders its axis on either side.
            foreach (var it in GetNeighbourPanels(axis, GlassAlignment.BOTH))
            {
                bar.UpdatePanelDependantChains(it);
            }
            // Outside a batch, each standalone add runs the full Update.
            if (!_InUpdate)
                EndUpdate();
            return bar;
        }

        public IPanel AddPanel(IPlanarSurface surface, IPanelDefinition panelDefinition)
        {
            if(!_InUpdate)
                UpdateLibrary(panelDefinition);
            // Non-static surfaces are only registered in the Element,
            // Static surfaces are registered to platform now
            if (!surface.IsStatic)
                _Framework.AddSurface(surface);
            // Unlike a bar, the panel is generated and inserted at once. For an element accepted
            // by ModelHelper.IsLogiKalElement, its platform object is also fixed when present.
            var panel = InstanceHelper.PlatformFactory.CreatePanel(panelDefinition, surface, this);
            panel.Generate();
            panel.Insert();
            if(ModelHelper.IsLogiKalElement(this))
            {
                if (panel.PlatformObject != null)
                    panel.PlatformObject.Fix();
            }
            var neighbourBars = from bar in ElementHelper.GetNeighbours(this, surface) select bar;
            // Bars found next to the new surface update their panel-dependent chains to the new
            // panel.
            foreach (var bar in neighbourBars.ToList())
            {
                bar.UpdatePanelDependantChains(panel);
            }
            if(!_InUpdate)
                EndUpdate();
            return panel;
        }

        public IFastener AddFastener(FastenerDefinition definition, Matrix3D matrix)
        {
            // ModelFactory receives an existing fastener whose definition matches apart from the
            // item number, or null. The matrix is applied only when it is given.
            var fastener = ModelFactory.Create(definition, this, 
                GetItemByDefinition(definition, true)) as IFastener;
            if (fastener != null && matrix != null)
            {
                fastener.Transformation = matrix;
            }
            // A fastener of a definition new to the element is built on the host at once, as a
            // panel is, so that the next one of that definition in the same update refers to it.
            if (fastener != null && fastener.PlatformObject == null)
                fastener.UpdateBody();
            // Item numbers are reconciled across all fasteners before the optional EndUpdate.
            UpdateItemNumber(definition);
            if(!_InUpdate)
                EndUpdate();
            return fastener;
        }

        /// <summary>
        /// At each instance, an exact definition match wins. With ignoreItemNumber, the instance's
        /// item number is cleared for a moment and the definition is compared with a copy of the
        /// request that also has no item number. The original number is restored on both paths.
        /// Example: an instance with item number 5 matches a request with item number 7 when
        /// everything else is equal. The first match in Fasteners order is returned.
        /// </summary>
        public IFastener GetItemByDefinition(FastenerDefinition definition, bool ignoreItemNumber)
        {
            if (definition == null)
                return null;
            var base1 = definition.Copy();
            FastenerDefinition.ChangeItemNumber(base1, PieceItemNumber.Empty);
            foreach (var instance in Fasteners)
            {
                if (instance.Definition == definition)
                    return instance;
                if(ignoreItemNumber)
                {
                    var itemNumber = instance.Definition.ItemNumber;
                    FastenerDefinition.ChangeItemNumber(instance.Definition, PieceItemNumber.Empty);
                    if(instance.Definition == base1)
                    {
                        FastenerDefinition.ChangeItemNumber(instance.Definition, itemNumber);
                        return instance;
                    }
                    FastenerDefinition.ChangeItemNumber(instance.Definition, itemNumber);
                }      
            }
            return null;
        }

        /// <summary>
        /// Returns true when any fastener outside exceptions, other than f, has the same definition
        /// as f. UpdateFasteners uses this to decide whether f is replaced, so that the others keep
        /// the old definition, or edited in place.
        /// </summary>
        private static bool IsSharedDefinitionUsed(IFastener f, 
            ICollection<IFastener> fasteners, ICollection<IFastener> exceptions)
        {
            foreach(var df in fasteners)
            {
                if (!exceptions.Contains(df) && f != df && df.Definition == f.Definition)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For each fastener, the merged definition is its own definition merged back with the new
        /// one, or the new one itself. Fasteners that are unchanged are skipped and left out of the
        /// result. With the same type, a definition shared outside the edited set forces a
        /// replacement at the same transformation. Otherwise the fastener is changed in place. A
        /// change of type always replaces the fastener. The returned list holds the fasteners that
        /// now carry the update.
        /// </summary>
        public ICollection<IFastener> UpdateFasteners(ICollection<IFastener> fasteners, 
            FastenerDefinition definition)
        {
            List<IFastener> newList = new List<IFastener>();

            // Finds the first element fastener outside exceptionList whose definition equals v, so
            // an edited fastener can share that definition object.
            IFastener FindBaseFastener(FastenerDefinition v, ICollection<IFastener> exceptionList)
            {
                foreach (var it in Fasteners)
                {
                    if (!exceptionList.Contains(it) && it.Definition == v)
                    {
                        return it;
                    }
                }
                return null;
            }

            foreach (var fastener in fasteners)
            {
                var merged = fastener.Definition.MergeBack(definition) ?? definition;
                if (fastener.Definition == merged)
                {
                    continue;
                }
                if (FastenerDefinition.TypesEqual(fastener.Definition, definition))
                {
                    if (IsSharedDefinitionUsed(fastener, Fasteners, fasteners))
                    {
                        // The transformation is copied before Remove, so the replacement lands
                        // where the old fastener was.
                        var trf = fastener.Transformation.Copy();
                        Remove(fastener);
                        IFastener f = AddFastener(merged, trf);
                        newList.Add(f);
                    }
                    else
                    {
                        var f = FindBaseFastener(merged, fasteners);
                        switch (fastener)
                        {
                        case ISingleFastener sf:
                            // With no fastener to share with, the merged definition is assigned
                            // directly. Otherwise the fastener takes the definition of the one
                            // found.
                            if (f == null)
                                sf.Definition = merged as SingleFastenerDefinition;
                            else
                                sf.UseDefinitionOf(f as ISingleFastener);
                            break;
                        case IMultiFastener mf:
                            if (f == null)
                                mf.Definition = merged as MultipleFastenerDefinition;
                            else
                                mf.UseDefinitionOf(f as IMultiFastener);
                            break;
                        }
                        newList.Add(fastener);
                    }
                }
                else
                {
                    var trf = fastener.Transformation.Copy();
                    Remove(fastener);
                    IFastener f = AddFastener(merged, trf);
                    newList.Add(f);
                }
            }
            UpdateItemNumber(definition);
            NotifyDefinitionChanged();
            return newList;
        }

        /// <summary>
        /// For each fastener, its definition is merged with the given one. When the merged
        /// definition and the current one are equal apart from the item number, the fastener takes
        /// the merged item number. Otherwise, a fastener that holds the given definition's item
        /// number has it cleared. Copies are compared, so clearing numbers for the comparison
        /// leaves the originals alone. A null merge result always falls to the second branch.
        /// </summary>
        void UpdateItemNumber(FastenerDefinition definition)
        {
            foreach (var fastener in Fasteners)
            {
                var mergedTo = fastener.Definition.MergeBack(definition);
                var base1 = mergedTo?.Copy();
                var base2 = fastener.Definition.Copy();
                if (base1 != null)
                    FastenerDefinition.ChangeItemNumber(base1, PieceItemNumber.Empty);
                FastenerDefinition.ChangeItemNumber(base2, PieceItemNumber.Empty);

                if (base1 == base2)
                {
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, mergedTo.ItemNumber);
                }
                else if (fastener.Definition.ItemNumber == definition.ItemNumber)
                {
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, PieceItemNumber.Empty);
                }
                fastener.RefreshItemNumber();
            }
        }

        /// <summary>
        /// Updates panel definition
        /// </summary>
        /// <param name="panel">Panel instance, one of this element panels</param>
        /// <param name="newDefinition">New definition</param>
        public void UpdatePanel(IPanel panel, IPanelDefinition newDefinition)
        {
            // The pattern only rejects null. Every bar then re-chains to the panel, not only its
            // neighbours, and EndUpdate is never called.
            if (panel is IPanel panelImpl)
            {
                panelImpl.Definition = newDefinition;
                if(!_InUpdate)
                    UpdateLibrary(newDefinition);
                foreach (var bar in Bars)
                {
                    bar.UpdatePanelDependantChains(panel);
                }
                NotifyDefinitionChanged();
            }
        }

        /// <summary>
        /// Evaluated lazily, so the panels are tested again on each enumeration. Panels without a
        /// surface are skipped. BOTH accepts a panel on either side; any other value accepts only
        /// panels whose reported side equals it.
        /// </summary>
        public IEnumerable<IPanel> GetNeighbourPanels(Axis ax, GlassAlignment side)
        {
            foreach (var it in Panels)
            {
                if (it.Surface != null &&
                    it.Surface.IsNeighbour(ax.AsLineSegment(), out GlassAlignment resultSide))
                {
                    if (resultSide == side || side == GlassAlignment.BOTH)
                        yield return it;
                }
            }
        }

        /// <summary>
        /// Linear search like GetBar. A null id or no match returns null.
        /// </summary>
        public IPanel GetPanel(PanelID panelId)
        {
            if (panelId == null)
                return null;

            foreach (var it in Panels)
            {
                if (it.Id == panelId)
                    return it;
            }
            return null;
        }

        public void SetCut(IBar bar, IBar border, BarCutParams cutParams)
        {
            bar.SetCut(border, cutParams);
            // Inside a batch, machining waits for the Update that EndUpdate runs.
            if (!_InUpdate)
                bar.UpdateMachinings();
        }

        #region Update

        /// <summary>
        /// Panels take the frame's face side, and then their bodies are built. Bar bodies follow.
        /// Each panel's Offset is then set to the most common distance to its neighbouring bars and
        /// its body is rebuilt, so panels are built twice. Fasteners come last.
        /// </summary>
        public override void UpdateBody()
        {
            foreach (var panel in this.Panels)
            {
                panel.SurfaceSide = FrameFaceSide;
            }

            foreach (var panel in this.Panels)
            {
                panel.UpdateBody();
            }
            foreach (var bar in this.Bars)
            {
                bar.UpdateBody();
            }
            // compute individual offsets of glass panels
            foreach (var panel in this.Panels)
            {
                var neighbourBars = ElementHelper.GetNeighbours(this, panel.Surface);
                Millimeter commonOffset = ModelRequester.CalculateMostCommonDistance(panel, neighbourBars.ToList());
                panel.Offset = commonOffset;
                panel.UpdateBody();
            }
            foreach (var item in this.Fasteners)
            {
                item.UpdateBody();
            }
        }

        /// <summary>
        /// Bars are machined before panels. Fasteners are not machined here.
        /// </summary>
        public override void UpdateMachinings()
        {
            foreach (var bar in Bars)
            {
                bar.UpdateMachinings();
            }
            foreach (var panel in this.Panels)
            {
                panel.UpdateMachinings();
            }
        }

        #endregion

        /// <summary>
        /// A null instance is ignored. For a bar, every other bar drops its machinings against it
        /// and its axis leaves the framework. For a panel, its surface leaves the framework. The
        /// library is rebuilt only after a bar or panel removal; removing a fastener leaves it
        /// untouched.
        /// </summary>
        public override void Remove(IInstanceRef instance)
        {
            if (instance == null)
                return;
            bool definitionChanged = false;
            switch(instance)
            {
            case IBar bar:
                definitionChanged = true;
                foreach (var otherBar in Bars)
                {
                    if(otherBar != bar)
                        otherBar.RemoveMachinings(bar);
                }
                if(bar.AxisId != null)
                    _Framework?.RemoveAxis(bar.AxisId);
                break;
            case IPanel panel:
                definitionChanged = true;
                if(panel.SurfaceId != null)
                    _Framework.RemoveSurface(panel.SurfaceId);
                break;
            default:
                break;
            }
            base.Remove(instance);
            if (definitionChanged)
                UpdateLibrary();
        }

        /// <summary>
        /// A platform object that is a child of this element is released and removed. One that is
        /// the framework's native object clears the framework. Any other entity is matched against
        /// split tools, whose splits are deleted from all bars, and cut plane tools, whose cut
        /// planes are cleared from every bar. Listeners are notified only when something was
        /// removed, and the same flag is returned.
        /// </summary>
        public bool DeleteEntity(IPlatformEntity entity)
        {
            if (entity == null)
                return false;
            var removed = false;
            if (entity is IPlatformObject platformObject)
            {
                var child = ModelRequester.FindChild(this, platformObject);
                if (child == null)
                {
                    // Find axis/surface not used in child instances
                    if (_Framework.NativeObject == platformObject.NativeObject)
                    {
                        _Framework.Clear();
                        removed = true;
                    }
                }
                else
                {
                    child.PlatformObject.Release();
                    Remove(child);
                    removed = true;
                }
            }
            else
            {
                var st = SplitTools.FirstOrDefault(t => t.PlatformEntity == entity.NativeObject);
                if (st != null)
                {
                    DeleteSplits(st.Id);
                    removed = true;
                }

                var cpt = CutPlaneTools.FirstOrDefault(t => t.PlatformEntity == entity.NativeObject);
                if (cpt != null)
                {
                    foreach (var bar in Bars)
                    {
                        // bar cutouts to its planes are removed
                        bar.ClearCutPlane(cpt.Id);
                    }
                    removed = true;
                }

                // Tools are released only after the bar data that refers to them has been cleaned
                // up.
                st?.Release();
                cpt?.Release();
            }
            if (removed)
                NotifyDefinitionChanged();
            return removed;
        }

        protected void NotifyDefinitionChanged()
        {
            // With the null-conditional invoke, the hash is computed only when there is a
            // subscriber.
            OnDefinitionChanged?.Invoke(this, CalculateDefinitionHash());
        }

        public void SplitBar(IBar bar, Plane plane, BarPlaneSplit barSplit)
        {
            // A null bar is ignored.
            if (bar != null)
                bar.Split(barSplit, plane);
        }

        public void UpdateSplit(IBar bar, BarPlaneSplit barSplit)
        {
            // Throws InvalidOperationException when the bar has no split from that source.
            if (bar.HasSplit(barSplit.SourceId))
            {
                bar.UpdateSplit(barSplit);
            }
            else
            {
                throw new InvalidOperationException($"split not found");
            }
        }

        /// <summary>
        /// Recomputes the position of every split on every bar. For a plane split, the plane comes
        /// from its split tool and is cached per source id, including absent tools cached as null,
        /// so each tool is looked up once. The position is where the route line meets the plane.
        /// For an axis split, it is the connection vertex with the bar whose id has the same value
        /// as the source. With no position, the split is deleted; otherwise its signed distance
        /// from the route start is stored. Any other split kind throws.
        /// </summary>
        void UpdateBarSplits()
        {
            var switchedSplits = new Dictionary<BarSplitSourceID, Plane>();
            foreach (var bar in Bars)
            {
                // The splits are copied first, because DeleteSplit and UpdateSplit change the
                // bar's splits during the loop.
                foreach (var data in new List<BarSplitData>(bar.GetSplits()))
                {
                    var split_pos = Point3D.Null;
                    bool switchCaps = false;
                    if (data is BarPlaneSplit splitPlane)
                    {
                        if (!switchedSplits.TryGetValue(splitPlane.SourceId, out Plane ppl))
                        {
                            ppl = GetSplitTool(splitPlane.SourceId)?.Geometry;
                            switchedSplits.Add(splitPlane.SourceId, ppl);
                        }
                        if (ppl != null)
                        {
                            split_pos = Helper.LinePlaneIntersection(bar.Route.Start, bar.Route.Direction, ppl);
                            // Caps switch when the bar runs against the plane normal. Example:
                            // direction (1,0,0) and normal (-1,0,0) give -1 < 0, so switchCaps is
                            // true.
                            switchCaps = bar.Route.Direction.ScalarProduct(ppl.Normal.AsUnitVector()) < 0;
                        }
                    }
                    else if (data is BarAxisSplit splitBar)
                    {
                        var other = GetBar(new BarID(splitBar.SourceId.Value));
                        if (other != null)
                            split_pos = other.Route.GetConnectionVertex(bar.Route);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                    if (split_pos.IsNull())
                    {
                        bar.DeleteSplit(data.SourceId);
                    }
                    else
                    {
                        Millimeter rd = bar.Route.SignedDistanceToStart(split_pos);
                        bar.UpdateSplit(data.SourceId, rd, switchCaps);
                    }
                }
            }
        }

        public void DeleteSplits(BarSplitSourceID id)
        {
            // Removes that source's split from every bar that has it.
            foreach (var bar in Bars)
            {
                if (bar.HasSplit(id))
                    DeleteSplit(bar, id);
            }
        }

        public void DeleteSplit(IBar bar, BarSplitSourceID id)
        {
            if (bar.HasSplit(id))
            {
                bar.DeleteSplit(id);
            }
        }

        public IDictionary<IBar, BarPlaneSplit> GetPlaneSplits(BarSplitSourceID id)
        {
            // Returns null, not an empty dictionary, when no bar has the split. Throws when a
            // matching split is not a plane split.
            IDictionary<IBar, BarPlaneSplit> res = null;
            foreach (var bar in Bars)
            {
                if (bar.HasSplit(id))
                {
                    if (res == null)
                        res = new Dictionary<IBar, BarPlaneSplit>();
                    var split = bar.GetSplit(id) as BarPlaneSplit ?? throw new InvalidOperationException();
                    res.Add(bar, split);
                }
            }
            return res;
        }
        public ICollection<BarPlaneSplit> GetPlaneSplits(IBar bar)
        {
            return bar.GetSplits().OfType<BarPlaneSplit>().ToList();
        }

        public void DeletePlaneSplits(IBar bar)
        {
            bar.DeletePlaneSplits();
        }

        public Axis FindAxis(BarSplitSourceID sid)
        {
            // Builds an AxisID from the split source's value. Returns null when there is no
            // framework.
            return Framework?.GetAxis(new AxisID(sid.Value));
        }
        
        public IReadOnlyCollection<ISplitTool> SplitTools
        {
            get 
            {
                // Each access makes sure the tool lists have been loaded.
                InitPlaneTools();
                return _SplitTools;
            }
        }
        public IReadOnlyCollection<ICutPlaneTool> CutPlaneTools 
        {
            get
            {
                InitPlaneTools();
                return _CutPlaneTools;
            }
        }

        private void InitPlaneTools()
        {
            // Loading is skipped when there is no platform object or when either list already
            // holds a tool. Platform tools come first, then the geometric tools stored under
            // PLTOOL.
            if (PlatformObject == null || _SplitTools.Count > 0 || _CutPlaneTools.Count > 0)
                return;

            foreach (var st in PlatformObject.GetSplitTools())
            {
                _SplitTools.Add(st);
            }
            foreach (var cpt in PlatformObject.GetCutPlaneTools())
            {
                _CutPlaneTools.Add(cpt);
            }
            // When PLTOOL holds no data, an empty PlaneTools is created, so _GeometricPlaneTools
            // is set after a load.
            _GeometricPlaneTools = BinaryDataFactory.ReadObject<PlaneTools>(DefinitionGenData, PLTOOL)
                ?? new PlaneTools();
            _SplitTools.AddRange(_GeometricPlaneTools.SplitTools);
            _CutPlaneTools.AddRange(_GeometricPlaneTools.CutPlaneTools);
        }

        public ICutPlaneTool CreateCutPlaneTool(object planarEntity)
        {
            // The boolean tells the platform which tool kind to build: false for a cut tool, true
            // for a split tool.
            var res = PlatformObject.CreateBarWorkTool(planarEntity, false) as ICutPlaneTool;
            // The lists load before the new tool is added. Otherwise the non-empty list would make
            // InitPlaneTools skip the stored tools later.
            InitPlaneTools();
            _CutPlaneTools.Add(res);
            return res;
        }

        public ISplitTool CreateSplitTool(object planarEntity)
        {
            var res = PlatformObject.CreateBarWorkTool(planarEntity, true) as ISplitTool;
            InitPlaneTools();
            _SplitTools.Add(res);
            return res;
        }

        public ICutPlaneTool CreateCutPlaneTool(Plane plane)
        {
            var tool = new CutPlaneTool(plane);
            InitPlaneTools();
            _CutPlaneTools.Add(tool);
            // Geometric tools also join _GeometricPlaneTools, so that Update persists them under
            // PLTOOL.
            _GeometricPlaneTools.Add(tool);
            return tool;
        }

        public ISplitTool CreateSplitTool(Plane plane)
        {
            var tool = new SplitTool(plane);
            InitPlaneTools();
            _SplitTools.Add(tool);
            _GeometricPlaneTools.Add(tool);
            return tool;
        }

        public ICutPlaneTool GetCutTool(CutPlaneID cpid)
        {
            return CutPlaneTools.FirstOrDefault(t => t.Id == cpid);
        }

        public ISplitTool GetSplitTool(BarSplitSourceID sid)
        {
            return SplitTools.FirstOrDefault(t => t.Id == sid);
        }

        public void SetNotch(IBar latchBar, IBar notchBar, BarLNWorkParameters barWorkParameters)
        {
            // Both halves come from one parameter object. The notch bar refers to the latch bar,
            // and the latch bar refers to the notch bar.
            notchBar.SetNotch(latchBar, barWorkParameters.GetNotchParameters());
            latchBar.SetLatch(notchBar, barWorkParameters.GetLatchParameters());
        }

        public BarLNWorkParameters GetLNWorkParams(IBar latchBar, IBar notchBar)
        {
            var nParams = notchBar.GetNotch(latchBar);
            var lParams = latchBar.GetLatch(notchBar);
            // Returns null only when neither side has parameters. When one side alone has them,
            // the other half is null.
            return (nParams == null && lParams == null) ? null : new BarLNWorkParameters(nParams, lParams);
        }

        public Millimeter GetMaxPanelThickness(Axis route, GlassAlignment alignment)
        {
            // ignoring element thickness for LogiKal
            if (ModelHelper.IsLogiKalElement(this))
                return Millimeter.Null;

            // Returns the largest definition thickness among the panels next to the route on the
            // given side.
            var neighbourPanels = GetNeighbourPanels(route, alignment);
            if (!neighbourPanels.Any())
                return null;
            return neighbourPanels.Max(p => p.Definition.Thickness);
        }

        /// <summary>
        /// Retrieves instance of child platform object
        /// </summary>
        public override IInstanceRef CreateChildInstance(IPlatformObject platformObject)
        {
            // Bars in Snapshot or Disconnected state are matched against the framework. With an
            // axis, they become Managed and take the framework axis as their route when the two
            // are equal. Without one, they become Disconnected and are shown as deactivated. A
            // panel without a surface is also deactivated.
            var result = base.CreateChildInstance(platformObject);
            switch (result)
            {
            case IBar bar:
                if (bar.Status == BarStatus.Snapshot || bar.Status == BarStatus.Disconnected)
                {
                    var axis = _Framework?.GetAxis(bar.AxisId);
                    if (axis == null)
                        bar.UpdateStatus(BarStatus.Disconnected);
                    else
                    {
                        bar.UpdateStatus(BarStatus.Managed);
                        if(axis.IsEqualTo(bar.Route))
                            bar.UpdateRoute(axis);
                    }
                }
                if (bar.Status == BarStatus.Disconnected)
                    bar.SetRepresentation(RepresentationKind.Deactivated);
                break;
            case IPanel panel:
                if (panel.Surface == null)
                    panel.SetRepresentation(RepresentationKind.Deactivated);
                break;
            }
            return result;
        }

        public override void CompleteCreating()
        {
        }

        public CutClassLib CutClassLib => _Library.CutClassLib;

        public IProfileItemNumbersDBReader ProfileItemNumbers { get; }

        public IPieceItemNumbersDBReader<FastenerDefinition> FastenerItemNumbers { get; }

        public void ChangeAxis(IBar bar, Axis newAxis)
        {
            // The new axis is oriented first. For left and right facade bars, an axis without
            // alignment is flipped to follow the old direction, and an aligned one is flipped when
            // BarDefinition.IsInverted says so. Other bars flip when a set alignment changes.
            var oldAxis = bar.Route;
            if(bar.Definition.Type == BarDefinitionType.ElementFassadeLeft ||
               bar.Definition.Type == BarDefinitionType.ElementFassadeRight)
            {
                if(newAxis.Alignment == AxisAlignment.None)
                {
                    if(oldAxis.Direction.ScalarProduct(newAxis.Direction) < 0.0)
                        newAxis = newAxis.InvertedCopy();
                }
                else if(BarDefinition.IsInverted(bar.Definition.Type, newAxis.Alignment))
                    newAxis = newAxis.InvertedCopy();
            }
            else if(oldAxis.Alignment != AxisAlignment.None && oldAxis.Alignment != newAxis.Alignment)
            {
                newAxis = newAxis.InvertedCopy();
            }

            // Partner machinings are saved only when the geometry really changes. Partners whose
            // connection type changes first drop their machinings against this bar, and this bar
            // drops its own against them.
            bool topologyChanged = !oldAxis.IsEqualTo(newAxis);

            // save machining parameters of other bars first
            var otherParms = new List<Tuple<IBar, BarMachiningParameters>>();
            if (topologyChanged)
            {
                foreach (var b in bar.GetPartnerBars())
                {
                    if(!CheckTopology(oldAxis, newAxis, b.Route))
                    {
                        b.RemoveMachinings(bar);
                        bar.RemoveMachinings(b);
                    }
                    otherParms.Add(new Tuple<IBar, BarMachiningParameters>(b, b.GetMachiningParameters(bar)));
                }
            }

            // now with this bar
            var parms = bar.GetMachiningParameters(null);

            // The old axis leaves the framework before the new one is added, and the bar is then
            // pointed at the new axis id. Bar types other than BarImpl throw ArgumentException.
            _Framework.RemoveAxis(bar.AxisId);
            _Framework.AddAxis(newAxis);

            if (bar is BarImpl barImpl)
                barImpl.SetAxis(newAxis.Id);
            else
                throw new ArgumentException("unknown bar type");

            foreach (var panel in GetNeighbourPanels(newAxis, GlassAlignment.BOTH))
            {
                bar.UpdatePanelDependantChains(panel);
            }

            if (topologyChanged)
            {
                // When the new direction opposes the old one, plane cuts are inverted. Example:
                // old (1,0,0) and new (-1,0,0) give -1 < 0. Partners are then re-machined from
                // their saved parameters.
                bar.RemoveMachinings();
                // we must sync axis and machinings
                if (oldAxis.Direction.ScalarProduct(newAxis.Direction) < 0.0)
                    parms.InvertPlaneCuts();
                var cutClassList = bar.GetCutClasses();
                bar.ApplyMachinings(parms, cutClassList, false, false);

                foreach (var item in otherParms)
                {
                    item.Item1.RemoveMachinings(bar);
                    var otherCutList = item.Item1.GetCutClasses();
                    item.Item1.ApplyMachinings(item.Item2, otherCutList, false, false);
                }
            }

            NotifyDefinitionChanged();
        }

        /// <summary>
        /// Returns true only when the partner's connection type is the same for the old and the new
        /// axis and is not an L join. An L join therefore always counts as changed, and its
        /// machinings are dropped.
        /// </summary>
        private bool CheckTopology(Axis oldAxis, Axis newAxis, Axis partnerAxis)
        {
            var ot = Axis.GetConnectionType(partnerAxis, oldAxis);
            var nt = Axis.GetConnectionType(partnerAxis, newAxis);

            if (ot != AxisJoinType.LJoin && ot == nt)
                return true;
            return false;
        }

        public void ChangeSurface(IPanel panel, IPlanarSurface newSurface)
        {
            // Only a null panel is rejected. The framework receives the new surface together with
            // the panel's current surface id before the panel takes the new surface.
            if (panel == null)
                throw new ArgumentException("unknown panel type");

            _Framework.AddSurface(newSurface, panel.SurfaceId);
            panel.Surface = newSurface;

            // Bars next to the new surface update their chains to this panel.
            foreach (var bar in ElementHelper.GetNeighbours(this, newSurface))
            {
                bar.UpdatePanelDependantChains(panel);
            }

            NotifyDefinitionChanged();
        }

        public void ConnectBars(ICollection<IBar> bars)
        {
            // Every bar must be Managed. The framework then builds one axis from all routes. The
            // first bar becomes the connector and the others are removed.
            if(bars.Any(b => b.Status != BarStatus.Managed))
                throw new Exception("only managed bars can be connected");
            var allAxes = bars.Select(b => b.Route).ToList();
            var newAxis = _Framework.CreateAxis(allAxes);

            IBar connector = bars.First();
            var secondary = bars.Skip(1).ToList();
            var otherParms = new List<Tuple<IBar, BarMachiningParameters>>();
            var parmsList = new List<BarMachiningParameters>();
            // For each secondary bar, its own parameters drop entries for partners whose topology
            // changes. Partners whose topology is kept have their parameters moved from the
            // secondary bar to the connector. Plane cuts are inverted when the secondary bar runs
            // against the new axis.
            foreach (var b in secondary)
            {
                if(!(b is BarImpl bar))
                    throw new Exception("unknown bar type");
                var sparms = bar.GetMachiningParameters(null);

                foreach (var partner in bar.GetPartnerBars())
                {
                    if (!CheckTopology(b.Route, newAxis, partner.Route)) {
                        sparms.Remove(partner.Id);
                    }
                    else
                    {
                        var parms = partner.GetMachiningParameters(b);
                        parms.Replace(b.Id, connector.Id);
                        otherParms.Add(new Tuple<IBar, BarMachiningParameters>(partner, parms));
                    }
                }

                if (b.Route.Direction.ScalarProduct(newAxis.Direction) < 0.0)
                    sparms.InvertPlaneCuts();
                parmsList.Add(sparms);
            }
            // The parameters are captured before Remove, because Remove strips machinings that
            // refer to the removed bar.
            foreach (var b in secondary)
            {
                Remove(b);
            }
            // The connector takes the new axis first. Its collected parameters and the partners'
            // parameters are then applied on top.
            ChangeAxis(connector, newAxis);
            foreach (var item in parmsList)
            {
                var cutClassList = connector.GetCutClasses();
                connector.ApplyMachinings(item, cutClassList, false, false);
            }
            foreach (var item in otherParms)
            {
                var cutClassList = item.Item1.GetCutClasses();
                item.Item1.ApplyMachinings(item.Item2, cutClassList, false, false);
            }
            NotifyDefinitionChanged();
        }

        public void ConnectPanels(ICollection<IPanel> panels)
        {
            var allSids = panels.Select(p => p.SurfaceId).ToList();
            // The combined surface comes from every panel's surface id. A failure throws before
            // any panel is removed.
            IPlanarSurface newSurface = _Framework.CreateSurface(allSids);
            if (newSurface == null)
                throw new Exception("Failed to combine selected aurfaces");

            // The panels after the first are removed, and the first one takes the combined
            // surface.
            foreach (var panel in panels.Skip(1))
            {
                Remove(panel);
            }

            ChangeSurface(panels.First(), newSurface);
            NotifyDefinitionChanged();
        }

        public BarDefinition GetDefinition(IBarPlatformObject bar)
        {
            // A bar definition is looked up by id and version id, a panel definition by id only. A
            // null platform object passes null ids.
            return _Library.Get(bar?.DefinitionId, bar?.DefinitionVersionId);
        }

        public PanelDefinition GetDefinition(IPanelPlatformObject panel)
        {
            return _Library.Get(panel?.DefinitionId);
        }

        public virtual ICollection<AxisID> GetUsedAxisIds(bool barAxesOnly)
        {
            // Returns the axis ids of the bars that have an axis.
            return Bars.Select(bar => bar.AxisId).Where(id => id != null).ToList();
        }

        public IExternalDefinitionData ExternalData
        {
            get { return _ExternalData; }
            // The setter persists its value at once: null clears the LPROJ entry, and any other
            // value is written there as LogiElementDefinitionData.
            set
            {
                _ExternalData = value;
                if (_ExternalData == null)
                    DefinitionGenData.Clear(LPROJ);
                else
                {
                    BinaryDataFactory.WriteObject(DefinitionGenData, LPROJ, 
                        _ExternalData as LogiElementDefinitionData);
                }
            }
        }
    }
}
