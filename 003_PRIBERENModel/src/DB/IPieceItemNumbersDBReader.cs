using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.DB
{
    public interface IPieceItemNumbersDBReader<I> : IItemNumbersDBReadrer<I>
    {
        bool Has(PieceItemNumber itemNumber);
    }
}
