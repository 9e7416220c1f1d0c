/*
 * Wraps an Inventor component occurrence, and the definition it places, behind the model's
 * platform-object interface. The definition wrapper comes from the constructor or, when absent, is
 * built lazily from the occurrence, and NativeDefinition prefers the occurrence's own definition
 * over the wrapper's. Most members do nothing or return defaults while no occurrence exists.
 * GenerateNativeObject creates the occurrence in an owner assembly and DeleteNativeObject removes
 * it. Model data is kept in attribute sets, read through AttributeHelper, on the occurrence, its
 * definition and its geometry.
 */
namespace Model.Impl.Inventor.PlatformObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Inventor;
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Enums;
    using PRIBEREN.Model.PlatformObjects;
    using PRIBEREN.NetMath;

    /// <summary>
    /// Platform object of the model on Inventor: pairs a definition wrapper with its optional
    /// native ComponentOccurrence; a null occurrence means the object is not placed yet.
    /// </summary>
    public abstract class InvOccurrence : IPlatformObject
    {
        /// <summary>
        /// Property set and property names under which SetDefinitionPartNumber writes into the
        /// definition document.
        /// </summary>
        const string _DesignTrackingProperties = "Design Tracking Properties";
        const string _PartNumber = "Part Number";
        const string PN_DefinitionHash = "DefinitionHash";

        /// <summary>
        /// Occurrences being deleted by the model itself; the document delete handler skips them.
        /// </summary>
        static readonly HashSet<ComponentOccurrence> _Removed = new HashSet<ComponentOccurrence>();

        /// <summary>
        /// Set by the constructor or FastCopyFrom, or filled lazily by Definition; stays null while
        /// neither a definition nor an occurrence is known.
        /// </summary>
        InvOccurenceDefinition _Definition;

        /// <summary>
        /// Either argument may be null: a null occurrence leaves the object unplaced, and a null
        /// definition is derived later from the occurrence.
        /// </summary>
        internal InvOccurrence(InvOccurenceDefinition definition, ComponentOccurrence occurrence)
        {
            _Definition = definition;
            NativeObj = occurrence;
        }

        /// <summary>
        /// True only while DeleteNativeObject is deleting this occurrence; null gives false.
        /// </summary>
        internal static bool IsRemoved(ComponentOccurrence occurrence) => occurrence != null && _Removed.Contains(occurrence);

        internal static IGenData GetGenData(ComponentOccurrence occurrence, bool createIfNotExists = true)
            => AttributeHelper.GetGenData(occurrence, createIfNotExists);

        /// <summary>
        /// Changed only by the constructor, GenerateNativeObject, FastCopyFrom and
        /// DeleteNativeObject.
        /// </summary>
        internal ComponentOccurrence NativeObj { get; private set; }

        public object NativeObject => NativeObj;

        /// <summary>
        /// A wrapper made from an occurrence alone reads the definition from that occurrence.
        /// </summary>
        internal InvOccurenceDefinition Definition
            => _Definition ?? (_Definition = NativeObj == null ? null : new InvOccurenceDefinition(NativeObj.Definition, ElementComponentType.None, false));

        /// <summary>
        /// A placed occurrence answers with its own definition; otherwise the wrapper's is used,
        /// and the result is null when neither exists.
        /// </summary>
        internal ComponentDefinition NativeDefinition => NativeObj?.Definition ?? Definition?.NativeDefinition;

        public ElementComponentType ComponentType => Definition?.ComponentType ?? ElementComponentType.None;

        /// <summary>
        /// Creates the occurrence's attribute set when it is missing; DefinitionData does the same
        /// for the definition.
        /// </summary>
        public IGenData ObjectData => GetGenData(NativeObj, true);

        public IGenData DefinitionData => InvOccurenceDefinition.GetGenData(NativeDefinition, true);

        /// <summary>
        /// Inventor objects need no opening before a change.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void PersistComponentType()
        {
            DefinitionData.Set(InvOccurenceDefinition.PN_ElementComponentType, ComponentType);
        }

        /// <summary>
        /// Grounding and ungrounding do nothing before the object is placed.
        /// </summary>
        public void Fix()
        {
            if (NativeObj != null)
                NativeObj.Grounded = true;
        }

        public void Unfix()
        {
            if (NativeObj != null)
                NativeObj.Grounded = false;
        }

        public Matrix3D Transformation
        {
            get => GeometryFactory.Create(NativeObj?.Transformation);
            set
            {
                // A null matrix or an unplaced object leaves the placement unchanged.
                if (NativeObj != null && value != null)
                    NativeObj.Transformation = GeometryFactory.Create(value);
            }
        }

        public object PlatformApplication => NativeDefinition?.Application;

        public IInstanceRef ModelObject { get; set; }

        /// <summary>
        /// A missing definition or body collection makes the lifted comparison false.
        /// </summary>
        public bool HasBody => NativeDefinition?.SurfaceBodies?.Count > 0;

        public bool Empty => NativeObj == null;

        public string DefinitionDisplayName => Definition?.Document?.DisplayName;

        public string DisplayName => NativeObj?.Name;

        /// <summary>
        /// Write-only; needs a definition wrapper, which is null when there is neither a definition
        /// nor an occurrence.
        /// </summary>
        public string Description
        {
            set => Definition.Description = value;
        }

        public string Comments
        {
            set => Definition.Comments = value;
        }

        /// <summary>
        /// Names the occurrence after preferedName, adding ":n" with the first n that no sibling
        /// uses; with fistNameWithIndex the first name already carries ":1".
        /// </summary>
        public void SetNextFreeName(string preferedName, bool fistNameWithIndex)
        {
            if (NativeObj == null)
                return;

            // This occurrence is left out of the sibling names, so its own current name never
            // counts as taken.
            var names = new HashSet<string>(NativeObj.Parent.Occurrences.OfType<ComponentOccurrence>()
                .Where(occ => occ != NativeObj).Select(occ => occ.Name));
            // Example: with siblings named Bar and Bar:2, preferedName Bar and fistNameWithIndex
            // false, Bar is taken, count 2 gives Bar:2, also taken, and count 3 gives Bar:3.
            // Without the index, :1 is never tried.
            int count = 1;
            string result = fistNameWithIndex ? preferedName + ":1" : preferedName;
            while (names.Contains(result))
            {
                count++;
                result = $"{preferedName}:{count}";
            }
            NativeObj.Name = result;
        }

        /// <summary>
        /// Regular goes back to the proxy appearance; Deactivated and Invalid apply their asset;
        /// NotShown hides the occurrence.
        /// </summary>
        public void SetRepresentation(PRIBEREN.Model.RepresentationKind kind)
        {
            if (NativeObj == null)
                return;

            // Visibility is set first, so every kind other than NotShown also makes a hidden
            // occurrence visible again.
            NativeObj.Visible = kind != PRIBEREN.Model.RepresentationKind.NotShown;
            if (kind == PRIBEREN.Model.RepresentationKind.Regular)
            {
                NativeObj.AppearanceSourceType = AppearanceSourceTypeEnum.kProxyAppearance;
            }
            else if (kind != PRIBEREN.Model.RepresentationKind.NotShown)
            {
                // Any kind other than Invalid, NotShown and Regular maps to the Deactivated asset;
                // when no asset is found, the appearance stays as it was.
                var asset = AssetChooser.GetAsset(NativeObj.Parent.Document as Document,
                    kind == PRIBEREN.Model.RepresentationKind.Invalid ? Helpers.RepresentationKind.Invalid : Helpers.RepresentationKind.Deactivated);
                if (asset != null)
                    NativeObj.Appearance = asset;
            }
        }

        public bool IsBomFantom
        {
            get => NativeDefinition?.BOMStructure == BOMStructureEnum.kPhantomBOMStructure;
            // Setting needs a definition; false restores the default structure, not the one that
            // was there before.
            set => NativeDefinition.BOMStructure = value ? BOMStructureEnum.kPhantomBOMStructure : BOMStructureEnum.kDefaultBOMStructure;
        }

        /// <summary>
        /// Places the definition in the owner assembly (the model parent's when none is given) and
        /// sets the matrix; an object already placed only takes the matrix.
        /// </summary>
        public virtual bool GenerateNativeObject(Matrix3D matrix, object ownerDefinition = null)
        {
            if (NativeObj == null)
            {
                // Tries the owner as an assembly definition, then as a platform object, then the
                // model parent's platform object and finally the parent's native definition. The
                // first assembly definition found wins; a candidate that is not an assembly falls
                // through to the next.
                var parentDefinition = ownerDefinition as AssemblyComponentDefinition
                    ?? (ownerDefinition as IPlatformObject)?.NativeDefinition() as AssemblyComponentDefinition
                    ?? (ModelObject?.Parent as IInstanceRef)?.PlatformObject?.NativeDefinition() as AssemblyComponentDefinition
                    ?? (ModelObject?.Parent == null ? null : ComponentHelper.NativeDefinition(ModelObject.Parent) as AssemblyComponentDefinition);
                // Nothing is inserted without both an owner assembly and a definition to place.
                if (parentDefinition == null || NativeDefinition == null)
                    return false;

                var application = NativeDefinition.Application as Application;
                // Inserted with an identity matrix; the real placement comes from Transformation
                // below.
                NativeObj = parentDefinition.Occurrences.AddByComponentDefinition(NativeDefinition, application.TransientGeometry.CreateMatrix());
                // Grounded on insertion, so the parts list is numbered in insertion order.
                NativeObj.Grounded = true;
            }
            // Runs for new and already placed objects alike; a null matrix keeps the current
            // placement.
            Transformation = matrix;
            return true;
        }

        public void SetDefinitionPartNumber(string value)
        {
            var document = Definition?.Document;
            if (document != null)
                document.PropertySets[_DesignTrackingProperties][_PartNumber].Value = value ?? "";
        }

        /// <summary>
        /// Stores the id in the "GEN" attribute set of the component, where GetComponentById finds
        /// it.
        /// </summary>
        public void SetComponentId<T>(T Object, PlatformObjectID ID) where T : class
        {
            IGenData genData;
            // Cases are tried in order, so a FaceProxy is matched before the Face case; the
            // attribute set is created when it is missing.
            switch (Object)
            {
                case ExtrudeFeature extrude: genData = AttributeHelper.GetGenData(extrude, true); break;
                case PlanarSketch sketch: genData = AttributeHelper.GetGenData(sketch, true); break;
                case WorkPlane plane: genData = AttributeHelper.GetGenData(plane, true); break;
                case FaceProxy faceProxy: genData = AttributeHelper.GetGenData(faceProxy, true); break;
                case Face face: genData = AttributeHelper.GetGenData(face, true); break;
                case EdgeProxy edge: genData = AttributeHelper.GetGenData(edge, true); break;
                case ClientFeature feature: genData = AttributeHelper.GetGenData(feature, true); break;
                case NonParametricBaseFeature baseFeature: genData = AttributeHelper.GetGenData(baseFeature, true); break;
                case ComponentOccurrence occurrence: genData = AttributeHelper.GetGenData(occurrence, true); break;
                // The message names the type argument, not the runtime type: with T as object it
                // reads Object whatever was passed.
                default: throw new ArgumentException("unsupported component type " + typeof(T).Name);
            }
            genData.Set(ID.Name, ID.Value);
        }

        /// <summary>
        /// Both lookups need a native definition.
        /// </summary>
        public T GetComponentById<T>(PlatformObjectID id) where T : class
            => NativeDefinition.GetComponentById<T>(id);

        public ICollection<T> GetComponentsById<T>(PlatformObjectID id) where T : class
            => NativeDefinition.GetComponentsById<T>(id);

        /// <summary>
        /// Takes over the other object's placement and definition.
        /// </summary>
        public void FastCopyFrom(IPlatformObject other)
        {
            // Any other implementation is ignored; afterwards both wrappers refer to the same
            // occurrence and definition, and reading the other's Definition may build it first.
            if (other is InvOccurrence occurrence)
            {
                _Definition = occurrence.Definition;
                NativeObj = occurrence.NativeObj;
            }
        }

        /// <summary>
        /// Both overloads bind the property to the native definition, not to the occurrence.
        /// </summary>
        public IPlatformObjectStringProperty InitPropStr(string name) => new DocPropertyStr(NativeDefinition, name);

        public IPlatformObjectStringProperty InitPropStr(string name, string value) => new DocPropertyStr(NativeDefinition, name, value);

        /// <summary>
        /// False when there is no definition document.
        /// </summary>
        public bool IsImperial => Definition?.Document != null && ComponentHelper.IsImperial(Definition.Document);

        public string DefinitionHash
        {
            // A missing hash reads as empty, and null is stored as empty.
            get => DefinitionData.Get(PN_DefinitionHash, "");
            set => DefinitionData.Set(PN_DefinitionHash, value ?? "");
        }

        /// <summary>
        /// Removes the model data and the occurrence; the delete handler ignores this deletion.
        /// </summary>
        public void DeleteNativeObject()
        {
            var occurrence = NativeObj;
            if (occurrence != null)
            {
                // Model data is removed before the occurrence itself.
                AttributeHelper.DeleteAttributeSet(occurrence, false);
                // Registered for the duration of Delete2 so that IsRemoved reports it; the finally
                // unregisters it even when Delete2 throws, so the static set does not keep the
                // occurrence.
                _Removed.Add(occurrence);
                try
                {
                    occurrence.Delete2(true);
                }
                finally
                {
                    _Removed.Remove(occurrence);
                }
            }
            // Cleared and released even when nothing was placed.
            NativeObj = null;
            Release();
        }

        /// <summary>
        /// Releases the definition document.
        /// </summary>
        public void Release()
        {
            // Uses the field, not Definition, so no wrapper is built just to be released.
            if (_Definition != null && _Definition.NativeDefinition != null)
                _Definition.ReleaseDocument();
        }

        /// <summary>
        /// The base implementation always throws.
        /// </summary>
        public virtual IPlatformObject CreateReferencedCopy()
        {
            throw new Exception("Wrong call");
        }
    }
}
