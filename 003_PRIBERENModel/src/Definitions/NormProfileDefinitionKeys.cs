/*
 * Describes norm profile families and the definitions built from them. A definition takes a family
 * plus nominal size, variant and radius, and derives its key from the family's stack. MergeWith
 * combines two definitions and marks each differing field with the Different value. Valid reports
 * whether a merge result still has a family and no such marker. Both classes compare by field
 * values through Equals and the overloaded operators.
 */
namespace PRIBEREN.Model.Definitions {
  using PRIBEREN.Model.Data.Units;
  using System;

  public class NormProfileDefinitionFamily {
    internal NormProfileDefinitionFamily( string stack, string prefix, string mark, string normText, Properties.Material defaultMaterial, bool isInch, bool isObsolete ) {
      Prefix = prefix;
      Mark = mark;
      NormText = normText;
      Stack = stack;
      DefaultMaterial = defaultMaterial;
      IsInch = isInch;
      IsObsolete = isObsolete;
    }
    public string Prefix { get; private set; }
    public string Mark { get; private set; }
    public string NormText { get; private set; }
    public string Stack { get; private set; }
    public Properties.Material DefaultMaterial { get; private set; }
    public bool IsInch { get; private set; }
    public bool IsObsolete { get; private set; }

    /// <summary>
    /// Mark is not part of equality, so families that differ only in Mark compare equal.
    /// </summary>
    public override bool Equals( object other ) {
      if ( other == null )
        return false;
      // Here other is typed as object, so this is a reference comparison.
      if ( other == this )
        return true;
      NormProfileDefinitionFamily nf = other as NormProfileDefinitionFamily;
      // The cast to object avoids the overloaded operator, which would call back into Equals.
      return (object)nf != null
        && Prefix == nf.Prefix
        && NormText == nf.NormText
        && Stack == nf.Stack
        && DefaultMaterial == nf.DefaultMaterial
        && IsInch == nf.IsInch
        && IsObsolete == nf.IsObsolete;
    }
    public override int GetHashCode() {
      return base.GetHashCode();
    }
    public static bool operator ==( NormProfileDefinitionFamily first, NormProfileDefinitionFamily second ) {
      return (object)first == null ? (object)second == null : first.Equals( second );
    }
    public static bool operator !=( NormProfileDefinitionFamily first, NormProfileDefinitionFamily second ) {
      return (object)first == null ? (object)second != null : !first.Equals( second );
    }

  }
  public class NormProfileDefinition {
    public NormProfileDefinition( NormProfileDefinitionFamily family, string nominalSize, string variant, Millimeter radius ) {
      Family = family;
      NominalSize = nominalSize;
      Variant = variant;
      Radius = radius;
      // Without a family, Key stays null.
      if ( Family != null )
        Key = new NormProfileDefinitionKey(
          Family.Stack,
          NominalSize,
          variant,
          radius );
    }
    public NormProfileDefinitionFamily Family { get; }
    public string NominalSize { get; }
    public NormProfileDefinitionKey Key { get; }
    public string Variant { get; }
    public Millimeter Radius { get; }

    public NormProfileDefinition MergeWith( NormProfileDefinition other ) {
      // The family is kept when both stacks match, including when both are null, and this
      // instance's family wins if the two differ in other fields. Example: stack "S" with size
      // "10" merged with stack "S" with size "12" keeps the family but gets Texts.Different as its
      // size, so Valid is false.
      var family = Family?.Stack == other?.Family?.Stack ? Family : null;
      var nombinalSize = NominalSize == other?.NominalSize ? NominalSize : Texts.Different;
      var variant = Variant == other?.Variant ? Variant : Texts.Different;
      var radius = Radius == other?.Radius ? Radius : Millimeter.Different;
      // If the families' stacks differ, size and variant become null and no key is built. The
      // radius is still merged independently.
      return new NormProfileDefinition( family, family == null ? null : nombinalSize, family == null ? null : variant, radius );
    }
    public bool Valid {
      get {
        // Any Different marker left by MergeWith, or a missing family, makes the definition
        // invalid.
        return Family != null
          && NominalSize != Texts.Different
          && Variant != Texts.Different
          && Radius != Millimeter.Different;
      }
    }

    public override bool Equals( object other ) {
      if ( other == null )
        return false;
      if ( other == this )
        return true;
      var nf = other as NormProfileDefinition;
      return (object)nf != null
        && Family == nf.Family
        && NominalSize == nf.NominalSize
        && Variant == nf.Variant
        && Radius == nf.Radius;
    }
    public override int GetHashCode() {
      return base.GetHashCode();
    }
    public static bool operator ==( NormProfileDefinition first, NormProfileDefinition second ) {
      return (object)first == null ? (object)second == null : first.Equals( second );
    }
    public static bool operator !=( NormProfileDefinition first, NormProfileDefinition second ) {
      return (object)first == null ? (object)second != null : !first.Equals( second );
    }

  }
}
