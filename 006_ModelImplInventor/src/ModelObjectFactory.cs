/*
 * Maps Inventor assemblies, occurrences and model definitions to the model's element, instance and
 * platform-object types. Occurrences already in the model are read through the component-type tag
 * on their definition, in InitPlatformObject, InitializeObject and InitializeElement. New
 * instances get an unbound platform object chosen from their definition, in CreatePlatformObject
 * and Generate. InitializeObject resolves bar-part segments through their owning bar and panel
 * parts through their panel's definition. The class also keeps process-wide display texts for
 * feature kinds.
 */
using System.Collections.Generic;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using System.Linq;
using Inventor;

namespace Model.Impl.Inventor {
    public static class ModelObjectFactory {
        internal static IElementFramework CreateFramework(IElement parent)
        {
            return ElementFrameworkImpl.Create(parent);
        }

        /// <summary>
        /// Adds a second occurrence of the framework definition, found from the first surface, to
        /// the owner's assembly at a copy of the original transformation so it lands in the same
        /// place, then wraps it and restricts it to the given surfaces.
        /// </summary>
        internal static IElementFramework CopyFramework(IEnumerable<IPlanarSurface> surfaces, IElement owner)
        {
            var frameworkOccurence = GeometryHelper.GetFrameworkOccurence(surfaces?.FirstOrDefault());

            var copyOccurence = ComponentHelper.NativeDefinition(owner).Occurrences.AddByComponentDefinition(
                frameworkOccurence.Definition, frameworkOccurence.Transformation.Copy());
            copyOccurence.Grounded = true;

            var copyFramework = ElementFrameworkImpl.Create(owner, new InvFrameworkOccurence(copyOccurence));
            copyFramework.SetRestriction(surfaces, true);

            return copyFramework;
        }

