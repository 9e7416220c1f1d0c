namespace DalreLor
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Represents the result of a distance input that has been converted to .NET representation.
    /// </summary>
    public sealed class OffsetInputResult : InputResult, IDisposable
    {
        /// <summary>
        /// Owned native result; null once released, so every reader below must run only before
        /// disposal.
        /// </summary>
        private unsafe NativeOffsetResult* m_pNativeResult;

        /// <summary>
        /// Deletes the underlying native result object.
        /// </summary>
        private unsafe void helpFunction0()
        {
            // Copy the field first so the null test and the destroy call act on one pointer value.
            NativeOffsetResult* nativeCPtr = (NativeOffsetResult*) this.m_pNativeResult;
            if (nativeCPtr != (NativeOffsetResult*) 0)
            {
                // The second argument 1u is passed as shown; the native routine frees the object.
                Module1.DestroyOffsetResult(nativeCPtr, 1u);
                // Cleared after destroying so a repeated Dispose finds null and does nothing.
                this.m_pNativeResult = null;
            }
        }

        private void helpFunction1() => this.helpFunction0();

        /// <summary>
        /// Checks whether the result type of the underlying native object is a value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override unsafe bool IsValue()
        {
            // The first int of the native object is read as the result kind; 1 means a value. This
            // dereferences without a null check, so it must not run after Dispose.
            return *(int*)this.m_pNativeResult == 1;
        }

        /// <summary>
        /// Checks whether the result type of the underlying native object is a keyword.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override unsafe bool IsKeyword()
        {
            return *(int*)this.m_pNativeResult == 2;
        }

        /// <summary>
        /// Checks whether the result type of the underlying native object is a cancellation.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override unsafe bool IsCanceled()
        {
            return *(int*)this.m_pNativeResult == 3;
        }

        /// <summary>
        /// Checks whether the result type of the underlying native object is empty.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override unsafe bool IsEmpty()
        {
            // Kind 0 means nothing was entered; the four checks are mutually exclusive on one
            // field.
            return *(int*)this.m_pNativeResult == 0;
        }

        /// <summary>Destroys this <see cref="T:DalreLor.OffsetInputResult" />.</summary>
        /// <param name="A_0">
        /// If <see langword="true" />, the function is called from
        /// <see cref="M:DalreLor.OffsetInputResult.Dispose" />.
        /// </param>
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The flag is ignored: both disposal paths release the native object the same way.
            this.helpFunction0();
        }

        /// <summary>Destroys this <see cref="T:DalreLor.OffsetInputResult" />.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Native memory is already released here, so finalization has nothing left to do.
            GC.SuppressFinalize((object)this);
        }
    }
}
