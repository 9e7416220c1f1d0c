namespace Model.Impl.Inventor.PlatformObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIBEREN.Model.PlatformObjects;
    using global::Inventor;
    using PRIBEREN.Model.Enums;
    using Model.Impl.Inventor.Helpers;

    /// <summary>
    /// Implementation of InvAssemblyOccurrence
    /// </summary>
    public abstract class InvAssemblyOccurrence : InvOccurrence, IPlatformGroupObject
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="componentType">Determins the type of the assembly</param>
        /// <param name="displayName">Determins the display name</param>
        internal InvAssemblyOccurrence(ElementComponentType componentType, string displayName)
            :this(componentType)
        {
            // A null or empty displayName leaves the document's default name in place.
            if (!string.IsNullOrEmpty(displayName))
            {
                ((Document)NativeDefinition.Document).DisplayName = displayName;
                if (!Empty)
                {
                    SetNextFreeName(displayName, false);
                }
            }
        }

        /// <summary>
        /// This list is refilled on every read of Children, so earlier enumerations see the new
        /// contents.
        /// </summary>
        private readonly List<IPlatformObject> _Children = new List<IPlatformObject>();
        
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="componentType">Determins the type of the assembly</param>
        internal InvAssemblyOccurrence(ElementComponentType componentType)
            : base(new InvAssemblyDefinition(componentType), null)
        { }

        internal InvAssemblyOccurrence(ElementComponentType componentType, ComponentOccurrence occurence)
            : base(new InvAssemblyDefinition(componentType, occurence.Definition as AssemblyComponentDefinition), 
                  occurence)
        { }

        internal InvAssemblyOccurrence(InvAssemblyDefinition definition)
            : base(definition, null)
        { }

        /// <summary>
        /// Occurrence definition as InvAssemblyDefinition
        /// </summary>
        internal new InvAssemblyDefinition Definition
        {
            get { return base.Definition as InvAssemblyDefinition; }
        }

        /// <summary>
        /// Native component definition as AssemblyComponentDefinition
        /// </summary>
        internal new AssemblyComponentDefinition NativeDefinition
        {
            get { return base.NativeDefinition as AssemblyComponentDefinition; }
        }

        /// <summary>
        /// Enumerate all children and returns IPlatformObject enumerator
        /// </summary>
        public virtual IReadOnlyCollection<IPlatformObject> Children
        {
            get
            {
                // Each read rebuilds the list with new wrapper objects, so wrappers from one read
                // are not the same instances as those from the next.
                _Children.Clear();
                foreach (ComponentOccurrence occurrence in Definition.GetOccurrences())
                {
                    _Children.Add(new UnknownInvOccurrence(occurrence));
                }
                return _Children;
            }
        }

        /// <summary>
        /// Unlike Definition.GetOccurrences, this version does not check occurrence.Definition and
        /// has no exception guard.
        /// </summary>
        private static ICollection<ComponentOccurrence> GetOccurrences(AssemblyComponentDefinition definition)
        {
            var occurrences = new List<ComponentOccurrence>();
            foreach (ComponentOccurrence occurrence in definition.Occurrences)
            {
                if (ComponentHelper.IsValid(occurrence))
                {
                    occurrences.Add(occurrence);
                }
            }
            return occurrences;
        }

        /// <summary>
        /// Get the next free name for the object, based on the passed identifier (like a generic identifier)
        /// </summary>
        /// <param name="displayName">The identifier to search in</param>
        /// <returns>Next free unique name (based on the passed identifier)</returns>
        public string GetNextFreeDisplayName(string displayName)
        {
            var occurrences = GetOccurrences(NativeDefinition);
            var names = new HashSet<string>();
            foreach (var occurrence in occurrences)
            {
                names.Add(occurrence._DisplayName);
            }
            int n = 1;
            string prefix = displayName;
            // Suffixes are two-digit and zero-padded: "Bar" becomes "Bar_01", then "Bar_02", and
            // so on.
            while (names.Contains(displayName))
            {
                displayName = prefix + "_" + n.ToString("D2");
                n++;
            }
            return displayName;
        }

        /// <summary>
        /// Determines if platform object is a child of assembly
        /// </summary>
        /// <param name="platformObject">Platform object</param>
        /// <returns>True in case of identical parent</returns>
        public bool IsChild(IPlatformObject platformObject)
        {
            return InvOccurrenceHelper.Occurrence(platformObject).Parent == Definition.NativeDefinition;
        }

        /// <summary>
        /// A child counts as registered when its occurrence is placed in this assembly; one not
        /// placed yet is placed here first.
        /// </summary>
        public bool RegisterChild(IPlatformObject child)
        {
            if (child == null)
                return false;
            if (child.Empty)
                child.GenerateNativeObject(child.Transformation ?? PRIBEREN.NetMath.Matrix3D.Identity, NativeDefinition);
            return !child.Empty && IsChild(child);
        }

        /// <summary>
        /// The child of this assembly whose occurrence holds the given object (the object itself
        /// when it is a child); null when it lies outside this assembly.
        /// </summary>
        public IPlatformObject GetOwnerObject(IPlatformObject platformObj)
        {
            // The first occurrence on the path is the one placed in the top assembly.
            var occurrence = InvOccurrenceHelper.Occurrence(platformObj)?.OccurrencePath.OfType<ComponentOccurrence>().FirstOrDefault();
            if (occurrence == null || occurrence.Parent != NativeDefinition)
                return null;
            return Children.FirstOrDefault(child => InvOccurrenceHelper.Occurrence(child) == occurrence);
        }

        /// <summary>
        /// True when no child's definition document shows the name.
        /// </summary>
        public bool IsDefinitionDisplayNameFree(string baseName)
        {
            return !GetOccurrences(NativeDefinition).Any(occurrence => (occurrence.Definition?.Document as Document)?.DisplayName == baseName);
        }

        /// <summary>
        /// Create child of the assembly
        /// </summary>
        /// <returns>Newly created child of the assembly</returns>
        public virtual IPlatformObject CreateChild()
        {
            throw new Exception("Wrong call");
        }

        /// <summary>
        /// Clear assembly. Delete all "children" from native assembly. 
        /// </summary>
        public void Clear()
        {
            // The wrappers are deleted first; any occurrences that remain are then removed
            // directly, always at index 1 because Inventor collections start at 1.
            List<InvOccurrence> children = Children.OfType<InvOccurrence>().ToList();
            foreach (InvOccurrence child in children)
            {
                child.DeleteNativeObject();
            }
            children.Clear();

            while (NativeDefinition.Occurrences.Count > 0)
            {
                NativeDefinition.Occurrences[1].Delete2(true);
            }

            while (NativeDefinition.Features.Count > 0)
            {
                NativeDefinition.Features[1].Delete();
            }

            // The first three work planes and axes and the first work point are kept; the deletion
            // index is one past those items.
            while (NativeDefinition.WorkPlanes.Count > 3)
            {
                NativeDefinition.WorkPlanes[4].Delete();
            }

            while (NativeDefinition.WorkAxes.Count > 3)
            {
                NativeDefinition.WorkAxes[4].Delete();
            }

            while (NativeDefinition.WorkPoints.Count > 1)
            {
                NativeDefinition.WorkPoints[2].Delete();
            }
        }
    }
}
