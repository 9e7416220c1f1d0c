namespace PRIBEREN.ViewModels.Persistence
{
    /// <summary>
    /// This Interface provides the prerequisites needed to act as a persistent property.
    /// On top of that it allows to compare the values afterwards, which allows more confidence where a difference is expected.
    /// Make sure to implement a proper GetHashCode() whenever you override IsEquivalentTo()
    /// </summary>
    internal interface IPersistentEquivalence
    {
        /// <summary>
        /// Provides a customized equivalence method to allow the test on this object to be different to a reference based Equals.
        /// </summary>
        /// <param name="other">Should contain another object of a similar type.</param>
        /// <returns>True if both objects are equivalent.</returns>
        bool IsEquivalentTo(object other);
    }
}
