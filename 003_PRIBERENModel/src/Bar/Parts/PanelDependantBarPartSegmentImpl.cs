/*
 * A bar segment whose part definition depends on panel thickness: whenever its route changes, it
 * takes the maximum neighbouring panel thickness for its alignment, and each thickness change
 * selects a matching part definition via UpdateDefinition. The thickness is mirrored onto the
 * platform object like the base class lengths.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Bar.Parts
{
	internal class PanelDependantBarPartSegmentImpl : BarPartSegmentImpl, IPanelDependantBarPartSegment
	{
		private Millimeter _PanelThickness;

		internal PanelDependantBarPartSegmentImpl(IBarPartDefinitionConstReference part, IGroupRef parent) : base(part, parent)
		{
			_PanelThickness = Bar.PanelThickness;
		}

		private IBarPartSegmentPlatformObject PlatformObject
		{
			get { return ((InstanceRefImpl)this).PlatformObject as IBarPartSegmentPlatformObject; }
		}

		public override void ConnectPlatformObject(bool initialize)
		{
			base.ConnectPlatformObject(initialize);

			if (initialize)
			{
				// The field is nulled first because the setter skips equal values; this forces the
				// constructed thickness to be written to the new platform object and the
				// definition to be re-resolved.
				var val = _PanelThickness;
				_PanelThickness = null;
				PanelThickness = val;
			}
			else
			{
				_PanelThickness = PlatformObject.PanelThickness;
			}
		}

		public Millimeter PanelThickness
		{
			get { return _PanelThickness; }
			set
			{
				if (_PanelThickness != value)
				{
					_PanelThickness = value;
					if (PlatformObject != null)
					{
						PlatformObject.PanelThickness = value;
					}
					// A new thickness can map to a different part reference, which may drop the
					// body through UpdateDefinition.
					UpdateDefinition(Bar.Definition.GetConstPartReference(ReferenceDefinition, _PanelThickness));
				}
			}
		}

		public override Axis Route
		{
			get { return base.Route; }
			internal set
			{
				base.Route = value;
				if (value == null)
				{
					return;
				}

				// A one-sided alignment (LEFT or RIGHT) queries only panels on that side; any
				// other alignment uses BOTH. A null result keeps the current thickness.
				var maxThickNess = DefinitionOccurence.Alignment == GlassAlignment.LEFT
					|| DefinitionOccurence.Alignment == GlassAlignment.RIGHT ?
					Bar.Parent.GetMaxPanelThickness(Route, DefinitionOccurence.Alignment) :
					Bar.Parent.GetMaxPanelThickness(Route, GlassAlignment.BOTH);

				if(maxThickNess != null)
					PanelThickness = maxThickNess;
			}
		}


		private BarPartDefinitionPanelDependantOccurence ReferenceDefinition
		{
			get { return DefinitionOccurence.VariableOccurence as BarPartDefinitionPanelDependantOccurence; }
		}
	}
}
