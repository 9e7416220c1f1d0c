/*
 * Wraps a native CBravatecDataKey pointer, which DataItem.HasItem reads through data(); keys are
 * compared through Module1.efo.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public partial class DataKey : System.IDisposable
    {
        private unsafe CBravatecDataKey* m_pKey;

        public unsafe DataKey(CBravatecDataKey* pKey)
        {
            this.m_pKey = (CBravatecDataKey*)0;
            // Stores the pointer as given; no native block is requested.
            this.m_pKey = pKey;
        }

        public unsafe long internalPtr()
        {
            return (long)this.m_pKey;
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        public override unsafe bool Equals(object obj)
        {
            // Null or a different runtime type gives false before efo compares the two native
            // keys.
            return obj != null && !(base.GetType() != obj.GetType()) && Module1.efo(this.m_pKey, ((DataKey)obj).m_pKey);
        }

        public unsafe CBravatecDataKey* data()
        {
            // Returns the held pointer itself, not a copy.
            return this.m_pKey;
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
