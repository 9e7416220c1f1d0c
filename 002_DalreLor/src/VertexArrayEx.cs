/*
 * Wraps a native CBravatecVertexArrayEx. It is built like VertexArray, but passes (1, 88) to
 * Module1.deo and uses Module1.ekk in place of dls. Its length comes from the same Module1.ddh
 * call after a cast to CBravatecArray*. getVl exposes the contents as a VertexArray by casting the
 * pointer to CBravatecVertexArray*. Both Dispose paths end in ReleaseNative.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public partial class VertexArrayEx : System.IDisposable
    {
        public unsafe CBravatecVertexArrayEx* m_pVl;

        public unsafe VertexArrayEx(CBravatecVertexArrayEx* other)
        {
            this.m_pVl = (CBravatecVertexArrayEx*)0;
            CBravatecVertexArrayEx* memory = (CBravatecVertexArrayEx*)Module1.deo(1uL, 88uL);
            CBravatecVertexArrayEx* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecVertexArrayEx*)0;
                }
                else
                {
                    // ekk receives the new block and the given pointer; the given pointer itself
                    // is not stored.
                    created = Module1.ekk(memory, other);
                }
            }
            catch
            {
                Module1.delete(memory, 88uL);
                throw;
            }
            this.m_pVl = created;
        }

        public unsafe VertexArrayEx(VertexArrayEx other)
        {
            this.m_pVl = (CBravatecVertexArrayEx*)0;
            CBravatecVertexArrayEx* memory = (CBravatecVertexArrayEx*)Module1.deo(1uL, 88uL);
            CBravatecVertexArrayEx* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecVertexArrayEx*)0;
                }
                else
                {
                    // A null other throws here, and the catch hands the block to Module1.delete
                    // with 88 before rethrowing.
                    CBravatecVertexArrayEx* source = other.m_pVl;
                    created = Module1.ekk(memory, source);
                }
            }
            catch
            {
                Module1.delete(memory, 88uL);
                throw;
            }
            this.m_pVl = created;
        }

        public unsafe VertexArrayEx()
        {
            this.m_pVl = (CBravatecVertexArrayEx*)0;
            CBravatecVertexArrayEx* memory = (CBravatecVertexArrayEx*)Module1.deo(1uL, 88uL);
            CBravatecVertexArrayEx* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecVertexArrayEx*)0;
                }
                else
                {
                    created = Module1.ekk(memory);
                }
            }
            catch
            {
                Module1.delete(memory, 88uL);
                throw;
            }
            this.m_pVl = created;
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        public unsafe int len()
        {
            return Module1.ddh((CBravatecArray*)this.m_pVl);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public unsafe CBravatecVertexArrayEx* op_Implicit()
        {
            // Returns the pointer this instance holds, so native callers work on the same object.
            return this.m_pVl;
        }

        public unsafe VertexArray getVl()
        {
            // The result is a separate VertexArray built through its pointer constructor, which
            // gets its own block through deo and dls. The caller disposes it independently of this
            // object.
            return new VertexArray((CBravatecVertexArray*)this.m_pVl);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) calls ReleaseNative directly, while Dispose(true) reaches it through
            // DisposeManaged.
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
