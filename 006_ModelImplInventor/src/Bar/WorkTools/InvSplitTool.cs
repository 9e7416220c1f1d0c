/*
 * Presents an Inventor work plane as a bar split tool. Create ensures a BarSplitSourceID is stored
 * in the plane's generated-data attribute set. The private constructor reads that ID back and
 * wraps the plane in an InvPlaneTool for geometry and release. Unlike the cut-plane lookup, a new
 * ID is made only when the attribute set itself is missing.
 */
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor.Bar.WorkTools
{
    using Plane = PRIBEREN.NetMath.Plane;
    using WorkPlane = global::Inventor.WorkPlane;

    public class InvSplitTool : SplitTool
    {
        #region Методы / Внутренние
        internal static BarSplitSourceID GetId (WorkPlane splitTool,
                                                bool createIfNotExists = false)
        {
            var genData = AttributeHelper.GetGenData (splitTool, false);

            // Only a missing attribute set leads to a new ID; a set that exists is never given one
            // here.
            if (genData is null)
            {
                if (createIfNotExists)
                {
                    genData = AttributeHelper.GetGenData (splitTool, true);
                    var id = new BarSplitSourceID ();
                    id.Save (genData);
                    return id;
                }

                return null;
            }


            // If the set exists but holds no ID, whatever Get returns for it is passed back, and
            // Create then yields no tool when that is null.
            return BarSplitSourceID.Get (genData);
        }
        internal static ISplitTool Create (WorkPlane workPlane)
        {
            // The ID saved here is what the constructor's lookup without creation finds.
            if (GetId (workPlane, true) != null)
            {
                return new InvSplitTool (workPlane);
            }

            return null;
        }
        #endregion
        #region Конструкторы
        private InvSplitTool (WorkPlane workPlane) : base (null)
        {
            Id = GetId (workPlane);

            _PlatformTool = new InvPlaneTool (workPlane);
        }
        #endregion

        #region Свойства / Переопределённые
        /// <summary>
        /// When the base class holds no plane, the geometry comes from the work plane.
        /// </summary>
        public override Plane Geometry => base.Geometry ?? _PlatformTool.Geometry;

        public override object PlatformEntity => _PlatformTool.WorkPlane;
        #endregion
        #region Закрытые поля данных
        private readonly InvPlaneTool _PlatformTool;
        #endregion
        public override void Release ()
        {
            // Base cleanup runs first, then the plane's attribute set and its ID are deleted.
            base.Release ();
            _PlatformTool.Release ();
        }
    }
}
