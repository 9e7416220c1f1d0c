/*
 * Fills the shared asciiMap with six outlines under the keys 91 through 96. Each outline is a
 * closed chain of straight segments given as start and end point pairs, with coordinates of
 * roughly 0 to 1. A single local buffer collects one key's segments, which are wrapped in a
 * Vertex2Array and then a Vertex3Array and stored under that key. The buffer is then emptied so
 * the next key starts fresh. The method only adds to asciiMap, so the map has to exist before
 * gdx_init_ascii_list4 runs.
 */
using DalreLor;

namespace PRIBEREN.ViewModels.GdxFolder
{
    public partial class Ascii
    {
        public static void gdx_init_ascii_list4()
        {
            // This scratch buffer is reused for every key, and each appended Vertex is one
            // segment. Within a key, each segment ends where the next one starts, and the last
            // segment ends at the first one's start, so every outline closes.
            VertexArray vertex2Array = new VertexArray();
            // The outer rectangle runs from x 0.155932 to 0.500339 and from y -0.0101695 to
            // 1.01085, with a notch cut in from the right. The inner edges at x 0.178305 and y
            // 0.0115254/0.989153 leave strokes about 0.0224 wide (0.178305 − 0.155932).
            int key = 91;
            vertex2Array.append(new Vertex(new Point3d(0.500339, -0.0101695), new Point3d(0.155932, -0.0101695)));
            vertex2Array.append(new Vertex(new Point3d(0.155932, -0.0101695), new Point3d(0.155932, 1.01085)));
            vertex2Array.append(new Vertex(new Point3d(0.155932, 1.01085), new Point3d(0.500339, 1.01085)));
            vertex2Array.append(new Vertex(new Point3d(0.500339, 1.01085), new Point3d(0.500339, 0.989153)));
            vertex2Array.append(new Vertex(new Point3d(0.500339, 0.989153), new Point3d(0.178305, 0.989153)));
            vertex2Array.append(new Vertex(new Point3d(0.178305, 0.989153), new Point3d(0.178305, 0.0115254)));
            vertex2Array.append(new Vertex(new Point3d(0.178305, 0.0115254), new Point3d(0.500339, 0.0115254)));
            vertex2Array.append(new Vertex(new Point3d(0.500339, 0.0115254), new Point3d(0.500339, -0.0101695)));
            {
                // The entry must be built before setLogicalLength(0) empties the buffer. Without
                // that reset, key 92's segments would be appended after key 91's.
                asciiMap.Add(key, new Vertex3Array(new Vertex2Array(vertex2Array)));
                vertex2Array.setLogicalLength(0);
            }
            // Four segments form a thin slanted strip running from near (0.83, 0) up to near
            // (0.17, 1).
            key = 92;
            vertex2Array.append(new Vertex(new Point3d(0.84339, 0.00610169), new Point3d(0.823729, -0.00474576)));
            vertex2Array.append(new Vertex(new Point3d(0.823729, -0.00474576), new Point3d(0.157288, 0.994576)));
            vertex2Array.append(new Vertex(new Point3d(0.157288, 0.994576), new Point3d(0.176271, 1.00542)));
            vertex2Array.append(new Vertex(new Point3d(0.176271, 1.00542), new Point3d(0.84339, 0.00610169)));
            {
                asciiMap.Add(key, new Vertex3Array(new Vertex2Array(vertex2Array)));
                vertex2Array.setLogicalLength(0);
            }
            key = 93;
            vertex2Array.append(new Vertex(new Point3d(0.511186, -0.0101695), new Point3d(0.16678, -0.0101695)));
            vertex2Array.append(new Vertex(new Point3d(0.16678, -0.0101695), new Point3d(0.16678, 0.0115254)));
            vertex2Array.append(new Vertex(new Point3d(0.16678, 0.0115254), new Point3d(0.488814, 0.0115254)));
            vertex2Array.append(new Vertex(new Point3d(0.488814, 0.0115254), new Point3d(0.488814, 0.989153)));
            vertex2Array.append(new Vertex(new Point3d(0.488814, 0.989153), new Point3d(0.16678, 0.989153)));
            vertex2Array.append(new Vertex(new Point3d(0.16678, 0.989153), new Point3d(0.16678, 1.01085)));
            vertex2Array.append(new Vertex(new Point3d(0.16678, 1.01085), new Point3d(0.511186, 1.01085)));
            vertex2Array.append(new Vertex(new Point3d(0.511186, 1.01085), new Point3d(0.511186, -0.0101695)));
            {
                asciiMap.Add(key, new Vertex3Array(new Vertex2Array(vertex2Array)));
                vertex2Array.setLogicalLength(0);
            }
            // Six points make a chevron, with the outer apex at y 1.01492, the inner apex at
            // 0.984407 and the arms ending near y 0.66.
            key = 94;
            vertex2Array.append(new Vertex(new Point3d(0.841356, 0.675254), new Point3d(0.825085, 0.658305)));
            vertex2Array.append(new Vertex(new Point3d(0.825085, 0.658305), new Point3d(0.500339, 0.984407)));
            vertex2Array.append(new Vertex(new Point3d(0.500339, 0.984407), new Point3d(0.174915, 0.658305)));
            vertex2Array.append(new Vertex(new Point3d(0.174915, 0.658305), new Point3d(0.158644, 0.675254)));
            vertex2Array.append(new Vertex(new Point3d(0.158644, 0.675254), new Point3d(0.500339, 1.01492)));
            vertex2Array.append(new Vertex(new Point3d(0.500339, 1.01492), new Point3d(0.841356, 0.675254)));
            {
                asciiMap.Add(key, new Vertex3Array(new Vertex2Array(vertex2Array)));
                vertex2Array.setLogicalLength(0);
            }
            // This is the only outline lying wholly below y 0. It is a rectangle 0.66644 wide
            // (0.83322 − 0.16678) and about 0.0224 tall.
            key = 95;
            vertex2Array.append(new Vertex(new Point3d(0.83322, -0.176949), new Point3d(0.16678, -0.176949)));
            vertex2Array.append(new Vertex(new Point3d(0.16678, -0.176949), new Point3d(0.16678, -0.154576)));
            vertex2Array.append(new Vertex(new Point3d(0.16678, -0.154576), new Point3d(0.83322, -0.154576)));
            vertex2Array.append(new Vertex(new Point3d(0.83322, -0.154576), new Point3d(0.83322, -0.176949)));
            {
                asciiMap.Add(key, new Vertex3Array(new Vertex2Array(vertex2Array)));
                vertex2Array.setLogicalLength(0);
            }
            key = 96;
            vertex2Array.append(new Vertex(new Point3d(0.343051, 0.994576), new Point3d(0.176271, 0.661017)));
            vertex2Array.append(new Vertex(new Point3d(0.176271, 0.661017), new Point3d(0.157288, 0.672542)));
            vertex2Array.append(new Vertex(new Point3d(0.157288, 0.672542), new Point3d(0.324068, 1.00542)));
            vertex2Array.append(new Vertex(new Point3d(0.324068, 1.00542), new Point3d(0.343051, 0.994576)));
            // No reset follows this last Add, because the buffer is local and goes out of scope
            // when the method returns.
            asciiMap.Add(key, new Vertex3Array(new Vertex2Array(vertex2Array)));
        }
    }
}
