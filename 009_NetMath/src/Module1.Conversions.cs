/*
 * Gathers small static helpers that mostly reinterpret a pointer and forward to another member of
 * the same partial class, returning either that member's result or the pointer they were given so
 * calls can be chained. Several helpers build or compare iterators by reading and writing the
 * 8-byte node pointer stored at the start of the iterator. Others wrap geometry steps: envelope
 * and box expansion, areas, point location, turn visiting, and appending rings. Some of these
 * first call argument-less members in a fixed order before the main call. The rest are
 * relate-matrix and relate-result predicates, constant predicates, empty visitors, and node
 * deletion with an explicit byte size.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Reinterprets the iterator as the other iterator type and reuses GetSlotAddress, so the
    /// result is the stored node pointer plus 32 bytes.
    /// </summary>
    internal unsafe static std.sc* ResolveNodeSlot(std.rh* iterator)
    {
        std.sc* slot = GetSlotAddress((std.rg*)iterator);
        return slot;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsSameValue(std.rg* iterator, std.rg* _Right)
    {
        // Only the first 8 bytes of each iterator are compared, as 64-bit integers, so two
        // iterators count as equal exactly when they hold the same node pointer, whatever else
        // they store.
        bool result = (*(long*)iterator == *(long*)_Right ? 1 : 0) != 0;
        return result;
    }

    internal unsafe static std.sc* GetSlotAddress(std.rg* iterator)
    {
        // Reads the node pointer kept in the iterator's first 8 bytes and offsets it by 32 bytes.
        // For a node at 4096 the slot is at 4128. There is no null check, so a null node yields 32
        // rather than null.
        std.sc* slot = (std.sc*)(*(long*)iterator + unchecked(32L));
        return slot;
    }

    /// <summary>
    /// The node pointer is written into the iterator's first 8 bytes before guw receives the list
    /// pointer. InitVvNode performs the same two steps for a different iterator type.
    /// </summary>
    internal unsafe static std.th* InitIterator(std.th* iterator, std.sw* _Pnode, std.sx* _Plist)
    {
        *(long*)iterator = (long)_Pnode;
        guw((std._Iterator_base0*)iterator, (void*)_Plist);
        return iterator;
    }

    internal unsafe static std.sx* ToSxHandle(std.sf* source)
    {
        // Only the pointer type changes here; the value handed to hjx is the same address as
        // source.
        std.sx* handle = hjx((std.sx*)source);
        return handle;
    }

    internal unsafe static std.tj* ToTjHandle(std.sf* source)
    {
        std.tj* handle = hhc((std.tr*)source);
        return handle;
    }

    internal unsafe static std.ql* ToQlHandle(std.jl* source)
    {
        std.ql* handle = dkg((std.qk*)source);
        return handle;
    }

    /// <summary>
    /// Runs duk on the target viewed as std.jq* and returns the same target pointer, so callers can
    /// chain on it.
    /// </summary>
    internal unsafe static std.qk* ClearAndReturnQk(std.qk* target)
    {
        duk((std.jq*)target);
        std.qk* result = target;
        return result;
    }

    internal unsafe static std.iq* CopyContainerRange(std.iz* source, std.iq* destination)
    {
        std.iq* result;
        long first;
        // The container comes from gux on the source iterator, and the source's first 8 bytes (its
        // node pointer) are read separately. Both are passed to djc, which fills destination.
        std._Container_base0* container = gux((std._Iterator_base0*)source);
        first = *(long*)source;
        djc(destination, first, (std.bj*)container);
        result = destination;
        return result;
    }

    /// <summary>
    /// Has an empty body, so passing it where a visit callback is expected has no effect.
    /// </summary>
    internal unsafe static void NoOpMnVisit(std.mn* owner, std.nl* _Ptr)
    {
    }

    internal unsafe static std.mr* ToMrHandle(std.mh* source)
    {
        std.mr* handle = hjz((std.mr*)source);
        return handle;
    }

    internal unsafe static std.qf* AssignFromLv(std.lv* source, std.qf* destination)
    {
        std.qf* result;
        ulong offset;
        // The container is found by passing the result of jdq through hka. The offset is the
        // 8-byte value at jdw(source), reinterpreted as unsigned, so a negative stored value would
        // become a very large offset.
        std.mt* container = hka(jdq(source));
        offset = (ulong)(*(long*)jdw(source));
        din(destination, offset, (std._Container_base12*)container);
        result = destination;
        return result;
    }

    internal unsafe static std.jh* InsertSideSort(std.jh* target, boost.geometry.detail.overlay.sort_by_side.sn* value, std._Container_base0* container)
    {
        // Forwards to hha with target viewed as std.tm* and returns target unchanged.
        hha((std.tm*)target, value, container);
        return target;
    }

    internal unsafe static std.tn* ToTnHandle(std.sz* source)
    {
        std.tn* handle = hkf((std.tn*)source);
        return handle;
    }

    internal unsafe static std.to* ToToHandle(std.sz* source)
    {
        std.to* handle = hhh((std.tt*)source);
        return handle;
    }

    internal unsafe static std.sl* ToSlHandle(std.qh* source)
    {
        std.sl* handle = jgo((std.tl*)source);
        return handle;
    }

    internal unsafe static std.pk* ToPkHandle(std.ol* source)
    {
        std.pk* handle = jgi((std.pz*)source);
        return handle;
    }

    internal unsafe static std.pm* ToPmHandle(std.om* source)
    {
        std.pm* handle = jgj((std.qb*)source);
        return handle;
    }

    internal unsafe static void AssignDequeRange(std.mf* iterator, std.mq* _Pdeque)
    {
        // Passes the iterator and the deque to guy as base iterator and base container types;
        // AssignOuRange makes the same call.
        guy((std._Iterator_base12*)iterator, (std._Container_base12*)_Pdeque);
    }

    internal unsafe static std.ms* ToMsHandle(std.mh* source)
    {
        std.ms* handle = jge((std.na*)source);
        return handle;
    }

    /// <summary>
    /// Empty visitors for the two 8-byte blocks; the value is not read.
    /// </summary>
    internal unsafe static void NoOpTaVisit(NativeBlock8K* value)
    {
    }

    internal unsafe static void NoOpTbVisit(NativeBlock8J* value)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsValidPoint(priberen.math.ak* point)
    {
        bool result = HasPointFlag(point);
        return result;
    }

    /// <summary>
    /// Returns efg's integer result for p against the two segment points unchanged. Its sign
    /// convention is whatever efg defines.
    /// </summary>
    internal unsafe static int ComputeSideOfSegments(priberen.math.ak* segment_a, priberen.math.ak* segment_b, priberen.math.ak* p)
    {
        int side = efg(segment_a, segment_b, p);
        return side;
    }

    internal unsafe static void PrepareEnvelope(boost.geometry.model.kp* geometry, boost.geometry.model.no* box, boost.geometry.strategy.envelope.ft* strategy)
    {
        // csz and efk run before the envelope is computed, and in this order; ExtendEnvelopeOfRing
        // uses the same pattern with crm in place of csz.
        csz();
        efk();
        ApplyEnvelopeGeometry(geometry, box, strategy);
    }

    internal unsafe static void ExpandEnvelopeCartesian(boost.geometry.model.no* box, boost.geometry.model.no* geometry, boost.geometry.strategy.expand.cartesian_box* strategy)
    {
        // efk and efm run here, and PrepareBoxState runs them again before hpv, so each runs twice
        // before the box is expanded.
        efk();
        efm();
        PrepareBoxState();
        ExpandBoxCartesian(box, geometry, strategy);
    }

    internal unsafe static double GetBoxArea(boost.geometry.model.no* box)
    {
        double area = eaa(box);
        return area;
    }

    internal unsafe static void ExtendBoxWithPoint(boost.geometry.model.no* geometry, priberen.math.ak* point)
    {
        // efm and cjo take no arguments and run before dzz extends the box by the point.
        efm();
        cjo();
        dzz(geometry, point);
    }

    internal unsafe static void ComputeGeometryPair(boost.geometry.model.mk* geometry, long* c1, long* c2)
    {
        // efp runs first, then efq receives the geometry and both long pointers.
        efp();
        efq(geometry, c1, c2);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RunPartitionedTurnVisit(NativeBlock24B* forward_range1, NativeBlock24B* forward_range2, NativeBlock64H* visitor, boost.geometry.detail.section.gd* expand_policy1, boost.geometry.detail.section.ge* overlaps_policy1)
    {
        // The same expand and overlaps policies are passed for both ranges. The constant 16 and a
        // default visit_no_policy are forwarded unchanged to eft, which decides the result.
        bool result = eft(forward_range1, forward_range2, visitor, expand_policy1, overlaps_policy1, expand_policy1, overlaps_policy1, 16UL, default(boost.geometry.detail.partition.visit_no_policy));
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RunSelfTurnVisit(NativeBlock24B* forward_range, boost.geometry.detail.self_get_turn_points.sg* visitor, boost.geometry.detail.section.gd* expand_policy, boost.geometry.detail.section.ge* overlaps_policy)
    {
        // Same constant 16 and default visit_no_policy as the two-range form, but with one range
        // and one pair of policies handed to efu.
        bool result = efu(forward_range, visitor, expand_policy, overlaps_policy, 16UL, default(boost.geometry.detail.partition.visit_no_policy));
        return result;
    }

    internal unsafe static double SquaredDistance(priberen.math.ak* first, priberen.math.ak* second)
    {
        double squared;
        double dy;
        // Uses the two coordinates read by gqs and gqu at index 0 and returns the sum of their
        // squared differences without a square root. For (1,2) and (4,6): dx = -3, dy = -4, result
        // 9 + 16 = 25. Very large differences can overflow to infinity.
        double dx = gqs(first, 0L) - gqs(second, 0L);
        dy = gqu(first, 0L) - gqu(second, 0L);
        squared = dx * dx + dy * dy;
        return squared;
    }

    internal unsafe static boost.geometry.model.df* BuildPolygonRing(boost.geometry.model.kp* polygon)
    {
        // Delegates to ConvertPolygonToRing, which returns ctk's ring pointer for the polygon.
        boost.geometry.model.df* ring = ConvertPolygonToRing(polygon);
        return ring;
    }

    internal unsafe static double ComputeRingArea(boost.geometry.model.df* geometry, boost.geometry.strategy.area.fb* strategy)
    {
        double area = ComputeAreaWithStrategy(geometry, strategy);
        return area;
    }

    internal unsafe static void ExtendEnvelopeOfRing(boost.geometry.model.df* geometry, boost.geometry.model.no* box, boost.geometry.strategy.envelope.ft* strategy)
    {
        crm();
        efk();
        EnvelopeWithBox(geometry, box, strategy);
    }

    internal unsafe static void AppendOrAssignRing(boost.geometry.model.kp* destination, boost.geometry.model.df* source, [MarshalAs(UnmanagedType.U1)] bool append, [MarshalAs(UnmanagedType.U1)] bool reverse)
    {
        // Without append, the source ring overwrites the ring that ToDfFromKp returns for the
        // destination, replacing its contents instead of adding a ring.
        if (!append)
        {
            AssignDfPair(source, ToDfFromKp(destination));
            if (reverse)
            {
                // Reversal runs only after the assignment, so it acts on the copied points in the
                // destination, not on source.
                egu(ToDfFromKp(destination));
            }
        }
        else
        {
            ulong count;
            // A source with fewer than 3 points, counted by CountOpenRingPoints with add_for_open
            // false, is not appended and the destination is left unchanged.
            if (CountOpenRingPoints(source, false) >= unchecked(3UL))
            {
                std.kq* rings = ToKqFromKp(destination);
                // The ring collection is resized to its current count plus one; for 2 existing
                // rings hll receives 3. The source is then assigned into the ring hlk returns.
                count = hfy(ToKqFromKp(destination)) + unchecked(1UL);
                hll(rings, count);
                AssignDfPair(source, hlk(ToKqFromKp(destination)));
                if (reverse)
                {
                    egu(hlk(ToKqFromKp(destination)));
                }
            }
        }
    }

    internal unsafe static double ComputePolygonArea(boost.geometry.model.kp* geometry, boost.geometry.strategy.area.fb* strategy)
    {
        double area = ComputePolygonAreaCore(geometry, strategy);
        return area;
    }

    internal unsafe static void AssignPoint(priberen.math.ak* source, priberen.math.ak* destination)
    {
        dzt(source, destination);
    }

    internal unsafe static boost.geometry.ring_identifier* ToRingIdentifier(std.og* _Val)
    {
        // Plain pointer reinterpretation; the value is read as a ring_identifier at the same
        // address.
        boost.geometry.ring_identifier* identifier = (boost.geometry.ring_identifier*)_Val;
        return identifier;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsAlwaysFalse(double* first, double* second)
    {
        // Returns false for every input; neither pointer is dereferenced, so null arguments are
        // accepted.
        bool result = unchecked(0 != 0 ? 1 : 0) != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsGreater(double* l, double* r)
    {
        // Strict comparison: equal values give false, and any comparison involving NaN gives
        // false. IsLess follows the same rule.
        bool result = (*l > *r ? 1 : 0) != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsLess(double* l, double* r)
    {
        bool result = (*l < *r ? 1 : 0) != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool MatrixSatisfiesIntersection(boost.geometry.detail.relate.fa* matrix)
    {
        // Delegates to IsRelateMatrixIntersecting, which accepts the matrix when MatrixMatchesAll
        // holds or, failing that, when eqs holds.
        bool result = IsRelateMatrixIntersecting(matrix);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool MatrixMatchesAll(boost.geometry.detail.relate.fa* matrix)
    {
        // Nine cell checks joined with &&, evaluated left to right; the first one that fails stops
        // the chain, and the later checks are not called.
        bool result = MatchesRelateCellA(matrix) && MatchesRelateCellB(matrix) && MatchesRelateCellC(matrix) && ehk(matrix) && ehl(matrix) && ehm(matrix) && ehn(matrix) && eho(matrix) && ehp(matrix);
        return result;
    }

    internal unsafe static double RoundValue(double* v)
    {
        // Dereferences v, so v must point to a valid double; grw supplies the result.
        double result = grw(*v);
        return result;
    }

    internal static unsafe void ResetGeometryState()
    {
        // Three argument-less calls made in a fixed order: csw, then cjo, then hnn.
        csw();
        cjo();
        hnn();
    }

    internal unsafe static void* DeleteNode56(std.pw* node, uint flags)
    {
        // dzh always runs on the node. Memory is released only when bit 0 of flags is set: flags 1
        // or 3 free 56 bytes, flags 0 or 2 do not. The same pointer is returned in either case, so
        // callers must not use it after a freeing call.
        dzh(node);
        if ((flags & unchecked(1U)) != unchecked(0U))
        {
            delete(node, unchecked((ulong)56L));
        }
        void* result = node;
        return result;
    }

    internal unsafe static void* DeleteNode32(std.qe* node, uint flags)
    {
        // Same pattern as DeleteNode56, with dzi and a 32-byte release when bit 0 of flags is set.
        dzi(node);
        if ((flags & unchecked(1U)) != unchecked(0U))
        {
            delete(node, unchecked((ulong)32L));
        }
        void* result = node;
        return result;
    }

    internal unsafe static void* DeleteNode48(std.pf* node, uint flags)
    {
        // Same pattern again, with dzj and a 48-byte release when bit 0 of flags is set.
        dzj(node);
        if ((flags & unchecked(1U)) != unchecked(0U))
        {
            delete(node, unchecked((ulong)48L));
        }
        void* result = node;
        return result;
    }

    internal unsafe static void ClearQhList(std.px* list)
    {
        // Reinterprets the list as std.qh* and hands it to ReleaseQhList.
        ReleaseQhList((std.qh*)list);
    }

    internal unsafe static boost.geometry.model.df* ConvertPolygonToRing(boost.geometry.model.kp* polygon)
    {
        boost.geometry.model.df* ring = ctk(polygon);
        return ring;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsDifferentIterator(std.ut* iterator, std.ut* _Right)
    {
        // Logical negation of AreUtEqual, so two iterators differ exactly when their stored node
        // pointers differ.
        bool result = ((!AreUtEqual(iterator, _Right)) ? 1 : 0) != 0;
        return result;
    }

    internal unsafe static std.vk* GetVkFromUt(std.ut* iterator)
    {
        // GetUtSlot locates the slot 32 bytes past the node, and hlm turns that slot into the
        // returned pointer.
        std.vk* value = hlm(GetUtSlot(iterator));
        return value;
    }

    internal unsafe static boost.geometry.strategy.envelope.ft CreateEnvelopeStrategy(boost.geometry.strategy.intersection.ed* strategy)
    {
        // The returned strategy comes only from cuy(); nothing is read from the intersection
        // strategy argument.
        boost.geometry.strategy.envelope.ft envelopeStrategy = cuy();
        return envelopeStrategy;
    }

    internal static boost.geometry.strategy.within.cartesian_point_point CreateCartesianPointStrategy()
    {
        boost.geometry.strategy.within.cartesian_point_point pointStrategy = cxj();
        return pointStrategy;
    }

    internal unsafe static void AddTurnBothPoints(boost.geometry.detail.overlay.sort_by_side.rj* collector, long turn_index, int op_index, priberen.math.ak* point_from, priberen.math.ak* point_to, boost.geometry.detail.overlay.operation_type op, boost.geometry.segment_identifier* si, [MarshalAs(UnmanagedType.U1)] bool is_origin)
    {
        // The from-point is added first through edc, which also receives is_origin. The to-point
        // follows through edb, which has no origin flag. Both calls share the same turn index,
        // operation and segment identifier.
        edc(collector, turn_index, op_index, point_from, op, si, is_origin);
        edb(collector, turn_index, op_index, point_to, op, si);
    }

    internal unsafe static std.ut* InsertWithKeyValue(std.sb* tree, std.ut* result, boost.geometry.detail.overlay.vr* _Keyval)
    {
        std.ut* inserted;
        std.ur* node;
        // The list is taken from the tree before ejb creates the node from the key-value. Both are
        // then used to initialise the result iterator, which is returned.
        std.td* list = ToTdFromSb(tree);
        node = ejb(tree, _Keyval);
        InsertUtNode(result, node, list);
        inserted = result;
        return inserted;
    }

    internal unsafe static std.ut* InsertNodeWithList(std.sb* tree, std.ut* result)
    {
        std.td* list = ToTdFromSb(tree);
        // The first 8 bytes of the list are read as a node pointer. The iterator is set to that
        // node within the same list.
        InsertUtNode(result, (std.ur*)(*(long*)list), list);
        std.ut* inserted = result;
        return inserted;
    }

    internal unsafe static std.bl* ToBlFromVz(std.qh* source)
    {
        std.bl* handle = hmb((std.vz*)source);
        return handle;
    }

    internal unsafe static void ReleaseQhList(std.qh* list)
    {
        // The allocator comes from jei, and the value from dqp(list) is passed with it to ejc.
        std.qj* allocator = jei(list);
        ejc(allocator, dqp(list));
    }

    internal unsafe static std.bl* ToBlFromRb(std.ol* source)
    {
        std.bl* handle = hmd((std.rb*)source);
        return handle;
    }

    internal unsafe static std.mp* ToMpFromRc(std.om* source)
    {
        std.mp* handle = hme((std.rc*)source);
        return handle;
    }

    internal unsafe static boost.geometry.range.ic* IdentityRangeIc(boost.geometry.range.ic* range)
    {
        // Returns its argument unchanged.
        boost.geometry.range.ic* result = range;
        return result;
    }

    internal unsafe static boost.geometry.range.ic* SetRangeValue(boost.geometry.range.ic* range, priberen.math.ak* value)
    {
        // The range's first 8 bytes are read as a 64-bit value and passed to ejd together with the
        // point. The range pointer itself is returned for chaining.
        ejd(*(long*)range, value);
        boost.geometry.range.ic* result = range;
        return result;
    }

    internal unsafe static std.nt* InsertMgNode(std.mg* tree, std.nt* result)
    {
        // The first 8 bytes of the head returned by cxr are used as the node pointer, and the head
        // serves as owner for the returned iterator.
        std.mn* head = cxr(tree);
        InsertNtNode(result, (std.nl*)(*(long*)head), head);
        std.nt* inserted = result;
        return inserted;
    }

    internal unsafe static void AssignDfValue(std.ly* target, boost.geometry.model.df* _Val)
    {
        // cyn runs on the target before eje stores _Val, so the target is processed first and the
        // value written second.
        cyn(target);
        eje(target, _Val);
    }

    internal unsafe static std.mp* ToMpFromNj(std.mh* source)
    {
        std.mp* handle = hmf((std.nj*)source);
        return handle;
    }

    internal unsafe static std.ou* ComputeCombinedSize(std.lv* source, std.ou* destination)
    {
        std.ou* result;
        ulong offset;
        // The offset is the sum of the 8-byte values at jdw(source) and cya(source), reinterpreted
        // as unsigned; 5 and 3 give offset 8. edk then fills destination using it and the
        // container from hka(jdq(source)).
        std.mt* container = hka(jdq(source));
        offset = (ulong)(*(long*)jdw(source) + *(long*)cya(source));
        edk(destination, offset, (std._Container_base12*)container);
        result = destination;
        return result;
    }

    internal unsafe static std.ot* ComputeCombinedSize(std.lv* source, std.ot* destination)
    {
        std.ot* result;
        ulong offset;
        // Same summing scheme as the std.ou* overload, but with czc and jdp for the two values,
        // hej(cyb(source)) for the container, and AssignOtRange to fill the destination.
        std.mt* container = hej(cyb(source));
        offset = (ulong)(*(long*)czc(source) + *(long*)jdp(source));
        AssignOtRange(destination, offset, (std._Container_base12*)container);
        result = destination;
        return result;
    }

    internal unsafe static std.ou* ComputeSize(std.lv* source, std.ou* destination)
    {
        std.ou* result;
        ulong offset;
        // Like ComputeCombinedSize, but only the single 8-byte value at jdw(source) becomes the
        // offset.
        std.mt* container = hka(jdq(source));
        offset = (ulong)(*(long*)jdw(source));
        edk(destination, offset, (std._Container_base12*)container);
        result = destination;
        return result;
    }

    internal unsafe static std.ot* ComputeSize(std.lv* source, std.ot* destination)
    {
        std.ot* result;
        ulong offset;
        // Single-value form for std.ot*: the offset is the 8-byte value at czc(source).
        std.mt* container = hej(cyb(source));
        offset = (ulong)(*(long*)czc(source));
        AssignOtRange(destination, offset, (std._Container_base12*)container);
        result = destination;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsSameBoostPoint(NativeBlock24D* point, NativeBlock24D* other)
    {
        // Both dty and ejf must hold; && stops after dty when it returns false, so ejf is then not
        // called.
        bool result = ((dty(point, other) ? 1 : 0) != 0 && (ejf(point, other) ? 1 : 0) != 0 ? 1 : 0) != 0;
        return result;
    }

    internal unsafe static long* ToLongPointer(NativeBlock24D* value)
    {
        // Reinterprets the 24-byte block as a long pointer at the same address.
        long* result = (long*)value;
        return result;
    }

    internal unsafe static std.bl* ToBlFromMl(std.ml* source)
    {
        std.bl* handle = hmg((std.nk*)source);
        return handle;
    }

    internal unsafe static void ReleaseVs(std.vs* target)
    {
        // The three Release helpers only reinterpret their target and forward to hln, hlo and hlp
        // respectively.
        hln((std.ve*)target);
    }

    internal unsafe static void ReleaseVt(std.vt* target)
    {
        hlo((std.vg*)target);
    }

    internal unsafe static void ReleaseVu(std.vu* target)
    {
        hlp((std.vj*)target);
    }

    internal unsafe static std.ut* InsertUtNode(std.ut* iterator, std.ur* node, std.td* list)
    {
        // Despite its name, this only initialises the iterator with the node and list through
        // InitVvNode; the tree is not touched here.
        InitVvNode((std.vv*)iterator, node, list);
        return iterator;
    }

    internal unsafe static std.qq* AssignQq(std.qq* target, boost.geometry.detail.overlay.of* value, std._Container_base0* container)
    {
        // Forwards to hmc with target viewed as std.nu* and returns target.
        hmc((std.nu*)target, value, container);
        return target;
    }

    internal unsafe static std.nt* InsertNtNode(std.nt* target, std.nl* node, std.mn* owner)
    {
        // Forwards to del with target viewed as std.nv* and returns target.
        del((std.nv*)target, node, owner);
        return target;
    }

    internal unsafe static std.ot* AssignOtRange(std.ot* target, ulong offset, std._Container_base12* container)
    {
        // Reinterprets target as std.ou* so that the std.ou* edk routine also serves the std.ot*
        // overloads.
        edk((std.ou*)target, offset, container);
        return target;
    }

    internal unsafe static std.ji* AssignJiRange(std.ji* target, boost.geometry.detail.overlay.kj* value, std._Container_base0* container)
    {
        hlq((std.vw*)target, value, container);
        return target;
    }

    internal unsafe static void SetTaFirst(NativeBlock8K* p, double* value)
    {
        // Setters take the value by pointer and getters return it by value. Each pair for the same
        // field uses its own native accessor: ejh/eji, ejj/ejk, ejl/ejm, ejn/ejo.
        ejh(p, value);
    }

    internal unsafe static double GetTaFirst(NativeBlock8K* p)
    {
        double value = eji(p);
        return value;
    }

    internal unsafe static void SetTbFirst(NativeBlock8J* p, double* value)
    {
        ejj(p, value);
    }

    internal unsafe static double GetTbFirst(NativeBlock8J* p)
    {
        double value = ejk(p);
        return value;
    }

    internal unsafe static void SetTbSecond(NativeBlock8J* p, double* value)
    {
        ejl(p, value);
    }

    internal unsafe static double GetTbSecond(NativeBlock8J* p)
    {
        double value = ejm(p);
        return value;
    }

    internal unsafe static void SetTaSecond(NativeBlock8K* p, double* value)
    {
        ejn(p, value);
    }

    internal unsafe static double GetTaSecond(NativeBlock8K* p)
    {
        double value = ejo(p);
        return value;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreUtEqual(std.ut* iterator, std.ut* _Right)
    {
        // Compares only the stored node pointers in the first 8 bytes of each iterator, the same
        // rule IsSameValue uses.
        bool result = ((*(long*)iterator == *(long*)_Right ? 1 : 0) != 0 ? 1 : 0) != 0;
        return result;
    }

    internal unsafe static std.vk* GetUtSlot(std.ut* iterator)
    {
        // Same 32-byte offset from the node pointer as GetSlotAddress, here typed for std.ut
        // iterators.
        std.vk* slot = (std.vk*)(*(long*)iterator + unchecked(32L));
        return slot;
    }

    internal unsafe static std.vv* InitVvNode(std.vv* iterator, std.ur* _Pnode, std.td* _Plist)
    {
        *(long*)iterator = (long)_Pnode;
        guw((std._Iterator_base0*)iterator, (void*)_Plist);
        return iterator;
    }

    internal unsafe static std.td* ToTdFromSb(std.sb* source)
    {
        // Passes source to hog as std.td* and returns hog's result.
        std.td* handle = hog((std.td*)source);
        return handle;
    }

    internal unsafe static boost.geometry.detail.relate.wa* ResetWa(boost.geometry.detail.relate.wa* target)
    {
        *(long*)target = unchecked(0L);
        return target;
    }

    /// <summary>
    /// Both no-op helpers ignore their arguments and do nothing.
    /// </summary>
    internal unsafe static void NoOpPointPair(priberen.math.ak* first, priberen.math.ak* second)
    {
    }

    internal unsafe static void NoOpBoxPoint(boost.geometry.model.no* box, priberen.math.ak* point)
    {
    }

    internal unsafe static std.tj* ToTjFromSf(std.sf* source)
    {
        // Passes source to jgq as std.tr*, the same cast ToTjHandle uses with hhc.
        std.tj* handle = jgq((std.tr*)source);
        return handle;
    }

    internal unsafe static std.po* ToPoFromOs(std.os* source)
    {
        std.po* handle = jgk((std.qc*)source);
        return handle;
    }

    internal unsafe static void AssignOuRange(std.ou* iterator, std.mt* _Pdeque)
    {
        // Identical in form to AssignDequeRange: both arguments are cast to base types and passed
        // to guy.
        guy((std._Iterator_base12*)iterator, (std._Container_base12*)_Pdeque);
    }

    internal unsafe static void FinalizeOx(boost.geometry.detail.relate.ox* res)
    {
        // Forwards the relate result to emx.
        emx(res);
    }

    internal static boost.geometry.strategy.within.vm CreateDefaultVm()
    {
        // Returns a zero-initialised struct; CreateDefaultWithin does exactly the same.
        boost.geometry.strategy.within.vm strategy = default(boost.geometry.strategy.within.vm);
        return strategy;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateA(boost.geometry.detail.relate.ox* res)
    {
        // Predicates A through J on an ox result each return the result of one native check, enc
        // through ens, without combining them.
        bool result = enc(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateB(boost.geometry.detail.relate.ox* res)
    {
        bool result = ene(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateC(boost.geometry.detail.relate.ox* res)
    {
        bool result = enf(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateD(boost.geometry.detail.relate.ox* res)
    {
        bool result = eng(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateE(boost.geometry.detail.relate.ox* res)
    {
        bool result = enh(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateF(boost.geometry.detail.relate.ox* res)
    {
        bool result = eno(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateG(boost.geometry.detail.relate.ox* res)
    {
        bool result = enp(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateH(boost.geometry.detail.relate.ox* res)
    {
        bool result = enq(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateI(boost.geometry.detail.relate.ox* res)
    {
        bool result = enr(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateOxPredicateJ(boost.geometry.detail.relate.ox* res)
    {
        bool result = ens(res);
        return result;
    }

    internal unsafe static void ResetRelateFs(boost.geometry.detail.relate.fs* res)
    {
        // Forwards the relate result to enz; the predicates below then query the same result.
        enz(res);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateA(boost.geometry.detail.relate.fs* res)
    {
        // Predicates A through J on an fs result each forward to one native check, eod through
        // eos, and return its answer directly.
        bool result = eod(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateB(boost.geometry.detail.relate.fs* res)
    {
        bool result = eoe(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateC(boost.geometry.detail.relate.fs* res)
    {
        bool result = eof(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateD(boost.geometry.detail.relate.fs* res)
    {
        bool result = eog(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateE(boost.geometry.detail.relate.fs* res)
    {
        bool result = eoh(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateF(boost.geometry.detail.relate.fs* res)
    {
        bool result = eoo(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateG(boost.geometry.detail.relate.fs* res)
    {
        bool result = eop(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateH(boost.geometry.detail.relate.fs* res)
    {
        bool result = eoq(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateI(boost.geometry.detail.relate.fs* res)
    {
        bool result = eor(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool RelateFsPredicateJ(boost.geometry.detail.relate.fs* res)
    {
        bool result = eos(res);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasPointFlag(priberen.math.ak* point)
    {
        // Returns ekq's answer for the point; IsValidPoint relies on this.
        bool result = ekq(point);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool EvaluateSelfTurnVl(NativeBlock24B* forward_range, boost.geometry.detail.self_get_turn_points.vl* visitor, boost.geometry.detail.section.gd* expand_policy, boost.geometry.detail.section.ge* overlaps_policy)
    {
        // Uses the same constant 16 and default visit_no_policy as RunSelfTurnVisit, but with the
        // vl visitor and epe.
        bool result = epe(forward_range, visitor, expand_policy, overlaps_policy, 16UL, default(boost.geometry.detail.partition.visit_no_policy));
        return result;
    }

    internal unsafe static void ApplyEnvelopeGeometry(boost.geometry.model.kp* geometry, boost.geometry.model.no* box, boost.geometry.strategy.envelope.ft* strategy)
    {
        epf(geometry, box, strategy);
    }

    internal static void PrepareBoxState()
    {
        // efk, efm and hpv run in this order; ExpandEnvelopeCartesian calls this after already
        // running efk and efm itself.
        efk();
        efm();
        hpv();
    }

    internal unsafe static void ExpandBoxCartesian(boost.geometry.model.no* box, boost.geometry.model.no* geometry, boost.geometry.strategy.expand.cartesian_box* strategy)
    {
        epg(box, geometry, strategy);
    }

    internal unsafe static boost.geometry.strategy.within.vm CreateWithinStrategy(boost.geometry.strategy.intersection.ed* strategy)
    {
        // Returns the default strategy from CreateDefaultWithin; the intersection strategy
        // argument is not read.
        boost.geometry.strategy.within.vm withinStrategy = CreateDefaultWithin();
        return withinStrategy;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsPointInGeometry(priberen.math.ak* geometry1, boost.geometry.model.kp* geometry2, boost.geometry.strategy.within.vm* strategy)
    {
        // Returns epp's answer for the point against the polygon, using the given strategy.
        bool result = epp(geometry1, geometry2, strategy);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreSegmentPointsOnGeometry(boost.geometry.model.kp* geometry1, boost.geometry.model.kp* geometry2, boost.geometry.segment_identifier* seg_id, priberen.math.ak* point1, priberen.math.ak* point2, priberen.math.ak* point3)
    {
        // csz runs twice before any check. epq is then called with indices 0, 1 and 2 for point1,
        // point2 and point3. The chain stops at the first false, so later points are not checked.
        csz();
        csz();
        bool result = ((epq(geometry1, geometry2, seg_id, 0, point1) ? 1 : 0) != 0 && (epq(geometry1, geometry2, seg_id, 1, point2) ? 1 : 0) != 0 && (epq(geometry1, geometry2, seg_id, 2, point3) ? 1 : 0) != 0 ? 1 : 0) != 0;
        return result;
    }

    internal unsafe static ulong CountOpenRingPoints(boost.geometry.model.df* geometry, [MarshalAs(UnmanagedType.U1)] bool add_for_open)
    {
        // ekp decides whether add_for_open counts an extra point; AppendOrAssignRing calls this
        // with false.
        ulong count = ekp(geometry, add_for_open);
        return count;
    }

    internal static boost.geometry.strategy.within.vm CreateDefaultWithin()
    {
        boost.geometry.strategy.within.vm strategy = default(boost.geometry.strategy.within.vm);
        return strategy;
    }

    internal unsafe static int LocatePointInGeometry(priberen.math.ak* point, boost.geometry.model.kp* geometry, boost.geometry.strategy.within.vm* strategy)
    {
        // Returns eqb's integer location code unchanged, without mapping it.
        int location = eqb(point, geometry, strategy);
        return location;
    }

    internal unsafe static double ComputeAreaWithStrategy(boost.geometry.model.df* geometry, boost.geometry.strategy.area.fb* strategy)
    {
        // Forwards to css; ComputeRingArea and ComputePolygonArea reach css and eqp through these
        // core helpers.
        double area = css(geometry, strategy);
        return area;
    }

    internal unsafe static void EnvelopeWithBox(boost.geometry.model.df* geometry, boost.geometry.model.no* box, boost.geometry.strategy.envelope.ft* strategy)
    {
        eqd(geometry, box, strategy);
    }

    internal unsafe static void PrepareBoxGeometry(boost.geometry.model.no* geometry)
    {
        // efk runs before eqe processes the box.
        efk();
        eqe(geometry);
    }

    internal unsafe static boost.geometry.model.df* ToDfFromKp(boost.geometry.model.kp* polygon)
    {
        // Returns ekl's ring pointer for the polygon; AppendOrAssignRing writes into this ring
        // when not appending.
        boost.geometry.model.df* ring = ekl(polygon);
        return ring;
    }

    internal unsafe static void AssignDfPair(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2)
    {
        // The first argument is the source and the second the destination, as AppendOrAssignRing
        // uses it.
        ekk(geometry1, geometry2);
    }

    internal unsafe static std.kq* ToKqFromKp(boost.geometry.model.kp* polygon)
    {
        // Returns ekj's ring collection; AppendOrAssignRing resizes it and writes into its element
        // from hlk.
        std.kq* rings = ekj(polygon);
        return rings;
    }

    internal unsafe static double ComputePolygonAreaCore(boost.geometry.model.kp* geometry, boost.geometry.strategy.area.fb* strategy)
    {
        double area = eqp(geometry, strategy);
        return area;
    }

    internal unsafe static boost.geometry.strategy.side.fo.fp* InitSideStrategy(boost.geometry.strategy.side.fo.fp* strategy, double* first, double* second, double* third, double* fourth)
    {
        // Reinterprets the strategy as a gk and forwards the four doubles in argument order to
        // hbz; the same pointer is returned.
        hbz((boost.geometry.math.detail.gk*)strategy, first, second, third, fourth);
        return strategy;
    }

    internal unsafe static double ComputeCrossProduct(double* ux, double* uy, double* vx, double* vy)
    {
        // Forwards the four components to CrossProduct.
        double product = CrossProduct(ux, uy, vx, vy);
        return product;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AlwaysTrueSegments(priberen.math.ak* first, priberen.math.ak* second)
    {
        // Returns true for every input; the points are not read.
        bool result = unchecked(1 != 0 ? 1 : 0) != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AlwaysFalseSegments(priberen.math.ak* first, priberen.math.ak* second)
    {
        // Both variants return false for every input without reading the points.
        bool result = unchecked(0 != 0 ? 1 : 0) != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AlwaysFalseSegmentsB(priberen.math.ak* first, priberen.math.ak* second)
    {
        bool result = unchecked(0 != 0 ? 1 : 0) != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsRelateMatrixIntersecting(boost.geometry.detail.relate.fa* matrix)
    {
        // eqs is evaluated only when MatrixMatchesAll returns false.
        bool result = MatrixMatchesAll(matrix) || eqs(matrix);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool MatchesRelateCellA(boost.geometry.detail.relate.fa* matrix)
    {
        // Reads one sbyte cell with eqt and tests it against a default-constructed mask struct.
        // The mask's type, not any stored value, chooses which elb overload runs; cells B and C
        // follow the same pattern with ela and ekz.
        sbyte cell = eqt(matrix);
        boost.fv mask = default(boost.fv);
        bool result = elb(cell, mask);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool MatchesRelateCellB(boost.geometry.detail.relate.fa* matrix)
    {
        sbyte cell = equ(matrix);
        boost.fu mask = default(boost.fu);
        bool result = ela(cell, mask);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool MatchesRelateCellC(boost.geometry.detail.relate.fa* matrix)
    {
        sbyte cell = eqv(matrix);
        boost.gl mask = default(boost.gl);
        bool result = ekz(cell, mask);
        return result;
    }
}
