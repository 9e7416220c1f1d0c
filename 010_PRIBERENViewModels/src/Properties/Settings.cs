using System.Windows.Media;

namespace PRIBEREN.ViewModels.Properties
{
    /// <summary>
    /// The colours the surface commands offer for marking surfaces; NoColor leaves a surface in
    /// its standard colour.
    /// </summary>
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public Color NoColor => Colors.Transparent;

        public Color Red => Colors.Red;

        public Color Orange => Colors.Orange;

        public Color Yellow => Colors.Yellow;

        public Color Green => Colors.Green;

        public Color Blue => Colors.Blue;

        public Color White => Colors.White;

        public Color Gray => Colors.Gray;

        public Color Black => Colors.Black;
    }
}
