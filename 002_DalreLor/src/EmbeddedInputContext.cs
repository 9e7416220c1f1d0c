/*
 * Holds a pointer to a native embedded input context and uses the standard dispose pattern: the
 * public Dispose calls Dispose(true) and then suppresses finalization.
 */
namespace DalreLor
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>Wraps a native <see cref="T:priberen.data.EmbeddedInputContext" />.</summary>
    /// <remarks>
    /// Derives from <see cref="T:DalreLor.InputContext" />.
    /// </remarks>
    public sealed partial class EmbeddedInputContext : InputContext, IDisposable
    {
        private unsafe priberen.data.EmbeddedInputContext* m_pNativeInputContext;
        private bool m_disposed;

        /// <summary>Frees unmanaged resources.</summary>
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // A true argument, as passed by the public Dispose, selects helpFunction0; false
            // selects helpFunction1.
            if (A_0)
                helpFunction0();
            else
                helpFunction1();
        }
        /// <summary>Dispose this object</summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Called after cleanup so the garbage collector does not finalize this object
            // afterwards.
            System.GC.SuppressFinalize(this);
        }
    }
}
