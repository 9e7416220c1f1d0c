/*
 * Edits an insulation definition through bindable properties that write straight into the wrapped
 * InsulationDefinition. Each setter ignores an unchanged value. Otherwise it stores the value,
 * refreshes the preview and raises change notifications; thickness, insulation type and material
 * also recalculate the item number. Three measure commands read a distance interactively and pass
 * it through the matching thickness setter, so measured and typed values take the same path.
 * Derived classes supply the construction type, and NotifyAll re-raises every data property after
 * the definition changes as a whole.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Objects;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs
{
	public abstract class InsulationObjectEditVM : EditObjectVM
	{
		private ICommand _CmdMeasureThickness;
		private ICommand _CmdMeasureStartThickness;
		private ICommand _CmdMeasureEndThickness;
		private ICommand _CmdBaseline;

		/// <summary>
		/// The order of these entries is the order offered in the corner joint choice list; each
		/// pairs a joint type with display text fetched from Text.DB by key.
		/// </summary>
		private readonly List<Tuple<CornerJointType, string>> _CornerJointTypes = new List<Tuple<CornerJointType, string>>
		{
			Tuple.Create(CornerJointType.Continous, Text.DB["ATH_MFC_DAEM_002", "Startsegment durchlaufend"]),
			Tuple.Create(CornerJointType.ContinousMiter, Text.DB["PLT_InsulationObjectEdit_001", "durchlaufend wechselnd"]),
			Tuple.Create(CornerJointType.Buttjointed, Text.DB["ATH_MFC_DAEM_003", "Startsegment stoßend"]),
			Tuple.Create(CornerJointType.ButtjointedMiter, Text.DB["PLT_InsulationObjectEdit_002", "stoßend wechselnd"]),
			Tuple.Create(CornerJointType.Miter, Text.DB["ATH_MFC_DAEM_004", "Gehrung"])
		};

		public InsulationObjectEditVM(InsulationDefinition insul, IPlattformFunctionality platform, IObjectPreviewFactory previewFactory) : base(insul, platform, previewFactory)
		{ }

		/// <summary>
		/// The constructor hands the definition to the base, so this cast returns that same object
		/// typed as InsulationDefinition; every property below reads and writes through it.
		/// </summary>
		private InsulationDefinition DataObject => base.DataObject as InsulationDefinition;

		public override Visibility ViewButtonVisibility => Visibility.Collapsed;

		protected override void NotifyAll()
		{
			UpdatePreview();
			// Raises a change notification for each public property name of the definition's
			// runtime type, which covers the view model properties that share those names, such as
			// Thickness or IsTurn.
			foreach (var prop in DataObject.GetType().GetProperties())
			{
				var name = prop.Name;
				NotifyPropertyChanged(name);
			}
			// Assigning ConstructionType to itself runs the setter again with the current value,
			// so an override in a derived class can redo its dependent updates; the base
			// auto-property only stores it.
			ConstructionType = ConstructionType;
			// MaterialLabel and ObjLabel are not properties of the definition, so the reflection
			// loop above does not reach them and they are notified by hand.
			NotifyPropertyChanged(nameof(MaterialLabel));
			NotifyPropertyChanged(nameof(ObjLabel));
		}

		public InsulType InsulType
        {
            get => DataObject.InsulType;
            set
            {
                // An equal value returns early, so rebinding the same choice neither redraws the
                // preview nor recalculates the item number.
                if (InsulType != value)
                {
                    DataObject.InsulType = value;
                    UpdatePreview();
                    UpdateItemNumber();
                    NotifyPropertyChanged(nameof(InsulType));
                    NotifyPropertyChanged(nameof(ObjLabel));
                }
            }
        }

		/// <summary>
		/// The construction type can be chosen only while creating an object, not while editing an
		/// existing one.
		/// </summary>
		public bool ConstructionTypeEnable => !EditMode;

		public virtual ConstructionType ConstructionType { get; set; }

        public Millimeter Thickness
        {
            get => DataObject.Thickness;
            set
            {
                if (Thickness != value)
                {
                    DataObject.Thickness = value;
                    // For line, arc and wedge constructions, start and end thickness follow the
                    // main thickness: setting 50 on a line also sets StartThickness and
                    // EndThickness to 50, each of which refreshes the preview. Other construction
                    // types keep their own start and end values.
                    if (ConstructionType == ConstructionType.Line || ConstructionType == ConstructionType.Arc || ConstructionType == ConstructionType.Wedge)
                    {
                        StartThickness = value;
                        EndThickness = value;
                    }
                    // Start and end notifications fire for every construction type; for the others
                    // their getters just return the unchanged stored values.
                    NotifyPropertyChanged(nameof(Thickness));
                    NotifyPropertyChanged(nameof(StartThickness));
                    NotifyPropertyChanged(nameof(EndThickness));
                    UpdatePreview();
                    UpdateItemNumber();
                }
            }
        }

		public ICommand CmdMeasureThickness
		{
			get
			{
				// The command is created on first access and cached, so the view always binds to
				// the same instance; it can execute only while AllowInteraction is true.
				if (_CmdMeasureThickness == null)
				{
					_CmdMeasureThickness = new RelayCommand(
							(object param) =>
							{
								var new_thickness = GetDistance(Text.DB["PLT_InsulationObjectEdit_003", "Dicke messen"]);
		                        // A measurement equal to Millimeter.Invalid leaves the thickness
		                        // untouched; any other result goes through the Thickness setter,
		                        // including its start and end propagation.
		                        if (new_thickness != Millimeter.Invalid)
			                        Thickness = new_thickness;
							},
							(object param) =>  AllowInteraction
					);
				}
				return _CmdMeasureThickness;
			}
		}

        public Millimeter StartThickness
        {
            get => DataObject.StartThickness;
            set
            {
                if (StartThickness != value)
                {
                    // Start and end thickness change only their own value and the preview; they
                    // leave the main thickness and the item number alone.
                    DataObject.StartThickness = value;
                    UpdatePreview();
                    NotifyPropertyChanged(nameof(StartThickness));
                }
            }
        }

		public ICommand CmdMeasureStartThickness
		{
			get
			{
				if (_CmdMeasureStartThickness == null)
				{
					_CmdMeasureStartThickness = new RelayCommand(
							(object param) =>
							{
								var newThickness = GetDistance(Text.DB["PLT_InsulationObjectEdit_004", "Startdicke messen"]);
								if (newThickness != Millimeter.Invalid)
									StartThickness = newThickness;
							},
							(object param) => AllowInteraction
					);
				}
				return _CmdMeasureStartThickness;
			}
		}

        public Millimeter EndThickness
        {
            get => DataObject.EndThickness;
            set
            {
                if (EndThickness != value)
                {
                    DataObject.EndThickness = value;
                    UpdatePreview();
                    NotifyPropertyChanged(nameof(EndThickness));
                }
            }
        }

		public ICommand CmdMeasureEndThickness
		{
			get
			{
				if (_CmdMeasureEndThickness == null)
				{
					_CmdMeasureEndThickness = new RelayCommand(
							(object param) =>
							{
								var newThickness = GetDistance(Text.DB["PLT_InsulationObjectEdit_005", "Enddicke messen"]);

								if (newThickness != Millimeter.Invalid)
									EndThickness = newThickness;
							},
							(object param) =>  AllowInteraction
					);
				}
				return _CmdMeasureEndThickness;
			}
		}

        /// <summary>
        /// The baseline button shows only in edit mode, the opposite condition to
        /// ConstructionTypeEnable.
        /// </summary>
        public Visibility BaselineVisible => !EditMode ? Visibility.Collapsed : Visibility.Visible;

		public ICommand CmdBaseline
		{
			// Passes the fixed value 5 to CompleteAction when a handler is set; unlike the measure
			// commands, it has no can-execute condition.
			get { return _CmdBaseline ?? (_CmdBaseline = new RelayCommand((param) => CompleteAction?.Invoke(5))); }
		}

        public override string Material
        {
            get => DataObject.Material;
            set
            {
                if (Material != value)
                {
                    DataObject.Material = value;
                    // MaterialLabel is raised together with Material so a label bound to it
                    // updates as well, before the preview and item number are refreshed.
                    NotifyPropertyChanged(nameof(Material));
                    NotifyPropertyChanged(nameof(MaterialLabel));
                    UpdatePreview();
                    UpdateItemNumber();
                }
            }
        }

        public override string ItemNumber
        {
            get => DataObject.ItemNumber.Value;
            set
            {
                if (ItemNumber != value)
                {
                    // The string is wrapped in a new ProfileItemNumber on every change, and the
                    // getter unwraps its Value.
                    DataObject.ItemNumber = new ProfileItemNumber(value);
                    NotifyPropertyChanged(nameof(ItemNumber));
                }
            }
        }

        public CornerJointType CornerJointType
        {
            get => DataObject.CornerJointType;
            set
            {
                if(CornerJointType!=value)
                {
                    DataObject.CornerJointType = value;
                    UpdatePreview();
                    NotifyPropertyChanged(nameof(CornerJointType));
                    // Choosing either alternating joint type forces IsTurn on through its setter;
                    // switching to any other type leaves IsTurn as it was.
                    if (value == CornerJointType.ButtjointedMiter||value==CornerJointType.ContinousMiter)
                        IsTurn = true;
                }
            }
        }

		public List<Tuple<CornerJointType, string>> CornerJointTypes => _CornerJointTypes;

		 /// <summary>
		 /// Corner joint choices apply only to line constructions and are collapsed for every other
		 /// construction type.
		 /// </summary>
		 public Visibility IsCornerJointTypeVisible => ConstructionType != ConstructionType.Line ? Visibility.Collapsed : Visibility.Visible;
		
        public bool IsTurn
        {
            get => DataObject.IsTurn;
            set
            {
                if(IsTurn!=value)
                {
                    DataObject.IsTurn = value;
                    UpdatePreview();
                    NotifyPropertyChanged(nameof(IsTurn));
                }
            }
        }

		/// <summary>
		/// Returns Millimeter.Null as the length for derived classes that do not override it.
		/// </summary>
		protected virtual Millimeter GetLength()
		{
			return Millimeter.Null;
		}
	}
}
