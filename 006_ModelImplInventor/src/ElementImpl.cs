/*
 * Wraps an Inventor assembly that holds bars, panels and fasteners, and keeps them consistent with
 * a framework of axes and surfaces plus a definition library stored in the assembly's gen data.
 * Adding or changing a bar or panel first refreshes that library, then updates the framework and
 * creates or changes the instance, then trims neighbouring panels and refreshes dependant chains.
 * Most changes end with NotifyDefinitionChanged, which raises an event carrying a hash built from
 * the child occurrences. BeginUpdate and EndUpdate bracket a batch: while _InUpdate is set,
 * AddBar, AddPanel and UpdatePanel skip the library rebuild, and EndUpdate runs one full Update
 * and one rebuild. Update recomputes axes, routes, splits, bodies, machinings and appearances in
 * that order, and also updates nested element assemblies. Split tools and cut planes are found
 * through ids saved in the gen data of work planes or faces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.DB;
using Model.Impl.Inventor.Fastener;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;

using Inventor;

using NativeOccurrence = Inventor.ComponentOccurrence;
using Plane = PRIBEREN.NetMath.Plane;


namespace Model.Impl.Inventor
{
    public partial class ElementImpl : GroupImpl, IElement
    {
        /// <summary>
        /// Gen data key under which UpdateLibrary stores the serialized library buffer.
        /// </summary>
        private const string LIBRARY = "LIBRARY";

        #region Static

        /// <summary>
        /// Enumerated lazily, so the occurrences are read only while the caller iterates. A new
        /// wrapper is created for each direct child occurrence classified as Element; Update
        /// disposes each wrapper once it has updated it.
        /// </summary>
        public static IEnumerable<ElementImpl> GetElementDefinitions(AssemblyComponentDefinition definition)
        {
            var allObj = definition.Occurrences;
            foreach (ComponentOccurrence element in allObj)
            {
                if (InvOccurenceDefinition.GetComponentType(element.Definition) == ElementComponentType.Element)
                    yield return new ElementImpl(element.Definition as AssemblyComponentDefinition);
            }
        }

        #endregion

        #region Library

        private DocumentEvents _FrameworkDocumentEvents;
        private AssemblyEvents _Events;
        /// <summary>
        /// UpdateLibrary never replaces this object. It reloads it in place through ReadBuffer, so
        /// the readonly reference stays valid.
        /// </summary>
        private readonly PanelBarDefLibrary _Library;
        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate. While it is set, AddBar, AddPanel and
        /// UpdatePanel skip UpdateLibrary, but UpdateBar still calls it.
        /// </summary>
        private bool _InUpdate;
        /// <summary>
        /// Holds the axes and surfaces that bars and panels are built on. DeleteEntity sets it to
        /// null when its occurrence is deleted, so the members that use ?. tolerate a missing
        /// framework. AddBar, AddPanel and the panel branch of Remove dereference it directly.
        /// </summary>
        private ElementFrameworkImpl _Framework;
        internal readonly Dictionary<BarID, Axis> _InitialDynamicAxis;

        internal PanelBarDefLibrary Library
        {
            get
            {
                return _Library;
            }
        }

        #endregion

        

        /// <summary>
        /// Builds a string from the frame face side and one code per recognised child occurrence.
        /// Example: inner side with a bar then a panel gives "E:I." + "BA" + bar hash + "PA" +
        /// panel hash. Returns an empty string when there are no occurrences.
        /// </summary>
        protected override string CalculateDefinitionHash()
        {
            var occurrences = InvOccurence.Definition.GetOccurences();

            if (occurrences == null || occurrences.Count == 0)
            {
                return "";
            }

            string res = "E:";

            // FrameFaceSide falls back to 0 without a framework, so anything other than inner
            // writes "O.".
            res += FrameFaceSide == PanelSide.inner ? "I." : "O.";

            foreach (var occ in occurrences)
            {
                var type = Model.Impl.Inventor.PlatformObjects.
                    InvOccurenceDefinition.GetComponentType(occ.Definition);
                // The already computed type is passed on, so GetOccurence does not classify the
                // occurrence again.
                var instance = GetOccurence(occ, type);

                switch (type)
                {
                    case ElementComponentType.Bar:
                        res += "BA";
                        break;
                    case ElementComponentType.Panel:
                        res += "PA";
                        break;
                    case ElementComponentType.FastenerPiece:
                        res += "FP";
                        break;
                    // Occurrences of type Fastener, and any other type, fall here and add nothing
                    // to the hash. Only FastenerPiece is coded for fasteners.
                    default:
                        type = ElementComponentType.Undefined;
                        break;
                }

                // The two-letter code has already been appended. The definition hash is added only
                // when the occurrence maps to a known instance, so an unmatched bar contributes
                // just "BA".
                if (type != ElementComponentType.Undefined && instance != null)
                {
                    res += GetComponentDefinitionHash(occ);
                }
            }

            return res;
        }

        /// <summary>
        /// Standard switches the occurrence back to its proxy appearance. Every other kind looks up
        /// a matching asset in the parent document; when none is found, the current appearance is
        /// left unchanged.
        /// </summary>
        private void SetRepresentation(NativeOccurrence occurence, Helpers.RepresentationKind representationKind)
        {
            if (representationKind == Helpers.RepresentationKind.Standard)
            {
                occurence.AppearanceSourceType = AppearanceSourceTypeEnum.kProxyAppearance;
            }
            else
            {
                Asset asset = Helpers.AssetChooser.GetAsset(occurence.Parent.Document as global::Inventor.Document, representationKind);
                if (asset != null)
                {
                    occurence.Appearance = asset;
                }
            }
        }

        /// <summary>
        /// Resolves a definition from instance gen data: first by bar definition id and version,
        /// then, if that finds nothing, by panel definition id. Null gen data yields null.
        /// </summary>
        internal IInstanceDefinition GetDefinition(IGenData gen)
        {
            if (gen == null)
            {
                return null;
            }
            var def = _Library.Get(BarImpl.GetDefinitionID(gen, "DefinitionID"), BarImpl.GetDefinitionVersionID(gen, "DefinitionVersionID"));
            if (def != null)
            {
                return def;
            }

            return _Library.Get(PanelImpl.GetDefinitionID(gen));
        }


        public IElementFramework Framework
        {
            get { return _Framework; }
        }

        /// <summary>
        /// Bars, Panels and Fasteners each filter Instances into a new list on every access. The
        /// result is a snapshot that later additions or removals do not change.
        /// </summary>
        public ReadOnlyCollection<IBar> Bars
        {
            get { return new ReadOnlyCollection<IBar>(this.Instances.OfType<IBar>().ToList()); }
        }

        public ReadOnlyCollection<IPanel> Panels
        {
            get { return new ReadOnlyCollection<IPanel>(this.Instances.OfType<IPanel>().ToList()); }
        }

        public ReadOnlyCollection<IFastener> Fasteners
        {
            get { return new ReadOnlyCollection<IFastener>(this.Instances.OfType<IFastener>().ToList()); }
        }

        public PanelSide FrameFaceSide
        {
            // Without a framework this yields the enum member whose value is 0.
            get { return _Framework?.PanelSide ?? 0; }
        }

        public ReadOnlyCollection<IBarDefinition> BarDefinitions
        {
            // Null, not an empty collection, when the library, its main folder or its bar list is
            // missing.
            get { return _Library?.MainFolder?.Bars != null ? new ReadOnlyCollection<IBarDefinition>(_Library.MainFolder.Bars.Cast<IBarDefinition>().ToList()) : null; }
        }

        /// <summary>
        /// Rebuilds a library from the definitions of the current bars and panels. An optional
        /// definition that no instance uses yet is added too. The gen data buffer and _Library are
        /// rewritten only when the rebuilt library differs from the current one.
        /// </summary>
        private void UpdateLibrary(IGroupDefinition newDefinition = null)
        {
            var l = new PanelBarDefLibrary();
            foreach (var b in Bars)
            {
                l.Add(b.Definition as BarDefinition);
            }
            foreach (var p in Panels)
            {
                l.Add(p.Definition as PanelDefinition);
            }
            if (newDefinition is BarDefinition nbdef)
            {
                l.Add(nbdef);
            }
            else if (newDefinition is PanelDefinition npdef)
            {
                l.Add(npdef);
            }

            if (!l.IsEqualTo(_Library))
            {
                string buffer = l.GetBuffer();
                DefinitionGenData.Set(LIBRARY, buffer);
                _Library.ReadBuffer(buffer);
            }
        }

        /// <summary>
        /// Requires a framework when asDynamic is false. The library is refreshed first, unless
        /// inside a batch, so it already holds the new bar's definition when the bar is created.
        /// Dynamic bars do not register their axis in the framework.
        /// </summary>
        public IBar AddBar(bool asDynamic, Axis axis, IBarVariantDefinition variantDefinition)
        {
            if (!_InUpdate)
            {
                UpdateLibrary(variantDefinition.BarDefinition);
            }
            if (!asDynamic)
            {
                _Framework.AddAxis(axis);
            }
            // Item numbers of existing bars are adjusted for the incoming definition before the
            // new bar is constructed.
            ElementHelper.UpdateItemNumbers(Bars, variantDefinition.BarDefinition);
            BarImpl newbar = new BarImpl(variantDefinition, axis, asDynamic, this);
            PersistBarData(newbar);
            // Every panel on either side of the new axis is trimmed by the new route, and the
            // bar's chains that depend on that panel are refreshed.
            var panels = GetNeighbourPanels(axis);
            if (panels != null)
            {
                foreach (var panel in panels)
                {
                    panel.SetTrim(newbar.Route);
                    newbar.UpdatePanelDependantChains(in panel);
                }
            }
            NotifyDefinitionChanged();
            // Marks the assembly definition as an Element, so GetElementDefinitions of an
            // enclosing element classifies it that way.
            InvOccurence.Definition.SetComponentType(ElementComponentType.Element);
            return newbar;
        }

        /// <summary>
        /// Writes the axis id (when the bar has one), the bar id and the variant into the bar
        /// occurrence's gen data. If OccGenData returns null, nothing is saved.
        /// </summary>
        private static void PersistBarData(BarImpl bar)
        {
            IGenData genData = bar.OccGenData(true);
            if (genData == null)
            {
                return;
            }
            var axId = bar.AxisId;
            if (axId != null)
                axId.Save(genData);
            bar.Id.Save(genData);
            bar.Variant.Save(genData);
        }

        /// <summary>
        /// Starts a batch of changes. EndUpdate must follow, because it clears the flag and
        /// performs the deferred Update and library rebuild.
        /// </summary>
        public void BeginUpdate()
        {
            _InUpdate = true;
        }

        /// <summary>
        /// A null id returns before anything changes. An unknown id returns after the library has
        /// already been refreshed with the new definition.
        /// </summary>
        public void UpdateBar(BarID id, IBarVariantDefinition variantDefinition, bool invertAxis)
        {
            if (id == null)
            {
                return;
            }
            UpdateLibrary(variantDefinition.BarDefinition);
            var bar = GetBar(id) as BarImpl;
            if (bar == null)
            {
                return;
            }
            ElementHelper.UpdateItemNumbers(Bars, variantDefinition.BarDefinition);
            // Compared before the variant is replaced, because the branch below depends on whether
            // the bar definition itself changes or only its variant.
            bool definitionIdChanged = bar.Definition.Id != variantDefinition.BarDefinition.Id;
            if (invertAxis)
            {
                // The framework axis is inverted first, and then the route is recomputed with the
                // inversion flag.
                if (bar.AxisId != null)
                {
                    Framework.InvertAxis(bar.AxisId);
                }
                bar.UpdateRoute(true);
            }
            // Same definition: only the variant is swapped, and every bar drops its cut against
            // this bar so the cut is computed again.
            if (!definitionIdChanged)
            {
                bar.Variant = variantDefinition;
                foreach (var b in Bars)
                {
                    b.InvalidateCut(bar, null);
                }
            }
            else
            {
                // Different definition: machining parameters and cut classes are read before the
                // variant changes, then reapplied to the new definition. Panels beside the route
                // are trimmed again.
                var oldMP = bar.GetMachiningParameters();
                var oldCuts = bar.GetCutClasses();
                bar.Variant = variantDefinition;
                bar.ApplyMachinings(oldMP, oldCuts, false);
                var panels = GetNeighbourPanels(bar.Route);
                if (panels != null)
                {
                    foreach (var panel in panels)
                    {
                        panel.SetTrim(bar.Route);
                    }
                }
            }
            PersistBarData(bar);
            NotifyDefinitionChanged();
        }

        /// <summary>
        /// The flag is cleared before Update. UpdateLibrary is then called without a new
        /// definition, so the library matches exactly the instances that remain after the batch.
        /// </summary>
        public void EndUpdate()
        {
            _InUpdate = false;
            Update();
            UpdateLibrary();
        }

        /// <summary>
        /// Gen data key holding the framework's surface alignment key from the previous Update.
        /// </summary>
        private const string SURFACEALIGNMENT = "SurfaceAlignmentKey";
        /// <summary>
        /// Decides whether axes must be inverted by comparing the old and new alignment keys.
        /// </summary>
        private bool IsAxisInversionRequired(string oldKey, string newKey)
        {
            // Parses a key such as "3-1_5-0" into {3: true, 5: false}. Pairs that do not hold two
            // integers are skipped, any value other than 1 means false, and a repeated axis keeps
            // its last value.
            IDictionary<int, bool> ToDictionary(string key)
            {
                var item = new Dictionary<int, bool>();
                var pairs = key.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var p in pairs)
                {
                    var pair = p.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    int axis, value;
                    if (pair.Length == 2 && int.TryParse(pair[0], out axis) && int.TryParse(pair[1], out value))
                    {
                        item[axis] = value == 1;
                    }
                }
                return item;
            }
            // Without both keys, for example on the first Update when nothing is stored yet, no
            // inversion is requested.
            if (oldKey == null || newKey == null)
            {
                return false;
            }
            var oldAxes = ToDictionary(oldKey);
            var newAxes = ToDictionary(newKey);
            // Axes present in only one key are ignored. Example: old "3-1_5-0" and new "3-0_5-0"
            // return true because axis 3 flipped; old "3-1" and new "4-0" return false.
            foreach (var ax in oldAxes)
            {
                if (newAxes.ContainsKey(ax.Key) && newAxes[ax.Key] != ax.Value)
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Full recomputation, done in this order: framework axes, bar routes, splits, bodies,
        /// machinings, the change event, appearances, and then nested element assemblies.
        /// </summary>
        public override void Update()
        {
            var invertAxis = false;
            if (_Framework != null)
            {
                var oldKey = DefinitionGenData.Get(SURFACEALIGNMENT, (string)null);
                var newKey = _Framework.SurfaceAlignmentKey;
                invertAxis = IsAxisInversionRequired(oldKey, newKey);
                // The new key is stored before the axes are updated, so the next Update compares
                // against this state.
                DefinitionGenData.Set(SURFACEALIGNMENT, newKey);
                _Framework.UpdateAxes(GetAxisIds(), invertAxis);
            }
            // A snapshot array is iterated here because route updates may alter the instance
            // collection.
            foreach (var b in Bars.ToArray())
            {
                b.UpdateRoute(invertAxis);
            }
            UpdateBarSplits();

            UpdateBody();
            UpdateMachinings();
            NotifyDefinitionChanged();
            List<IBar> bars_idel = new List<IBar>();
            foreach (var b in Bars)
            {
                var nat = ComponentHelper.GetComponentOccurrence(b);
                if (nat != null)
                {
                    // A bar with an invalid definition or an open sealing gap is shown as invalid.
                    // Otherwise it is shown as deactivated or standard, depending on its status.
                    if (!b.IsDefinitionValid || b.HasOpenSealingGap())
                    {
                        SetRepresentation(nat, RepresentationKind.Invalid);
                        bars_idel.Add(b);
                    }
                    else
                    {
                        SetRepresentation(nat, b.Status == BarStatus.Deactivated ? RepresentationKind.Deactivated : RepresentationKind.Standard);
                    }
                }
            }
            HashSet<IPanel> panels_ideled = new HashSet<IPanel>();
            foreach (var p in Panels.ToArray())
            {
                var nat = ComponentHelper.GetComponentOccurrence(p);
                if (nat != null)
                {
                    if (panels_ideled.Contains(p))
                    {
                        SetRepresentation(nat, RepresentationKind.Invalid);
                    }
                    else
                    {
                        // Panels without a surface are shown as deactivated, the same way
                        // CreateChildInstance marks them on load.
                        SetRepresentation(nat, p.Surface == null ? RepresentationKind.Deactivated : RepresentationKind.Standard);
                    }
                }
            }

            
            // Each nested element wrapper runs this same Update for its own sub-assembly and is
            // disposed right after, so the update recurses through every level of nesting.
            foreach (var element in GetElementDefinitions(InvOccurence.Definition.ComponentDefinition))
            {
                element.Update();
                element.Dispose();
            }
        }


        /// <summary>
        /// Dynamic bars that have no axis id are left out, so the framework is told only about the
        /// axes that bars actually reference.
        /// </summary>
        private ICollection<AxisID> GetAxisIds()
        {
            return Bars.Select(bar => bar.AxisId).Where(id => id != null).ToList();
        }

        /// <summary>
        /// Returns the first non-ghost bar whose route carries the given axis id. Ghost bars are
        /// skipped here, but GetBar(BarID) still finds them.
        /// </summary>
        public IBar GetBar(AxisID axisId)
        {
            if (axisId == null)
            {
                return null;
            }
            foreach (var bar in Bars)
            {
                if (bar.Status != BarStatus.Ghost && bar.Route.Id == axisId)
                {
                    return bar;
                }
            }
            return null;
        }

        public IBar GetBar(BarID id)
        {
            if (id == null)
            {
                return null;
            }
            foreach (var bar in Bars)
            {
                if (bar.Id == id)
                {
                    return bar;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires a framework. The surface is registered first and the panel takes the
        /// framework's face side. Each neighbouring axis that carries a bar trims the panel and
        /// refreshes that bar's chains.
        /// </summary>
        public IPanel AddPanel(ISurface surface, IPanelDefinition panelDefinition)
        {
            if (!_InUpdate)
            {
                UpdateLibrary(panelDefinition);
            }
            _Framework.AddSurface(surface);
            PanelImpl panel = new PanelImpl(panelDefinition, surface, this);
            panel.SurfaceSide = FrameFaceSide;
            var axes = Framework.GetNeighbours(surface, false);
            if (axes != null)
            {
                foreach (var axis in axes)
                {
                    var bar = GetBar(axis.Id);
                    if (bar != null)
                    {
                        panel.SetTrim(bar.Route);
                        // The chains receive a separate local by ref, so even if the bar replaces
                        // that reference, the method still returns the panel created here.
                        IPanel dependantPanel = panel;
                        bar.UpdatePanelDependantChains(ref dependantPanel);
                    }
                }
            }
            NotifyDefinitionChanged();
            InvOccurence.Definition.SetComponentType(ElementComponentType.Element);
            return panel;
        }

        /// <summary>
        /// If a fastener with the same definition, ignoring its item number, already exists, the
        /// new implementation is built from that fastener. Otherwise it is built from the
        /// definition, as single or multiple. Any other definition kind yields null.
        /// </summary>
        public IFastener AddFastener(FastenerDefinition definition, Matrix3D matrix)
        {
            var ifasfound = GetItemByDefinition(definition, true);
            IFastener runt = null;
            if (ifasfound == null)
            {
                if (definition is SingleFastenerDefinition sdef)
                {
                    runt = new SingleFastenerImpl(sdef, this,this);
                }
                else if (definition is MultipleFastenerDefinition mdef)
                {
                    runt = new MultipleFastenerImpl(mdef, this);
                }
            }
            else
            {
                if (ifasfound is SingleFastenerImpl sin)
                {
                    runt = new SingleFastenerImpl(sin, this);
                }
                else if (ifasfound is MultipleFastenerImpl min)
                {
                    runt = new MultipleFastenerImpl(min, this);
                }
            }
            if (runt != null)
            {
                if (matrix != null)
                {
                    (runt as FastenerImpl).SetTransformation(GeometryFactory.Create(matrix));
                }

                NotifyDefinitionChanged();
            }
            // Item numbers are reconciled and the definition is marked as an Element even when no
            // fastener was created.
            UpdateItemNumber(definition);
            InvOccurence.Definition.SetComponentType(ElementComponentType.Element);
            return runt;
        }

        /// <summary>
        /// An exact definition match wins. With ignoreItemNumber, each fastener's item number is
        /// cleared just for the comparison against a copy whose number is empty, and restored on
        /// both the match and the no-match path.
        /// </summary>
        public IFastener GetItemByDefinition(FastenerDefinition definition, bool ignoreItemNumber)
        {
            if (definition == null)
            {
                return null;
            }
            var definitionWithoutInum = definition.Copy();
            FastenerDefinition.ChangeItemNumber(definitionWithoutInum, PieceItemNumber.Empty);
            foreach (var fastener in Fasteners)
            {
                if (fastener.Definition == definition)
                {
                    return fastener;
                }
                else if (ignoreItemNumber)
                {
                    var num = fastener.Definition.ItemNumber;
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, PieceItemNumber.Empty);
                    if (fastener.Definition == definitionWithoutInum)
                    {
                        FastenerDefinition.ChangeItemNumber(fastener.Definition, num);
                        return fastener;
                    }
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, num);
                }
            }
            return null;
        }

        /// <summary>
        /// True when some other fastener outside the exceptions has an equal definition. Members of
        /// the batch being updated are passed as exceptions, so they do not count as sharing.
        /// </summary>
        static bool IsSharedDefinitionUsed(IFastener f, ICollection<IFastener> fasteners, ICollection<IFastener> exceptions)
        {
            foreach (var fastener in fasteners)
            {
                if (!exceptions.Contains(fastener) && f != fastener && fastener.Definition == f.Definition)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A dummy second definition is compatible with anything. Otherwise both definitions must
        /// be single or both multiple, and any other first kind throws.
        /// </summary>
        static bool ImplTypesEqual(FastenerDefinition fastener1, FastenerDefinition fastener2)
        {
            if (fastener2 is DummyFastenerDefinition)
            {
                return true;
            }
            else if (fastener1 is SingleFastenerDefinition)
            {
                return fastener2 is SingleFastenerDefinition;
            }
            else if (fastener1 is MultipleFastenerDefinition)
            {
                return fastener2 is MultipleFastenerDefinition;
            }
            else
            {
                throw new System.Exception("Unknown fastener definition");
            }
        }

        /// <summary>
        /// Applies a definition change to a batch of fasteners. Returns only the fasteners that
        /// changed or were replaced; fasteners whose merged definition equals their current one are
        /// left out.
        /// </summary>
        public ICollection<IFastener> UpdateFasteners(ICollection<IFastener> fasteners, FastenerDefinition definition)
        {
            // Finds the first fastener outside the batch that already carries the target
            // definition, so an updated fastener can take it over through UseDefinitionOf instead
            // of receiving a separate instance.
            IFastener FindBaseFastener(FastenerDefinition y, ICollection<IFastener> exceptionList)
            {
                foreach (var x in Fasteners)
                {
                    if (!exceptionList.Contains(x) && x.Definition == y)
                    {
                        return x;
                    }
                }
                return null;
            }

            // While muted, DeleteEntity ignores the deletions that Remove triggers below.
            _DeleteEventsMuted = true;

            List<IFastener> newFasteners = new List<IFastener>();

            foreach (var fastener in fasteners)
            {
                var fastDef = fastener.Definition;
                // MergeBack combines the incoming definition with the fastener's own. A null
                // result means the incoming definition is used as it is.
                var newDef = fastDef.MergeBack(definition);
                if (newDef == null)
                {
                    newDef = definition;
                }
                if (!(fastDef == newDef))
                {
                    if (ImplTypesEqual(fastDef, definition))
                    {
                        // If a fastener outside the batch shares this definition, changing it in
                        // place would change that fastener too. This one is therefore removed and
                        // added again with the new definition.
                        if (IsSharedDefinitionUsed(fastener, Fasteners, fasteners))
                        {
                            var fast = fastener as FastenerImpl;
                            if (fast == null)
                            {
                                throw new System.Exception("Unknown fastener implementation");
                            }
                            // The transformation is copied before Remove, so the replacement is
                            // placed where the old fastener was.
                            var orientation = fast.InvOccurence.NativeObj?.Transformation?.Copy();
                            Remove(fast);
                            newFasteners.Add(AddFastener(newDef, GeometryFactory.Create(orientation)));
                        }
                        else
                        {
                            var baseFastener = FindBaseFastener(newDef, fasteners);
                            if (fastener is ISingleFastener singleFastener)
                            {
                                if (baseFastener == null)
                                {
                                    singleFastener.Definition = newDef as SingleFastenerDefinition;
                                }
                                else
                                {
                                    singleFastener.UseDefinitionOf(baseFastener as ISingleFastener);
                                }
                            }
                            else if (fastener is IMultiFastener multiFastener)
                            {
                                if (baseFastener == null)
                                {
                                    multiFastener.Definition = newDef as MultipleFastenerDefinition;
                                }
                                else
                                {
                                    multiFastener.UseDefinitionOf(baseFastener as IMultiFastener);
                                }
                            }
                            newFasteners.Add(fastener);
                        }
                    }
                    else
                    {
                        var fast = fastener as FastenerImpl;
                        if (fast == null)
                        {
                            throw new System.Exception("Unknown fastener implementation");
                        }
                        var orientation = fast.InvOccurence.NativeObj?.Transformation?.Copy();
                        Remove(fast);
                        newFasteners.Add(AddFastener(newDef, GeometryFactory.Create(orientation)));
                    }
                }
            }

            _DeleteEventsMuted = false;

            UpdateItemNumber(definition);
            NotifyDefinitionChanged();
            return newFasteners;
        }

        /// <summary>
        /// For each fastener, compares the merged definition with its current one after clearing
        /// both item numbers. If they match, the fastener takes the merged number. If they differ
        /// but the fastener holds the incoming definition's number, that number is cleared.
        /// Example: incoming number 7; an identical fastener gets 7, while a different fastener
        /// numbered 7 becomes empty.
        /// </summary>
        private void UpdateItemNumber(FastenerDefinition definition)
        {
            var updatedInvOccDef = new HashSet<InvOccurenceDefinition>();
            foreach (var fastener in Fasteners)
            {
                var newDef = fastener.Definition.MergeBack(definition);
                var newBaseDef = newDef?.Copy();
                var oldBaseDef = fastener.Definition.Copy();
                if (newBaseDef != null)
                {
                    FastenerDefinition.ChangeItemNumber(newBaseDef, PieceItemNumber.Empty);
                }
                FastenerDefinition.ChangeItemNumber(oldBaseDef, PieceItemNumber.Empty);
                if (newBaseDef == oldBaseDef)
                {
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, newDef.ItemNumber);
                }
                else if (fastener.Definition.ItemNumber == definition.ItemNumber)
                {
                    FastenerDefinition.ChangeItemNumber(fastener.Definition, PieceItemNumber.Empty);
                }
                // Several fasteners can share one occurrence definition. Only the first one seen
                // writes its number there.
                var invDef = (fastener as FastenerImpl).InvOccurence.Definition;
                if (!updatedInvOccDef.Contains(invDef))
                {
                    invDef.SetItemNumber(fastener.Definition.ItemNumber);
                    updatedInvOccDef.Add(invDef);
                }
            }
        }

        #region updating



        /// <summary>
        /// Panels that are not PanelImpl are ignored entirely. The definition is assigned before
        /// the library refresh, so the refresh sees the new definition on the panel.
        /// </summary>
        public void UpdatePanel(IPanel panel, IPanelDefinition newDefinition)
        {
            var pimpl = panel as PanelImpl;
            if (pimpl != null)
            {
                pimpl.Definition = newDefinition;
                if (!_InUpdate)
                {
                    UpdateLibrary(newDefinition);
                }
                // The panel is passed by ref through the parameter itself, so a bar that replaces
                // the reference hands the replacement to every later bar.
                foreach (var bar in Bars)
                {
                    bar.UpdatePanelDependantChains(ref panel);
                }
                NotifyDefinitionChanged();
            }
        }


        /// <summary>
        /// Collects the panels on both sides of the axis. The set drops a panel found on both
        /// sides, and the result is null, not empty, when none is found.
        /// </summary>
        public ICollection<IPanel> GetNeighbourPanels(Axis ax)
        {
            HashSet<IPanel> set = null;
            if (ax.LeftSurfaces != null)
            {
                foreach (var surf in ax.LeftSurfaces)
                {
                    var p = GetPanel(surf);
                    if (p != null)
                    {
                        if(set == null)
                            set = new HashSet<IPanel>() { p };
                        else
                            set.Add(p);
                    }
                }
            }
            if (ax.RightSurfaces != null)
            {
                foreach (var surf in ax.RightSurfaces)
                {
                    var p = GetPanel(surf);
                    if (p != null)
                    {
                        if (set == null)
                            set = new HashSet<IPanel>() { p };
                        else
                            set.Add(p);
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Panels without a surface are skipped, and the first panel whose surface equals the given
        /// one wins.
        /// </summary>
        public IPanel GetPanel(ISurface surface)
        {
            foreach (var panel in Panels)
            {
                if (panel.Surface != null && panel.Surface.IsEqualTo(surface))
                {
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// Only surfaces of type SurfaceInv can match a face.
        /// </summary>
        internal IPanel GetPanel(FaceProxy face)
        {
            foreach (var panel in Panels)
            {
                if (panel.Surface is SurfaceInv sif && sif.IsBasedOn(face))
                {
                    return panel;
                }
            }
            return null;
        }

        public IPanel GetPanel(PanelID panelId)
        {
            if (panelId == null)
            {
                return null;
            }
            foreach (var panel in Panels)
            {
                if (panel.Id == panelId)
                {
                    return panel;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Finds the instance that wraps a native occurrence by comparing native objects. With an
        /// Undefined type, the occurrence is classified first. Fastener and FastenerPiece search
        /// fasteners; any other type searches bars and then panels, but never fasteners.
        /// </summary>
        public IInstance GetOccurence(NativeOccurrence occ, ElementComponentType type = ElementComponentType.Undefined)
        {
            if (occ == null) return null;

            if (type == ElementComponentType.Undefined)
                type = InvOccurenceDefinition.GetComponentType(occ.Definition);

            switch (type)
            {
                case ElementComponentType.Bar:
                    foreach (IBar x in Bars)
                    {
                        var bimpl = x as BarImpl;
                        if (bimpl != null && bimpl.InvOccurence.NativeObj == occ)
                        {
                            return x;
                        }
                    }
                    break;
                case ElementComponentType.Panel:
                    foreach (IPanel x in Panels)
                    {
                        var imp = x as PanelImpl;
                        if (imp != null && imp.InvOccurence.NativeObj == occ)
                        {
                            return x;
                        }
                    }
                    break;
                case ElementComponentType.FastenerPiece:
                case ElementComponentType.Fastener:
                    foreach (IFastener x in Fasteners)
                    {
                        var f = x as FastenerImpl;
                        if (f != null && f.InvOccurence.NativeObj == occ)
                        {
                            return x;
                        }
                    }
                    break;
                default:
                    foreach (IBar x in Bars)
                    {
                        var bimpl = x as BarImpl;
                        if (bimpl != null && bimpl.InvOccurence.NativeObj == occ)
                        {
                            return x;
                        }
                    }
                    foreach (IPanel x in Panels)
                    {
                        var imp = x as PanelImpl;
                        if (imp != null && imp.InvOccurence.NativeObj == occ)
                        {
                            return x;
                        }
                    }
                    break;
            }
            return null;
        }


        /// <summary>
        /// Only the cut bar's machinings are recomputed; those of the border bar are not.
        /// </summary>
        public void SetCut(IBar bar, IBar border, BarCutParams cutParams)
        {
            bar.SetCut(border, cutParams);
            bar.UpdateMachinings();
        }

        #region removing and adding items

        /// <summary>
        /// Panel sides are set first. Panels are rebuilt both before and after the bars, so the
        /// final panel bodies are computed once the bar bodies are current. Fasteners come last.
        /// </summary>
        public override void UpdateBody()
        {
            foreach (var p in Panels.ToArray())
            {
                p.SurfaceSide = FrameFaceSide;
            }
            foreach (var p in Panels.ToArray())
            {
                p.UpdateBody();
            }
            foreach (var b in Bars.ToArray())
            {
                b.UpdateBody();
            }
            foreach (var p in Panels.ToArray())
            {
                p.UpdateBody();
            }
            foreach (var f in Fasteners.ToArray())
            {
                f.UpdateBody();
            }
        }

        public override void UpdateMachinings()
        {
            foreach (var bar in Bars.ToArray())
            {
                bar.UpdateMachinings();
            }
            foreach (var panel in Panels.ToArray())
            {
                panel.UpdateMachinings();
            }
        }

        /// <summary>
        /// Removing a bar clears the machinings other bars have against it, the trims along its
        /// route and its framework axis. Removing a panel removes its surface.
        /// </summary>
        public override void Remove(IInstance instance)
        {
            if (instance == null)
            {
                return;
            }
            bool needsUpdate = false;
            if (instance is IBar bar)
            {
                needsUpdate = true;
                foreach (var oBar in Bars)
                {
                    if (oBar != bar)
                    {
                        oBar.RemoveMachinings(bar);
                    }
                }
                foreach (var panel in Panels)
                {
                    panel.RemoveTrim(bar.Route);
                }
                if (bar.AxisId != null)
                {
                    this.Framework?.RemoveAxis(bar.AxisId);
                }
            }
            else if (instance is IPanel panel)
            {
                needsUpdate = true;
                if (panel.Surface != null)
                {
                    _Framework.RemoveSurface(panel.Surface);// bez toho by, existovali panely a neexistuji info o surfaces => crash
                }
            }
            base.Remove(instance);
            // Only bars and panels appear in the library, so removing a fastener skips the
            // rebuild.
            if (needsUpdate)
            {
                UpdateLibrary();
            }
            NotifyDefinitionChanged();
        }

        /// <summary>
        /// Set only for the duration of UpdateFasteners.
        /// </summary>
        private bool _DeleteEventsMuted;

        /// <summary>
        /// Reacts to a deleted Inventor entity. Returns true, and raises the change event, only
        /// when the model changed. A muted call returns false without doing anything.
        /// </summary>
        internal bool DeleteEntity(object Entity)
        {
            if (_DeleteEventsMuted)
            {
                return false;
            }
            bool res = false;
            if (Entity is WorkPlane p)
            {
                // A work plane can be a split tool, a cut plane or both. Each role is handled
                // independently before the plane's attribute set is deleted.
                var bsid = GetBarSplitSourceID(p);
                if (bsid != null)
                {
                    DeleteSplits(bsid);
                    res = true;
                }
                var cp = GetCutPlaneId(p);
                if (cp != null)
                {
                    foreach (var bar in Bars)
                    {
                        // Passing null clears the cut plane with this id on every bar.
                        bar.SetCutPlane(cp, null);
                    }
                    res = true;
                }
                // cleanup removed tool
                AttributeHelper.DeleteAttributeSet(p, false);
            }
            else if (Entity is ComponentOccurrence co)
            {
                if (GetOccurence(co) is InstanceImpl impl)
                {
                    // The native object is released before Remove so the wrapper no longer holds
                    // the deleted occurrence.
                    impl.InvOccurence.ReleaseNativeObject();
                    Remove(impl);
                    res = true;
                }
                else if (_Framework != null && this._Framework.Occurrence == co)
                {
                    // Once the framework occurrence is gone, the element continues without a
                    // framework.
                    _Framework = null;
                    res = true;
                }
            }
            if (res)
            {
                NotifyDefinitionChanged();
            }
            return res;
        }

        /// <summary>
        /// Clears the framework cache after its occurrence changes. The event is left as not
        /// handled, so other handlers still run.
        /// </summary>
        void OnOccurrenceChanged(global::Inventor._AssemblyDocument DocumentObject,
            ComponentOccurrence Occurrence, EventTimingEnum BeforeOrAfter, NameValueMap Context,
                out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            if (BeforeOrAfter == EventTimingEnum.kAfter)
            {
                if (_Framework?.Occurrence == Occurrence)
                {
                    _Framework?.ClearCache();
                }
            }
        }

        /// <summary>
        /// Clears the framework cache after any change to the framework definition, whatever the
        /// reason.
        /// </summary>
        void OnFrameworkDefinitionChanged(CommandTypesEnum ReasonsForChange,
            EventTimingEnum BeforeOrAfter, NameValueMap Context,
                out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            if (BeforeOrAfter == EventTimingEnum.kAfter)
            {
                _Framework?.ClearCache();
            }
        }

        #endregion

        #region definition changing

        internal event ElementDefinitionChangedEventHandler OnDefinitionChanged;

        /// <summary>
        /// Because of ?., the hash is computed only when at least one handler is subscribed.
        /// </summary>
        private void NotifyDefinitionChanged()
        {
            OnDefinitionChanged?.Invoke(this, this.CalculateDefinitionHash());
        }

        #endregion

        public void SplitBar(IBar bar, Plane plane, BarPlaneSplit barSplit)
        {
            // A null bar is ignored.
            bar?.Split(barSplit, plane);
        }

        public void UpdateSplit(IBar bar, BarPlaneSplit barSplit)
        {
            // Throws when the bar has no split with this source id.
            if (bar.HasSplit(barSplit.SourceId))
            {
                bar.UpdateSplit(barSplit);
            }
            else
            {
                throw new System.InvalidOperationException("split not found");
            }
        }

        /// <summary>
        /// Recomputes the position of every split on every bar. Plane splits are resolved through
        /// their work planes, and lookups are cached per source id, including misses, so each plane
        /// is found only once.
        /// </summary>
        public void UpdateBarSplits()
        {
            Dictionary<BarSplitSourceID, Plane> cache = new Dictionary<BarSplitSourceID, Plane>();
            foreach (var bar in Bars)
            {
                // A snapshot list is iterated here because DeleteSplit below removes entries from
                // the bar's splits.
                foreach (var split in bar.GetSplits().ToList())
                {
                    Point3D point = Point3D.Null;
                    bool invert = false;
                    if (split is BarPlaneSplit planeSplit)
                    {
                        if (!cache.TryGetValue(planeSplit.SourceId, out var plane))
                        {
                            var wp = FindWorkPlane(planeSplit.SourceId);
                            plane = wp == null ? null : GeometryFactory.Create(wp.Plane);
                            cache.Add(planeSplit.SourceId, plane);
                        }
                        if (plane != null)
                        {
                            // Example: a route starting at the origin along +X, cut by the plane x
                            // = 500 whose normal points along -X, gives the point (500,0,0). The
                            // negative scalar product sets invert.
                            point = Helper.LinePlaneIntersection(bar.Route.Start, bar.Route.Direction, plane);
                            var dir = bar.Route.Direction;
                            invert = dir.ScalarProduct(plane.Normal.AsUnitVector()) < 0;
                        }
                    }
                    else if (split is BarAxisSplit axisSplit)
                    {
                        // The source id of an axis split has the same value as the source bar's
                        // BarID. The split point is where the two routes connect.
                        var sb = GetBar(new BarID(axisSplit.SourceId.Value));
                        if (sb != null)
                        {
                            point = sb?.Route.GetConnectionVertex(bar.Route) ?? Point3D.Null;
                            invert = false;
                        }
                    }
                    else
                    {
                        throw new System.NotSupportedException();
                    }
                    // The split is deleted when no point resulted, for example when its work plane
                    // or source bar no longer exists.
                    if (point.IsNull())
                    {
                        bar.DeleteSplit(split.SourceId);
                    }
                    else
                    {
                        Millimeter lpos = bar.Route.SignedDistanceToStart(point);
                        bar.UpdateSplit(split.SourceId, lpos, invert);
                    }
                }
            }
        }

        public void DeleteSplits(BarSplitSourceID id)
        {
            foreach (var bar in Bars)
            {
                if (bar.HasSplit(id))
                {
                    DeleteSplit(bar, id);
                }
            }
        }

        public void DeleteSplit(IBar bar, BarSplitSourceID id)
        {
            if (bar.HasSplit(id))
            {
                bar.DeleteSplit(id);
            }
        }

        public void DeletePlaneSplits(IBar bar)
        {
            bar.DeletePlaneSplits();
        }


        /// <summary>
        /// Returns null when no bar carries the split. Throws if a split with this id is not a
        /// plane split.
        /// </summary>
        public IDictionary<IBar, BarPlaneSplit> GetPlaneSplits(BarSplitSourceID id)
        {
            IDictionary<IBar, BarPlaneSplit> res = null;
            foreach (var bar in Bars)
            {
                if (bar.HasSplit(id))
                {
                    if (res == null)
                    {
                        res = new Dictionary<IBar, BarPlaneSplit>();
                    }
                    var split = bar.GetSplit(id) as BarPlaneSplit ?? throw new System.InvalidOperationException();
                    res.Add(bar, split);
                }
            }
            return res;
        }

        public ICollection<BarPlaneSplit> GetPlaneSplits(IBar bar)
        {
            return bar.GetSplits().OfType<BarPlaneSplit>().ToList();
        }

        /// <summary>
        /// Searches the element's own work planes first, then the work planes of each child
        /// occurrence through geometry proxies. A child whose definition is neither an assembly nor
        /// a part throws.
        /// </summary>
        public WorkPlane FindWorkPlane(BarSplitSourceID sid)
        {
            foreach (WorkPlane element in InvOccurence.NativeDefinition.WorkPlanes)
            {
                if (GetBarSplitSourceIDPrivate(element) == sid)
                {
                    return element;
                }
            }

            foreach (ComponentOccurrence occurrence in InvOccurence.NativeDefinition.Occurrences)
            {
                var workplanes =
                    (occurrence.Definition as AssemblyComponentDefinition)?.WorkPlanes ?? 
                    (occurrence.Definition as PartComponentDefinition)?.WorkPlanes;
                if(workplanes == null)
                {
                    throw new System.Exception("unknown component definition type");
                }
                foreach(WorkPlane wp in workplanes)
                {
                    occurrence.CreateGeometryProxy(wp, out object result);//CreateGeometryProxy provede i transformaci zakomentovani to rozbije

                    if(result is WorkPlaneProxy proxy)
                    {
                        if (GetBarSplitSourceIDPrivate(proxy as WorkPlane) == sid)
                        {
                            return proxy as WorkPlane;
                        }
                    }
                }
            }

            return null;
        }

        internal Axis FindAxis(BarSplitSourceID sid)
        {
            // Builds the AxisID from the split source id's value. Returns null without a
            // framework.
            return this._Framework?.GetAxis(new AxisID(sid.Value));
        }

        public BarSplitSourceID GetBarSplitSourceID(WorkPlane splitTool)
        {
            return GetBarSplitSourceIDPrivate(splitTool);
        }

        public BarSplitSourceID GetBarSplitSourceID(WorkPlaneProxy splitTool)
        {
            return GetBarSplitSourceIDPrivate(splitTool as WorkPlane);
        }

        /// <summary>
        /// Reads the id without creating gen data (false), so planes that were never initialised
        /// return null.
        /// </summary>
        private BarSplitSourceID GetBarSplitSourceIDPrivate(WorkPlane splitTool)
        {
            var gen = AttributeHelper.GetGenData(splitTool, false);
            if (gen == null)
            {
                return null;
            }
            return BarSplitSourceID.Get(gen);
        }

        public BarSplitSourceID InitSplitTool(WorkPlaneProxy splitTool)
        {
            return InitSplitToolPrivate(splitTool as WorkPlane);
        }

        public BarSplitSourceID InitSplitTool(WorkPlane splitTool)
        {
            return InitSplitToolPrivate(splitTool);
        }

        public CutPlaneID GetCutPlaneId(WorkPlane plane)
        {
            var gen = AttributeHelper.GetGenData(plane, false);
            if (gen != null)
            {
                return CutPlaneID.Get(gen);
            }
            return null;
        }

        public CutPlaneID GetCutPlaneId(FaceProxy face)
        {
            var gen = AttributeHelper.GetGenData(face, false);
            if (gen != null)
            {
                return CutPlaneID.Get(gen);
            }
            return null;
        }

        /// <summary>
        /// Looks for the cut plane among the element's work planes, then among child work plane
        /// proxies, and finally among objects resolved by id from the definition. Of those objects
        /// only a face proxy is supported: it yields a plane through a point on the face, with the
        /// face normal. Anything else throws.
        /// </summary>
        public Plane GetCutPlane(CutPlaneID cpid)
        {
            foreach (WorkPlane element in InvOccurence.NativeDefinition.WorkPlanes)
            {
                if (GetCutPlaneId(element) == cpid)
                {
                    return GeometryFactory.Create(element);
                }
            }
            foreach (ComponentOccurrence occurrence in InvOccurence.NativeDefinition.Occurrences)
            {
                var workplanes =
                    (occurrence.Definition as AssemblyComponentDefinition)?.WorkPlanes ??
                    (occurrence.Definition as PartComponentDefinition)?.WorkPlanes;
                if (workplanes == null)
                {
                    throw new System.Exception("unknown component definition type");
                }
                foreach (WorkPlane wp in workplanes)
                {
                    occurrence.CreateGeometryProxy(wp, out object result);//CreateGeometryProxy provede i transformaci zakomentovani to rozbije

                    if (result is WorkPlaneProxy proxy)
                    {
                        if (GetCutPlaneId(proxy as WorkPlane) == cpid)
                        {
                            return GeometryFactory.Create(proxy as WorkPlane);
                        }
                    }
                }
            }
            var o = GetObjectFromDefinition(cpid.AsInvObjectID());
            if (o == null)
            {
                return null;
            }
            if (o is FaceProxy face)
            {
                return new Plane(GeometryFactory.Create(face.PointOnFace), GeometryHelper.GetNormal(face as Face));
            }
            throw new System.Exception("Unknown object");
        }

        /// <summary>
        /// Returns the existing id if the plane already has one. Otherwise gen data is created
        /// (true) and a new id is saved into it.
        /// </summary>
        public CutPlaneID InitCutPlane(WorkPlane cutPlane)
        {
            CutPlaneID id = GetCutPlaneId(cutPlane);

            if (id != null)
            {
                return id;
            }

            var gen = AttributeHelper.GetGenData(cutPlane, true);
            id = new CutPlaneID();
            id.Save(gen);
            return id;
        }

        public CutPlaneID InitCutPlane(FaceProxy face)
        {
            CutPlaneID id = GetCutPlaneId(face);

            if (id != null)
            {
                return id;
            }

            var gen = AttributeHelper.GetGenData(face, true);
            id = new CutPlaneID();
            id.Save(gen);
            return id;
        }

        /// <summary>
        /// Same pattern as InitCutPlane: an existing id is reused, so repeated calls return the
        /// same id.
        /// </summary>
        private BarSplitSourceID InitSplitToolPrivate(WorkPlane splitTool)
        {
            BarSplitSourceID id = GetBarSplitSourceIDPrivate(splitTool);

            if (id != null)
            {
                return id;
            }

            var gen = AttributeHelper.GetGenData(splitTool, true);
            id = new BarSplitSourceID();
            id.Save(gen);
            return id;
        }

        /// <summary>
        /// Both sides are recorded with the same parameters: the notch on notchBar and the latch on
        /// latchBar.
        /// </summary>
        public void SetNotch(IBar latchBar, IBar notchBar, BarNotchParameters barNotchParameters)
        {
            notchBar.SetNotch(latchBar, barNotchParameters);
            latchBar.SetLatch(notchBar, barNotchParameters);
        }

        public BarNotchParameters GetNotch(IBar latchBar, IBar notchBar)
        {
            var n = notchBar.GetNotch(latchBar);
            var l = latchBar.GetLatch(notchBar);
            // Merges the notch side with the latch side. Without a notch, the latch result alone
            // is returned, which may be null.
            return (n?.Merge(l)) ?? l;
        }

        /// <summary>
        /// Takes the thickest panel on the chosen side of the route. Center takes the larger of the
        /// two sides, and when one side is null the other is used. Example: left panels 6 and 8,
        /// right panel 10 gives 10 for Center and 8 for LeftSurface. A null route or any other
        /// alignment gives null.
        /// </summary>
        public Millimeter GetMaxPanelThickness(Axis route, GlassAlignment alignment)
        {
            Millimeter GetMaxThickness(ISurfaces surfaces)
            {
                if (surfaces == null)
                {
                    return null;
                }
                return surfaces.Select(s => GetPanel(s)).Where(p => p != null)
                    .Select(p => p.Definition.Thickness).Max();
            }
            if (route == null)
            {
                return null;
            }
            switch (alignment)
            {
                case GlassAlignment.LeftSurface:
                    return GetMaxThickness(route.LeftSurfaces);
                case GlassAlignment.RightSurface:
                    return GetMaxThickness(route.RightSurfaces);
                case GlassAlignment.Center:
                    var l = GetMaxThickness(route.LeftSurfaces);
                    var r = GetMaxThickness(route.RightSurfaces);
                    if (l == null)
                    {
                        return r;
                    }
                    else if (r == null)
                    {
                        return l;
                    }
                    return l > r ? l : r;
            }
            return null;
        }

        /// <summary>
        /// Deactivated bars and surfaceless panels get the deactivated appearance as soon as they
        /// are loaded, the same way Update shows them.
        /// </summary>
        internal override IInstance CreateChildInstance(ComponentOccurrence occurrence)
        {
            var instance = ModelObjectFactory.CreateObject(occurrence, this);
            if (instance is IBar bar)
            {
                if (bar.Status == BarStatus.Deactivated)
                {
                    SetRepresentation((bar as InstanceImpl).InvOccurence.NativeObj, RepresentationKind.Deactivated);
                }
            }
            else if (instance is IPanel panel)
            {
                if (panel.Surface == null)
                {
                    SetRepresentation((panel as InstanceImpl).InvOccurence.NativeObj, RepresentationKind.Deactivated);
                }
            }
            return instance;
        }

        internal override void CompleteCreating()
        {
        }

        #region Library accessors

        public CutClassLib CutClassLib
        {
            get { return this.Library.CutClassLib; }
        }

        public IProfileItemNumbersDBReader ProfileItemNumbers { get; }
        
        public IPieceItemNumbersDBReader<FastenerDefinition> FastenerItemNumbers { get; }

        #endregion

    }
}
