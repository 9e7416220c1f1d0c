/*
 * Extension methods that cast platform objects to their Inventor occurrence classes and reach
 * their wrapped and native definitions, plus lookups that find components through GEN attribute
 * sets. Each cast uses as, so an object of a different class causes a NullReferenceException on
 * the member access. The id lookups search the definition's document for GEN sets whose attribute
 * id.Name equals id.Value. From each set they climb through its AttributeSets collection to the
 * owning object.
 */
using System;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.PlatformObjects;

namespace Model.Impl.Inventor.PlatformObjects
{
    static class InvOccurrenceHelper
	{
		internal static InvOccurenceDefinition Definition(this IPlatformObject platformObject)
		{
			return (platformObject as InvOccurrence).Definition;
		}

		internal static InvPartDefinition Definition(this IPlatformPartObject platformObject)
		{
			return (platformObject as InvPartOccurrence).Definition;
		}

		internal static InvAssemblyDefinition Definition(this IPlatformGroupObject platformObject)
		{
			return (platformObject as InvAssemblyOccurrence).Definition;
		}

        internal static ComponentDefinition NativeDefinition(this IPlatformObject platformObject)
        {
            return (platformObject as InvOccurrence).Definition.NativeDefinition;
        }

        internal static PartComponentDefinition NativeDefinition(this IPlatformPartObject platformObject)
        {
            return (platformObject as InvPartOccurrence).Definition.NativeDefinition;
        }

        internal static AssemblyComponentDefinition NativeDefinition(this IPlatformGroupObject platformObject)
        {
            return (platformObject as InvAssemblyOccurrence).Definition.NativeDefinition;
        }

        /// <summary>
        /// Unlike the casts above, a null platform object or a non-occurrence native object gives
        /// null here.
        /// </summary>
        internal static ComponentOccurrence Occurrence(this IPlatformObject platformObject)
        {
            return platformObject?.NativeObject as ComponentOccurrence;
        }

        /// <summary>
        /// Поиск компонента по id.
        /// </summary>
        public static T GetComponentById<T>(this ComponentDefinition ComponentDefinition, PlatformObjectID id) where T : class
        {
            // A null definition, or one whose document is not a Document, yields null sets and so
            // default(T).
            var _AttrSets =
            (ComponentDefinition?.Document as Document)
            ?.AttributeManager.FindAttributeSets("GEN", id.Name, id.Value);
            if (_AttrSets != null && _AttrSets.Count > 0)
            {
                foreach (AttributeSet _AttrSet in _AttrSets)
                {
                    Object _Owner = null;
                    var _Parent = _AttrSet.Parent;
                    try
                    {
                        // Reading the owner can throw; such a set is skipped.
                        _Owner = _Parent.Parent;
                    }
                    catch
                    {} 
                    if (_Owner != null)
                    {
                        // Returns the first owner found, even if it is not a T, in which case the
                        // result is null and later sets are not tried.
                        return _Owner as T;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Поиск компонентов по id.
        /// </summary>
        public static System.Collections.Generic.ICollection<T> GetComponentsById<T>(this ComponentDefinition ComponentDefinition, PlatformObjectID id) where T : class
        {
            // Returns null when no sets match, but an empty list when sets were found and none of
            // their owners is a T.
            var _AttrSets =
            (ComponentDefinition?.Document as Document)
            ?.AttributeManager.FindAttributeSets("GEN", id.Name, id.Value);
            if (_AttrSets != null && _AttrSets.Count > 0)
            {
                System.Collections.Generic.List<T> resultCollection = new System.Collections.Generic.List<T>();
                foreach (AttributeSet _AttrSet in _AttrSets)
                {
                    try
                    {
                        AttributeSets _Owner = _AttrSet.Parent;
                        if (_Owner != null)
                        {
                            T comp = _Owner.Parent as T;
                            if (comp != null)
                                resultCollection.Add(comp);
                        }
                    }
                    catch{ }
                }
                return resultCollection;
            }
            return null;
        }
    }
}
