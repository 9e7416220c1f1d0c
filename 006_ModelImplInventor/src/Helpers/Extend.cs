using Inventor;
using PRIBEREN.Model;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor.Helpers
{
    /// <summary>
    /// Chooses how a polygon's size value is interpreted: by a circle diameter or by side length.
    /// </summary>
    public enum PolygonOperation
    {
        kModeUndefined,
        /// <summary>
        /// Режим работы по диаметру описанного круга
        /// </summary>
        kInnerCircle,
        /// <summary>
        /// Режим работы по диаметру вписанного круга
        /// </summary>
        kOuterCircle,
        /// <summary>
        /// Режим работы по длине стороны
        /// </summary>
        kSideLength
    };

    /// <summary>
    /// Which end of the bar an extension applies to.
    /// </summary>
    public enum Extend_Position
    {
        kExtendNone,
        kExtendBottom,
        kExtendTop
    }

    /// <summary>
    /// How the base of an extension is shaped.
    /// </summary>
    public enum Extend_Base_Method
    {
        kExtendBaseNone,
        kExtendBaseDiameter,
        kExtendBaseFillet,
        kExtendBaseChamfer
    }

    public enum ExtendType
    {
        kExtendNoType,
        kExtendCylChamfer,
        kExtendEdgeChamfer,
        kExtendEdgeFillet
    }
}
