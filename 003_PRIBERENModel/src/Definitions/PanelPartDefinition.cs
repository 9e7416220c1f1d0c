/*
 * Describes a single panel layer: thickness, trim and layer type, on top of the material held by
 * PartDefinition, with its own PanelPartDefinitionID and planar item number. Serialized records
 * carry a data version. OnDeserialized upgrades older records to the current layout and then
 * stamps them with the current version. Equality compares the four layer values.
 */
using PRIBEREN.Model.Data;
using System;
using System.Runtime.Serialization;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Definitions
{
	[DataContract(Namespace = "")]
	[KnownType(typeof(PanelPartDefinitionID))]
	[KnownType(typeof(PartDefinitionID))]
	public class PanelPartDefinition : PartDefinition, IPanelPartDefinition
	{
		/// <summary>
		/// The version written into every new or upgraded record. A change to the serialized layout
		/// needs a matching case in OnDeserialized.
		/// </summary>
		private static readonly uint _CurrentDataVersion = 2;
		[DataMember]
		private PRIBEREN.Model.Data.Units.Millimeter _Thickness;
		[DataMember]
		private PRIBEREN.Model.Data.Units.Millimeter _Trim;
		[DataMember]
		private PanelLayerType _LayerType;
		[DataMember]
		private uint _DataVersion = _CurrentDataVersion;
		[DataMember]
		private PanelPartDefinitionID _Id = new PanelPartDefinitionID();
		[DataMember]
		private PRIBEREN.Model.Definitions.Properties.PlanarItemNumber _PlanarItemNumber = PRIBEREN.Model.Definitions.Properties.PlanarItemNumber.Empty;

		/// <summary>
		/// The name is always "PanelPart". The item number stays Empty, and each instance gets a
		/// fresh ID.
		/// </summary>
		public PanelPartDefinition(PRIBEREN.Model.Data.Units.Millimeter thickness, PRIBEREN.Model.Definitions.Properties.Material material, PRIBEREN.Model.Data.Units.Millimeter trim, PanelLayerType layerType) : base(material)
		{
			this.Name = "PanelPart";

			_Thickness = thickness;
			_LayerType = layerType;
			_Trim = trim;
		}

		public PRIBEREN.Model.Data.Units.Millimeter Thickness
		{
			get { return _Thickness; }
		}

		public PRIBEREN.Model.Data.Units.Millimeter Trim
		{
			get { return _Trim; }
		}

		public PanelLayerType LayerType
		{
			get { return _LayerType; }
		}

		public new PanelPartDefinitionID Id
		{
			get { return _Id; }
		}

		public PlanarItemNumber PlanarItemNumber
		{
			get { return _PlanarItemNumber; }
		}

		public override ItemNumber ItemNumber
		{
			get { return _PlanarItemNumber; }
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// A record without the version member reads as 0. Version 0 stored its number in the
			// base's _ItemNumber, which is moved into the planar item number and cleared. Versions
			// 0 and 1 both receive layer type Plate, and version 2 passes through unchanged.
			switch (_DataVersion)
			{
				case 0:
					_PlanarItemNumber = new PlanarItemNumber(_ItemNumber);
					_ItemNumber = null;
					_LayerType = PanelLayerType.Plate;
					break;
				case 1:
					_LayerType = PanelLayerType.Plate;
					break;
			}
			_DataVersion = _CurrentDataVersion;

			// Records that carry no trim get Millimeter.Null, so the Trim comparison in IsEqualTo
			// and in the merges always has a value.
			if (_Trim == null)
				_Trim = Millimeter.Null;
		}

		/// <summary>
		/// Accepts any PanelPartDefinition, subclasses included. It compares thickness, material,
		/// layer type and trim, but not ID or item number.
		/// </summary>
		public virtual bool IsEqualTo(IPanelPartDefinition other)
		{
			if (other is PanelPartDefinition)
			{
				if (Thickness != other.Thickness)
					return false;
				if (Material != other.Material)
					return false;
				if (LayerType != other.LayerType)
					return false;
				if (_Trim != other.Trim)
					return false;
				return true;
			}
			return false;
		}
	}
}
