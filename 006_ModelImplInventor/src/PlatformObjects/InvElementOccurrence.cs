/*
 * Wraps an element assembly occurrence, built over a new definition, an existing assembly
 * definition or an occurrence. Element and version IDs are kept in definition data, and file names
 * are derived through the definition. Cut-plane and split tools are either created on a given work
 * plane or found among the element's work planes.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using Model.Impl.Inventor.Bar.WorkTools;
using System.Collections.Generic;

namespace Model.Impl.Inventor.PlatformObjects
{
	class InvElementOccurrence : InvAssemblyOccurrence, IElementPlatformObject
	{
		internal InvElementOccurrence(string displayName)
			: base(new InvElementDefinition())
		{
			(NativeDefinition.Document as global::Inventor.Document).DisplayName = displayName;
		}

		internal InvElementOccurrence(global::Inventor.AssemblyComponentDefinition definition)
			: base(new InvElementDefinition(ElementComponentType.Element, definition))
		{
		}

		protected InvElementOccurrence(InvElementDefinition definition)
			: base(definition)
		{ }

		internal InvElementOccurrence(global::Inventor.ComponentOccurrence occurrence)
			: base(ElementComponentType.Element, occurrence)
		{
		}

		InvElementDefinition Definition => base.Definition as InvElementDefinition;

		public void InheritFileNames(IReadOnlyCollection<IInstanceRef> children)
		{
			Definition.InheritFileNames(children);
		}

		/// <summary>
		/// Derives the file names of the element's own instances.
		/// </summary>
		public void InheritFileNames()
		{
			// Passes null when the model object is not a group.
			InheritFileNames((ModelObject as IGroup)?.GetInstances());
		}

		public new string DefinitionDisplayName
		{
			get => base.DefinitionDisplayName;
			// Writes straight to the document's display name, while the getter goes through the
			// base.
			set => (NativeDefinition.Document as global::Inventor.Document).DisplayName = value;
		}

		/// <summary>
		/// A true flag gives a split tool and false a cut-plane tool on the work plane.
		/// </summary>
		public PRIBEREN.Model.Bar.WorkTools.IPlaneTool CreateBarWorkTool(object Entity, bool splitOrCut)
		{
			if (splitOrCut)
				return InvSplitTool.Create(Entity as global::Inventor.WorkPlane);
			return InvCutPlaneTool.Create(Entity as global::Inventor.WorkPlane);
		}

		public IEnumerable<ICutPlaneTool> GetCutPlaneTools()
		{
			// Because this is an iterator, the search runs on first enumeration; only planes for
			// which InvCutPlaneTool.GetId finds an ID are kept.
			var planes = Model.Impl.Inventor.Bar.WorkTools.InvPlaneTool.FindPlanes(
				this,
				w => InvCutPlaneTool.GetId(w, false) != null);

			foreach (var plane in planes)
				yield return InvCutPlaneTool.Create(plane);
		}

		public IEnumerable<ISplitTool> GetSplitTools()
		{
			// Same search, keeping planes for which InvSplitTool.GetId finds an ID.
			var planes = Model.Impl.Inventor.Bar.WorkTools.InvPlaneTool.FindPlanes(
				this,
				w => InvSplitTool.GetId(w, false) != null);

			foreach (var plane in planes)
				yield return InvSplitTool.Create(plane);
		}

		/// <summary>
		/// Shares the referenced occurrence's definition; used by CreateReferencedCopy.
		/// </summary>
		private InvElementOccurrence(InvElementOccurrence referenced)
			: base(referenced.Definition)
		{ }

		public ElementID Id
		{
			get { return ElementID.Get(this.DefinitionData); }
			set
			{
				var data = this.DefinitionData;

				// A null ID clears the stored value instead of saving one.
				if (value == null)
					ElementID.Clear(data);
				else
					value.Save(data);
			}
		}

		public ElementVersionID VersionId
		{
			get { return ElementVersionID.Get(this.DefinitionData); }
			set
			{
				var data = this.DefinitionData;

				if (value == null)
					ElementVersionID.Clear(data);
				else
					value.Save(data);
			}
		}

		public override IPlatformObject CreateReferencedCopy()
		{
			return new InvElementOccurrence(this);
		}
	}
}
