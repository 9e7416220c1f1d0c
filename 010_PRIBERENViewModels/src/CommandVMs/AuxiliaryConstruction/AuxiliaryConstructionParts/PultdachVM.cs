/*
 * Holds the parameters of a rectangular part with a single sloped top and turns them into a
 * wireframe preview. EavesHeight, Width and Gradient feed CalculateMaxHeight, and the
 * NotifyPropertyChanged override calls InvalidateMaxHeight whenever one of them changes. The
 * constructor makes MaxHeight editable, so a MaxHeight change flows the other way and rewrites
 * Gradient from it, which keeps slope and top height consistent whichever one is edited.
 * GetGeometry draws a Length by Width box whose top rises from EavesHeight along y = 0 to
 * MaxHeight along y = Width. CmdGetDistance and CmdGetAngle fill the parameters from interactive
 * picks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using PRIBEREN.ViewModels.Core;
using DalreLor;

namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
   public class PultdachVM : AuxiliaryConstrPartVM
   {
      public PultdachVM(AuxiliaryConstrVM owner) : base(Text.DB["PLT_Pultdach_001", "Pultdach"], owner)
      {
         // Allows MaxHeight to be edited directly. The "MaxHeight" case of NotifyPropertyChanged
         // then derives Gradient from it.
         IsMaxHeightEditable = true;
      }

      /// <summary>
      /// PropertyInfos of properties that create a bindable control are stored here. This is used in PartDlgVM 
      /// to create the generic part of the dialog when modifying an existing auxiliary construction part.
      /// </summary>
      private static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>
      {
         typeof(PultdachVM).GetProperty("EavesHeight"),
         typeof(PultdachVM).GetProperty("Length"),
         typeof(PultdachVM).GetProperty("Width"),
         typeof(PultdachVM).GetProperty("Gradient")
      };

      /// <summary>
      /// PropertyInfos of properties that create a bindable control which modifies the shape of the auxiliary construction part 
      /// and thus has to be respected when calculating the geometry of the preview are stored here. This is used in PartDlgVM 
      /// to handle these properties in a uniform way in all auxiliary construction part types. 
      /// </summary>
      public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;

      public enum ActiveParamType { None, Length, Width, Gradient }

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
      /// Extent along the x axis. Only GetGeometry reads it, which is why Length is not among the
      /// names that call InvalidateMaxHeight.
      /// </summary>
      private double _Length = 4000;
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
      /// Horizontal run of the slope along the y axis, from the low eave to the high side. It is
      /// the divisor when Gradient is derived from MaxHeight, so a Width of 0 makes that quotient
      /// infinite or NaN.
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
      /// Initialised from 10 degrees and read as radians, since CalculateMaxHeight passes
      /// Gradient.Value to Math.Tan.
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

      private bool _IsDistanceParamActive = false;

      public bool IsDistanceParamActive
      {
         get
         {
            return _IsDistanceParamActive;
         }

         set
         {
            if (_IsDistanceParamActive != value)
            {
               _IsDistanceParamActive = value;
            }
         }
      }


      /// <summary>
      /// Update MaxHeight or Gradient
      /// </summary>
      public override void NotifyPropertyChanged(string PropName)
      {
         // Gradient and MaxHeight are kept as inverses. Example: Width 3000 and Gradient 10° give
         // MaxHeight = EavesHeight + 3000·tan 10° ≈ EavesHeight + 529. Setting MaxHeight to
         // EavesHeight + 529 gives atan(529 / 3000) ≈ 10° again. If the Gradient setter accepts
         // the derived value, it re-enters this method with "Gradient" and calls
         // InvalidateMaxHeight.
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
                  Gradient = new Radians(Math.Atan((MaxHeight - EavesHeight) / Width));
                  break;
               }
            default:
               break;
         }
      }

      /// <summary>
      /// Rise over the full Width at slope Gradient, added on top of EavesHeight.
      /// </summary>
      protected override double CalculateMaxHeight()
      {
         var alpha = Gradient.Value;     // Neigung
         var width = Width;
         var baseHeight = EavesHeight; // Grundhöhe
         var h = width * Math.Tan(alpha);
         return baseHeight + h;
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


      public override VertexArray GetGeometry()
      {

         // Corner points: pXo at the origin, pXu at (Length, 0, 0), pYo at (0, Width, 0) and pYu
         // at (Length, Width, 0). pZo and pZs are the low top corners at EavesHeight above y = 0,
         // and pGhX and pGhY are the high corners at MaxHeight above y = Width.
         var pXo = new Point3d(0, 0, 0);
         var pXu = pXo.move(new Vector3d(Length, 0, 0));
         var pYo = pXo.move(new Vector3d(0, Width, 0));
         var pYu = pXo.move(new Vector3d(Length, Width, 0));

         var pZo = pXo.move(new Vector3d(0, 0, EavesHeight));
         var pZs = pXu.move(new Vector3d(0, 0, EavesHeight));
         var pGhX = pYu.move(new Vector3d(0, 0, MaxHeight));
         var pGhY = pYo.move(new Vector3d(0, 0, MaxHeight));

         VertexArray result = new VertexArray();
         // With EavesHeight 0 the low top corners coincide with the base corners. The low base
         // edge would then duplicate the top edge pZo–pZs and the two verticals would have zero
         // length, so they are skipped.
         if (EavesHeight > 0) //kein Quader
         {
            result.append(new Vertex(pXo, pXu));
            result.append(new Vertex(pXo, pZo));
            result.append(new Vertex(pXu, pZs));
         }
         // These three base edges never coincide with a top edge, even when EavesHeight is 0, so
         // they are always drawn.
         result.append(new Vertex(pXu, pYu));
         result.append(new Vertex(pYu, pYo));
         result.append(new Vertex(pYo, pXo));

         // Outline of the sloped top: the low eave, the rise at x = Length, the high edge, and the
         // fall back at x = 0.
         result.append(new Vertex(pZo, pZs));
         result.append(new Vertex(pZs, pGhX));
         result.append(new Vertex(pGhX, pGhY));
         result.append(new Vertex(pGhY, pZo));


         // Vertical edges of the high side, from the base up to MaxHeight.
         result.append(new Vertex(pYu, pGhX));
         result.append(new Vertex(pYo, pGhY));
         return result;
      }
   }
}
