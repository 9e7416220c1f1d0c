/*
 * Emulates a native memory and record layer on the managed heap. Blocks come from the unmanaged
 * heap zero-filled, and constructors bind each block's address to a managed object (vertex list,
 * point list, pointer list, string array) in a shared table, while blocks holding plain values are
 * tracked in a second set. Every later call on a record looks its object up by address through
 * Obj, so a pointer with no binding reads as empty. dfm frees a block only if one of the two
 * tables knew it, dropping the binding first. Lists own copies of their elements: each append
 * creates a fresh element through the list's Create and fills it through Assign, and freeing a
 * list frees its elements recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BRAVATEC;
using DalreLor;

/// <summary>
/// The native layer behind the DalreLor wrappers, in managed code. Memory blocks are allocated as
/// the wrappers ask; each constructed record is bound to its block in a table, so the wrappers keep
/// their pointers while the contents live in managed objects.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// Maps a block address to its managed contents. Its lock also guards s_raw. A Bind on an
    /// address already present replaces the earlier object.
    /// </summary>
    private static readonly Dictionary<IntPtr, object> s_objects = new Dictionary<IntPtr, object>();

    /// <summary>Vertex list record: the segments of one polyline.</summary>
    internal sealed class VlData
    {
        /// <summary>
        /// VertexArrayAssign replaces this list object instead of refilling it, so a reference
        /// taken earlier keeps the old contents.
        /// </summary>
        public List<Vertex> Items = new List<Vertex>();
    }

    /// <summary>List record: pointers to records of one kind (vertex arrays, vertex lists).</summary>
    internal sealed class PtrList
    {
        /// <summary>
        /// Addresses of element records this list owns; ListSetLength and VertexListRemoveAt free
        /// them through ListFree.
        /// </summary>
        public List<IntPtr> Items = new List<IntPtr>();
        /// <summary>
        /// Allocates and constructs one empty element record. ListSetLength uses it alone to pad,
        /// while ListAppend and ListInsert follow it with Assign.
        /// </summary>
        public Func<IntPtr> Create;
        /// <summary>
        /// Deep-copies the element at the second address into the one at the first.
        /// </summary>
        public Action<IntPtr, IntPtr> Assign;
    }

    /// <summary>
    /// Point array record: the points of a CBravatecPoint3dArray. ddh counts it and ddf copies it
    /// point by point.
    /// </summary>
    internal sealed class PtListData
    {
        public List<Point3d> Items = new List<Point3d>();
    }

    /// <summary>
    /// Registers o as the contents of mem and hands mem back, so constructors can return it in one
    /// expression. A null mem registers nothing and yields null.
    /// </summary>
    internal unsafe static void* Bind(void* mem, object o)
    {
        if (mem == null)
            return null;
        lock (s_objects)
            s_objects[(IntPtr)mem] = o;
        return mem;
    }

    /// <summary>
    /// Returns null for a null pointer, for an address never bound or already freed, and for
    /// contents of another type than T. Callers such as Vl and Pts then fall back to an empty
    /// object.
    /// </summary>
    internal unsafe static T Obj<T>(void* p) where T : class
    {
        if (p == null)
            return null;
        lock (s_objects)
        {
            object o;
            return s_objects.TryGetValue((IntPtr)p, out o) ? o as T : null;
        }
    }

    #region Memory

    /// <summary>
    /// Every block is at least 8 bytes and zero-filled, so a record read before construction sees
    /// zeros. For example, NewNative(0) returns 8 zero bytes and NewNative(56) returns 56.
    /// </summary>
    internal unsafe static void* NewNative(int size)
    {
        int n = Math.Max(size, 8);
        IntPtr p = Marshal.AllocHGlobal(n);
        byte* b = (byte*)p;
        for (int i = 0; i < n; i++)
            b[i] = 0;
        return (void*)p;
    }

    /// <summary>
    /// Allocates n elements of size bytes each, so NewArrayNative(3, 24) allocates 72 bytes. The
    /// ulong forms cast the byte count to int.
    /// </summary>
    internal unsafe static void* NewArrayNative(int n, int size) => NewNative(n * size);
    internal unsafe static void* deo(ulong n, ulong size) => NewNative((int)(n * size));
    internal unsafe static void* dfn(ulong size) => NewNative((int)size);
    internal unsafe static void* core_alloc(int size) => NewNative(size);

    /// <summary>
    /// Both release paths end in dfm; the size argument of delete is not used.
    /// </summary>
    internal unsafe static void delete(void* p, ulong size) => dfm(p);
    internal unsafe static void core_free(void* p) => dfm(p);

    /// <summary>
    /// Frees a block only when Bind or RawBlock registered it; any other address, and null, is left
    /// untouched. The binding is dropped under the lock before the memory is released, so a later
    /// Obj on the address finds nothing.
    /// </summary>
    internal unsafe static void dfm(void* p)
    {
        if (p == null)
            return;
        lock (s_objects)
        {
            // Short-circuit: a block found in s_objects is not looked up in s_raw.
            if (!s_objects.Remove((IntPtr)p) && !s_raw.Remove((IntPtr)p))
                return;
        }
        Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>
    /// Holds value blocks that have no managed contents. It shares the s_objects lock so dfm can
    /// check both tables in one locked step.
    /// </summary>
    private static readonly HashSet<IntPtr> s_raw = new HashSet<IntPtr>();

    /// <summary>Blocks that hold plain values (points, vectors, matrices, colours).</summary>
    internal unsafe static void* RawBlock(void* mem)
    {
        if (mem != null)
            lock (s_objects)
                s_raw.Add((IntPtr)mem);
        return mem;
    }

    /// <summary>
    /// Runs the given destructor on p; this method does not free p itself.
    /// </summary>
    internal unsafe static void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p)
    {
        dtor(p);
    }

    internal static double fabs(double d) => Math.Abs(d);

    #endregion

    #region Points, vectors

    /// <summary>
    /// Per-thread ring of 64 blocks of 32 bytes, created on the thread's first Scratch call;
    /// t_ringPos is the next block to hand out.
    /// </summary>
    [ThreadStatic] private static IntPtr[] t_ring;
    [ThreadStatic] private static int t_ringPos;

    /// <summary>Short-lived point/vector records handed back by reads; reused after 64 reads.</summary>
    internal unsafe static double* Scratch(double x, double y, double z)
    {
        if (t_ring == null)
        {
            t_ring = new IntPtr[64];
            for (int i = 0; i < t_ring.Length; i++)
                t_ring[i] = Marshal.AllocHGlobal(32);
        }
        // Position runs 0, 1, … 63 and then wraps to 0, so a returned pointer has to be copied
        // (dgd, dfx) before the same thread makes 64 more reads.
        double* d = (double*)t_ring[t_ringPos];
        t_ringPos = (t_ringPos + 1) % t_ring.Length;
        // Only 24 of the 32 bytes are written: x, y and z as three doubles, the layout that
        // bravatec_point3d_get indexes.
        d[0] = x; d[1] = y; d[2] = z;
        return d;
    }

    /// <summary>
    /// Point and vector records share that three-double layout, so both are handed out as scratch
    /// blocks.
    /// </summary>
    internal unsafe static CBravatecPoint3d* PointRec(Point3d p) => (CBravatecPoint3d*)Scratch(p.x, p.y, p.z);
    internal unsafe static CBravatecVector3d* VectorRec(Vector3d v) => (CBravatecVector3d*)Scratch(v.x, v.y, v.z);

    /// <summary>
    /// Returns the double at offset i × 8, so 0 is x, 1 is y and 2 is z; a null record reads as
    /// 0.0.
    /// </summary>
    internal unsafe static double bravatec_point3d_get(CBravatecPoint3d* p, int i) => p == null ? 0.0 : ((double*)p)[i];
    internal unsafe static double bravatec_vector3d_get(CBravatecVector3d* p, int i) => p == null ? 0.0 : ((double*)p)[i];

    /// <summary>
    /// mem is written before RawBlock sees it, so it has to be non-null here. Registering it as a
    /// value block lets dfm free it later.
    /// </summary>
    internal unsafe static CBravatecPoint3dTol* bravatec_point3d_tol(CBravatecPoint3dTol* mem, double d)
    {
        *(double*)mem = d;
        return (CBravatecPoint3dTol*)RawBlock(mem);
    }

    /// <summary>
    /// Copy constructors of fixed-size value records: 24 bytes for a point or vector (three
    /// doubles), 16 for a name or handle, 8 for a line parameter. The paired destructors hold
    /// nothing to release.
    /// </summary>
    internal unsafe static void dgd(CBravatecPoint3d* dest, CBravatecPoint3d* src) => Buffer.MemoryCopy(src, dest, 24, 24);
    internal unsafe static void dge(CBravatecPoint3d* obj) { }
    internal unsafe static void dfx(CBravatecVector3d* dest, CBravatecVector3d* src) => Buffer.MemoryCopy(src, dest, 24, 24);
    internal unsafe static void dfz(CBravatecVector3d* obj) { }
    internal unsafe static void dfq(CAdsName* dest, CAdsName* src) => Buffer.MemoryCopy(src, dest, 16, 16);
    internal unsafe static void dfp(CAdsName* obj) { }
    internal unsafe static void dak(BravatecHandle* dest, BravatecHandle* src) => Buffer.MemoryCopy(src, dest, 16, 16);
    internal unsafe static void dao(BravatecHandle* obj) { }
    internal unsafe static void dln(CBravatecLineParm* dest, CBravatecLineParm* src) => Buffer.MemoryCopy(src, dest, 8, 8);

    #endregion

    #region Vertex arrays

    /// <summary>
    /// Constructs a vertex array by binding an empty VlData to mem.
    /// </summary>
    internal unsafe static CBravatecVertexArray* dls(CBravatecVertexArray* mem)
        => (CBravatecVertexArray*)Bind(mem, new VlData());

    /// <summary>
    /// Copy-constructs by deep-copying other's segments; VertexArrayAssign binds mem itself when it
    /// has no contents yet.
    /// </summary>
    internal unsafe static CBravatecVertexArray* dls(CBravatecVertexArray* mem, CBravatecVertexArray* other)
    {
        VertexArrayAssign(mem, other);
        return mem;
    }

    /// <summary>
    /// Leaves the binding in place; the block and its VlData go when dfm frees mem.
    /// </summary>
    internal unsafe static void dee(CBravatecVertexArray* obj) { }

    /// <summary>
    /// Ex arrays are plain vertex arrays underneath: the same VlData contents, reached through a
    /// pointer cast.
    /// </summary>
    internal unsafe static CBravatecVertexArrayEx* ekk(CBravatecVertexArrayEx* mem)
        => (CBravatecVertexArrayEx*)dls((CBravatecVertexArray*)mem);

    internal unsafe static CBravatecVertexArrayEx* ekk(CBravatecVertexArrayEx* mem, CBravatecVertexArrayEx* other)
        => (CBravatecVertexArrayEx*)dls((CBravatecVertexArray*)mem, (CBravatecVertexArray*)other);

    /// <summary>
    /// For an unbound pointer this yields a fresh empty VlData that is bound to nothing, so changes
    /// made to it are lost.
    /// </summary>
    internal unsafe static VlData Vl(CBravatecVertexArray* p) => Obj<VlData>(p) ?? new VlData();

    /// <summary>Length of any array record.</summary>
    internal unsafe static int ddh(CBravatecArray* p)
    {
        object o = Obj<object>(p);
        if (o is VlData vl) return vl.Items.Count;
        if (o is PtListData pl) return pl.Items.Count;
        if (o is PtrList l) return l.Items.Count;
        return 0;
    }

    internal unsafe static int ArrayLength(CBravatecArray* p) => ddh(p);

    /// <summary>norm: drops zero-length segments and, with keepStartp false, starts a closed
    /// polyline at its lowest-left vertex.</summary>
    internal unsafe static void ekh(CBravatecVertexArray* p, bool keepStartp)
    {
        var l = Vl(p).Items;
        // Removes segments shorter than Geom.Tol. The predicate also requires l.Count > 1, so a
        // one-segment list is never emptied.
        l.RemoveAll(v => v.StartPoint.distanceTo(v.EndPoint) < Geom.Tol && l.Count > 1);
        if (!keepStartp && l.Count > 1 && Geom.IsClosed(l))
        {
            // Example: a closed square with start points (1,1), (0,1), (0,0), (1,0) picks index 2.
            // The list then becomes (0,0), (1,0), (1,1), (0,1).
            int best = 0;
            for (int i = 1; i < l.Count; i++)
            {
                var a = l[i].StartPoint; var b = l[best].StartPoint;
                // A start point wins when its y is lower by more than Geom.Tol, or when y is equal
                // within Geom.Tol and x is smaller.
                if (a.y < b.y - Geom.Tol || (Math.Abs(a.y - b.y) <= Geom.Tol && a.x < b.x))
                    best = i;
            }
            // Rotates the list: first the segments from best to the end, then those before best,
            // each keeping its order and direction.
            var rot = new List<Vertex>(l.GetRange(best, l.Count - best));
            rot.AddRange(l.GetRange(0, best));
            l.Clear();
            l.AddRange(rot);
        }
    }

    /// <summary>
    /// Reverses the segments in place through Geom.Reverse.
    /// </summary>
    internal unsafe static void dij(CBravatecVertexArray* p) => Geom.Reverse(Vl(p).Items);

    /// <summary>
    /// Appends deep copies of other's segments. Copying from a snapshot lets p and other be the
    /// same record, which then doubles the list.
    /// </summary>
    internal unsafe static void ekf(CBravatecVertexArray* p, CBravatecVertexArray* other)
    {
        var src = Vl(other).Items;
        var dst = Vl(p).Items;
        foreach (var v in src.ToArray())
            dst.Add(new Vertex(v));
    }

    /// <summary>
    /// n is a zero-based segment index; n at or past the end changes nothing. Example with segments
    /// A→B, B→C, C→D and n = 1: removal leaves A→B, C→D, and doKorr turns the second segment into
    /// B→D.
    /// </summary>
    internal unsafe static void eke(CBravatecVertexArray* p, uint n, bool doKorr)
    {
        var l = Vl(p).Items;
        if (n >= l.Count)
            return;
        var removed = l[(int)n];
        l.RemoveAt((int)n);
        // doKorr closes the gap: the following segment then starts where the removed one started.
        if (doKorr && (int)n < l.Count)
            l[(int)n].StartPoint = new Point3d(removed.StartPoint);
    }

    /// <summary>
    /// Total length is the sum of each segment's bulgLen; it is 0 for an empty or unbound array.
    /// </summary>
    internal unsafe static double ekd(CBravatecVertexArray* p)
    {
        double len = 0.0;
        foreach (var v in Vl(p).Items)
            len += v.bulgLen();
        return len;
    }

    internal unsafe static bool dil(CBravatecVertexArray* p) => Geom.IsClosed(Vl(p).Items);

    /// <summary>
    /// The normal comes back in a per-thread scratch record and must be copied before the ring
    /// reuses it.
    /// </summary>
    internal unsafe static CBravatecVector3d* ekb(CBravatecVertexArray* p) => VectorRec(Geom.Normal(Vl(p).Items));

    /// <summary>
    /// True when each segment starts within Geom.Tol of where the previous one ends. Only gaps are
    /// checked, not closure, so an empty or one-segment array counts as continuous.
    /// </summary>
    internal unsafe static bool eka(CBravatecVertexArray* p)
    {
        var l = Vl(p).Items;
        for (int i = 1; i < l.Count; i++)
            if (l[i - 1].EndPoint.distanceTo(l[i].StartPoint) > Geom.Tol)
                return false;
        return true;
    }

    /// <summary>close: a closing segment from the last end point to the first start point is
    /// added where the two differ; with closeEnd the last end point is moved onto the start.</summary>
    internal unsafe static void ejv(CBravatecVertexArray* p, bool closeEnd)
    {
        var l = Vl(p).Items;
        if (l.Count == 0 || Geom.IsClosed(l))
            return;
        // Example with open A→B, B→C: closeEnd moves C onto A, giving A→B, B→A; otherwise a
        // closing segment C→A is appended.
        if (closeEnd)
            l[l.Count - 1].EndPoint = new Point3d(l[0].StartPoint);
        else
            l.Add(new Vertex(l[l.Count - 1].EndPoint, l[0].StartPoint));
    }

    /// <summary>
    /// Offsets every segment by the same distance through Geom.SegmentOffset. When it returns null
    /// the segments stay unchanged; otherwise its result replaces them in the same list object.
    /// </summary>
    internal unsafe static void eju(CBravatecVertexArray* p, double off, bool doClose)
    {
        var l = Vl(p).Items;
        var offs = new double[l.Count];
        for (int i = 0; i < offs.Length; i++)
            offs[i] = off;
        var res = Geom.SegmentOffset(l, offs, doClose);
        if (res != null)
        {
            l.Clear();
            l.AddRange(res);
        }
    }

    internal unsafe static void ReadVertexArray(ref VertexArray to, CBravatecVertexArray* from)
    {
        // Rebuilds the wrapper from the record pointer, replacing whatever to held.
        to = new VertexArray(from);
    }

    internal unsafe static void ReadVertexArrayEx(ref VertexArrayEx to, CBravatecVertexArrayEx* from)
    {
        to = new VertexArrayEx(from);
    }

    #endregion

    #region Lists of vertex arrays, region lists

    /// <summary>
    /// Element records of a vertex list are 56-byte blocks, constructed as vertex arrays and filled
    /// by VertexArrayAssign.
    /// </summary>
    private unsafe static PtrList NewVlList()
    {
        var l = new PtrList();
        l.Create = () => (IntPtr)dls((CBravatecVertexArray*)NewNative(56));
        l.Assign = (d, s) => VertexArrayAssign((CBravatecVertexArray*)d, (CBravatecVertexArray*)s);
        return l;
    }

    /// <summary>
    /// Element records of a region list are 24-byte blocks, constructed as vertex lists and filled
    /// by VertexListAssign, which in turn copies each vertex array.
    /// </summary>
    private unsafe static PtrList NewRegList()
    {
        var l = new PtrList();
        l.Create = () => (IntPtr)ConstructVertexList((BravatecBuffer*)NewNative(24));
        l.Assign = (d, s) => VertexListAssign((BravatecBuffer*)d, (BravatecBuffer*)s);
        return l;
    }

    /// <summary>
    /// An unbound list pointer gets an empty, unbound PtrList: its Create gives a zero address and
    /// its Assign does nothing, so reads see zero elements and writes go nowhere.
    /// </summary>
    private unsafe static PtrList Pl(void* p) => Obj<PtrList>(p) ?? new PtrList { Create = () => IntPtr.Zero, Assign = (d, s) => { } };

    private unsafe static void* CopyList(void* mem, PtrList fresh, void* other)
    {
        // Binds the new list to mem first so that ListAppendAll finds it, then copies other's
        // elements in order.
        Bind(mem, fresh);
        ListAppendAll(mem, other);
        return mem;
    }

    private unsafe static void ListAppendAll(void* list, void* other)
    {
        // Iterates a snapshot of other's items, so appending a list to itself doubles it instead
        // of changing the list mid-iteration.
        foreach (var e in Pl(other).Items.ToArray())
            ListAppend(list, (void*)e);
    }

    /// <summary>
    /// Inserts a copy of elem that the list owns; the caller keeps elem. An index past the end
    /// appends, so i = 7 on a three-element list inserts at 3.
    /// </summary>
    private unsafe static void ListInsert(void* list, uint i, void* elem)
    {
        var l = Pl(list);
        IntPtr n = l.Create();
        l.Assign(n, (IntPtr)elem);
        l.Items.Insert((int)Math.Min(i, (uint)l.Items.Count), n);
    }

    private unsafe static void ListAppend(void* list, void* elem)
    {
        var l = Pl(list);
        IntPtr n = l.Create();
        l.Assign(n, (IntPtr)elem);
        l.Items.Add(n);
    }

    /// <summary>
    /// Truncates from the end, freeing each dropped element, or pads with empty elements from
    /// Create; returns the new count.
    /// </summary>
    private unsafe static uint ListSetLength(void* list, uint n)
    {
        var l = Pl(list);
        while (l.Items.Count > n)
        {
            ListFree(l.Items[l.Items.Count - 1]);
            l.Items.RemoveAt(l.Items.Count - 1);
        }
        while (l.Items.Count < n)
            l.Items.Add(l.Create());
        return (uint)l.Items.Count;
    }

    /// <summary>
    /// Frees depth-first, so a region list frees its vertex lists and, through them, their vertex
    /// arrays. Each block's binding goes with it in dfm.
    /// </summary>
    private unsafe static void ListFree(IntPtr p)
    {
        var inner = Obj<PtrList>((void*)p);
        if (inner != null)
            foreach (var e in inner.Items)
                ListFree(e);
        dfm((void*)p);
    }

    /// <summary>Frees a list record with every element it owns.</summary>
    internal unsafe static void FreeList(void* p) => ListFree((IntPtr)p);

    private unsafe static void* ListAt(void* list, int i)
    {
        // Reaching past the end grows the list, so an element can be set at any index.
        var l = Pl(list);
        // A negative index returns null and leaves the list alone. For example, i = 4 on a
        // two-element list pads it to five elements and returns the fifth, empty one.
        if (i < 0)
            return null;
        if (i >= l.Items.Count)
            ListSetLength(list, (uint)i + 1);
        return (void*)l.Items[i];
    }

    internal unsafe static BravatecBuffer* ConstructVertexList(BravatecBuffer* mem) => (BravatecBuffer*)Bind(mem, NewVlList());
    internal unsafe static BravatecBuffer* ConstructVertexList(BravatecBuffer* mem, BravatecBuffer* other) => (BravatecBuffer*)CopyList(mem, NewVlList(), other);
    internal unsafe static void VertexListAppend(BravatecBuffer* l, CBravatecVertexArray* vl) => ListAppend(l, vl);
    internal unsafe static void VertexListAppendList(BravatecBuffer* l, BravatecBuffer* other) => ListAppendAll(l, other);
    internal unsafe static uint VertexListLength(BravatecBuffer* l) => (uint)Pl(l).Items.Count;
    internal unsafe static uint VertexListSetLogicalLength(BravatecBuffer* l, uint n) => ListSetLength(l, n);
    /// <summary>
    /// Reverses only the order of the elements; each vertex array keeps its own segment order.
    /// </summary>
    internal unsafe static void VertexListRevert(BravatecBuffer* l) => Pl(l).Items.Reverse();
    internal unsafe static CBravatecVertexArray* VertexListAt(BravatecBuffer* l, int i) => (CBravatecVertexArray*)ListAt(l, i);
    /// <summary>
    /// Frees the element record before dropping it; an index at or past the end is ignored.
    /// </summary>
    internal unsafe static void VertexListRemoveAt(BravatecBuffer* l, uint i)
    {
        var items = Pl(l).Items;
        if (i < items.Count)
        {
            ListFree(items[(int)i]);
            items.RemoveAt((int)i);
        }
    }
    internal unsafe static void VertexListInsertAt(BravatecBuffer* l, uint i, CBravatecVertexArray* vl) => ListInsert(l, i, vl);
    /// <summary>
    /// Deep copy: src's segments are cloned into a new list that replaces dst's, so dst shares no
    /// Vertex with src. A null dst or self-assignment does nothing, an unbound src copies as empty,
    /// and an unbound dst is bound here.
    /// </summary>
    internal unsafe static void VertexArrayAssign(CBravatecVertexArray* dst, CBravatecVertexArray* src)
    {
        if (dst == null || dst == src)
            return;
        var copy = new List<Vertex>();
        foreach (var v in Vl(src).Items)
            copy.Add(new Vertex(v));
        var d = Obj<VlData>(dst);
        if (d == null)
            Bind(dst, d = new VlData());
        d.Items = copy;
    }
    /// <summary>
    /// Clears dst, freeing its elements, then appends copies of src's elements.
    /// </summary>
    internal unsafe static void VertexListAssign(BravatecBuffer* dst, BravatecBuffer* src)
    {
        if (dst == null || dst == src)
            return;
        ListSetLength(dst, 0);
        ListAppendAll(dst, src);
    }

    internal unsafe static NativeRecord24B* ConstructRegionList(NativeRecord24B* mem) => (NativeRecord24B*)Bind(mem, NewRegList());
    internal unsafe static NativeRecord24B* ConstructRegionList(NativeRecord24B* mem, NativeRecord24B* other) => (NativeRecord24B*)CopyList(mem, NewRegList(), other);
    internal unsafe static void RegionListAppend(NativeRecord24B* l, BravatecBuffer* vll) => ListAppend(l, vll);
    internal unsafe static void RegionListAppendList(NativeRecord24B* l, NativeRecord24B* other) => ListAppendAll(l, other);
    internal unsafe static uint RegionListLength(NativeRecord24B* l) => (uint)Pl(l).Items.Count;
    internal unsafe static uint RegionListSetLogicalLength(NativeRecord24B* l, uint n) => ListSetLength(l, n);
    internal unsafe static void RegionListRevert(NativeRecord24B* l) => Pl(l).Items.Reverse();
    internal unsafe static BravatecBuffer* RegionListAt(NativeRecord24B* l, int i) => (BravatecBuffer*)ListAt(l, i);
    internal unsafe static void RegionListInsertAt(NativeRecord24B* l, uint i, BravatecBuffer* vll) => ListInsert(l, i, vll);

    // The Ex lists hold the same records as the plain ones.
    internal unsafe static NativeRecord24M* ConstructVertexListEx(NativeRecord24M* mem) => (NativeRecord24M*)ConstructVertexList((BravatecBuffer*)mem);
    internal unsafe static NativeRecord24M* ConstructVertexListEx(NativeRecord24M* mem, NativeRecord24M* other) => (NativeRecord24M*)ConstructVertexList((BravatecBuffer*)mem, (BravatecBuffer*)other);
    internal unsafe static uint VertexListExLength(NativeRecord24M* l) => VertexListLength((BravatecBuffer*)l);
    internal unsafe static uint VertexListExSetLogicalLength(NativeRecord24M* l, uint n) => ListSetLength(l, n);
    internal unsafe static CBravatecVertexArrayEx* VertexListExAt(NativeRecord24M* l, int i) => (CBravatecVertexArrayEx*)ListAt(l, i);
    internal unsafe static void VertexListExAppend(NativeRecord24M* l, CBravatecVertexArrayEx* vl) => ListAppend(l, vl);
    internal unsafe static void VertexListExAppendList(NativeRecord24M* l, NativeRecord24M* other) => VertexListAppendList((BravatecBuffer*)l, (BravatecBuffer*)other);
    internal unsafe static void VertexArrayExAssign(CBravatecVertexArrayEx* dst, CBravatecVertexArrayEx* src) => VertexArrayAssign((CBravatecVertexArray*)dst, (CBravatecVertexArray*)src);
    internal unsafe static void VertexListExAssign(NativeRecord24M* dst, NativeRecord24M* src) => VertexListAssign((BravatecBuffer*)dst, (BravatecBuffer*)src);
    internal unsafe static NativeRecord24C* ConstructRegionListEx(NativeRecord24C* mem) => (NativeRecord24C*)ConstructRegionList((NativeRecord24B*)mem);
    internal unsafe static NativeRecord24C* ConstructRegionListEx(NativeRecord24C* mem, NativeRecord24C* other) => (NativeRecord24C*)ConstructRegionList((NativeRecord24B*)mem, (NativeRecord24B*)other);
    internal unsafe static uint RegionListExLength(NativeRecord24C* l) => RegionListLength((NativeRecord24B*)l);
    internal unsafe static uint RegionListExSetLogicalLength(NativeRecord24C* l, uint n) => ListSetLength(l, n);
    internal unsafe static NativeRecord24M* RegionListExAt(NativeRecord24C* l, int i) => (NativeRecord24M*)ListAt(l, i);
    internal unsafe static void RegionListExAppend(NativeRecord24C* l, NativeRecord24M* vll) => ListAppend(l, vll);
    internal unsafe static void RegionListExAppendList(NativeRecord24C* l, NativeRecord24C* other) => RegionListAppendList((NativeRecord24B*)l, (NativeRecord24B*)other);
    /// <summary>
    /// Builds a managed Vertex2Array holding one VertexArray wrapper per element record.
    /// </summary>
    internal unsafe static void ReadVertex2Array(ref Vertex2Array to, BravatecBuffer* from)
    {
        to = new Vertex2Array();
        for (int i = 0; i < VertexListLength(from); i++)
            to.append(new VertexArray(VertexListAt(from, i)));
    }

    /// <summary>
    /// Appends each element through VertexListExAppend, so to holds copies and not the records of
    /// from.
    /// </summary>
    internal unsafe static void ReadVertex2ArrayEx(ref Vertex2ArrayEx to, NativeRecord24M* from)
    {
        to = new Vertex2ArrayEx();
        for (int i = 0; i < VertexListExLength(from); i++)
            VertexListExAppend(to.NativeVertexListEx, VertexListExAt(from, i));
    }

    #endregion

    #region Point arrays

    /// <summary>
    /// For an unbound pointer this yields an empty list that is bound to nothing.
    /// </summary>
    internal unsafe static PtListData Pts(CBravatecPoint3dArray* p) => Obj<PtListData>(p) ?? new PtListData();

    internal unsafe static CBravatecPoint3dArray* ConstructPoint3dArray(CBravatecPoint3dArray* mem)
        => (CBravatecPoint3dArray*)Bind(mem, new PtListData());

    internal unsafe static CBravatecPoint3dArray* ConstructPoint3dArray(CBravatecPoint3dArray* mem, CBravatecPoint3dArray* other)
    {
        // ddf binds mem when needed, so this copy constructor needs no separate Bind.
        ddf(mem, other);
        return mem;
    }

    internal unsafe static void ddf(CBravatecPoint3dArray* dest, CBravatecPoint3dArray* src)
    {
        var d = Obj<PtListData>(dest);
        if (d == null)
            Bind(dest, d = new PtListData());
        d.Items = new List<Point3d>();
        foreach (var p in Pts(src).Items)
            d.Items.Add(new Point3d(p));
    }

    internal unsafe static void daw(CBravatecPoint3dArray* obj) { }

    /// <summary>
    /// The point comes back in a scratch record; an index outside 0 to Count − 1 returns null.
    /// </summary>
    internal unsafe static CBravatecPoint3d* Point3dArrayAt(CBravatecPoint3dArray* p, int i)
    {
        var l = Pts(p).Items;
        return i >= 0 && i < l.Count ? PointRec(l[i]) : null;
    }

    /// <summary>
    /// Returns the remaining count, or −1 with the list unchanged for an index out of range.
    /// </summary>
    internal unsafe static int Point3dArrayRemoveAt(CBravatecPoint3dArray* p, int i)
    {
        var l = Pts(p).Items;
        if (i < 0 || i >= l.Count)
            return -1;
        l.RemoveAt(i);
        return l.Count;
    }

    /// <summary>Sorts the points along the direction of angle w (in radians).</summary>
    internal unsafe static void Point3dArraySort(CBravatecPoint3dArray* p, double w)
    {
        // The sort key is the projection x·cos w + y·sin w, with z ignored. Example: w = π/2 makes
        // the key y, so points sort by ascending y; points with equal keys have no set order.
        double cx = Math.Cos(w), cy = Math.Sin(w);
        Pts(p).Items.Sort((a, b) => (a.x * cx + a.y * cy).CompareTo(b.x * cx + b.y * cy));
    }

    /// <summary>
    /// Builds a fresh ArrayList of copied Point3d values; an unbound pointer gives an empty list.
    /// </summary>
    internal unsafe static void ReadPoint3dList(ref ArrayList to, CBravatecPoint3dArray* from)
    {
        to = new ArrayList();
        foreach (var p in Pts(from).Items)
            to.Add(new Point3d(p));
    }

    // Element copy and destruction of the record structs.
    internal unsafe static void ddz(BravatecBuffer* dest, BravatecBuffer* src) => VertexListAssign(dest, src);
    internal unsafe static void ddy(BravatecBuffer* obj) { }
    /// <summary>
    /// Binds dest to the same string as src, or to null when src holds none.
    /// </summary>
    internal unsafe static void dco(CBravatecString* dest, CBravatecString* src) => Bind(dest, Obj<string>(src));
    internal unsafe static void dfs(CBravatecString* obj) { }

    #endregion

    #region Strings

    /// <summary>
    /// Returns a copy of the bound array, so changes to the result do not reach the record; an
    /// unbound pointer yields an empty array.
    /// </summary>
    internal unsafe static void ReadStringArray(ref string[] to, NativeRecord24L* from)
    {
        var l = Obj<string[]>(from);
        to = l == null ? new string[0] : (string[])l.Clone();
    }

    /// <summary>A string list record that the reader above hands back as string[].</summary>
    internal unsafe static NativeRecord24L* StringList(string[] items)
        => (NativeRecord24L*)Bind(NewNative(24), items ?? new string[0]);

    /// <summary>Zero-terminated UTF-16 copy that lives as long as the program (names, labels).</summary>
    private static readonly Dictionary<string, IntPtr> s_strings = new Dictionary<string, IntPtr>();

    /// <summary>
    /// Each distinct string is copied once into unmanaged memory, and every later equal string gets
    /// the same address back; null gives null. Callers share the block, so it must not be written
    /// to or freed.
    /// </summary>
    internal unsafe static char* CStr(string s)
    {
        if (s == null)
            return null;
        lock (s_strings)
        {
            IntPtr p;
            if (!s_strings.TryGetValue(s, out p))
                s_strings[s] = p = Marshal.StringToHGlobalUni(s);
            return (char*)p;
        }
    }

    #endregion
}
