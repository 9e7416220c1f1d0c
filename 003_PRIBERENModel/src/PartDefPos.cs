using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Determines the position of a part
    /// </summary>
    /// <remarks>Note: Take care while modifying this we have come up to some performance issues while getting the hash.</remarks>
    public struct PartDefPos
    {
        /// <summary>
        /// Position's X coordinate
        /// </summary>
        public Millimeter PosX;
        /// <summary>
        /// Position's Y coordinate
        /// </summary>
        public Millimeter PosY;
        /// <summary>
        /// Position's Z coordinate
        /// </summary>
        public Millimeter PosZ;
        /// <summary>
        /// Position's rotation angle
        /// </summary>
        public Radian RotationAngle;
    }
}
