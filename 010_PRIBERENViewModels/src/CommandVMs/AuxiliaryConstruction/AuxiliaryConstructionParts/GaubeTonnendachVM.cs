/*
 * Describes a dormer with a barrel roof through editable parameters and builds its wireframe from
 * a quarter-arc profile mirrored across the width. Length, Width, RoofSlope and Division are
 * stored here, and EavesHeight and MaxHeight come from AuxiliaryConstrPartVM. Setters notify
 * through NotifyPropertyChanged, which calls InvalidateMaxHeight only for EavesHeight and Width,
 * the two inputs of CalculateMaxHeight. CmdGetDistance and CmdGetAngle fill values interactively
 * based on the command parameter string. GetGeometry walks the arc in Division equal angle steps,
 * joining each ring of four points to the previous one.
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
	/// ViewModel for Gaube Tonnendach (Dormer with barrel roof)
	/// </summary>
	public class GaubeTonnendachVM : AuxiliaryConstrPartVM
	{
		/// <summary>
		/// Property name used when Division raises its change notification.
		/// </summary>
		public const string NameOfDivision = "Division";
		
		public enum ActiveParamType { None, Length, Width, RoofSlope};

		private ActiveParamType _ActiveParam;
		/// <summary>
		/// Default values: Length 6062.2 mm, Width 3000 mm, a 30° roof slope and 2 arc segments.
		/// </summary>
		private double _Length = 6062.2;
		private double _Width = 3000;
		private Radians _RoofSlope = new Degrees(30);
		private int _Division = 2;

		private ICommand _CmdGetDistance = null;
		private ICommand _CmdGetAngle = null;
		private string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

		/// <summary>
		/// The order here is the order of the generated properties; a name that no longer matches a
		/// property yields null from GetProperty.
		/// </summary>
		static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>() 
			{ typeof(GaubeTonnendachVM).GetProperty("EavesHeight"), typeof(GaubeTonnendachVM).GetProperty("Length"), 
			  typeof(GaubeTonnendachVM).GetProperty("Width"), typeof(GaubeTonnendachVM).GetProperty("RoofSlope"), 
              typeof(GaubeTonnendachVM).GetProperty("Division"), };

		public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;

		public GaubeTonnendachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_GaubeTonnendach_001", "Gaube Tonnendach"], owner)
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
				if (_ActiveParam != value)
				{
					_ActiveParam = value;
					NotifyPropertyChanged("ActiveParam");
				}
			}
		}

		/// <summary>
		/// Length in mm
		/// </summary>
		public double Length
		{
			get => _Length;
			set
			{
				if (_Length != value)
				{
					_Length = value;
					NotifyPropertyChanged(nameof(Length));
				}
			}
		}

		/// <summary>
		/// Width in mm
		/// </summary>
		public double Width
		{
			get => _Width;
			set
			{
				if (CanSetValue(_Width, value))
				{
					_Width = value;
					NotifyPropertyChanged(nameof(Width));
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

		/// <summary>
		/// Number of divisions of the roof => NrOfDivisions
		/// </summary>
		public int Division
		{
			get => _Division;
			set
			{
				// Division does not trigger InvalidateMaxHeight, because the arc height depends
				// only on Width.
				if (_Division != value)
				{
					_Division = value;
					NotifyPropertyChanged(NameOfDivision);
				}
			}
		}

		public ICommand CmdGetDistance
		{
			get
			{
				// The command is built on first access and reused afterwards.
				if (_CmdGetDistance == null)
				{
					_CmdGetDistance = new RelayCommand(o =>
					{
						if ((string)o == "Length")
						{
							var d = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyLength", "Länge angeben"]);
							// Only distances of zero or more are assigned.
							if (d >= 0)
								Length = d;
						}
						else if ((string)o == "Width")
						{
							var d = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyWidth", "Breite angeben"]);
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
						// Only "RoofSlope" is handled; any exception while picking is logged.
						try
						{
							if ((string)o == "RoofSlope")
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

		public override void NotifyPropertyChanged(string PropName)
		{
			base.NotifyPropertyChanged(PropName);
			if (PropName == nameof(EavesHeight) || PropName == nameof(Width) )
				InvalidateMaxHeight();
		}

		/// <summary>
		/// The barrel is a half circle of radius Width / 2 resting on the eaves. Example: 1000 +
		/// 0.5 × 3000 = 2500.
		/// </summary>
		protected override double CalculateMaxHeight()
		{
			return EavesHeight + 0.5 * Width;
		}

		/// <summary>
		/// The arc in the y–z plane has centre (y = W, z = EavesHeight). Each step adds edges from
		/// the previous ring to a new one, with depth along x set by where RoofSlope reaches that
		/// height.
		/// </summary>
		public override VertexArray GetGeometry()
		{
			var divisions = Division;
			var a = RoofSlope.Value;
			var p01 = new Point3d(0, 0, 0);

			var W = Width * 0.5;
			// The angle step is a quarter turn divided by Division. With 0 the step is infinite
			// and the loop does not run, leaving only the eaves line p05–p06 on top.
			var skalable = 1.5707963267948966 / divisions;
			// W1 = EavesHeight / tan(a) is the depth of the walls at eaves level.
			var W1 = EavesHeight * (Math.Cos(a) / Math.Sin(a));
			var p02 = p01.move(new Vector3d(W1, 0, 0));
			var p03 = p01.move(new Vector3d(0, Width, 0));
			var p04 = p01.move(new Vector3d(W1, Width, 0));
			var p05 = p01.move(new Vector3d(0, 0, EavesHeight));
			var p06 = p02.move(new Vector3d(0, 0, EavesHeight));
			var p07 = p04.move(new Vector3d(0, 0, EavesHeight));
			var p08 = p03.move(new Vector3d(0, 0, EavesHeight));

			// p09–p012 hold the ring from the previous step; the first ring is the eaves corners.
			var p09 = p05;
			var p010 = p06;
			var p011 = p07;
			var p012 = p08;
			double EndAngle = skalable;
			var result_lines = new VertexArray();
			// Wall edges are drawn only for a positive eaves height.
			if(EavesHeight > 0)
			{
				result_lines.append(new Vertex(p01, p06));
				result_lines.append(new Vertex(p03, p07));
				result_lines.append(new Vertex(p01, p05));
				result_lines.append(new Vertex(p03, p08));
			}
			for(int i = 0; i < divisions;i++)
			{
				// Example: Width 3000, Division 2. The first step at 45° gives h1 ≈ 1060.7 and w1
				// ≈ 439.3. The second at 90° gives h1 = 1500 and w1 = 1500, so both sides meet at
				// the crown y = 1500.
				var h1 = W * Math.Sin(EndAngle);
				var w1 = W - Math.Cos(EndAngle) * W;
				// W2 is the depth at which the roof slope reaches the ring height, so higher rings
				// reach further along x.
				var W2 = (EavesHeight + h1) * (Math.Cos(a) / Math.Sin(a));
				var p15 = p01.move(new Vector3d(0, w1, EavesHeight + h1));
				var p16 = p01.move(new Vector3d(W2, w1, EavesHeight + h1));
				var p17 = p01.move(new Vector3d(W2, Width - w1, EavesHeight + h1));
				var p18 = p01.move(new Vector3d(0, Width - w1, EavesHeight + h1));
				result_lines.append(new Vertex(p09, p15));
				result_lines.append(new Vertex(p010, p16));
				result_lines.append(new Vertex(p011, p17));
				result_lines.append(new Vertex(p012, p18));
				result_lines.append(new Vertex(p09, p010));
				result_lines.append(new Vertex(p011, p012));
				// The new ring becomes the start of the next segment.
				p09 = p15;
				p010 = p16;
				p011 = p17;
				p012 = p18;
				EndAngle += skalable;
			}
			// Closes with the front base edge and the crown line along x, which is the last ring's
			// near pair.
			result_lines.append(new Vertex(p03, p01));
			result_lines.append(new Vertex(p09, p010));
			return result_lines;
		}
	}
}
