/*
 * Groups the parts of one bar sector: a main part, left and right sealings, and further parts that
 * internal code fills through _OtherParts while callers only read them. Mirroring questions are
 * passed to the parent BarDefinition's IsMirror.
 */
namespace PRIBEREN.Model.Definitions {
  using System.Collections.Generic;
  using System.Collections.ObjectModel;

  internal class BarDefinitionSector : IBarDefinitionSector {
    private BarDefinition _Parent;
    private readonly IReadOnlyCollection<IBarPartDefinitionVariableReference> _OtherPartsRO;
    internal readonly List<IBarPartDefinitionVariableReference> _OtherParts = new List<IBarPartDefinitionVariableReference>();
    internal BarDefinitionSector( BarDefinition parent ) {
      _Parent = parent;
      // The ReadOnlyCollection is a live view over _OtherParts, so parts added or cleared
      // internally show up in OtherParts without copying.
      _OtherPartsRO = new ReadOnlyCollection<IBarPartDefinitionVariableReference>( _OtherParts );
    }

    public IBarPartDefinitionVariableReference MainPart { get; set; }
    public BarPartDefinitionPanelDependantOccurence LeftSealing { get; set; }
    public BarPartDefinitionPanelDependantOccurence RightSealing { get; set; }
    public IReadOnlyCollection<IBarPartDefinitionVariableReference> OtherParts {
      get { return _OtherPartsRO; }
    }
    public void Clear() {
      MainPart = null;
      LeftSealing = null;
      RightSealing = null;
      _OtherParts.Clear();
    }
    public bool IsSealingMirrored {
      get {
        return _Parent.IsMirror( LeftSealing, RightSealing );
      }
    }
    public IBarPartDefinitionVariableReference FindMirroredPartner( IBarPartDefinitionVariableReference part ) {
      // A null part throws here; parts aligned neither LEFT nor RIGHT get null because they cannot
      // have a mirror.
      if ( part.Alignment != Enums.GlassAlignment.LEFT && part.Alignment != Enums.GlassAlignment.RIGHT )
        return null;
      // Only OtherParts is searched, not MainPart or the sealings, and the first partner the
      // parent reports as a mirror wins.
      foreach ( var partner in _OtherParts )
        if ( _Parent.IsMirror( part, partner ) )
          return partner;
      return null;
    }
  }
}
