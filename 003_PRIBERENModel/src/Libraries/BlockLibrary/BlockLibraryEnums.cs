/*
 * Enums for a data source choice and a three-state user answer.
 */
namespace PRIBEREN.Model.Libraries.BlockLibrary
{
    public enum Source
    {
        BlkData = 0,   
        Cfg = 1    
    }

    public enum UserInput
    {
        Nothing = 0,
        Yes = 1,
        No = 2,
    }
}
