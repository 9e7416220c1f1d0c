/*
 * Wraps objects of a native data model in managed classes that keep raw pointers. DtaFilePointer
 * holds a file pointer and sends typed reads, key listing and writes either to itself or to a
 * short-lived pointer that it gets through lobjGet(null, false) and then releases. Solid,
 * DimensionStyle and the three tree classes allocate a native object in their constructors and
 * release it on dispose. AttributeMgr forwards calls on its pointer. The structs at the end
 * reserve fixed-size blocks that stand for native types and hand copying, and in most cases
 * destruction, to native functions.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BRAVATEC;

namespace DalreLor {
    public unsafe partial class DtaFilePointer : IDisposable {
        /// <summary>
        /// Access flags that can be combined bitwise: kRead | kWrite gives 1 | 2 = 3, the value
        /// kReadWrite starts with.
        /// </summary>
        public static int kRead = 1;
        public static int kWrite = 2;
        public static int kReadWrite = kRead | kWrite;

        /// <summary>
        /// Raw pointer to the native file object. Null means nothing is open, and every lobj*
        /// method checks for that first and returns false.
        /// </summary>
        public CDtaFilePointer* m_pFilePtr;

        /// <summary>
        /// Wraps an existing native pointer without copying it. Disposing this wrapper later goes
        /// through zeroIntPtr on that pointer.
        /// </summary>
        public DtaFilePointer(CDtaFilePointer* pFilePtr) {
            this.m_pFilePtr = pFilePtr;
        }

        /// <summary>
        /// Creates an empty wrapper, so ToString and all lobj* calls report the null state until
        /// setData supplies a pointer.
        /// </summary>
        public DtaFilePointer() {
            this.m_pFilePtr = null;
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to Dump are removed from builds where DEBUG is
        /// not defined, and the body is empty in any case.
        /// </summary>
        [Conditional("DEBUG")]
        public void Dump() {
        }

        /// <summary>
        /// Replaces the held pointer directly. The previous pointer is not released here, so the
        /// caller has to close it first if this wrapper owned it.
        /// </summary>
        public void setData(CDtaFilePointer* pFilePtr) {
            this.m_pFilePtr = pFilePtr;
        }

        /// <summary>
        /// Returns the pointer address as a number, which is 0 when no pointer is held, so it can
        /// be compared or logged without unsafe code.
        /// </summary>
        public long internalPtr() {
            return (long) this.m_pFilePtr;
        }

        /// <summary>
        /// The finalizer runs only if Dispose() was never called, because Dispose() suppresses it.
        /// </summary>
        ~DtaFilePointer() {
            this.Dispose(false);
        }

        /// <summary>
        /// Shared release step used by close, Dispose(true) and the temporary pointers inside the
        /// lobj* methods.
        /// </summary>
        private void DisposeInternal() {
            this.zeroIntPtr();
        }

        /// <summary>
        /// Passes null as the fourth argument of the full open overload.
        /// </summary>
        public static DtaFilePointer open(DtaType type, int flag, object def) {
            return DtaFilePointer.open(type, flag, def, null);
        }

        /// <summary>
        /// Passes null for both the default value and the fourth argument.
        /// </summary>
        public static DtaFilePointer open(DtaType type, int flag) {
            return DtaFilePointer.open(type, flag, null, null);
        }

        /// <summary>
        /// Returns either null or a wrapper whose native pointer is set. A wrapper built around a
        /// failed open is dropped rather than returned, so callers only need a null check.
        /// </summary>
        public static DtaFilePointer lobjOpen(DataItem d, object path, int flag) {
            if (d == null) {
                return null;
            } else {
                DtaFilePointer dta = new DtaFilePointer(d, path, flag);
                return dta.m_pFilePtr == null ? null : dta;
            }
        }

        /// <summary>
        /// A null or empty string fails at once and never reaches the constructor.
        /// </summary>
        public static DtaFilePointer lobjOpen(string str, object path, int flag) {
            if (str != null && str.Length > 0) {
                DtaFilePointer dta = new DtaFilePointer(str, path, flag);
                return dta.m_pFilePtr == null ? null : dta;
            } else {
                return null;
            }
        }

        /// <summary>
        /// An Ename that is null or has e0 equal to 0 is rejected before any native work happens.
        /// </summary>
        public static DtaFilePointer lobjOpen(Ename e, object path, int flag) {
            if (e != null && e.e0 != 0L) {
                DtaFilePointer dta = new DtaFilePointer(e, path, flag);
                return dta.m_pFilePtr == null ? null : dta;
            } else {
                return null;
            }
        }

        public static DtaFilePointer lobjOpen(DataItem d, object path) {
            // The literal 3 equals kRead | kWrite (1 | 2). These shorter overloads pass that
            // number directly and do not read the kReadWrite field.
            return d == null ? null : DtaFilePointer.lobjOpen(d, path, 3);
        }

        public static DtaFilePointer lobjOpen(string str, object path) {
            return DtaFilePointer.lobjOpen(str, path, 3);
        }

        public static DtaFilePointer lobjOpen(Ename e, object path) {
            return DtaFilePointer.lobjOpen(e, path, 3);
        }

        public static DtaFilePointer lobjOpen(DataItem d) {
            // Without a path, null is passed for it and the access stays at the combined value 3.
            return d == null ? null : DtaFilePointer.lobjOpen(d, null, 3);
        }

        public static DtaFilePointer lobjOpen(string str) {
            return DtaFilePointer.lobjOpen(str, null, 3);
        }

        public static DtaFilePointer lobjOpen(Ename e) {
            return DtaFilePointer.lobjOpen(e, null, 3);
        }

        /// <summary>
        /// Takes the variable by ref so that, once native state is released, the caller's variable
        /// is set to null and cannot be closed twice. A null argument returns false and changes
        /// nothing.
        /// </summary>
        public static bool close(ref DtaFilePointer dta) {
            DtaFilePointer dtaFilePointer = dta;
            if (dtaFilePointer == null) {
                return false;
            } else {
                dtaFilePointer.DisposeInternal();
                dta = null;
                return true;
            }
        }

        /// <summary>
        /// Succeeds when get returns a non-null item. On failure val keeps whatever value the
        /// caller put in it.
        /// </summary>
        public bool Get(object key, ref DataItem val) {
            DataItem item = this.get(key);
            bool flag = item != null;
            if (flag)
                val = item;
            return flag;
        }

        /// <summary>
        /// Reads into a plain int, then wraps it as int? only on success, so a failed read leaves
        /// val as it was, for example still null.
        /// </summary>
        public bool Get(object key, ref int? val) {
            int result = 0;
            bool flag = this.get(key, ref result);
            if (flag)
                val = new int?(result);
            return flag;
        }

        /// <summary>
        /// Same approach as the int? overload, with a double buffer that starts at 0.0.
        /// </summary>
        public bool Get(object key, ref double? val) {
            double result = 0.0;
            bool flag = this.get(key, ref result);
            if (flag)
                val = new double?(result);
            return flag;
        }

        /// <summary>
        /// Two paths. If the item from Module1.dzm(pointer, 0, false) is non-null and passes
        /// Module1.dqg, the key is read from this pointer. Otherwise a second wrapper from
        /// lobjGet(null, false) is read instead and released right after the read.
        /// </summary>
        public bool lobjGet(object key, ref DataItem val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems)) {
                DataItem item = this.get(key);
                bool flag = item != null;
                if (flag)
                    val = item;
                return flag;
            } else {
                // The temporary wrapper is owned only by this call, so it is released with
                // DisposeInternal before the method returns, whatever the read returned.
                DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
                if (dtaFilePointer == null)
                    return false;
                DataItem item = dtaFilePointer.get(key);
                bool flag = item != null;
                if (flag)
                    val = item;
                dtaFilePointer.DisposeInternal();
                return flag;
            }
        }

        /// <summary>
        /// Same two-path pattern as the DataItem overload. Every typed lobjGet below repeats it and
        /// changes only the get overload it calls.
        /// </summary>
        public bool lobjGet(object key, ref string[] val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            // Releases the temporary pointer after the read. If get throws first, this line is
            // skipped.
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref int[] val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref double[] val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref Ename val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref string val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref bool val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        /// <summary>
        /// The nullable overloads call the capitalised Get wrappers above, so a failed read leaves
        /// val unchanged instead of writing a default.
        /// </summary>
        public bool lobjGet(object key, ref int? val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.Get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.Get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref DateTime val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref lUnit val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref int val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        /// <summary>
        /// Like the int? overload, this goes through Get, so val becomes non-null only when the
        /// read succeeds.
        /// </summary>
        public bool lobjGet(object key, ref double? val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.Get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.Get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public bool lobjGet(object key, ref double val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.get(key, ref val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.get(key, ref val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        /// <summary>
        /// Lists keys under key into keyLst, using the same choice between this pointer and a
        /// temporary one that the reads use.
        /// </summary>
        public bool lobjDir(object key, ref object[] keyLst) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.dir(key, ref keyLst);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.dir(key, ref keyLst);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        /// <summary>
        /// Writes go down the same two paths. On the indirect path the value is written to the
        /// temporary pointer, which is then released.
        /// </summary>
        public bool lobjSet(object key, object val) {
            if (this.m_pFilePtr == null)
                return false;
            CBravatecDataItem* pBravatecDtaItems = Module1.dzm(this.m_pFilePtr, 0L, false);
            if (pBravatecDtaItems != null && Module1.dqg(pBravatecDtaItems))
                return this.set(key, val);
            DtaFilePointer dtaFilePointer = this.lobjGet(null, false);
            if (dtaFilePointer == null)
                return false;
            bool flag = dtaFilePointer.set(key, val);
            dtaFilePointer.DisposeInternal();
            return flag;
        }

        public override string ToString() {
            // With no pointer it returns a fixed German message instead of throwing. Otherwise it
            // returns the text of the item that get(null) yields.
            return this.m_pFilePtr == null ? "m_pFilePtr ist NULL" : this.get(null).ToString();
        }

        /// <summary>
        /// Both branches end in zeroIntPtr: the explicit path reaches it through DisposeInternal,
        /// and the finalizer path calls it directly.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                this.DisposeInternal();
            } else {
                this.zeroIntPtr();
            }
        }

        /// <summary>
        /// Suppresses the finalizer once native state is released, so Dispose(false) does not run
        /// again later.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class AppPtr {
        /// <summary>
        /// Empty constructor.
        /// </summary>
        public AppPtr() {
        }
    }

    //
    // Zusammenfassung:
    //     Beschreibt einen Flächenobjekt-Körper.
    public unsafe partial class Solid : IDisposable {
        //
        // Zusammenfassung:
        //     Direkter Zugriff auf den Pointer im internen BRAVATEC-Datenmodell.
        private CBravatec_Solid* m_pSolid;

        //
        // Zusammenfassung:
        //     Standardkonstruktor.
        public Solid() {
            // Allocates the native block first; the same size, 152, is passed again to delete here
            // and in DisposeInternal, so the three numbers must stay the same.
            CBravatec_Solid* ptr = (CBravatec_Solid*)Module1.deo(1ul, 152ul);
            CBravatec_Solid* ptr2;
            try {
                // The native constructor runs only on a non-null allocation. A null allocation
                // leaves m_pSolid null.
                ptr2 = ptr != null ? Module1.eie(ptr) : null;
            } catch {
                // If the native constructor throws, the raw block is freed and the exception is
                // passed on, so memory never leaks between the allocation and the field
                // assignment.
                Module1.delete(ptr, 152ul);
                throw;
            }

            // The field is assigned only after construction succeeded.
            m_pSolid = ptr2;
        }

        //
        // Zusammenfassung:
        //     Generischen Release-Aufruf auslösen.
        ~Solid() {
            // The finalizer and Dispose(true) do the same thing here, because Dispose(bool)
            // ignores its flag.
            Dispose(disposing: false);
        }

        private void DisposeInternal() {
            var ptr = m_pSolid;
            if (ptr != null) {
                // Runs the native teardown before freeing the memory. The reverse order would tear
                // down an object that is already freed.
                Module1.eif(ptr);
                Module1.delete(ptr, 152ul);
            }

            // Setting the field to null makes a second Dispose a no-op and makes internalPtr
            // return 0 afterwards.
            m_pSolid = null;
        }

        //
        // Zusammenfassung:
        //     Direkter Zugriff auf den Pointer im internen BRAVATEC-Datenmodell.
        public long internalPtr() {
            // Gives 0 after disposal or after a failed allocation.
            return (long)m_pSolid;
        }

        public bool extrude(Vertex2Array reg, double height) {
            // Calls the three-argument extrude with 0.0 as the last value.
            return extrude(reg, height, 0.0);
        }

        public CBravatec_Solid* GetPointer() {
            // The pointer stays owned by this Solid. It is freed on Dispose and must not be used
            // after that.
            return m_pSolid;
        }

        /// <summary>
        /// The flag is not looked at. Both the finalizer path and the explicit path free the native
        /// solid.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            DisposeInternal();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class AttributeMgr : IDisposable {
        /// <summary>
        /// Native pointer that every method below passes straight through without a null check of
        /// its own.
        /// </summary>
        private unsafe CBravatecAttributeMgr* m_pData;

        ~AttributeMgr() {
            Dispose(disposing: false);
        }

        private void DisposeInternal() {
            // Releasing goes through ReleaseData on both dispose paths.
            ReleaseData();
        }

        public unsafe void Initialize() {
            Module1.ebd(m_pData);
        }

        public unsafe void att_reset() {
            Module1.ecy(m_pData);
        }

        public unsafe void att_save() {
            Module1.ecx(m_pData);
        }

        public unsafe void att_clear() {
            // Passes 0 as the second argument of the native clear call.
            Module1.ecw(m_pData, 0L);
        }

        /// <summary>
        /// Either branch ends in ReleaseData, so native data is released whether the object is
        /// disposed explicitly or finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                DisposeInternal();
            } else {
                ReleaseData();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public unsafe partial class DimensionStyle : IDisposable {
        private BRAVATEC.CDimensionStyle* m_pDimstyle;

        /// <summary>
        /// Builds a new native style from the given one: the native allocation gets a block of 504,
        /// and the native constructor receives both the new block and dimstyle.
        /// </summary>
        public DimensionStyle(CDimensionStyle* dimstyle) {
            // The field starts null, so it stays null if the allocation or the native constructor
            // fails.
            m_pDimstyle = null;
            BRAVATEC.CDimensionStyle* ptr = (BRAVATEC.CDimensionStyle*)Module1.dfn(504ul);
            BRAVATEC.CDimensionStyle* ptr2;
            try {
                ptr2 = ptr != null ? Module1.buh(ptr, dimstyle) : null;
            } catch {
                // On failure the half-built block goes to a native unwind call together with
                // Module1.dfm, and the exception is rethrown.
                Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)(&Module1.dfm), ptr);
                throw;
            }

            m_pDimstyle = ptr2;
        }

        /// <summary>
        /// Same allocation and failure handling as above, but with the native constructor that
        /// takes no source style.
        /// </summary>
        public DimensionStyle() {
            m_pDimstyle = null;
            BRAVATEC.CDimensionStyle* ptr = (BRAVATEC.CDimensionStyle*)Module1.dfn(504ul);
            BRAVATEC.CDimensionStyle* ptr2;
            try {
                ptr2 = ptr != null ? Module1.buh(ptr) : null;
            } catch {
                Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)(&Module1.dfm), ptr);
                throw;
            }

            m_pDimstyle = ptr2;
        }

        ~DimensionStyle() {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Each text getter copies the native zero-terminated text into a new managed string on
        /// every call, so later native changes do not affect strings already returned.
        /// </summary>
        public unsafe string StyleName() {
            return new string(Module1.eih(m_pDimstyle));
        }

        public unsafe string dimtxsty() {
            return new string(Module1.dkm(m_pDimstyle));
        }

        public unsafe string LeaderBlockName() {
            return new string(Module1.dkn(m_pDimstyle));
        }

        public unsafe string dimblk() {
            return new string(Module1.eii(m_pDimstyle));
        }

        public unsafe string dimblk1() {
            return new string(Module1.eij(m_pDimstyle));
        }

        public unsafe string dimblk2() {
            return new string(Module1.eik(m_pDimstyle));
        }

        /// <summary>
        /// The numeric getters pass the native value through unchanged, with no caching.
        /// </summary>
        public unsafe double dimscale() {
            return Module1.dkj(m_pDimstyle);
        }

        public unsafe double dimasz() {
            return Module1.dkr(m_pDimstyle);
        }

        public unsafe double dimexo() {
            return Module1.eil(m_pDimstyle);
        }

        public unsafe double dimexe() {
            return Module1.eim(m_pDimstyle);
        }

        public unsafe double dimtxt() {
            return Module1.dks(m_pDimstyle);
        }

        public unsafe double dimcen() {
            return Module1.ein(m_pDimstyle);
        }

        public unsafe double dimgap() {
            return Module1.dko(m_pDimstyle);
        }

        /// <summary>
        /// Returns the native integer as is.
        /// </summary>
        public unsafe int dimtfill() {
            return Module1.dkl(m_pDimstyle);
        }

        /// <summary>
        /// Ignores the flag and releases the style through ReleaseStyle on both the finalizer path
        /// and the explicit path.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            ReleaseStyle();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace BRAVATEC {
    /// <summary>
    /// The Size of 24 fixes the managed footprint even though only one long is declared. The
    /// remaining bytes are reserved so that the struct occupies the fixed size its native
    /// counterpart uses.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [UnsafeValueType]
    [NativeCppClass]
    public struct CAdsName {
        private long m_data;

        /// <summary>
        /// Copy hook: assignment goes through a native copy function instead of a plain bitwise
        /// copy.
        /// </summary>
        [SpecialName]
        public static unsafe void CopyAssign(CAdsName* dest, CAdsName* src) {
            Module1.dfq(dest, src);
        }

        /// <summary>
        /// Destruction hook that runs native cleanup on the struct in place.
        /// </summary>
        [SpecialName]
        public static unsafe void Destruct(CAdsName* obj) {
            Module1.dfp(obj);
        }
    }

    /// <summary>
    /// Fixed at 16 bytes, with one declared long and the rest reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    public struct BravatecHandle {
        private long m_data;

        [SpecialName]
        public static unsafe void CopyAssign(BravatecHandle* dest, BravatecHandle* src) {
            Module1.dak(dest, src);
        }

        [SpecialName]
        public static unsafe void Destruct(BravatecHandle* obj) {
            Module1.dao(obj);
        }
    }
}

/// <summary>
/// Fixed at 32 bytes. Copying and destruction go through the native functions below.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
[UnsafeValueType]
public struct CBravatecPoint3d {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(CBravatecPoint3d* dest, CBravatecPoint3d* src) {
        Module1.dgd(dest, src);
    }

    [SpecialName]
    public static unsafe void Destruct(CBravatecPoint3d* obj) {
        Module1.dge(obj);
    }
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
[UnsafeValueType]
public struct CBravatecVector3d {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(CBravatecVector3d* dest, CBravatecVector3d* src) {
        Module1.dfx(dest, src);
    }

    [SpecialName]
    public static unsafe void Destruct(CBravatecVector3d* obj) {
        Module1.dfz(obj);
    }
}

/// <summary>
/// Fixed at 56 bytes, the largest block among these structs.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
[UnsafeValueType]
public struct CBravatecVertexArray {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(CBravatecVertexArray* dest, CBravatecVertexArray* src) {
        Module1.dls(dest, src);
    }

    [SpecialName]
    public static unsafe void Destruct(CBravatecVertexArray* obj) {
        Module1.dee(obj);
    }
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
public struct BravatecBuffer {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(BravatecBuffer* dest, BravatecBuffer* src) {
        Module1.ddz(dest, src);
    }

    [SpecialName]
    public static unsafe void Destruct(BravatecBuffer* obj) {
        Module1.ddy(obj);
    }
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
public struct CBravatecPoint3dArray {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(CBravatecPoint3dArray* dest, CBravatecPoint3dArray* src) {
        Module1.ddf(dest, src);
    }

    [SpecialName]
    public static unsafe void Destruct(CBravatecPoint3dArray* obj) {
        Module1.daw(obj);
    }
}

/// <summary>
/// Internal, so it is used only inside this assembly. It still has native copy and destroy hooks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct CBravatecString {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(CBravatecString* dest, CBravatecString* src) {
        Module1.dco(dest, src);
    }

    [SpecialName]
    public static unsafe void Destruct(CBravatecString* obj) {
        Module1.dfs(obj);
    }
}

/// <summary>
/// Only a copy hook is defined here. There is no Destruct method for this type.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct CBravatecLineParm {
    private long m_data;

    [SpecialName]
    public static unsafe void CopyAssign(CBravatecLineParm* dest, CBravatecLineParm* src) {
        Module1.dln(dest, src);
    }
}

namespace DalreLor { 
    public unsafe class AteTree : IDisposable {
        //
        // Zusammenfassung:
        //     Direkter Zugriff auf den Pointer im internen BRAVATEC-Datenmodell.
        private CAteTree* m_pAteTree;

        //
        // Zusammenfassung:
        //     Standardkonstruktor.
        public AteTree() {
            // Same allocate, construct and free-on-throw sequence as Solid, with 88 used for both
            // the allocation and the delete.
            CAteTree* ptr = (CAteTree*)Module1.deo(1ul, 88ul);
            CAteTree* ptr2;
            try {
                ptr2 = ptr != null ? Module1.ebz(ptr) : null;
            } catch {
                Module1.delete(ptr, 88ul);
                throw;
            }

            m_pAteTree = ptr2;
        }

        ~AteTree() {
            Dispose(false);
        }

        private void DisposeInternal() {
            var ptr = m_pAteTree;
            if (ptr != null) {
                // Native teardown first, then the memory is freed with the size used to allocate
                // it, and the field is set to null so a repeated dispose does nothing.
                Module1.byc(ptr);
                Module1.delete(ptr, 88ul);
            }

            m_pAteTree = null;
        }

        //
        // Zusammenfassung:
        //     Liefert die Basisklasse der Baumstruktur.
        //
        // Gibt zurück:
        //     Die Klasse, z.B. Object, Entity, ...
        public string LibType => new string(Module1.eca(m_pAteTree));

        /// <summary>
        /// Frees the native tree no matter which path called it.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            DisposeInternal();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    //
    // Zusammenfassung:
    //     Baumstruktur aller Bibliotheksobjekte.
    public unsafe class LibTree : IDisposable {
        //
        // Zusammenfassung:
        //     Direkter Zugriff auf den Pointer im internen BRAVATEC-Datenmodell.
        private CLibTree* m_pLibTree;

        //
        // Zusammenfassung:
        //     Standardkonstruktor.
        public LibTree() {
            // Same construction sequence, with 96 passed both to the allocation and to the deletes
            // below.
            CLibTree* ptr = (CLibTree*)Module1.deo(1ul, 96ul);
            CLibTree* ptr2;
            try {
                ptr2 = ptr != null ? Module1.eed(ptr) : null;
            } catch {
                Module1.delete(ptr, 96ul);
                throw;
            }

            m_pLibTree = ptr2;
        }

        ~LibTree() {
            Dispose(false);
        }

        private void DisposeInternal() {
            var ptr = m_pLibTree;
            if (ptr != null) {
                // Teardown comes before delete, and the field is set to null so the release
                // happens once.
                Module1.bzj(ptr);
                Module1.delete(ptr, 96ul);
            }

            m_pLibTree = null;
        }

        //
        // Zusammenfassung:
        //     Liefert die Basisklasse der Baumstruktur.
        //
        // Gibt zurück:
        //     Die Klasse, z.B. Object, Entity, ...
        public string LibType => new string(Module1.eee(m_pLibTree));

        protected virtual void Dispose(bool disposing) {
            DisposeInternal();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    //
    // Zusammenfassung:
    //     Baumstruktur der im Dokument abgelegten Objekte.
    public unsafe class LobjTree : IDisposable {
        //
        // Zusammenfassung:
        //     Direkter Zugriff auf den Pointer im internen BRAVATEC-Datenmodell.
        private CLobjTree* m_pLobjTree;

        //
        // Zusammenfassung:
        //     Standardkonstruktor.
        public LobjTree() {
            // Same construction sequence, with 120 for both the allocation and the delete.
            CLobjTree* ptr = (CLobjTree*)Module1.deo(1ul, 120ul);
            CLobjTree* ptr2;
            try {
                ptr2 = ptr != null ? Module1.eeq(ptr) : null;
            } catch {
                Module1.delete(ptr, 120ul);
                throw;
            }

            m_pLobjTree = ptr2;
        }

        ~LobjTree() {
            Dispose(false);
        }

        private void DisposeInternal() {
            var ptr = m_pLobjTree;
            if (ptr != null) {
                // Native teardown, then free, then null, so later calls to Dispose do nothing.
                Module1.bzk(ptr);
                Module1.delete(ptr, 120ul);
            }

            m_pLobjTree = null;
        }

        /// <summary>
        /// Returns the native result as is. The pointer is not checked for null here.
        /// </summary>
        public bool Purge() => Module1.eei(m_pLobjTree);

        //
        // Zusammenfassung:
        //     Liefert die Basisklasse der Baumstruktur.
        //
        // Gibt zurück:
        //     Die Klasse, z.B. Object, Entity, ...
        public string LibType => new string(Module1.eer(m_pLobjTree));

        protected virtual void Dispose(bool disposing) {
            DisposeInternal();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
