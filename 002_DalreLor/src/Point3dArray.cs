/*
 * Wraps a native array of 3D points allocated by NewArrayNative(1,24) and built by
 * ConstructPoint3dArray, either empty or from another array's native data. Length queries cast the
 * pointer to CBravatecArray, and reads wrap each element in a new Point3d.
 */
using System;
using System.Collections;
using System.Runtime.ExceptionServices;

namespace DalreLor {

	public partial class Point3dArray : IDisposable {

		unsafe public CBravatecPoint3dArray *m_pArr;
		unsafe public override string ToString() {
			int i;
			string s;
			Point3d m2;
			
			// The array pointer is cast to the generic CBravatecArray for the shared length call.
			int count__ = Module1.ArrayLength((CBravatecArray*)m_pArr);
			// The result is "([len=N]", then each point in parentheses on its own line, then a
			// closing line; the loop reads the length again on each pass.
			s = "([len=" + count__.ToString() + "]";
			for(i = 0; i < Module1.ArrayLength((CBravatecArray*)m_pArr); ++i) {
				m2 = new Point3d(Module1.Point3dArrayAt(m_pArr,i));
				s = s + "\n  (" + m2.ToString() + ")";
			}
			s = s + "\n)";
			return s;
		}

		unsafe public Point3dArray( Point3dArray other) {
			m_pArr = (CBravatecPoint3dArray*)Module1.NewArrayNative(1,24);
			m_pArr = (m_pArr != null) ? Module1.ConstructPoint3dArray(m_pArr,other.m_pArr) : null;
		}

		unsafe public Point3dArray() {
			m_pArr = (CBravatecPoint3dArray*)Module1.NewArrayNative(1,24);
			m_pArr = (m_pArr != null) ? Module1.ConstructPoint3dArray(m_pArr) : null;
		}

		~Point3dArray() {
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

		unsafe public Point3dArray sort(double w) {
			Module1.Point3dArraySort(m_pArr,w);
			return this; 
		}

		//šířka pole bodů
		unsafe public int len()
		{
			return Module1.ArrayLength((CBravatecArray*)m_pArr);
		}

		// Vrací i-tý bod
		unsafe public Point3d getPt(int i)
		{
			// Each call returns a new Point3d object built from the native element.
			return new Point3d(Module1.Point3dArrayAt(m_pArr,i));
		}

		unsafe public int removeAt(int idx)
		{
			// Returns the native call's int result unchanged.
			return Module1.Point3dArrayRemoveAt(m_pArr,idx);
		}

		unsafe public ArrayList toArrayList()
		{
			// r starts as null and holds whatever ReadPoint3dList writes through ref.
			ArrayList r = null; Module1.ReadPoint3dList(ref r, m_pArr); return r;
		}

		unsafe private CBravatecPoint3dArray* op_Implicit()
		{
			// Private accessor that returns the native array pointer.
			return this.m_pArr;
		}
	}

}
