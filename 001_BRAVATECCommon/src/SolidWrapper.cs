/*
 * Holds a native CreateSolidOperations pointer and releases it by the standard dispose pattern,
 * where the public Dispose routes to Dispose(true) and then suppresses finalization.
 */
namespace BRAVATEC.Common
{
    public class SolidWrapper : System.IDisposable
    {
        private unsafe priberen.norm_parts.CreateSolidOperations* _SolidCreator;

        private unsafe void ReleaseSolidCreator()
        {
            priberen.norm_parts.CreateSolidOperations* creator = _SolidCreator;
            if (creator != null)
            {
                Module1.vj(creator);
                Module1.delete(creator, 176uL);
                // Clearing the field guards against a second release when Dispose runs again.
                _SolidCreator = null;
            }
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // A false argument leaves the pointer untouched.
            if (disposing)
            {
                ReleaseSolidCreator();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
