using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.DB
{
    public interface IProfileItemNumbersDB : IProfileItemNumbersDBReader, IItemNumbersDB<IBarPartDefinition>
    {
    }
}
