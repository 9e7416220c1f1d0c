/*
 * Holds the parameters of a part with a regular polygon footprint and a pointed top, and turns
 * them into a wireframe preview. EavesHeight, Gradient, Width and NrOfSides feed
 * CalculateMaxHeight, and the NotifyPropertyChanged override calls InvalidateMaxHeight when any of
 * them changes. GetGeometry builds the polygon, optional vertical walls up to EavesHeight, and one
 * edge from each wall top to a single top point. CmdGetDistance and CmdGetAngle fill Width,
 * EavesHeight and Gradient from interactive picks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using PRIBEREN.ViewModels.Core;
using DalreLor;

namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
   public class PyramidendachVM : AuxiliaryConstrPartVM
   {
      public PyramidendachVM(AuxiliaryConstrVM owner) : base(Text.DB[@"PLT_Pyramidendach_001", "Pyramidendach"], owner)
      {
      }

      /// <summary>
      /// PropertyInfos of properties that create a bindable control are stored here. This is used in PartDlgVM 
      /// to create the generic part of the dialog when modifying an existing auxiliary construction part.
      /// </summary>
      private static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>
      {
         typeof(PyramidendachVM).GetProperty("EavesHeight"),
         typeof(PyramidendachVM).GetProperty("Width"),
         typeof(PyramidendachVM).GetProperty("Gradient"),
         typeof(PyramidendachVM).GetProperty("NrOfSides")
      };

      /// <summary>
      /// PropertyInfos of properties that create a bindable control which modifies the shape of the auxiliary construction part 
      /// and thus has to be respected when calculating the geometry of the preview are stored here. This is used in PartDlgVM 
      /// to handle these properties in a uniform way in all auxiliary construction part types. 
      /// </summary>
      public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;

      public enum ActiveParamType { None, Width, Gradient }

      private ActiveParamType _ActiveParam;
      public ActiveParamType ActiveParam
      {
         get
         {
            return _ActiveParam;
         }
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
      /// Side length of the base polygon. Both calculations turn it into the corner radius Width /
      /// 2 / sin(π / NrOfSides).
      /// </summary>
      private double _Width = 3000;
      public double Width
      {
         get
         {
            return _Width;
         }
         set
         {
            if (BaseVM.CanSetValue(_Width, value))
            {
               _Width = value;
               NotifyPropertyChanged("Width");
            }
         }
      }

      /// <summary>
      /// Initialised from 10 degrees. Gradient.Value goes to Math.Tan as radians.
      /// </summary>
      private Radians _Gradient = new Degrees(10.0);
      public Radians Gradient
      {
         get
         {
            return _Gradient;
         }
         set
         {
            if (BaseVM.CanSetValue(_Gradient, value))
            {
               _Gradient = value;
               NotifyPropertyChanged("Gradient");
            }
         }
      }

      /// <summary>
      /// Corner count of the base polygon. Zero makes 2π / NrOfSides infinite.
      /// </summary>
      private int _NrOfSides = 6;
      public int NrOfSides
      {
         get
         {
            return _NrOfSides;
         }
         set
         {
            if (_NrOfSides != value)
            {
               _NrOfSides = value;
               NotifyPropertyChanged("NrOfSides");
            }
         }
      }

      ICommand _CmdGetDistance;
      public ICommand CmdGetDistance
      {
         get
         {
            if (_CmdGetDistance == null)
            {
               // The parameter string selects Width or EavesHeight. Any other string, or null,
               // does nothing, and a negative GetDistance result leaves the property unchanged.
               _CmdGetDistance = new RelayCommand(o =>
               {
                  if ((string)o == "Width")
                  {
                     double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyWidth", "Breite angeben"]);
                     if (dist >= 0)
                        Width = dist;
                  }
                  else if ((string)o == "EavesHeight")
                  {
                     double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyEavesHeight", "Traufhöhe angeben"]);
                     if (dist >= 0)
                        EavesHeight = dist;
                  }
               });
            }
            return _CmdGetDistance;
         }
      }

      ICommand _CmdGetAngle;
      public ICommand CmdGetAngle
      {
         get
         {
            if (_CmdGetAngle == null)
            {
               // If GetAngle throws, the exception is logged and swallowed, so Gradient keeps its
               // previous value.
               _CmdGetAngle = new RelayCommand(o =>
               {
                  try
                  {
                     Gradient = GetAngle(_GetAngleMessage);
                  }
                  catch (Exception x)
                  {
                     ExceptionLogger.logException(x);
                  }
               });
            }
            return _CmdGetAngle;
         }
      }

      private string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

      /// <summary>
      /// Validate the interdependencies of the parameters.
      /// </summary>
      public override void NotifyPropertyChanged(string PropName)
      {
         // Every name that CalculateMaxHeight reads triggers InvalidateMaxHeight after the base
         // notification. There is no MaxHeight case here, so Gradient is never derived from the
         // height.
         base.NotifyPropertyChanged(PropName);
         switch (PropName)
         {
            case "EavesHeight":
            case "Gradient":
            case "Width":
            case "NrOfSides":
               InvalidateMaxHeight();
               break;
         }
      }

      protected override double CalculateMaxHeight()
      {
         // The slope rises over the apothem, the distance from the centre to the middle of a side.
         // Example: Width 3000 and NrOfSides 6 give radius 3000 / 2 / sin(π/6) = 3000 and apothem
         // √(3000² − 1500²) ≈ 2598. At 10° that is a rise of ≈ 458, so MaxHeight ≈ EavesHeight +
         // 458.
         var width = Width;
         var sideAngle = Math.PI * 2 / (double)NrOfSides;
         var radius = width / 2.0 / Math.Sin(0.5 * sideAngle);
         var h = Math.Sqrt((radius * radius) - (0.25 * width * width));
         var height = EavesHeight + h * Math.Tan(Gradient.Value);
         return height;
      }

      public override VertexArray GetGeometry()
      {
         var dachNeigungRad = Gradient.Value;     // Neigung
         var numSides = NrOfSides;
         var orientation = new Point3d(0, 0, 0);

         var sideAngle = Math.PI * 2 / (double)numSides;
         var r = Width / 2.0 / Math.Sin(0.5 * sideAngle);
         // Main.polar places the corners around pXo, and pKp, straight above pXo at height h, is
         // the top point. orientationAngle is the direction of the first corner, and each further
         // corner is sideAngle further on.
         var pXo = Main.polar(orientation, sideAngle, r);
         var orientationAngle = Main.angle(pXo, orientation);
         // r and the apothem r1 are recomputed from the distance between the origin and pXo. The
         // top height h then follows the same formula as CalculateMaxHeight.
         r = orientation.distanceTo(pXo);
         var r1 = Math.Sqrt((r * r) - (0.25 * Width * Width));
         var h = EavesHeight + r1 * Math.Tan(dachNeigungRad);
         var pKp = pXo.move(new Vector3d(0, 0, h));
         var topPoints = new List<Point3d>();

         VertexArray result = new VertexArray();

         for (int sn = 0; sn < numSides; sn++)
         {
            topPoints.Add(Main.polar(pXo, orientationAngle, r));
            orientationAngle += sideAngle;
         }

         // For each corner and its successor, with the index wrapping to 0 to close the polygon,
         // draws the eave edge between the wall tops and the edge from the wall top to pKp.
         for (int i = 0; i < topPoints.Count; i++)
         {
            var p1 = topPoints[i];
            var p21 = topPoints[(i + 1) % topPoints.Count];
            var p1up = p1.move(new Vector3d(0, 0, EavesHeight));
            // With EavesHeight 0 the wall tops coincide with the base corners. The base edge would
            // duplicate the eave edge and the vertical would have zero length, so both are left
            // out.
            if (EavesHeight > 0)
            {
               result.append(new Vertex(p1, p21));
               result.append(new Vertex(p1, p1up));
            }
            var p2up = p21.move(new Vector3d(0, 0, EavesHeight));
            result.append(new Vertex(p1up, p2up));
            result.append(new Vertex(p1up, pKp));
         }
         return result;
      }
   }
}
