/*
 * Wraps native nested vertex containers in managed objects: Vertex2Array holds VertexArray items,
 * Vertex3Array holds Vertex2Array items, and the Ex classes do the same for VertexArrayEx. Each
 * object owns one native record, allocated by Module1.NewNative(24) and then built by the matching
 * Construct call. Every public operation passes that pointer to a Module1 function. Mutators
 * return the object itself so calls can be chained, and readers build new managed wrappers for
 * elements. Dispose and the finalizer both end in uniqueDestructor.
 */
using System;
using System.Runtime.ExceptionServices;

namespace DalreLor
{
	//---------------------------------------------------------------------------
	// Pomocné typy	Vertex2Array, Vertex3Array, VertexArray, VertexArrayEx
	//---------------------------------------------------------------------------

	public partial class Vertex2Array : IDisposable
	{
		/// <summary>
		/// Native list owned by this object; it is null when NewNative returned null, because the
		/// constructors then skip construction.
		/// </summary>
		unsafe public BravatecBuffer *NativeVertexList;

		unsafe public override string ToString() {
			int i;
			string s;
			Vertex2Array This;
			VertexArray tmp;
			
			// The result is "([len=N]", then one indented line per element, then a closing line.
			// For example, two elements give "([len=2]\n    <first>\n    <second>\n)". The loop
			// bound reads the native length again on each pass.
			int count__ = (int)Module1.VertexListLength(NativeVertexList);
			s = "([len=" + count__.ToString() + "]";
			for (i = 0; i < (int)Module1.VertexListLength(NativeVertexList); ++i) {
				This = this;
				// Each element is read into a new VertexArray wrapper, and that wrapper's own
				// ToString supplies the line.
				tmp = This.getVertexArray(i);
				s = s + "\n    " + tmp.ToString();
			}
			s = s + "\n)";
			return s;
		}

		/// <summary>
		/// Starts an empty native list and appends vl to it as the only element.
		/// </summary>
		unsafe public Vertex2Array(VertexArray vl) {
			NativeVertexList = (BravatecBuffer*)Module1.NewNative(24);
			NativeVertexList = (NativeVertexList != null) ? Module1.ConstructVertexList(NativeVertexList) : null;
			Module1.VertexListAppend(NativeVertexList,vl.m_pVl);
		}

		/// <summary>
		/// The new native list is constructed from other's native list.
		/// </summary>
		unsafe public Vertex2Array(Vertex2Array other) {
			NativeVertexList = (BravatecBuffer*)Module1.NewNative(24);
			NativeVertexList = (NativeVertexList != null) ? Module1.ConstructVertexList(NativeVertexList,other.NativeVertexList) : null;
		}

		unsafe public Vertex2Array() {
			NativeVertexList = (BravatecBuffer*)Module1.NewNative(24);
			NativeVertexList = (NativeVertexList != null) ? Module1.ConstructVertexList(NativeVertexList) : null;
		}

		/// <summary>
		/// The GC runs this only if Dispose() was not called, because Dispose() suppresses
		/// finalization.
		/// </summary>
		~Vertex2Array() {
			Dispose(false);
		}

		private void destroy() {
			this.uniqueDestructor();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			// Both branches end in uniqueDestructor, so explicit disposal and finalization release
			// the native list in the same way.
			if (disposing) {
				this.destroy();
			}
			else {
				this.uniqueDestructor();
			}
		}

		unsafe public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//---------------------

