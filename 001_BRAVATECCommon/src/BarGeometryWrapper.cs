/*
 * Owns a native CreateProfileGeometry pointer and frees it through the dispose pattern: Dispose()
 * calls Dispose(true), which releases the pointer, and then stops finalization.
 */
namespace BRAVATEC.Common
{
    public class BarGeometryWrapper : System.IDisposable
    {
        private unsafe priberen.norm_parts.CreateProfileGeometry* _ProfileCreator;

        private unsafe void ReleaseProfileCreator()
        {
            priberen.norm_parts.CreateProfileGeometry* creator = _ProfileCreator;
            if (creator != null)
            {
                Module1.vl(creator);
                Module1.delete(creator, 168uL);
                // Nulling the field makes a repeated Dispose call skip the release instead of
                // freeing the same pointer twice.
                _ProfileCreator = null;
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // With disposing false, nothing is released.
            if (disposing)
            {
                ReleaseProfileCreator();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
