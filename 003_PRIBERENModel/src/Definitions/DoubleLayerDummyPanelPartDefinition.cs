/*
 * Describes a panel part made of three layers (outer, insulation, inner), each with its own
 * material and thickness. To the base class it presents itself as a single Plate layer whose
 * thickness is the sum of the three layers, with material Float and trim Millimeter.Null. Equality
 * compares all six layer values and matches only another part of this same type. After
 * deserialization, the three materials are replaced by the MaterialLib entries with the same
 * internal name, and the base material falls back to the outer material if it was missing.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions
{

	[DataContract(Namespace = "")]
	public class DoubleLayerDummyPanelPartDefinition : PanelPartDefinition
	{

		[DataMember]
		private PRIBEREN.Model.Data.Units.Millimeter _OuterThickness;
		[DataMember]
		private PRIBEREN.Model.Data.Units.Millimeter _InnerThickness;
		[DataMember]
		private PRIBEREN.Model.Data.Units.Millimeter _InsulationThickness;
		[DataMember]
		private PRIBEREN.Model.Definitions.Properties.Material _OuterMaterial;
		[DataMember]
		private PRIBEREN.Model.Definitions.Properties.Material _InnerMaterial;
		[DataMember]
		private PRIBEREN.Model.Definitions.Properties.Material _InsulationMaterial;


		/// <summary>
		/// The base thickness is computed once from the three arguments. For example, 2 + 25 + 2
		/// gives 29 mm, so it is what PanelDefinition.Thickness adds up for this part.
		/// </summary>
		public DoubleLayerDummyPanelPartDefinition(PRIBEREN.Model.Definitions.Properties.Material outerMaterial, PRIBEREN.Model.Data.Units.Millimeter outerThickness,
			PRIBEREN.Model.Definitions.Properties.Material insulationMaterial, PRIBEREN.Model.Data.Units.Millimeter insulationThickness,
			PRIBEREN.Model.Definitions.Properties.Material innerMaterial, PRIBEREN.Model.Data.Units.Millimeter innerThickness) : base(outerThickness + insulationThickness + innerThickness,
		PRIBEREN.Model.Definitions.Properties.Material.Float, Millimeter.Null, PanelLayerType.Plate)
		{
			_OuterThickness = outerThickness;
			_InnerThickness = innerThickness;
			_InsulationThickness = insulationThickness;
			_OuterMaterial = outerMaterial;
			_InnerMaterial = innerMaterial;
			_InsulationMaterial = insulationMaterial;
		}

		public PRIBEREN.Model.Data.Units.Millimeter OuterThickness
		{
			get { return _OuterThickness; }
		}
		public PRIBEREN.Model.Data.Units.Millimeter InnerThickness
		{
			get { return _InnerThickness; }
		}
		public PRIBEREN.Model.Data.Units.Millimeter InsulationThickness
		{
			get { return _InsulationThickness; }
		}
		public PRIBEREN.Model.Definitions.Properties.Material OuterMaterial
		{
			get { return _OuterMaterial; }
		}
		public PRIBEREN.Model.Definitions.Properties.Material InnerMaterial
		{
			get { return _InnerMaterial; }
		}
		public PRIBEREN.Model.Definitions.Properties.Material InsulationMaterial
		{
			get { return _InsulationMaterial; }
		}

		/// <summary>
		/// Returns false for null and for any other type, including a plain PanelPartDefinition.
		/// The base material and trim are not compared; only the six layer values are.
		/// </summary>
		public override bool IsEqualTo(IPanelPartDefinition other)
		{
			DoubleLayerDummyPanelPartDefinition otherPart = other as DoubleLayerDummyPanelPartDefinition;
			if (otherPart != null)
			{
				if (this.InnerMaterial != otherPart.InnerMaterial)
					return false;
				if (this.OuterMaterial != otherPart.OuterMaterial)
					return false;
				if (this.InsulationMaterial != otherPart.InsulationMaterial)
					return false;
				if (this.InnerThickness != otherPart.InnerThickness)
					return false;
				if (this.OuterThickness != otherPart.OuterThickness)
					return false;
				if (this.InsulationThickness != otherPart.InsulationThickness)
					return false;
				return true;
			}
			return false;
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// Each stored material is replaced by the library entry with the same internal name.
			// As a result, the != checks in IsEqualTo compare against MaterialLib's materials
			// rather than against copies read from the stream.
			this._OuterMaterial = MaterialLib.Find(_OuterMaterial.InternalName);
			this._InnerMaterial = MaterialLib.Find(_InnerMaterial.InternalName);
			this._InsulationMaterial = MaterialLib.Find(_InsulationMaterial.InternalName);
			// _Material is the field inherited from the base class; if a record comes back without
			// it, the outer material takes its place.
			if (this._Material == null)
				this._Material = _OuterMaterial;
		}
	}
}
