/*
 * Plain data holder for twelve lengths in millimetres, grouped under the prefixes P1 and P2, each
 * with X, Y, X1, X2, Y1 and Y2. It has no logic, validation or defaults, so every property stays
 * null until it is assigned and any combination of values is accepted.
 */
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Bar
{
    public class BarCrossSection2D
    {
        /// <summary>
        /// The properties are independent; setting one never updates another.
        /// </summary>
        public Millimeter P1_X
        {
            get;
            set;
        }

        public Millimeter P1_Y
        {
            get;
            set;
        }

        public Millimeter P1_X1
        {
            get;
            set;
        }

        public Millimeter P1_X2
        {
            get;
            set;
        }

        public Millimeter P1_Y1
        {
            get;
            set;
        }

        public Millimeter P1_Y2
        {
            get;
            set;
        }

        public Millimeter P2_X
        {
            get;
            set;
        }

        public Millimeter P2_Y
        {
            get;
            set;
        }

        public Millimeter P2_X1
        {
            get;
            set;
        }

        public Millimeter P2_X2
        {
            get;
            set;
        }

        public Millimeter P2_Y1
        {
            get;
            set;
        }

        public Millimeter P2_Y2
        {
            get;
            set;
        }
    };
}
