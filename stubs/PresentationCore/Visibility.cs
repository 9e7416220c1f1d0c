// Stand-in for PresentationCore's System.Windows.Visibility, which the view models' properties hold.
namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}
