namespace PRIBEREN.Model.Bar.WorkTools
{
    public interface ISplitTool : IPlaneTool
    {
        BarSplitSourceID Id { get; }
    }
}
