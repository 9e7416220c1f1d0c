using PRIBEREN.Model.Data;
using PRIBEREN.Model.Fastener;
using PRIBEREN.Model.PlatformObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Helpers {
	public static class ModelHelper {
		/// <summary>
		/// This methode shouldn't be called from client side.
		/// It is internal methode (only for sonar propose there is public keyword.
		/// </summary>
		/// <value>
		/// __CurrentObject_DoNotUseIt
		/// </value>
		public static IElementRef __CurrentObject_DoNotUseIt { get; set; } = null!;

		public static IElementRef GetFirstRefOf(this IFacadeRef facade, IElement element) {
			return facade.Source.Elements.FirstOrDefault(e => e.Source == element);
		}

		public static IElementRef GetFirstRefOf(this IFacade facade, IElement element) {
			return facade.Elements.FirstOrDefault(e => e.Source == element);
		}

		public static List<IElementRef> GetElementsById(this IFacade facade, ElementID id) {
			// A null id returns null instead of an empty list, so callers must check for both.
			return id != null ? facade.Elements.Where(e => e.Source.Id == id)?.ToList() : null;
		}

		/// <summary>
		/// Do we have a Bar from LogiKal?
		/// </summary>
		/// <param name="bar">Bar.</param>
		/// <returns><c>true</c> if created by LogiKal.</returns>
		public static bool IsLogiKalElement(this IBar bar) {
			// A bar counts as a LogiKal element only through its parent element's external data.
			return IsLogiKalElement(bar.Parent);
		}

		/// <summary>
		/// Do we have a Panel from LogiKal?
		/// </summary>
		/// <param name="panel">Panel.</param>
		/// <returns><c>true</c> if created by LogiKal.</returns>
		public static bool IsLogiKalElement(this IPanel panel) {
			return IsLogiKalElement(panel.Parent);
		}

		/// <summary>
		/// Do we have an Element from LogiKal?
		/// </summary>
		/// <param name="element">Element.</param>
		/// <returns><c>true</c> if created by LogiKal.</returns>
		public static bool IsLogiKalElement(this IElement element) {
			return element.ExternalData is LogiElementDefinitionData;
		}

		internal static IPlatformGroupObject? PlatformObject(this IGroup group) {
			if(group == null) {
				return null;
			} else if(group is GroupUnique gu) {
				return gu.PlatformObject;
			} else if(group is GroupImpl gi) {
				return gi.PlatformObject;
			} else if(group is MultipleFastenerImpl fi) {
				return fi.PlatformObject;
			} else {
				// Only the three known IGroup types expose a platform object; any other type
				// throws rather than returning null.
				throw new Exception("Unknown IGroup implementation");
			}
		}

		public static ICollection<IElement>? GetLogiKalDefinitions(this IElementRef elementRef) {
			if(elementRef == null) {
				return null;
			}

			if(elementRef is IFacadeRef facadeRef) {
				// The HashSet drops repeated definitions when several refs share one source
				// element, so each LogiKal definition appears once.
				return new HashSet<IElement>(facadeRef.Source.Elements.Select(e => e.Source).Where(e => e.ExternalData is LogiElementDefinitionData)).ToList();
			} else if(elementRef.Source.ExternalData is LogiElementDefinitionData) {
				return new List<IElement> { elementRef.Source };
			}

			// Null, not an empty list, means the ref is not from LogiKal; a facade ref always
			// yields a list, possibly empty.
			return null;
		}

		/// <summary>
		/// From a bunch of object ContextDependentInstance filter those that are relevant and cast them to T
		/// </summary>
		public static IEnumerable<ContextDependentInstance<T>> FilterBy<T>(this IEnumerable<ContextDependentInstance> instances) where T : class, IInstanceRef {
			return instances
				.Where(x => x.Reference is T)
				.Select(x => ContextDependentInstance.Create(x.Reference as T, x.Context));
		}

		/// <summary>
		/// From a bunch of object ContextDependentInstance filter those that are relevant and cast them to T
		/// </summary>
		public static IEnumerable<ContextDependentInstance<T>> FilterBy<T>(this IEnumerable<ContextDependentInstance> instances, IElementRef context) where T : class, IInstanceRef {
			return instances
				.Where(x => x.Context == context)
				.Where(x => x.Reference is T)
				.Select(x => ContextDependentInstance.Create(x.Reference as T, x.Context));
		}
	}
}
