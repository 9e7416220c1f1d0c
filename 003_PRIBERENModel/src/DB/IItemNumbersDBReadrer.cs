using System;

namespace PRIBEREN.Model.DB
{
    public interface IItemNumbersDBReadrer<I>
    {
        bool IsItemNumberValid(I part);
        String GetItemNumberValue(I part);
    }
}
