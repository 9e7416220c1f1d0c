/*
 * Describes a nominal profile size by its label and a radius range. HasRadius is true when
 * RadiusMin and RadiusMax differ, and Undefined uses Texts.Different as its label with both radii
 * null.
 */
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.NormParts
{
    public class NormProfileDimension
    {
        public NormProfileDimension(string nomDimension, Millimeter radiusMin, Millimeter radiusMax)
        {
            this.Label = nomDimension;
            this.RadiusMin = radiusMin;
            this.RadiusMax = radiusMax;
        }

        public static NormProfileDimension Undefined { get; } = new NormProfileDimension(Texts.Different, null, null);

        public string Label { get; }

        public Millimeter RadiusMin { get; }
        public Millimeter RadiusMax { get; }

        public bool HasRadius { get { return RadiusMin != RadiusMax; } }
    }
}
