using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.DB
{
    public interface IPieceItemNumbersDB<I> : IPieceItemNumbersDBReader<I>, IItemNumbersDB<I>
    {
        bool Remove(PieceItemNumber itemNumber);
    }
}
