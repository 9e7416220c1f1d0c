/*
 * Moves 2D geometry between the model's profile, region and segment types and Inventor sketches or
 * sketch block definitions, and sorts sketch entities into profiles, a cut contour, notch contours
 * and help geometry by colour. Import runs through ImportProfiles and ImportProfile into
 * ReadRegion and ReadRegionIntern, which chain lines and arcs through shared sketch points, while
 * ImportSegments writes loose segments. Reading runs from ReadBarPartDefinitionGeometry through
 * ReadMaterialProfiles, ReadCutContour, ReadNotchContours and ReadHelpGeometry, and each of these
 * resolves every entity's colour through GetColor. The shared static state is the application
 * stored by Init, the three reserved contour colours set by the Set…Color methods, and the table
 * of default sketch colours per colour scheme. Init must run before any method that reads the
 * colour scheme. TryUpdateProfile reshapes an existing sketch in place and checks the result with
 * IsGeometryEqual.
 */
using DalreLor;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor.Helpers
{
    /// <summary>
    /// Helper class for importing and exporting sketch block definitions.
    /// </summary>
    public static partial class SketchBlockHelper
    {
        #region [Structs]

        /// <summary>
        /// Row structure for the sketch color configuration file.
        /// Used to dynamically load the default color for several different business objects.
        /// </summary>
        public struct ColorValue
        {
            /// <summary>
            /// R, G and B hold the channels as 0–255. Opacity is a fraction that ToColor multiplies
            /// by 255, so it must lie in 0..1 for ToColor to succeed.
            /// </summary>
            public byte R;
            public byte G;
            public byte B;
            public double Opacity;
            /// <summary>
            /// Convert this struct to a System.Drawing.Color.
            /// </summary>
            public System.Drawing.Color ToColor()
            {
                // Alpha is truncated rather than rounded. Opacity 1.0 gives 255 and 0.5 gives 127
                // (127.5 cut down). An Opacity outside 0..1 gives an alpha outside 0..255, and
                // Color.FromArgb rejects that with an ArgumentException.
                return System.Drawing.Color.FromArgb(
                    (int)(this.Opacity * byte.MaxValue),
                    this.R,
                    this.G,
                    this.B);
            }

            #region Special value

            /// <summary>
            /// None
            /// </summary>  
            public static ColorValue None = new ColorValue() { R = 0, G = 0, B = 0, Opacity = 0 };            

            #endregion

            #region Operators and accessory methods

            /// <summary>
            /// Ad-hoc implementation of the "==" operator
            /// to be able to considered "null" as a valid value
            /// </summary>
            public static bool operator ==(ColorValue first, ColorValue second)
            {
                if (first == null)
                {
                    return second == null;
                }
                // The operator's result comes from Equals, so two values are equal only when all
                // four fields match exactly. For example, Opacity 1.0 and 0.999 count as different
                // colours even when R, G and B agree.
                return first.Equals(second);
            }

            /// <summary>
            /// Ad-hoc implementation of the "!=" operator
            /// to be able to considered "null" as a valid value
            /// </summary>
            public static bool operator !=(ColorValue first, ColorValue second)
            {
                if (first == null)
                {
                    return second != null;
                }
                // The != operator is the negation of Equals, so it stays consistent with == for
                // every pair of ColorValues.
                return !first.Equals(second);
            }

            /// <summary>
            /// Ad-hoc implementation of the .Equals() method
            /// </summary>
            public override bool Equals(object other)
            {
                if (other == null)
                {
                    return false;
                }

                if (other == (object)this)
                {
                    return true;
                }

                // Only a boxed ColorValue can compare equal. Any other object type reaches the
                // final return false.
                if (other is ColorValue)
                {
                    ColorValue o = (ColorValue)other;
                    // Opacity is compared as an exact double. A colour read from Inventor
                    // therefore matches a reserved contour colour (Opacity 1) only if Inventor
                    // reports exactly 1.0.
                    return  (this.R == o.R) &&
                            (this.G == o.G) &&
                            (this.B == o.B) &&
                            (this.Opacity == o.Opacity);
                }

                return false;
            }

            /// <summary>
            /// Ad-hoc implementation of the GetHashCode
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            #endregion
        }

        #endregion

        #region [Events]
        #endregion

        #region [Public Methods]

        /// <summary>
        /// Host colour of a System.Drawing colour, a ColorValue or a host colour; alpha becomes the
        /// opacity.
        /// </summary>
        static global::Inventor.Color GetColorInv<Tcolor>(Tcolor color, global::Inventor.Application app)
        {
            // Converts any of the three supported colour kinds into an Inventor colour. An
            // Inventor colour is returned unchanged, and a ColorValue is first turned into a
            // System.Drawing colour so that both paths share one conversion.
            switch (color)
            {
                case global::Inventor.Color inventorColor: return inventorColor;
                case ColorValue colorValue: return GetColorInv(colorValue.ToColor(), app);
                // Alpha is scaled to Inventor's 0..1 opacity. For example, alpha 255 gives 1.0,
                // and a ColorValue with Opacity 0.5 becomes alpha 127 and then about 0.498.
                case System.Drawing.Color c: return app.TransientObjects.CreateColor(c.R, c.G, c.B, c.A / 255.0);
                // The switch tests the runtime value, so a boxed value of any other type, or null,
                // ends here with an ArgumentException that names the generic type argument.
                default: throw new ArgumentException("unknown color type " + typeof(Tcolor).Name);
            }
        }

        /// <summary>
        /// Check if the two colors are the same.
        /// </summary>
        public static bool IsSameColor<Tcolor1, Tcolor2>(Tcolor1 c1, Tcolor2 c2, global::Inventor.Application app)
        {
            // Both arguments go through GetColorInv, so either side may be an Inventor colour, a
            // ColorValue or a System.Drawing colour. Each call creates transient Inventor colours
            // through the given application.
            global::Inventor.Color inventorColor1 = GetColorInv(c1, app);
            global::Inventor.Color inventorColor2 = GetColorInv(c2, app);

            // Opacity and the three channels are compared exactly, with no tolerance, after both
            // colours have been converted.
            if(inventorColor2.Opacity == inventorColor1.Opacity && 
                inventorColor2.Red == inventorColor1.Red &&
                inventorColor2.Green == inventorColor1.Green &&
                inventorColor2.Blue == inventorColor1.Blue)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// Initialize the SketchBlockHelper.
        /// </summary>
        internal static void Init(IApplication app)
        {
            // Stores the platform application. ReadMaterialProfiles, ReadHelpGeometry and
            // ReadProfile dereference it to find the active colour scheme, so it must be set
            // before any of them runs.
            _ActiveApp = app;
        }

        internal static void SetCutContourColor(System.Drawing.Color color)
        {            
            // Any alpha in the incoming colour is dropped and Opacity is forced to 1, so the
            // reserved colours that profile reading skips are always fully opaque.
            _CutContourColor = new ColorValue()
            {
                R = color.R,
                G = color.G,
                B = color.B,
                Opacity = 1
            };
        }

        internal static void SetNotchContourColor(System.Drawing.Color color)
        {
            // As with the cut colour, only RGB is kept and Opacity becomes 1. ReadNotchContours
            // selects entities by this exact value.
            _NotchContourColor = new ColorValue()
            {
                R = color.R,
                G = color.G,
                B = color.B,
                Opacity = 1
            };
        }

        internal static void SetHelpContourColor(System.Drawing.Color color)
        {
            // Only RGB is kept and Opacity becomes 1. ReadHelpGeometry treats non-construction
            // entities in exactly this colour as help geometry.
            _HelpContourColor = new ColorValue()
            {
                R = color.R,
                G = color.G,
                B = color.B,
                Opacity = 1
            };
        }

        /// <summary>
        /// The Opacity of 1 set by the setters and the initial values becomes alpha 255 here.
        /// GetBlockExportColorList compares its palette against these opaque colours.
        /// </summary>
        public static System.Drawing.Color CutContourColor
        {
            get 
            {
                return _CutContourColor.ToColor();
            }
        }

        public static System.Drawing.Color NotchContourColor
        {
            get
            {
                return _NotchContourColor.ToColor();
            }
        }

        public static System.Drawing.Color HelpContourColor
        {
            get
            {
                return _HelpContourColor.ToColor();
            }
        }

        /// <summary>
        /// Scans the block's definition for the line that the block instance maps onto the given
        /// line. This lets GetColor fall back to the override colour stored on the definition's own
        /// entity.
        /// </summary>
        private static SketchLine GetEntity(SketchBlock block, SketchLine sketchLine)
        {
            foreach (SketchLine entity in block.Definition.SketchLines)
            {
                // block.GetObject translates a definition entity into the matching entity of this
                // block instance. The comparison uses the == operator on the returned COM objects.
                if (block.GetObject(entity) == sketchLine)
                {
                    return entity;
                    // The entity found must be the same color because in Inventor no SketchEntity is returned
                    // for geometry in a block definition which is also in its layout. When the colors are different 
                    // we therefore select the block geometry entity which is also on the certain layout.
                }
            }
            // Returns null when no definition line maps to the given line, and GetColor then falls
            // through to the layer colour.
            return null;
        }

        private static SketchArc GetEntity(SketchBlock block, SketchArc sketchArc)
        {
            foreach (SketchArc entity in block.Definition.SketchArcs)
            {
                if (block.GetObject(entity) == sketchArc)
                {
                    return entity;
                    // The entity found must be the same color because in Inventor no SketchEntity is returned
                    // for geometry in a block definition which is also in its layout. When the colors are different 
                    // we therefore select the block geometry entity which is also on the certain layout.
                }
            }
            return null;
        }

        private static SketchCircle GetEntity(SketchBlock block, SketchCircle sketchCircle)
        {
            foreach (SketchCircle entity in block.Definition.SketchCircles)
            {
                if (block.GetObject(entity) == sketchCircle)
                {
                    return entity;
                    // The entity found must be the same color because in Inventor no SketchEntity is returned
                    // for geometry in a block definition which is also in its layout. When the colors are different 
                    // we therefore select the block geometry entity which is also on the certain layout.
                }
            }
            return null;
        }

        public static System.Drawing.Color GetColor(SketchEntity entity)
        {
            // ColorValue.None serves as the "nothing found" marker. An entity whose resolved
            // colour has all four fields equal to None's therefore also reports Empty.
            ColorValue color = GetColor(entity, ColorValue.None);
            if (color == ColorValue.None)
            {
                return System.Drawing.Color.Empty;
            }
            // The resolved Opacity is discarded and alpha is fixed at 255. GetColorEntities
            // compares the result by ARGB, so it can match only opaque colours or Empty.
            return System.Drawing.Color.FromArgb(255, color.R, color.G, color.B);
        }

        /// <summary>
        /// Resolves the colour in this order: the containing block instance's colour, then the
        /// entity's own override, then (for lines, arcs and circles inside a block) the override on
        /// the matching definition entity, then the layer colour, and finally defaultColor.
        /// </summary>
        public static ColorValue GetColor(SketchEntity entity, ColorValue defaultColor)
        {            
            global::Inventor.Color entityColorInv = null;

            // A colour set on the containing block instance takes precedence over every per-entity
            // colour. A null entity leaves this null and ends with defaultColor.
            entityColorInv = entity?.ContainingSketchBlock?.Color;

            if (entityColorInv == null)
            {
                if (entity is SketchLine line)
                {
                    // Each of the three entity kinds has its own OverrideColor, hence the three
                    // parallel branches. Other entity kinds go straight to the layer colour.
                    entityColorInv = line.OverrideColor;
                    if (entityColorInv == null && entity.ContainingSketchBlock != null)
                    {
                        // This is reached only when the instance entity has no override of its own
                        // and belongs to a block. The definition entity may still carry an
                        // override colour.
                        SketchLine entityOfDefinition = GetEntity(entity.ContainingSketchBlock, line);
                        if (entityOfDefinition != null)
                        {
                            entityColorInv = entityOfDefinition.OverrideColor;
                        }
                    }
                }
                else if (entity is SketchArc arc)
                {
                    entityColorInv = arc.OverrideColor;
                    if (entityColorInv == null && entity.ContainingSketchBlock != null)
                    {
                        SketchArc entityOfDefinition = GetEntity(entity.ContainingSketchBlock, arc);
                        if (entityOfDefinition != null)
                        {
                            entityColorInv = entityOfDefinition.OverrideColor;
                        }
                    }
                }
                else if (entity is SketchCircle circle)
                {
                    entityColorInv = circle.OverrideColor;
                    if (entityColorInv == null && entity.ContainingSketchBlock != null)
                    {
                        SketchCircle entityOfDefinition = GetEntity(entity.ContainingSketchBlock, circle);
                        if (entityOfDefinition != null)
                        {
                            entityColorInv = entityOfDefinition.OverrideColor;
                        }
                    }
                }
                // The layer colour is used only when every colour before it in the order is null.
                entityColorInv = entityColorInv ?? entity?.Layer?.Color;
            }

            if (entityColorInv != null)
            {
                return new ColorValue()
                {
                    R = entityColorInv.Red,
                    G = entityColorInv.Green,
                    B = entityColorInv.Blue,
                    Opacity = entityColorInv.Opacity
                };
            }

            // Reached when no block, override or layer colour was found. ReadProfile and its
            // callers pass the colour-scheme default here.
            return defaultColor;
        }

        /// <summary>
        /// Deletes only lines and arcs. Circles and any other entity kinds stay in the block
        /// definition.
        /// </summary>
        internal static void ClearGeometry(SketchBlockDefinition blockDefinition)
        {
            foreach (SketchLine sketchLine in blockDefinition.SketchLines)
            {
                sketchLine.Delete();
            }
            foreach (SketchArc sketchArc in blockDefinition.SketchArcs)
            {
                sketchArc.Delete();
            }
        }

        /// <summary>
        /// Import the profiles to a part.
        /// </summary>
        public static void ImportProfiles(SketchBlockDefinition blockDefinition, in MaterialProfiles profiles, in IList<System.Drawing.Color> profilesColors)
        {
            if (blockDefinition == null)
                return;

            // The previous DeferUpdates value is saved and restored afterwards, so a caller that
            // had already deferred updates keeps them deferred. ImportProfile does the same, which
            // makes the nesting harmless.
            bool defer = blockDefinition.DeferUpdates;
            blockDefinition.DeferUpdates = true;

            int i = 0;
            foreach (var profile in profiles)
            {
                // When a colour list is given and not empty, the i-th profile takes the i-th
                // colour, so the list must hold at least as many entries as there are profiles. A
                // null or empty list gives every profile Empty, which leaves the entities without
                // an override colour.
                ImportProfile(blockDefinition, profile, profilesColors == null || profilesColors.Count == 0 ? System.Drawing.Color.Empty : profilesColors[i++]);
            }

            // Restores the saved flag instead of setting it to false, so an outer caller's
            // deferral is not switched off.
            blockDefinition.DeferUpdates = defer;
        }

        /// <summary>
        /// Import the profiles to a drawing view block.
        /// </summary>
        public static void ImportProfiles(SketchLines lines, SketchArcs arcs, in MaterialProfiles profiles, in IList<System.Drawing.Color> profilesColors)
        {
            // Writes into bare line and arc collections, such as those of a drawing view block.
            // There is no owner object here whose DeferUpdates could be toggled.
            if (lines == null || arcs == null)
            {
                return;
            }

            int i = 0;
            foreach (var profile in profiles)
            {
                // The colour indexing is the same as in the block-definition overload: one colour
                // per profile when the list is not empty, otherwise Empty for all profiles.
                var col = profilesColors == null || profilesColors.Count == 0 ? System.Drawing.Color.Empty : profilesColors[i++];
                foreach (var contour in profile.Regions)
                {
                    ReadRegion(lines, arcs, in contour, col);
                }
            }
        }

        /// <summary>
        /// Adds unconnected segments to a block definition with updates deferred. An Empty colour
        /// leaves the entities without an override, and isHelpGeometry marks every new entity as
        /// construction geometry.
        /// </summary>
        public static void ImportSegments(SketchBlockDefinition blockDefinition, IEnumerable<ISegment2D> segments, System.Drawing.Color color, bool isHelpGeometry)
        {
            bool defer = blockDefinition.DeferUpdates;
            blockDefinition.DeferUpdates = true;

            global::Inventor.Application app = blockDefinition.Application as global::Inventor.Application;

            // The Inventor colour is created once here and shared by all new entities. Convert
            // returns null for Empty, and the private overload then skips OverrideColor.
            ImportSegments(blockDefinition.SketchLines, blockDefinition.SketchArcs, segments, Convert(color, app), isHelpGeometry);

            blockDefinition.DeferUpdates = defer;
        }

        public static void ImportSegments(global::Inventor.Sketch sketch, IEnumerable<ISegment2D> segments, System.Drawing.Color color, bool isHelpGeometry)
        {
            bool defer = sketch.DeferUpdates;
            sketch.DeferUpdates = true;

            global::Inventor.Application app = sketch.Application as global::Inventor.Application;

            ImportSegments(sketch.SketchLines, sketch.SketchArcs, segments, Convert(color, app), isHelpGeometry);

            sketch.DeferUpdates = defer;
        }

        /// <summary>
        /// Writes each region of one profile into a planar sketch without an override colour and
        /// without deferring updates. The profile must not be null, because its Regions are
        /// enumerated directly.
        /// </summary>
        public static void ImportSegments(PlanarSketch sketch, MaterialProfile profile)
        {
            if (sketch == null)
            {
                return;
            }

            foreach (var region in profile.Regions)
            {
                ReadRegion(sketch.SketchLines, sketch.SketchArcs, in region, System.Drawing.Color.Empty);
            }
        }

        /// <summary>
        /// Each segment becomes its own sketch entity, and no points are shared, unlike in
        /// ReadRegionIntern. Segments that are neither LineSegment2D nor Arc2D are passed over.
        /// </summary>
        private static void ImportSegments(SketchLines lines, SketchArcs arcs, IEnumerable<ISegment2D> segments, global::Inventor.Color c, bool isHelpGeometry)
        {
            if (segments == null) 
            {
                return;
            }
            
            foreach (var segment in segments)
            {
                LineSegment2D line = segment as LineSegment2D;
                if (line != null)
                {
                    // Lines are created from fresh 2D points, so adjacent lines are not joined,
                    // even where their end coordinates coincide.
                    var l = lines.AddByTwoPoints(GeometryFactory.Create(line.StartPoint), GeometryFactory.Create(line.EndPoint));
                    if (c != null)
                    {
                        l.OverrideColor = c;
                    }
                    l.Construction = isHelpGeometry;
                }
                else
                {
                    Arc2D arc = segment as Arc2D;
                    if (arc != null)
                    {
                        // Only the centre and the sign of the bulge are taken from GetData. A
                        // positive bulge makes the arc counter-clockwise from the segment's start
                        // point to its end point.
                        arc.GetData(out var c2d, out double s, out double e, out double bulge);

                        var a = arcs.AddByCenterStartEndPoint(
                            GeometryFactory.Create(c2d),
                            GeometryFactory.Create(arc.StartPoint),
                            GeometryFactory.Create(arc.EndPoint),
                            bulge > 0);
                        if (c != null)
                        {
                            a.OverrideColor = c;
                        }
                        a.Construction = isHelpGeometry;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a System.Drawing colour for OverrideColor, with null meaning "leave the
        /// override unset". Only Color.Empty itself maps to null. A colour built by FromArgb with
        /// all-zero components is a different value and is converted.
        /// </summary>
        private static global::Inventor.Color Convert(System.Drawing.Color color, global::Inventor.Application app)
        {
            if (color == System.Drawing.Color.Empty)
            {
                return null;
            }
            // The alpha is mapped into 0..1. For example, A = 255 gives opacity 1.0 and A = 128
            // gives about 0.502.
            return app.TransientObjects.CreateColor(color.R, color.G, color.B, color.A == 0 ? 0 : (double)color.A / byte.MaxValue);
        }

        /// <Summary>
        /// Import sketch block definition from a MaterialProfile. The block will have one contour.
        /// </Summary>
        internal static void ImportProfile(SketchBlockDefinition blockDefinition, MaterialProfile profile, System.Drawing.Color color)
        {
            // Returns quietly on a null definition. The profile itself must not be null, because
            // its Regions are enumerated.
            if (blockDefinition == null)
                return;

            bool defer = blockDefinition.DeferUpdates;
            blockDefinition.DeferUpdates = true;

            foreach (var r in profile.Regions)
            {
                ReadRegion(blockDefinition.SketchLines, blockDefinition.SketchArcs, in r, color);
            }            

            blockDefinition.DeferUpdates = defer;
        }

        public static void ReadRegion(SketchLines lines, SketchArcs arcs, in MaterialRegion region, System.Drawing.Color col)
        {
            // Regions are written at their stored coordinates. ReadRegionIntern multiplies every
            // coordinate by this scale.
            double scale = 1;
            ReadRegionIntern(lines, arcs, in region, col, scale);
        }

        /// <summary>
        /// Writes one region as a connected chain of sketch lines and arcs. Each segment starts on
        /// the previous segment's end SketchPoint, and the chain is closed at the end by merging
        /// the last end point into the first start point.
        /// </summary>
        public static void ReadRegionIntern(SketchLines lines, SketchArcs arcs, in MaterialRegion region, System.Drawing.Color col, double scale)
        {
            if (lines == null || arcs == null)
            {
                return;
            }

            global::Inventor.Application app = lines.Application as global::Inventor.Application;
            global::Inventor.Color c = Convert(col, app);

            // origin holds the chain's first start point for the final merge. from holds the end
            // point of the last created segment, which becomes the next segment's start.
            SketchPoint origin = null;
            SketchPoint from = null;

            //Keine Einzelgeometrien auslesen, wo der letzten Endpunkt bereits auf einem anderen Punkt liegt
            //Z.B. Unirechteckpaket mit Übergangs-Einsetzasquisse aus SPA
            SketchPoint lastPointFrom = null;
            SketchPoint lastPointTo = null;
            // Lines shorter than 0.00003 and arcs whose absolute bulge is below 0.00006 are not
            // drawn. Both thresholds are in the region's own coordinate units, applied before
            // scaling.
            Double materialLineMinThreshold = 0.00003;
            Double materialArcMinThreshold = 0.00006;

            TransientGeometry tg = app.TransientGeometry;

            foreach (var s in region)
            {
                LineSegment2D line = s as LineSegment2D;
                if (line != null)
                {
                    // A degenerate line creates nothing. from still points at the previous end, so
                    // the next segment attaches there and the chain does not break.
                    if (line.StartPoint.DistanceTo(line.EndPoint) < materialLineMinThreshold)
                    {
                        if (lastPointTo != null)
                        {
                            lastPointFrom = lastPointTo;
                        }
                        //Direkt auf den Kantenpunkt gehen (kein Vertex verwenden), ansonsten ungenaue Kanten aufgrund von
                        //falsching skalierten Punkten in der SketchBlock
                    }
                    else
                    {
                        // Passing the existing SketchPoint as the start makes Inventor connect the
                        // two entities. Only the very first segment, where from is still null,
                        // starts at a new coordinate point.
                        var l = lines.AddByTwoPoints((object)from ?? tg.CreatePoint2d(line.StartPoint.X * scale, line.StartPoint.Y * scale), tg.CreatePoint2d(line.EndPoint.X * scale, line.EndPoint.Y * scale));
                        if (c != null)
                        {
                            l.OverrideColor = c;
                        }
                        // The new line's points become the reference pair for origin and for the
                        // next segment's start.
                        lastPointFrom = l.StartSketchPoint;
                        lastPointTo = l.EndSketchPoint;
                    }
                }
                else
                {
                    Arc2D arc = s as Arc2D;
                    if (arc != null)
                    {
                        arc.GetData(out var c2d, out double start, out double end, out double bulge);

                        if (Math.Abs(arc.Bulge) < materialArcMinThreshold)
                        {
                            if (lastPointTo != null)
                            {
                                lastPointFrom = lastPointTo;
                            }
                            //Direkt auf den Kantenpunkt gehen (kein Vertex verwenden), ansonsten ungenaue Kanten aufgrund von
                            //falsching skalierten Punkten in der SketchBlock
                        }
                        else
                        {
                            // The start reuses the previous end point in the same way as for
                            // lines. The centre and end are new points, scaled like the line
                            // coordinates.
                            var v = arcs.AddByCenterStartEndPoint(
                                tg.CreatePoint2d(c2d.X * scale, c2d.Y * scale),
                                (object)from ?? tg.CreatePoint2d(arc.StartPoint.X * scale, arc.StartPoint.Y * scale),
                                tg.CreatePoint2d(arc.EndPoint.X * scale, arc.EndPoint.Y * scale),
                                bulge > 0);

                            // For a clockwise arc (bulge ≤ 0) the code takes the sketch arc's
                            // EndSketchPoint as the point where the path arrives first and
                            // StartSketchPoint as where it leaves. This keeps the chain running in
                            // the region's direction.
                            lastPointFrom = bulge > 0 ? v.StartSketchPoint : v.EndSketchPoint;
                            lastPointTo = bulge > 0 ? v.EndSketchPoint : v.StartSketchPoint;

                            if (c != null)
                            {
                                v.OverrideColor = c;
                            }
                        }
                    }
                }

                // origin is taken from the first segment that produced a point. If the leading
                // segments were degenerate, lastPointFrom is still null and origin is filled in
                // later.
                if (origin == null)
                {
                    //Wenn origin null, dann sind wir am Anfang
                    origin = lastPointFrom;
                }

                // Updated after every segment, including skipped ones, and then equal to the last
                // real end point.
                from = lastPointTo;
            }
            
            if (origin != null && lastPointTo != null)
            {
                origin.Merge(lastPointTo);
            }
        }

        /// <summary>
        /// Builds the same connected chain as ReadRegionIntern and also adds every created entity
        /// to path, in creation order. It does not merge the last end point back into the first
        /// point, so the chain is left open.
        /// </summary>
        public static void ReadPath(ObjectCollection path, SketchLines lines, SketchArcs arcs, in MaterialRegion region, System.Drawing.Color col, double scale)
        {
            if (lines == null || arcs == null || path == null)
            {
                return;
            }

            global::Inventor.Application app = lines.Application as global::Inventor.Application;
            global::Inventor.Color c = Convert(col, app);

            SketchPoint origin = null;
            SketchPoint from = null;
            //Keine Einzelgeometrien auslesen, wo der letzten Endpunkt bereits auf einem anderen Punkt liegt
            //Z.B. Unirechteckpaket mit Übergangs-Einsetzasquisse aus SPA
            SketchPoint lastPointFrom = null;
            SketchPoint lastPointTo = null;
            // Unlike ReadRegionIntern, one threshold of 0.00003 serves both the line length and
            // the absolute arc bulge.
            Double materialMinThreshold = 0.00003;

            TransientGeometry tg = app.TransientGeometry;

            foreach (var s in region)
            {
                LineSegment2D line = s as LineSegment2D;
                if (line != null)
                {
                    if (line.StartPoint.DistanceTo(line.EndPoint) < materialMinThreshold)
                    {
                        if (lastPointTo != null)
                        {
                            lastPointFrom = lastPointTo;
                        }
                        //Direkt auf den Kantenpunkt gehen (kein Vertex verwenden), ansonsten ungenaue Kanten aufgrund von
                        //falsching skalierten Punkten in der SketchBlock
                    }
                    else
                    {
                        var l = lines.AddByTwoPoints((object)from ?? tg.CreatePoint2d(line.StartPoint.X * scale, line.StartPoint.Y * scale), tg.CreatePoint2d(line.EndPoint.X * scale, line.EndPoint.Y * scale));
                        if (c != null)
                        {
                            l.OverrideColor = c;
                        }
                        lastPointFrom = l.StartSketchPoint;
                        lastPointTo = l.EndSketchPoint;

                        // Only entities that were actually created go into path. Degenerate
                        // segments add nothing.
                        path.Add(l);
                    }
                }
                else
                {
                    Arc2D arc = s as Arc2D;
                    if (arc != null)
                    {
                        arc.GetData(out var c2d, out double start, out double end, out double bulge);

                        // An arc with an absolute bulge below the same 0.00003 is skipped, and the
                        // chain continues from the previous end.
                        if (Math.Abs(arc.Bulge) < materialMinThreshold)
                        {
                            if (lastPointTo != null)
                            {
                                lastPointFrom = lastPointTo;
                            }
                            //Direkt auf den Kantenpunkt gehen (kein Vertex verwenden), ansonsten ungenaue Kanten aufgrund von
                            //falsching skalierten Punkten in der SketchBlock
                        }
                        else
                        {
                            var v = arcs.AddByCenterStartEndPoint(
                                tg.CreatePoint2d(c2d.X * scale, c2d.Y * scale),
                                (object)from ?? tg.CreatePoint2d(arc.StartPoint.X * scale, arc.StartPoint.Y * scale),
                                tg.CreatePoint2d(arc.EndPoint.X * scale, arc.EndPoint.Y * scale),
                                bulge > 0);

                            lastPointFrom = bulge > 0 ? v.StartSketchPoint : v.EndSketchPoint;
                            lastPointTo = bulge > 0 ? v.EndSketchPoint : v.StartSketchPoint;

                            if (c != null)
                            {
                                v.OverrideColor = c;
                            }

                            path.Add(v);
                        }
                    }
                }

                if (origin == null)
                {
                    //Wenn origin null, dann sind wir am Anfang
                    origin = lastPointFrom;
                }

                // With no closing merge, the last end point stays separate from the first start
                // point even when their coordinates coincide.
                from = lastPointTo;
            }
        }

        /// <summary>
        /// Groups the non-construction entities by resolved colour into one profile per colour. It
        /// fills profileColors in parallel, so profiles[k] was read from profileColors[k].
        /// profileColors must not be null, and entities is enumerated once for the colours and
        /// again for each colour.
        /// </summary>
        public static MaterialProfiles ReadMaterialProfiles(SketchEntitiesEnumerator entities, List<System.Drawing.Color> profileColors, bool withInvalid = false)
        {
            ColorValue defaultColor = ColorValue.None;

            // _ActiveApp must already be set by Init, otherwise this dereference fails. A platform
            // application that is not an Inventor application leaves the default at None.
            global::Inventor.Application app = _ActiveApp.PlatformApplication as global::Inventor.Application;

            if (app != null)
            {
                // The default entity colour depends on the active colour-scheme name and must
                // match a table key exactly. For an unknown name, TryGetValue leaves
                // default(ColorValue), whose fields equal None's.
                _DefaultSketchColors.TryGetValue(app.ActiveColorScheme.Name, out defaultColor);
            }
            HashSet<ColorValue> profileColorValues = new HashSet<ColorValue>();
            if (entities != null)
            {
                foreach (SketchEntity entity in entities)
                {
                    // Construction entities and sketch points never define a profile colour.
                    if (!entity.Construction && !(entity is SketchPoint))
                    {
                        // The HashSet keeps each distinct colour once, so all entities sharing a
                        // colour end up in a single profile.
                        profileColorValues.Add(GetColor(entity, defaultColor));
                    }
                }
            }

            // The colour list is cleared first, so it lists exactly the colours of the returned
            // profiles.
            profileColors.Clear();
            MaterialProfiles profiles = new MaterialProfiles();
            foreach (ColorValue colorValue in profileColorValues)
            {
                // The three reserved colours belong to the cut contour, the notch contours and the
                // help geometry, and are read by their own methods.
                if (colorValue == _CutContourColor || colorValue == _NotchContourColor || colorValue == _HelpContourColor)
                {
                    continue;
                }

                // ReadProfile walks all the entities again and keeps only those whose resolved
                // colour equals colorValue.
                MaterialProfile profile = ReadProfile(entities, colorValue, null);

                // With withInvalid false, a profile whose IsValid is false is dropped together
                // with its colour.
                if (withInvalid || profile.IsValid)
                {
                    profiles.Add(profile);
                    profileColors.Add(colorValue.ToColor());
                }
            }

            return profiles;
        }

        /// <summary>
        /// Read geometries with the cut contour color.
        /// </summary>
        public static MaterialRegion ReadCutContour(SketchEntitiesEnumerator entities)
        {
            // Uses the same selection as profile reading, but for the reserved cut colour. Only
            // the first region is returned, and null comes back when the profile has no regions.
            MaterialProfile profile = ReadProfile(entities, _CutContourColor, null);

            // Any further regions in the cut colour are not returned.
            return profile?.Regions?.FirstOrDefault();
        }

        /// <summary>
        /// Read geometries with the notch contour color.
        /// </summary>
        public static MaterialRegions ReadNotchContours(SketchEntitiesEnumerator entities)
        {
            // All regions in the reserved notch colour are returned, each as a separate notch
            // contour.
            MaterialProfile profile = ReadProfile(entities, _NotchContourColor, null);

            return profile?.Regions;
        }

        /// <summary>
        /// Read construction geometries and geometries with the help geometries color.
        /// </summary>
        public static List<ISegment2D> ReadHelpGeometry(SketchEntitiesEnumerator entities)
        {
            // Collects every construction entity, whatever its colour, together with any
            // non-construction entity in the help colour. A null enumerator returns null instead
            // of an empty list.
            if (entities == null)
            {
                return null;
            }

            ColorValue defaultColor = ColorValue.None;
            global::Inventor.Application app = _ActiveApp.PlatformApplication as global::Inventor.Application;

            if (app != null)
            {
                _DefaultSketchColors.TryGetValue(app.ActiveColorScheme.Name, out defaultColor);
            }

            List<ISegment2D> helpGeometry = new List<ISegment2D>();
            foreach (SketchEntity sketchEntity in entities)
            {
                // An entity is skipped only when it is neither construction geometry nor in the
                // help colour.
                if (!sketchEntity.Construction && GetColor(sketchEntity, defaultColor) != _HelpContourColor)
                {
                    continue;
                }

                if (sketchEntity is SketchCircle circle)
                {
                    // Each circle contributes two segments, built by GeometryFactory.Create with
                    // true and then false.
                    helpGeometry.Add(GeometryFactory.Create(circle, true));
                    helpGeometry.Add(GeometryFactory.Create(circle, false));
                    continue;
                }

                // Entities that GeometryFactory.Create turns into null, such as kinds it does not
                // convert, are left out.
                ISegment2D segment = GeometryFactory.Create(sketchEntity);
                if (segment != null)
                {
                    helpGeometry.Add(segment);
                }
            }

            return helpGeometry;
        }

        /// <summary>
        /// Turns the non-construction entities whose resolved colour exactly equals colorValue into
        /// one MaterialProfile. Entities without their own colour resolve to the colour-scheme
        /// default, so they group under that colour.
        /// </summary>
        private static MaterialProfile ReadProfile(SketchEntitiesEnumerator entities, ColorValue colorValue, PRIBEREN.Model.Definitions.Properties.Material material)
        {
            ColorValue defaultColor = ColorValue.None;

            global::Inventor.Application app = _ActiveApp.PlatformApplication as global::Inventor.Application;

            if (app != null)
            {
                _DefaultSketchColors.TryGetValue(app.ActiveColorScheme.Name, out defaultColor);
            }

            List<ISegment2D> geometries = new List<ISegment2D>();
            foreach (SketchEntity sketchEntity in entities)
            {
                // Construction geometry is excluded here, which is the reverse of
                // ReadHelpGeometry.
                if (sketchEntity.Construction || GetColor(sketchEntity, defaultColor) != colorValue)
                {
                    continue;
                }

                if (sketchEntity is SketchCircle circle)
                {
                    geometries.Add(GeometryFactory.Create(circle, true));
                    geometries.Add(GeometryFactory.Create(circle, false));
                    continue;
                }

                ISegment2D segment = GeometryFactory.Create(sketchEntity);
                if (segment != null)
                {
                    // Segments whose start equals their end are dropped, so a zero-length segment
                    // does not enter the profile.
                    if (!segment.StartPoint.Equals(segment.EndPoint))
                    {
                        geometries.Add(segment);
                    }
                }
            }

            // Every caller here passes null for material, and the MaterialProfile constructor
            // receives the segments in enumeration order.
            return new MaterialProfile(geometries, material);
        }

        /// <summary>
        /// Reshapes the existing lines and arcs of a sketch to match the profile, without
        /// recreating them. The profile's k-th line maps to the sketch's k-th line and the k-th arc
        /// to the k-th arc, in collection order. It returns false when the counts differ or when
        /// the final check finds a mismatch.
        /// </summary>
        public static bool TryUpdateProfile(PlanarSketch sketch, MaterialProfile profile)
        {
            List<SketchLine> allLines = sketch.SketchLines.Cast<SketchLine>().ToList();
            List<SketchArc> allArcs = sketch.SketchArcs.Cast<SketchArc>().ToList();

            // A count mismatch returns before anything is touched, so the sketch is left
            // unchanged.
            if (profile.Segments.OfType<LineSegment2D>().Count() != allLines.Count ||
                profile.Segments.OfType<Arc2D>().Count() != allArcs.Count)
            {
                return false;
            }

            bool defer = sketch.DeferUpdates;
            sketch.DeferUpdates = true;

            GeometricConstraints constraints = sketch.GeometricConstraints;

            List<SketchArc> newArcs = new List<SketchArc>();
            int lineIndex = 0;
            int arcIndex = 0;
            try
            {
                // Within each region all arcs are handled before the lines. lineIndex and arcIndex
                // carry on across regions, so the sketch order must follow the profile's region
                // order.
                foreach (var profileRegion in profile.Regions)
                {
                    IEnumerable<Arc2D> arcs = profileRegion.OfType<Arc2D>();
                    IEnumerable<LineSegment2D> lines = profileRegion.OfType<LineSegment2D>();

                    foreach (var newArc in arcs)
                    {
                        var oldArc = allArcs[arcIndex];
                        // A clockwise profile arc is stored in the sketch as counter-clockwise
                        // with its ends swapped, so the target start is the profile's end point.
                        // AreEqual applies the same swap.
                        var oldArcStart = newArc.IsClockwise ? newArc.EndPoint : newArc.StartPoint;
                        var oldArcEnd = newArc.IsClockwise ? newArc.StartPoint : newArc.EndPoint;
                        var oldArcCenter = newArc.Center;
                        var oldArcStartPoint = oldArc.StartSketchPoint;
                        var oldArcEndPoint = oldArc.EndSketchPoint;
                        SketchArc dummyArc = null;
                        try
                        {
                            // First create a dummy arc to delete the old SketchArc. If the old has trims
                            // or extends, there will be a sketch edit error.
                            dummyArc = sketch.SketchArcs.AddByCenterStartEndPoint(
                                GeometryFactory.Create(oldArcCenter),
                                GeometryFactory.Create(newArc.StartPoint),
                                GeometryFactory.Create(newArc.EndPoint),
                                !newArc.IsClockwise);

                            // The dummy arc is fixed in place, and the old arc is tied to it by
                            // concentric and equal-radius constraints. Solve therefore pulls the
                            // old arc onto the new centre and radius.
                            constraints.AddGround(dummyArc);
                            constraints.AddConcentric(dummyArc, oldArc);
                            constraints.AddEqualRadius(dummyArc, oldArc);

                            // Update geometries...
                            sketch.Solve();
                            // The dummy arc is kept until the finally block, so its constraints
                            // still hold while later arcs are solved.
                            newArcs.Add(dummyArc);//cache it, will be deleted later

                            // With the centre and radius already set by the solve, the old arc's
                            // end points are moved onto the new start and end.
                            oldArcStartPoint.MoveTo(GeometryFactory.Create(oldArcStart));
                            oldArcEndPoint.MoveTo(GeometryFactory.Create(oldArcEnd));
                        }
                        catch (Exception ex)
                        {
                            // When the constrained approach fails, the dummy arc is deleted at
                            // once and the old arc is edited point by point instead.
                            ExceptionLogger.logException(ex);
                            if (dummyArc != null)
                            {
                                newArcs.Remove(dummyArc);
                                dummyArc.Delete();
                            }

                            Point2d newArcCenter = GeometryFactory.Create(oldArcCenter);
                            // Whichever end point is currently closer to the new centre is moved
                            // first, and the centre is moved last.
                            if (newArcCenter.DistanceTo(oldArcEndPoint.Geometry) < newArcCenter.DistanceTo(oldArcStartPoint.Geometry))
                            {
                                oldArcEndPoint.MoveTo(GeometryFactory.Create(oldArcEnd));
                                oldArcStartPoint.MoveTo(GeometryFactory.Create(oldArcStart));
                            }
                            else
                            {
                                oldArcStartPoint.MoveTo(GeometryFactory.Create(oldArcStart));
                                oldArcEndPoint.MoveTo(GeometryFactory.Create(oldArcEnd));
                            }
                            // To check geometry equal (with precision == 9)
                            oldArc.CenterSketchPoint.MoveTo(GeometryFactory.Create(oldArcCenter));
                        }
                        finally
                        {
                            // The index advances even on failure, so later arcs still pair with
                            // the correct sketch arcs.
                            arcIndex++;
                        }
                    }
                    // Lines are moved directly by their two end points, with no dummy geometry.
                    foreach (var newLine in lines)
                    {
                        var oldLine = allLines[lineIndex];
                        oldLine.StartSketchPoint.MoveTo(GeometryFactory.Create(newLine.StartPoint));
                        oldLine.EndSketchPoint.MoveTo(GeometryFactory.Create(newLine.EndPoint));
                        lineIndex++;
                    }
                }
            }
            finally
            {
                // Deleted the dummy new arcs and Update...
                foreach (var item in newArcs)
                {
                    // Deleting the dummy arcs also removes the constraints that tied the old arcs
                    // to them.
                    item.Delete();
                }
                // This final Solve and the restoring of DeferUpdates run even when an exception
                // escapes the loop.
                sketch.Solve();
                sketch.DeferUpdates = defer;
            }

            // The result is confirmed against the profile, because the solver may have shifted
            // geometry that was moved earlier.
            if (!IsGeometryEqual(sketch, profile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if the new geometry is the same as the profile
        /// </summary>
        /// <returns>True if all geometry is changed, False if some are not changed</returns>
        private static bool IsGeometryEqual(PlanarSketch sketch, MaterialProfile profile)
        {
            // Walks the profile's segments in order alongside the sketch's lines and arcs, pairing
            // them by position as TryUpdateProfile does. It returns false at the first mismatch.
            List<SketchLine> allLines = sketch.SketchLines.Cast<SketchLine>().ToList();
            List<SketchArc> allArcs = sketch.SketchArcs.Cast<SketchArc>().ToList();

            int lineIndex = 0;
            int arcIndex = 0;

            foreach (var region in profile.Regions)
            {
                foreach (var profileSegment in region)
                {
                    if (profileSegment is LineSegment2D line)
                    {
                        var checkLine = allLines[lineIndex];

                        if (!AreEqual(checkLine, line))
                        {
                            return false;
                        }

                        lineIndex++;
                    }
                    else if (profileSegment is Arc2D arc)
                    {
                        var checkArc = allArcs[arcIndex];
                        if (!AreEqual(checkArc, arc))
                        {
                            return false;
                        }

                        arcIndex++;
                    }
                    else
                    {
                        // A segment type other than a line or an arc cannot be paired and raises
                        // an exception instead of returning false.
                        throw new System.NotImplementedException("unknown segment type");
                    }
                }
            }            

            return true;
        }

        private static bool AreEqual(SketchLine sketchLine, LineSegment2D line)
        {
            // A line matches when both end points agree within the point tolerance used below.
            if (!AreEqual(sketchLine.StartSketchPoint, line.StartPoint))
            {
                return false;
            }

            if (!AreEqual(sketchLine.EndSketchPoint, line.EndPoint))
            {
                return false;
            }

            return true;
        }

        private static bool AreEqual(SketchArc sketchArc, Arc2D arc)
        {
            // The same clockwise end swap as in TryUpdateProfile, so a reversed arc is compared
            // against its counter-clockwise sketch form.
            Point2D oldArcStart = arc.IsClockwise ? arc.EndPoint : arc.StartPoint;

            if (!AreEqual(sketchArc.StartSketchPoint, oldArcStart))
            {
                return false;
            }

            Point2D oldArcEnd = arc.IsClockwise ? arc.StartPoint : arc.EndPoint;

            if (!AreEqual(sketchArc.EndSketchPoint, oldArcEnd))
            {
                return false;
            }

            if (!AreEqual(sketchArc.CenterSketchPoint, arc.Center))
            {
                return false;
            }

            return true;
        }

        private static bool AreEqual(SketchPoint sketchPoint, Point2D point)
        {
            // Points match within 1e-6 per the Point2D.Equals tolerance overload. Example: a
            // coordinate of 10.0000004 still matches 10.0.
            return point.Equals(GeometryFactory.Create(sketchPoint.Geometry), 1e-6);
        }

        #region [Check elements]
        /// <summary>
        /// Check entities of Inventor Sketch block for whether each PART has profiles,
        /// Cut Contour and Notch Contours (if there are any) and whether they are VALID.
        /// </summary>
        /// <param name="entities"> Entities (lines, circles and arcs) from sketch block</param>      
        /// <returns></returns>
        public static ContoursCheckData CheckBlockEntities(SketchEntitiesEnumerator entities)
        {
            // Reads the block with no colour list, so invalid profiles are included and counted.
            // Help geometry is not read.
            BarPartDefinitionGeometry geometry = ReadBarPartDefinitionGeometry(entities);

            // Counting the valid profiles;
            int countProfilesValid = 0;

            if (geometry.MaterialProfiles != null)
            {
                foreach (MaterialProfile item in geometry.MaterialProfiles)
                {
                    if (item.IsValid)
                    {
                        countProfilesValid++;
                    }
                }
            }

            // Count is every profile found and Valid is the number passing IsValid. The two are
            // equal only when no profile is invalid.
            ContourCheckData profile = new ContourCheckData
            {
                Count = (geometry.MaterialProfiles == null) ? 0 : geometry.MaterialProfiles.Count,
                Valid = countProfilesValid
            };

            // Counting the valid cut countour.
            ContourCheckData cut = new ContourCheckData()
            {
                Count = (geometry.CutContour == null) ? 0 : 1,
                Valid = (geometry.CutContour != null && geometry.CutContour.Valid) ? 1 : 0
            };

            // Counting the valid notches countours;
            int countNotchesValid = 0;
            if (geometry.NotchContours != null)
            {
                foreach (MaterialRegion item in geometry.NotchContours)
                {
                    if (item.Valid)
                    {
                        countNotchesValid++;
                    }
                }

            }

            // A block without notch colours gives Count 0 and Valid 0, which IsError accepts.
            ContourCheckData notches = new ContourCheckData
            {
                Count = (geometry.NotchContours == null) ? 0 : geometry.NotchContours.Count,
                Valid = countNotchesValid
            };

            // The three summaries are combined. IsError then judges them together.
            ContoursCheckData result = new ContoursCheckData 
            {
                Profiles = profile,
                Cut = cut,
                Notches = notches
            };

            return result;
        }

        /// <summary>
        /// Read part data from the passed entities.
        /// </summary>
        /// <param name="entities">Entities (lines, circles and arcs) from sketch block</param>
        /// <param name="colors">The color values ​​passed will show all found profile </param>
        /// <returns></returns>
        public static BarPartDefinitionGeometry ReadBarPartDefinitionGeometry(SketchEntitiesEnumerator entities, List<System.Drawing.Color> colors = null)
        {
            // Returns null for a null enumerator, and the result is then unusable by
            // CheckBlockEntities.
            if (entities == null)
            {
                return null;
            }

            // A null colour list switches on withInvalid, for checking. A list given by the caller
            // gets only valid profiles and is filled with their colours.
            MaterialProfiles profiles = ReadMaterialProfiles(entities, colors ?? new List<System.Drawing.Color>(), colors == null ? true : false);
            MaterialRegion cutContour = ReadCutContour(entities);
            MaterialRegions notchContours = ReadNotchContours(entities);
            // Help geometry is read only when the caller passed a colour list.
            List<ISegment2D> helpGeometry = colors != null ? ReadHelpGeometry(entities) : null;

            return new BarPartDefinitionGeometry(profiles, cutContour, notchContours, helpGeometry);
        }

        /// <summary>
        /// Returns a fixed palette for profile colours, minus any entry equal to the current cut,
        /// notch or help colour. With the initial reserved colours, red, green and magenta are
        /// removed and 11 of the 14 entries remain.
        /// </summary>
        public static List<System.Drawing.Color> GetBlockExportColorList()
        {
            System.Drawing.Color[] allColors = new System.Drawing.Color[]
            {
                System.Drawing.Color.FromArgb(0, 0, 0),         System.Drawing.Color.FromArgb(255, 0, 0),
                System.Drawing.Color.FromArgb(0, 255, 0),       System.Drawing.Color.FromArgb(0, 0, 255),
                System.Drawing.Color.FromArgb(255, 0, 255),     System.Drawing.Color.FromArgb(0, 255, 255),
                System.Drawing.Color.FromArgb(128, 255, 0),     System.Drawing.Color.FromArgb(0, 255, 128),
                System.Drawing.Color.FromArgb(0, 128, 255),     System.Drawing.Color.FromArgb(128, 0, 255),
                System.Drawing.Color.FromArgb(255, 0, 128),     System.Drawing.Color.FromArgb(255, 128, 0),
                System.Drawing.Color.FromArgb(255, 255, 0),     System.Drawing.Color.FromArgb(128, 128, 128)
            };
            List<System.Drawing.Color> ProfileColors = new List<System.Drawing.Color>();
            foreach (System.Drawing.Color color in allColors)
            {
                // Color.Equals matches both the ARGB value and how the colour was created. The
                // palette entries and the reserved colours are both built with FromArgb, so equal
                // RGB values match.
                if (color.Equals(CutContourColor) || color.Equals(NotchContourColor) || color.Equals(HelpContourColor))
                {
                    continue;
                }
                ProfileColors.Add(color);
            }
            return ProfileColors;
        }

        /// <summary>
        /// Return the entities that have the same argb as color,
        /// entities can be selected by color filter in inventor.
        /// </summary>
        /// <param name="entities">all entities in current sketch block</param>
        /// <param name="color">selected color</param>
        /// <returns></returns>
        public static List<SketchEntity> GetColorEntities(SketchEntitiesEnumerator entities, System.Drawing.Color color)
        {
            List<SketchEntity> currentEntities = new List<SketchEntity>();
            foreach (SketchEntity sketchEntity in entities)
            {
                // GetColor gives Empty, whose ARGB is 0, for entities without a colour, and opaque
                // colours otherwise. An opaque colour argument therefore matches only entities of
                // that exact RGB.
                if (GetColor(sketchEntity).ToArgb() == color.ToArgb())
                {
                    currentEntities.Add(sketchEntity);
                }
            }
            return currentEntities;
        }

        /// <summary>
        /// Delete the entities that have the same argb as color and are not part of a sketch block,
        /// and return their segments.
        /// </summary>
        /// <param name="allEntities">all entities in current sketch</param>
        /// <param name="color">selected color</param>
        /// <returns></returns>
        public static List<ISegment2D> DeleteEntities(SketchEntitiesEnumerator allEntities, System.Drawing.Color color)
        {
            // Removes loose entities of one colour from the sketch and returns their geometry, in
            // enumeration order.
            List<ISegment2D> entitiesDeleted = new List<ISegment2D>();
            List<SketchEntity> entities = GetColorEntities(allEntities, color);
            foreach (SketchEntity sketchEntity in entities)
            {
                ISegment2D segment = GeometryFactory.Create(sketchEntity);
                // Entities that lie inside a sketch block instance, or that GeometryFactory.Create
                // cannot convert, are left in place and not returned.
                if (segment == null || sketchEntity.ContainingSketchBlock != null)
                {
                    continue;
                }

                sketchEntity.Delete();
                entitiesDeleted.Add(segment);

            }

            return entitiesDeleted;
        }
        #endregion [Check elements]
        #endregion

        #region [Properties]

        #endregion

        #region [Fields]

        /// <summary>
        /// Provided by Inventor.
        /// </summary>
        private static Dictionary<string, ColorValue> _DefaultSketchColors = new Dictionary<string, ColorValue>()
        {
            { "Dark", new ColorValue() { R = 166, G = 102, B = 255, Opacity = 1 } },
            { "Deep Blue", new ColorValue() { R = 0, G = 204, B = 102, Opacity = 1} },
            { "Forest", new ColorValue() { R = 49, G = 154, B = 255, Opacity = 1} },
            { "High Contrast", new ColorValue() { R = 65, G = 128, B = 243, Opacity = 1} },
            { "Light", new ColorValue() { R = 128, G = 24, B = 255, Opacity = 1} },
            { "Millennium", new ColorValue() { R = 128, G = 255, B = 128, Opacity = 1} },
            { "Presentation", new ColorValue() { R = 0, G = 0, B = 0, Opacity = 1} },
            { "Sky", new ColorValue() { R = 128, G = 0, B = 128, Opacity = 1} },
            { "Wnter Day", new ColorValue() { R = 0, G = 128, B = 255, Opacity = 1} },
            { "Wnter Night", new ColorValue() { R = 0, G = 0, B = 0, Opacity = 1} },
            { "Wonderland", new ColorValue() { R = 0, G = 204, B = 255, Opacity = 1} },
            { "Dunkel", new ColorValue() { R = 166, G = 102, B = 255, Opacity = 1} },
            { "Dunkelblau", new ColorValue() { R = 0, G = 204, B = 102, Opacity = 1} },
            { "Grün", new ColorValue() { R = 49, G = 154, B = 255, Opacity = 1} },
            { "Kontrastreich", new ColorValue() { R = 65, G = 128, B = 243, Opacity = 1} },
            { "Hell", new ColorValue() { R = 128, G = 24, B = 255, Opacity = 1} },
            { "Präsentation", new ColorValue() { R = 0, G = 0, B = 0, Opacity = 1} },
            { "Himmelblau", new ColorValue() { R = 128, G = 0, B = 128, Opacity = 1} },
            { "Hellgrau", new ColorValue() { R = 0, G = 128, B = 255, Opacity = 1} },
            { "Dunkelgrau", new ColorValue() { R = 0, G = 0, B = 0, Opacity = 1} },
            { "Taubengrau", new ColorValue() { R = 0, G = 204, B = 255, Opacity = 1} }
        };

        /// <summary>
        /// Set by Init and read by the read methods to reach the Inventor application and its
        /// active colour scheme.
        /// </summary>
        private static PRIBEREN.Model.IApplication _ActiveApp = null;
        /// <summary>
        /// The initial reserved colours are opaque red, green and magenta. The Set…Color methods
        /// replace them, and profile reading skips them.
        /// </summary>
        private static ColorValue _CutContourColor = new ColorValue() { R = 255, G = 0, B = 0, Opacity = 1 };
        private static ColorValue _NotchContourColor = new ColorValue() { R = 0, G = 255, B = 0, Opacity = 1 };
        private static ColorValue _HelpContourColor = new ColorValue() { R = 255, G = 0, B = 255, Opacity = 1 };

        /// <summary>
        /// Count is how many contours of one kind were found and Valid how many of them passed
        /// validation. Only this class's assembly can set them.
        /// </summary>
        public class ContourCheckData
        {
            public int Count { get; internal set; }
            public int Valid { get; internal set; }
        }

        /// <summary>
        /// Bundles the check results for profiles, the cut contour and the notch contours, as
        /// filled by CheckBlockEntities.
        /// </summary>
        public class ContoursCheckData
        {
            public ContourCheckData Profiles { get; internal set; }
            public ContourCheckData Cut { get; internal set; }
            public ContourCheckData Notches { get; internal set; }


            // Gibt zurück, ob ein Fehler angezeigt werden soll
            public bool IsError
            {
                get
                {
                    // An error is raised when there is no profile, when the cut contour is missing
                    // or invalid, or when any profile or notch is invalid. Having no notches at
                    // all is not an error.
                    if (this.Profiles.Count == 0 ||
                        this.Cut.Count == 0 ||
                        this.Cut.Valid == 0 ||
                        this.Profiles.Valid != this.Profiles.Count ||
                        this.Notches.Valid != this.Notches.Count)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }

        #endregion

        #region [Event Handlers]
        #endregion
    }
}