		unsafe public int setLogicalLength(int i) {
			// This overload returns the native call's result cast to int; the uint overload below
			// drops that result and returns this for chaining.
			return (int)Module1.VertexListSetLogicalLength(NativeVertexList,(uint)i);
		}
		unsafe public Vertex2Array setLogicalLength(uint n) {
			Module1.VertexListSetLogicalLength(NativeVertexList,n);
			return this;
		}
		unsafe public Vertex2Array revert(Matrix3d mtx) {
			Module1.VertexListRevert(NativeVertexList);
			return this;
		}
		public Vertex2Array getTransformedCopy(Matrix3d mtx) {
			// The transform is applied to a new Vertex2Array built by the copy constructor, and
			// that new object is returned.
			return new Vertex2Array(this).transformBy(mtx);
		}
		unsafe public VertexArray getVertexArray(int n) {
			// r starts as null and ends up holding whatever ReadVertexArray writes through ref
			// from the native element at n.
			VertexArray r = null; Module1.ReadVertexArray(ref r, Module1.VertexListAt(NativeVertexList,n)); return r;
		}
		unsafe public Vertex2Array append(Vertex2Array vll) {
			Module1.VertexListAppendList(NativeVertexList,vll.NativeVertexList);
			return this;
		}
		unsafe public Vertex2Array append(VertexArray vl) {
			Module1.VertexListAppend(NativeVertexList,vl.m_pVl);
			return this;
		}
		unsafe public Vertex2Array removeAt(int n) {
			// n is cast to uint, so in an unchecked context a negative index becomes a large
			// value; for example, -1 becomes 4294967295.
			Module1.VertexListRemoveAt(NativeVertexList,(uint)n);
			return this;
		}
		unsafe public int len() {
			return (int)Module1.VertexListLength(NativeVertexList);
		}
		unsafe public Vertex2Array insertAt(int i, VertexArray vl) {
			// The same uint cast applies to i here as in removeAt.
			Module1.VertexListInsertAt(NativeVertexList,(uint)i,vl.m_pVl);
			return this;
		}
		unsafe public Vertex2Array setVertexArrayAt(int i, VertexArray vl) {
			// Writes vl into the existing element returned by VertexListAt(i) instead of inserting
			// a new element.
			Module1.VertexArrayAssign(Module1.VertexListAt(NativeVertexList,i),vl.m_pVl);
			return this;
		}
	}

	public partial class Vertex2ArrayEx : IDisposable
	{
		/// <summary>
		/// Native Ex list owned by this object; it is null if NewNative returned null.
		/// </summary>
		unsafe public NativeRecord24M *NativeVertexListEx;

		unsafe public override string ToString() {
			int i;
			string s;
			Vertex2ArrayEx This;
			VertexArrayEx tmp;
			
			// Same output layout as Vertex2Array.ToString, with each element formatted by
			// VertexArrayEx.ToString.
			int count__ = (int)Module1.VertexListExLength(NativeVertexListEx);
			s = "([len=" + count__.ToString() + "]";
			for (i = 0; i < (int)Module1.VertexListExLength(NativeVertexListEx); ++i) {
				This = this;
				tmp = This.getVertexArrayEx(i);
				s = s + "\n    " + tmp.ToString();
			}
			s = s + "\n)";
			return s;
		}

		unsafe public Vertex2ArrayEx(Vertex2ArrayEx other) {
			NativeVertexListEx = (NativeRecord24M*)Module1.NewNative(24);
			NativeVertexListEx = (NativeVertexListEx != null) ? Module1.ConstructVertexListEx(NativeVertexListEx,other.NativeVertexListEx) : null;
		}

		unsafe public Vertex2ArrayEx() {
			NativeVertexListEx = (NativeRecord24M*)Module1.NewNative(24);
			NativeVertexListEx = (NativeVertexListEx != null) ? Module1.ConstructVertexListEx(NativeVertexListEx) : null;
		}

		~Vertex2ArrayEx() {
			Dispose(false);
		}

		private void destroy() {
			this.uniqueDestructor();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				this.destroy();
			}
			else {
				this.uniqueDestructor();
			}
		}

