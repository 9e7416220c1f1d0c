namespace PRIBEREN.Model.DB
{
    public interface IItemNumbersDB<I> : IItemNumbersDBReadrer<I>
    {
        bool Add(I part);
        bool Remove(I part);
    }
}
