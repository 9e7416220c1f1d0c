namespace Model.Impl.Inventor.PlatformObjects
{
    using PRIBEREN.Model.PlatformObjects;
    using global::Inventor;

    /// <summary>
    /// Implement IPlatformEntity
    /// 
    /// Wrapper class for native objects.
    /// </summary>
    internal class InvEntity : IPlatformEntity
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="workPlane">Native Instance of Inventor</param>
        internal InvEntity(WorkPlane workPlane)
        {
            // Wraps a work plane only; NativeObject cannot be changed after construction.
            this.NativeObject = workPlane;
        }

        /// <summary>
        /// Get native object
        /// </summary>
        public object NativeObject{get;}
    }
}
