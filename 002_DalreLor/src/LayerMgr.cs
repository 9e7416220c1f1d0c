/*
 * Wraps a native layer manager allocated by NewNative(24); disposal and finalization both end in
 * uniqueDestructor.
 */
using System;
using System.Runtime.ExceptionServices;

namespace DalreLor {

	public partial class LayerMgr : IDisposable {

		// konstruktor pro vytvoření datové struktury
		unsafe public LayerMgr() {
			BRAVATEC.CLayerMgr* ptr = (BRAVATEC.CLayerMgr*)Module1.NewNative(24);
			// The pointer is built in a local and stored in m_pMgr at the end, so m_pMgr is null
			// if allocation returned null.
			ptr = (ptr != null) ? Module1.ConstructLayerMgr(ptr) : null;
			m_pMgr = ptr;
		}

		~LayerMgr() {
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

		unsafe private BRAVATEC.CLayerMgr* m_pMgr;
	}

}
