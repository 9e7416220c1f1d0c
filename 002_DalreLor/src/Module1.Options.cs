/*
 * Reads and writes boolean option flags stored as single bytes inside a TransformationOptions
 * block, addressed through OptAt by option number (0 to 10) and group. Each accessor family
 * handles one option. The overload without a tag uses the default group, an Align tag selects
 * group 1 and a Reflect tag group 2. Setters store 1 or 0, and getters treat any non-zero byte as
 * true. The tag argument only picks the overload; its value is never read.
 */
using priberen.data;

/// <summary>Option flags of the transformation options block: byte 0 is InitialFocus, then one
/// byte per option and group (default, align, reflect).</summary>
internal partial class Module1
{
    /// <summary>
    /// The offset is 8 + opt × 3 + grp, so each option takes three consecutive bytes after the
    /// first 8 bytes of the block, in the order default, align, reflect. Example: option 2 in the
    /// align group is byte 8 + 6 + 1 = 15. The highest offset used here is option 10, group 0, byte
    /// 38.
    /// </summary>
    private unsafe static byte* OptAt(TransformationOptions* p, int opt, int grp) => (byte*)p + 8 + opt * 3 + grp;

    /// <summary>Cleans the block up before it is freed.</summary>
    internal unsafe static void cbk(TransformationOptions* p)
    {
    }


    /// <summary>
    /// Option 0: the Align setter writes byte 9 and the plain setter byte 8; the getters read byte
    /// 9 (Align), 10 (Reflect) or 8.
    /// </summary>
    internal unsafe static void cja(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 0, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cja(TransformationOptions* p, bool value) => *OptAt(p, 0, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cja(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 0, 1) != 0;
    /// <summary>
    /// Group 2 is read here but written by none of the setters above.
    /// </summary>
    internal unsafe static bool cja(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 0, 2) != 0;
    internal unsafe static bool cja(TransformationOptions* p) => *OptAt(p, 0, 0) != 0;

    /// <summary>
    /// Option 1 uses bytes 11 (default), 12 (align) and 13 (reflect).
    /// </summary>
    internal unsafe static void cjh(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 1, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjh(TransformationOptions* p, bool value) => *OptAt(p, 1, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjh(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 1, 1) != 0;
    internal unsafe static bool cjh(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 1, 2) != 0;
    internal unsafe static bool cjh(TransformationOptions* p) => *OptAt(p, 1, 0) != 0;

    /// <summary>
    /// Option 2 uses bytes 14, 15 and 16.
    /// </summary>
    internal unsafe static void cjk(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 2, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjk(TransformationOptions* p, bool value) => *OptAt(p, 2, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjk(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 2, 1) != 0;
    internal unsafe static bool cjk(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 2, 2) != 0;
    internal unsafe static bool cjk(TransformationOptions* p) => *OptAt(p, 2, 0) != 0;

    /// <summary>
    /// Option 3 uses bytes 17, 18 and 19.
    /// </summary>
    internal unsafe static void cjl(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 3, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjl(TransformationOptions* p, bool value) => *OptAt(p, 3, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjl(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 3, 1) != 0;
    internal unsafe static bool cjl(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 3, 2) != 0;
    internal unsafe static bool cjl(TransformationOptions* p) => *OptAt(p, 3, 0) != 0;

    /// <summary>
    /// Option 4 uses bytes 20, 21 and 22.
    /// </summary>
    internal unsafe static void cjm(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 4, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjm(TransformationOptions* p, bool value) => *OptAt(p, 4, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjm(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 4, 1) != 0;
    internal unsafe static bool cjm(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 4, 2) != 0;
    internal unsafe static bool cjm(TransformationOptions* p) => *OptAt(p, 4, 0) != 0;

    /// <summary>
    /// Option 5 uses bytes 23, 24 and 25.
    /// </summary>
    internal unsafe static void cjn(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 5, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjn(TransformationOptions* p, bool value) => *OptAt(p, 5, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjn(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 5, 1) != 0;
    internal unsafe static bool cjn(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 5, 2) != 0;
    internal unsafe static bool cjn(TransformationOptions* p) => *OptAt(p, 5, 0) != 0;

    /// <summary>
    /// Option 6 uses bytes 26, 27 and 28.
    /// </summary>
    internal unsafe static void cjo(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 6, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjo(TransformationOptions* p, bool value) => *OptAt(p, 6, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjo(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 6, 1) != 0;
    internal unsafe static bool cjo(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 6, 2) != 0;
    internal unsafe static bool cjo(TransformationOptions* p) => *OptAt(p, 6, 0) != 0;

    /// <summary>
    /// Option 7 uses bytes 29, 30 and 31.
    /// </summary>
    internal unsafe static void cjp(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 7, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjp(TransformationOptions* p, bool value) => *OptAt(p, 7, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjp(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 7, 1) != 0;
    internal unsafe static bool cjp(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 7, 2) != 0;
    internal unsafe static bool cjp(TransformationOptions* p) => *OptAt(p, 7, 0) != 0;

    /// <summary>
    /// Option 8 uses bytes 32, 33 and 34.
    /// </summary>
    internal unsafe static void cjq(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 8, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjq(TransformationOptions* p, bool value) => *OptAt(p, 8, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjq(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 8, 1) != 0;
    internal unsafe static bool cjq(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 8, 2) != 0;
    internal unsafe static bool cjq(TransformationOptions* p) => *OptAt(p, 8, 0) != 0;

    /// <summary>
    /// Option 9 uses bytes 35, 36 and 37.
    /// </summary>
    internal unsafe static void cjr(TransformationOptions* p, Categories.Align tag, bool value) => *OptAt(p, 9, 1) = value ? (byte)1 : (byte)0;
    internal unsafe static void cjr(TransformationOptions* p, bool value) => *OptAt(p, 9, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool cjr(TransformationOptions* p, Categories.Align tag) => *OptAt(p, 9, 1) != 0;
    internal unsafe static bool cjr(TransformationOptions* p, Categories.Reflect tag) => *OptAt(p, 9, 2) != 0;
    internal unsafe static bool cjr(TransformationOptions* p) => *OptAt(p, 9, 0) != 0;

    /// <summary>
    /// Option 10 has only a default-group accessor, at byte 38; bytes 39 and 40 are not touched by
    /// these accessors.
    /// </summary>
    internal unsafe static void ciy(TransformationOptions* p, bool value) => *OptAt(p, 10, 0) = value ? (byte)1 : (byte)0;
    internal unsafe static bool ciy(TransformationOptions* p) => *OptAt(p, 10, 0) != 0;
}
