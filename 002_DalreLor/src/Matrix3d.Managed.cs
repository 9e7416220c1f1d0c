/*
 * Wraps a native block of 16 doubles, stored row after row, as a 4×4 affine transform, with the
 * helpers it needs. Each constructor allocates its own block, which then starts either as the
 * identity or as a byte copy of another matrix. The builder methods write a full 16-value array
 * through SetValues, so any entry they leave unset becomes zero, and they return the matrix for
 * chaining. The helpers set the identity (ehk), multiply in place as a = a·b (ehj), invert by
 * Gauss-Jordan (ehm) and compare two blocks entry by entry (eho).
 */
using System;

namespace DalreLor
{
    /// <summary>
    /// The native matrix record is a block of 16 doubles, row after row; points are columns, so
    /// p' = M·p and a.multiply(b) applies b first, then a.
    /// </summary>
    public partial class Matrix3d
    {
        public unsafe Matrix3d()
        {
            // 128 bytes are 16 doubles of 8 bytes each; the new block starts as the identity.
            this.m_pMtx = (CBravatecMatrix3d*)Module1.RawBlock(Module1.NewNative(128));
            Module1.ehk(this.m_pMtx);
        }

        public unsafe Matrix3d(Matrix3d other)
        {
            this.m_pMtx = (CBravatecMatrix3d*)Module1.RawBlock(Module1.NewNative(128));
            // A null source gives the identity; otherwise all 128 bytes are copied, so the two
            // matrices do not share a block.
            if (other == null)
                Module1.ehk(this.m_pMtx);
            else
                Buffer.MemoryCopy(other.m_pMtx, this.m_pMtx, 128, 128);
        }

        ~Matrix3d()
        {
            this.Dispose(false);
        }

        private unsafe void ReleaseNative()
        {
            var p = this.m_pMtx;
            // The field is cleared before dfm is called, so this object no longer points at the
            // block handed over.
            this.m_pMtx = null;
            Module1.dfm(p);
        }

        internal unsafe double[] Values()
        {
            // Returns a copy; changing it alters nothing until it is written back through
            // SetValues.
            var r = new double[16];
            double* d = (double*)this.m_pMtx;
            for (int i = 0; i < 16; i++)
                r[i] = d[i];
            return r;
        }

        internal unsafe Matrix3d SetValues(double[] v)
        {
            // v must hold at least 16 values, and all 16 are overwritten.
            double* d = (double*)this.m_pMtx;
            for (int i = 0; i < 16; i++)
                d[i] = v[i];
            return this;
        }

        /// <summary>Sets the translation part, keeping the rest.</summary>
        public Matrix3d setTranslation(Vector3d v)
        {
            var m = Values();
            // In row-major order, indices 3, 7 and 11 form the last column of rows 0–2, which is
            // the translation.
            m[3] = v.x; m[7] = v.y; m[11] = v.z;
            return SetValues(m);
        }

        /// <summary>
        /// Identity comes first, so v = (1,2,3) yields the identity with 1, 2 and 3 in the last
        /// column.
        /// </summary>
        public Matrix3d setToTranslation(Vector3d v) => setToIdentity().setTranslation(v);

        /// <summary>Rotation by ang radians about the z axis through the origin.</summary>
        public Matrix3d setToRotation(double ang) => setToRotation(ang, Vector3d.kZAxis, Point3d.kOrigin);

        public Matrix3d setToRotation(double ang, Vector3d axis) => setToRotation(ang, axis, Point3d.kOrigin);

        /// <summary>Rotation by ang radians about axis through center (right-hand rule).</summary>
        public Matrix3d setToRotation(double ang, Vector3d axis, Point3d center)
        {
            var u = new Vector3d(axis).normalize();
            double c = Math.Cos(ang), s = Math.Sin(ang), t = 1 - c;
            var m = new double[16];
            // For ang = π/2 about z this gives m[0] = 0, m[1] = −1 and m[4] = 1, so (1,0,0) maps
            // to (0,1,0).
            m[0] = t * u.x * u.x + c; m[1] = t * u.x * u.y - s * u.z; m[2] = t * u.x * u.z + s * u.y;
            m[4] = t * u.x * u.y + s * u.z; m[5] = t * u.y * u.y + c; m[6] = t * u.y * u.z - s * u.x;
            m[8] = t * u.x * u.z - s * u.y; m[9] = t * u.y * u.z + s * u.x; m[10] = t * u.z * u.z + c;
            // Row 3 is zero from the new array except m[15], which keeps the matrix affine.
            m[15] = 1;
            // p' = R(p - c) + c
            m[3] = center.x - (m[0] * center.x + m[1] * center.y + m[2] * center.z);
            m[7] = center.y - (m[4] * center.x + m[5] * center.y + m[6] * center.z);
            m[11] = center.z - (m[8] * center.x + m[9] * center.y + m[10] * center.z);
            return SetValues(m);
        }

        public Matrix3d setToScaling(double scale) => setToScaling(scale, Point3d.kOrigin);

        public Matrix3d setToScaling(double scale, Point3d center)
        {
            var m = new double[16];
            m[0] = m[5] = m[10] = scale;
            m[15] = 1;
            // The translation keeps center fixed: for center x = 2 and scale 3, m[3] = −4, and 3·2
            // − 4 = 2.
            m[3] = center.x * (1 - scale);
            m[7] = center.y * (1 - scale);
            m[11] = center.z * (1 - scale);
            return SetValues(m);
        }

