// Stand-in for PresentationCore's System.Windows.Media.Color and Colors, which the panel view models' layer colours and the bar previews hold.
namespace System.Windows.Media
{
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
    }
}
