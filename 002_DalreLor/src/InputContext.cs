namespace DalreLor
{
    /// <summary>
    ///     Base class of the managed wrappers around a native
    ///     <see cref="T:priberen.data.InputContext" />.
    /// </summary>
    public abstract class InputContext
    {
        /// <summary>
        ///     Returns a native <see cref="T:priberen.data.InputContext" /> object that is wrapped by
        ///     a managed class.
        /// </summary>
        /// <returns>
        ///     This function returns a pointer to a <see cref="T:priberen.data.InputContext" /> object
        ///     that is encapsulated by a managed class.
        /// </returns>
        internal abstract unsafe priberen.data.InputContext* nativeContext();
    }
}
