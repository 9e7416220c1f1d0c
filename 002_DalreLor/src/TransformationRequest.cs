/*
 * Wraps a pointer to a native transformation request with a guarded dispose path. Dispose() calls
 * Dispose(true), which goes through helpFunction0, while Dispose(false) calls helpFunction1
 * directly and skips the m_disposed check.
 */
namespace DalreLor
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Wraps a native <see cref="T:priberen.data.TransformationRequest" /> object.
    /// </summary>
    /// <seealso cref="T:priberen.data.TransformationRequest" />
    public sealed partial class TransformationRequest : IDisposable
    {
        private unsafe priberen.data.TransformationRequest* m_pNativeImpl;
        private bool m_disposed;

        private void helpFunction0()
        {
            // A repeated Dispose returns here, so helpFunction1 runs at most once through the
            // guarded path.
            if (this.m_disposed)
                return;
            this.helpFunction1();
            // Set only after helpFunction1 returns; if it throws, the flag stays false and a later
            // Dispose tries again.
            this.m_disposed = true;
        }

        /// <summary>
        /// Destroys a <see cref="T:DalreLor.TransformationRequest" /> object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
                this.helpFunction0();
            else
                this.helpFunction1();
        }

        /// <summary>
        /// Destroys a <see cref="T:DalreLor.TransformationRequest" /> object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize((object)this);
        }
    }
}
