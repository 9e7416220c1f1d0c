/*
 * Describes a dormer with a gable roof through editable parameters and builds its 3D wireframe.
 * Width, Gradient and RoofSlope are stored here, and EavesHeight and MaxHeight come from
 * AuxiliaryConstrPartVM. Setters go through NotifyPropertyChanged, which calls InvalidateMaxHeight
 * when EavesHeight, Gradient or Width changes; these are exactly the inputs of CalculateMaxHeight.
 * CmdGetDistance and CmdGetAngle pick values interactively, routed by the command parameter
 * string. GetGeometry uses MaxHeight as the ridge height and RoofSlope to decide how far each edge
 * reaches along x.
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
	/// ViewModel for Gaube Satteldach (Dormer with gable roof)
	/// </summary>
	public class GaubeSatteldachVM : AuxiliaryConstrPartVM
	{
		public enum ActiveParamType { None, Width, Gradient1, RoofSlope };

		private ActiveParamType _ActiveParam;
		private double _Width = 3000;
		private Radians _Gradient = new Degrees(10); // Neigung => Inclination
		private Radians _RoofSlope = new Degrees(30);

		private ICommand _CmdGetDistance = null;
		private ICommand _CmdGetAngle = null;
		private string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

		/// <summary>
		/// Property metadata is looked up by name once; a name that no longer matches a property
		/// yields a null entry.
		/// </summary>
		static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>() 
			{ typeof(GaubeSatteldachVM).GetProperty("EavesHeight"), typeof(GaubeSatteldachVM).GetProperty("Width"), 
			  typeof(GaubeSatteldachVM).GetProperty("Gradient"), typeof(GaubeSatteldachVM).GetProperty("RoofSlope"), };

		public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;

		public GaubeSatteldachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_GaubeSatteldach_001", "Gaube Satteldach"], owner)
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
		/// Width in mm
		/// </summary>
		public double Width
		{
			get => _Width;
			set
			{
				// Changes apply only when the base CanSetValue accepts the old and new values, and
				// each accepted change is announced.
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
				// The command is created lazily and then reused.
				if (_CmdGetDistance == null)
				{
					_CmdGetDistance = new RelayCommand(o =>
					{
						if ((string)o == "Width")
						{
							var d = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyWidth", "Breite angeben"]);
							// A negative distance is ignored, so Width keeps its old value.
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
						// Both angle targets use the same prompt; any exception is logged and the
						// property stays unchanged.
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

		public override void NotifyPropertyChanged(string PropName)
		{
			base.NotifyPropertyChanged(PropName);
			if (PropName == nameof(EavesHeight) || PropName == nameof(Gradient) || PropName == nameof(Width))
				InvalidateMaxHeight();
		}

		/// <summary>
		/// The ridge sits above the eaves by half the width times tan(Gradient). Example:
		/// EavesHeight 1000, Width 3000, 10°: 1000 + 0.1763 × 1500 ≈ 1264.5.
		/// </summary>
		protected override double CalculateMaxHeight()
		{
			double G = Gradient.Value;
			return EavesHeight + Math.Sin(G) / Math.Cos(G) * (Width * 0.5);
		}

		public override VertexArray GetGeometry()
		{
			var a = RoofSlope.Value;
			var N = EavesHeight;
			// W1 is the depth along x at which RoofSlope reaches the eaves height: N / tan(a).
			// Example: N = 1000, a = 30° gives about 1732.
			var W1 = EavesHeight * (Math.Cos(a) / Math.Sin(a));
			
			Point3d p01 = new Point3d(0, 0, 0);
			double W = Width * 0.5;
			// H1 is the same depth taken at ridge height, so the ridge line runs from x = 0 to x =
			// H1.
			var H1 = MaxHeight * (Math.Cos(a) / Math.Sin(a));

			Point3d p02 = p01.move(new Vector3d(W1, 0, 0));
			Point3d p03 = p01.move(new Vector3d(0, Width, 0));
			Point3d p04 = p01.move(new Vector3d(W1, Width, 0));
			// p05–p08 are the base corners raised to eaves height; p09 and p10 are the ridge ends
			// at mid-width.
			Point3d p05 = p01.move(new Vector3d(0, 0, N));
			Point3d p06 = p02.move(new Vector3d(0, 0, N));
			Point3d p07 = p04.move(new Vector3d(0, 0, N));
			Point3d p08 = p03.move(new Vector3d(0, 0, N));
			Point3d p09 = p01.move(new Vector3d(0, W, MaxHeight));
			Point3d p10 = p01.move(new Vector3d(H1, W, MaxHeight));
			var result_lines = new VertexArray();
			// With zero or negative eaves height there are no walls, so only the gable and ridge
			// lines are drawn.
			if(EavesHeight > 0)
			{
				result_lines.append(new Vertex(p01, p06));
				result_lines.append(new Vertex(p03, p07));
				result_lines.append(new Vertex(p01, p05));
				result_lines.append(new Vertex(p03, p08));
				result_lines.append(new Vertex(p07, p08));
				result_lines.append(new Vertex(p05, p06));
			}
			// The front base edge, then the two roof slopes meeting at the ridge line p09–p10.
			result_lines.append(new Vertex(p03, p01));
			result_lines.append(new Vertex(p06, p10));
			result_lines.append(new Vertex(p10, p07));
			result_lines.append(new Vertex(p08, p09));
			result_lines.append(new Vertex(p09, p05));
			result_lines.append(new Vertex(p10, p09));
			return result_lines;
		}
	}
}
