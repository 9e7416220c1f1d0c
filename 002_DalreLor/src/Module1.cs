/*
 * Marshals values between managed objects and native records. Read* methods allocate a fresh
 * managed array or object sized from the native element count and fill it, while Write* methods
 * prepare the native target and copy managed values into it. The TryGet* family checks a data key
 * with IsStringKey, looks the item up with ebc, and hands extraction to dcx, dix or ezj. Release*
 * and Allocate* helpers manage native lifetimes: they zero owning pointer slots before freeing and
 * choose an allocator by byte size. The last group drives module start-up and shutdown through
 * shared static flags such as bmt, bmz and bmw, which RunExitCallbacks clears so
 * ShouldRunNativeStartup can return true again.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using System.Drawing.Imaging;
using BRAVATEC;
#pragma warning disable CA2001, CA1018, CS8669, CA1018, CS9107, CS8509, CS9042, CS8981, CS0105, CA1416
internal partial class Module1
{
    /// <summary>
    /// Compares two native strings without regard to case, taking untyped pointers so it fits a
    /// C-style comparator; _wcsicmp returns a negative, zero or positive value, for example "abc"
    /// against "ABD" gives a negative result.
    /// </summary>
    internal unsafe static int CompareNativeStrings(void* p1, void* p2)
        => _wcsicmp(dgf((CBravatecString*)p1), dgf((CBravatecString*)p2));
    
    /// <summary>
    /// Converts a DateTime to whole seconds since the Unix epoch and clamps anything earlier to 0;
    /// a UTC value exactly one day after the epoch gives 86400.
    /// </summary>
    internal static long ToUnixSeconds(DateTime date)
    {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Only Local values are shifted to UTC; Utc and Unspecified values are used as they
            // are, so an Unspecified value is read as if it were already UTC.
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();

            // The cast truncates the double TotalSeconds toward zero, so 1.9 seconds after the
            // epoch yields 1; earlier dates return 0 rather than a negative count.
            return date < epoch ? 0 : (long)(date - epoch).TotalSeconds;
    }

    /// <summary>
    /// Inverse of ToUnixSeconds, returning local time; a negative input yields a date before the
    /// epoch, which ToUnixSeconds would map back to 0 instead of the same value.
    /// </summary>
    internal static DateTime FromUnixSeconds(long timestamp)
    {
            DateTime val = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            val = val.AddSeconds(timestamp);
            // Because the result is Local and ToUnixSeconds converts Local back to UTC, any
            // non-negative whole-second value survives a round trip unchanged.
            return val.ToLocalTime();
    }

    /// <summary>
    /// Copies both halves of a managed name into native slots 0 and 1; a null source leaves the
    /// target untouched rather than clearing it.
    /// </summary>
    internal unsafe static void CopyNameToNative(CAdsName* to, DalreLor.Ename from)
    {
            if (from != null)
            {
                *dfo(to, 0) = from.e0;
                *dfo(to, 1) = from.e1;
            }
    }

    /// <summary>
    /// Always replaces the caller's reference with a new instance built from dfk(from), discarding
    /// whatever to held before.
    /// </summary>
    internal unsafe static void ReadNameFromNative(ref DalreLor.Ename to, CAdsName* from)
    {
            to = new DalreLor.Ename(dfk(from));
    }

    /// <summary>
    /// Produces local time through FromUnixSeconds and hands it back in the same ref-output form as
    /// the other Read* helpers.
    /// </summary>
    internal static void ReadTimestamp(ref DateTime to, long from)
    {
            DateTime val = FromUnixSeconds(from);
            to = val;
    }

    /// <summary>
    /// czg(to, 0u) is called before the source is checked, so the target is touched even when from
    /// is null; names are then copied in index order.
    /// </summary>
    internal unsafe static void WriteNameArray(NativeRecord24N* to, DalreLor.Ename[] from)
    {
            czg(to, 0u);
            if (from != null)
            {
                for (int i = 0; i < from.GetLength(0); i++)
                {
                    DalreLor.Ename from2 = from[i];
                    // Copying stops at the first null element, and later entries are not written
                    // even if they are non-null, so [a, null, b] writes only a.
                    if (from2 == null)
                        break;
                    CopyNameToNative(eyz(to, i), from2);
                }
            }
    }

    /// <summary>
    /// Allocates exactly czh(from) elements and fills each slot with a new name built from the
    /// native entry; a zero count gives an empty array, never null.
    /// </summary>
    internal unsafe static void ReadNameArray(ref DalreLor.Ename[] to, NativeRecord24N* from)
    {
            to = new DalreLor.Ename[(int)czh(from)];
            uint num = 0u;
            // The guard matters because a do-while body runs at least once and would otherwise
            // index slot 0 of an empty array.
            if (0u < czh(from))
            {
                do
                {
                    CAdsName* ptr = czi(from, (int)num);
                    ref DalreLor.Ename reference = ref to[(int)num];
                    reference = new DalreLor.Ename(dfk(ptr));
                    num++;
                }
                while (num < czh(from));
            }
    }

    /// <summary>
    /// new string(char*) copies the characters, so the managed result does not depend on the native
    /// buffer afterwards.
    /// </summary>
    internal unsafe static void ReadString(ref string to, CBravatecString* from)
    {
            to = new string(dgf(from));
    }

    /// <summary>
    /// Converts each native value to a boxed managed object chosen by the type code from dff. Codes
    /// 5001, 5003/5010, 5005/5020 and 5006 each map to their own conversion, and any other code
    /// leaves a null slot, so the result always has cze(from) entries.
    /// </summary>
    internal unsafe static void ReadDataValues(ref object[] to, NativeRecord24H* from)
    {
            to = new object[(int)cze(from)];
            uint num = 0u;
            if (0u < cze(from))
            {
                do
                {
                    // The code is narrowed to short before matching; for example, an entry with
                    // code 5020 becomes a managed string through dfe, the same as 5005.
                    switch ((short)dff(czf(from, (int)num)))
                    {
                        default:
                            to[(int)num] = null;
                            break;
                        case 5001:
                            to[(int)num] = dfc(czf(from, (int)num));
                            break;
                        case 5003:
                        case 5010:
                            to[(int)num] = dfd(czf(from, (int)num));
                            break;
                        case 5005:
                        case 5020:
                            to[(int)num] = new string(dfe(czf(from, (int)num)));
                            break;
                        case 5006:
                            to[(int)num] = new DalreLor.Ename(dfb(czf(from, (int)num)));
                            break;
                    }
                    num++;
                }
                while (num < cze(from));
            }
    }

    /// <summary>
    /// Calls dfa on the target first, then writes each managed string into slot i. A null array
    /// leaves only the dfa effect, and a null element goes through dca with 0 instead of boj, so
    /// native positions stay aligned with the source indices.
    /// </summary>
    internal unsafe static void WriteStringArray(NativeRecord24L* to, string[] from)
    {
            dfa(to);
            if (from != null)
            {
                for (int i = 0; i < from.GetLength(0); i++)
                {
                    if (from[i] == null)
                    {
                        dca(ezi(to, i), 0L);
                    }
                    else
                    {
                        boj(ezi(to, i), from[i]);
                    }
                }
            }
    }

    /// <summary>
    /// Reads dae(from) native strings into a new managed array of that length, one new managed
    /// string per slot; an empty source gives an empty array.
    /// </summary>
    internal unsafe static void ReadStringArray(ref string[] to, NativeRecord24L* from)
    {
            to = new string[(int)dae(from)];
            uint num = 0u;
            if (0u < dae(from))
            {
                do
                {
                    CBravatecString* cString = daf(from, (int)num);
                    ref string reference = ref to[(int)num];
                    reference = new string(dgf(cString));
                    num++;
                }
                while (num < dae(from));
            }
    }

    /// <summary>
    /// Builds the outer array from dac(from) and leaves each row to ReadStringArray, which
    /// allocates the inner array itself, so every row is non-null even when it is empty.
    /// </summary>
    internal unsafe static void ReadStringJaggedArray(ref string[][] to, NativeRecord24A* from)
    {
            to = new string[(int)dac(from)][];
            uint num = 0u;
            if (0u < dac(from))
            {
                do
                {
                    ReadStringArray(ref to[(int)num], dad(from, (int)num));
                    num++;
                }
                while (num < dac(from));
            }
    }

    /// <summary>
    /// Unlike WriteNameArray, a null source returns before dev(to, 0u) runs, so the target is left
    /// as it was; otherwise each value is stored through the element pointer from czy.
    /// </summary>
    internal unsafe static void WriteDoubleArray(NativeRecord24T* to, double[] from)
    {
            if (from != null)
            {
                dev(to, 0u);
                for (int i = 0; i < from.GetLength(0); i++)
                {
                    *czy(to, i) = from[i];
                }
            }
    }

    /// <summary>
    /// Copies deu(from) doubles one at a time, through the element pointer from ezg, into a new
    /// array of the same length.
    /// </summary>
    internal unsafe static void ReadDoubleArray(ref double[] to, NativeRecord24T* from)
    {
            to = new double[(int)deu(from)];
            uint num = 0u;
            if (0u < deu(from))
            {
                do
                {
                    double* ptr = ezg(from, (int)num);
                    ref double reference = ref to[(int)num];
                    reference = *ptr;
                    num++;
                }
                while (num < deu(from));
            }
    }

    /// <summary>
    /// A null outer array skips des entirely; otherwise rows go through WriteDoubleArray in order
    /// until the first null row, so [r0, null, r2] writes only r0.
    /// </summary>
    internal unsafe static void WriteDoubleJaggedArray(NativeRecord24D* to, double[][] from)
    {
            if (from != null)
            {
                des(to, 0u);
                for (int i = 0; i < from.GetLength(0); i++)
                {
                    double[] from2 = from[i];
                    if (from2 == null)
                        break;
                    WriteDoubleArray(ezf(to, i), from2);
                }
            }
    }

    /// <summary>
    /// Takes the outer length from dem(from); each row is filled by ReadDoubleArray, which
    /// allocates it, so no row is left null.
    /// </summary>
    internal unsafe static void ReadDoubleJaggedArray(ref double[][] to, NativeRecord24D* from)
    {
            to = new double[(int)dem(from)][];
            uint num = 0u;
            if (0u < dem(from))
            {
                do
                {
                    ReadDoubleArray(ref to[(int)num], czv(from, (int)num));
                    num++;
                }
                while (num < dem(from));
            }
    }

    /// <summary>
    /// Follows the same rules as WriteDoubleArray: a null source skips del(to, 0u), otherwise each
    /// int is stored through czz at its own index.
    /// </summary>
    internal unsafe static void WriteIntArray(NativeRecord24U* to, int[] from)
    {
            if (from != null)
            {
                del(to, 0u);
                for (int i = 0; i < from.GetLength(0); i++)
                {
                    *czz(to, i) = from[i];
                }
            }
    }

    /// <summary>
    /// Copies dek(from) ints into a new array of that length through the per-element pointer from
    /// ezh.
    /// </summary>
    internal unsafe static void ReadIntArray(ref int[] to, NativeRecord24U* from)
    {
            to = new int[(int)dek(from)];
            uint num = 0u;
            if (0u < dek(from))
            {
                do
                {
                    int* ptr = ezh(from, (int)num);
                    ref int reference = ref to[(int)num];
                    reference = *ptr;
                    num++;
                }
                while (num < dek(from));
            }
    }

    /// <summary>
    /// Reads a jagged array on top of ReadIntArray: the outer size comes from czw, and the inner
    /// call allocates each row.
    /// </summary>
    internal unsafe static void ReadIntJaggedArray(ref int[][] to, NativeRecord24E* from)
    {
            to = new int[(int)czw(from)][];
            uint num = 0u;
            if (0u < czw(from))
            {
                do
                {
                    ReadIntArray(ref to[(int)num], czx(from, (int)num));
                    num++;
                }
                while (num < czw(from));
            }
    }

    /// <summary>
    /// Replaces to with a new managed VertexArray built from the native pointer through its pointer
    /// constructor.
    /// </summary>
    internal unsafe static void ReadVertexArray(ref DalreLor.VertexArray to, CBravatecVertexArray* from)
    {
            to = new DalreLor.VertexArray(from);
    }

    /// <summary>
    /// Creates an empty managed container and stores one VertexArray per native entry with
    /// setVertexArrayAt at the same index, so result index i matches native entry i of ded(from).
    /// </summary>
    internal unsafe static void ReadVertex2Array(ref DalreLor.Vertex2Array to, BravatecBuffer* from)
    {
            to = new DalreLor.Vertex2Array();
            uint num = 0u;
            if (0u < ded(from))
            {
                do
                {
                    CBravatecVertexArray* from2 = czr(from, (int)num);
                    DalreLor.VertexArray obj = new DalreLor.VertexArray(from2);
                    to.setVertexArrayAt((int)num, obj);
                    num++;
                }
                while (num < ded(from));
            }
    }

    /// <summary>
    /// Reads three levels: ReadVertex2Array converts each native entry at index i, and
    /// setVertex2ArrayAt stores the result at i.
    /// </summary>
    internal unsafe static void ReadVertex3Array(ref DalreLor.Vertex3Array to, NativeRecord24B* from)
    {
            to = new DalreLor.Vertex3Array();
            DalreLor.Vertex2Array to2 = null;
            uint num = 0u;
            if (0u < ddw(from))
            {
                do
                {
                    // to2 is cleared on every pass, and ReadVertex2Array assigns a new object in
                    // any case, so each index receives its own distinct row.
                    to2 = null;
                    BravatecBuffer* from2 = czq(from, (int)num);
                    ReadVertex2Array(ref to2, from2);
                    to.setVertex2ArrayAt((int)num, to2);
                    num++;
                }
                while (num < ddw(from));
            }
    }

    internal unsafe static void ReadVertexArrayEx(ref DalreLor.VertexArrayEx to, CBravatecVertexArrayEx* from)
    {
            to = new DalreLor.VertexArrayEx(from);
    }

    /// <summary>
    /// Unlike ReadVertex2Array, entries go straight into NativeVertexListEx: each native entry is
    /// wrapped in a managed VertexArrayEx, and its op_Implicit result is passed to ddn together
    /// with the slot ezc returns for index i.
    /// </summary>
    internal unsafe static void ReadVertex2ArrayEx(ref DalreLor.Vertex2ArrayEx to, NativeRecord24M* from)
    {
            to = new DalreLor.Vertex2ArrayEx();
            uint num = 0u;
            if (0u < ddo(from))
            {
                do
                {
                    CBravatecVertexArrayEx* from2 = czp(from, (int)num);
                    DalreLor.VertexArrayEx vertexArrayEx = new DalreLor.VertexArrayEx(from2);
                    ddn(ezc(to.NativeVertexListEx, (int)num), vertexArrayEx.op_Implicit());
                    num++;
                }
                while (num < ddo(from));
            }
    }

    /// <summary>
    /// Mirrors ReadVertex3Array for the extended types, converting each row with ReadVertex2ArrayEx
    /// and storing it at the same index.
    /// </summary>
    internal unsafe static void ReadVertex3ArrayEx(ref DalreLor.Vertex3ArrayEx to, NativeRecord24C* from)
    {
            to = new DalreLor.Vertex3ArrayEx();
            DalreLor.Vertex2ArrayEx to2 = null;
            uint num = 0u;
            if (0u < ddk(from))
            {
                do
                {
                    to2 = null;
                    NativeRecord24M* from2 = czo(from, (int)num);
                    ReadVertex2ArrayEx(ref to2, from2);
                    to.setVertex2ArrayExAt((int)num, to2);
                    num++;
                }
                while (num < ddk(from));
            }
    }

    /// <summary>
    /// Writes the three coordinates through ddi; a null managed point leaves the native point
    /// unchanged.
    /// </summary>
    internal unsafe static void WritePoint3d(CBravatecPoint3d* to, DalreLor.Point3d from)
    {
            if (from != null)
            {
                ddi(to, from.x, from.y, from.z);
            }
    }

    /// <summary>
    /// Reads coordinate indices 0, 1 and 2 through dga into a new managed point.
    /// </summary>
    internal unsafe static void ReadPoint3d(ref DalreLor.Point3d to, CBravatecPoint3d* from)
    {
            to = new DalreLor.Point3d(dga(from, 0), dga(from, 1), dga(from, 2));
    }

    /// <summary>
    /// The count is read again from ddh on every iteration, through a cast of the point array;
    /// points are appended in order, so result index i matches native index i.
    /// </summary>
    internal unsafe static void ReadPoint3dArray(ref DalreLor.Point3dArray to, CBravatecPoint3dArray* from)
    {
            to = new DalreLor.Point3dArray();
            for (int i = 0; i < ddh((CBravatecArray*)from); i++)
            {
                to.append(new DalreLor.Point3d(dde(from, i)));
            }
    }

    /// <summary>
    /// Performs the same conversion as ReadPoint3dArray but into an untyped ArrayList whose
    /// capacity is preset to the count, so appending does not regrow it.
    /// </summary>
    internal unsafe static void ReadPoint3dList(ref ArrayList to, CBravatecPoint3dArray* from)
    {
            to = new ArrayList(ddh((CBravatecArray*)from));
            for (int i = 0; i < ddh((CBravatecArray*)from); i++)
            {
                to.Add(new DalreLor.Point3d(dde(from, i)));
            }
    }

    /// <summary>
    /// A null source skips czk(to, 0u); otherwise every managed array, null entries included, is
    /// passed to boj with the slot from eza, unlike the Write* helpers that stop at the first null.
    /// </summary>
    internal unsafe static void WritePoint3dArrays(NativeRecord24K* to, DalreLor.Point3dArray[] from)
    {
            if (from != null)
            {
                czk(to, 0u);
                for (int i = 0; i < from.GetLength(0); i++)
                {
                    boj(eza(to, i), from[i]);
                }
            }
    }

    /// <summary>
    /// Allocates czl(from) slots and fills each with ReadPoint3dArray, which creates a new managed
    /// array per slot.
    /// </summary>
    internal unsafe static void ReadPoint3dArrays(ref DalreLor.Point3dArray[] to, NativeRecord24K* from)
    {
            to = new DalreLor.Point3dArray[(int)czl(from)];
            uint num = 0u;
            if (0u < czl(from))
            {
                do
                {
                    CBravatecPoint3dArray* from2 = czm(from, (int)num);
                    ReadPoint3dArray(ref to[(int)num], from2);
                    num++;
                }
                while (num < czl(from));
            }
    }

    /// <summary>
    /// Runs dco on the pointer reinterpreted as a native string and returns the same pointer, so
    /// the call can be used inline; ReleaseDataSt runs dfs on the same reinterpretation.
    /// </summary>
    internal unsafe static DalreLor.data_st* AcquireDataSt(DalreLor.data_st* a)
    {
            dco((CBravatecString*)a);
            return a;
    }

    internal unsafe static void ReleaseDataSt(DalreLor.data_st* a)
    {
            dfs((CBravatecString*)a);
    }

    /// <summary>
    /// Uses the same pattern as AcquireDataSt for item records; ReleaseDeDataPointer applies dfs to
    /// this type before freeing it.
    /// </summary>
    internal unsafe static ItemBlock.ItemInfo* AcquireDeData(ItemBlock.ItemInfo* a)
    {
            dco((CBravatecString*)a);
            return a;
    }

    /// <summary>
    /// Returns true only for a non-null key whose dff type is keyString or keyDxfString; each
    /// TryGet* helper checks this first, so keys of other types are rejected before any lookup.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsStringKey(CBravatecDataKey* pKey)
    {
            if (pKey == null)
            {
                return false;
            }
            int num;
            if (dff(pKey) != CBravatecDataKey.keyType.keyString && dff(pKey) != CBravatecDataKey.keyType.keyDxfString)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            return (byte)num != 0;
    }

    /// <summary>
    /// Builds a resbuf chain from the last entry to the first: each step passes the chain built so
    /// far to daj as its second argument. With three entries, index 2 is handled first, then 1,
    /// then 0, and the value returned is the one produced for index 0.
    /// </summary>
    internal unsafe static resbuf* ConvertVertex2ToResbuf(BravatecBuffer* a)
    {
            int num = 0;
            resbuf* result = null;
            // A zero count gives -1 here, so the loop is skipped and null is returned.
            num = (int)ded(a) - 1;
            if (num >= 0)
            {
                do
                {
                    result = daj(dai(dah(czr(a, num))), result);
                    num--;
                }
                while (num >= 0);
            }
            return result;
    }

    /// <summary>
    /// Nested form of ConvertVertex2ToResbuf: ConvertVertex2ToResbuf first turns each entry into a
    /// chain, which dai then wraps and daj joins, again walking backward so the result is the node
    /// for index 0.
    /// </summary>
    internal unsafe static resbuf* ConvertVertex3ToResbuf(NativeRecord24B* a)
    {
            int num = 0;
            resbuf* result = null;
            num = (int)ddw(a) - 1;
            if (num >= 0)
            {
                do
                {
                    result = daj(dai(ConvertVertex2ToResbuf(czq(a, num))), result);
                    num--;
                }
                while (num >= 0);
            }
            return result;
    }

    /// <summary>
    /// Builds the same backward chain over czl(a) point arrays: each entry goes through dah and dai
    /// before daj joins it, and an empty source returns null.
    /// </summary>
    internal unsafe static resbuf* ConvertPoint3dArraysToResbuf(NativeRecord24K* a)
    {
            int num = 0;
            resbuf* result = null;
            num = (int)czl(a) - 1;
            if (num >= 0)
            {
                do
                {
                    result = daj(dai(dah(czm(a, num))), result);
                    num--;
                }
                while (num >= 0);
            }
            return result;
    }

    /// <summary>
    /// Takes ownership from the slot. The slot is zeroed before cleanup, so the caller's pointer is
    /// not left pointing at freed memory; dfs then runs and delete frees the 32-byte record. A null
    /// slot does nothing.
    /// </summary>
    internal unsafe static void ReleaseDeDataPointer(ItemBlock.ItemInfo** p)
    {
            ItemBlock.ItemInfo* ptr = *p;
            if (ptr != null)
            {
                ItemBlock.ItemInfo* ptr2 = ptr;
                *(long*)p = 0L;
                if (ptr2 != null)
                {
                    dfs((CBravatecString*)ptr2);
                    delete(ptr2, 32uL);
                }
            }
    }

    /// <summary>
    /// Each small allocation in this file passes through here, calling deo with a count of 1 and
    /// the byte size.
    /// </summary>
    internal unsafe static void* AllocateMemory(ulong nSize)
    {
            return deo(1uL, nSize);
    }

    /// <summary>
    /// Builds a backward chain over ddo(a) extended vertex arrays, with the same shape as
    /// ConvertVertex2ToResbuf.
    /// </summary>
    internal unsafe static resbuf* ConvertVertexArrayExToResbuf(NativeRecord24M* a)
    {
            int num = 0;
            resbuf* result = null;
            num = (int)ddo(a) - 1;
            if (num >= 0)
            {
                do
                {
                    result = daj(dai(dah(czp(a, num))), result);
                    num--;
                }
                while (num >= 0);
            }
            return result;
    }

    /// <summary>
    /// Returns false for a null item without calling dcx; otherwise passes val reinterpreted as
    /// int* together with the key and returns what dcx returns.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TrySetDataItemValue(CBravatecDataItem* pItem, CBravatecDataKey* pKey, Bravatec.lUnit* val)
    {
            bool result;
            if (pItem == null)
            {
                result = false;
            }
            else
            {
                result = dcx(pItem, (int*)val, pKey);
            }
            return result;
    }

    /// <summary>
    /// Runs dge on the record reinterpreted as a native point.
    /// </summary>
    internal unsafe static void ReleaseStatics(Statics* a)
    {
            dge((CBravatecPoint3d*)a);
    }

    /// <summary>
    /// Runs dfs on the record reinterpreted as a native string.
    /// </summary>
    internal unsafe static void ReleaseScaleDefinition(ScaleDefinition_st* a)
    {
            dfs((CBravatecString*)a);
    }

    internal unsafe static void ReleaseNamedScale(NamedScale_st* a)
    {
            dfs((CBravatecString*)a);
    }

    /// <summary>
    /// Needs a string-typed key and an item found by ebc; if either check fails it returns false
    /// without touching val, otherwise dix fills val and its result is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetVertexArrayExData(CBravatecDataKey* pKey, NativeRecord24M* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }

            return dix(ptr, null, val);
    }

    /// <summary>
    /// Returns true only for a non-null key whose dff type is keyObjId or keyInt32; a null key
    /// returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsIntegerKey(CBravatecDataKey* pKey)
    {
            if (pKey == null)
            {
                return false;
            }
            int num;
            if (dff(pKey) != CBravatecDataKey.keyType.keyObjId && dff(pKey) != CBravatecDataKey.keyType.keyInt32)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            return (byte)num != 0;
    }

    /// <summary>
    /// Passes a null key pointer as the third argument to dcx, unlike TrySetDataItemValue, which
    /// passes the key through.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetDoubleData(CBravatecDataKey* pKey, double* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Follows the same two checks as TryGetDoubleData; val is written only when both pass and dcx
    /// is reached.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetIntData(CBravatecDataKey* pKey, int* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// A false return can come from the key type, a missing item or dcx itself, and the caller
    /// cannot tell which.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetBoolData(CBravatecDataKey* pKey, bool* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// val must point at an existing native string, because dcx writes into it rather than
    /// allocating one.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetStringData(CBravatecDataKey* pKey, CBravatecString* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Same guard sequence, with the native vertex array passed to dcx as the target.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetVertexArrayData(CBravatecDataKey* pKey, CBravatecVertexArray* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Uses dix, like TryGetVertexArrayExData, rather than dcx.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetVertex2ArrayData(CBravatecDataKey* pKey, BravatecBuffer* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }

            return dix(ptr, null, val);
    }

    /// <summary>
    /// Same guard sequence, with the native int list passed to dcx as the target.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetIntArrayData(CBravatecDataKey* pKey, NativeRecord24U* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Same guard sequence, with the native double list passed to dcx as the target.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetDoubleArrayData(CBravatecDataKey* pKey, NativeRecord24T* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Same guard sequence, with the native string list passed to dcx as the target.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetStringArrayData(CBravatecDataKey* pKey, NativeRecord24L* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Same guard sequence, with a 16-bit target passed to dcx.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetShortData(CBravatecDataKey* pKey, short* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, val, (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// The name pointer goes through dfg before dcx, instead of being passed directly as in the
    /// numeric getters.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetNameData(CBravatecDataKey* pKey, CAdsName* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = dcx(ptr, dfg(val), (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Uses dix with a null second argument, like the other dix-based getters.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetColorData(CBravatecDataKey* pKey, CBravatecColor* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }

            return dix(ptr, null, val);
    }

    /// <summary>
    /// The point and vector getters call ezj instead of dcx, with the point target adapted by dig.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetPoint3dData(CBravatecDataKey* pKey, CBravatecPoint3d* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = ezj(ptr, dig(val), (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Same as TryGetPoint3dData, but the vector target is adapted by dih.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetVector3dData(CBravatecDataKey* pKey, CBravatecVector3d* val)
    {
            if (!IsStringKey(pKey))
            {
                return false;
            }
            CBravatecDataItem* ptr = ebc(pKey);
            if (ptr == null)
            {
                return false;
            }
            bool result = ezj(ptr, dih(val), (CBravatecDataKey*)0);
            return result;
    }

    /// <summary>
    /// Calls dij on vl only when dil(vl) is true and dik(vl, hzv) is false, then returns vl so
    /// calls can be nested.
    /// </summary>
    internal unsafe static CBravatecVertexArray* NormalizeVertexArray(CBravatecVertexArray* vl, CBravatecVector3d* hzv)
    {
            if (dil(vl) && !dik(vl, hzv))
            {
                dij(vl);
            }
            return vl;
    }

    /// <summary>
    /// Zeroes the owner's slot before freeing, so a repeated call sees 0 and does nothing; delete
    /// releases the block with size 8.
    /// </summary>
    internal unsafe static void ReleaseEpData(PointBlock.PointInfo** p)
    {
            ulong num = *(ulong*)p;
            if (num != 0uL)
            {
                ulong value = num;
                *(long*)p = 0L;
                delete(value, 8uL);
            }
    }

    /// <summary>
    /// Clears the slot in the same order, then hands cleanup to bud with argument 1; a null slot
    /// does nothing.
    /// </summary>
    internal unsafe static void ReleaseEmData(MarkerBlock.MarkerInfo** p)
    {
            MarkerBlock.MarkerInfo* ptr = *p;
            if (ptr != null)
            {
                MarkerBlock.MarkerInfo* ptr2 = ptr;
                *(long*)p = 0L;
                if (ptr2 != null)
                {
                    bud(ptr2, 1u);
                }
            }
    }

    /// <summary>
    /// Clears the slot in the same order, then hands cleanup to bue with argument 1.
    /// </summary>
    internal unsafe static void ReleaseElData(ElementBlock.ElementInfo** p)
    {
            ElementBlock.ElementInfo* ptr = *p;
            if (ptr != null)
            {
                ElementBlock.ElementInfo* ptr2 = ptr;
                *(long*)p = 0L;
                if (ptr2 != null)
                {
                    bue(ptr2, 1u);
                }
            }
    }

    /// <summary>
    /// Clears the slot in the same order as ReleaseEpData, then deletes the block with size 28.
    /// </summary>
    internal unsafe static void ReleaseEhData(LinkBlock.LinkInfo** p)
    {
            ulong num = *(ulong*)p;
            if (num != 0uL)
            {
                ulong value = num;
                *(long*)p = 0L;
                delete(value, 28uL);
            }
    }

    /// <summary>
    /// Clears the bits in remove, then ORs in set, so a bit present in both ends up set; for
    /// example flags 0110 with remove 0010 and set 1000 give 1100. Returns a for chaining.
    /// </summary>
    internal unsafe static NrmReleaseFlags* SetReleaseFlags(NrmReleaseFlags* a, uint set, uint remove)
    {
            *(int*)a = (~(int)remove & *(int*)a) | (int)set;
            return a;
    }

    /// <summary>
    /// Maps mode bits to a different layout: bit 1 clear gives 4, bit 2 clear adds 2, bit 8 adds 8
    /// and bit 4 adds 16. For example 0 gives 6, 1 gives 2, 3 gives 0 and 12 gives 30.
    /// </summary>
    internal static int ConvertOpenMode(int _Mode)
    {
            int num = 0;
            int num2;
            if ((_Mode & 1) != 0)
            {
                num2 = num;
            }
            else
            {
                num2 = 4;
            }
            num = num2;
            if ((_Mode & 2) == 0)
            {
                num |= 2;
            }
            if ((_Mode & 8) != 0)
            {
                num |= 8;
            }
            if ((_Mode & 4) != 0)
            {
                num |= 16;
            }
            return num;
    }

    /// <summary>
    /// Returns a fixed bound that ignores a and is one less than the value GetMaxSizeGk returns.
    /// </summary>
    internal unsafe static ulong GetMaxSizeGg(std.gg* a)
    {
            return 9223372036854775806uL;
    }

    /// <summary>
    /// Uses 2 bytes per character; a count above long.MaxValue would overflow the product, so the
    /// size saturates to ulong.MaxValue instead. Sizes of 4096 or more go to bxi, smaller nonzero
    /// sizes to AllocateMemory, and zero returns null: 100 chars need 200 bytes through
    /// AllocateMemory, while 3000 chars need 6000 through bxi.
    /// </summary>
    internal unsafe static char* AllocateCharBuffer(std.gh* a, ulong _Count)
    {
            ulong num = _Count * 2;
            ulong num2;
            if (9223372036854775807uL >= _Count)
            {
                num2 = num;
            }
            else
            {
                num2 = ulong.MaxValue;
            }
            num = num2;
            void* ptr;
            if (num >= 4096)
            {
                ptr = bxi(num);
            }
            else if (num != 0)
            {
                ptr = AllocateMemory(num);
            }
            else
            {
                ptr = null;
            }
            return (char*)ptr;
    }

    internal unsafe static void ReleaseBxtyGl(std.gl._Bxty* a)
    {
    }

    internal unsafe static void ReleaseGi(std.gi* a)
    {
    }

    /// <summary>
    /// Produces the same mapping as ConvertOpenMode bit for bit, so for example 12 gives 30 here
    /// too; keep the two identical if either one changes.
    /// </summary>
    internal static int ConvertOpenModeFlags(int _Mode)
    {
            int num = 0;
            int num2;
            if ((_Mode & 1) != 0)
            {
                num2 = num;
            }
            else
            {
                num2 = 4;
            }
            num = num2;
            if ((_Mode & 2) == 0)
            {
                num |= 2;
            }
            if ((_Mode & 8) != 0)
            {
                num |= 8;
            }
            if ((_Mode & 4) != 0)
            {
                num |= 16;
            }
            return num;
    }

    /// <summary>
    /// Fixed bound, independent of a, equal to long.MaxValue.
    /// </summary>
    internal unsafe static ulong GetMaxSizeGk(std.gk* a)
    {
            return 9223372036854775807uL;
    }

    internal unsafe static void ReleaseBxtyHe(std.he._Bxty* a)
    {
    }

    internal unsafe static void ReleaseGx(std.gx* a)
    {
    }

    internal unsafe static void UnlockSingleLock(CSingleLock* a)
    {
            ebk(a);
    }

    /// <summary>
    /// Clears the slot before cleanup, as the other Release*Data helpers do, then calls bzq with 1.
    /// </summary>
    internal unsafe static void ReleaseHmData(ViewBlock.ViewInfo** p)
    {
            ViewBlock.ViewInfo* ptr = *p;
            if (ptr != null)
            {
                ViewBlock.ViewInfo* ptr2 = ptr;
                *(long*)p = 0L;
                if (ptr2 != null)
                {
                    bzq(ptr2, 1u);
                }
            }
    }

    /// <summary>
    /// Clears the slot in the same order, then calls bzr with 1.
    /// </summary>
    internal unsafe static void ReleaseHnData(NodeBlock.NodeInfo** p)
    {
            NodeBlock.NodeInfo* ptr = *p;
            if (ptr != null)
            {
                NodeBlock.NodeInfo* ptr2 = ptr;
                *(long*)p = 0L;
                if (ptr2 != null)
                {
                    bzr(ptr2, 1u);
                }
            }
    }

    internal unsafe static std.hs* CastToHs(std.hr* a)
    {
            return (std.hs*)a;
    }

    internal unsafe static void DestroyHq(std.hq* a)
    {
            caf(a);
    }

    internal unsafe static int GetMinCharLength(std.hu* a)
    {
            return 0;
    }

    /// <summary>
    /// Returns 6 whatever a is; like GetMinCharLength returning 0 and IsStateDependent returning
    /// false, it does not depend on the object.
    /// </summary>
    internal unsafe static int GetMaxCharLength(std.hu* a)
    {
            return 6;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsStateDependent(std.hu* a)
    {
            return false;
    }

    /// <summary>
    /// Sets *_Mid2 to _First2 so no input is reported as consumed, then returns 0 when the first 16
    /// bits of the state are 0 or 1, and 2 otherwise.
    /// </summary>
    internal unsafe static int ConvertMbState(std.hu* a, _Mbstatet* _State, sbyte* _First2, sbyte* _Last2, sbyte** _Mid2)
    {
            *(long*)_Mid2 = (long)_First2;
            int result;
            if (*(ushort*)_State <= 1)
            {
                result = 0;
            }
            else
            {
                result = 2;
            }
            return result;
    }

    internal unsafe static void DestroyIi(std.ii* a)
    {
            ccl(a);
    }

    internal unsafe static void DestroyIj(std.ij* a)
    {
            ccp(a);
    }

    internal unsafe static std.il* CastToIl(std.ik* a)
    {
            return (std.il*)a;
    }

    internal unsafe static std.io* CastToIo(std.im* a)
    {
            return (std.io*)a;
    }

    /// <summary>
    /// Uses the same scheme at 64 bytes per element; 288230376151711743 is the largest count whose
    /// product fits in 64 bits. 64 elements make exactly 4096 bytes and go to bxi, while 63 make
    /// 4032 and go to AllocateMemory.
    /// </summary>
    internal unsafe static CMessage* AllocateCMessages(std.il* a, ulong _Count)
    {
            ulong num = _Count * 64;
            ulong num2;
            if (288230376151711743uL >= _Count)
            {
                num2 = num;
            }
            else
            {
                num2 = ulong.MaxValue;
            }
            num = num2;
            void* ptr;
            if (num >= 4096)
            {
                ptr = bxi(num);
            }
            else if (num != 0)
            {
                ptr = AllocateMemory(num);
            }
            else
            {
                ptr = null;
            }
            return (CMessage*)ptr;
    }

    internal unsafe static void DestroyTransformationRange(std.ij* a, priberen.data.TransformationType* _First, priberen.data.TransformationType* _Last)
    {
    }

    /// <summary>
    /// Uses 4 bytes per element, with 4611686018427387903 as the largest count that fits; 1024
    /// elements reach 4096 bytes and go to bxi.
    /// </summary>
    internal unsafe static priberen.data.TransformationType* AllocateTransformationTypes(std.io* a, ulong _Count)
    {
            ulong num = _Count * 4;
            ulong num2;
            if (4611686018427387903uL >= _Count)
            {
                num2 = num;
            }
            else
            {
                num2 = ulong.MaxValue;
            }
            num = num2;
            void* ptr;
            if (num >= 4096)
            {
                ptr = bxi(num);
            }
            else if (num != 0)
            {
                ptr = AllocateMemory(num);
            }
            else
            {
                ptr = null;
            }
            return (priberen.data.TransformationType*)ptr;
    }

    internal unsafe static void ReleaseFdScope(priberen.@base.ScopeExit.fd* a)
    {
    }

    internal unsafe static void ReleaseFeScope(priberen.@base.ScopeExit.fe* a)
    {
    }

    /// <summary>
    /// Passes the pointer-sized value stored at a to cik.
    /// </summary>
    internal unsafe static void ReleaseIvPointer(priberen.data.l.__l2.iv* a)
    {
            cik(*(long*)a);
    }

    /// <summary>
    /// Uses 24 bytes per element; 768614336404564650 is the largest count whose product fits. 170
    /// names need 4080 bytes through AllocateMemory, while 171 need 4104 through bxi.
    /// </summary>
    internal unsafe static CAdsName* AllocateCAdsNames(std.hs* a, ulong _Count)
    {
            ulong num = _Count * 24;
            ulong num2;
            if (768614336404564650uL >= _Count)
            {
                num2 = num;
            }
            else
            {
                num2 = ulong.MaxValue;
            }
            num = num2;
            void* ptr;
            if (num >= 4096)
            {
                ptr = bxi(num);
            }
            else if (num != 0)
            {
                ptr = AllocateMemory(num);
            }
            else
            {
                ptr = null;
            }
            return (CAdsName*)ptr;
    }

    internal unsafe static void ReleaseFbScope(priberen.@base.ScopeExit.fb* a)
    {
    }

    internal unsafe static void ReleaseFcScope(priberen.@base.ScopeExit.fc* a)
    {
    }

    internal unsafe static void ReleaseJcPointer(priberen.data.j.__l2.jc* a)
    {
            cik(*(long*)a);
    }

    /// <summary>
    /// Moves the pointer: it reads _Right, zeroes _Right, then stores the value in a and returns a.
    /// Because the read happens first, passing the same pointer as a and _Right keeps the value
    /// instead of losing it to the zeroing.
    /// </summary>
    internal unsafe static std.ig* MoveRequestPointer(std.ig* a, std.ig* _Right)
    {
            priberen.data.TransformationRequest* ptr = *(priberen.data.TransformationRequest**)_Right;
            *(long*)_Right = 0L;
            *(long*)a = (long)ptr;
            return a;
    }

    internal unsafe static void DestroyJd(std.jd* a)
    {
            cio(a);
    }

    internal unsafe static void ReleaseImplInterface(priberen.@base.ScopeExit.ImplInterface* a)
    {
    }

    internal unsafe static void ReleaseTransformationSubStepOptions(priberen.data.TransformationSubStepOptions* a)
    {
    }

    internal unsafe static void ReleaseOperationStepOptions(priberen.data.OperationStepOptions* a)
    {
            clc((priberen.data.StepOptions*)a);
    }

    internal unsafe static void ReleaseUnexpected(priberen.@base.Unexpected* a)
    {
            clo((priberen.@base.fg*)a);
    }

    internal unsafe static void ReleaseJg(priberen.@base.jg* a)
    {
            clo((priberen.@base.fg*)a);
    }

    /// <summary>
    /// Registers cnw with _atexit_m by passing its address as an unmanaged function pointer.
    /// </summary>
    internal unsafe static void RegisterAtExitCallback()
    {
            _atexit_m((delegate*<void>)(&cnw));
    }

    /// <summary>
    /// Always throws and never returns normally, carrying both the primary and the nested
    /// exception.
    /// </summary>
    internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
    {
            throw new g.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws; the caller's message becomes the exception text.
    /// </summary>
    internal static void ThrowModuleLoadFailure(string errorMessage)
    {
            throw new g.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Always throws, keeping innerException as the cause.
    /// </summary>
    internal static void ThrowModuleLoadFailureWithInner(string errorMessage, Exception innerException)
    {
            throw new g.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUninitializer(EventHandler handler)
    {
            g.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false while __scrt_native_dllmain_reason is 0 or 1, and true for any larger value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
            return __scrt_native_dllmain_reason > 1;
    }

    /// <summary>
    /// Ignores cookie and always returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int KeepAliveCookie(void* cookie)
    {
            GC.KeepAlive(int.MaxValue);
            return 0;
    }

    /// <summary>
    /// Returns true when cwz() holds and bmt is false, or when cxa() holds, bmz is false and the
    /// native start-up state is still uninitialized; RunExitCallbacks clears bmt and bmz, so after
    /// it runs this can return true again.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunNativeStartup()
    {
            int num;
            if ((cwz() && !bmt) || (cxa() && !bmz && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized))
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            return (byte)num != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetNativeInitialized()
    {
            return bmr;
    }

    /// <summary>
    /// Each of the following Reset* helpers restores one piece of start-up bookkeeping to its
    /// initial value: counters to 0, bmx to false and the progress fields to NotStarted.
    /// </summary>
    internal static void ResetStartupCounter()
    {
            bmv = 0;
    }

    internal static void ResetShutdownCounter()
    {
            bmm = 0;
    }

    internal static void ResetInitFlag()
    {
            bmx = false;
    }

    internal static void ResetPrimaryProgress()
    {
            bmy = g.Progress.NotStarted;
    }

    internal static void ResetSecondaryProgress()
    {
            bmo = g.Progress.NotStarted;
    }

    internal static void ResetTertiaryProgress()
    {
            bna = g.Progress.NotStarted;
    }

    internal static void ResetQuaternaryProgress()
    {
            bmq = g.Progress.NotStarted;
    }

    /// <summary>
    /// Passes cyb the failure text for this stage, then calls cxd.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void InitializeDefaultAppDomain(g.LanguageSupport* a)
    {
            cyb((SlotBlock*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
            cxd();
    }

    /// <summary>
    /// Passes cyb the failure text for this stage, then registers cxv through
    /// RegisterUninitializer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void RegisterUnloadEvents(g.LanguageSupport* a)
    {
            cyb((SlotBlock*)a, "The C++ module failed to load during registration for the unload events.\n");
            RegisterUninitializer(cxv);
    }

    [SecurityCritical]
    internal static void ExitAppCallback()
    {
            _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears bmt. If bmw is set, it calls _cexit, returns the native
    /// start-up state to uninitialized and clears bmw, so a second call skips _cexit unless bmw is
    /// set again. bmz is cleared either way and 0 is returned.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int RunExitCallbacks(void* cookie)
    {
            _exit_callback();
            bmt = false;
            if (bmw)
            {
                _cexit();
                __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
                bmw = false;
            }
            bmz = false;
            return 0;
    }
}
#pragma warning restore CA2001, CA1018, CS8669, CA1018, CS9107, CS8509, CS9042, CS8981, CS0105, CA1416
