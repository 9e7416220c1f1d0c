/*
 * Holds immutable values set once in the constructor: area, perimeter in millimetres, weight in
 * kilogrammes, Ix and Iy.
 */
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Geometry
{
	public class ProfileProperties
	{
		public double Area { get; }
		public Millimeter Perimeter { get; }
		public Kilogramm Weight { get; }
		public double Ix { get; }
		public double Iy { get; }

		public ProfileProperties(double area, Millimeter perimeter, Kilogramm weight, double ix, double iy)
		{
			Area = area;
			Perimeter = perimeter;
			Weight = weight;
			Ix = ix;
			Iy = iy;
		}
	}
}
