/*
 * Thin wrappers, addressed through raw pointers, over native container and geometry routines.
 * Node-based iterators keep the current node pointer in their first 8 bytes. InitIterator writes
 * that pointer and then registers the owning container through guw; AreEqual compares only those
 * bytes; GetValue returns the address 32 bytes into the node. Find and End build such an iterator
 * in a caller-supplied buffer, from a node returned by a lookup or from the first field of the
 * container data, and return that buffer. Geometry helpers forward to native routines, some after
 * first calling crm or csz.
 */
using System;
using System.Runtime.InteropServices;

partial class Module1
{
	/// <summary>
	/// Negation of AreEqual, so it too looks only at the first 8 bytes of each iterator.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreNotEqual(std.iz* a, std.iz* _Right)
	{
		return !AreEqual(a, _Right);
	}

	/// <summary>
	/// Advances in place through djb on the same memory viewed as the base iterator type, and
	/// returns the same pointer so calls can be chained.
	/// </summary>
	internal static unsafe std.iz* Increment(std.iz* a)
	{
		djb((std.iq*)a);
		return a;
	}

	/// <summary>
	/// The iterator's first field is a node pointer and the element sits 32 bytes into that node,
	/// so the result points inside the node, not at a copy; it stays valid only as long as the node
	/// does.
	/// </summary>
	internal static unsafe long* GetValue(std.iz* a)
	{
		return (long*)(*(byte**)a + 32);
	}

	/// <summary>
	/// Empty body: the node and list passed in are left untouched.
	/// </summary>
	internal static unsafe void OrphanNode(std.pj* a, std.qa* _Ptr)
	{
	}

	/// <summary>
	/// The container data pointer comes from dez and the node from dnv with the key; InitIterator
	/// fills the caller's buffer b from both, and b is returned.
	/// </summary>
	internal static unsafe std.pu* Find(std.ol* a, std.pu* b, long* _Keyval)
	{
		std.pj* g = dez(a);
		std.qa* d = dnv(a, _Keyval);
		InitIterator(b, d, g);
		return b;
	}

	/// <summary>
	/// The first pointer-sized field of the container data is taken as the end node, so End needs
	/// no lookup.
	/// </summary>
	internal static unsafe std.pu* End(std.ol* a, std.pu* b)
	{
		std.pj* c = dez(a);
		InitIterator(b, *(std.qa**)c, c);
		return b;
	}

	internal static unsafe void OrphanNode(std.pl* a, std.pr* _Ptr)
	{
	}

	/// <summary>
	/// Same 32-byte offset into the node as the other GetValue overloads.
	/// </summary>
	internal static unsafe std.oo* GetValue(std.oq* a)
	{
		return (std.oo*)(*(byte**)a + 32);
	}

	/// <summary>
	/// Empty body: the two iterators are not compared.
	/// </summary>
	internal static unsafe void CheckCompatible(std.ou* a, std.ou* _Right)
	{
	}

	/// <summary>
	/// Only reinterprets the container as the type jgc takes; no bytes are moved.
	/// </summary>
	internal static unsafe std.mo* GetData(std.mg* a)
	{
		return jgc((std.mx*)a);
	}

	/// <summary>
	/// Builds an index-style iterator. The position is the long stored at czc(a), read as unsigned,
	/// and the container is hej applied to cyb(a), cast to the base type InitIterator expects.
	/// </summary>
	internal static unsafe std.pv* Begin(std.lv* a, std.pv* b)
	{
		std.mt* g = hej(cyb(a));
		ulong d = (ulong)(*(long*)czc(a));
		InitIterator(b, d, (std._Container_base12*)g);
		return b;
	}

	/// <summary>
	/// End goes through GetData, whereas EndConst below goes through crc; both treat the first
	/// field of the data as the end node.
	/// </summary>
	internal static unsafe std.iz* End(std.bg* a, std.iz* b)
	{
		std.bj* c = GetData(a);
		InitIterator(b, *(std.bq**)c, c);
		return b;
	}

	internal static unsafe std.iz* EndConst(std.bg* a, std.iz* b)
	{
		std.bj* c = crc(a);
		InitIterator(b, *(std.bq**)c, c);
		return b;
	}

	/// <summary>
	/// Writes the character 'F' into each of the 9 bytes at a, one per cell of a 3 by 3 grid. The
	/// caller's storage must hold at least 9 bytes.
	/// </summary>
	internal static unsafe boost.geometry.detail.relate.fa* InitializeFalseMatrix(boost.geometry.detail.relate.fa* a)
	{
		memset((void*)a, 'F', 9ul);
		return a;
	}

