namespace DalreLor
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Wraps a native <see cref="T:priberen.data.IsolatedInputContext" />.
    /// </summary>
    /// <remarks>
    /// Derives from <see cref="T:DalreLor.InputContext" />.
    /// </remarks>
    public sealed partial class IsolatedInputContext : InputContext, IDisposable
    {
        private unsafe priberen.data.IsolatedInputContext* m_pNativeInputContext;
        private bool m_disposed;

        /// <summary>Destroy an <see cref="T:DalreLor.IsolatedInputContext" />.</summary>
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Explicit disposal uses helpFunction0, the other path uses helpFunction1; keep this
            // split when changing either helper.
            if (A_0)
                this.helpFunction0();
            else
                this.helpFunction1();
        }

        /// <summary>Destroy an <see cref="T:DalreLor.IsolatedInputContext" />.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressed after release so the finalizer does not free the native context again.
            GC.SuppressFinalize((object)this);
        }
    }
}
