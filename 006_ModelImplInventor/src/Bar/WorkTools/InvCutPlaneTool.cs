/*
 * Presents an Inventor work plane as a cut-plane tool. Create first tags the plane with a
 * CutPlaneID stored in its generated-data attribute set. The private constructor then reads that
 * ID back and wraps the plane in an InvPlaneTool, which supplies geometry, the platform entity and
 * release. Tools are therefore built only through Create, so every constructed tool finds its ID
 * already saved on the plane.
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

    public class InvCutPlaneTool : CutPlaneTool
    {
        #region Методы / Внутренние
        /// <summary>
        /// Looks for an ID without creating attributes; a new attribute set and a fresh ID are made
        /// only when none is found and createIfNotExists is true.
        /// </summary>
        internal static CutPlaneID GetId (WorkPlane plane,
                                                bool createIfNotExists = false)
        {
            var genData = AttributeHelper.GetGenData (plane, false);

            CutPlaneID id = CutPlaneID.Get (genData);

            if (id is null)
            {
                if (createIfNotExists)
                {
                    // The first lookup either found no attribute set or found one holding no ID,
                    // so this call is asked to create the set before the new ID is written into
                    // it.
                    genData = AttributeHelper.GetGenData (plane, true);
                    var cutPlaneID = new CutPlaneID ();

                    cutPlaneID.Save (genData);

                    return cutPlaneID;
                }

                return null;
            }

            return id;
        }

        internal static ICutPlaneTool Create (WorkPlane workPlane)
        {
            // Passing true means the constructor's plain lookup finds the ID saved here; null is
            // returned only if no ID can be produced.
            if (GetId (workPlane, true) != null)
            {
                return new InvCutPlaneTool (workPlane);
            }

            return null;
        }
        #endregion
        #region Конструкторы
        private InvCutPlaneTool (WorkPlane workPlane) : base (null)
        {
            Id = GetId (workPlane);

            _PlatformTool = new InvPlaneTool (workPlane);
        }
        #endregion

        #region Свойства / Переопределённые
        /// <summary>
        /// When the base class holds no plane, the plane is read from the work plane each time.
        /// </summary>
        public override Plane Geometry => base.Geometry ?? _PlatformTool.Geometry;

        public override object PlatformEntity => _PlatformTool.WorkPlane;
        #endregion
        #region Закрытые поля данных
        private readonly InvPlaneTool _PlatformTool;
        #endregion
        public override void Release ()
        {
            // Base cleanup runs before the wrapper deletes the plane's attribute set, which also
            // removes the stored ID.
            base.Release ();
            _PlatformTool.Release ();
        }
    }
}
