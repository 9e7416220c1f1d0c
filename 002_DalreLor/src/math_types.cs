/*
 * Defines mutable 3D point and vector classes with public x, y, z fields, plus a tolerance wrapper
 * that owns a native object. Points and vectors are built from doubles, from copies, or from
 * native pointers read component by component at indices 0 to 2; the two-argument forms set z to
 * 0. Point arithmetic returns new objects, while set and Vector3d.scale change the instance in
 * place and return it for chaining. Point3dTol allocates 16 bytes natively in its constructor and
 * releases the object through ReleaseTolerance on reset or Dispose.
 */
using System;

namespace DalreLor
{
    public partial class Point3d
    {
        public double x = 0;
        public double y = 0;
        public double z = 0;

        public Point3d(double x0, double y0, double z0)
        {
            x = x0;
            y = y0;
            z = z0;
        }

        public Point3d(double x0, double y0)
        {
            x = x0;
            y = y0;
            z = 0.0;
        }

        public unsafe Point3d(CBravatecPoint3d* other)
        {
            x = Module1.bravatec_point3d_get(other, 0);
            y = Module1.bravatec_point3d_get(other, 1);
            z = Module1.bravatec_point3d_get(other, 2);
        }

        public Point3d(Point3d other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
        }
        
        public Point3d()
        {
        }

        public Point3d set(double x0, double y0, double z0)
        {
            x = x0;
            y = y0;
            z = z0;
            return this;
        }

        public Point3d set(double x0, double y0)
        {
            x = x0;
            y = y0;
            z = 0.0;
            return this;
        }

        public unsafe Point3d op_Assign(CBravatecPoint3d* p)
        {
            x = Module1.bravatec_point3d_get(p, 0);
            y = Module1.bravatec_point3d_get(p, 1);
            z = Module1.bravatec_point3d_get(p, 2);
            return this;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((Point3d)obj);
        }

        public override int GetHashCode()
        {
            // XOR of the three component hashes. Equal points hash alike, but points with permuted
            // components, such as (1,2,0) and (2,1,0), collide.
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }

        public Point3d move(Vector3d _v1)
        {
            // Returns a new point offset by the vector and leaves this point unchanged.
            return new Point3d(_v1.x + x, _v1.y + y, _v1.z + z);
        }

        /// <summary>
        /// Vector from _p2 to this point: (3,4,0) minus (1,1,0) gives (2,3,0).
        /// </summary>
        public Vector3d subtract(Point3d _p2)
        {
            return new Vector3d(x - _p2.x, y - _p2.y, z - _p2.z);
        }

        public Vector3d asVector()
        {
            return new Vector3d(x, y, z);
        }

        /// <summary>
        /// A shared mutable instance: calling set on it changes the origin everywhere it is read.
        /// </summary>
        public static Point3d kOrigin = new Point3d();
    }

    public partial class Point3dTol : IDisposable
    {
        unsafe private CBravatecPoint3dTol* _tol;

        unsafe public Point3dTol(double d)
        {
            this._tol = null;

            // If native construction throws, the finally block frees the raw 16 bytes through the
            // unwind helper. A failed allocation leaves _tol null instead.
            CBravatecPoint3dTol* tol = (CBravatecPoint3dTol*)Module1.core_alloc(16);
            CBravatecPoint3dTol* created;
            bool constructed = false;

            try
            {
                if (tol != null)
                {
                    created = Module1.bravatec_point3d_tol(tol, d);
                }
                else
                {
                    created = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)&Module1.core_free, tol);
                }
            }

            this._tol = created;
        }

        public void reset()
        {
            ReleaseTolerance();
        }

        private void Destroy()
        {
            ReleaseTolerance();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                ReleaseTolerance();
            }
        }

        /// <summary>
        /// Releases the native tolerance and suppresses finalization; reset releases it as well.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }

    public partial class Vector3d
    {
        public double x = 0;
        public double y = 0;
        public double z = 0;

        public unsafe Vector3d(CBravatecVector3d* other)
        {
            x = Module1.bravatec_vector3d_get(other, 0);
            y = Module1.bravatec_vector3d_get(other, 1);
            z = Module1.bravatec_vector3d_get(other, 2);
        }

        public Vector3d(Vector3d other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
        }

        public Vector3d(double x0, double y0, double z0)
        {
            x = x0;
            y = y0;
            z = z0;
        }

        public Vector3d(double x0, double y0)
        {
            x = x0;
            y = y0;
            z = 0.0;
        }

        public Vector3d()
        {
        }

        public Vector3d set(double x0, double y0, double z0)
        {
            x = x0;
            y = y0;
            z = z0;
            return this;
        }

        public Vector3d normal()
        {
            // Normalizes a copy, so this vector keeps its length.
            return new Vector3d(this).normalize();
        }

        /// <summary>
        /// Scales in place, unlike move and normal, and returns this; (1,2,3) scaled by 2 becomes
        /// (2,4,6).
        /// </summary>
        public Vector3d scale(double scale)
        {
            x = x * scale;
            y = y * scale;
            z = z * scale;
            return this;
        }

        public Point3d asPoint()
        {
             return new Point3d(x,y,z);
        }

        public double dotProduct(Vector3d other)
        {
            // For example, (1,2,3) dotted with (4,5,6) gives 4 + 10 + 18 = 32.
            return (other.y * this.y) + (other.x * this.x) + (other.z * this.z);
        }

        /// <summary>
        /// These are shared mutable instances: calling scale or set on one alters that constant for
        /// all code that reads it.
        /// </summary>
        public static Vector3d kNull = new Vector3d(0.0, 0.0, 0.0);
        public static Vector3d kXAxis = new Vector3d(1.0, 0.0, 0.0);
        public static Vector3d kYAxis = new Vector3d(0.0, 1.0, 0.0);
        public static Vector3d kZAxis = new Vector3d(0.0, 0.0, 1.0);
    }
}
