/*
 * Serves as the base for Z-section profile subtypes: its constructor registers default height,
 * left and right widths and thickness in millimetres, and it reports steel as the default material
 * and a fixed set of seven insert positions.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
	internal abstract class ZProfile :
		ParametricProfile
	{
		// Constructor
		protected ZProfile(
			ParametricProfileSubType subType)
			: base(
				ParametricProfileType.Z,
				subType)
		{
			// These defaults are registered before any subclass constructor body runs.
			this.Add(
				_Height,
				new Millimeter(50.0));

			this.Add(
				_WidthLeft,
				new Millimeter(43.0));

			this.Add(
				_WidthRight,
				new Millimeter(43.0));

			this.Add(
				_Thickness,
				new Millimeter(5.0));
		}

		// Overrides

		public override Material GetDefaultMaterial()
		{
			return Material.Steel;
		}

		public override ISet<InsertPosition> GetAvailableInsertPositions()
		{
			// Returns the same static set instance on every call, shared by all Z profiles.
			return _InsertPositions;
		}

		// Private fields

		private static readonly ISet<InsertPosition> _InsertPositions =
			new HashSet<InsertPosition>
			{
				InsertPosition.BottomLeft,
				InsertPosition.BottomCenter,
				InsertPosition.BottomRight,
				InsertPosition.Center,
				InsertPosition.TopLeft,
				InsertPosition.TopCenter,
				InsertPosition.TopRight
			};
	}
}
