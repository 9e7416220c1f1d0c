/*
 * Builds ERPlus item records (plates, pieces and profiles) and bar-cut machinings from typed unit
 * values. Each public Create method turns its numbers into strings, using
 * ERPlus2Impl.DoubleToOutputString for measures and ToString for integer amounts. It then passes
 * them to a private string overload that only copies them into a new object initializer. The Add
 * methods append that result to the caller's list. The source part is stored on each item as
 * given.
 */
using System.Collections.Generic;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ERPSystems.Implementations.ERPlusData;

namespace PRIBEREN.ERPSystems.Implementations
{
   public class ERPItemFactory
   {
      /// <summary>
      /// Appends instead of returning, so the caller's list must be non-null and is changed in
      /// place.
      /// </summary>
      public static void AddERPlusPlate(List<Item> items, int amount, Millimeter widthInMM, Millimeter heightInMM, Millimeter depthInMM, Kilogramm weight, Meter2 area, string position, string item, string label, string drawing, string material, IPart source)
      {
         items.Add(CreateERPlusPlate(amount, widthInMM, heightInMM, depthInMM, weight, area, position, item, label, drawing, material, source));
      }
      public static Plate CreateERPlusPlate(int amount, Millimeter widthInMM, Millimeter heightInMM, Millimeter depthInMM, Kilogramm weight, Meter2 area, string position, string item, string label, string drawing, string material, IPart source)
      {
         // The plate amount is an int, so it uses ToString, while every measure goes through the
         // shared double formatter.
         string amountStr = amount.ToString();
         string widthStr = ERPlus2Impl.DoubleToOutputString(widthInMM.Value);
         string heightStr = ERPlus2Impl.DoubleToOutputString(heightInMM.Value);
         string depthStr = ERPlus2Impl.DoubleToOutputString(depthInMM.Value);
         string weightStr = ERPlus2Impl.DoubleToOutputString(weight.Value);
         string areaStr = ERPlus2Impl.DoubleToOutputString(area.Value);
         return CreateERPlusPlate(amountStr, widthStr, heightStr, depthStr, weightStr, areaStr, position, item, label, drawing, material, source);
      }
      /// <summary>
      /// Private string overload: it only assigns fields, with no validation or conversion.
      /// </summary>
      static Plate CreateERPlusPlate(string amount, string widthInMM, string heightInMM, string depthInMM, string weight, string area, string position, string item, string label, string drawing, string material, IPart source)
      {
         return new Plate() { amount = amount, width = widthInMM, height = heightInMM, depth = depthInMM, weight = weight, area = area, position = position, item = item, label = label, drawing = drawing, material = material, Source = source };
      }

      public static void AddERPlusPiece(List<Item> items, ERPlusData.PIECEUnit unit, double amount, string position, string item, string label, string drawing, Kilogramm weight, string material, IPart source)
      {
         items.Add(AddERPlusPiece(unit, amount, position, item, label, drawing, weight, material, source));
      }
      /// <summary>
      /// Despite its Add name, this overload only builds and returns the Piece, and the list
      /// overload above calls it. Because the amount is a double here, a piece can carry a
      /// fractional quantity in its unit.
      /// </summary>
      public static Piece AddERPlusPiece(ERPlusData.PIECEUnit unit, double amount, string position, string item, string label, string drawing, Kilogramm weight, string material, IPart source)
      {
         string weightString = null;
         string amountString = ERPlus2Impl.DoubleToOutputString(amount);
         // Weight is optional for pieces. When it is null, the Piece gets a null weight string
         // instead of a formatted value.
         if (weight != null)
         {
            weightString = ERPlus2Impl.DoubleToOutputString(weight.Value);
         }
         return CreateERPlusPiece(unit, amountString, position, item, label, drawing, weightString, material, source);
      }
      static Piece CreateERPlusPiece(ERPlusData.PIECEUnit unit, string amount, string position, string item, string label, string drawing, string weight, string material, IPart source)
      {
         return new Piece() { unit = unit, amount = amount, position = position, item = item, label = label, drawing = drawing, weight = weight, material = material, Source = source };
      }
      public static void AddERPlusProfile(List<Item> items, int amount, Millimeter lengthInMM, string position, string item, string label, string drawing, Kilogramm weight, string material, IPart source)
      {
         items.Add(CreateERPlusProfile(amount, lengthInMM, position, item, label, drawing, weight, material, source));
      }
      public static Profile CreateERPlusProfile(int amount, Millimeter lengthInMM, string position, string item, string label, string drawing, Kilogramm weight, string material, IPart source)
      {
         string amountString = amount.ToString();
         string lengthString = ERPlus2Impl.DoubleToOutputString(lengthInMM.Value);
         // Unlike the piece path, the profile weight is read without a null check, so a profile
         // needs a weight object.
         string weightString = ERPlus2Impl.DoubleToOutputString(weight.Value);
         return CreateERPlusProfile(amountString, lengthString,  position, item, label, drawing, weightString, material, source);
      }
      static Profile CreateERPlusProfile(string amount, string lengthInMM, string position, string item, string label, string drawing, string weight, string material, IPart source)
      {
         return new Profile() { amount = amount, length = lengthInMM, position = position, item = item, label = label, drawing = drawing, weight = weight, material = material, Source = source };
      }

      /// <summary>
      /// Adds at most one degree-based Machining for a bar cut, and the list is changed in place.
      /// </summary>
      public static void AddBarCut(List<Machining> machinings, string type, Degree degree)
      {
         string degreeStr = ERPlus2Impl.DoubleToOutputString(degree.Value);
         // The cut is skipped when the type is blank, when the formatted angle is blank, or when
         // the angle is exactly 90. For example, type set with 45 adds one entry whose amount is
         // the formatted 45, while 90 adds nothing. The comparison is exact, so 89.9999 is still
         // added.
         if (string.IsNullOrWhiteSpace(degreeStr) || string.IsNullOrWhiteSpace(type) || ( degree.Value == 90 ))  

            return;

         machinings.Add(new Machining() { type=type, unit=Machining.MACHININGUnit.degree, amount=degreeStr });
      }
   }
}
