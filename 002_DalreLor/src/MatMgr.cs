/*
 * Owns one native BRAVATEC.CMatMgr pointer, built in the constructor. The constructor passes 16 to
 * Module1.dfn and hands a non-null result to Module1.dcg; if dcg throws, Module1.dfm gets the
 * block back. The one-argument matTxt forwards to the two-argument form, and both Dispose paths
 * end in ReleaseNative.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public partial class MatMgr : System.IDisposable
    {
        private unsafe BRAVATEC.CMatMgr* m_pMgr;

        public unsafe MatMgr()
        {
            this.m_pMgr = (BRAVATEC.CMatMgr*)0;
            BRAVATEC.CMatMgr* memory = (BRAVATEC.CMatMgr*)Module1.dfn(16uL);
            BRAVATEC.CMatMgr* created;
            try
            {
                if (memory == null)
                {
                    created = (BRAVATEC.CMatMgr*)0;
                }
                else
                {
                    created = Module1.dcg(memory);
                }
            }
            catch
            {
                Module1.dfm(memory);
                throw;
            }
            this.m_pMgr = created;
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        public DataItem matTxt(string[] res)
        {
            // The (string) cast on null pins the call to the overload whose second parameter is a
            // string.
            return this.matTxt(res, (string)null);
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
