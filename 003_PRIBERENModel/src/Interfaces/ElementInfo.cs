/*
 * Holds an elevation name and position, and the elevation amount is always 1.
 */
namespace PRIBEREN.Model.Interfaces
{
    public class ElementInfo
    {
        public string ElevName { get; set; }
        public string Position { get; set; }
        public int ElevAmount { get; } = 1;
    }
}
