// Stand-in for PresentationCore's System.Windows.Media.Color and Colors, which the panel view models' layer colours and the bar previews hold.
namespace System.Windows.Media
{
    /// <summary>
    /// ToString here is the default struct one, unlike WPF's Color, which gives the #AARRGGBB form.
    /// </summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Orange => Color.FromArgb(255, 255, 165, 0);
        public static Color Yellow => Color.FromArgb(255, 255, 255, 0);
        public static Color Green => Color.FromArgb(255, 0, 128, 0);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
    }
}
