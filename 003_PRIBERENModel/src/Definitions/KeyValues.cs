/*
 * Provides the two concrete profile keys. A norm key builds its identity string from stack,
 * nominal size, variant and radius joined with backslashes. A parametric key uses its parameter
 * string unchanged. Equality and hashing come from DefinitionKey, which compares these generated
 * strings.
 */
namespace PRIBEREN.Model.Definitions {
  using PRIBEREN.Model;
  using PRIBEREN.Model.Data.Units;
  using System;
  using System.Runtime.Serialization;

  [DataContract( Namespace = "" )]
  public class NormProfileDefinitionKey : ProfileDefinitionKey {
    /// <summary>
    /// DataMember on private fields lets the DataContract serializer write them directly, even
    /// without setters.
    /// </summary>
    [DataMember]
    private string _Stack;
    [DataMember]
    private string _NominalSize;
    [DataMember]
    private Millimeter _Radius;
    [DataMember]
    private string _Variant;

    internal NormProfileDefinitionKey( string stack, string nominalSize, string variant, Millimeter radius ) {
      _Stack = stack;
      _NominalSize = nominalSize;
      _Variant = variant;
      _Radius = radius;
    }

    public string Stack {
      get {
        return _Stack;
      }
    }
    public string NominalSize {
      get {
        return _NominalSize;
      }
    }
    public string Variant {
      get {
        return _Variant;
      }
    }
    public Millimeter Radius {
      get {
        return _Radius;
      }
    }
    /// <summary>
    /// For stack "A", size "10", variant "B" and a null radius, the result is A\10\B\ because the
    /// null-conditional yields null and concatenation treats it as empty.
    /// </summary>
    protected override string GenerateValue() {
      return _Stack + "\\" + _NominalSize + "\\" + _Variant + "\\" + _Radius?.ValueS;
    }

    public override ProfileDefinitionKey Copy() {
      return new NormProfileDefinitionKey( _Stack, _NominalSize, _Variant, _Radius );
    }
  }
  [DataContract( Namespace = "" )]
  public class ParametricProfileDefinitionKey : ProfileDefinitionKey {
    /// <summary>
    /// Null or empty input yields null instead of a key with an empty value.
    /// </summary>
    public static ParametricProfileDefinitionKey Create( string value ) {
      return string.IsNullOrEmpty( value ) ? null : new ParametricProfileDefinitionKey( value );
    }

    [DataMember]
    private string _Parameters;

    internal ParametricProfileDefinitionKey( string parameters ) {
      _Parameters = parameters;
    }
    protected override string GenerateValue() {
      return _Parameters;
    }
    public override ProfileDefinitionKey Copy() {
      return new ParametricProfileDefinitionKey( _Parameters );
    }
    /// <summary>
    /// Keys are compatible when both are parametric, have the same number of backslash-separated
    /// parameters (at least two), and match in the first two. Example: X\5\1 and X\5\9 are
    /// compatible, while X\5 and X\5\9 are not because the counts differ.
    /// </summary>
    public bool IsCompatibleTo( ProfileDefinitionKey other ) {
      ParametricProfileDefinitionKey otherp = other as ParametricProfileDefinitionKey;
      // The cast to object avoids the overloaded == operator, which would call Equals instead of
      // checking for null.
      if ( (object)otherp == null )
        return false;
      string[] thisParams = _Parameters.Split( '\\' );
      string[] otherParams = otherp._Parameters.Split( '\\' );
      if ( thisParams.Length < 2 || thisParams.Length != otherParams.Length )
        return false;
      return thisParams[0] == otherParams[0] &&
        thisParams[1] == otherParams[1];
    }
  }
}