	/// <summary>
	/// Each such overload casts the iterator to its base view and forwards the call, ending at an
	/// overload that writes the node and calls guw.
	/// </summary>
	internal static unsafe std.pu* InitIterator(std.pu* a, std.qa* A_0, std.pj* A_1)
	{
		InitIterator((std.ps*)a, A_0, A_1);
		return a;
	}

	/// <summary>
	/// Passes the position and the container straight to din; here the position is an unsigned
	/// value, not a node pointer.
	/// </summary>
	internal static unsafe std.pv* InitIterator(std.pv* a, ulong A_0, std._Container_base12* A_1)
	{
		din((std.qf*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.iz* InitIterator(std.iz* a, std.bq* A_0, std.bj* A_1)
	{
		InitIterator((std.iq*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.ps* InitIterator(std.ps* a, std.qa* A_0, std.pj* A_1)
	{
		InitIterator((std.qg*)a, A_0, A_1);
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreNotEqual(std.qd* a, std.qd* _Right)
	{
		return !AreEqual(a, _Right);
	}

	/// <summary>
	/// Same in-place pattern as the other Increment overloads, here through djq.
	/// </summary>
	internal static unsafe std.qd* Increment(std.qd* a)
	{
		djq((std.qm*)a);
		return a;
	}

	/// <summary>
	/// Takes the address 32 bytes into the current node and passes it through hck.
	/// </summary>
	internal static unsafe std.qe* GetPointer(std.qd* a)
	{
		return hck(GetValue(a));
	}

	/// <summary>
	/// Moves in place by _Off through djs; a negative offset is passed on unchanged.
	/// </summary>
	internal static unsafe std.pv* Advance(std.pv* a, long _Off)
	{
		djs((std.qf*)a, _Off);
		return a;
	}

	internal static unsafe std.pw* GetValue(std.pu* a)
	{
		return GetValue((std.ps*)a);
	}

	/// <summary>
	/// Equality is identity of the node pointer in the first 8 bytes. Anything after it, such as
	/// the registered container, is ignored.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreEqual(std.ps* a, std.ps* _Right)
	{
		return *(long*)a == *(long*)_Right;
	}

	internal static unsafe std.ps* Increment(std.ps* a)
	{
		djt((std.qg*)a);
		return a;
	}

	internal static unsafe std.pw* GetValue(std.ps* a)
	{
		return (std.pw*)(*(byte**)a + 32);
	}

	/// <summary>
	/// Stores the node first and then hands the list to guw. The node must sit in the first 8
	/// bytes, because AreEqual and GetValue read it there.
	/// </summary>
	internal static unsafe std.qg* InitIterator(std.qg* a, std.qa* _Pnode, std.pj* _Plist)
	{
		*(std.qa**)a = _Pnode;
		guw((std._Iterator_base0*)a, (void*)_Plist);
		return a;
	}

	/// <summary>
	/// True only when div reports zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEmpty(std.qh* a)
	{
		return div(a) == 0ul;
	}

	/// <summary>
	/// End through GetData on std.qh; the first pointer-sized field of that data serves as the end
	/// node.
	/// </summary>
	internal static unsafe std.qd* End(std.qh* a, std.qd* b)
	{
		std.qj* c = GetData(a);
		InitIterator(b, *(std.qi**)c, c);
		return b;
	}

	internal static unsafe std.pf* GetValue(std.pg* a)
	{
		return (std.pf*)(*(byte**)a + 32);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreEqual(std.iz* a, std.iz* _Right)
	{
		return *(long*)a == *(long*)_Right;
	}

	internal static unsafe std.iq* InitIterator(std.iq* a, std.bq* _Pnode, std.bj* _Plist)
	{
		*(std.bq**)a = _Pnode;
		guw((std._Iterator_base0*)a, (void*)_Plist);
		return a;
	}

	/// <summary>
	/// GetData and dez both supply the data pointer for std.ol: the std.pu Find and End use dez,
	/// and the std.ps overloads use GetData.
	/// </summary>
	internal static unsafe std.pj* GetData(std.ol* a)
	{
		return hel((std.pj*)a);
	}

	/// <summary>
	/// Same lookup as the std.pu Find, but the iterator is built as std.ps directly.
	/// </summary>
	internal static unsafe std.ps* Find(std.ol* a, std.ps* b, long* _Keyval)
	{
		std.pj* g = GetData(a);
		std.qa* d = dnv(a, _Keyval);
		InitIterator(b, d, g);
		return b;
	}

	internal static unsafe std.ps* End(std.ol* a, std.ps* b)
	{
		std.pj* c = GetData(a);
		InitIterator(b, *(std.qa**)c, c);
		return b;
	}

	/// <summary>
	/// The key is a ring_identifier. The node from dob and the data from dfe are joined by dgh
	/// rather than by InitIterator.
	/// </summary>
	internal static unsafe std.pc* Find(std.om* a, std.pc* b, boost.geometry.ring_identifier* _Keyval)
	{
		std.pl* g = dfe(a);
		std.pr* d = dob(a, _Keyval);
		dgh(b, d, g);
		return b;
	}

	/// <summary>
	/// Symmetric check: true if dgb holds for (type1, type2) or for the swapped pair. The second
	/// call runs only when the first returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasOperations(boost.geometry.detail.overlay.oy* a, boost.geometry.detail.overlay.operation_type type1, boost.geometry.detail.overlay.operation_type type2)
	{
		return dgb(a, type1, type2) || dgb(a, type2, type1);
	}

	internal static unsafe std.bj* GetData(std.bg* a)
	{
		return hem((std.bj*)a);
	}

	internal static unsafe std.qd* InitIterator(std.qd* a, std.qi* A_0, std.qj* A_1)
	{
		InitIterator((std.qm*)a, A_0, A_1);
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreNotEqual(std.qk* a, std.qk* _Right)
	{
		return !AreEqual(a, _Right);
	}

	internal static unsafe std.ql* GetPointer(std.qk* a)
	{
		return hcl(GetValue(a));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreEqual(std.qd* a, std.qd* _Right)
	{
		return *(long*)a == *(long*)_Right;
	}

	internal static unsafe std.qe* GetValue(std.qd* a)
	{
		return (std.qe*)(*(byte**)a + 32);
	}

	internal static unsafe std.qm* InitIterator(std.qm* a, std.qi* _Pnode, std.qj* _Plist)
	{
		*(std.qi**)a = _Pnode;
		guw((std._Iterator_base0*)a, (void*)_Plist);
		return a;
	}

	internal static unsafe std.qj* GetData(std.qh* a)
	{
		return hen((std.qj*)a);
	}

	/// <summary>
	/// Same shape as the std.ol Find, but the data pointer comes from cyg and the node from dod.
	/// </summary>
	internal static unsafe std.jl* Find(std.ml* a, std.jl* b, long* _Keyval)
	{
		std.mv* g = cyg(a);
		std.nn* d = dod(a, _Keyval);
		InitIterator(b, d, g);
		return b;
	}

	internal static unsafe std.jl* End(std.ml* a, std.jl* b)
	{
		std.mv* c = cyg(a);
		InitIterator(b, *(std.nn**)c, c);
		return b;
	}

	internal static unsafe std.jl* InitIterator(std.jl* a, std.nn* A_0, std.mv* A_1)
	{
		InitIterator((std.qk*)a, A_0, A_1);
		return a;
	}

	/// <summary>
	/// The chain runs std.jl to std.qk to std.jq; the last overload writes the node and calls guw.
	/// </summary>
	internal static unsafe std.qk* InitIterator(std.qk* a, std.nn* A_0, std.mv* A_1)
	{
		InitIterator((std.jq*)a, A_0, A_1);
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreEqual(std.qk* a, std.qk* _Right)
	{
		return *(long*)a == *(long*)_Right;
	}

	internal static unsafe std.ql* GetValue(std.qk* a)
	{
		return (std.ql*)(*(byte**)a + 32);
	}

	internal static unsafe std.jq* InitIterator(std.jq* a, std.nn* _Pnode, std.mv* _Plist)
	{
		*(std.nn**)a = _Pnode;
		guw((std._Iterator_base0*)a, (void*)_Plist);
		return a;
	}

	/// <summary>
	/// The const path goes through jfw on a std.bm view.
	/// </summary>
	internal static unsafe std.bk* GetDataConst(std.bg* a)
	{
		return jfw((std.bm*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreNotEqual(std.iq* a, std.iq* _Right)
	{
		return !AreEqual(a, _Right);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreEqual(std.iq* a, std.iq* _Right)
	{
		return *(long*)a == *(long*)_Right;
	}

	/// <summary>
	/// Empty body.
	/// </summary>
	internal static unsafe void OrphanNode(std.bj* a, std.bq* _Ptr)
	{
	}

	/// <summary>
	/// The two RelateGeometries overloads differ only in handler type, which selects duq or dur.
	/// </summary>
	internal static unsafe void RelateGeometries(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2, boost.geometry.detail.relate.ox* handler, boost.geometry.strategy.intersection.ed* strategy)
	{
		duq(geometry1, geometry2, handler, strategy);
	}

	internal static unsafe void RelateGeometries(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2, boost.geometry.detail.relate.fs* handler, boost.geometry.strategy.intersection.ed* strategy)
	{
		dur(geometry1, geometry2, handler, strategy);
	}

	/// <summary>
	/// Inverts dut: true whenever dut returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsPointValid(priberen.math.ak* point)
	{
		return !dut(point);
	}

	/// <summary>
	/// Returns false at once if dau gives any nonzero result. Only when dau gives 0 does duu
	/// decide, and any value below 1 gives true. Both calls take segment_a, segment_b, then
	/// last_point; strategy is not used.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSpikeOrEqual(priberen.math.ak* last_point, priberen.math.ak* segment_a, priberen.math.ak* segment_b, boost.geometry.strategy.side.fo* strategy)
	{
		if (dau(segment_a, segment_b, last_point) != 0)
			return false;
		return duu(segment_a, segment_b, last_point) < 1;
	}

	/// <summary>
	/// duv fills the block at a, which is returned so it can be used in place.
	/// </summary>
	internal static unsafe boost.geometry.detail.NativeBlock40B* InitRobustPolicy(boost.geometry.detail.NativeBlock40B* a, boost.geometry.model.df* geometry, boost.geometry.strategy.intersection.ed* geometry2_or_strategy)
	{
		duv(a, geometry, geometry2_or_strategy);
		return a;
	}

	/// <summary>
	/// crm runs before duw. Every argument, including source_index and skip_adjacent, is passed
	/// through unchanged.
	/// </summary>
	internal static unsafe void GetSelfTurns(boost.geometry.model.df* geometry, boost.geometry.strategy.intersection.ed* strategy, boost.geometry.detail.NativeBlock40B* robust_policy, std.lu* turns, boost.geometry.detail.overlay.ov* interrupt_policy, int source_index, [MarshalAs(UnmanagedType.U1)] bool skip_adjacent)
	{
		crm();
		duw(geometry, strategy, robust_policy, turns, interrupt_policy, source_index, skip_adjacent);
	}

	/// <summary>
	/// A_0 is not read; the result depends only on cjj with the self-intersection failure type.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ApplySelfIntersectionFailure(std.lu* A_0)
	{
		return cjj(boost.geometry.validity_failure_type.failure_self_intersections);
	}

	internal static unsafe void Envelope(boost.geometry.model.kp* geometry, boost.geometry.model.no* mbr, boost.geometry.strategy.envelope.ft* strategy)
	{
		dux(geometry, mbr, strategy);
	}

	internal static unsafe void Expand(boost.geometry.model.no* box, boost.geometry.model.no* geometry, boost.geometry.strategy.expand.cartesian_box* strategy)
	{
		duy(box, geometry, strategy);
	}

	/// <summary>
	/// csz is called twice, then hhl. None of the three calls takes arguments, and their results
	/// are not used.
	/// </summary>
	internal static void InitializeOverlay()
	{
		csz();
		csz();
		hhl();
	}

	/// <summary>
	/// Sets up through hfj on a std.sj view; the matching Destroy(NativeBlock24B) tears down
	/// through hfi.
	/// </summary>
	internal static unsafe boost.geometry.NativeBlock24B* InitBlock(boost.geometry.NativeBlock24B* a)
	{
		hfj((std.sj*)a);
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CheckTurn(boost.geometry.detail.overlay.kg* turn)
	{
		return dvj(turn);
	}

	/// <summary>
	/// Empty body: the turns and geometries are not examined.
	/// </summary>
	internal static unsafe void CheckTurns(std.lv* A_0, std.lw* A_1, boost.geometry.model.kp* A_2, boost.geometry.model.kp* A_3, boost.geometry.strategy.intersection.ed* A_4)
	{
	}

	/// <summary>
	/// crm runs before dvs computes the area; the kp overload further down uses csz and dvy
	/// instead.
	/// </summary>
	internal static unsafe double Area(boost.geometry.model.df* geometry, boost.geometry.strategy.area.fb* strategy)
	{
		crm();
		return dvs(geometry, strategy);
	}

	internal static unsafe void Envelope(boost.geometry.model.df* geometry, boost.geometry.model.no* mbr, boost.geometry.strategy.envelope.ft* strategy)
	{
		dvu(geometry, mbr, strategy);
	}

	internal static unsafe void AssignInverse(boost.geometry.model.no* box)
	{
		dpj(box);
	}

	/// <summary>
	/// Adds the fixed value 16 and a new visit_no_policy to the caller's arguments, and returns the
	/// result of dvw unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool Partition(std.ns* forward_range, boost.geometry.detail.overlay.NativeBlock48* visitor, boost.geometry.detail.overlay.qr* expand_policy, boost.geometry.detail.overlay.qs* overlaps_policy)
	{
		return dvw(forward_range, visitor, expand_policy, overlaps_policy, 16ul, new boost.geometry.detail.partition.visit_no_policy());
	}

	/// <summary>
	/// Forwards to CountPoints, which picks one of two counting routines by add_for_open.
	/// </summary>
	internal static unsafe ulong NumberOfPoints(boost.geometry.model.kp* geometry, [MarshalAs(UnmanagedType.U1)] bool add_for_open)
	{
		return CountPoints(geometry, add_for_open);
	}

	internal static unsafe double Area(boost.geometry.model.kp* geometry, boost.geometry.strategy.area.fb* strategy)
	{
		csz();
		return dvy(geometry, strategy);
	}

	internal static unsafe void Convert(priberen.math.ak* geometry1, priberen.math.ak* geometry2)
	{
		ApplyConvert(geometry1, geometry2);
	}

	/// <summary>
	/// Only the x coordinate (index 0 via gqs) of each point is used. If eq1, the result is 1 when
	/// seg2X exceeds pointX, else -1, so a tie gives -1; if eq2, it is -1 when seg1X exceeds
	/// pointX, else 1. Otherwise the result is 2 when pointX lies strictly between seg1X below and
	/// seg2X above, -2 for the mirror case, and 0 otherwise. Example: point 2, seg1 1, seg2 3, no
	/// flags: 1&lt;2 and 3&gt;2, so 2.
	/// </summary>
	internal static unsafe int ComputeTurnSide(priberen.math.ak* point, priberen.math.ak* seg1, priberen.math.ak* seg2, [MarshalAs(UnmanagedType.U1)] bool eq1, [MarshalAs(UnmanagedType.U1)] bool eq2)
	{
		double pointX = gqs(point, 0L);
		double seg1X = gqs(seg1, 0L);
		double seg2X = gqs(seg2, 0L);
		if (eq1)
			return seg2X > pointX ? 1 : -1;
		if (eq2)
			return seg1X > pointX ? -1 : 1;
		if (seg1X < pointX && seg2X > pointX)
			return 2;
		if (seg2X < pointX && seg1X > pointX)
			return -2;
		return 0;
	}

	/// <summary>
	/// Any pair of the three points that is equal under dwc gives 0 at once. Otherwise the dbg
	/// tests pick the argument order for dwd: (p, p1, p2) when both dbg(p,p1) and dbg(p,p2) hold;
	/// (p1, p2, p) when dbg(p,p1) fails but dbg(p1,p2) holds; (p2, p, p1) in every other case.
	/// </summary>
	internal static unsafe double SideValue(priberen.math.ak* p1, priberen.math.ak* p2, priberen.math.ak* p, boost.geometry.strategy.side.fo.fp* epsp)
	{
		if (dwc(p1, p2) || dwc(p1, p) || dwc(p2, p))
			return 0d;
		if (dbg(p, p1))
			return dbg(p, p2) ? dwd(p, p1, p2, epsp) : dwd(p2, p, p1, epsp);
		if (dbg(p1, p2))
			return dwd(p1, p2, p, epsp);
		return dwd(p2, p, p1, epsp);
	}

	/// <summary>
	/// gyp on dvp(polygon) must be true, and then dwu on the interior rings; dwu is skipped when
	/// the first test fails.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValidRings(boost.geometry.model.kp* polygon)
	{
		return gyp(dvp(polygon)) && dwu(InteriorRings(polygon));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool MatchMatrix(boost.geometry.detail.relate.fa* matrix)
	{
		return dwv(matrix);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool MatchMatrixPartial(boost.geometry.detail.relate.fa* matrix)
	{
		return dww(matrix);
	}

	/// <summary>
	/// Append, InteriorRings and their targets PushBack and GetInteriors are one-line forwards that
	/// end at hgw and ctj.
	/// </summary>
	internal static unsafe void Append(std.kr* rng, boost.geometry.model.kp* value)
	{
		PushBack(rng, value);
	}

	internal static unsafe std.kq* InteriorRings(boost.geometry.model.kp* polygon)
	{
		return GetInteriors(polygon);
	}

	internal static unsafe void Destroy(boost.geometry.NativeBlock24B* a)
	{
		hfi((std.sj*)a);
	}

	internal static unsafe void Destroy(std.rf* a)
	{
		Destroy((std.sf*)a);
	}

	internal static unsafe void Destroy(std.ri* a)
	{
		Destroy((std.sb*)a);
	}

	internal static unsafe void Destroy(boost.geometry.detail.overlay.sort_by_side.rj* a)
	{
		hfm((std.sm*)a);
	}

	/// <summary>
	/// dou always runs; the low bit of A_0 then decides whether the 120 bytes at a are also
	/// released with delete. The same address is returned either way, so after a release it must
	/// not be dereferenced.
	/// </summary>
	internal static unsafe void* DestroyAndFree(std.og* a, uint A_0)
	{
		dou(a);
		if ((A_0 & 1u) != 0u)
			delete((void*)a, 120ul);
		return (void*)a;
	}

	internal static unsafe std.kq* GetInteriors(boost.geometry.model.kp* polygon)
	{
		return ctj(polygon);
	}

	internal static unsafe void PushBack(std.kr* range, boost.geometry.model.kp* item)
	{
		hgw(range, item);
	}

	/// <summary>
	/// Each component is read through dxp and combined as ux*vy - uy*vx. If dxp returns the stored
	/// values, u = (1, 0) and v = (0, 1) give 1*1 - 0*0 = 1, and swapping u and v gives -1.
	/// </summary>
	internal static unsafe double CrossProduct(double* ux, double* uy, double* vx, double* vy)
	{
		return dxp(ux) * dxp(vy) - dxp(uy) * dxp(vx);
	}

	/// <summary>
	/// Stores only the address of point in the block's first field. The point is not copied and
	/// must outlive the block.
	/// </summary>
	internal static unsafe boost.geometry.detail.NativeBlock8N* InitReference(boost.geometry.detail.NativeBlock8N* a, priberen.math.ak* point)
	{
		*(priberen.math.ak**)a = point;
		return a;
	}

	internal static unsafe boost.geometry.detail.NativeBlock8O* InitReference(boost.geometry.detail.NativeBlock8O* a, priberen.math.ak* point)
	{
		*(priberen.math.ak**)a = point;
		return a;
	}

	/// <summary>
	/// dxq runs, with no arguments, before dsr receives both geometries.
	/// </summary>
	internal static unsafe void ApplyConvert(priberen.math.ak* geometry1, priberen.math.ak* geometry2)
	{
		dxq();
		dsr(geometry1, geometry2);
	}

	/// <summary>
	/// csz runs first; add_for_open true selects dxr and false selects dxs.
	/// </summary>
	internal static unsafe ulong CountPoints(boost.geometry.model.kp* geometry, [MarshalAs(UnmanagedType.U1)] bool add_for_open)
	{
		csz();
		return add_for_open ? dxr(geometry) : dxs(geometry);
	}

	/// <summary>
	/// Always false, whatever the ring identifier or turn info.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsExcludedRingTurn(boost.geometry.ring_identifier* A_0, boost.geometry.detail.overlay.ring_turn_info* A_1)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreNotEqual(std.rk* a, std.rk* _Right)
	{
		return !AreEqual(a, _Right);
	}

	internal static unsafe std.rx* GetPointer(std.rk* a)
	{
		return hgg(GetValue(a));
	}

	internal static unsafe boost.geometry.detail.overlay.NativeBlock8S* InitReference(boost.geometry.detail.overlay.NativeBlock8S* a, std.lv* turns)
	{
		*(std.lv**)a = turns;
		return a;
	}

	/// <summary>
	/// The data is fetched before the allocator, and both go to dya.
	/// </summary>
	internal static unsafe void Destroy(std.sb* a)
	{
		std.td* data = GetData(a);
		dya(data, GetAllocator(a));
	}

	internal static unsafe boost.geometry.detail.overlay.NativeBlock8T* InitReference(boost.geometry.detail.overlay.NativeBlock8T* a, std.lv* turns)
	{
		*(std.lv**)a = turns;
		return a;
	}

	internal static unsafe std.rh* Increment(std.rh* a)
	{
		Increment((std.rg*)a);
		return a;
	}

	internal static unsafe std.sc* GetPointer(std.rh* a)
	{
		return hgf(dsy(a));
	}

	/// <summary>
	/// Unlike the other AreNotEqual overloads, this one negates dsz instead of a first-8-bytes
	/// comparison.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreNotEqual(std.rg* a, std.rg* _Right)
	{
		return !dsz(a, _Right);
	}

	internal static unsafe std.rg* Increment(std.rg* a)
	{
		dtb((std.th*)a);
		return a;
	}

	internal static unsafe std.sc* GetPointer(std.rg* a)
	{
		return hge(dta(a));
	}

	/// <summary>
	/// End through dtd; the first pointer-sized field of the data is the end node.
	/// </summary>
	internal static unsafe std.rh* End(std.sf* a, std.rh* b)
	{
		std.sx* c = dtd(a);
		InitIterator(b, *(std.sw**)c, c);
		return b;
	}

	internal static unsafe void Destroy(std.sf* a)
	{
		std.sx* data = dtd(a);
		dyc(data, dte(a));
	}

	internal static unsafe std.jl* Increment(std.jl* a)
	{
		dth((std.qk*)a);
		return a;
	}

	internal static unsafe std.ql* GetPointer(std.jl* a)
	{
		return hgd(dtg(a));
	}

	internal static unsafe std.qj* GetDataConst(std.qh* a)
	{
		return hjj((std.qj*)a);
	}

	internal static unsafe std.sl* GetAllocator(std.qh* a)
	{
		return hgp((std.tl*)a);
	}

	internal static unsafe std.pl* GetData(std.om* a)
	{
		return hjk((std.pl*)a);
	}

	internal static unsafe boost.geometry.detail.overlay.kg* GetTurn(std.ot* a)
	{
		return hgc(dcy(a));
	}

	internal static unsafe boost.geometry.detail.overlay.kg* GetTurn(std.ou* a)
	{
		return hgb(ddb(a));
	}

	internal static unsafe std.mp* GetAllocator(std.mg* a)
	{
		return hgv((std.ni*)a);
	}

	/// <summary>
	/// The long at cyz(a) is reinterpreted as unsigned, so a stored -1 would read back as 2^64 - 1.
	/// </summary>
	internal static unsafe ulong Count(std.ly* a)
	{
		return (ulong)(*(long*)cyz(a));
	}

	/// <summary>
	/// The end position is the sum of the longs at cza(a) and jdu(a), while Begin below uses only
	/// cza(a). With 5 and 3 stored, Begin is at 5 and End at 8; a 0 at jdu makes the range empty.
	/// </summary>
	internal static unsafe std.md* End(std.ly* a, std.md* b)
	{
		std.mq* g = hjm(cxu(a));
		ulong d = (ulong)(*(long*)cza(a) + *(long*)jdu(a));
		InitIterator(b, d, (std._Container_base12*)g);
		return b;
	}

	internal static unsafe std.md* Begin(std.ly* a, std.md* b)
	{
		std.mq* g = hjm(cxu(a));
		ulong d = (ulong)(*(long*)cza(a));
		InitIterator(b, d, (std._Container_base12*)g);
		return b;
	}

	/// <summary>
	/// The key is a ring_identifier; the data comes from jdn and the node from dye.
	/// </summary>
	internal static unsafe std.rk* Find(std.mh* a, std.rk* b, boost.geometry.ring_identifier* _Keyval)
	{
		std.mr* g = jdn(a);
		std.nm* d = dye(a, _Keyval);
		InitIterator(b, d, g);
		return b;
	}

	internal static unsafe std.rk* End(std.mh* a, std.rk* b)
	{
		std.mr* c = jdn(a);
		InitIterator(b, *(std.nm**)c, c);
		return b;
	}

	/// <summary>
	/// True when ddx reports operation_blocked.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsBlocked(boost.geometry.detail.overlay.oy* a)
	{
		return ddx(a, boost.geometry.detail.overlay.operation_type.operation_blocked);
	}

	/// <summary>
	/// Both BuildBlock variants read the first long of a and pass it to dge with b; this one adds
	/// true as a third argument, and the other leaves it out.
	/// </summary>
	internal static unsafe boost.geometry.NativeBlock40B* BuildBlockWithFlag(boost.geometry.detail.NativeBlock8G* a, boost.geometry.NativeBlock40B* b)
	{
		dge(b, *(long*)a, true);
		return b;
	}

	internal static unsafe boost.geometry.NativeBlock40B* BuildBlock(boost.geometry.detail.NativeBlock8G* a, boost.geometry.NativeBlock40B* b)
	{
		dge(b, *(long*)a);
		return b;
	}

	/// <summary>
	/// Returns a new default cartesian_segment on each call; no state is kept.
	/// </summary>
	internal static boost.geometry.strategy.expand.cartesian_segment CreateExpandStrategy()
	{
		return new boost.geometry.strategy.expand.cartesian_segment();
	}

	internal static unsafe std.mv* GetData(std.ml* a)
	{
		return hjn((std.mv*)a);
	}

	internal static unsafe std.qk* Find(std.ml* a, std.qk* b, long* _Keyval)
	{
		std.mv* g = GetData(a);
		std.nn* d = dod(a, _Keyval);
		InitIterator(b, d, g);
		return b;
	}

	internal static unsafe std.qk* End(std.ml* a, std.qk* b)
	{
		std.mv* c = GetData(a);
		InitIterator(b, *(std.nn**)c, c);
		return b;
	}

	internal static unsafe std.bl* GetAllocatorRef(std.bg* a)
	{
		return hgx((std.bp*)a);
	}

	/// <summary>
	/// GetAllocatorRef is called but its result is not stored; b is returned as given.
	/// </summary>
	internal static unsafe std.bl* GetAllocator(std.bg* a, std.bl* b)
	{
		GetAllocatorRef(a);
		return b;
	}

	/// <summary>
	/// True only when dkb gives zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEmpty(std.bg* a)
	{
		return dkb(a) == 0ul;
	}

	/// <summary>
	/// Returns the same pointer; nothing is copied or moved.
	/// </summary>
	internal static unsafe long* Forward(long* _Val)
	{
		return _Val;
	}

	internal static unsafe void Destroy(std.sq* a)
	{
		hgh((std.rn*)a);
	}

	internal static unsafe void Destroy(std.sr* a)
	{
		hgi((std.rq*)a);
	}

	internal static unsafe void Destroy(std.ss* a)
	{
		hgj((std.rs*)a);
	}

	internal static unsafe void Destroy(std.su* a)
	{
		hgk((std.ru*)a);
	}

	internal static unsafe void Destroy(std.sv* a)
	{
		Destroy((std.sz*)a);
	}

	/// <summary>
	/// These overloads forward to native initialisers (hgo, hgn, dtt, dtc) instead of writing the
	/// node themselves.
	/// </summary>
	internal static unsafe std.iu* InitIterator(std.iu* a, boost.geometry.detail.overlay.turn_operation_index* A_0, std._Container_base0* A_1)
	{
		hgo((std.tg*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.rh* InitIterator(std.rh* a, std.sw* A_0, std.sx* A_1)
	{
		InitIterator((std.rg*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.iw* InitIterator(std.iw* a, boost.geometry.detail.overlay.NativeBlock40E* A_0, std._Container_base0* A_1)
	{
		hgn((std.ix*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.md* InitIterator(std.md* a, ulong A_0, std._Container_base12* A_1)
	{
		dtt((std.mf*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.rk* InitIterator(std.rk* a, std.nm* A_0, std.mr* A_1)
	{
		InitIterator((std.tc*)a, A_0, A_1);
		return a;
	}

	internal static unsafe std.rg* InitIterator(std.rg* a, std.sw* A_0, std.sx* A_1)
	{
		dtc((std.th*)a, A_0, A_1);
		return a;
	}

	/// <summary>
	/// The data from due and the allocator from duf go to dyg, the same pattern as the sf and sb
	/// variants.
	/// </summary>
	internal static unsafe void Destroy(std.sz* a)
	{
		std.tn* data = due(a);
		dyg(data, duf(a));
	}

	internal static unsafe boost.geometry.detail.NativeBlock8K* InitReference(boost.geometry.detail.NativeBlock8K* a, boost.geometry.model.no* geometry)
	{
		*(boost.geometry.model.no**)a = geometry;
		return a;
	}

	internal static unsafe boost.geometry.detail.NativeBlock8J* InitReference(boost.geometry.detail.NativeBlock8J* a, boost.geometry.model.no* geometry)
	{
		*(boost.geometry.model.no**)a = geometry;
		return a;
	}

	/// <summary>
	/// Compares only the first 8 bytes, the node slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreEqual(std.rk* a, std.rk* _Right)
	{
		return *(long*)a == *(long*)_Right;
	}

	internal static unsafe std.rx* GetValue(std.rk* a)
	{
		return (std.rx*)(*(byte**)a + 32);
	}

	/// <summary>
	/// Writes the node and then registers _Plist through guw, the same layout as the other node
	/// iterators.
	/// </summary>
	internal static unsafe std.tc* InitIterator(std.tc* a, std.nm* _Pnode, std.mr* _Plist)
	{
		*(std.nm**)a = _Pnode;
		guw((std._Iterator_base0*)a, (void*)_Plist);
		return a;
	}

	/// <summary>
	/// GetData and GetAllocator for std.sb supply the two arguments that Destroy(std.sb) passes to
	/// dya.
	/// </summary>
	internal static unsafe std.td* GetData(std.sb* a)
	{
		return hjv((std.td*)a);
	}

	internal static unsafe std.te* GetAllocator(std.sb* a)
	{
		return hhb((std.tq*)a);
	}
}
