/*
 * Represents a single-profile bar segment whose part depends on panel thickness. The thickness
 * lives in a field and in the definition's generic data under "PanelThickness". Changing it swaps
 * in the definition reference for the new thickness and rebuilds the body. Setting Route looks up
 * the largest panel thickness along the route and applies it.
 */
using System.Windows;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;

namespace Model.Impl.Inventor
{
	internal class SimplePanelDependantBarPartSegmentImpl : SimpleBarPartSegmentImpl, IPanelDependantBarPartSegment
	{
		/// <summary>
		/// Create for new part
		/// </summary>
		internal SimplePanelDependantBarPartSegmentImpl(IBarPartDefinitionConstReference partCostReference, string name, InvAssemblyDefinition rootAssembly, InvAssemblyOccurence parent, IGroup group, int profileIndex = 0)
			: base(partCostReference, name, rootAssembly, parent, group, profileIndex)
		{
			// A new part starts with the bar's panel thickness.
			_PanelThickness = Bar.PanelThickness;
		}

		/// <summary>
		/// Create for occurence is inited by native part
		/// </summary>
		internal SimplePanelDependantBarPartSegmentImpl(BarPartDefinitionPanelDependantOccurence partReference, ComponentOccurrence occurrence, IBar parent)
			: base(parent.Definition.GetConstPartReference(partReference, GetPanelThickness(AttributeHelper.GetGenData(occurrence.Definition, true), parent.PanelThickness)), occurrence, parent)
		{
			// The reopen path has already read this value from the occurrence's generic data to
			// build the base reference, with the bar's thickness as the fallback.
			_PanelThickness = GetPanelThickness(DefinitionGenData, Bar.PanelThickness);
		}

		private static Millimeter GetPanelThickness(IGenData gen, Millimeter defaultVal)
		{
			return new Millimeter(gen.Get("PanelThickness", defaultVal.Value));
		}

		private Millimeter _PanelThickness;
		public Millimeter PanelThickness
		{
			get
			{
				return _PanelThickness;
			}
			set
			{
				// Runs only on a change: it updates the field, persists the raw value, then
				// updates the definition with deleteBody true.
				if (_PanelThickness != value)
				{
					_PanelThickness = value;
					DefinitionGenData.Set("PanelThickness", value.Value);
					UpdateDefinition(Bar.Definition.GetConstPartReference(ReferenceDefinition, _PanelThickness), true);
				}
			}
		}



		public override Axis Route
		{
			get
			{
				return base.Route;
			}
			internal set
			{
				base.Route = value;
				if (value == null)
					return;
				// Top and Bottom alignments are queried with their own alignment; every other
				// alignment is queried as Left. A null result keeps the current thickness.
				var pt = DefinitionOccurence.Alignment == GlassAlignment.Top || DefinitionOccurence.Alignment == GlassAlignment.Bottom ?
					Bar.Parent.GetMaxPanelThickness(Route, DefinitionOccurence.Alignment) :
					Bar.Parent.GetMaxPanelThickness(Route, GlassAlignment.Left);
				if (pt != null) PanelThickness = pt;
			}
		}

		/// <summary>
		/// Null when the variable occurrence is not panel-dependent.
		/// </summary>
		private PRIBEREN.Model.Definitions.BarPartDefinitionPanelDependantOccurence ReferenceDefinition => DefinitionOccurence.VariableOccurence as BarPartDefinitionPanelDependantOccurence;
	}
}
