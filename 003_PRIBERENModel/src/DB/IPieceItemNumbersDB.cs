namespace PRIBEREN.Model.DB
{
    public interface IPieceItemNumbersDB<I> : IPieceItemNumbersDBReader<I>, IItemNumbersDB<I>
    {
    }
}
