/*
 * Cuts or clips a material profile against notch contours. It converts the profile and the
 * contours into DalreLor vertex arrays, orients them with Main.gVllOrientSet, and runs
 * Main.gRegionDiff or Main.gRegionSect. Each resulting Vertex2Array is turned back into a
 * MaterialProfile. In both directions, a vertex's bulge decides whether a segment is a line or an
 * arc, and every output profile takes the input profile's material.
 */
using DalreLor;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.Algorithms
{
    /// <summary>
    /// Converts between model profiles and the vertex arrays of the DalreLor library, then runs
    /// region difference or intersection on them.
    /// </summary>
    public static class NotchCalculator
    {
        /// <summary>
        /// Maps one 2D segment to a vertex at z = 0. Lines carry no bulge, arcs carry their Bulge,
        /// and any other segment type throws.
        /// </summary>
        private static Vertex FromSegment2D(ISegment2D segment)
        {
            var sp = new Point3d(segment.StartPoint.X, segment.StartPoint.Y, 0);
            var ep = new Point3d(segment.EndPoint.X, segment.EndPoint.Y, 0);
            if (segment is LineSegment2D)
            {
                return new Vertex(sp, ep);
            }
            else if (segment is Arc2D)
            {
                Arc2D arc = (Arc2D)segment;
                return new Vertex(sp, ep, arc.Bulge);
            }
            else
            {
                throw new Exception("Unexpected ISegment2D type in MaterialRegion");
            }
        }
        /// <summary>
        /// Each region of the profile becomes its own VertexArray, kept in the profile's region
        /// order inside one Vertex2Array.
        /// </summary>
        private static Vertex2Array FromMaterialProfile(MaterialProfile profile)
        {
            Vertex2Array vll = new Vertex2Array();
            foreach (var region in profile.Regions)
            {
                VertexArray vc = new VertexArray();
                foreach (var segment in region)
                {
                    vc.append(FromSegment2D(segment));
                }
                vll.append(vc);
            }
            return vll;
        }
        /// <summary>
        /// Wraps the single contour as a one-loop Vertex2Array, so it has the same shape as a
        /// converted profile for the region operations.
        /// </summary>
        private static Vertex2Array FromMaterialRegion(MaterialRegion region)
        {
            VertexArray vc = new VertexArray();
            foreach (var segment in region)
            {
                vc.append(FromSegment2D(segment));
            }
            Vertex2Array vll = new Vertex2Array();
            vll.append(vc);
            return vll;
        }
        private static ISegment2D ToSegment2D(Vertex v)
        {
            // Only an exact zero bulge gives a straight segment; any nonzero bulge, however small,
            // yields an arc.
            if (v.bulg == 0)
                return new LineSegment2D(new Point2D(v.p1.x, v.p1.y), new Point2D(v.p2.x, v.p2.y));
            else
                return new Arc2D(new Point2D(v.p1.x, v.p1.y), new Point2D(v.p2.x, v.p2.y), v.bulg);
        }
        /// <summary>
        /// Flattens every loop of the Vertex2Array, in order, into one segment list for a single
        /// MaterialProfile; for example, loops of 4 and 3 vertices give 7 segments.
        /// </summary>
        private static MaterialProfile ToMaterialProfile(Vertex2Array vll, Material material)
        {
            IList<ISegment2D> segments = new List<ISegment2D>();
            for (int j = 0; j < vll.len(); j++)
            {
                VertexArray vc = vll.getVertexArray(j);
                for (int i = 0; i < vc.len(); i++)
                {
                    segments.Add(ToSegment2D(vc.getVertex(i)));
                }
            }
            return new MaterialProfile(segments, material);
        }
        public static MaterialProfiles Difference(MaterialProfile profile, MaterialRegion notchContour)
        {
            Vertex2Array vllProfile = FromMaterialProfile(profile);
            Vertex2Array vllNotchContour = FromMaterialRegion(notchContour);
            Vertex3Array vlldiff = new Vertex3Array();
            // Both inputs are oriented before the region call, and each is passed by ref so the
            // call can replace the array.
            Main.gVllOrientSet(ref vllProfile);
            Main.gVllOrientSet(ref vllNotchContour);
            Main.gRegionDiff(vllProfile, vllNotchContour, ref vlldiff);
            MaterialProfiles newProfiles = new MaterialProfiles();
            // Each Vertex2Array in the result becomes a separate profile, so one cut can split the
            // profile into several pieces or leave none.
            for (int i = 0; i < vlldiff.len(); i++)
            {
                Vertex2Array vll = vlldiff.getVertex2Array(i);
                newProfiles.Add(ToMaterialProfile(vll, profile.Material));
            }
            return newProfiles;
        }
        public static MaterialProfiles Intersection(MaterialProfile profile, MaterialRegions notchContours)
        {
            var result = new MaterialProfiles();
            // Each contour is intersected on its own with the whole original profile, and all
            // pieces are concatenated; an empty contour collection gives an empty result.
            foreach (var notchContour in notchContours)
            {
                foreach(var newProfile in Intersection(profile, notchContour))
                {
                    result.Add(newProfile);
                }
            }
            return result;
        }
        public static MaterialProfiles Intersection(MaterialProfile profile, MaterialRegion notchContour)
        {
            var result = new MaterialProfiles();
            Vertex2Array vllProfile = FromMaterialProfile(profile);
            Vertex2Array vllNotchContour = FromMaterialRegion(notchContour);
            Vertex3Array vlldiff = new Vertex3Array();
            Main.gVllOrientSet(ref vllProfile);
            Main.gVllOrientSet(ref vllNotchContour);
            // Same steps as Difference, but with the region intersection.
            Main.gRegionSect(vllProfile, vllNotchContour, ref vlldiff);
            for (int i = 0; i < vlldiff.len(); i++)
            {
                Vertex2Array vll = vlldiff.getVertex2Array(i);
                result.Add(ToMaterialProfile(vll, profile.Material));
            }
            return result;
        }
    }
}
