/*
 * Models an infill panel as an ordered list of part definitions plus a name, an infill type and a
 * planar item number, and offers lazily built default panels for single, double and triple glazing
 * and for a sheet-metal infill. Instances come only from Create, which copies each PanelLayer into
 * a new PanelPartDefinition. MergeWith folds two panels into one in which differing values become
 * Different or Multi markers. MergeBack applies such a merged panel onto this one, keeping this
 * panel's own value wherever it finds a marker. Equality, merging and Thickness all walk the parts
 * list, pairing parts by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Definitions
{
	/// <summary>
	/// The KnownType entries let the DataContract serializer read and write the concrete part types
	/// held in the _Parts list.
	/// </summary>
	[DataContract(Namespace = "")]
	[KnownType(typeof(PanelPartDefinition))]
	[KnownType(typeof(DoubleLayerDummyPanelPartDefinition))]
	public class PanelDefinition : IPanelDefinition
	{
		/// <summary>
		/// Each default is built on the first read of its property and then shared. Every caller
		/// receives the same instance, so editing its Parts changes that default for all later
		/// callers.
		/// </summary>
		private static IPanelDefinition _DefaultSingleGlass;
		private static IPanelDefinition _DefaultDoubleGlass;
		private static IPanelDefinition _DefaultTripleGlass;
		private static IPanelDefinition _DefaultSheetMetalInfill;

		/// <summary>
		/// Static so it can write the private item number; Create uses it right after construction.
		/// </summary>
		public static void ChangeItemNumber(PanelDefinition definition, PlanarItemNumber itemNumber)
		{
			definition._PlanarItemNumber = itemNumber;
		}

		public static IPanelDefinition DefaultSingleGlass
		{
			get
			{
				if (_DefaultSingleGlass == null)
				{
					List<PanelLayer> panelLayers = new List<PanelLayer>()
					{
						new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), null),
					};
					_DefaultSingleGlass = Create(Texts.Infill, InfillType.Glass, panelLayers, PlanarItemNumber.Empty);
				}
				return _DefaultSingleGlass;
			}
		}

		public static IPanelDefinition DefaultDoubleGlass
		{
			get
			{
				if (_DefaultDoubleGlass == null)
				{
					// Layers are 6 + 14 + 6, so Thickness reports 26 mm.
					List<PanelLayer> panelLayers = new List<PanelLayer>()
					{
						new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), null),
						new PanelLayer(PanelLayerType.Spacer, Material.Ins_Thermix_TX_Pro, new Millimeter(14), null),
						new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), null)
					};
					_DefaultDoubleGlass = Create(Texts.Infill, InfillType.Glass, panelLayers, PlanarItemNumber.Empty);
				}
				return _DefaultDoubleGlass;
			}
		}

		public static IPanelDefinition DefaultTripleGlass
		{
			get
			{
				if (_DefaultTripleGlass == null)
				{
					// Layers are 6 + 16 + 6 + 12 + 6, so Thickness reports 46 mm.
					List<PanelLayer> panelLayers = new List<PanelLayer>()
					{
						new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), null),
						new PanelLayer(PanelLayerType.Spacer, Material.Ins_Thermix_TX_Pro, new Millimeter(16), null),
						new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), null),
						new PanelLayer(PanelLayerType.Spacer, Material.Ins_Thermix_TX_Pro, new Millimeter(12), null),
						new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(6), null)
					};
					_DefaultTripleGlass = Create(Texts.Infill, InfillType.Glass, panelLayers, PlanarItemNumber.Empty);
				}
				return _DefaultTripleGlass;
			}
		}

		public static IPanelDefinition DefaultSheetMetalInfill
		{
			get
			{
				if (_DefaultSheetMetalInfill == null)
				{
					// Layers are 2 + 25 + 2, so Thickness reports 29 mm.
					List<PanelLayer> panelLayers = new List<PanelLayer>()
					{
						new PanelLayer(PanelLayerType.Plate, Material.StainlessSteel_A2, new Millimeter(2), null),
						new PanelLayer(PanelLayerType.SpacerWithInsulation, Material.Ins_Wood, new Millimeter(25), null),
						new PanelLayer(PanelLayerType.Plate, Material.StainlessSteel_A2, new Millimeter(2), null)
					};
					_DefaultSheetMetalInfill = Create(Texts.Infill, InfillType.Sheet, panelLayers, PlanarItemNumber.Empty);
				}
				return _DefaultSheetMetalInfill;
			}
		}

		[DataMember]
		private InfillType _InfillType;

		public InfillType InfillType
		{
			get { return _InfillType; }
		}

		/// <summary>
		/// When layers is null, the panel is created with no parts; the merge methods use this and
		/// then add their own parts. Each layer's thickness, material, trim and type are copied
		/// into a fresh part with its own ID.
		/// </summary>
		public static IPanelDefinition Create(string label, InfillType infillType, List<PanelLayer> layers, PlanarItemNumber itemNumber)
		{
			PanelDefinition panelDefinition = new PanelDefinition(label, infillType);
			ChangeItemNumber(panelDefinition, itemNumber);
			if (layers != null)
				foreach (PanelLayer layer in layers)
					panelDefinition.Parts.Add(new PanelPartDefinition(layer.Thickness, layer.Material, layer.Trim, layer.LayerType));
			return panelDefinition;
		}

		/// <summary>
		/// Order is significant: IsEqualTo, MergeWith and MergeBack pair parts by index.
		/// </summary>
		[DataMember]
		private List<IPanelPartDefinition> _Parts = new List<IPanelPartDefinition>();
		[DataMember]
		private DateTime _CreatedTime = DateTime.MinValue;
		[DataMember]
		private DateTime _ChangedTime = DateTime.MinValue;
		[DataMember]
		private readonly PanelDefinitionID _Id = new PanelDefinitionID();
		/// <summary>
		/// Not a DataMember, so it is never written out, and nothing here assigns it beyond its
		/// initializer.
		/// </summary>
		private PartDefinitionVersionID _VersionID = PartDefinitionVersionID.Empty;
		/// <summary>
		/// A panel's own material is Multi unless changed through the private setter.
		/// </summary>
		[DataMember]
		private Material _Material = Material.Multi;
		[DataMember]
		private PlanarItemNumber _PlanarItemNumber = PlanarItemNumber.Empty;

		/// <summary>
		/// Private so that Create is the only entry point. Both timestamps start at the current UTC
		/// time.
		/// </summary>
		private PanelDefinition(string label, InfillType infillType)
		{
			this.Name = label;

			_InfillType = infillType;

			_CreatedTime = DateTime.UtcNow;
			_ChangedTime = DateTime.UtcNow;
		}

		public bool IsCompound
		{
			get { return true; }
		}

		public DateTime CreatedTime
		{
			get { return _CreatedTime; }
		}

		public DateTime ChangedTime
		{
			get { return _ChangedTime; }
		}

		/// <summary>
		/// Parts is a mutable list, so edits to it do not update ChangedTime; only this method
		/// does.
		/// </summary>
		public void UpdateChangedTime()
		{
			_ChangedTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Returns the live list, not a copy. Create and the merge methods add parts through it.
		/// </summary>
		public List<IPanelPartDefinition> Parts
		{
			get { return _Parts; }
		}

		public PanelDefinitionID Id
		{
			get { return _Id; }
		}

		/// <summary>
		/// Both explicit interface IDs return the same _Id, so the panel keeps one identity
		/// whichever interface is used.
		/// </summary>
		DefinitionID IInstanceDefinition.Id
		{
			get { return _Id; }
		}

		PartDefinitionID IPartDefinition.Id
		{
			get { return _Id; }
		}

		public PartDefinitionVersionID VersionID
		{
			get { return _VersionID; }
		}

		public Material Material
		{
			get { return _Material; }
			private set { _Material = value; }
		}

		public PlanarItemNumber PlanarItemNumber
		{
			get { return _PlanarItemNumber; }
		}

		public ItemNumber ItemNumber
		{
			get { return _PlanarItemNumber; }
		}

		[DataMember]
		public string Name { get; private set; }

		/// <summary>
		/// Starts at Millimeter.Null and adds each part's thickness in turn; a panel with no parts
		/// yields Millimeter.Null.
		/// </summary>
		public Millimeter Thickness
		{
			get
			{
				Millimeter thickness = Millimeter.Null;
				foreach (IPanelPartDefinition partDefinition in this.Parts)
					thickness += partDefinition.Thickness;
				return thickness;
			}
		}

		/// <summary>
		/// A linear search comparing IDs with ==. A null id, or an id that matches no part, returns
		/// null.
		/// </summary>
		public IPanelPartDefinition GetPart(PanelPartDefinitionID id)
		{
			if (id == null)
				return null;

			foreach (IPanelPartDefinition part in _Parts)
				if (part.Id == id)
					return part;

			return null;
		}

		/// <summary>
		/// Compares the item number, part count, name and each part pairwise by index. InfillType,
		/// ID, timestamps and material are not considered. Because each pair is judged by the
		/// part's own IsEqualTo, the same layers in a different order are unequal.
		/// </summary>
		public bool IsEqualTo(IPanelDefinition other)
		{
			if (other != null)
			{
				if (PlanarItemNumber != other.PlanarItemNumber)
					return false;
				if (_Parts?.Count != other.Parts?.Count)
					return false;
				if (Name != other.Name)
					return false;
				for (int i = 0; i < _Parts.Count; i++)
					if (!_Parts[i].IsEqualTo(other.Parts[i]))
						return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// other must not be null. For example, names "A" and "B" merge to Texts.Different, and
		/// equal infill types are kept. If the part counts differ, the result has no parts at all.
		/// Otherwise, each index yields a plain PanelPartDefinition whose LayerType comes from this
		/// panel.
		/// </summary>
		public IPanelDefinition MergeWith(IPanelDefinition other)
		{
			string name = Name == other.Name ? Name : Texts.Different;
			InfillType infillType = InfillType == other.InfillType ? InfillType : InfillType.Different;
			var itemNumber = PlanarItemNumber == other.PlanarItemNumber ? PlanarItemNumber : PlanarItemNumber.Different;

			IPanelDefinition mergedPanel = Create(name, infillType, null, itemNumber);

			if (Parts.Count != other.Parts.Count)
				return mergedPanel;

			int i = 0;
			foreach (var part in Parts)
			{
				// i advances with the foreach, so the part at index i is paired with the other
				// panel's part at the same index.
				var otherPart = other.Parts[i];
				var material = part.Material;
				// A material mismatch becomes Multi, and a thickness or trim mismatch becomes
				// Millimeter.Different. These are the markers that MergeBack later recognises.
				if (material != otherPart.Material)
					material = Material.Multi;
				var thickness = part.Thickness;
				if (thickness != otherPart.Thickness)
					thickness = Millimeter.Different;
				var trim = part.Trim;
				if (trim != otherPart.Trim)
					trim = Millimeter.Different;

				PanelPartDefinition mergedPart =
						new PanelPartDefinition(thickness, material, trim, part.LayerType);

				mergedPanel.Parts.Add(mergedPart);
				i++;
			}

			return mergedPanel;
		}

		public IPanelDefinition MergeBack(IPanelDefinition mergedPanel)
		{
			// A null merged panel returns this same instance; every other path builds a new panel.
			if (mergedPanel == null)
				return this;

			var itemNumber = mergedPanel.PlanarItemNumber == PlanarItemNumber.Different ? this.PlanarItemNumber : mergedPanel.PlanarItemNumber;
			var infillType = mergedPanel.InfillType == InfillType.Different ? this.InfillType : mergedPanel.InfillType;
			var name = mergedPanel.Name == Texts.Different ? this.Name : mergedPanel.Name;

			IPanelDefinition blankPanel = Create(name, infillType, null, itemNumber);

			// With equal counts, each field takes the merged value unless it is a marker. For
			// example, a merged thickness of Different over an original 6 mm keeps 6 mm, while a
			// merged 8 mm gives 8 mm.
			if (Parts.Count == mergedPanel.Parts.Count)
			{
				for (int i = 0; i < Parts.Count; i++)
				{
					var originalPart = Parts[i];
					var mergedPart = mergedPanel.Parts[i];

					Material material = mergedPart.Material == Material.Multi ? originalPart.Material : mergedPart.Material;
					Millimeter thickness = mergedPart.Thickness == Millimeter.Different ? originalPart.Thickness : mergedPart.Thickness;
					PanelLayerType type = mergedPart.LayerType == PanelLayerType.Different ? originalPart.LayerType : mergedPart.LayerType;
					Millimeter trim = mergedPart.Trim == Millimeter.Different ? originalPart.Trim : mergedPart.Trim;

					PanelPartDefinition modifiedPart = new PanelPartDefinition(thickness, material, trim, type);
					blankPanel.Parts.Add(modifiedPart);
				}
			}
			else if (mergedPanel.Parts.Count == 0)
			{
				// Merged panel had no parts: this panel's layers are kept unchanged.
				foreach (IPanelPartDefinition originalPart in Parts)
					blankPanel.Parts.Add(new PanelPartDefinition(originalPart.Thickness, originalPart.Material, originalPart.Trim, originalPart.LayerType));
			}
			else
			{
				// When the counts differ and the merged panel has parts, those parts replace this
				// panel's layers entirely. Each must therefore carry a concrete material and
				// thickness or an exception is thrown, and its trim is reset to Millimeter.Null.
				foreach (var mergedPart in mergedPanel.Parts)
				{
					if (mergedPart.Material == Material.Multi || mergedPart.Thickness == Millimeter.Different)
						throw new Exception("Wrong merged part");
					blankPanel.Parts.Add(new PanelPartDefinition(mergedPart.Thickness, mergedPart.Material, Millimeter.Null, mergedPart.LayerType));
				}
			}

			return blankPanel;
		}
	}
}
