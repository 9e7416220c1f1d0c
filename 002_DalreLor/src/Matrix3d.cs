/*
 * Wraps a native CBravatecMatrix3d pointer. invert and setToIdentity change this matrix and return
 * this for chaining, while multiply works on a copy and leaves this matrix unchanged.
 * CreateCoordinateSystem builds a fresh matrix and fills it through setCoordSystem.
 */
using System;
using BRAVATEC;

namespace DalreLor
{
    public partial class Matrix3d : System.IDisposable
    {
        public unsafe CBravatecMatrix3d* m_pMtx;

        public unsafe bool isEqualTo(Matrix3d other)
        {
            // A null other counts as unequal rather than raising an error; otherwise eho compares
            // the two native matrices.
            if (other == null)
            {
                return false;
            }

            return Module1.eho(this.m_pMtx, other.m_pMtx);
        }

        public unsafe Matrix3d invert()
        {
            Module1.ehm(this.m_pMtx);
            return this;
        }

        /// <summary>
        /// A single shared static instance, so calling invert or setToIdentity on it changes it for
        /// every user.
        /// </summary>
        public unsafe static Matrix3d kIdentity = new Matrix3d();

        public unsafe Matrix3d setToIdentity()
        {
            Module1.ehk(this.m_pMtx);
            return this;
        }

        public unsafe Matrix3d multiply(Matrix3d other)
        {
            // The copy constructor gives the product its own matrix, so this matrix is untouched.
            // The caller owns the returned object, and a null other throws NullReferenceException.
            Matrix3d matrix3d = new Matrix3d(this);
            Module1.ehj(matrix3d.m_pMtx, other.m_pMtx);
            return matrix3d;
        }

        public static Matrix3d CreateCoordinateSystem(Point3d p0, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Matrix3d coordSys = new Matrix3d();
            return coordSys.setCoordSystem(p0, xAxis, yAxis, zAxis);
        }

        private void DisposeManaged()
        {
            this.ReleaseNative();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                this.ReleaseNative();
                return;
            }
            this.DisposeManaged();
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
