/*
 * Thin helpers over native geometry data: most methods cast a pointer to a base or container type,
 * hand it to another Module1 method, and return the original pointer so calls can be chained. A
 * few hold small pure rules instead, such as mapping side and position codes, testing sides by
 * multiplying them, keeping a visit state in the first int of visit_info, and classifying validity
 * failure codes. An area sum runs in three steps: ctg zeroes a double, ctl adds one term per pair
 * of points, and ctm or cua halves the total. Paired copy methods pass values between static
 * fields, so the order in which they run decides what ends up in each field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static void ceq()
	{
	}

	internal static void cer()
	{
	}

	internal static void ces()
	{
	}

	internal static void cet()
	{
	}

	/// <summary>
	/// Handles the geometry exception as its std.exception base, which works because the cast
	/// assumes that base sits at the start of the object, and passes it to goe; cow, cpd and cqg
	/// all reach goe by going through this method.
	/// </summary>
	internal static unsafe void ceu(boost.geometry.exception* exception)
	{
		std.exception* baseException = (std.exception*)exception;
		Module1.goe(baseException);
	}

	internal static void cev()
	{
	}

	internal static void cex()
	{
	}

	/// <summary>
	/// Reaches gol in two steps: the container becomes its std.bi base, and cez then treats that as
	/// the _Bxty buffer at its start, so both types must begin at the same address.
	/// </summary>
	internal static unsafe void cey(std.bh* container)
	{
		std.bi* baseContainer = (std.bi*)container;
		Module1.cez(baseContainer);
	}

	internal static unsafe void cez(std.bi* container)
	{
		std.bi._Bxty* buffer = (std.bi._Bxty*)container;
		Module1.gol(buffer);
	}

	/// <summary>
	/// Placement form of new that ignores size and placement and simply returns where, so the
	/// caller supplies the storage and is responsible for how long it lives.
	/// </summary>
	internal static unsafe void* @new(ulong size, void* where, m.__clr_placement_new_t placement)
	{
		void* result = where;
		return result;
	}

	internal static void cfd()
	{
	}

	internal static void cfe()
	{
	}

	internal static void cff()
	{
	}

	internal static void cfg()
	{
	}

	internal static void cfh()
	{
	}

	internal static void cfi()
	{
	}

	internal static void cfk()
	{
	}

	internal static void cfl()
	{
	}

	internal static void cfm()
	{
	}

	internal static void cfn()
	{
	}

	internal static void cfo()
	{
	}

	internal static void cfp()
	{
	}

	internal static void cfq()
	{
	}

	internal static void cfr()
	{
	}

	internal static void cfs()
	{
	}

	internal static void cft()
	{
	}

	internal static void cfu()
	{
	}

	internal static void cfv()
	{
	}

	internal static void cfw()
	{
	}

	internal static void cfx()
	{
	}

	internal static void cfy()
	{
	}

	internal static void cfz()
	{
	}

	internal static void cga()
	{
	}

	internal static void cgb()
	{
	}

	/// <summary>
	/// Copies amn into aml; cge then copies aml on into amj, so amj receives amn's value only if
	/// this method runs first.
	/// </summary>
	internal static void cgd()
	{
		Module1.aml = Module1.amn;
	}

	internal static void cge()
	{
		Module1.amj = Module1.aml;
	}

	/// <summary>
	/// Each pair from here down follows the same rule: the first method copies a field one step
	/// down the chain, and the second copies that result into the next field, so the two must run
	/// in declaration order for the value to reach the last field.
	/// </summary>
	internal static void cgg()
	{
		Module1.ame = Module1.amg;
	}

	internal static void cgh()
	{
		Module1.amc = Module1.ame;
	}

	internal static void cgj()
	{
		Module1.alw = Module1.aly;
	}

	internal static void cgk()
	{
		Module1.alu = Module1.alw;
	}

	internal static void cgm()
	{
		Module1.alp = Module1.alr;
	}

	internal static void cgn()
	{
		Module1.aln = Module1.alp;
	}

	internal static void cgp()
	{
		Module1.ali = Module1.alk;
	}

	internal static void cgq()
	{
		Module1.alg = Module1.ali;
	}

	internal static void cgr()
	{
	}

	internal static void cgs()
	{
	}

	internal static void cgt()
	{
	}

	internal static void cgu()
	{
	}

	internal static void cgw()
	{
		Module1.aof = Module1.aoh;
	}

	internal static void cgx()
	{
		Module1.aod = Module1.aof;
	}

	internal static void cgz()
	{
		Module1.any = Module1.aoa;
	}

	internal static void cha()
	{
		Module1.anw = Module1.any;
	}

	internal static void chc()
	{
		Module1.anq = Module1.ans;
	}

	internal static void chd()
	{
		Module1.ano = Module1.anq;
	}

	internal static void chf()
	{
		Module1.anj = Module1.anl;
	}

	internal static void chg()
	{
		Module1.anh = Module1.anj;
	}

	internal static void chi()
	{
		Module1.anb = Module1.ane;
	}

	internal static void chj()
	{
		Module1.amz = Module1.anb;
	}

	internal static void chk()
	{
	}

	internal static void chl()
	{
	}

	internal static void chm()
	{
	}

	internal static void chn()
	{
	}

	/// <summary>
	/// Gives a zero-determinant error the same handling as the other exceptions by passing it to
	/// goe as its std.exception base.
	/// </summary>
	internal static unsafe void chp(priberen.math.zero_determinant* exception)
	{
		std.exception* baseException = (std.exception*)exception;
		Module1.goe(baseException);
	}

	internal static unsafe void chv(boost.qvm.zero_determinant_error* exception)
	{
	}

	internal static void cii()
	{
	}

	internal static void cij()
	{
	}

	internal static void cik()
	{
	}

	internal static void cil()
	{
	}

	internal static void cim()
	{
	}

	internal static void cin()
	{
	}

	/// <summary>
	/// Views the segment as a std.bo pair, passes it to gql, and returns the same segment pointer
	/// so the call can be chained.
	/// </summary>
	internal static unsafe boost.geometry.model.ba* cio(boost.geometry.model.ba* segment)
	{
		std.bo* pair = (std.bo*)segment;
		Module1.gql(pair);
		boost.geometry.model.ba* result = segment;
		return result;
	}

	/// <summary>
	/// Calls cis for its side effects before cit does the actual check; the strategy is passed to
	/// cit by value, so cit works on a copy of it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cir(boost.geometry.model.ba* geometry, boost.geometry.eb* visitor, boost.geometry.default_strategy* strategy)
	{
		Module1.cis();
		bool result = Module1.cit(geometry, visitor, *strategy);
		return result;
	}

	/// <summary>
	/// Reads index 0 of the segment, viewed as a priberen.math.ak, through gqs; cix does the same
	/// through gqu. ctl uses the same two accessors on points.
	/// </summary>
	internal static unsafe double ciw(boost.geometry.model.ba* segment)
	{
		double result = Module1.gqs((priberen.math.ak*)segment, 0L);
		return result;
	}

	internal static unsafe double cix(boost.geometry.model.ba* segment)
	{
		double result = Module1.gqu((priberen.math.ak*)segment, 0L);
		return result;
	}

	/// <summary>
	/// Calls cis and cjo before cji does the work; cja follows the same order but finishes with
	/// cjh.
	/// </summary>
	internal static unsafe void ciz(boost.geometry.model.ba* geometry, priberen.math.ak* point)
	{
		Module1.cis();
		Module1.cjo();
		Module1.cji(geometry, point);
	}

	internal static unsafe void cja(boost.geometry.model.ba* geometry, priberen.math.ak* point)
	{
		Module1.cis();
		Module1.cjo();
		Module1.cjh(geometry, point);
	}

	/// <summary>
	/// The strategy argument is never read, so only the two points decide the result, through cjr
	/// and then cjv.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cjc(priberen.math.ak* point1, priberen.math.ak* point2, boost.geometry.strategy.within.cartesian_point_point* strategy)
	{
		return Module1.cjr(point1, point2);
	}

	/// <summary>
	/// True because IsValidFailureCode accepts no_failure; cjp and cjq depend on this in their else
	/// branch.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNoValidityFailure()
	{
		return Module1.IsValidFailureCode(boost.geometry.validity_failure_type.no_failure);
	}

	/// <summary>
	/// Always false, because IsValidFailureCode accepts only no_failure and
	/// failure_duplicate_points.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool cje()
	{
		return Module1.IsValidFailureCode(boost.geometry.validity_failure_type.failure_wrong_topological_dimension);
	}

	/// <summary>
	/// Stores the geometry pointer as a 64-bit value in the first eight bytes of the block and
	/// returns the block; ckj and ckm later read that pointer back from the same slot.
	/// </summary>
	internal static unsafe NativeBlock8M* cjf(NativeBlock8M* block, boost.geometry.model.ba* geometry)
	{
		*(long*)block = (long)geometry;
		NativeBlock8M* result = block;
		return result;
	}

	internal static unsafe NativeBlock8L* cjg(NativeBlock8L* block, boost.geometry.model.ba* geometry)
	{
		*(long*)block = (long)geometry;
		NativeBlock8L* result = block;
		return result;
	}

	/// <summary>
	/// Accepts exactly two codes, no_failure and failure_duplicate_points; every other code returns
	/// false. For example, no_failure skips the empty branch and reaches true, while
	/// failure_invalid_coordinate returns false early.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsValidFailureCode(boost.geometry.validity_failure_type failure)
	{
		bool result;
		if (failure == boost.geometry.validity_failure_type.no_failure)
		{
		}
		else if (failure != boost.geometry.validity_failure_type.failure_duplicate_points)
		{
			result = false;
			return result;
		}
		result = true;
		return result;
	}

	internal static unsafe void cjm(boost.geometry.model.ba* geometry, priberen.math.ak* point)
	{
	}

	internal static unsafe void cjn(boost.geometry.model.ba* geometry, priberen.math.ak* point)
	{
	}

	/// <summary>
	/// Calls gru on the visitor first. If cjs holds, the result is !cjt(), which is true because
	/// cjt is false; otherwise it is !IsNoValidityFailure(), which is false. In effect the result
	/// equals cjs(point).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cjp(NativeBlock8L* point, boost.geometry.eb* visitor)
	{
		Module1.gru(visitor);
		bool result;
		if (Module1.cjs(point))
		{
			result = !Module1.cjt();
		}
		else
		{
			result = !Module1.IsNoValidityFailure();
		}
		return result;
	}

	/// <summary>
	/// Follows the same steps as cjp but tests the point with cju, so the result ends up equal to
	/// cju(point).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cjq(NativeBlock8M* point, boost.geometry.eb* visitor)
	{
		Module1.gru(visitor);
		bool result;
		if (Module1.cju(point))
		{
			result = !Module1.cjt();
		}
		else
		{
			result = !Module1.IsNoValidityFailure();
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cjr(priberen.math.ak* point1, priberen.math.ak* point2)
	{
		return Module1.cjv(point1, point2);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cjs(NativeBlock8L* point)
	{
		return Module1.cjx(point);
	}

	/// <summary>
	/// Always false, because failure_invalid_coordinate is not one of the two codes
	/// IsValidFailureCode accepts.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool cjt()
	{
		return Module1.IsValidFailureCode(boost.geometry.validity_failure_type.failure_invalid_coordinate);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cju(NativeBlock8M* point)
	{
		return Module1.cjw(point);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cka(NativeBlock8M* point)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ckb(NativeBlock8L* point)
	{
		return false;
	}

	/// <summary>
	/// Returns the negation of gry applied to the double that t points at, so t must point to a
	/// readable value.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNotFinite(double* t)
	{
		return !Module1.gry(*t);
	}

	internal static unsafe double cke(NativeBlock8M* p)
	{
		double result = Module1.ckj(p);
		return result;
	}

	internal static unsafe double ckf(NativeBlock8L* p)
	{
		double result = Module1.ckk(p);
		return result;
	}

	internal static unsafe double ckg(NativeBlock8L* p)
	{
		double result = Module1.ckl(p);
		return result;
	}

	internal static unsafe double ckh(NativeBlock8M* p)
	{
		double result = Module1.ckm(p);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cki(priberen.math.ak* point1, priberen.math.ak* point2)
	{
		return true;
	}

	/// <summary>
	/// Reads the geometry pointer that cjf stored in the block's first eight bytes and passes it
	/// with index 0 to grq; ckk, ckl and ckm do the same through grr, grs and grt.
	/// </summary>
	internal static unsafe double ckj(NativeBlock8M* block)
	{
		double result = Module1.grq(*(long*)block, 0L);
		return result;
	}

	internal static unsafe double ckk(NativeBlock8L* block)
	{
		double result = Module1.grr(*(long*)block, 0L);
		return result;
	}

	internal static unsafe double ckl(NativeBlock8L* block)
	{
		double result = Module1.grs(*(long*)block, 0L);
		return result;
	}

	internal static unsafe double ckm(NativeBlock8M* block)
	{
		double result = Module1.grt(*(long*)block, 0L);
		return result;
	}

	internal static void ckn()
	{
	}

	internal static void cko()
	{
	}

	internal static void ckp()
	{
	}

	internal static void ckq()
	{
	}

	internal static void ckr()
	{
	}

	internal static void cks()
	{
	}

	/// <summary>
	/// Treats the model as its std.er container, calls gsl on it, and returns self for chaining.
	/// </summary>
	internal static unsafe boost.geometry.model.ek* ckt(boost.geometry.model.ek* self)
	{
		std.er* container = (std.er*)self;
		Module1.gsl(container);
		boost.geometry.model.ek* result = self;
		return result;
	}

	internal static unsafe void cku(boost.geometry.model.ep* self)
	{
		std.eq* container = (std.eq*)self;
		Module1.gsh(container);
	}

	/// <summary>
	/// Operator-style method that passes both operands, viewed as std.eq containers, to jfr and
	/// returns the left operand so assignments can be chained; cky does the same for model.ep.
	/// </summary>
	[SpecialName]
	internal static unsafe boost.geometry.model.ej* ckw(boost.geometry.model.ej* self, boost.geometry.model.ej* other)
	{
		std.eq* container = (std.eq*)self;
		Module1.jfr(container, (std.eq*)other);
		boost.geometry.model.ej* result = self;
		return result;
	}

	internal static unsafe void ckx(boost.geometry.model.ej* self)
	{
		std.eq* container = (std.eq*)self;
		Module1.gsh(container);
	}

	[SpecialName]
	internal static unsafe boost.geometry.model.ep* cky(boost.geometry.model.ep* self, boost.geometry.model.ep* other)
	{
		std.eq* container = (std.eq*)self;
		Module1.jfr(container, (std.eq*)other);
		boost.geometry.model.ep* result = self;
		return result;
	}

	/// <summary>
	/// Like cky but goes through gsi instead of jfr, while still viewing both operands as std.eq
	/// and returning self; jcw is the model.ej counterpart.
	/// </summary>
	internal static unsafe boost.geometry.model.ep* jcx(boost.geometry.model.ep* self, boost.geometry.model.ep* other)
	{
		std.eq* container = (std.eq*)self;
		Module1.gsi(container, (std.eq*)other);
		boost.geometry.model.ep* result = self;
		return result;
	}

	internal static unsafe boost.geometry.model.ej* jcw(boost.geometry.model.ej* self, boost.geometry.model.ej* other)
	{
		std.eq* container = (std.eq*)self;
		Module1.gsi(container, (std.eq*)other);
		boost.geometry.model.ej* result = self;
		return result;
	}

	internal static unsafe void cla(priberen.math.linear_dependend_axes* exception)
	{
		std.exception* baseException = (std.exception*)exception;
		Module1.goe(baseException);
	}

	/// <summary>
	/// Calls gsu on the iterator base with the element pointer and container, then returns self;
	/// clm, clo, cly and crb use the same pattern with their own element types.
	/// </summary>
	internal static unsafe std.ev* cle(std.ev* self, priberen.math.dg* pointer, std._Container_base0* container)
	{
		std.ex* iterator = (std.ex*)self;
		Module1.gsu(iterator, pointer, container);
		std.ev* result = self;
		return result;
	}

	/// <summary>
	/// Forwards to cll through the relate.fi base, which the cast assumes begins at the same
	/// address as the fd.fe object.
	/// </summary>
	internal static unsafe void clh(boost.geometry.detail.relate.fd.fe* self)
	{
		boost.geometry.detail.relate.fi* baseSelf = (boost.geometry.detail.relate.fi*)self;
		Module1.cll(baseSelf);
	}

	internal static unsafe std.fh* clm(std.fh* self, boost.geometry.detail.overlay.fm* pointer, std._Container_base0* container)
	{
		std.fn* iterator = (std.fn*)self;
		Module1.gsw(iterator, pointer, container);
		std.fh* result = self;
		return result;
	}

	internal static unsafe std.fw* clo(std.fw* self, boost.geometry.detail.relate.fq* pointer, std._Container_base0* container)
	{
		std.fx* iterator = (std.fx*)self;
		Module1.gsx(iterator, pointer, container);
		std.fw* result = self;
		return result;
	}

	internal static unsafe void clp(NativeBlock24C* self)
	{
		std.fz* container = (std.fz*)self;
		Module1.gsy(container);
	}

	/// <summary>
	/// Calls gsz on the block viewed as a gr iterator and returns the block; clx does the same with
	/// gta on a gs iterator.
	/// </summary>
	internal static unsafe NativeBlock40D* clw(NativeBlock40D* self)
	{
		boost.iterators.gr* iterator = (boost.iterators.gr*)self;
		Module1.gsz(iterator);
		NativeBlock40D* result = self;
		return result;
	}

	internal static unsafe NativeBlock8R* clx(NativeBlock8R* self)
	{
		boost.iterators.gs* iterator = (boost.iterators.gs*)self;
		Module1.gta(iterator);
		NativeBlock8R* result = self;
		return result;
	}

	internal static unsafe std.gg* cly(std.gg* self, NativeBlock136* pointer, std._Container_base0* container)
	{
		std.gj* iterator = (std.gj*)self;
		Module1.gtb(iterator, pointer, container);
		std.gg* result = self;
		return result;
	}

	internal static unsafe void* @new(ulong size, void* where, j.__clr_placement_new_t placement)
	{
		void* result = where;
		return result;
	}

	internal static void cms()
	{
	}

	internal static void cmt()
	{
	}

	internal static void cmu()
	{
	}

	internal static void cmv()
	{
	}

	internal static unsafe void cmx(priberen.math.zero_magnitude_rotation_axis* exception)
	{
		std.exception* baseException = (std.exception*)exception;
		Module1.goe(baseException);
	}

	internal static unsafe void cnc(boost.qvm.zero_magnitude_error* exception)
	{
	}

	internal static void cno()
	{
	}

	internal static void cnp()
	{
	}

	internal static void cnq()
	{
	}

	internal static void cnr()
	{
	}

	internal static void cns()
	{
	}

	internal static void cnt()
	{
	}

	internal static void cnu()
	{
	}

	internal static void cnv()
	{
	}

	internal static void cnw()
	{
	}

	internal static void cnx()
	{
	}

	internal static void cny()
	{
	}

	internal static void cnz()
	{
	}

	internal static void coa()
	{
	}

	internal static void cob()
	{
	}

	internal static void coc()
	{
	}

	internal static void cod()
	{
	}

	internal static void coe()
	{
	}

	internal static void cof()
	{
	}

	internal static void cog()
	{
	}

	internal static void coh()
	{
	}

	/// <summary>
	/// Maps v_to to a side value: 1 and 3 give 0, 2 gives 1, and anything else (0, negative
	/// numbers, 4 and above) gives -1. For example, v_to = 5 fails v_to &lt;= 1, passes != 3, is
	/// not 2, and so gives -1. The first parameter is ignored.
	/// </summary>
	internal static int GetSideValue(int unused, int v_to)
	{
		int result;
		if (v_to <= 1)
		{
			result = ((v_to == 1) ? 0 : -1);
		}
		else if (v_to != 3)
		{
			result = ((v_to == 2) ? 1 : -1);
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Increments exactly one of the three counters: values 1 and 3 count as on_end, 2 counts as
	/// in_segment, and any other value counts as outside_segment. All three pointers must be valid,
	/// because any of them may be written.
	/// </summary>
	internal static unsafe void CountPosition(int pos_val, int* in_segment_count, int* on_end_count, int* outside_segment_count)
	{
		if (pos_val != 1 && pos_val != 3)
		{
			if (pos_val == 2)
			{
				*in_segment_count = *in_segment_count + 1;
			}
			else
			{
				*outside_segment_count = *outside_segment_count + 1;
			}
		}
		else
		{
			*on_end_count = *on_end_count + 1;
		}
	}

	/// <summary>
	/// Fills the direction through the cok overload that takes 100, false, 0, 0, and returns the
	/// same pointer.
	/// </summary>
	internal static unsafe boost.geometry.policies.relate.direction_type* con(boost.geometry.policies.relate.direction_type* direction)
	{
		Module1.cok(direction, 100, false, 0, 0);
		boost.geometry.policies.relate.direction_type* result = direction;
		return result;
	}

	/// <summary>
	/// Starts num at 1 when crg(sides) is 1 and at -1 otherwise. When which is 65, num is negated
	/// and the two selections swap, so the changes cancel out: with crg = 1, both cases give
	/// arrivalA = -1 and arrivalB = 1.
	/// </summary>
	internal static unsafe boost.geometry.policies.relate.direction_type* coo(boost.geometry.policies.relate.direction_type* direction, boost.geometry.side_info* sides, sbyte which, int how_a, int how_b)
	{
		int num = (Module1.crg(sides) == 1) ? 1 : -1;
		bool flag = which == 65;
		if (flag)
		{
			num = -num;
		}
		int arrivalB = flag ? -num : num;
		int arrivalA = flag ? num : -num;
		Module1.cok(direction, sides, 115, how_a, how_b, arrivalA, arrivalB, false);
		boost.geometry.policies.relate.direction_type* result = direction;
		return result;
	}

	/// <summary>
	/// Both arrival values take the sign from crg, and the call passes 109 with how values 1 and 0;
	/// coq is the mirror case, taking its sign from crh with how values 0 and 1.
	/// </summary>
	internal static unsafe boost.geometry.policies.relate.direction_type* cop(boost.geometry.policies.relate.direction_type* direction, boost.geometry.side_info* sides)
	{
		int num = (Module1.crg(sides) == 1) ? 1 : -1;
		Module1.cok(direction, sides, 109, 1, 0, num, num, false);
		boost.geometry.policies.relate.direction_type* result = direction;
		return result;
	}

	internal static unsafe boost.geometry.policies.relate.direction_type* coq(boost.geometry.policies.relate.direction_type* direction, boost.geometry.side_info* sides)
	{
		int num = (Module1.crh(sides) == 1) ? 1 : -1;
		Module1.cok(direction, sides, 109, 0, 1, num, num, false);
		boost.geometry.policies.relate.direction_type* result = direction;
		return result;
	}

	internal static boost.tuples.null_type cor()
	{
		boost.tuples.null_type result = default(boost.tuples.null_type);
		return result;
	}

	internal static unsafe void cou(boost.bad_rational* exception)
	{
		std.domain_error* baseException = (std.domain_error*)exception;
		Module1.gve(baseException);
	}

	internal static unsafe void cow(boost.geometry.invalid_output_exception* exception)
	{
		boost.geometry.exception* baseException = (boost.geometry.exception*)exception;
		Module1.ceu(baseException);
	}

	internal static void cox()
	{
	}

	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal static int coy(int result)
	{
		int result2 = result;
		return result2;
	}

	internal static unsafe void cpd(boost.geometry.centroid_exception* exception)
	{
		boost.geometry.exception* baseException = (boost.geometry.exception*)exception;
		Module1.ceu(baseException);
	}

	internal static void cpe()
	{
	}

	/// <summary>
	/// True only when the product is -1, which for ints means one side is 1 and the other is -1; if
	/// either side is 0, the product is 0 and the result is false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AreOppositeSides(int side1, int side2)
	{
		bool result;
		if (side1 * side2 == -1)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// True only when the product is 1, meaning both sides are 1 or both are -1; a 0 on either side
	/// gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AreSameSides(int side1, int side2)
	{
		bool result;
		if (side1 * side2 == 1)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Simply the negation of cpm on the two ring identifiers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreDifferentRings(boost.geometry.ring_identifier* ring, boost.geometry.ring_identifier* other)
	{
		return !Module1.cpm(ring, other);
	}

	/// <summary>
	/// Stores the 64-bit value gwj derives from the segment id in the first eight bytes and returns
	/// self.
	/// </summary>
	internal static unsafe boost.geometry.detail.relate.same_ring* cpo(boost.geometry.detail.relate.same_ring* self, boost.geometry.segment_identifier* sid)
	{
		*(long*)self = Module1.gwj(sid);
		boost.geometry.detail.relate.same_ring* result = self;
		return result;
	}

	/// <summary>
	/// Sets the policy's first byte to 0 and returns it; cqh sets a backtrack_state's first byte to
	/// 1 in the same way.
	/// </summary>
	internal static unsafe boost.geometry.detail.disjoint.disjoint_interrupt_policy* cpq(boost.geometry.detail.disjoint.disjoint_interrupt_policy* policy)
	{
		*(sbyte*)policy = 0;
		boost.geometry.detail.disjoint.disjoint_interrupt_policy* result = policy;
		return result;
	}

	/// <summary>
	/// Writes visit code 2 into the first int of the info, which is the code IsVisitedInside tests
	/// for; cpt writes 1 (IsVisitedStarted) and cpu writes 3 (IsVisitedFinished), and 0 is what
	/// IsVisitedNone checks.
	/// </summary>
	internal static unsafe void cps(boost.geometry.detail.overlay.visit_info* info)
	{
		*(int*)info = 2;
	}

	internal static unsafe void cpt(boost.geometry.detail.overlay.visit_info* info)
	{
		*(int*)info = 1;
	}

	internal static unsafe void cpu(boost.geometry.detail.overlay.visit_info* info)
	{
		*(int*)info = 3;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsVisitedNone(boost.geometry.detail.overlay.visit_info* info)
	{
		return *(int*)info == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsVisitedInside(boost.geometry.detail.overlay.visit_info* info)
	{
		return *(int*)info == 2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsVisitedStarted(boost.geometry.detail.overlay.visit_info* info)
	{
		return *(int*)info == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsVisitedFinished(boost.geometry.detail.overlay.visit_info* info)
	{
		return *(int*)info == 3;
	}

	internal static unsafe void cqg(boost.geometry.overlay_invalid_input_exception* exception)
	{
		boost.geometry.exception* baseException = (boost.geometry.exception*)exception;
		Module1.ceu(baseException);
	}

	internal static unsafe boost.geometry.detail.overlay.backtrack_state* cqh(boost.geometry.detail.overlay.backtrack_state* state)
	{
		*(sbyte*)state = 1;
		boost.geometry.detail.overlay.backtrack_state* result = state;
		return result;
	}

	/// <summary>
	/// Goes to the std.bg base and lets cra pass the range from crc through crd to crj.
	/// </summary>
	internal static unsafe void cqi(std.bf* self)
	{
		std.bg* baseSelf = (std.bg*)self;
		Module1.cra(baseSelf);
	}

	[SpecialName]
	internal static unsafe boost.geometry.model.df* cqn(boost.geometry.model.df* self, boost.geometry.model.df* other)
	{
		std.ko* target = (std.ko*)self;
		std.ko* source = (std.ko*)other;
		Module1.gvw(target, source);
		boost.geometry.model.df* result = self;
		return result;
	}

	/// <summary>
	/// Cleans up through cqp first, then releases the object's memory with a size of 24 bytes only
	/// when bit 0 of flags is set, so flags = 0 leaves the memory in place; either way it returns
	/// self.
	/// </summary>
	internal static unsafe void* cqo(boost.geometry.model.df* self, uint flags)
	{
		Module1.cqp(self);
		if ((flags & 1u) != 0u)
		{
			Module1.delete(self, 24UL);
		}
		void* result = self;
		return result;
	}

	internal static unsafe void cqp(boost.geometry.model.df* self)
	{
		std.ko* container = (std.ko*)self;
		Module1.gvv(container);
	}

	internal static unsafe boost.geometry.model.df* cqt(boost.geometry.model.df* self, boost.geometry.model.df* other)
	{
		std.ko* target = (std.ko*)self;
		std.ko* source = (std.ko*)other;
		Module1.gvu(target, source);
		boost.geometry.model.df* result = self;
		return result;
	}

	/// <summary>
	/// Reinterprets the polygon pointer as model.df without any offset, so the df part must sit at
	/// the start of kp; jdb does the same.
	/// </summary>
	internal static unsafe boost.geometry.model.df* cqy(boost.geometry.model.kp* polygon)
	{
		boost.geometry.model.df* result = (boost.geometry.model.df*)polygon;
		return result;
	}

	internal static unsafe void cra(std.bg* self)
	{
		std.bj* first = Module1.crc(self);
		Module1.crj(first, Module1.crd(self));
	}

	internal static unsafe std.hx* crb(std.hx* self, priberen.math.ak* pointer, std._Container_base0* container)
	{
		std.il* iterator = (std.il*)self;
		Module1.gwd(iterator, pointer, container);
		std.hx* result = self;
		return result;
	}

	internal static unsafe std.bj* crc(std.bg* self)
	{
		std.bj* result = Module1.gwz((std.bj*)self);
		return result;
	}

	internal static unsafe std.bk* crd(std.bg* self)
	{
		std.bk* result = Module1.gwg((std.bm*)self);
		return result;
	}

	internal static unsafe void crl(boost.geometry.model.df* geometry)
	{
		Module1.csb(geometry);
	}

	internal static unsafe double crn(boost.geometry.model.df* geometry, boost.geometry.default_strategy* strategy)
	{
		double result = Module1.csd(geometry, *strategy);
		return result;
	}

	/// <summary>
	/// Same pattern as cqo: cqr cleans up, and the memory is released with a size of 48 bytes only
	/// when flags has bit 0 set.
	/// </summary>
	internal static unsafe void* csa(boost.geometry.model.kp* self, uint flags)
	{
		Module1.cqr(self);
		if ((flags & 1u) != 0u)
		{
			Module1.delete(self, 48UL);
		}
		void* result = self;
		return result;
	}

	internal static unsafe void csb(boost.geometry.model.df* geometry)
	{
		Module1.csn();
		Module1.cso(geometry);
	}

	/// <summary>
	/// Calls crm twice and gxv once before cst gets the two geometries and a copy of the strategy;
	/// cto uses the same preparation after cuc.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cse(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2, boost.geometry.default_strategy* strategy)
	{
		Module1.crm();
		Module1.crm();
		Module1.gxv();
		bool result = Module1.cst(geometry1, geometry2, *strategy);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool csf(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2, boost.geometry.default_strategy* strategy)
	{
		bool result = Module1.csu(geometry1, geometry2, *strategy);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool csg(priberen.math.ak* geometry1, boost.geometry.model.df* geometry2, boost.geometry.default_strategy* strategy)
	{
		bool result = Module1.csv(geometry1, geometry2, *strategy);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool csh(priberen.math.ak* geometry1, boost.geometry.model.df* geometry2, boost.geometry.default_strategy* strategy)
	{
		Module1.csw();
		Module1.crm();
		Module1.gxw();
		bool result = Module1.csx(geometry1, geometry2, *strategy);
		return result;
	}

	internal static unsafe void csj(boost.geometry.model.kp* geometry1, boost.geometry.model.kp* geometry2, std.kr* output_collection, boost.geometry.default_strategy* strategy)
	{
		Module1.csz();
		Module1.csz();
		Module1.cta();
		Module1.ctb(geometry1, geometry2, output_collection, *strategy);
	}

	/// <summary>
	/// ctd fills out only when ctc reports false for the geometry; otherwise out is left untouched.
	/// </summary>
	internal static unsafe void csk(boost.geometry.model.df* geometry, boost.geometry.model.df* @out, boost.geometry.default_strategy* strategy)
	{
		if (!Module1.ctc(geometry))
		{
			Module1.ctd(geometry, @out, strategy);
		}
	}

	internal static unsafe void csl(boost.geometry.model.df* geometry, priberen.math.ak* c, boost.geometry.default_strategy* strategy)
	{
		Module1.cte(geometry, c, strategy);
	}

	/// <summary>
	/// Passes the item to gxu through the range's std.ko container; csq and csr reach gxt and gxs
	/// on that same container.
	/// </summary>
	internal static unsafe void csp(boost.geometry.model.df* range, priberen.math.ak* item)
	{
		std.ko* container = (std.ko*)range;
		Module1.gxu(container, item);
	}

	internal static unsafe void csq(boost.geometry.model.df* range, ulong new_size)
	{
		std.ko* container = (std.ko*)range;
		Module1.gxt(container, new_size);
	}

	internal static unsafe void csr(boost.geometry.model.df* range)
	{
		std.ko* container = (std.ko*)range;
		Module1.gxs(container);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool csy(boost.geometry.model.df* geometry, boost.geometry.eb* visitor, boost.geometry.default_strategy* strategy)
	{
		Module1.crm();
		bool result = Module1.ctr(geometry, visitor, *strategy);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ctc(boost.geometry.model.df* geometry)
	{
		return Module1.ctf(geometry);
	}

	/// <summary>
	/// ctt runs crm, csn and gyn first, and only then does ctu receive a copy of the strategy.
	/// </summary>
	internal static unsafe void ctd(boost.geometry.model.df* geometry, boost.geometry.model.df* @out, boost.geometry.default_strategy* strategy)
	{
		Module1.ctt();
		Module1.ctu(geometry, @out, *strategy);
	}

	internal static unsafe void cte(boost.geometry.model.df* geometry, priberen.math.ak* @out, boost.geometry.default_strategy* strategy)
	{
		Module1.ctv();
		Module1.ctw(geometry, @out, *strategy);
	}

	internal static unsafe boost.geometry.model.df* jcy(boost.geometry.model.df* self, boost.geometry.model.df* other)
	{
		std.ko* target = (std.ko*)self;
		std.ko* source = (std.ko*)other;
		Module1.jfv(target, source);
		boost.geometry.model.df* result = self;
		return result;
	}

	/// <summary>
	/// Calls crm before the result is taken from gyp through ctx.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ctf(boost.geometry.model.df* geometry)
	{
		Module1.crm();
		return Module1.ctx(geometry);
	}

	/// <summary>
	/// Resets the accumulated sum in the state's first double to 0.0 before calling gyc, which has
	/// to happen before ctl adds anything.
	/// </summary>
	internal static unsafe boost.geometry.strategy.area.fb.kw* ctg(boost.geometry.strategy.area.fb.kw* state)
	{
		((double*)state)[0] = 0.0;
		Module1.gyc();
		boost.geometry.strategy.area.fb.kw* result = state;
		return result;
	}

	/// <summary>
	/// Stores the range pointer in the block's first eight bytes; cti in turn stores a pointer to
	/// such a block in its own block.
	/// </summary>
	internal static unsafe NativeBlock8C* cth(NativeBlock8C* block, boost.geometry.model.df* r)
	{
		*(long*)block = (long)r;
		NativeBlock8C* result = block;
		return result;
	}

	internal static unsafe NativeBlock8F* cti(NativeBlock8F* block, NativeBlock8C* r)
	{
		*(long*)block = (long)r;
		NativeBlock8F* result = block;
		return result;
	}

	/// <summary>
	/// Gets the std.kq pointer through jda; jde reaches it through cqx instead.
	/// </summary>
	internal static unsafe std.kq* ctj(boost.geometry.model.kp* p)
	{
		std.kq* result = Module1.jda(p);
		return result;
	}

	internal static unsafe std.kq* jde(boost.geometry.model.kp* p)
	{
		std.kq* result = Module1.cqx(p);
		return result;
	}

	internal static unsafe boost.geometry.model.df* ctk(boost.geometry.model.kp* p)
	{
		boost.geometry.model.df* result = Module1.jdb(p);
		return result;
	}

	internal static unsafe boost.geometry.model.df* jdf(boost.geometry.model.kp* p)
	{
		boost.geometry.model.df* result = Module1.cqy(p);
		return result;
	}

	internal static unsafe boost.geometry.model.df* jdb(boost.geometry.model.kp* polygon)
	{
		boost.geometry.model.df* result = (boost.geometry.model.df*)polygon;
		return result;
	}

	/// <summary>
	/// Adds one term per pair of points to the first double in st: (gqs(p1) + gqs(p2)) * (gqu(p1) -
	/// gqu(p2)), using index 0 each time, which has the shape of the trapezoid form of the shoelace
	/// formula. For example, gqs values 1 and 3 with gqu values 4 and 2 add 4 * 2 = 8.
	/// </summary>
	internal static unsafe void ctl(priberen.math.ak* p1, priberen.math.ak* p2, boost.geometry.strategy.area.fb.kw* st)
	{
		double num = (Module1.gqs(p1, 0L) + Module1.gqs(p2, 0L)) * (Module1.gqu(p1, 0L) - Module1.gqu(p2, 0L));
		*(double*)st = *(double*)st + num;
	}

	/// <summary>
	/// Returns the halved sum by way of cua.
	/// </summary>
	internal static unsafe double ctm(boost.geometry.strategy.area.fb.kw* st)
	{
		double result = Module1.cua(st);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ctn(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2, boost.geometry.strategy.intersection.ed* strategy)
	{
		Module1.cuc();
		return Module1.cud(geometry1, geometry2, strategy);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool cto(boost.geometry.model.df* geometry1, boost.geometry.model.df* geometry2, boost.geometry.strategy.intersection.ed* strategy)
	{
		Module1.cuc();
		Module1.crm();
		Module1.crm();
		Module1.gxv();
		bool result = Module1.cue(geometry1, geometry2, strategy);
		return result;
	}

	/// <summary>
	/// Runs cuf, csw, crm and gxw in that order before cug does the check; ctq only runs cuf before
	/// cuh.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ctp(priberen.math.ak* geometry1, boost.geometry.model.df* geometry2, boost.geometry.strategy.within.le* strategy)
	{
		Module1.cuf();
		Module1.csw();
		Module1.crm();
		Module1.gxw();
		bool result = Module1.cug(geometry1, geometry2, strategy);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ctq(priberen.math.ak* geometry1, boost.geometry.model.df* geometry2, boost.geometry.strategy.within.le* strategy)
	{
		Module1.cuf();
		bool result = Module1.cuh(geometry1, geometry2, strategy);
		return result;
	}

	/// <summary>
	/// Runs crm, csn and gyn in a fixed order as preparation for ctd; ctv does the same for cte
	/// with cjo, crm and gyo.
	/// </summary>
	internal static void ctt()
	{
		Module1.crm();
		Module1.csn();
		Module1.gyn();
	}

	internal static void ctv()
	{
		Module1.cjo();
		Module1.crm();
		Module1.gyo();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ctx(boost.geometry.model.df* range)
	{
		return Module1.gyp(range);
	}

	/// <summary>
	/// Halves the accumulated sum to produce the area; a total of 8 from ctl gives 4.0. Because the
	/// result keeps its sign, the order of the points decides whether it comes out positive or
	/// negative.
	/// </summary>
	internal static unsafe double cua(boost.geometry.strategy.area.fb.kw* state)
	{
		return *(double*)state / 2.0;
	}
}
