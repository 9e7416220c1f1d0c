/*
 * Wraps a native CBravatecVertexArray. In-place edits (norm, revert, append, remove, close,
 * offset) return this, while the copying forms (reverse, getTransformedCopy) first build a new
 * VertexArray through the copy constructor. Each constructor passes (1, 56) to Module1.deo and
 * hands a non-null result to Module1.dls. If dls throws, the block is passed to Module1.delete
 * with 56 before the exception is rethrown. The length comes from Module1.ddh on the pointer cast
 * to CBravatecArray*, and ToString and Equal walk indices 0 to len-1 through getVertex.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public partial class VertexArray : System.IDisposable
    {
        /// <summary>
        /// Owned native vertex array; it is cast to CBravatecArray* for length queries.
        /// </summary>
        public unsafe CBravatecVertexArray* m_pVl;

        public unsafe override string ToString()
        {
            int num;
            // Builds "([len=N]" followed by one line per vertex, indented two spaces, and then a
            // closing line; an empty array gives "([len=0]\n)".
            string text = "([len=" + Module1.ddh((CBravatecArray*)this.m_pVl).ToString() + "]";
            // This guard keeps the do-while from running once on an empty array, which would
            // request vertex 0.
            if (0 < Module1.ddh((CBravatecArray*)this.m_pVl))
            {
                num = 0;
                do
                {
                    text += "\n  " + this.getVertex(num).ToString();
                    num++;
                }
                while (num < Module1.ddh((CBravatecArray*)this.m_pVl));
            }
            return text + "\n)";
        }

        public unsafe VertexArray(CBravatecVertexArray* other)
        {
            this.m_pVl = (CBravatecVertexArray*)0;
            // Unlike DataItem's pointer constructor, the given pointer is not stored; dls receives
            // it along with a new block, and dls's result becomes m_pVl.
            CBravatecVertexArray* memory = (CBravatecVertexArray*)Module1.deo(1uL, 56uL);
            CBravatecVertexArray* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecVertexArray*)0;
                }
                else
                {
                    created = Module1.dls(memory, other);
                }
            }
            catch
            {
                Module1.delete(memory, 56uL);
                throw;
            }
            this.m_pVl = created;
        }

        public unsafe VertexArray(VertexArray other)
        {
            this.m_pVl = (CBravatecVertexArray*)0;
            CBravatecVertexArray* memory = (CBravatecVertexArray*)Module1.deo(1uL, 56uL);
            CBravatecVertexArray* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecVertexArray*)0;
                }
                else
                {
                    // A null other throws NullReferenceException here, and the catch returns the
                    // block through Module1.delete before rethrowing.
                    CBravatecVertexArray* source = other.m_pVl;
                    created = Module1.dls(memory, source);
                }
            }
            catch
            {
                Module1.delete(memory, 56uL);
                throw;
            }
            this.m_pVl = created;
        }

        public unsafe VertexArray()
        {
            this.m_pVl = (CBravatecVertexArray*)0;
            CBravatecVertexArray* memory = (CBravatecVertexArray*)Module1.deo(1uL, 56uL);
            CBravatecVertexArray* created;
            try
            {
                if (memory == null)
                {
                    created = (CBravatecVertexArray*)0;
                }
                else
                {
                    created = Module1.dls(memory);
                }
            }
            catch
            {
                Module1.delete(memory, 56uL);
                throw;
            }
            this.m_pVl = created;
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        public unsafe VertexArray norm(bool keepStartp)
        {
            // keepStartp is passed to Module1.ekh unchanged.
            Module1.ekh(this.m_pVl, keepStartp);
            return this;
        }

        public unsafe VertexArray norm()
        {
            // Same as norm(false).
            Module1.ekh(this.m_pVl, false);
            return this;
        }

        public unsafe VertexArray revert()
        {
            Module1.dij(this.m_pVl);
            return this;
        }

        public unsafe VertexArray reverse()
        {
            // Only the copy is reversed, so this array keeps its order, unlike revert.
            VertexArray vertexArray = new VertexArray(this);
            Module1.dij(vertexArray.m_pVl);
            return vertexArray;
        }

        public VertexArray getTransformedCopy(Matrix3d mtx)
        {
            VertexArray vertexArray = new VertexArray(this);
            return vertexArray.transformBy(mtx);
        }

        public unsafe VertexArray append(VertexArray vl)
        {
            Module1.ekf(this.m_pVl, vl.m_pVl);
            return this;
        }

        public unsafe VertexArray remove(int n)
        {
            // n is cast to uint, so a negative index such as -1 arrives as 4294967295; doKorr
            // defaults to false.
            Module1.eke(this.m_pVl, (uint)n, false);
            return this;
        }

        public unsafe VertexArray remove(int n, bool doKorr)
        {
            Module1.eke(this.m_pVl, (uint)n, doKorr);
            return this;
        }

        public unsafe int len()
        {
            return Module1.ddh((CBravatecArray*)this.m_pVl);
        }

        public unsafe double geomLength()
        {
            return Module1.ekd(this.m_pVl);
        }

        public unsafe bool isClosed()
        {
            return Module1.dil(this.m_pVl);
        }

        public unsafe Vector3d normal()
        {
            return new Vector3d(Module1.ekb(this.m_pVl));
        }

        public unsafe bool isContinuous()
        {
            return Module1.eka(this.m_pVl);
        }

        public unsafe VertexArray close()
        {
            // close() passes false, while offset(double) below passes true for doClose.
            Module1.ejv(this.m_pVl, false);
            return this;
        }

        public unsafe VertexArray close(bool closeEnd)
        {
            Module1.ejv(this.m_pVl, closeEnd);
            return this;
        }

        public unsafe VertexArray offset(double off)
        {
            Module1.eju(this.m_pVl, off, true);
            return this;
        }

        public unsafe VertexArray offset(double off, bool doClose)
        {
            Module1.eju(this.m_pVl, off, doClose);
            return this;
        }

        /// <summary>
        /// Arrays of different lengths are unequal. Otherwise every vertex must match on start x,
        /// y, z, bulg and end x, y, z, with each difference strictly below |tol|. For example, with
        /// tol 0.001, 1.0 against 1.0005 passes (a difference of 0.0005), but 1.0 against 1.001
        /// fails. A tol of 0 makes any non-empty pair unequal, and two empty arrays are always
        /// equal.
        /// </summary>
        public unsafe bool Equal(VertexArray vl, double tol)
        {
            if (Module1.ddh((CBravatecArray*)this.m_pVl) != Module1.ddh((CBravatecArray*)vl.m_pVl))
            {
                return false;
            }
            for (int num = 0; num < Module1.ddh((CBravatecArray*)vl.m_pVl); num++)
            {
                Vertex vertex = new Vertex(this.getVertex(num));
                Vertex vertex2 = new Vertex(vl.getVertex(num));
                // fabs makes a negative tol behave like its positive value.
                double limit = Module1.fabs(tol);
                bool flag = Module1.fabs(vertex.StartPoint.x - vertex2.StartPoint.x) < limit
                    && Module1.fabs(vertex.StartPoint.y - vertex2.StartPoint.y) < limit
                    && Module1.fabs(vertex.StartPoint.z - vertex2.StartPoint.z) < limit;
                bool flag2 = Module1.fabs(vertex.bulg - vertex2.bulg) < limit;
                bool flag3 = Module1.fabs(vertex.EndPoint.x - vertex2.EndPoint.x) < limit
                    && Module1.fabs(vertex.EndPoint.y - vertex2.EndPoint.y) < limit
                    && Module1.fabs(vertex.EndPoint.z - vertex2.EndPoint.z) < limit;
                if (!flag || !flag2 || !flag3)
                {
                    return false;
                }
            }
            return true;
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
