/*
 * Holds the parameters of a rectangular part with two slopes meeting at a central ridge, and turns
 * them into a wireframe preview. EavesHeight, Width and Gradient feed CalculateMaxHeight, and the
 * NotifyPropertyChanged override calls InvalidateMaxHeight when one of them changes. Because
 * MaxHeight is made editable, a MaxHeight change rewrites Gradient through the inverse formula.
 * GetGeometry draws a Length by Width box with eaves on both long sides at EavesHeight and a ridge
 * at MaxHeight along y = Width / 2. CmdGetDistance and CmdGetAngle fill the parameters from
 * interactive picks.
 */
using DalreLor;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
   public class SatteldachVM : AuxiliaryConstrPartVM
   {
      public SatteldachVM(AuxiliaryConstrVM owner) : base(Text.DB[@"PLT_Satteldach_001", "Satteldach"], owner)
      {
         // Lets MaxHeight be edited. NotifyPropertyChanged then turns the edited height back into
         // Gradient.
         IsMaxHeightEditable = true;
      }


      /// <summary>
      /// PropertyInfos of properties that create a bindable control are stored here. This is used in PartDlgVM 
      /// to create the generic part of the dialog when modifying an existing auxiliary construction part.
      /// </summary>
      private static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>
      {
         typeof(SatteldachVM).GetProperty("EavesHeight"),
         typeof(SatteldachVM).GetProperty("Length"),
         typeof(SatteldachVM).GetProperty("Width"),
         typeof(SatteldachVM).GetProperty("Gradient")
      };

      /// <summary>
      /// PropertyInfos of properties that create a bindable control which modifies the shape of the auxiliary construction part 
      /// and thus has to be respected when calculating the geometry of the preview are stored here. This is used in PartDlgVM 
      /// to handle these properties in a uniform way in all auxiliary construction part types. 
      /// </summary>
      public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;


      public enum ActiveParamType { None, Length, Width, Gradient }

      private ActiveParamType _ActiveParam;
      /// <summary>
      /// Represents the currently active parameter in the preview drawing when the dialog is in "interactive mode"
      /// </summary>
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
      /// Ridge length along x. Only GetGeometry reads it, so it does not call InvalidateMaxHeight.
      /// </summary>
      private double _Length = 4000; // Länge
      public double Length
      {
         get
         {
            return _Length;
         }
         set
         {
            if (_Length != value)
            {
               _Length = value;
               NotifyPropertyChanged("Length");
            }
         }
      }

      /// <summary>
      /// Full span along y. Each slope covers half of it, which is why the formulas use 0.5·Width
      /// and 2 / Width.
      /// </summary>
      private double _Width = 3000; // Breite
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
      /// Initialised from 10 degrees. Gradient.Value reaches Math.Tan as radians.
      /// </summary>
      private Radians _Gradient = new Degrees(10.0);
      /// <summary>
      /// In Radians
      /// </summary>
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


      ICommand _CmdGetDistance;
      public ICommand CmdGetDistance
      {
         get
         {
            if (_CmdGetDistance == null)
            {
               // The parameter string selects Length, Width or EavesHeight. Any other string, or
               // null, does nothing, and a negative GetDistance result leaves the property
               // unchanged.
               _CmdGetDistance = new RelayCommand(o =>
               {
                  if ((string)o == "Length")
                  {
                     double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyLength", "Länge angeben"]);
                     if (dist >= 0)
                        Length = dist;
                  }
                  else if ((string)o == "Width")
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

      /// <summary>
      /// Prompt text for the angle pick, looked up once when the instance is created.
      /// </summary>
      private string _GetAngleMessage = Text.DB["PLT_AuxiliaryConstruction_SpecifyGradient", "Neigung bestimmen"];

      /// <summary>
      /// Update MaxHeight or Gradient
      /// </summary>
      public override void NotifyPropertyChanged(string PropName)
      {
         // Example: Width 3000 and Gradient 10° give MaxHeight = EavesHeight + 1500·tan 10° ≈
         // EavesHeight + 264.5. Setting MaxHeight to EavesHeight + 264.5 gives atan(264.5·2 /
         // 3000) ≈ 10°. The Gradient assignment goes back through the setter, and if the setter
         // accepts the value, this method runs again for "Gradient" and calls InvalidateMaxHeight.
         // A Width of 0 makes the quotient infinite or NaN.
         base.NotifyPropertyChanged(PropName);
         switch (PropName)
         {
            case "EavesHeight":
            case "Gradient":
            case "Width":
               InvalidateMaxHeight();
               break;
            case "MaxHeight":
               {
                  Gradient = new Radians(Math.Atan((MaxHeight - EavesHeight) * 2d / Width));
                  break;
               }
            default:
               break;
         }
      }


      /// <summary>
      /// Rise over half the span at slope Gradient, added to EavesHeight.
      /// </summary>
      protected override double CalculateMaxHeight()
      {
         var alpha = Gradient.Value;     // Neigung
         var width = Width;
         var baseHeight = EavesHeight; // Grundhöhe
         var h = 0.5 * width * Math.Tan(alpha);
         return baseHeight + h;
      }

      public override VertexArray GetGeometry()
      {
         // Base corners pXo, pXu, pYu and pYo sit at height 0, with eave corners pZo, pZs, pZu and
         // pZp straight above them at EavesHeight. The ridge ends are pGo at x = 0 and pGs at x =
         // Length, both at y = Width / 2 and height MaxHeight.
         var pXo = new Point3d(0, 0, 0);
         var half = 0.5 * Width;

         var pXu = pXo.move(new Vector3d(Length, 0, 0));
         var pYo = pXo.move(new Vector3d(0, Width, 0));
         var pYu = pXo.move(new Vector3d(Length, Width, 0));

         var pZo = pXo.move(new Vector3d(0, 0, EavesHeight));
         var pZs = pXu.move(new Vector3d(0, 0, EavesHeight));
         var pZu = pYu.move(new Vector3d(0, 0, EavesHeight));
         var pZp = pYo.move(new Vector3d(0, 0, EavesHeight));

         var pGo = pXo.move(new Vector3d(0, half, MaxHeight));
         var pGs = pXo.move(new Vector3d(Length, half, MaxHeight));

         VertexArray result = new VertexArray();
         // With EavesHeight 0 the eave corners sit on the base corners. The long base edges would
         // then duplicate the eave edges and the verticals would have zero length, so they are
         // skipped.
         if (EavesHeight > 0) //kein Quader
         {
            result.append(new Vertex(pXo, pXu));
            result.append(new Vertex(pYu, pYo));
            result.append(new Vertex(pXo, pZo));

            result.append(new Vertex(pXu, pZs));
            result.append(new Vertex(pYu, pZu));
            result.append(new Vertex(pYo, pZp));
         }

         // The short base edges are always drawn, because at the gable ends the top outline runs
         // over the ridge point instead of along the base.
         result.append(new Vertex(pXu, pYu));
         result.append(new Vertex(pYo, pXo));

         // Top outline in order: the eave at y = 0, the gable rise and fall at x = Length, the
         // eave at y = Width, and the gable rise and fall at x = 0.
         result.append(new Vertex(pZo, pZs));
         result.append(new Vertex(pZs, pGs));
         result.append(new Vertex(pGs, pZu));
         result.append(new Vertex(pZu, pZp));
         result.append(new Vertex(pZp, pGo));
         result.append(new Vertex(pGo, pZo));

         // The ridge joining both gable peaks.
         result.append(new Vertex(pGs, pGo));
         return result;
      }
   }
}
