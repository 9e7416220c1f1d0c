/*
 * Holds an origin point and a normal vector, and transforms both in place.
 */
using BRAVATEC;

namespace DalreLor
{
    public class Plane
    {
        public Point3d Origin;

        public Vector3d normal;

        public Plane(Plane other)
        {
            // Copies both members, so later changes to either plane do not reach the other; a null
            // other throws.
            this.Origin = new Point3d(other.Origin);
            this.normal = new Vector3d(other.normal);
        }

        public Plane()
        {
            this.Origin = new Point3d();
            // Copies Vector3d.kZAxis, so transforming this normal leaves the shared axis alone.
            this.normal = new Vector3d(Vector3d.kZAxis);
        }

        public Plane transformBy(Matrix3d mtx)
        {
            this.Origin.transformBy(mtx);
            this.normal.transformBy(mtx);
            // Renormalizing restores unit length after a matrix that scales.
            this.normal.normalize();
            return this;
        }
    }
}
