/*
 * Owns one native BRAVATEC.CLayerProp pointer, created in the constructor. The constructor passes
 * 168 to Module1.dfn and hands a non-null result to Module1.dbe. If dbe throws, the block goes
 * back through Module1.dfm before the exception is rethrown. reset forwards the pointer to
 * Module1.ddd, and both Dispose paths end in ReleaseNative.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public partial class LayerProp : System.IDisposable
    {
        private unsafe BRAVATEC.CLayerProp* m_pLprop;

        public unsafe LayerProp()
        {
            this.m_pLprop = (BRAVATEC.CLayerProp*)0;
            BRAVATEC.CLayerProp* memory = (BRAVATEC.CLayerProp*)Module1.dfn(168uL);
            BRAVATEC.CLayerProp* created;
            try
            {
                if (memory == null)
                {
                    created = (BRAVATEC.CLayerProp*)0;
                }
                else
                {
                    created = Module1.dbe(memory);
                }
            }
            catch
            {
                Module1.dfm(memory);
                throw;
            }
            // Assigned only after dbe returns, so the field stays null if construction throws.
            this.m_pLprop = created;
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        public unsafe void reset()
        {
            // Acts on the existing native object; the pointer itself is not replaced.
            Module1.ddd(this.m_pLprop);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                this.ReleaseNative();
                return;
            }
            this.DisposeManaged();
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