        /// <summary>Maps the world axes onto the given coordinate system: columns are the axes,
        /// the translation is its origin.</summary>
        public Matrix3d setCoordSystem(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            var m = new double[16];
            // The axes are not normalized or checked for being orthogonal here.
            m[0] = xAxis.x; m[1] = yAxis.x; m[2] = zAxis.x; m[3] = origin.x;
            m[4] = xAxis.y; m[5] = yAxis.y; m[6] = zAxis.y; m[7] = origin.y;
            m[8] = xAxis.z; m[9] = yAxis.z; m[10] = zAxis.z; m[11] = origin.z;
            m[15] = 1;
            return SetValues(m);
        }

        /// <summary>Maps the plane with this normal (through the origin) onto world coordinates,
        /// choosing the plane's x axis by the arbitrary-axis rule of drawing files.</summary>
        public Matrix3d setToPlaneToWorld(Vector3d normal)
        {
            var n = new Vector3d(normal).normalize();
            // A normal within 1/64 of ±z in both x and y uses Y×n, otherwise Z×n; for n = (0,0,1)
            // this gives ax = (1,0,0) and ay = (0,1,0).
            Vector3d ax = (Math.Abs(n.x) < 1.0 / 64 && Math.Abs(n.y) < 1.0 / 64)
                ? Vector3d.kYAxis.crossProduct(n) : Vector3d.kZAxis.crossProduct(n);
            ax.normalize();
            var ay = n.crossProduct(ax).normalize();
            return setCoordSystem(Point3d.kOrigin, ax, ay, n);
        }

        /// <summary>The inverse as a new matrix; this one stays as it is.</summary>
        public Matrix3d inverse() => new Matrix3d(this).invert();

        public Vector3d translation()
        {
            var m = Values();
            return new Vector3d(m[3], m[7], m[11]);
        }

        /// <summary>Column i of the rotation part: the image of the i-th axis.</summary>
        public Vector3d axis(int i)
        {
            var m = Values();
            // Intended for i from 0 to 2; i = 3 would return the translation column instead.
            return new Vector3d(m[i], m[4 + i], m[8 + i]);
        }

        /// <summary>
        /// Invariant culture keeps the 16 space-separated values independent of the locale.
        /// </summary>
        public override string ToString() => string.Join(" ", Array.ConvertAll(Values(), d => d.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }
}

internal partial class Module1
{
    /// <summary>setToIdentity.</summary>
    internal unsafe static void ehk(CBravatecMatrix3d* p)
    {
        double* d = (double*)p;
        // i % 5 == 0 holds for 0, 5, 10 and 15, the diagonal of a 4×4 row-major block.
        for (int i = 0; i < 16; i++)
            d[i] = i % 5 == 0 ? 1.0 : 0.0;
    }

    /// <summary>a = a·b.</summary>
    internal unsafe static void ehj(CBravatecMatrix3d* a, CBravatecMatrix3d* b)
    {
        double* x = (double*)a, y = (double*)b;
        // The result goes to a temporary first, because writing into x at once would change
        // entries the later sums still read.
        var r = new double[16];
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
            {
                double s = 0;
                for (int k = 0; k < 4; k++)
                    s += x[i * 4 + k] * y[k * 4 + j];
                r[i * 4 + j] = s;
            }
        for (int i = 0; i < 16; i++)
            x[i] = r[i];
    }

    /// <summary>Inverts in place (Gauss-Jordan); a singular matrix is left as it is.</summary>
    internal unsafe static void ehm(CBravatecMatrix3d* p)
    {
        double* d = (double*)p;
        // Builds the augmented system [A | I] as 4 rows of 8 columns.
        var a = new double[4, 8];
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
                a[i, j] = d[i * 4 + j];
            a[i, 4 + i] = 1;
        }
        for (int c = 0; c < 4; c++)
        {
            int piv = c;
            // Partial pivoting takes the row with the largest value in the column, which limits
            // rounding error.
            for (int r = c + 1; r < 4; r++)
                if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c]))
                    piv = r;
            if (Math.Abs(a[piv, c]) < 1e-15)
                return;
            for (int j = 0; j < 8; j++)
            {
                double t = a[c, j]; a[c, j] = a[piv, j]; a[piv, j] = t;
            }
            double f = a[c, c];
            for (int j = 0; j < 8; j++)
                a[c, j] /= f;
            for (int r = 0; r < 4; r++)
                if (r != c && a[r, c] != 0)
                {
                    double g = a[r, c];
                    for (int j = 0; j < 8; j++)
                        a[r, j] -= g * a[c, j];
                }
        }
        // After the elimination the right half holds the inverse.
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                d[i * 4 + j] = a[i, 4 + j];
    }

    internal unsafe static bool eho(CBravatecMatrix3d* a, CBravatecMatrix3d* b)
    {
        double* x = (double*)a, y = (double*)b;
        for (int i = 0; i < 16; i++)
            if (Math.Abs(x[i] - y[i]) > 1e-10)
                return false;
        return true;
    }
}
