/*
 * Maps the model's instance and element references to Inventor objects and back, and wraps common
 * Inventor document tasks around that mapping. In the forward direction, a reference's
 * PlatformObject gives a native ComponentOccurrence or ComponentDefinition, and nested paths are
 * rebuilt into occurrence proxies with FindSubOccurrence. In the reverse direction, an occurrence
 * is wrapped in UnknownInvOccurrence and looked up through ModelRequester. Many lookups first pass
 * occurrences through IsValid so suppressed or missing references are skipped. The other helpers
 * name unsaved documents, read sketch blocks, materials, render styles and parameters, build WPF
 * materials, start transactions, toggle visibility and collect faces. Two static properties hold
 * an application and a unit type set from outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Fastener;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using File = System.IO.File;
using Material = Inventor.Material;
using Matrix = Inventor.Matrix;
using Color = System.Windows.Media.Color;
using Point3D = PRIBEREN.NetMath.Point3D;
using Matrix3D = PRIBEREN.NetMath.Matrix3D;


namespace Model.Impl.Inventor.Helpers
{
    /// <summary>
    /// Stateless apart from the two static properties; most members are extension methods on model
    /// references or Inventor objects.
    /// </summary>
    public static class ComponentHelper
    {
        /// <summary>
        /// Walks the instance tree depth-first and gives every document that has no file name yet a
        /// free name under rootFolder. Each chosen name is added upper-cased to tempNames, and the
        /// same set is passed to every GetNextFreeFileName call, so names picked earlier in the
        /// same walk are known to later ones. Children of a group are named after the group's own
        /// file name without extension; for example, a group saved as Frame.iam passes "Frame" down
        /// as the parent name.
        /// </summary>
        internal static void SetFileNames(IReadOnlyCollection<IInstanceRef> instances, string rootFolder, string parentFileName, HashSet<string> tempNames)
        {
            foreach (var inst in instances)
            {
                var invdoc = inst.PlatformObject.Definition().Document;
                // Documents that already have a path keep it; only unsaved ones are named, but the
                // recursion below runs either way.
                if (string.IsNullOrEmpty(invdoc.FullFileName))
                {
                    // Assembly documents get ".iam"; every other kind is treated as a part and
                    // gets ".ipt".
                    var extensions = invdoc is AssemblyDocument ? ".iam" : ".ipt";
                    var comp = inst.PlatformObject.ComponentType.DisplayString();
                    var newFileName = InvOccurenceDefinition.GetNextFreeFileName(rootFolder, parentFileName, comp, extensions, tempNames);
                    invdoc.FullFileName = newFileName;
                    // Upper-casing makes the set compare names regardless of case.
                    tempNames.Add(newFileName.ToUpper());
                }

                // Element references are never descended into, even if they are also groups; only
                // plain group references recurse.
                if (!(inst is IElementRef))
                {
                    if (inst is IGroupRef group)
                    {
                        // Uses the name assigned just above, or the existing one, so each level is
                        // named after its direct parent.
                        var newParentName = System.IO.Path.GetFileNameWithoutExtension(invdoc.FullFileName);
                        SetFileNames(group.Source.GetInstances(), rootFolder, newParentName, tempNames);
                    }
                }

            }

        }

        /// <summary>
        /// Метод позволяет по ссылке на ComponentOccurrence определить данный инстанс внутри elem.Source
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="occ"></param>
        /// <returns></returns>
        public static IInstanceRef FindChild(this IElementRef elem, ComponentOccurrence occ)
        {
            // Null, suppressed or missing occurrences give null rather than a failed lookup.
            if (!IsValid(occ)) return null;
            // A proxy is replaced by its native occurrence, which is then searched among the
            // direct children of elem.Source.
            if (occ is ComponentOccurrenceProxy proxy)
                occ = proxy.NativeObject;


            return ModelRequester.FindChild(elem.Source, new UnknownInvOccurrence(occ));
        }

        /// <summary>
        /// Метод позволяет по ссылке на ComponentOccurrence определить искомый ContextDependentInstance в контексте elem.Source
        /// Так как в линейном дереве компонентов не представляется возможным определить путь до инстанса в элементе построенном как IAM документ, нужно принять дайнамическое решение
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="occ"></param>
        /// <returns></returns>
        public static ContextDependentInstance<IInstanceRef> FindDescendant(this IElementRef elem, ComponentOccurrence occ)
        {
            // Null, suppressed or missing occurrences give null.
            if (!IsValid(occ)) return null;

            IElementRef subElem = null;

            if (occ is ComponentOccurrenceProxy proxy)
            {
                // OccurrencePath is 1-based in Inventor, so index 1 is the outermost occurrence of
                // the proxy's path. It is looked up as a direct child of elem.Source, and if that
                // child is an element the search continues inside it.
                var topLevelInv = proxy.OccurrencePath[1];
                subElem = ModelRequester.FindChild(elem.Source, new UnknownInvOccurrence(topLevelInv)) as IElementRef;
                // The proxy is unwrapped so the descendant search below compares against the
                // native occurrence.
                occ = proxy.NativeObject;
            }

            // When the occurrence is not a proxy, or the top-level child is not an element, the
            // search runs in elem itself.
            subElem = subElem ?? elem;

            var found = ModelRequester.FindDescendant(subElem, new UnknownInvOccurrence(occ));

            if (found == null)
                return null;

            // The returned instance carries subElem as its context so callers can later rebuild a
            // proxy relative to it.
            return ContextDependentInstance.Create(found, subElem);
        }

        /// <summary>
        /// Рекурсивно спускаемся в инстанс и добираем все листовые инстансы
        /// для конечного элемента кладём реальный сам инстанс, если он лежит в контексте,
        /// или поднимаем вверх по контексту уже созданную для него прокси
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static IEnumerable<ComponentOccurrence> GetLeafInstancesAtTopLevel(ContextDependentInstance instance)
        {
            // Groups are expanded recursively and every sub-instance keeps the original context.
            // Only non-group sources are yielded, each resolved to a native occurrence or proxy in
            // that context. The method is a lazy iterator, so nothing is resolved until it is
            // enumerated.
            if (instance.Reference.Source is IGroup)
            {
                foreach (var subInst in ((IGroup)instance.Reference.Source).GetInstances())
                {
                    foreach (var subSub in GetLeafInstancesAtTopLevel(ContextDependentInstance.Create(subInst, instance.Context)))
                    {
                        yield return subSub;
                    }
                }
            }
            else
            {
                yield return instance.Context.GetNativeObjectOrProxy(instance.Reference);
            }
        }

        public static ComponentOccurrence GetFrameworkOccurrenceOrProxy(IElementRef elevation)
        {
            // Gives null when the framework's native object is not a ComponentOccurrence.
            if (elevation.Source.Framework.NativeObject is ComponentOccurrence nativeObject)
            {
                var w = GetComponentOccurrence(elevation);
                // Without an occurrence of its own, the elevation is not placed in a parent
                // assembly here, so the framework occurrence is returned as is.
                if (w == null)
                    return nativeObject;
                // Otherwise the framework occurrence is re-expressed as a proxy inside the
                // elevation's occurrence, i.e. in the assembly that contains the elevation.
                w.CreateGeometryProxy(nativeObject, out object outPrx);
                return outPrx as ComponentOccurrence;
            }

            return null;
        }

        public static ComponentOccurrence GetComponentOccurrence(this IInstanceRef instance)
        {
            // Null for a null instance, a null platform object, or a native object that is not an
            // occurrence.
            return instance?.PlatformObject?.NativeObject as ComponentOccurrence;
        }





        /// <summary>
        /// Преобразует ссылку на инстанс эллемента в ComponentOcuurence или в Прокси в контексте данного эллемента. Нужно для поиска режущих фигур в конкретном инстансе модели
        ///  Из линейного биарректного дерева мы тут воссрановливаем путь до инстанса в полном дереве. Если дерево неполное (не содержит из себя восстановленного пути т.е.)
        ///  в случае с элементом построенным на базе IAM документа, то метод работать не будет.
        /// </summary>
        /// <param name="elementRef"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static ComponentOccurrence GetNativeObjectOrProxy(this IElementRef elementRef, IInstanceRef instance)
        {
            // A null element throws, while an instance without a platform object gives null.
            if (elementRef == null) throw new Exception("elementRef == null");
            if (instance?.PlatformObject == null) return null;

            var cur = instance;
            var list = new List<ComponentOccurrence>();
            // Climbs from the instance through group parents and collects native occurrences
            // outermost first. At an element parent the walk stops: a facade adds nothing; the
            // element matching elementRef.Source adds its own occurrence unless that platform
            // object is empty; any other element throws. A parent that is neither group nor
            // element throws "Wrong parent".
            while (cur.Parent != null)
            {
                // Inserting at index 0 keeps the list ordered from the outermost occurrence down
                // to the instance.
                list.Insert(0, cur.PlatformObject.NativeObject as ComponentOccurrence);

                if (cur.Parent is IGroupRef group)
                {
                    cur = group;
                    continue;
                }

                if (cur.Parent is IElement elem)
                {
                    // The path then starts below the facade, so the result is expressed in the
                    // facade's own assembly.
                    if (elem is IFacade) break;
                    if (elementRef.Source == elem)
                    {
                        // With an empty element platform object, the path starts at the first
                        // group level and is relative to the element's definition.
                        if (elementRef.PlatformObject.Empty) break;
                        list.Insert(0, elementRef.PlatformObject.NativeObject as ComponentOccurrence);
                        break;
                    }
                    throw new Exception("instance is not from elementRef");
                }

                throw new Exception("Wrong parent");
            }


            // An empty list means the instance has no parent, so its own native occurrence is
            // returned.
            if (list.Count == 0)
                return instance.PlatformObject.NativeObject as ComponentOccurrence;

            // Starting from the outermost occurrence, each following entry is turned into a proxy
            // inside the previous result. For example, [eOcc, gOcc, iOcc] gives gOcc as a proxy in
            // eOcc, then iOcc as a proxy in that proxy.
            var cOcc = list.First();
            // The first entry is skipped because it is already the starting context.
            foreach (var sub in list.Skip(1))
            {
                cOcc = cOcc.FindSubOccurrence(sub);
            }

            return cOcc;
        }

        public static ComponentOccurrence GetNativeObjectOrProxy(this IInstanceRef instance)
        {
            if (instance?.PlatformObject == null) return null;

            var cur = instance;
            var list = new List<ComponentOccurrence>();
            // Unlike the overload above, this walk relies only on the parents and stops at the first
            // ancestor without a non-empty platform object.
            while (cur != null && cur.PlatformObject?.Empty == false)
            {
                list.Insert(0, cur.PlatformObject.NativeObject as ComponentOccurrence);

                cur = cur.Parent as IInstanceRef;
            }

            // The list is empty when the instance's own platform object is marked Empty; its
            // native object is returned then.
            if (list.Count == 0)
                return instance.PlatformObject.NativeObject as ComponentOccurrence;

            var cOcc = list.First();
            // Removes the starting context, the same step the overload above does with Skip(1).
            list.RemoveAt(0);
            foreach (var sub in list)
            {
                cOcc = cOcc.FindSubOccurrence(sub);
            }

            return cOcc;
        }

        private static ComponentOccurrence FindSubOccurrence(this ComponentOccurrence contextOccurence,
            ComponentOccurrence reference)
        {
            // Searches only the direct sub-occurrences, each seen as a proxy in contextOccurence.
            // A proxy matches when its native object is the reference occurrence; the first match
            // is returned, and null is returned if there is none.
            foreach (ComponentOccurrenceProxy item in contextOccurence.SubOccurrences)
            {
                if (reference == item.NativeObject)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Аккуратно ищем данный ComponentDefinition в документе (может лежать как в Part, так и в Assembly)
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static ComponentOccurrence FindOccurenceInDocument(_Document doc, ComponentDefinition context)
        {
            // Only part and assembly documents are searched; any other document kind gives null.
            ComponentDefinition definition;
            if (doc is PartDocument partdoc)
            {
                definition = partdoc.ComponentDefinition;
            }
            else if (doc is AssemblyDocument assemdoc)
            {
                definition = assemdoc.ComponentDefinition;
            }
            else
                return null;
            // Only the top-level occurrences are checked; the first valid one whose Definition is
            // the same object as context is returned.
            foreach (ComponentOccurrence subOccurrence in definition.Occurrences)
            {
                if (IsValid(subOccurrence) && subOccurrence.Definition == context)
                    return subOccurrence;
            }

            return null;
        }

        //Здесь считает что все эти хитрые кастания верны. И поэтому тут эксепшенов быть не должно.
        public static Application GetApplication(IElement instance)
        {
            // The result is null when the definition's Application is not an Inventor Application.
            return NativeDefinition(instance).Application as Application;
        }
        public static Application GetApplication(this IElementRef instance)
        {
            return NativeDefinition(instance).Application as Application;
        }



        public static Document GetDefinitionDocument(IElement instance)
        {
            // Null element or missing native definition gives null.
            return instance==null ? null : NativeDefinition(instance)?.Document as Document;
        }

        public static ComponentDefinition GetComponentDefinition(Document document)
        {
            // Only part and assembly documents have a component definition here; every other kind
            // gives null.
            if (document is PartDocument partDocument)
            {
                return partDocument.ComponentDefinition;
            }
            else if (document is AssemblyDocument asmDocument)
            {
                return asmDocument.ComponentDefinition;
            }

            return null;
        }

        public static ComponentDefinition NativeDefinition(this IInstanceRef part)
        {
            // Throws if the instance has no platform object, since the value is not null-checked.
            return part.PlatformObject.NativeDefinition();
        }
        public static ComponentDefinition NativeDefinition(this IGroup group)
        {
            // Check order matters: a unique group is handled first, then any group that is also an
            // instance reference, then a plain element implementation. Every other group type
            // throws.
            if (group is PRIBEREN.Model.GroupUnique u)
                return u.PlatformObject.NativeDefinition();
            // other groups of the model that are references (multiple fasteners)
            if (group is IInstanceRef r)
                return r.PlatformObject.NativeDefinition();
            if (group is ElementImpl element)
                return element.PlatformObject.NativeDefinition();
            throw new Exception("Cast to another implementation");
        }

        internal static InvAssemblyDefinition Definition(this IElement element)
        {
            // Null for elements not of type ElementImpl or without a platform object.
            if (!(element is ElementImpl group)) return null;

            var platformObject = group.PlatformObject;
            if (platformObject == null) return null;

            return platformObject.Definition();
        }

        public static ComponentDefinition NativeDefinition(this IElement element)
        {
            // Null for other implementations or a missing platform object, instead of throwing
            // like the group overload.
            return element is ElementImpl group
                ? group.PlatformObject?.NativeDefinition()
                : null;
        }

        /// <summary>
        /// Получить блок по имени из определения компонента (определения фрейма)
        /// </summary>
        /// <param name="componentDefinition"></param>
        /// <param name="blockname"></param>
        /// <param name="CreateIfNotExists"></param>
        /// <returns></returns>
        public static SketchBlockDefinition GetBlockDefinition(ComponentDefinition componentDefinition, string blockname, bool CreateIfNotExists)
        {
            // Only part definitions hold sketch blocks in this code; assemblies and other
            // definitions give null.
            if (componentDefinition == null)
            {
                return null;
            }

            if (componentDefinition is PartComponentDefinition partdefinition)
            {
                return GetBlockDefinition(partdefinition, blockname, CreateIfNotExists);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Получить блок по имени из определения компонента (определения фрейма)
        /// </summary>
        /// <param name="componentDefinition"></param>
        /// <param name="blockname"></param>
        /// <param name="CreateIfNotExists"></param>
        /// <returns></returns>
        public static SketchBlockDefinition GetBlockDefinition(PartComponentDefinition componentDefinition, string blockname, bool CreateIfNotExists)
        {
            if (componentDefinition == null)
            {
                return null;
            }

            // Names are compared ordinally and case-sensitively, and the first match wins.
            foreach (SketchBlockDefinition sketch in componentDefinition.SketchBlockDefinitions)
            {
                if (string.Equals(sketch.Name, blockname))
                {
                    return sketch;
                }
            }

            // A block is added only after no match was found, so this method never creates a
            // duplicate of a name it can see.
            if (CreateIfNotExists)
            {
                return componentDefinition.SketchBlockDefinitions.Add(blockname);
            }

            return null;

        }


        /// <summary>
        /// "Выбор материала из списка материалов; компонент.Материал; это свойство Материал" равнозначно
        /// Получить материал в зависимости от его семейства для данного определения компонента (берём определение компонента т.к. материалы лежат как в компоненте, так и в документе. В общем вобще можно выбирать как хочется)
        /// </summary>
        /// <param name="componentDefinition"> componentDefinition.Document - должен быть PartDocument, т.к. componentDefinition.Document.Materials возращает пустую коллецию для деталей</param>
        /// <param name="family"></param>
        /// <returns></returns>
        public static Material GetMaterial(this PartComponentDefinition componentDefinition, MaterialFamily family)
        {
            // Materials are read from the part document; a definition whose document is not a
            // PartDocument gives null.
            var materials = (componentDefinition.Document as PartDocument)?.Materials;

            if (materials == null)
                return null;

            foreach (Material material in materials)
            {
                // The platform-side internal name is matched against the family's PlatformName.
                if (material.InternalName == family.PlatformName)
                {
                    return material;
                }
            }


            // When no material matches the family, the material currently set on the definition is
            // returned.
            return componentDefinition.Material;
        }

        public static RenderStyle GetRenderStyle(PRIBEREN.Model.Definitions.Properties.Material material, AssemblyComponentDefinition componentDefinition)
        {
            // Both Material overloads just forward the material's family.
            return GetRenderStyle(material.Family, componentDefinition);
        }
        public static RenderStyle GetRenderStyle(PRIBEREN.Model.Definitions.Properties.Material material, ComponentDefinition componentDefinition)
        {
            return GetRenderStyle(material.Family, componentDefinition);
        }
        public static RenderStyle GetRenderStyle(MaterialFamily family, ComponentDefinition componentDefinition)
        {

            // A definition whose document cannot be cast to Document gives null.
            var document = componentDefinition.Document as Document;
            if (document == null)
                return null;

            var styles = document.RenderStyles;

            if (styles == null)
                return null;

            foreach (RenderStyle renderStyle in styles)
            {
                // The document's render styles are searched by internal name for the family's
                // PlatformRenderStyleName.
                if (renderStyle.InternalName == family.PlatformRenderStyleName)
                {
                    return renderStyle;
                }
            }

            // The fallback to the current material's style applies only to parts; assemblies
            // without a matching style get null.
            if (!(componentDefinition is PartComponentDefinition definition)) return null;
            Material mat = definition.Material;
            if (mat != null)
            {
                return mat.RenderStyle;
            }

            return null;
        }

        public static ICollection<string> GetBlockNames(ComponentDefinition componentDefinition)
        {
            List<string> result = new List<string>();

            // Non-part definitions give an empty list.
            if (componentDefinition is PartComponentDefinition partDefinition)
                foreach (SketchBlockDefinition blockDefinition in partDefinition.SketchBlockDefinitions)
                {
                    // Blocks whose names end in ".CUT" or start with "{apollon" are left out; both
                    // tests are case-sensitive.
                    if (blockDefinition.Name.EndsWith(".CUT") ||
                        blockDefinition.Name.StartsWith("{apollon"))
                        continue;

                    result.Add(blockDefinition.Name);
                }

            return result;
        }

        public static global::Inventor.ModelParameter GetModelParam(ComponentDefinition ComponentDefinition, int index = -1)
        {
            // Casts to a part definition and forwards the call; the result of the cast is not
            // checked here.
            PartComponentDefinition partComponentDefinition = ComponentDefinition as PartComponentDefinition;
            return GetModelParam(partComponentDefinition, index);
        }

        public static global::Inventor.ModelParameter GetModelParam(PartComponentDefinition ComponentDefinition, int index = -1)
        {
            // A definition with no model parameters gives null.
            if (ComponentDefinition.Parameters.ModelParameters.Count == 0) return null;

            // A negative index counts back from the end of Inventor's 1-based collection. For
            // example, with Count 5, index -1 gives 5 + (-1) + 1 = 5, the last parameter, and -2
            // gives 4. The default therefore returns the last parameter.
            if (index < 0)
                return ComponentDefinition.Parameters.ModelParameters[
                    ComponentDefinition.Parameters.ModelParameters.Count + index + 1];
            else
                return ComponentDefinition.Parameters.ModelParameters[index];
        }




        /// <summary>
        /// Builds a matrix for the iso top-right view of the first window and leaves the camera as
        /// it was. The x axis is up × view direction, the y axis is the camera's up vector, and the
        /// z axis points from the target to the eye, all placed at the origin.
        /// </summary>
        public static Matrix GetViewCubeTransformation(ComponentDefinition component)
        {
            var tg = (component.Application as Application).TransientGeometry;
            var doc = component.Document as Document;

            var matrix = tg.CreateMatrix();

            // A document without views gives the fresh matrix from CreateMatrix unchanged.
            if (doc.Views.Count < 1)
                return matrix;

            // Views are 1-based, so this is the first view.
            var cam = doc.Views[1].Camera;

            // Up, target and eye are copied before the orientation switch so they can be written
            // back afterwards.
            UnitVector savedUp = cam.UpVector.Copy();
            Point savedTarget = cam.Target.Copy();
            Point savedEye = cam.Eye.Copy();



            // Switching the orientation type is used only to read the camera values for that
            // standard view.
            cam.ViewOrientationType = ViewOrientationTypeEnum.kIsoTopRightViewOrientation;
            UnitVector up = cam.UpVector;
            Point target = cam.Target;
            Point eye = cam.Eye;
            // Restore the original orientation.
            cam.UpVector = savedUp;
            cam.Target = savedTarget;
            cam.Eye = savedEye;

            var origin = tg.CreatePoint(0, 0, 0);
            // View direction runs from target to eye, i.e. toward the viewer.
            var view = target.VectorTo(eye).AsUnitVector();
            var upVector = up;
            var xDirection = upVector.CrossProduct(view);

            matrix.SetCoordinateSystem(origin, xDirection.AsVector(), upVector.AsVector(), view.AsVector());




            return matrix;
        }


        internal static void CloseDocIfUnvisible(global::Inventor.Application app, global::Inventor.Document doc)
        {
            try
            {
                // Only open documents are considered; a closed one is left alone.
                if (doc.Open)
                {
                    var docsE = app.Documents.VisibleDocuments;
                    bool visib = false;
                    // Compares against each visible document by reference.
                    foreach (_Document docVisib in docsE)
                    {
                        if (doc == docVisib)
                        {
                            visib = true;
                            break;
                        }
                    }
                    // Passing true to Close skips saving, so unsaved changes of an invisible
                    // document are discarded.
                    if (!visib)
                        doc.Close(true);
                }
            }
            catch { }
        }

        internal static WorkPlane CreatePlane(this WorkPlanes workPlanes, Point3D basePoint, UnitVector3D xAxis, UnitVector3D yAxis, Matrix3D mtx = null, bool constrMode = true)
        {
            // When mtx is given, the point and both axes are transformed by it before conversion;
            // otherwise they are used as given. constrMode is passed as the construction flag of
            // the fixed plane.
            return workPlanes.AddFixed(GeometryFactory.Create(mtx == null ? basePoint : basePoint.Transformed(mtx)), GeometryFactory.Create(mtx == null ? xAxis : xAxis.Transformed(mtx)), GeometryFactory.Create(mtx == null ? yAxis : yAxis.Transformed(mtx)), constrMode);
        }

        /// <summary>
        /// Запускает глобальную транзакцию Инвентора в документе определения элемента
        /// (или, если возможно, в документе его основного контекста)
        /// </summary>
        /// <param name="element"></param>
        /// <param name="trasactionText"></param>
        /// <param name="mainContextTransactionIfPossible"></param>
        /// <returns></returns>
        public static global::Inventor.Transaction StartTransaction(IElementRef element, string trasactionText, bool mainContextTransactionIfPossible = false)
        {
            // With the flag set and an occurrence present, the transaction opens in the definition
            // that contains the element's occurrence. Otherwise it opens in the element's own
            // definition.
            var definition = mainContextTransactionIfPossible ? GetComponentOccurrence(element)?.ContextDefinition : null;
            definition = definition ?? element.NativeDefinition();

            var application = definition.Application as global::Inventor.Application;

            // The returned global transaction stays open; the caller ends or aborts it.
            return application.TransactionManager.StartGlobalTransaction(definition.Document as _Document, trasactionText);
        }

        /// <summary>
        /// Static and shared by all callers; it is not set anywhere in this class.
        /// </summary>
        internal static Application CurrentApplication { get; set; }

        /// <summary>
        /// Static and shared; callers store the unit type here.
        /// </summary>
        public static UnitsTypeEnum CurrentUnitsType { get; set; }

        public static bool IsImperial(Document doc)
        {
            // Decides by the document's length units only.
            return IsImperial(doc.UnitsOfMeasure.LengthUnits);
        }
        public static bool IsImperial(UnitsTypeEnum unitsType)
        {
            // Inch, foot, yard and mile count as imperial; the metric units and any unit not
            // listed return false.
            switch (unitsType)
            {
                case UnitsTypeEnum.kInchLengthUnits:
                case UnitsTypeEnum.kFootLengthUnits:
                case UnitsTypeEnum.kYardLengthUnits:
                case UnitsTypeEnum.kMileLengthUnits:
                    return true;
                case UnitsTypeEnum.kCentimeterLengthUnits:
                case UnitsTypeEnum.kMillimeterLengthUnits:
                case UnitsTypeEnum.kMeterLengthUnits:
                case UnitsTypeEnum.kMicronLengthUnits:
                    return false;
            }
            return false;
        }
        public static System.Windows.Media.Media3D.Material CreateMaterial(ComponentDefinition componentDefinition, PRIBEREN.Model.Definitions.Properties.Material mat)
        {
            // A null material gives an opaque dark-gray diffuse layer plus a half-transparent
            // white specular layer with power 15.
            if (mat == null)
            {
                var diffuse2 = new DiffuseMaterial(new SolidColorBrush(Colors.DarkGray) { Opacity = 1.0 });
                var specular2 = new SpecularMaterial(new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)), 15);
                return new MaterialGroup
                {
                    Children = {
                    diffuse2,
                    specular2
                    }
                };
            }

            // GetRenderStyle can return null when neither a style nor a part material matches;
            // the default material is used then.
            RenderStyle renderStyle = GetRenderStyle(mat, componentDefinition);
            if (renderStyle == null)
                return CreateMaterial(componentDefinition, null);
            renderStyle.GetDiffuseColor(out byte diffRed, out byte diffGreen, out byte diffBlue);
            renderStyle.GetSpecularColor(out byte specRed, out byte specGreen, out byte specBlue);
            renderStyle.GetAmbientColor(out byte ambRed, out byte ambGreen, out byte ambBlue);
            renderStyle.GetEmissiveColor(out byte emRed, out byte emGreen, out byte emBlue);

            // Every layer is fully opaque in colour, and the render style's opacity is applied to
            // each brush instead.
            var diffuse = new DiffuseMaterial(new SolidColorBrush(Color.FromArgb(255, diffRed, diffGreen, diffBlue)) { Opacity = renderStyle.Opacity });

            var specular = new SpecularMaterial(new SolidColorBrush(Color.FromArgb(255, specRed, specGreen, specBlue)) { Opacity = renderStyle.Opacity }, 15);

            var emissive = new EmissiveMaterial(new SolidColorBrush(Color.FromArgb(255, emRed, emGreen, emBlue)) { Opacity = renderStyle.Opacity });

            var materialGroup = new MaterialGroup
            {
                Children = {
                diffuse,
                specular,
                emissive
                }
            };


            return materialGroup;
        }

        /// <summary>
        /// Видимость Frame и Support
        /// Меняет видимость элемента,баров,панелей и их осей
        /// </summary>
        /// <param name="element"></param>
        /// <param name="visibility"></param>
        public static void SetConstructionVisibilty(IElementRef element, bool visibility)
        {
            // Gathers the facade's elements when the reference is a facade, plus all bars, panels
            // and fasteners. Bars and panels also contribute their inner instances, each with the
            // same context, while fasteners are not expanded. Every collected part is then
            // resolved to an occurrence or proxy in its context and its Visible flag is set.
            var constructionParts = new List<ContextDependentInstance>();

            if (element is IFacade facade)
            {
                foreach (var elem in facade.Elements)
                    constructionParts.Add(ContextDependentInstance.Create(elem, element));
            }

            var bars = ModelRequester.GetBars(element);

            var fasteners = ModelRequester.GetFasteners(element);
            var panels = ModelRequester.GetPanels(element);

            constructionParts.AddRange(bars);
            constructionParts.AddRange(panels);
            constructionParts.AddRange(fasteners);

            foreach (var bar in bars)
            {
                foreach (var instance in bar.Reference.GetInstances())
                {
                    constructionParts.Add(ContextDependentInstance.Create(instance, bar.Context));
                }


            }
            foreach (var panel in panels)
            {
                foreach (var instance in panel.Reference.GetInstances())
                {
                    constructionParts.Add(ContextDependentInstance.Create(instance, panel.Context));
                }


            }




            foreach (var d in constructionParts)
            {
                // Resolving through the context makes the change apply to the occurrence as placed
                // in that context, not only to its definition.
                var p = d.Context.GetNativeObjectOrProxy(d.Reference);

                p.Visible = visibility;

            }

        }



        public static ICollection<FaceProxy> GetRestrictedFaces(IFacadeRef context, IElementRef element)
        {
            //Если у элемента есть действительная связь - отдадим грани поверхности рамы
            if (element.HasValidConnection())
            {
                // The frame surface may come in pieces; the faces of all pieces are given.
                var frameSurfaces = element.GetFrameSurface()?.PlanarSurfaces.Select(piece => piece.Item1).OfType<SurfaceInv>().ToList();
                // A connected element whose frame surface has no usable pieces gives null, not an
                // empty list.
                if (frameSurfaces == null || frameSurfaces.Count == 0) return null;

                return frameSurfaces.SelectMany(frameSurface => frameSurface.GetFaceProxies(null)).ToList();
            }


            // Without a valid connection, the framework's own faces are used instead. Each face is
            // re-proxied into the context's framework occurrence so it is expressed in the
            // facade's assembly space.
            var nativeFaces = (element.Framework as ElementFrameworkImpl).GetFaces();
            var frameworkOccurrence = GetFrameworkOccurrenceOrProxy(context);

            var faces = new List<FaceProxy>();
            foreach (FaceProxy face in nativeFaces)
            {
                frameworkOccurrence.CreateGeometryProxy(face.NativeObject, out object proxy);
                // Only proxies that come back as FaceProxy are kept.
                if (proxy is FaceProxy fc)
                    faces.Add(fc);
            }

            return faces;

        }


        public static IReadOnlyCollection<IElementPlatformObject> GetElementOccurrenceDefinitions(this IFacadeRef facade)
        {
            // A facade without a native definition gives an empty list.
            var facadeDefinition = facade.Source.NativeDefinition();
            var elements = new List<IElementPlatformObject>();
            if (facadeDefinition != null)
            {
                var app = facadeDefinition.Application as Application;

                // Only direct occurrences of the facade definition are scanned. References to
                // non-assembly documents are skipped, and only assemblies that GetComponentType
                // classifies as Facade are returned.
                foreach (ComponentOccurrence subOcc in facadeDefinition.Occurrences)
                {
                    var desc = subOcc.ReferencedDocumentDescriptor;

                    if (desc.ReferencedDocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                        continue;

                    //Если элемент подавлен (или его документ подавлен) - читаем ссылку напрямую из инвентора
                    if (subOcc.Suppressed || desc.ReferenceSuppressed)
                    {
                        // A suppressed occurrence may give no referenced document, so the file
                        // descriptor is used to find or load it.
                        AssemblyDocument ad = desc.ReferencedDocument as AssemblyDocument;
                        if (ad == null)
                        {
                            var descriptor = desc.ReferencedFileDescriptor;

                            // A missing file is skipped.
                            if (descriptor.ReferenceMissing) continue;

                            var refFileName = descriptor.ReferencedFile.FullFileName;
                            // An already open assembly is reused, matched by full path ignoring
                            // case.
                            var opened = app.Documents.OfType<AssemblyDocument>()
                                .FirstOrDefault(d => d.FullFileName.ToLower() == refFileName.ToLower());
                            if (opened != null)
                            {
                                ad = opened;
                            }
                            else
                            {
                                // Otherwise the file is opened invisibly, and its reference is
                                // released so Inventor can close it once it is no longer used; the
                                // loaded assembly is still used below.
                                var refDoc = app.Documents.Open(refFileName, false);
                                var loadedAssemblyDocument = refDoc as AssemblyDocument;
                                if (loadedAssemblyDocument != null)
                                    ad = loadedAssemblyDocument;
                                if (refDoc != null)
                                    ((Document)refDoc).ReleaseReference();
                            }
                        }


                        if (ad == null)
                            continue;


                        if (InvOccurenceDefinition.GetComponentType(ad.ComponentDefinition) != ElementComponentType.Facade)
                            continue;


                        var element =
                            new InvElementOccurrence(ad.ComponentDefinition);
                        elements.Add(element);
                    }
                    else
                    {
                        // For unsuppressed occurrences the definition is read directly, skipping
                        // missing references.
                        if (desc.ReferenceMissing)
                            continue;

                        if (InvOccurenceDefinition.GetComponentType(subOcc.Definition) != ElementComponentType.Facade)
                            continue;

                        var element = new InvElementOccurrence(
                            subOcc.Definition as AssemblyComponentDefinition);
                        elements.Add(element);
                    }

                }

            }
            return elements;
        }

        /// <summary>
        /// Проверяет, что вхождение существует, не подавлено и ссылается на доступный неподавленный документ
        /// </summary>
        /// <param name="occurrence"></param>
        /// <returns></returns>
        public static bool IsValid(this ComponentOccurrence occurrence)
        {
            // Null is checked first so the property reads below never run on a null occurrence.
            if (occurrence == null)
                return false;

            if (occurrence.Suppressed)
                return false;

            var desc = occurrence.ReferencedDocumentDescriptor;

            if (desc.ReferenceSuppressed)
                return false;

            if (desc.ReferenceMissing)
                return false;

            return true;
        }
    }
}
