/*
 * Wraps an Inventor assembly definition and lists its usable occurrences. The definition is either
 * built on a fresh assembly document or is one that already exists. GetOccurrences reads the
 * native definition through the NativeDefinition cast and keeps only occurrences that pass
 * ComponentHelper.IsValid and have a definition.
 */
namespace Model.Impl.Inventor.PlatformObjects
{
    using System.Collections.Generic;
    using global::Inventor;
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Definitions;
    using PRIBEREN.Model.Enums;

    /// <summary>
    /// Implementation of assembly definition
    /// </summary>
    internal class InvAssemblyDefinition : InvOccurenceDefinition
    {
        /// <summary>
        /// Builds a new assembly document for the definition and passes true for the base flag,
        /// where the existing-definition constructor below passes false.
        /// </summary>
        internal InvAssemblyDefinition(ElementComponentType componentType)
            : base(CreateAssemblyDocument().ComponentDefinition, componentType, true)
        { }

        internal InvAssemblyDefinition(
            ElementComponentType componentType,
            AssemblyComponentDefinition definition)
            : base(definition, componentType, false)
        { }

        /// <summary>
        /// Get native object as AssemblyComponentDefinition
        /// </summary>
        internal new AssemblyComponentDefinition NativeDefinition
        {
            get { return base.NativeDefinition as AssemblyComponentDefinition; }
        }

        /// <summary>
        /// Get all ComponentOccurrences of AssemblyDefinition
        /// </summary>
        /// <returns>Collection of ComponentOccurrences</returns>
        internal ICollection<ComponentOccurrence> GetOccurrences()
        {
            var occurrences = new List<ComponentOccurrence>();
            // The cast in NativeDefinition yields null when the wrapped definition is not an
            // assembly; the result is then an empty list rather than an exception.
            if (NativeDefinition != null)
            {
                foreach (ComponentOccurrence occurrence in NativeDefinition.Occurrences)
                {
                    // A failure on one occurrence is swallowed, so that occurrence drops out while
                    // the rest are still collected.
                    try
                    {
                        if (ComponentHelper.IsValid(occurrence) && occurrence.Definition != null)
                        {
                            occurrences.Add(occurrence);
                        }
                    }
                    catch
                    {
                        // Occurrence might have been deleted.
                    }
                }
            }
            return occurrences;
        }
    }
}