        /// <summary>
        /// Returns null for an invalid occurrence or for any tag without a platform wrapper, such
        /// as Element or Facade.
        /// </summary>
        private static IPlatformObject InitPlatformObject(ComponentOccurrence occurrence)
        {
            if (!ComponentHelper.IsValid(occurrence))
                return null;

            // the types the platform objects tag their definitions with
            var type = InvOccurenceDefinition.GetComponentType(occurrence.Definition);
            switch (type) {
                case ElementComponentType.BarElement:
                    return InvBarOccurrence.Create(occurrence, type);
                case ElementComponentType.Panel:
                    return InvPanelOccurrence.Create(occurrence, type);
                case ElementComponentType.SingleFastener:
                    return InvSingleFastenerOccurrence.Create(occurrence, type);
                case ElementComponentType.MultipleFastener:
                    return InvMultipleFastenerOccurrence.Create(occurrence, type);
                // A BarPartSegment tag gives the single-segment wrapper, and a BarPart tag gives
                // the multiple-segment wrapper.
                case ElementComponentType.BarPartSegment:
                    return new InvBarPartSegmentOccurence(occurrence);
                case ElementComponentType.BarPart:
                    return new InvBarPartMultipleSegmentOccurence(occurrence);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order. Const part references are tested first and split by profile
        /// count, e.g. one profile gives BarPart and two give BarMultiplePart; fasteners, bars and
        /// panels follow in that order.
        /// </summary>
        private static ElementComponentType GetDefinitionType(IBaseInstanceDefinition def)
        {
            var partDef = def as IBarPartDefinitionConstReference;
            if (partDef != null) return partDef.PartDefinition.Profiles.Count == 1 ? ElementComponentType.BarPart : ElementComponentType.BarMultiplePart;

            var fastenerDef = def as FastenerDefinition;
            if (fastenerDef != null) return fastenerDef is SingleFastenerDefinition ? ElementComponentType.SingleFastener : ElementComponentType.MultipleFastener;

            if (def is IBarDefinition) return ElementComponentType.Bar;

            if (def is IPanelDefinition) return ElementComponentType.Panel;

            return ElementComponentType.Unknown;
        }

        /// <summary>
        /// Binds the instance to a fresh platform object from CreatePlatformObject; for an
        /// unrecognised definition that object is null.
        /// </summary>
        internal static void Generate(IInstanceRef instanceRef)
        {
            instanceRef.InitializeFrom(CreatePlatformObject(instanceRef));
        }

        /// <summary>
        /// Creates unbound wrappers whose constructors take no occurrence; a bar-part segment is
        /// typed by its DefinitionOccurence instead of its source definition.
        /// </summary>
        internal static IPlatformObject CreatePlatformObject(IInstanceRef instanceRef)
        {
            IBaseInstanceDefinition def = instanceRef.Source.Definition;
            if (instanceRef is IBarPartSegment instance) {
                def = instance.DefinitionOccurence;
            }

            var type = GetDefinitionType(def);
            switch (type)
            {
                case ElementComponentType.BarPart:
                    return new InvBarPartSegmentOccurence();
                case ElementComponentType.BarMultiplePart:
                    return new InvBarPartMultipleSegmentOccurence();
                case ElementComponentType.SingleFastener:
                    return new InvSingleFastenerOccurrence();
                case ElementComponentType.MultipleFastener:
                    return new InvMultipleFastenerOccurrence();
                case ElementComponentType.Bar:
                    return new InvBarOccurrence();
                case ElementComponentType.Panel:
                    return new InvPanelOccurrence();
                default:
                    return null;
            }
        }

        /// <summary>
        /// An Element-type assembly that itself holds Element occurrences is opened as a facade; an
        /// Element with none becomes a single element with no occurrence. Facade, Surface and Unknown
        /// assemblies are opened as facades as well.
        /// </summary>
        internal static IElementRef InitializeElement(AssemblyComponentDefinition componentDefinition)
        {
            switch (InvOccurenceDefinition.GetComponentType(componentDefinition))
            {
                case ElementComponentType.Element:
                    var occurrences = FacadeImpl.GetOccurrences(componentDefinition, ElementComponentType.Element);
                    // A null occurrence list compares as not greater than zero, so it is handled
                    // like an empty one.
                    if (occurrences?.Count() > 0)
                    {
                        return new FacadeRef(new FacadeImpl(componentDefinition));
                    }
                    var element = new ElementImpl();
                    element.Initialize(new InvElementOccurrence(componentDefinition));
                    return new ElementRef(element, null);
                case ElementComponentType.Facade:
                case ElementComponentType.Surface:
                case ElementComponentType.Unknown:
                    return new FacadeRef(new FacadeImpl(componentDefinition));
            }

            // Any other component type yields no element reference.
            return null;
        }

        /// <summary>
        /// Returns null for an invalid occurrence, for an unrecognised type, and for a segment
        /// whose owner is not a bar or whose part reference cannot be resolved.
        /// </summary>
        internal static IInstanceRef InitializeObject(IPlatformObject platformObject, IGroup owner)
        {
            var occurrence = platformObject?.Occurrence();
            if (!ComponentHelper.IsValid(occurrence))
                return null;
            // a panel's children are its parts, found by the part definition id on their occurrence
            if (owner is IPanel panel)
                return InitializePanelPart(platformObject, panel);

            IInstanceRef instance = null;
            var platObject = InitPlatformObject(occurrence);

            // Bars and panels are bound to their platform object by their constructors and
            // returned at once; segments and fasteners are built from their definitions and bound
            // by InitializeFrom after the switch.
            switch (platObject)
            {
                case IBarPlatformObject barPlatObject:
                    return new BarImpl(barPlatObject, owner as IElement);
                case IPanelPlatformObject panelPlatObject:
                    return new PanelImpl(panelPlatObject, owner as IElement);
                case IBarPartSegmentPlatformObject barPartSegmentOccurrence:
                    var constRef = GetConstRef(barPartSegmentOccurrence, owner as IBar);
                    if (constRef == null) return null;
                    instance = ModelFactory.Create(constRef, owner) as IBarPartSegment;
                    break;
                case IFastenerPlatformObject fastenerPlatformObject:
                    instance = ModelFactory.Create(
                        FastenerDefinition.Read(fastenerPlatformObject.DefinitionData),
                        owner);
                    break;
                default:
                    // An Element assembly has no platform wrapper, so it is recognised here and
                    // returned with both its definition and this occurrence.
                    if (InvOccurenceDefinition.GetComponentType(occurrence.Definition)
                        == ElementComponentType.Element)
                    {
                        var element = new ElementImpl();
                        element
                            .Initialize(
                                new InvElementOccurrence(
                                    occurrence.Definition as AssemblyComponentDefinition));
                        return new ElementRef(element,
                            new InvElementOccurrence(occurrence));
                    }
                    break;
            }

            instance?.InitializeFrom(platObject);
            return instance;
        }

        /// <summary>
        /// Looks up the segment's part reference by the ID stored on its occurrence and turns it
        /// into a constant reference. Variant parts use the bar's variant, and panel-dependant
        /// parts use a panel thickness. A null bar, an unknown ID or any other kind gives null.
        /// </summary>
        private static IBarPartDefinitionConstReference GetConstRef(IBarPartSegmentPlatformObject platformObj, IBar bar)
        {
            if (bar == null) { return null; };
            var partRef = bar.Definition?.
                GetVariablePartRef(platformObj.BarPartDefinitionOccurenceID);
            if (partRef == null) return null;

            var occurrence = partRef as BarPartDefinitionVariantOccurence;
            if (occurrence != null)
            {
                return bar.Definition.GetConstPartReference(
                    occurrence,
                    bar.Variant);
            }

            var occurrenceDependant = partRef as BarPartDefinitionPanelDependantOccurence;
            if (occurrenceDependant != null)
            {
                var panelThickness = platformObj.PanelThickness;
                // A stored thickness below Millimeter.Null falls back to the bar's own panel
                // thickness.
                if (panelThickness < Millimeter.Null)
                    panelThickness = bar.PanelThickness;

                var consRef = bar.Definition.GetConstPartReference(
                    occurrenceDependant,
                    panelThickness);
                return consRef;
            }

            return null;
        }

        /// <summary>
        /// Builds a part for a new panel without an occurrence; the double-layer check must come
        /// first, since that definition would otherwise be wrapped as a simple part.
        /// </summary>
        internal static IPanelPart CreatePanelPart(IPanelPartDefinition definition, IPanel parent)
        {
            if (definition == null) return null;
            if (definition is DoubleLayerDummyPanelPartDefinition doublePart)
                return new DoubleLayerDummyPanelPart(doublePart, parent);

            return new SimplePanelPart(definition, parent);
        }

        internal static IPanelPart InitializePanelPart(IPlatformObject platformObject, IPanel parent)
        {
            var occurrence = platformObject.Occurrence();
            // The definition ID is read from the occurrence itself; an ID that the panel's
            // definition does not list yields null.
            var definitionPart = parent.Definition.GetPart(PanelPartImpl.GetDefinitionID(occurrence));

            if (definitionPart is DoubleLayerDummyPanelPartDefinition doublePart)
                return new DoubleLayerDummyPanelPart(doublePart, occurrence, parent);

            if (definitionPart != null)
                return new SimplePanelPart(definitionPart, occurrence, parent);

            return null;
        }

        #region Features


        /// <summary>
        /// These static, mutable fields are shared by all callers in the process;
        /// SetFeatureDisplayTexts replaces all four at once and stores null arguments as given.
        /// </summary>
        private static string _CutFeatureDispayText = "Cut";
        private static string _NotchFeatureDispayText = "Notch";
        private static string _LatchFeatureDispayText = "Latch";
        private static string _CutPlaneFeatureDispayText = "CutPlane";
        internal static string CutFeatureDispayText => _CutFeatureDispayText;
        internal static string NotchFeatureDispayText => _NotchFeatureDispayText;
        internal static string LatchFeatureDispayText => _LatchFeatureDispayText;
        internal static string CutPlaneFeatureDispayText => _CutPlaneFeatureDispayText;

        public static void SetFeatureDisplayTexts(string cutFeatureName,
            string notchFeatureName,
            string latchFeatureName,
            string cutPlaneFeatureName)
        {
            _CutFeatureDispayText = cutFeatureName;
            _NotchFeatureDispayText = notchFeatureName;
            _LatchFeatureDispayText = latchFeatureName;
            _CutPlaneFeatureDispayText = cutPlaneFeatureName;
        }

        #endregion

    }
}
