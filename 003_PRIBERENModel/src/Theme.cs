namespace PRIBEREN.Model
{
    /// <summary>
    /// User interface color themes: light or dark.
    /// </summary>
    public enum Theme
    {
        Light,
        Dark,
    }
}
