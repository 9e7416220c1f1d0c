namespace PRIBEREN.Model.Bar.WorkTools
{
    public interface ICutPlaneTool : IPlaneTool
    {
        CutPlaneID Id { get; }
    }
}
