/*
 * Plane tool with a cut plane ID. The one-argument constructor creates a new ID; the other keeps
 * the ID it is given. The protected setter means only subclasses can change the ID afterwards.
 */
namespace PRIBEREN.Model.Bar.WorkTools
{
    /// <summary>
    ///     CutPlane Tool
    /// </summary>
    public class CutPlaneTool : PlaneTool, ICutPlaneTool
    {
        #region Construction/Destruction

        public CutPlaneTool(NetMath.Plane geometry)
            : base(geometry)
        {
            Id = new CutPlaneID();
        }

        public CutPlaneTool(NetMath.Plane geometry, CutPlaneID id)
            : base(geometry)
        {
            Id = id;
        }

        #endregion

        #region Public Properties

        public CutPlaneID Id { get; protected set; }

        #endregion
    }
}
