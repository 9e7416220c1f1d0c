namespace PRIBEREN.Model
{
    /// <summary>
    /// Bar part that depends on panel thickness upon creation
    /// </summary>
    public interface IPanelDependantBarPartSegment : IBarPartSegment {
		/// <summary>
		/// Settable, so the segment can follow a change in panel thickness after it was created.
		/// </summary>
		PRIBEREN.Model.Data.Units.Millimeter PanelThickness { get; set; }
	}
}
