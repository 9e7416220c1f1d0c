/*
 * Holds extension settings for a top end and a bottom end, each with a type and two values, plus a
 * base method with one value. Two helpers turn numeric codes into the type and position enums
 * using tolerant thresholds. Each setter overwrites one end's type and values together, so the
 * last call for a position wins.
 */
namespace Model.Impl.Inventor.Helpers
{
    using System;
    using global::Inventor;

    internal class CExtendOption
    {
        /// <summary>
        /// For each end, value1 and value2 depend on the type: radius and height for a cylinder
        /// chamfer, width and height for an edge chamfer, and radius and 0 for a fillet.
        /// </summary>
        private ExtendType m_top_type;
        private ExtendType m_bottom_type;
        private Extend_Base_Method m_base_type;
        private double m_base_value;
        private double m_top_value1;
        private double m_top_value2;
        private double m_bottom_value1;
        private double m_bottom_value2;

        /// <summary>
        /// Both ends start as no type, with zero values; m_base_value keeps its default of 0.
        /// </summary>
        public CExtendOption()
        {
            m_top_type = m_bottom_type = ExtendType.kExtendNoType;
            m_base_type = Extend_Base_Method.kExtendBaseNone;
            m_top_value1 = m_top_value2 = m_bottom_value1 = m_bottom_value2 = 0;
        }
        /// <summary>
        /// The bands are above 2.9 for a fillet, from just above 1.9 to 2.9 for an edge chamfer,
        /// from just above 0.9 to 1.9 for a cylinder chamfer, and anything else for no type. The
        /// thresholds sit just below the whole numbers, so a code such as 1.95 still counts as 2
        /// (edge chamfer), while 0.5 or a negative code gives no type.
        /// </summary>
        public ExtendType getExtendType(double type)
        {
            if (type > 2.9)
                return ExtendType.kExtendEdgeFillet;

            if (type > 1.9)
                return ExtendType.kExtendEdgeChamfer;

            if (type > 0.9)
                return ExtendType.kExtendCylChamfer;

            return ExtendType.kExtendNoType;
        }
        /// <summary>
        /// Uses the same tolerant thresholds: 2 or more (above 1.9) gives top, 1 (above 0.9) gives
        /// bottom, and anything lower gives none.
        /// </summary>
        public Extend_Position getPosition(double type)
        {

            if (type > 1.9)
                return Extend_Position.kExtendTop;

            if (type > 0.9)
                return Extend_Position.kExtendBottom;

            return Extend_Position.kExtendNone;
        }

        /// <summary>
        /// Any position other than top or bottom, such as kExtendNone, leaves all fields unchanged;
        /// the same holds for the other two setters.
        /// </summary>
        public void set_Cylinder_Chamfer(Extend_Position Type, double radius, double height)
        {
            switch (Type)
            {
                case Extend_Position.kExtendBottom:
                    m_bottom_type = ExtendType.kExtendCylChamfer;
                    m_bottom_value1 = radius;
                    m_bottom_value2 = height;
                    break;
                case Extend_Position.kExtendTop:
                    m_top_type = ExtendType.kExtendCylChamfer;
                    m_top_value1 = radius;
                    m_top_value2 = height;
                    break;
            }
        }
        public void set_Edge_Chamfer(Extend_Position Type, double width, double heigth)
        {
            switch (Type)
            {
                case Extend_Position.kExtendBottom:
                    m_bottom_type = ExtendType.kExtendEdgeChamfer;
                    m_bottom_value1 = width;
                    m_bottom_value2 = heigth;
                    break;
                case Extend_Position.kExtendTop:
                    m_top_type = ExtendType.kExtendEdgeChamfer;
                    m_top_value1 = width;
                    m_top_value2 = heigth;
                    break;
            }

        }

        /// <summary>
        /// value2 is cleared to 0 because a fillet uses only a radius, so no chamfer height from an
        /// earlier call is left behind.
        /// </summary>
        public void set_Edge_Fillet(Extend_Position Type, double radius)
        {
            switch (Type)
            {
                case Extend_Position.kExtendBottom:
                    m_bottom_type = ExtendType.kExtendEdgeFillet;
                    m_bottom_value1 = radius;
                    m_bottom_value2 = 0;
                    break;
                case Extend_Position.kExtendTop:
                    m_top_type = ExtendType.kExtendEdgeFillet;
                    m_top_value1 = radius;
                    m_top_value2 = 0;
                    break;
            }

        }
        /// <summary>
        /// The base method and value are stored as given, with no validation.
        /// </summary>
        public void set_Base(Extend_Base_Method Type, double value)
        {
            m_base_type = Type;
            m_base_value = value;
        }
    }
}
