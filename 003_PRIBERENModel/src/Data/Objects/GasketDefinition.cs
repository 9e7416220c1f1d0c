/*
 * Describes a gasket by width, height, material and item number. The parameterless constructor
 * keeps the 20 by 5 mm defaults, and the full constructor overwrites all four values, nulls
 * included. Copy feeds the current values into the full constructor, so the new object refers to
 * the same Millimeter and ProfileItemNumber instances.
 */
using PRIBEREN.Model.Data.Units;

using PRIBEREN.Model.Definitions.Properties;


namespace PRIBEREN.Model.Data.Objects
{
    public class GasketDefinition : DefinitionObject
    {
        public GasketDefinition()
        { }

        public GasketDefinition(Millimeter width, Millimeter height, string material, ProfileItemNumber itemNumber)
        {
            Width = width;
            Height = height;
            Material = material;
            ItemNumber = itemNumber;
        }

        public Millimeter Width { get; set; } = Millimeter.Create(20);

        public Millimeter Height { get; set; } = Millimeter.Create(5);

        public ProfileItemNumber ItemNumber { get; set; }

        public string Material { get; set; }

        #region DefinitionObject Members

        public override DefinitionObject Copy()
        {
            return new GasketDefinition(Width, Height, Material, ItemNumber);
        }
        #endregion
    }
}
