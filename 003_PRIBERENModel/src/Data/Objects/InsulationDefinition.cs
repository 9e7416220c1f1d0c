/*
 * Describes insulation by its type, a thickness plus separate start and end thicknesses, material,
 * item number, corner joint type and a turn flag. No defaults or checks apply; the properties hold
 * whatever is set.
 */
using PRIBEREN.Model.Data.Units;

using PRIBEREN.Model.Definitions.Properties;


namespace PRIBEREN.Model.Data.Objects
{
    public class InsulationDefinition : DefinitionObject
    {
        #region public members

        /// <summary>
        /// This is the only constructor, so every instance needs all eight values up front.
        /// </summary>
        public InsulationDefinition(InsulType insulType, Millimeter thickness, Millimeter startThickness,
        Millimeter endThickness, string material, ProfileItemNumber itemNumber,
        CornerJointType cornerJointType, bool isTurn)
        {
            InsulType = insulType;
            Thickness = thickness;
            StartThickness = startThickness;
            EndThickness = endThickness;
            ItemNumber = itemNumber;
            Material = material;
            CornerJointType = cornerJointType;
            IsTurn = isTurn;
        }

        public InsulType InsulType { get; set; }

        public Millimeter Thickness { get; set; }

        public Millimeter StartThickness { get; set; }

        public Millimeter EndThickness { get; set; }

        public ProfileItemNumber ItemNumber { get; set; }

        public string Material { get; set; }

        public CornerJointType CornerJointType { get; set; }

        public bool IsTurn { get; set; }
        #endregion

        #region DefinitionObject Members

        public override DefinitionObject Copy()
        {
            // Arguments follow the constructor's order, with material before item number; the copy
            // refers to the same Millimeter and ProfileItemNumber instances.
            return new InsulationDefinition(InsulType,Thickness,StartThickness,EndThickness,Material,ItemNumber,CornerJointType,IsTurn);
        }
        #endregion
    }
}
