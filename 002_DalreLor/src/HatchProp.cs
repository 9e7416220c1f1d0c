/*
 * Wraps a native hatch-property record allocated by NewNative(56) and built by ConstructHatchProp;
 * the pointer stays null if allocation returns null.
 */
using System;

namespace DalreLor
{
	// Vlastnosti šablony poprvé hledané

	public partial class HatchProp : IDisposable
	{
		unsafe private BRAVATEC.CHatchProp* m_pHatch;

		// konstruktor pro vytvoření datové struktury
		unsafe public HatchProp() {
			m_pHatch = (BRAVATEC.CHatchProp*)Module1.NewNative(56);
			m_pHatch = (m_pHatch != null) ? Module1.ConstructHatchProp(m_pHatch) : null;
		}

		protected virtual void Dispose(bool disposing) {
			// Only the disposing path calls uniqueDestructor; Dispose(false) releases nothing.
			if (disposing) {
				this.uniqueDestructor();
			}
		}

		unsafe public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

}
