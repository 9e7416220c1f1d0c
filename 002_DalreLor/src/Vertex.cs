/*
 * Holds one segment's start point, end point and bulg value. The constructors copy the points they
 * are given, so a Vertex does not share Point3d objects with its source, and reverse works on a
 * copy.
 */
using BRAVATEC;

namespace DalreLor
{
    public partial class Vertex
    {
        public Point3d StartPoint;

        public Point3d EndPoint;

        public double bulg;

        public override string ToString()
        {
            // Produces ((start) bulg (end)); for example, a bulg of 0.5 gives ((S) 0.5 (E)), where
            // S and E are the points' own ToString text. The trailing empty string adds nothing.
            return string.Concat(new object[]
			{
				string.Concat(new string[]
				{
					string.Concat(new object[]
					{
						"((",
						this.StartPoint.ToString(),
						") ",
						this.bulg
					}),
					" (",
					this.EndPoint.ToString(),
					"))"
				}),
				""
			});
        }

        public Vertex(Point3d _p1, Point3d _p2, double _bulg)
        {
            this.StartPoint = new Point3d(_p1);
            this.EndPoint = new Point3d(_p2);
            this.bulg = _bulg;
        }

        public Vertex(Point3d _p1, Point3d _p2)
        {
            this.StartPoint = new Point3d(_p1);
            this.EndPoint = new Point3d(_p2);
            this.bulg = 0.0;
        }

        public Vertex(Vertex other)
        {
            this.StartPoint = new Point3d(other.StartPoint);
            this.EndPoint = new Point3d(other.EndPoint);
            this.bulg = other.bulg;
        }

        public Vertex()
        {
            this.StartPoint = new Point3d();
            this.EndPoint = new Point3d();
            this.bulg = 0.0;
        }

        public Point3d GetCenter()
        {
            Point3d result;
            // The comparison is exact, so any nonzero bulg, however small, goes through center().
            if (this.bulg == 0.0)
            {
                result = this.mid();
            }
            else
            {
                result = this.center();
            }
            return result;
        }

        public Vertex reverse()
        {
            // Reverses a copy, so this vertex keeps its direction.
            Vertex vertex = new Vertex(this);
            return vertex.revert();
        }

        public Vertex setStartPoint(Point3d p)
        {
            // Forwards true as the second argument; setEndPoint below does the same.
            return this.setStartPoint(p, true);
        }

        public Vertex setEndPoint(Point3d p)
        {
            return this.setEndPoint(p, true);
        }
    }
}
