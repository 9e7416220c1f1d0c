/*
 * Lets a bar part occurrence swap its main injector or extender definition for alternative
 * injector definitions, depending on panel thickness. Each PanelDependantDefinitionData pairs one
 * alternative with a list of half-open thickness ranges [Item1, Item2), and the occurrence keeps a
 * list of these in priority order. GetPartForPanelThickness resolves a thickness to a definition.
 * SetMinPanelThickness and SetMaxPanelThickness clip the ranges in place to panel limits. Only IDs
 * and ranges are serialized, so RestoreParts relinks the definitions by stored ID after
 * deserialization.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions
{
    [DataContract(Namespace = "")]
    public class PanelDependantDefinitionData
    {
        #region Fields

        private IInjectorPartDefinition _PartDefinition;

        /// <summary>
        /// Serialized in place of the definition itself; RestoreParts on the occurrence uses it to
        /// set PartDefinition again.
        /// </summary>
        [DataMember]
        private PartDefinitionID _PartDefinitionId;

        [DataMember]
        private readonly List<Tuple<Millimeter, Millimeter>> _ThicknessRanges = new List<Tuple<Millimeter, Millimeter>>();

        #endregion Fields 

        #region Construction

        /// <summary>
        /// partDefinition must not be null, because its Id is read here. The ranges are copied into
        /// this object's own list, so later changes to the caller's list do not affect it.
        /// </summary>
        public PanelDependantDefinitionData( IInjectorPartDefinition partDefinition, List<Tuple<Millimeter, Millimeter>> ranges = null )
        {
            _PartDefinition = partDefinition;
            _PartDefinitionId = partDefinition.Id;
            if ( ranges != null )
            {
                foreach ( var range in ranges )
                {
                    _ThicknessRanges.Add( Tuple.Create( range.Item1, range.Item2 ) );
                }
            }
        }

        internal PanelDependantDefinitionData( PanelDependantDefinitionData other, bool deepCopy )
        {
            // A deep copy duplicates the definition but keeps the original stored ID.
            _PartDefinition = deepCopy ? other._PartDefinition.Copy( true, null ) as IInjectorPartDefinition : other._PartDefinition;
            _PartDefinitionId = other._PartDefinitionId;
            if ( other.ThicknessRanges != null )
            {
                foreach ( var range in other.ThicknessRanges )
                {
                    _ThicknessRanges.Add( Tuple.Create( range.Item1, range.Item2 ) );
                }
            }
        }

        #endregion Construction
        #region Properties

        /// <summary>
        /// Returns the live list, not a copy; SetMinPanelThickness and SetMaxPanelThickness edit it
        /// through this property.
        /// </summary>
        public List<Tuple<Millimeter, Millimeter>> ThicknessRanges => _ThicknessRanges;

        public IInjectorPartDefinition PartDefinition
        {
            get { return _PartDefinition; }
            internal set { _PartDefinition = value; }
        }
        #endregion Properties

        internal PartDefinitionID PartDefinitionId => _PartDefinitionId;

        /// <summary>
        /// Two entries are equal when their definition IDs match (or both definitions are null) and
        /// their ranges match pairwise in the same order. The same ranges listed in another order
        /// compare as different.
        /// </summary>
        public bool IsEqualTo( PanelDependantDefinitionData other )
        {
            if( other == null )
                return false;

            if( PartDefinition?.Id != other.PartDefinition?.Id )
                return false;

            if( _ThicknessRanges?.Count != other._ThicknessRanges?.Count )
                return false;

            if( _ThicknessRanges?.Count > 0 )
            {
                for( int i = 0; i < _ThicknessRanges.Count; i++ )
                {
                    if( _ThicknessRanges[i].Item1 != other._ThicknessRanges[i].Item1 || _ThicknessRanges[i].Item2 != other._ThicknessRanges[i].Item2 )
                        return false;
                }
            }

            return true;
        }
    }


    [DataContract(Namespace = "")]
    public class BarPartDefinitionPanelDependantOccurence : BarPartDefinitionOccurence, IBarPartDefinitionVariableReference
    {
        [DataMember]
        private readonly List<PanelDependantDefinitionData> _SecondaryDefinitions;

        public BarPartDefinitionPanelDependantOccurence( IInjectorPartDefinition partDefinition, List<PanelDependantDefinitionData> secondaryDefinitions, PanelSide panelSide, GlassAlignment glassAlignment, Matrix2D userDefinedPosition )
            : base( partDefinition, panelSide, glassAlignment, userDefinedPosition )
        {
            _SecondaryDefinitions = secondaryDefinitions;
        }

        public BarPartDefinitionPanelDependantOccurence( IExtenderPartDefinition partDefinition, List<PanelDependantDefinitionData> secondaryDefinitions, PanelSide panelSide, Matrix2D userDefinedPosition )
            : base( partDefinition, panelSide, userDefinedPosition )
        {
            _SecondaryDefinitions = secondaryDefinitions;
        }

        /// <summary>
        /// Only an occurrence whose main part is an injector definition can be copied; one built on
        /// an extender definition throws. Each range list is rebuilt, and a deep copy also copies
        /// every definition.
        /// </summary>
        public IBarPartDefinitionVariableReference Copy( bool deep )
        {
            if( PartDefinition is IInjectorPartDefinition definition )
            {
                var secondaryDefinitions = _SecondaryDefinitions == null ? null
                    : new List<PanelDependantDefinitionData>();

                if ( _SecondaryDefinitions != null )
                {
                    foreach ( var secondaryDefinition in _SecondaryDefinitions )
                    {
                        secondaryDefinitions.Add( new PanelDependantDefinitionData( secondaryDefinition, deep ) );
                    }
                }

                // The copy keeps this occurrence's Id and IsDummy. A non-null position copy makes
                // the base setter mark it as a manual connection.
                return new BarPartDefinitionPanelDependantOccurence( deep ? definition.Copy( true, null ) as IInjectorPartDefinition : definition, secondaryDefinitions, PanelSide, Alignment, Position?.Copy() ) { _Id = Id, IsDummy = IsDummy };
            }

            throw new Exception("Can't create copy");
        }

        #region Properties
        public List<PanelDependantDefinitionData> SecondaryDefinitions => _SecondaryDefinitions;
        #endregion Properties


        /// <summary>
        /// Clips every range so that none starts below the new minimum. Example: with ranges [4,8)
        /// and [8,12) and a minimum of 9, [4,8) is dropped and [8,12) becomes [9,12).
        /// </summary>
        internal void SetMinPanelThickness( Millimeter panelThicknessMin )
        {
            if( _SecondaryDefinitions != null )
            {
                // Both loops enumerate ToList snapshots, because the underlying lists are changed
                // inside them.
                foreach( var secondaryDefinition in _SecondaryDefinitions.ToList() )
                {
                    Tuple<Millimeter, Millimeter> newFirstTuple = null;

                    foreach( var tuple in secondaryDefinition.ThicknessRanges.ToList() )
                    {
                        if( panelThicknessMin >= tuple.Item2 )
                        {
                            secondaryDefinition.ThicknessRanges.Remove( tuple );
                        }
                        else if( panelThicknessMin > tuple.Item1 )
                        {
                            newFirstTuple = Tuple.Create( panelThicknessMin, tuple.Item2 );
                            secondaryDefinition.ThicknessRanges.Remove( tuple );
                        }
                    }

                    // An entry left with no ranges is removed entirely, so it can no longer be
                    // selected by thickness.
                    if( newFirstTuple == null )
                    {
                        if( secondaryDefinition.ThicknessRanges.Count == 0 )
                        {
                            _SecondaryDefinitions.Remove( secondaryDefinition );
                        }
                    }
                    else
                    {
                        // The clipped range goes to the front of the list.
                        secondaryDefinition.ThicknessRanges.Insert( 0, newFirstTuple );
                    }

                }
            }
        }

        /// <summary>
        /// Mirrors SetMinPanelThickness for the upper bound. Example: with ranges [4,8) and [8,12)
        /// and a maximum of 10, [4,8) stays and [8,12) becomes [8,10), which is appended to the
        /// end.
        /// </summary>
        internal void SetMaxPanelThickness( Millimeter panelThicknessMax )
        {
            if( _SecondaryDefinitions != null )
            {
                foreach( var secondaryDefinition in _SecondaryDefinitions.ToList() )
                {
                    Tuple<Millimeter, Millimeter> newLastTuple = null;

                    foreach( var tuple in secondaryDefinition.ThicknessRanges.ToList() )
                    {
                        if( panelThicknessMax < tuple.Item1 )
                        {
                            secondaryDefinition.ThicknessRanges.Remove( tuple );
                        }
                        else if( panelThicknessMax < tuple.Item2 )
                        {
                            newLastTuple = Tuple.Create( tuple.Item1, panelThicknessMax );
                            secondaryDefinition.ThicknessRanges.Remove( tuple );
                        }
                    }

                    if( newLastTuple == null )
                    {
                        if( secondaryDefinition.ThicknessRanges.Count == 0 )
                        {
                            _SecondaryDefinitions.Remove( secondaryDefinition );
                        }
                    }
                    else
                    {
                        secondaryDefinition.ThicknessRanges.Add( newLastTuple );
                    }
                }
            }
        }

        /// <summary>
        /// The search makes two passes. In the first, the earliest range in list order that
        /// contains the thickness wins, with the lower bound inclusive and the upper exclusive;
        /// with A at [4,8) and B at [8,12), thickness 8 gives B. If no range contains the
        /// thickness, the second pass picks the definition whose range has the largest upper bound
        /// not above the thickness, so thickness 14 gives B through its bound 12. Thickness 3
        /// matches neither pass and yields null.
        /// </summary>
        public static IBarPartDefinition GetPartForPanelThickness( List<PanelDependantDefinitionData> secondaryDefinitions, Millimeter thickness )
        {
            if ( secondaryDefinitions == null )
            {
                return null;
            }

            foreach ( var secondaryPartDefinition in secondaryDefinitions )
            {
                foreach ( var thicknessRange in secondaryPartDefinition.ThicknessRanges )
                {
                    if ( thicknessRange.Item1 <= thickness && thickness < thicknessRange.Item2 )
                    {
                        return secondaryPartDefinition.PartDefinition;
                    }
                }
            }


            IBarPartDefinition suitablePart = null;
            Millimeter biggestThicknessYetMatched = Millimeter.Null;

            foreach ( var secondaryPartDefinition in secondaryDefinitions )
            {
                foreach ( var thicknessRange in secondaryPartDefinition.ThicknessRanges )
                {
                    // The <= comparison lets a later range with an equal upper bound replace an
                    // earlier one.
                    if ( biggestThicknessYetMatched <= thicknessRange.Item2 && thicknessRange.Item2 <= thickness )
                    {
                        biggestThicknessYetMatched = thicknessRange.Item2;
                        suitablePart = secondaryPartDefinition.PartDefinition;
                    }
                }
            }

            return suitablePart;
        }

        /// <summary>
        /// A null result from the static search falls back to the occurrence's own main definition.
        /// </summary>
        public IBarPartDefinition GetPartForPanelThickness( Millimeter thickness )
        {
            var siblingPart = GetPartForPanelThickness( _SecondaryDefinitions, thickness );
            return siblingPart ?? PartDefinition;
        }

        internal override void RestoreParts( IDictionary<PartDefinitionID, IBarPartDefinition> parts )
        {
            base.RestoreParts( parts );

            if ( _SecondaryDefinitions != null )
            {
                foreach ( var secondaryDefinition in _SecondaryDefinitions )
                {
                    // The main part is looked up with TryGetValue, but a missing ID here throws
                    // KeyNotFoundException. A found definition that is not an injector becomes
                    // null.
                    secondaryDefinition.PartDefinition = parts[ secondaryDefinition.PartDefinitionId ] as IInjectorPartDefinition;
                }
            }
        }

        public ICollection<IBarPartDefinition> GetUsedDefinitions()
        {
            // Duplicates are judged by PartDefinitionComparer, so the main definition and an
            // alternative that it treats as equal are counted once.
            var allPartDefs = new HashSet<IBarPartDefinition>( new PartDefinitionComparer(true));
            allPartDefs.Add( PartDefinition);

            if( _SecondaryDefinitions != null )
            {
                foreach( var variant in _SecondaryDefinitions )
                {
                    allPartDefs.Add( variant.PartDefinition );
                }
            }

            return allPartDefs;
        }
    }

}
