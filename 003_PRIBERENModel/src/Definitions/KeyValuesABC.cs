/*
 * Base for keys whose identity is a string produced by a subclass. That string is generated on
 * first access and cached, and Equals, GetHashCode, == and != all compare it.
 */
namespace PRIBEREN.Model.Definitions {
  using PRIBEREN.Model;
  using System;

  [System.Runtime.Serialization.DataContract( Namespace = "" )]
  public abstract class DefinitionKey {
    public abstract ProfileDefinitionKey Copy();

    /// <summary>
    /// Not a DataMember, so after deserialization it is null and is regenerated from the serialized
    /// fields.
    /// </summary>
    private string _Value;
    public string Value {
      get {
        // Caching relies on the fields behind GenerateValue not changing after the first read.
        if ( _Value == null )
          _Value = GenerateValue();
        return _Value;
      }
    }
    public override bool Equals( object other ) {
      if ( other == null )
        return false;
      if ( object.ReferenceEquals( this, other ) )
        return true;
      DefinitionKey otherKey = other as DefinitionKey;
      // Keys of different subclasses count as equal if their generated strings match.
      return (object)otherKey != null && Value == otherKey.Value;
    }
    public override int GetHashCode() {
      return Value.GetHashCode();
    }
    public static bool operator ==( DefinitionKey first, DefinitionKey second ) {
      // Casting to object checks for null by reference without recursing into this operator.
      return (object)first == null ? (object)second == null : first.Equals( second );
    }
    public static bool operator !=( DefinitionKey first, DefinitionKey second ) {
      return (object)first == null ? (object)second != null : !first.Equals( second );
    }

    protected abstract string GenerateValue();

  }
  [System.Runtime.Serialization.DataContract( Namespace = "" )]
  public abstract class ProfileDefinitionKey : DefinitionKey {
  }
}
