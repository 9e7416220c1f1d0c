using PRIBEREN.Model.Geometry;

using System.Windows.Media;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// One outline drawn by the 2D preview box, with its line and fill colour and line type.
    /// </summary>
    public class GeometryPreviewItem
    {
        public enum Dashtype
        {
            Solid,
            Dashed,
            Special
        }

        public GeometryPreviewItem(MaterialProfile geometry)
            : this(geometry, Colors.Black, Colors.LightGray, Dashtype.Solid)
        {
        }

        public GeometryPreviewItem(MaterialProfile geometry, Color color, Color fillColor, Dashtype lineType)
        {
            Geometry = geometry;
            Color = color;
            FillColor = fillColor;
            LineType = lineType;
        }

        /// <summary>A region is drawn as a profile of its segments, without material.</summary>
        public GeometryPreviewItem(MaterialRegion region, Color color, Color fillColor, Dashtype lineType)
            : this(region == null ? null : new MaterialProfile(region, null), color, fillColor, lineType)
        {
        }

        public MaterialProfile Geometry { get; }

        public Color Color { get; }

        public Color FillColor { get; }

        public Dashtype LineType { get; }
    }
}
