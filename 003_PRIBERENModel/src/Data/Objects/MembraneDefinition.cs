/*
 * Describes a membrane by thickness, fillet radius, division, material and item number. Created
 * without arguments it starts at 1, 10 and 10 mm; the five-argument constructor replaces those
 * defaults with whatever is passed, null included. Copy rebuilds an instance through that
 * constructor from the current values.
 */
using PRIBEREN.Model.Data.Units;

using PRIBEREN.Model.Definitions.Properties;


namespace PRIBEREN.Model.Data.Objects
{
    public class MembraneDefinition : DefinitionObject
    {
        public MembraneDefinition()
        { }

        public MembraneDefinition(Millimeter thickness, Millimeter filletRadius, Millimeter division,
            string material, ProfileItemNumber itemNumber)
        {
            Thickness = thickness;
            FilletRadius = filletRadius;
            Division = division;
            Material = material;
            ItemNumber = itemNumber;
        }

        public Millimeter Thickness { get; set; } = Millimeter.Create(1);

        public Millimeter FilletRadius { get; set; } = Millimeter.Create(10);

        public Millimeter Division { get; set; } = Millimeter.Create(10);

        public ProfileItemNumber ItemNumber { get; set; }

        public string Material { get; set; }

        #region DefinitionObject Members

        public override DefinitionObject Copy()
        {
            return new MembraneDefinition(Thickness, FilletRadius, Division, Material, ItemNumber);
        }
        #endregion
    }
}
