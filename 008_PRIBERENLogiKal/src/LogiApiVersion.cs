namespace PRIBEREN.LogiKal
{
    /// <summary>
    /// Represents the LogiKAL v3 API version.
    /// </summary>
    public enum LogiApiVersion
    {
        /// <summary>
        /// The LogiKAL v3 API version for both client and server side
        /// </summary>
        V3,
        /// <summary>
        /// Only the client side of the LogiKAL v3 API
        /// </summary>
        V3Simulation,
        /// <summary>
        /// Only the client side of the LogiKAL v3 API (in another assembly)
        /// </summary>
        V3Simulation2,
        /// <summary>
        /// Undefined state
        /// </summary>
        Undefined
    }
}
