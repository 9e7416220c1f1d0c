/*
 * Adds outline geometry for character codes 91 to 96 to the shared asciiMap, keyed by code. Each
 * shape is a chain of segments in which every segment starts where the previous one ended, and the
 * last segment returns to the first point. One VertexArray is reused for all six shapes and
 * cleared after each is wrapped and added. Coordinates sit in a box about one unit high, with some
 * shapes going below zero.
 */
using DalreLor;

namespace PRIBEREN.ViewModels.Core
{
    public partial class Ascii
    {
        /// <summary>
        /// Each call adds the same six keys to asciiMap, so asciiMap must already exist before the
        /// call.
        /// </summary>
        public static void gdx_init_ascii_list4()
        {
            {
                // This list is the scratch buffer for every shape; c holds the key that the next
                // Add uses.
                VertexArray list = new VertexArray();
                int c = 91;
                // Each Vertex pairs a segment's start and end points. This outline runs across the
                // bottom, up the outer edge at x 0.155932, along the top, and back down the inner
                // edge at x 0.178305. That gives a stroke 0.022373 wide.
                list.append(new Vertex(new Point3d(0.500339, -0.0101695), new Point3d(0.155932, -0.0101695)));
                list.append(new Vertex(new Point3d(0.155932, -0.0101695), new Point3d(0.155932, 1.01085)));
                list.append(new Vertex(new Point3d(0.155932, 1.01085), new Point3d(0.500339, 1.01085)));
                list.append(new Vertex(new Point3d(0.500339, 1.01085), new Point3d(0.500339, 0.989153)));
                list.append(new Vertex(new Point3d(0.500339, 0.989153), new Point3d(0.178305, 0.989153)));
                list.append(new Vertex(new Point3d(0.178305, 0.989153), new Point3d(0.178305, 0.0115254)));
                list.append(new Vertex(new Point3d(0.178305, 0.0115254), new Point3d(0.500339, 0.0115254)));
                list.append(new Vertex(new Point3d(0.500339, 0.0115254), new Point3d(0.500339, -0.0101695)));
                // The list is wrapped in a Vertex2Array and then a Vertex3Array before being
                // stored under key c.
                asciiMap.Add(c, new Vertex3Array(new Vertex2Array(list)));
                // Resetting the logical length to zero empties the buffer, so the next shape does
                // not pick up these eight segments.
                list.setLogicalLength(0);
                c = 92;
                // These four segments form a thin slanted strip, running from near (0.84, 0) to
                // near (0.16, 1).
                list.append(new Vertex(new Point3d(0.84339, 0.00610169), new Point3d(0.823729, -0.00474576)));
                list.append(new Vertex(new Point3d(0.823729, -0.00474576), new Point3d(0.157288, 0.994576)));
                list.append(new Vertex(new Point3d(0.157288, 0.994576), new Point3d(0.176271, 1.00542)));
                list.append(new Vertex(new Point3d(0.176271, 1.00542), new Point3d(0.84339, 0.00610169)));
                asciiMap.Add(c, new Vertex3Array(new Vertex2Array(list)));
                list.setLogicalLength(0);
                c = 93;
                // This outline mirrors shape 91, with its vertical stroke between x 0.488814 and x
                // 0.511186.
                list.append(new Vertex(new Point3d(0.511186, -0.0101695), new Point3d(0.16678, -0.0101695)));
                list.append(new Vertex(new Point3d(0.16678, -0.0101695), new Point3d(0.16678, 0.0115254)));
                list.append(new Vertex(new Point3d(0.16678, 0.0115254), new Point3d(0.488814, 0.0115254)));
                list.append(new Vertex(new Point3d(0.488814, 0.0115254), new Point3d(0.488814, 0.989153)));
                list.append(new Vertex(new Point3d(0.488814, 0.989153), new Point3d(0.16678, 0.989153)));
                list.append(new Vertex(new Point3d(0.16678, 0.989153), new Point3d(0.16678, 1.01085)));
                list.append(new Vertex(new Point3d(0.16678, 1.01085), new Point3d(0.511186, 1.01085)));
                list.append(new Vertex(new Point3d(0.511186, 1.01085), new Point3d(0.511186, -0.0101695)));
                asciiMap.Add(c, new Vertex3Array(new Vertex2Array(list)));
                list.setLogicalLength(0);
                c = 94;
                // These six points form a chevron. The outer apex is at y 1.01492 and the inner
                // apex at y 0.984407, both on x 0.500339.
                list.append(new Vertex(new Point3d(0.841356, 0.675254), new Point3d(0.825085, 0.658305)));
                list.append(new Vertex(new Point3d(0.825085, 0.658305), new Point3d(0.500339, 0.984407)));
                list.append(new Vertex(new Point3d(0.500339, 0.984407), new Point3d(0.174915, 0.658305)));
                list.append(new Vertex(new Point3d(0.174915, 0.658305), new Point3d(0.158644, 0.675254)));
                list.append(new Vertex(new Point3d(0.158644, 0.675254), new Point3d(0.500339, 1.01492)));
                list.append(new Vertex(new Point3d(0.500339, 1.01492), new Point3d(0.841356, 0.675254)));
                asciiMap.Add(c, new Vertex3Array(new Vertex2Array(list)));
                list.setLogicalLength(0);
                c = 95;
                // This bar lies wholly below zero, between y -0.176949 and -0.154576, so it sits
                // 0.022373 thick.
                list.append(new Vertex(new Point3d(0.83322, -0.176949), new Point3d(0.16678, -0.176949)));
                list.append(new Vertex(new Point3d(0.16678, -0.176949), new Point3d(0.16678, -0.154576)));
                list.append(new Vertex(new Point3d(0.16678, -0.154576), new Point3d(0.83322, -0.154576)));
                list.append(new Vertex(new Point3d(0.83322, -0.154576), new Point3d(0.83322, -0.176949)));
                asciiMap.Add(c, new Vertex3Array(new Vertex2Array(list)));
                list.setLogicalLength(0);
                c = 96;
                list.append(new Vertex(new Point3d(0.343051, 0.994576), new Point3d(0.176271, 0.661017)));
                list.append(new Vertex(new Point3d(0.176271, 0.661017), new Point3d(0.157288, 0.672542)));
                list.append(new Vertex(new Point3d(0.157288, 0.672542), new Point3d(0.324068, 1.00542)));
                list.append(new Vertex(new Point3d(0.324068, 1.00542), new Point3d(0.343051, 0.994576)));
                // The list is not cleared after this last Add.
                asciiMap.Add(c, new Vertex3Array(new Vertex2Array(list)));
            }
        }
    }
}
