/*
 * Describes a seal by width, angle, material and item number, with a 20 mm default width and no
 * initializer for the angle. Copy passes the current values through the four-argument constructor,
 * which first chains to the empty one, so the width default is set and then overwritten.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Data.Objects
{
    public class SealDefinition : DefinitionObject
    {
        public SealDefinition()
        { }

        public SealDefinition(Millimeter width, Radian angle, string material, ProfileItemNumber itemNumber)
            : this()
        {
            this.Width = width;
            this.Angle = angle;
            this.Material = material;
            this.ItemNumber = itemNumber;
        }
        public Millimeter Width { get; set; } = Millimeter.Create(20);
        public Radian Angle { get; set; }
        public ProfileItemNumber ItemNumber { get; set; }
        public string Material { get; set; }

        #region DefinitionObject Members

        public override DefinitionObject Copy()
        {
            return new SealDefinition(this.Width, this.Angle, this.Material, this.ItemNumber);
        }
        #endregion
    }
}
