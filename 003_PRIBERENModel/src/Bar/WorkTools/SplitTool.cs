/*
 * Plane tool with a split source ID. The one-argument constructor creates a new ID; the other
 * keeps the ID it is given. Only subclasses can change the ID later.
 */
#region Using

using PRIBEREN.NetMath;

#endregion

namespace PRIBEREN.Model.Bar.WorkTools
{
    /// <summary>
    ///     Split Tool
    /// </summary>
    public class SplitTool : PlaneTool, ISplitTool
    {
        #region Construction/Destruction

        public SplitTool(Plane geometry)
            : base(geometry)
        {
            Id = new BarSplitSourceID();
        }

        public SplitTool(Plane geometry, BarSplitSourceID id)
            : base(geometry)
        {
            Id = id;
        }

        #endregion

        #region Public Properties

        public BarSplitSourceID Id { get; protected set; }

        #endregion
    }
}
