namespace PRIBEREN.Model
{
    /// <summary>
    /// Defines a compound part
    /// </summary>
    public interface IGroupDefinition: IInstanceDefinition
    {             
        /// <summary>
        /// Returns indicator value if the MPD part is compound
        /// </summary>
        bool IsCompound { get; }
    }
}
