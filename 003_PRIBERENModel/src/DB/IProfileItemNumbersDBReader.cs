using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.DB
{
    public interface IProfileItemNumbersDBReader : IItemNumbersDBReadrer<IBarPartDefinition>
    {
        bool Has(ProfileItemNumber itemNumber);
    }
}
