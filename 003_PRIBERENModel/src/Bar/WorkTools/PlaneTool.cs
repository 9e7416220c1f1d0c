/*
 * Base for plane tools, with a protected constructor. Geometry returns the stored plane until
 * Release sets it to null. PlatformEntity is null here. All three members are virtual, so derived
 * tools can override them.
 */
#region Using

using PRIBEREN.NetMath;

#endregion

namespace PRIBEREN.Model.Bar.WorkTools
{
    public class PlaneTool : IPlaneTool
    {
        #region Fields

        private Plane _Geometry;

        #endregion

        #region Construction/Destruction

        protected PlaneTool(Plane geometry)
        {
            _Geometry = geometry;
        }

        #endregion

        #region Public Properties

        public virtual Plane Geometry => _Geometry;

        public virtual object PlatformEntity => null;

        #endregion

        #region Public Methods

        public virtual void Release()
        {
            _Geometry = null;
        }

        #endregion
    }
}
