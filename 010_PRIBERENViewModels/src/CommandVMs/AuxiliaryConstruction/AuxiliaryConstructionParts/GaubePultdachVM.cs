/*
 * Describes a dormer with a single sloped roof through editable parameters and turns them into a
 * 3D wireframe. Width, Gradient and RoofSlope are stored here, and EavesHeight comes from
 * AuxiliaryConstrPartVM. Every setter goes through NotifyPropertyChanged, which calls
 * InvalidateMaxHeight when an input of CalculateMaxHeight changes. CmdGetDistance and CmdGetAngle
 * let the user pick values, and the command parameter string selects which property receives the
 * value. CalculateMaxHeight and GetGeometry solve the same 2D intersection of a roof-slope line
 * and a gradient line, and GetGeometry extrudes that profile across Width.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using DalreLor;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
	/// <summary>
	/// ViewModel for Gaube Pultdach (Dormer with shed roof only)
	/// </summary>
	public class GaubePultdachVM : AuxiliaryConstrPartVM
	{
		public enum ActiveParamType { None, Width, Gradient, RoofSlope };

		private ActiveParamType _ActiveParam;
		/// <summary>
		/// Defaults: 3000 mm wide, 10° gradient and 30° roof slope; the Degrees values are stored
		/// in Radians fields.
		/// </summary>
		private double _Width = 3000;
		private Radians _Gradient = new Degrees(10);
		private Radians _RoofSlope = new Degrees(30);

		private ICommand _CmdGetDistance = null;
		private ICommand _CmdGetAngle = null;
		/// <summary>
		/// One prompt is shared by both angle picks, Gradient and RoofSlope.
		/// </summary>
		private string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

		/// <summary>
		/// Property metadata is looked up by name once per type, in this order. Renaming a property
		/// without updating its string leaves a null entry, because GetProperty returns null for an
		/// unknown name.
		/// </summary>
		static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>() 
			{ typeof(GaubePultdachVM).GetProperty("EavesHeight"), typeof(GaubePultdachVM).GetProperty("Width"), 
			  typeof(GaubePultdachVM).GetProperty("Gradient"), typeof(GaubePultdachVM).GetProperty("RoofSlope"), };

		public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;
		
		public GaubePultdachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_GaubePultdach_001", "Gaube Pultdach"], owner)
		{
		}

		/// <summary>
		/// Active parameter N, W, a, b
		/// </summary>
		public ActiveParamType ActiveParam
		{
			get => _ActiveParam;
			set
			{
				// Notifies only on a real change, so setting the same value raises no event.
				if (_ActiveParam != value)
				{
					_ActiveParam = value;
					NotifyPropertyChanged("ActiveParam");
				}
			}
		}

		/// <summary>
		/// Width is left out because CalculateMaxHeight never reads it. Changing Width alters the
		/// geometry but not the computed height.
		/// </summary>
		public override void NotifyPropertyChanged(string PropName)
		{
			base.NotifyPropertyChanged(PropName);
			if (PropName == nameof(RoofSlope) || PropName == nameof(Gradient) || PropName == nameof(EavesHeight))
				InvalidateMaxHeight();
		}

		/// <summary>
		/// Width in mm
		/// </summary>
		public double Width
		{
			get => _Width;
			set
			{
				// Assignment and notification happen only when the base CanSetValue check passes
				// for the old and new value.
				if (CanSetValue(_Width, value))
				{
					_Width = value;
					NotifyPropertyChanged(nameof(Width));
				}
			}
		}

		/// <summary>
		/// Gradient in [radians]
		/// Should have an angle measurement button
		/// </summary>
		public Radians Gradient
		{
			get => _Gradient;
			set
			{
				if (CanSetValue(_Gradient, value))
				{
					_Gradient = value;
					NotifyPropertyChanged(nameof(Gradient));
				}
			}
		}

		/// <summary>
		/// Roof slope a in [radians]
		/// </summary>
		public Radians RoofSlope
		{
			get => _RoofSlope;
			set
			{
				if (CanSetValue(_RoofSlope, value))
				{
					_RoofSlope = value;
					NotifyPropertyChanged(nameof(RoofSlope));
				}
			}
		}

		public ICommand CmdGetDistance
		{
			get
			{
				// The command is created on first access and then reused, so bindings keep getting
				// the same instance.
				if (_CmdGetDistance == null)
				{
					_CmdGetDistance = new RelayCommand(o =>
					{
						if ((string)o == "Width")
						{
							var d = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyWidth", "Breite angeben"]);
							// Only a result of zero or more is assigned; a negative distance
							// leaves Width unchanged.
							if (d >= 0)
								Width = d;
						}
						else if ((string)o == "EavesHeight")
						{
							var d = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyEavesHeight", "Traufhöhe angeben"]);
							if (d >= 0)
								EavesHeight = d;
						}
					});
				}

				return _CmdGetDistance;
			}
		}

		public ICommand CmdGetAngle
		{
			get
			{
				if (_CmdGetAngle == null)
				{
					_CmdGetAngle = new RelayCommand(o =>
					{
						// A failure while picking or assigning an angle is logged instead of
						// propagating out of the command.
						try
						{
							if ((string)o == "Gradient")
								Gradient = GetAngle(_GetAngleMessage);
							else if ((string)o == "RoofSlope")
								RoofSlope = GetAngle(_GetAngleMessage);
						}
						catch (Exception ex)
						{
							ExceptionLogger.logException(ex);
						}
					});
				}

				return _CmdGetAngle;
			}
		}

		/// <summary>
		/// Works in a 2D profile where y is height: the first line starts at the origin at angle
		/// RoofSlope, the second starts at (0, EavesHeight) at angle Gradient. Each line is passed
		/// to Main.inters as a start point plus a Main.polar point of length 1.
		/// </summary>
		protected override double CalculateMaxHeight()
		{
			var bottom_point = new Point3d(0,0,0);
			var right_point = bottom_point.move(new Vector3d(0, EavesHeight, 0));
			var outpoint = new Point3d();
			Main.inters(
				bottom_point, Main.polar(bottom_point, RoofSlope.Value, 1), 
				right_point, Main.polar(right_point, Gradient.Value, 1),
				false, ref outpoint);
			// The y of the intersection is the peak height of the profile.
			return outpoint.y;
		}

		/// <summary>
		/// Repeats the CalculateMaxHeight intersection, then maps the 2D profile into 3D: profile x
		/// becomes depth x, profile y becomes height z, and the profile is copied at y = 0 and y =
		/// Width.
		/// </summary>
		public override VertexArray GetGeometry()
		{
			var G = Gradient.Value;
			var a = RoofSlope.Value;
			var bottom_point = new Point3d(0, 0, 0);
			var right_point = bottom_point.move(new Vector3d(0, EavesHeight, 0));
			var outpoint = new Point3d();
			Main.inters(
				bottom_point, Main.polar(bottom_point, a, 1),
				right_point, Main.polar(right_point, G, 1),
				false, ref outpoint);
			// W1 is the horizontal depth at the intersection, and d is its height.
			var W1 = outpoint.x;
			var d = outpoint.y;
			var result_lines = new VertexArray();
			if (outpoint != null)
				result_lines.move(new Vector3d(0, EavesHeight, 0));
			
			// Corners of the base rectangle: depth W1 along x and Width along y.
			var bottom_right_point = bottom_point.move(new Vector3d(W1, 0, 0));
			var far_bottom_point = bottom_point.move(new Vector3d(0, Width, 0));
			var far_bottom_right_point = bottom_point.move(new Vector3d(W1, Width, 0));
			// Top of the front edge at EavesHeight, and the two roof points at depth W1 and height
			// d.
			var free_bottom_point = bottom_point.move(new Vector3d(0, 0, EavesHeight));
			var bottom_right_roof_point = bottom_right_point.move(new Vector3d(0, 0, d));
			var far_bottom_right_roof_point = far_bottom_right_point.move(new Vector3d(0, 0, d));
			var far_bottom_free_point = far_bottom_point.move(new Vector3d(0, 0, EavesHeight));
			// Front face: the base edge along the width, two verticals up to EavesHeight, and the
			// eaves edge between them.
			result_lines.append(new Vertex(bottom_point, far_bottom_point));
			result_lines.append(new Vertex(bottom_point, free_bottom_point));
			result_lines.append(new Vertex(far_bottom_point, far_bottom_free_point));
			result_lines.append(new Vertex(far_bottom_free_point, free_bottom_point));
			
			// The two side edges following RoofSlope from the base up to the roof points.
			result_lines.append(new Vertex(bottom_point, bottom_right_roof_point));
			result_lines.append(new Vertex(far_bottom_point, far_bottom_right_roof_point));
			
			// The roof plane: the gradient line on the near side, the back ridge, and the gradient
			// line on the far side.
			result_lines.append(new Vertex(free_bottom_point, bottom_right_roof_point));
			result_lines.append(new Vertex(bottom_right_roof_point, far_bottom_right_roof_point));
			
			result_lines.append(new Vertex(far_bottom_right_roof_point, far_bottom_free_point));
			
			
			
			return result_lines;
		}
	}
}
