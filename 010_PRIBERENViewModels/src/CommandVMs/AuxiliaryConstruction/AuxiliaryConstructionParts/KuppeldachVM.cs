/*
 * Holds the editable parameters of an auxiliary construction part built on a regular polygon and
 * turns them into a wireframe preview. Setting EavesHeight, NrOfSides or Width raises a change
 * notification that passes through the NotifyPropertyChanged override, which calls
 * InvalidateMaxHeight so the height from CalculateMaxHeight is worked out again. GetGeometry reads
 * the same parameters. It returns edges for vertical walls up to EavesHeight, then Division rings
 * that shrink toward a top point along a quarter-circle profile. CmdGetDistance lets Width or
 * EavesHeight be picked interactively instead of typed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;

using PRIBEREN.ViewModels.Core;

using DalreLor;

namespace PRIBEREN.ViewModels.CommandVMs.AuxiliaryConstruction.AuxiliaryConstructionParts
{
   public class KuppeldachVM : AuxiliaryConstrPartVM
   {
      public KuppeldachVM(AuxiliaryConstrVM owner) : base(Text.DB[@"PLT_Kuppeldach_001", "Kuppeldach"], owner)
      { }


      /// <summary>
      /// PropertyInfos of properties that create a bindable control are stored here. This is used in PartDlgVM 
      /// to create the generic part of the dialog when modifying an existing auxiliary construction part.
      /// </summary>
      private static readonly IReadOnlyList<PropertyInfo> _GenProperties = new List<PropertyInfo>
      {
         typeof(KuppeldachVM).GetProperty("EavesHeight"),
         typeof(KuppeldachVM).GetProperty("Width"),
         typeof(KuppeldachVM).GetProperty("Division"),
         typeof(KuppeldachVM).GetProperty("NrOfSides")
      };

      /// <summary>
      /// PropertyInfos of properties that create a bindable control which modifies the shape of the auxiliary construction part 
      /// and thus has to be respected when calculating the geometry of the preview are stored here. This is used in PartDlgVM 
      /// to handle these properties in a uniform way in all auxiliary construction part types. 
      /// </summary>
      public override IReadOnlyList<PropertyInfo> GenProperties => _GenProperties;


      public enum ActiveParamType { None, Width }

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
      /// Width is the distance across the polygon's flats. CalculateMaxHeight turns it into the
      /// corner radius Width / 2 / cos(π / NrOfSides).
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
            if (_Width != value)
            {
               _Width = value;
               NotifyPropertyChanged("Width");
            }
         }
      }

      /// <summary>
      /// Number of rings between the eaves and the top, with each ring advancing the profile angle
      /// by 90° / Division. With zero or a negative value GetGeometry yields only the wall edges,
      /// because the ring loop runs while i &lt;= Division.
      /// </summary>
      private int _Division = 2;
      public int Division
      {
         get
         {
            return _Division;
         }
         set
         {
            if(_Division != value)
            {
               _Division = value;
               NotifyPropertyChanged("Division");
            }
         }
      }

      /// <summary>
      /// Corner count of the base polygon. Zero makes 2π / NrOfSides infinite in both
      /// CalculateMaxHeight and GetGeometry.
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
               // The command parameter names the target property. A string other than "Width" or
               // "EavesHeight", or null, does nothing, while a non-string parameter fails the
               // cast. A negative GetDistance result is discarded and the property keeps its
               // value.
               _CmdGetDistance = new RelayCommand(o =>
               {
                  if ((string)o == "Width")
                  {
                     double dist = GetDistance(Text.DB["PLT_AuxiliaryConstruction_SpecifyLength", "Länge angeben"]);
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

      /// <summary>
      /// Validate the interdependencies of the parameters.
      /// </summary>
      public override void NotifyPropertyChanged(string PropName)
      {
         // The base notification runs first. After that, only the names CalculateMaxHeight depends
         // on trigger InvalidateMaxHeight. Division is absent because the top height does not
         // depend on it.
         base.NotifyPropertyChanged(PropName);
         switch (PropName)
         {
            case "EavesHeight":
            case "NrOfSides":
            case "Width":
               InvalidateMaxHeight();
               break;
         }
      }

      protected override double CalculateMaxHeight()
      {
         // The height above the eaves equals the corner radius of a polygon with Width across its
         // flats. Example: Width 3000 and NrOfSides 6 give innerAngle π/3, cos(π/6) ≈ 0.866 and h
         // ≈ 3000 / 0.866 / 2 ≈ 1732, so the result is EavesHeight + 1732.
         var innerAngle = Math.PI * 2 / (double)NrOfSides;
         var h = Width / Math.Cos(innerAngle * 0.5) / 2.0;
         return EavesHeight + h;
      }

      /// <summary>
      /// Adds to VertexArray based on the given points
      /// </summary>
      private void AddToVertexArray(VertexArray result, List<Point3d> bottomLayer, List<Point3d> topLayer)
      {
         // For each bottom point, adds the edge to the next bottom point, wrapping from the last
         // back to index 0 so the ring closes, plus the edge up to the top point with the same
         // index. topLayer must hold at least as many points as bottomLayer. Only the bottom
         // ring's own edges are added, so a top ring's edges come from the next call.
         for (int pn = 0; pn < bottomLayer.Count; pn++)
         {
            var p1 = bottomLayer[pn];
            var p2 = bottomLayer[(pn + 1) % bottomLayer.Count];
            var p2up = topLayer[pn];
            result.append(new Vertex(p1, p2));
            result.append(new Vertex(p1, p2up));
         }
      }

      public override VertexArray GetGeometry()
      {
         var numSides = NrOfSides;
         var numSteps = Division;
         var orientation = new Point3d(0, 0, 0);
         var orientationstart = new Point3d(1, 0, 0);

         var innerAngle = Math.PI * 2 / (double)NrOfSides;
         var h = Width / Math.Cos(innerAngle * 0.5) / 2.0;
         // Main.polar places every ring's corners around pXo, and orientationAngle is the
         // direction of the first corner; each later corner is innerAngle further on.
         var pXo = Main.polar(orientation, innerAngle, h);
         var orientationAngle = Main.angle(pXo, orientation);
         pXo.move(new Vector3d(0, 0, EavesHeight + h));
         // From here on h is the distance from the origin to pXo, used as the radius of the base
         // ring and as the radius of the quarter-circle profile.
         h = orientation.distanceTo(pXo);


         // Angular step of the profile. With Division 2 it is π/4, so the rings sit at 45° and
         // 90°.
         var step = Math.PI * 0.5 / (double)numSteps;
         VertexArray result = new VertexArray();

         List<Point3d> bottomLayer = new List<Point3d>();

         for (int sn = 0; sn < numSides; sn++)
         {
            bottomLayer.Add(Main.polar(pXo, orientationAngle, h));
            orientationAngle += innerAngle;
         }
         List<Point3d> topLayer = new List<Point3d>();
         // The wall tops are the base corners raised by EavesHeight. The first AddToVertexArray
         // call draws the base ring and the vertical walls, and the wall tops then become the next
         // bottom ring.
         bottomLayer.ForEach(p => { topLayer.Add(p.move(new Vector3d(0, 0, EavesHeight))); });
         AddToVertexArray(result, bottomLayer, topLayer);
         bottomLayer.Clear();
         bottomLayer.AddRange(topLayer);
         int i = 1;
         double ax = step;
         while (i <= numSteps)
         {
            // Ring i lies on a quarter circle of radius h, at height EavesHeight + h·sin(ax) with
            // radius h·cos(ax). Example with Division 2: at ax = π/4 the ring has radius ≈ 0.707h
            // at EavesHeight + 0.707h. At ax = π/2 the radius is ≈ 0 and the height is EavesHeight
            // + h, so the last ring collapses to a top point.
            var h1 = EavesHeight + h * Math.Sin(ax);
            var h2 = h * Math.Cos(ax);
            topLayer.Clear();
            // orientationAngle is reset for every ring, so each ring's corners keep the same
            // directions as the corners below and the connecting edges stay aligned.
            orientationAngle = Main.angle(pXo, orientation);
            bottomLayer.ForEach(p => { topLayer.Add(Main.polar(pXo, orientationAngle, h2).move(new Vector3d(0, 0, h1))); orientationAngle += innerAngle; });
            AddToVertexArray(result, bottomLayer, topLayer);
            ax += step;
            i += 1;
            // bottomLayer takes the ring just built so the next pass connects to it. topLayer is
            // only cleared at the start of the next pass, which leaves bottomLayer's entries in
            // place.
            bottomLayer.Clear();
            bottomLayer.AddRange(topLayer);
         }
         return result;
      }




   }
}
