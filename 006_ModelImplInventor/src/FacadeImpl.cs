/*
 * Implements the facade as an assembly whose children include element references. It builds
 * elements from planar surfaces, places copies of them, and keeps the related bookkeeping in step.
 * CreateElement copies surfaces into a new element framework, turns unused edges into axes through
 * CreateAxes, and can add panels, aligned bars and mutual cuts. Add and Remove keep one
 * definition-changed subscription per element source and relay changes to the facade's own
 * notification. Remove and CreateChildInstance drop or restore the facade framework axes used by
 * an element copy. Update refreshes every copy and marks copies of IsLogiKalElement sources
 * invalid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor
{
    class FacadeImpl : ElementImpl, IFacade
    {
        /// <summary>
        /// Lazily yields the direct occurrences that pass ComponentHelper.IsValid and whose
        /// definition has component type cType. Nothing is read until the result is enumerated.
        /// </summary>
        public static IEnumerable<ComponentOccurrence> GetOccurrences(AssemblyComponentDefinition definition,
            ElementComponentType cType)
        {
            var occurrences = definition.Occurrences;
            foreach (ComponentOccurrence occ in occurrences)
            {
                if (ComponentHelper.IsValid(occ) &&
                    InvOccurenceDefinition.GetComponentType(occ.Definition) == cType)
                    yield return occ;
            }
        }

        internal FacadeImpl(AssemblyComponentDefinition definition)
        {
            Initialize(new InvFacadeOccurrence(definition));
        }

        /// <summary>
        /// Rebuilt from GetInstances on every read, keeping only IElementRef instances. The list is
        /// a snapshot, so later adds or removes are not reflected in it.
        /// </summary>
        public ReadOnlyCollection<IElementRef> Elements =>
            new ReadOnlyCollection<IElementRef>(
                GetInstances().OfType<IElementRef>().ToList());
        IEnumerable<IElementRef> IFacade.Elements => Elements;

        /// <summary>
        /// Forwards a change in any placed element's definition as a change of the facade itself;
        /// the new hash is not used.
        /// </summary>
        private void ElementDefinitionChangedEventHandler(IElement sender, string newDefinitionHash)
        {
            NotifyDefinitionChanged();
        }

        public override void Update()
        {
            base.Update();
            
            // Each source is updated before the transformation of its copy is refreshed, so a
            // source placed several times is updated once per copy.
            foreach (var el in Elements)
            {
                el.Source.Update();
                el.UpdateTransformation();
            }

            // Grouping by source puts all copies of one element definition together, so the count
            // check below can compare them with that definition's Amount. The query is deferred
            // and is evaluated again on each foreach.
            var grouped = Elements
                .Where(el => el.Source.IsLogiKalElement())
                .GroupBy(el => el.Source);

            var toBeErrorMarked = new HashSet<IElementRef>();

            // First pass: any copy whose own frame check fails is marked.
            foreach (var group in grouped)
            {
                foreach (var logikalElement in group)
                {
                    if (!logikalElement.IsFrameValid())
                        toBeErrorMarked.Add(logikalElement);
                }
            }

            // Second pass: if Amount is 2 and three copies are placed, all three copies are
            // marked, not only the extra one.
            foreach (var group in grouped)
            {
                var elementDefData = group.Key.ExternalData as LogiElementDefinitionData;
                if (group.Count() > elementDefData.Amount)
                    toBeErrorMarked.UnionWith(group);
            }

            // Every grouped copy gets a representation, so a copy that was Invalid before goes
            // back to Regular once both checks pass.
            foreach (var logikalElement in grouped.SelectMany(group => group))
            {
                var isInvalid = toBeErrorMarked.Contains(logikalElement);
                logikalElement.SetRepresentation(isInvalid
                    ? PRIBEREN.Model.RepresentationKind.Invalid
                    : PRIBEREN.Model.RepresentationKind.Regular);
            }
        }

        /// <summary>
        /// With barAxesOnly the base result is returned as is. Otherwise the axis ids used by each
        /// element copy are added into the collection returned by base.
        /// </summary>
        public override ICollection<AxisID> GetUsedAxisIds(bool barAxesOnly)
        {
            var axIds = base.GetUsedAxisIds(barAxesOnly);
            if (barAxesOnly)
                return axIds;

            foreach (var element in Elements)
            {
                var ids = element.GetUsedAxisIds();
                if (ids != null)
                    foreach (var id in ids)
                    {
                        axIds.Add(id);
                    }
            }

            return axIds;
        }

        public override IInstanceRef CreateChildInstance(
            IPlatformObject platformObject)
        {
            //базовый метод ничего не знает об ElementRef
            if (platformObject.ComponentType == ElementComponentType.Element)
            {
                // The copy's definition is wrapped to read its id. If a copy with that id is
                // already in the facade, its source is reused so all copies share one IElement;
                // otherwise a new ElementImpl is built from the definition.
                var occ = platformObject.Occurrence();
                var elOcc = new InvElementOccurrence(occ.Definition as AssemblyComponentDefinition);
                var id = elOcc.Id;
                var source = this.GetElementsById(id)
                    ?.FirstOrDefault()
                    ?.Source;
                if (source == null)
                {
                    var newElement = new ElementImpl();
                    newElement.Initialize(elOcc);
                    source = newElement;
                }
                var elementInstanceRef = new ElementRef(source,
                    new InvElementOccurrence(occ));

                // The axes this copy uses are restored in the facade framework, the reverse of
                // what Remove does for a removed copy.
                var axisIds = elementInstanceRef.GetUsedAxisIds();
                if (axisIds != null)
                    foreach (var axisId in axisIds)
                    {
                        Framework.RestoreAxis(axisId);
                    }

                return elementInstanceRef;
            }

            return base.CreateChildInstance(platformObject);
        }

        public IElementRef AddElement(IElement element, Matrix3D transformation)
        {
            // The reference is made with no occurrence and is registered through Add, which also
            // subscribes to its source, before the proxy and the transformation are set.
            var elementInstanceRef = new ElementRef(element, null);
            Add(elementInstanceRef);

            // создаем копию-проекцию - присоединяем ее к элементу, устанавливаем положение и создаем иерархию
            if (elementInstanceRef.HasFramework())
            {
                // так как соединение элемента выполняется в дочерней сборке, необходимо создать копию компонента - 
                // проекцию, чтобы мы могли прицепить к нему ссылку нужного типа (нельзя добавить одну и ту же
                // ссылку на компонент одновременно и в дочернюю и в родительскую сборки)
                (elementInstanceRef.PlatformObject.NativeObject as ComponentOccurrence).CreateGeometryProxy(elementInstanceRef.Framework.NativeObject, out object geometryProxy);

                // The proxy created in the parent assembly only carries the reference, so it is
                // hidden if it shows.
                if (geometryProxy is ComponentOccurrenceProxy proxy && proxy.Visible)
                    proxy.Visible = false;
            }

            // The transformation is set after registration and proxy creation, and the facade then
            // reports its definition as changed.
            elementInstanceRef.Transformation = transformation;
            NotifyDefinitionChanged();
            return elementInstanceRef;
        }

        public IElement CreateElement(string displayName,
            IEnumerable<IPlanarSurface> surfaces,
            IBarVariantDefinition barVariant,
            IPanelDefinition panelDefinition,
            BarCutParams cutParams)
        {
            var element = new ElementImpl();
            // The occurrence gets a display name made unique within the facade assembly. The
            // copied framework occurrence is hidden, and the changes that follow are grouped
            // between BeginUpdate and EndUpdate.
            element.Initialize(new InvElementOccurrence(((InvAssemblyOccurrence)PlatformObject).GetNextFreeDisplayName(displayName)));
            element.SetFramework(ModelObjectFactory.CopyFramework(surfaces, element));
            if (element.Framework?.NativeObject is ComponentOccurrence frameworkOccurrence)
                frameworkOccurrence.Visible = false;
            element.BeginUpdate();

            // Maps each new axis to the glass side that IsNeighbour reports for it against the
            // source plane. AlignAxes and the bar pass below both rely on this map.
            var locatedRelativeToPlane = new Dictionary<Axis, GlassAlignment>();

            foreach (var planarSurface in surfaces)
            {
                // создаем копию поверхности внутри нового элемента
                var surface = (planarSurface as Topology.SurfaceInv)?.CreateCopy(element.Framework.NativeObject as ComponentOccurrence);

                // создаем ребра
                var edges = surface.GetEdges();
                foreach (var axis in CreateAxes(element, edges))
                {
                    planarSurface.IsNeighbour(axis.AsLineSegment(), out var alignment);
                    locatedRelativeToPlane.Add(axis, alignment);
                }

                // если необходимо - добавляем панель
                if (panelDefinition != null)
                    element.AddPanel(surface, panelDefinition);
            }

            if (barVariant != null)
            {
                // Alignment runs before AddBar, so every bar is created on an axis that already
                // points the chosen way.
                FacadeHelper.AlignAxes(locatedRelativeToPlane, element.Framework, barVariant.BarDefinition.Type);

                // второй проход по ребрам - добавляем профили, ориентированные так, чтобы контур на внутренней плоскости
                // совпадал с плоскостью
                foreach (var axis in locatedRelativeToPlane.Keys)
                    element.AddBar(axis, barVariant);
            }

            if (cutParams != null)
            {
                // Cuts are set on both bars of each neighbour pair, using the same parameters.
                foreach (var bar in element.Bars)
                foreach (var neighbor in bar.GetNeighbours())
                {
                    bar.SetCut(neighbor, cutParams);
                    neighbor.SetCut(bar, cutParams);
                }
            }

            element.EndUpdate(null);
            return element;
        }

        /// <summary>
        /// An edge becomes an axis only if CheckEdge passes and the edge is not already used. Null
        /// results from AxisFactory are skipped, and each new axis is added to the framework right
        /// away. Only the axes made in this call are returned.
        /// </summary>
        internal List<Axis> CreateAxes(IElement element, ICollection<EdgeProxy> edges)
        {
            var frame = element.Framework as ElementFrameworkImpl;
            var axes = new List<Axis>();

            foreach (var edge in edges)
            {
                if (frame.CheckEdge(edge, true)
                    && !frame.IsUsed(edge))
                {
                    var axis = Topology.AxisFactory.Create(frame, edge, true, true);
                    if (axis != null)
                    {
                        axes.Add(axis);
                        element.Framework.AddAxis(axis);
                    }
                }
            }

            return axes;
        }

        public override void Add(IInstanceRef instanceRef)
        {
            // The handler is attached at most once per source, even when the source has several
            // copies. Remove detaches it after the last copy is gone.
            base.Add(instanceRef);
            // Removing the handler before adding it keeps a single subscription, since removing a
            // handler that is not attached does nothing.
            if (instanceRef.Source is IElement)
            {
                (instanceRef.Source as ElementImpl).OnDefinitionChanged -= ElementDefinitionChangedEventHandler;
                (instanceRef.Source as ElementImpl).OnDefinitionChanged += ElementDefinitionChangedEventHandler;
            }
        }

        public override void Remove(IInstanceRef instance)
        {
            base.Remove(instance);

            //если удаляется ссылка на логический элемент
            if (instance is IElementRef elementRef)
            {
                // The axes used by the removed copy are removed from the facade framework.
                var axisIds = elementRef.GetUsedAxisIds();
                if (axisIds != null)
                    foreach (var axisId in axisIds)
                    {
                        Framework.RemoveAxis(axisId);
                    }

                //если этот логический элемент больше не вставлен в фасад
                if (this.GetFirstRefOf(elementRef.Source) == null)
                    (instance.Source as ElementImpl).OnDefinitionChanged -= ElementDefinitionChangedEventHandler;
            }
        }

        /// <summary>
        /// Builds an element without bars, panels or cuts, and sets the id and external data when
        /// they are given. With null surfaces the element has no framework. Each copied surface is
        /// also added to the framework, and no BeginUpdate or EndUpdate is called.
        /// </summary>
        public IElement CreateElement(string displayName, IEnumerable<IPlanarSurface> surfaces,
            ElementID id, IExternalDefinitionData externalData = null)
        {
            var element = new ElementImpl();
            element.Initialize(new InvElementOccurrence(((InvAssemblyOccurrence)PlatformObject).GetNextFreeDisplayName(displayName)));
            if (id != null)
                element.SetId(id);

            if (externalData != null)
                element.ExternalData = externalData;

            if (surfaces != null)
                element.SetFramework(ModelObjectFactory.CopyFramework(surfaces, element));
            if (element.Framework?.NativeObject is ComponentOccurrence frameworkOccurrence)
                frameworkOccurrence.Visible = false;
            if (surfaces != null)
            {
                foreach (var planarSurface in surfaces)
                {
                    // создаем копию поверхности внутри нового элемента
                    var surface = (planarSurface as Topology.SurfaceInv)?.CreateCopy(element.Framework.NativeObject as ComponentOccurrence);

                    // создаем ребра
                    var edges = surface.GetEdges();
                    CreateAxes(element, edges);

                    element.Framework.AddSurface(surface);
                }
            }

            return element;
        }
    }
}
