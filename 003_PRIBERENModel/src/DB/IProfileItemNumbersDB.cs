using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.DB
{
    public interface IProfileItemNumbersDB : IProfileItemNumbersDBReader, IItemNumbersDB<IBarPartDefinition>
    {
        bool Remove(ProfileItemNumber itemNumber);
    }
}