		unsafe public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//---------------------
		unsafe public Vertex2ArrayEx setLogicalLength(uint n) {
			Module1.VertexListExSetLogicalLength(NativeVertexListEx,n);
			return this;
		}
		unsafe public VertexArrayEx getVertexArrayEx(int n) {
			// r starts as null and holds whatever ReadVertexArrayEx writes through ref from the
			// element at n.
			VertexArrayEx r = null; Module1.ReadVertexArrayEx(ref r, Module1.VertexListExAt(NativeVertexListEx,n)); return r;
		}
		unsafe public Vertex2ArrayEx append(Vertex2ArrayEx vll) {
			Module1.VertexListExAppendList(NativeVertexListEx,vll.NativeVertexListEx);
			return this;
		}
		unsafe public Vertex2ArrayEx append(VertexArrayEx vl) {
			// op_Implicit supplies vl's native pointer for the append.
			Module1.VertexListExAppend(NativeVertexListEx,vl.op_Implicit());
			return this;
		}
		unsafe public int len() {
			return (int)Module1.VertexListExLength(NativeVertexListEx);
		}
		unsafe public Vertex2ArrayEx setVertexArrayExAt(int i, VertexArrayEx vl) {
			// Writes vl into the existing element at i instead of inserting, using the pointer
			// from op_Implicit.
			Module1.VertexArrayExAssign(Module1.VertexListExAt(NativeVertexListEx,i),vl.op_Implicit());
			return this;
		}
	}

	public partial class Vertex3Array : IDisposable
	{
		/// <summary>
		/// Native region list whose elements are Vertex2Array lists; it is null if NewNative
		/// returned null.
		/// </summary>
		unsafe public NativeRecord24B *m_pRegl;

		unsafe public override string ToString() {
			int i;
			string s;
			Vertex3Array This;
			Vertex2Array tmp;
			
			// Same layout as the other ToString methods, except that elements are indented by six
			// spaces to show the deeper nesting.
			int count__ = (int)Module1.RegionListLength(m_pRegl);
			s = "([len=" + count__.ToString() + "]";
			for (i = 0; i < (int)Module1.RegionListLength(m_pRegl); ++i) {
				This = this;
				tmp = This.getVertex2Array(i);
				s = s + "\n      " + tmp.ToString();
			}
			s = s + "\n)";
			return s;
		}

		unsafe public Vertex3Array(Vertex2Array vll) {
			m_pRegl = (NativeRecord24B*)Module1.NewNative(24);
			m_pRegl = (m_pRegl != null) ? Module1.ConstructRegionList(m_pRegl) : null;
			// Starts an empty region list and appends vll to it as the only element.
			Module1.RegionListAppend(m_pRegl,vll.NativeVertexList);
		}

		unsafe public Vertex3Array(Vertex3Array other) {
			m_pRegl = (NativeRecord24B*)Module1.NewNative(24);
			m_pRegl = (m_pRegl != null) ? Module1.ConstructRegionList(m_pRegl,other.m_pRegl) : null;
		}

		unsafe public Vertex3Array() {
			m_pRegl = (NativeRecord24B*)Module1.NewNative(24);
			m_pRegl = (m_pRegl != null) ? Module1.ConstructRegionList(m_pRegl) : null;
		}

		~Vertex3Array() {
			Dispose(false);
		}

		private void destroy() {
			this.uniqueDestructor();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				this.destroy();
			}
			else {
				this.uniqueDestructor();
			}
		}

		unsafe public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//---------------------

		unsafe public int setLogicalLength( int i ) {
			// Returns the native result as int, while the uint overload returns this for chaining.
			return (int)Module1.RegionListSetLogicalLength( m_pRegl, (uint)i );
		}
		unsafe public Vertex3Array setLogicalLength(uint n) {
			Module1.RegionListSetLogicalLength(m_pRegl,n);
			return this;
		}
		unsafe public Vertex3Array revert() {
			Module1.RegionListRevert(m_pRegl);
			return this;
		}
		public Vertex3Array getTransformedCopy( Matrix3d mtx ) {
			// transformBy is applied to a new Vertex3Array built by the copy constructor, and that
			// new object is returned.
			return new Vertex3Array( this ).transformBy( mtx );
		}
		unsafe public Vertex2Array getVertex2Array( int n ) {
			// r starts as null and holds whatever ReadVertex2Array writes through ref from the
			// region at n.
			Vertex2Array r = null; Module1.ReadVertex2Array( ref r, Module1.RegionListAt( m_pRegl, n ) ); return r;
		}
		unsafe public Vertex3Array append(Vertex3Array regl) {
			Module1.RegionListAppendList(m_pRegl,regl.m_pRegl);
			return this;
		}
		unsafe public Vertex3Array append(Vertex2Array vll) {
			Module1.RegionListAppend(m_pRegl,vll.NativeVertexList);
			return this;
		}
		unsafe public int len() {
			return (int)Module1.RegionListLength( m_pRegl );
		}
		unsafe public Vertex3Array insertAt(int i, Vertex2Array vll) {
			// The uint cast turns a negative i into a large unsigned index in an unchecked
			// context.
			Module1.RegionListInsertAt(m_pRegl,(uint)i,vll.NativeVertexList);
			return this;
		}
		unsafe public Vertex3Array setVertex2ArrayAt(int i, Vertex2Array vll) {
			// Overwrites the element at i with vll's list through VertexListAssign instead of
			// inserting.
			Module1.VertexListAssign(Module1.RegionListAt(m_pRegl,i),vll.NativeVertexList);
			return this;
		}
		unsafe private NativeRecord24B* data() { return m_pRegl; }
	}

	public partial class Vertex3ArrayEx : IDisposable
	{
		/// <summary>
		/// Native Ex region list whose elements are Vertex2ArrayEx lists.
		/// </summary>
		unsafe public NativeRecord24C *m_pRegl;

		unsafe public override string ToString() {
			int i;
			string s;
			Vertex3ArrayEx This;
			Vertex2ArrayEx tmp;
			
			// Same layout as Vertex3Array.ToString, with each element formatted by
			// Vertex2ArrayEx.ToString.
			int count__ = (int)Module1.RegionListExLength(m_pRegl);
			s = "([len=" + count__.ToString() + "]";
			for (i = 0; i < (int)Module1.RegionListExLength(m_pRegl); ++i) {
				This = this;
				tmp = This.getVertex2ArrayEx(i);
				s = s + "\n      " + tmp.ToString();
			}
			s = s + "\n)";
			return s;
		}

		unsafe public Vertex3ArrayEx(Vertex3ArrayEx other) {
			m_pRegl = (NativeRecord24C*)Module1.NewNative(24);
			m_pRegl = (m_pRegl != null) ? Module1.ConstructRegionListEx(m_pRegl,other.m_pRegl) : null;
		}

		unsafe public Vertex3ArrayEx() {
			m_pRegl = (NativeRecord24C*)Module1.NewNative(24);
			m_pRegl = (m_pRegl != null) ? Module1.ConstructRegionListEx(m_pRegl) : null;
		}

		~Vertex3ArrayEx() {
			Dispose(false);
		}

		private void destroy() {
			this.uniqueDestructor();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				this.destroy();
			}
			else {
				this.uniqueDestructor();
			}
		}

		unsafe public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		//---------------------
		unsafe public Vertex3ArrayEx setLogicalLength(uint n) {
			Module1.RegionListExSetLogicalLength(m_pRegl,n);
			return this;
		}
		unsafe public Vertex2ArrayEx getVertex2ArrayEx(int n) {
			Vertex2ArrayEx r = null; Module1.ReadVertex2ArrayEx(ref r, Module1.RegionListExAt(m_pRegl,n)); return r;
		}
		unsafe public Vertex3ArrayEx append(Vertex3ArrayEx regl) {
			Module1.RegionListExAppendList(m_pRegl,regl.m_pRegl);
			return this;
		}
		unsafe public Vertex3ArrayEx append(Vertex2ArrayEx vll) {
			Module1.RegionListExAppend(m_pRegl,vll.NativeVertexListEx);
			return this;
		}
		unsafe public int len() {
			return (int)Module1.RegionListExLength(m_pRegl);
		}
		unsafe public Vertex3ArrayEx setVertex2ArrayExAt(int i, Vertex2ArrayEx vll) {
			// Writes vll into the existing element at i instead of inserting a new one.
			Module1.VertexListExAssign(Module1.RegionListExAt(m_pRegl,i),vll.NativeVertexListEx);
			return this;
		}
	}
}
