/*
 * Extension helpers for bar definitions: one shifts a main part's orientation line according to
 * its panel side, one picks the larger sealing gap of a sector's two sealings, and one collects
 * every part definition a bar uses, without duplicates. The methods share no state.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.Helpers
{
    using Data.Units;

    public static class BarDefinitionHelper
    {
        /// <summary>
        /// Translates the orientation line of the part by the specified distance.
        /// </summary>
        /// <param name="correction">The distance in mm.</param>
        public static void UpdateOrientationLine(this IBarPartDefinitionVariableReference mainPart, Millimeter correction)
        {
            // A null reference or a part definition that is not a main part both end in the
            // exception below.
            if (mainPart?.PartDefinition is IMainPartDefinition mD)
            {
                var axis = mD.OrientationLine;
                // The shift is always along the local Y axis, in centimetres: a 5 mm correction
                // becomes 0.5, so an Outside part moves +0.5 and any other panel side moves -0.5.
                var transformationVector = new Vector2D(0, correction.ToCentimeter().Value);
                axis.Transform(Matrix2D.CreateTranslation(mainPart.PanelSide == PanelSide.Outside ? transformationVector : transformationVector.Negated()));
            }
            else
            {
                throw new System.Exception("Wrong input");
            }
        }

        public static Millimeter MaxSealingGap(this IBarDefinitionSector sector)
        {
            var sealingLeft = sector.LeftSealing?.PartDefinition as ISealingPartDefinition;
            var sealingRight = sector.RightSealing?.PartDefinition as ISealingPartDefinition;
            if (sealingLeft == null)
            {
                // Returns null when neither sealing exists.
                return sealingRight?.SealingGap;
            }
            if (sealingRight == null)
            {
                return sealingLeft.SealingGap;
            }
            // When both gaps are equal, the right sealing's gap is returned.
            return sealingLeft.SealingGap > sealingRight.SealingGap ? sealingLeft.SealingGap : sealingRight.SealingGap;
        }

        public static ICollection<IBarPartDefinition> GetUsedPartDefinitions(IBarDefinition bar)
        {
            // A hash set drops definitions that several part references share, and a null bar
            // gives an empty set.
            var hashSet = new HashSet<IBarPartDefinition>();
            if (bar != null)
            {
                foreach (var barPart in bar.PartReferences)
                {
                    var usedDefinitions = barPart.GetUsedDefinitions();
                    foreach (var definition in usedDefinitions)
                    {
                        hashSet.Add(definition);
                    }
                }
            }
            return hashSet;
        }
    }
}
