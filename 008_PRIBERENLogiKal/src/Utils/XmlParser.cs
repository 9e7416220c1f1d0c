/*
 * Reading turns one XML file into model objects, and writing builds an XML tree from model objects
 * and saves it. All three imports load the root element and then go through CreateBarDefinition,
 * which calls CreatePartDefinition for each PART and reuses a matching definition from the
 * caller's list when one is found. The elevation import also wraps every part in a LogiBarPart
 * with its cuts, machinings and hash, and reads panels and axes. The export goes down from
 * LogiExportXml through WritePart, WriteCut and WriteMachining. The only shared state is the
 * invariant culture that every number is read and written with.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// Reads and writes the exchange files of the window program. Lengths in the files are in
    /// millimetres; the model works in centimetres, so points, axes and contours are divided by
    /// 10 on reading and multiplied by 10 on writing. The insertion point stays in millimetres.
    /// <code>
    /// ELEVATION guid                       3D data of an elevation (Get3D), and what LogiExportXml writes
    ///   INSERTIONPOINT x y z               optional, millimetres
    ///   BOUNDSVECOUT x y z                 optional, the outside direction
    ///   AXIS                               system axes: START x y z, END x y z, NORMAL x y z
    ///   BAR guid                           AXIS, then one PART per profile
    ///     PART guid name supplier customname item main side x y angle inverted
    ///       CONTOUR material               LINE x1 y1 x2 y2 | ARC x1 y1 x2 y2 bulge (the section)
    ///       AXIS                           optional, the bar's axis when missing
    ///       STARTCUT angle1 angle2         LINE3D x1 y1 z1 x2 y2 z2 (at least three)
    ///       ENDCUT angle1 angle2           LINE3D ...
    ///       MACHINING id type diameter width height cornerradius thread   POINT x y z (P0..P3)
    ///       BBOX minx miny minz maxx maxy maxz, MATRIX (ORIGIN, XAXIS, YAXIS, ZAXIS)   written only
    ///   PANEL guid name customname thickness side material item   NORMAL x y z, LINE3D ...
    /// PROFILE name supplier                profile import: one or more PART
    /// BOUNDS                               outline of a new elevation: LINE3D ...
    /// </code>
    /// </summary>
    public static class XmlParser
    {
        /// <summary>
        /// Every number is parsed and written with this culture, so "12.5" reads as 12.5 whatever
        /// the machine's locale is; a culture with a comma as its decimal separator would not read
        /// it that way.
        /// </summary>
        private static readonly CultureInfo _Culture = CultureInfo.InvariantCulture;

        #region Import

        /// <summary>
        /// Reads the first main part of the file (or its first part) as a one-part bar.
        /// </summary>
        public static IBarDefinition LogiImportSingleProfileXml(IEnumerable<BarPartDefinition> existingParts, string path)
        {
            // Descendants searches at any depth, so PART elements under BAR or PROFILE are all
            // found, in document order.
            var root = Load(path);
            var parts = root.Descendants("PART").ToList();
            // Takes the first part whose main attribute is "true" in any case. When there is none,
            // it takes the first part of the file.
            var part = parts.FirstOrDefault(p => ReadBool(p, "main")) ?? parts.FirstOrDefault();
            if (part == null)
            {
                // A file without any PART gives null, and the caller has to check for it.
                return null;
            }

            // The root is passed as the owner, so its name and supplier win over the part's. The
            // list of part definitions is not needed here and is discarded.
            return CreateBarDefinition(root, new List<XElement> { part }, existingParts, out _);
        }

        /// <summary>
        /// Reads every part of the file into one bar; window and facade groups share this format.
        /// </summary>
        public static IBarDefinition LogiImportGroupProfileXml(IEnumerable<BarPartDefinition> existingParts, string path)
        {
            var root = Load(path);
            var parts = root.Descendants("PART").ToList();
            if (parts.Count == 0)
            {
                return null;
            }

            // All parts become occurrences of a single bar, in file order, and the main part only
            // decides the fallback name and supplier.
            return CreateBarDefinition(root, parts, existingParts, out _);
        }

        /// <summary>
        /// Reads the 3D data of an elevation. mtx places every point, axis and outline; the
        /// insertion point is taken as written.
        /// </summary>
        public static ILogiElevation LogiImportElevationXml(Guid projGuid, IEnumerable<BarPartDefinition> existingParts, string path, Matrix3D mtx)
        {
            var root = Load(path);
            // a profile that stands twice in the elevation is one part, as it is one article
            var parts = existingParts?.ToList() ?? new List<BarPartDefinition>();

            var bars = new List<ILogiBar>();
            // Only direct BAR children of the root are read here, unlike the profile imports,
            // which search at any depth.
            foreach (var barElement in root.Elements("BAR"))
            {
                // A missing guid gives Guid.Empty, while text that is not a guid makes Guid.Parse
                // throw.
                var barGuid = ReadGuid(barElement, "guid");
                // Each part without its own AXIS falls back to this bar axis, placed by mtx in the
                // same way.
                var barAxis = ReadAxis(barElement.Element("AXIS"), mtx);
                var partElements = barElement.Elements("PART").ToList();
                // The growing parts list is passed on, so a profile defined in an earlier bar is
                // matched by name, item number and main flag in a later bar and is not created
                // again.
                var barDefinition = CreateBarDefinition(barElement, partElements, parts, out var partDefinitions);
                // Except drops the definitions that were reused from the list, so none is added
                // twice. ToList runs the lazy Except to the end before the list it reads from is
                // changed.
                parts.AddRange(partDefinitions.Except(parts).ToList());

                var barParts = new List<ILogiBarPart>();
                // The index i is used for partElements and partDefinitions alike, because
                // CreateBarDefinition adds exactly one definition per element and keeps the
                // element order.
                for (int i = 0; i < partElements.Count; i++)
                {
                    var partElement = partElements[i];
                    var side = ReadSide(partElement);
                    var partAxis = partElement.Element("AXIS") != null ? ReadAxis(partElement.Element("AXIS"), mtx) : barAxis;
                    var startCut = partElement.Element("STARTCUT");
                    var endCut = partElement.Element("ENDCUT");
                    // A missing STARTCUT or ENDCUT element gives an empty segment list and angles
                    // of 90, since ReadDouble returns its fallback for a null element. A missing
                    // cut is therefore read as a square cut.
                    var cutData = new LogiCutData(ReadSegments3D(startCut, mtx), ReadSegments3D(endCut, mtx),
                                                  ReadDouble(startCut, "angle1", 90), ReadDouble(startCut, "angle2", 90),
                                                  ReadDouble(endCut, "angle1", 90), ReadDouble(endCut, "angle2", 90));
                    // Every machining gets the owning bar's guid as text, not the part's guid.
                    var machinings = partElement.Elements("MACHINING")
                                                .Select(m => ReadMachining(m, mtx, barGuid.ToString()))
                                                .ToList();

                    // The supplier falls back to the bar's supplier. The hash is taken from the
                    // PART element's text, so a PART that is imported again unchanged gets the
                    // same hash.
                    var barPart = new LogiBarPart(ReadGuid(partElement, "guid"), partAxis, ReadMatrix2D(partElement),
                                                  partDefinitions[i], cutData, machinings,
                                                  ReadString(partElement, "supplier", ReadString(barElement, "supplier")),
                                                  new CutClassData(side, partDefinitions[i].CutClass),
                                                  ReadString(partElement, "customname"), ReadBool(partElement, "main"),
                                                  Hash(partElement));
                    // The inverted flag is set after construction and is false unless the
                    // attribute reads "true".
                    barPart.IsProfileAxisInverted = ReadBool(partElement, "inverted");
                    barParts.Add(barPart);
                }

                bars.Add(new LogiBar(barGuid, barAxis, barDefinition, barParts));
            }

            var panels = new List<ILogiPanel>();
            foreach (var panelElement in root.Elements("PANEL"))
            {
                panels.Add(ReadPanel(panelElement, mtx));
            }

            // Axis elements directly under the root are the system axes. Axes inside BAR and PART
            // were read above.
            var axisList = root.Elements("AXIS").Select(a => ReadAxis(a, mtx)).ToList();
            var insertion = root.Element("INSERTIONPOINT");
            // Unlike the other points, this one is neither divided by 10 nor transformed by mtx,
            // and it is the origin when the element is missing.
            var insertionPoint = insertion == null ? Point3D.Origin : ReadPoint(insertion);
            var vecOut = root.Element("BOUNDSVECOUT");
            // A missing BOUNDSVECOUT gives the zero vector, not a unit vector, so users of
            // ObjectBoundsVecOut may get no direction at all.
            var objectBoundsVecOut = vecOut == null ? new Vector3D(0, 0, 0) : ReadPoint(vecOut).AsVector();

            // The project guid comes from the caller, and the elevation guid comes from the root's
            // guid attribute.
            return new LogiElevation(projGuid, ReadGuid(root, "guid"), bars, panels, axisList, insertionPoint, objectBoundsVecOut);
        }

        /// <summary>
        /// One bar definition from the given parts; a part found in existingParts by name and item
        /// number is used instead of a new one.
        /// </summary>
        private static BarDefinition CreateBarDefinition(XElement owner, List<XElement> parts, IEnumerable<BarPartDefinition> existingParts, out List<BarPartDefinition> partDefinitions)
        {
            // parts must hold at least one element, because parts[0] is the fallback when no part
            // is marked main.
            var mainPart = parts.FirstOrDefault(p => ReadBool(p, "main")) ?? parts[0];
            // Name and supplier are taken from the owner element first. Only when the owner lacks
            // them are they taken from the main part.
            var barDefinition = new BarDefinition(BarDefinitionType.Standard, true, null)
            {
                Name = ReadString(owner, "name", ReadString(mainPart, "name")),
                Supplier = ReadString(owner, "supplier", ReadString(mainPart, "supplier")),
                DataSource = "LogiKal",
            };

            partDefinitions = new List<BarPartDefinition>();
            foreach (var part in parts)
            {
                var side = ReadSide(part);
                var definition = CreatePartDefinition(part, side, existingParts);
                // The part's placement in the bar section comes from its x, y and angle
                // attributes. See ReadMatrix2D.
                var mtx = ReadMatrix2D(part);

                IBarPartDefinitionVariableReference occurence;
                // Main parts and extenders use different constructor overloads. Any definition
                // that is not a main part is cast to IExtenderPartDefinition.
                if (definition is IMainPartDefinition main)
                {
                    occurence = new BarPartDefinitionVariantOccurence(main, side, null, mtx);
                }
                else
                {
                    occurence = new BarPartDefinitionVariantOccurence((IExtenderPartDefinition)definition, side, null, mtx);
                }
                barDefinition.Add(occurence);
                // Definitions are added in the same order as parts, which the caller relies on
                // when it indexes them.
                partDefinitions.Add(definition);
            }

            return barDefinition;
        }

        private static BarPartDefinition CreatePartDefinition(XElement part, PanelSide side, IEnumerable<BarPartDefinition> existingParts)
        {
            string name = ReadString(part, "name");
            string item = ReadString(part, "item", string.Empty);
            bool isMain = ReadBool(part, "main");

            // A missing item number on either side counts as empty, and a main part only matches a
            // main definition. For example, a main PART named "A" with no item attribute matches
            // an existing main definition named "A" whose ProfileItemNumber is null. A reused
            // definition keeps its own geometry and side, and the CONTOUR elements of the file are
            // then ignored.
            var existing = existingParts?.FirstOrDefault(p => p.Name == name && (p.ProfileItemNumber?.Value ?? string.Empty) == item
                                                              && (isMain ? p is IMainPartDefinition : p is IExtenderPartDefinition));
            if (existing != null)
            {
                return existing;
            }

            // This part material applies to every CONTOUR that has no material attribute of its
            // own.
            var partMaterial = ReadString(part, "material", "UNDEFINED");
            var profiles = new MaterialProfiles();
            var contours = new List<List<ISegment2D>>();
            // Each CONTOUR becomes one material profile and one contour for the cut outline below.
            // Contours are read in millimetres and divided by 10.
            foreach (var contour in part.Elements("CONTOUR"))
            {
                var segments = ReadSegments2D(contour);
                contours.Add(segments);
                profiles.Add(new MaterialProfile(segments, LogiMaterial.LogiMaterialMapper(ReadString(contour, "material", partMaterial))));
            }

            // The cut contour is the outline of all contours together.
            var cutContour = contours.Count == 1 ? contours[0] : Geometry.CheckAndMergeContour(contours) ?? contours.FirstOrDefault() ?? new List<ISegment2D>();

            // The factory result is cast to BarPartDefinition so that Name and the sides can be
            // set.
            var definition = (BarPartDefinition)PartDefinitionFactory.CreatePart(isMain ? BarPartType.Main : BarPartType.Additional,
                                                                                  new ProfileItemNumber(item),
                                                                                  new BarPartDefinitionGeometry(profiles, cutContour));
            definition.Name = name;
            definition.PanelSide = side;
            // The read side is set both as the current side and as the default side.
            definition.DefaultPanelSide = side;
            return definition;
        }

        private static ILogiMachining ReadMachining(XElement machining, Matrix3D mtx, string barGuid)
        {
            // The id is read as a double and truncated, so "3.7" gives 3, and a missing id gives
            // 0.
            int id = (int)ReadDouble(machining, "id", 0);
            string type = ReadString(machining, "type", string.Empty);
            // Every POINT is divided by 10 and placed by mtx. Diameter, width, height and corner
            // radius below are taken as written, without that factor.
            var p = machining.Elements("POINT").Select(e => ToModel(ReadPoint(e), mtx)).ToList();
            // Fewer than four points are padded with the last point read, or with the origin when
            // there is none. For example, two points P0 and P1 give P2 = P3 = P1.
            while (p.Count < 4)
            {
                p.Add(p.Count > 0 ? p[p.Count - 1] : Point3D.Origin);
            }

            // Type "S" uses all four points. "L" and "R" use three points with width, height and
            // corner radius. Every other type, including the "C" that WriteMachining writes, uses
            // two points, a diameter and a thread, which defaults to "M6".
            switch (type)
            {
                case "S":
                    return new LogiMachining(id, p[0], p[1], p[2], p[3], barGuid);
                case "L":
                case "R":
                    return new LogiMachining(id, type, p[0], p[1], p[2], new Millimeter(ReadDouble(machining, "width", 0)),
                                             new Millimeter(ReadDouble(machining, "height", 0)), new Millimeter(ReadDouble(machining, "cornerradius", 0)), barGuid);
                default:
                    return new LogiMachining(id, type, p[0], p[1], new Millimeter(ReadDouble(machining, "diameter", 0)),
                                             ReadString(machining, "thread", "M6"), barGuid);
            }
        }

        private static ILogiPanel ReadPanel(XElement panel, Matrix3D mtx)
        {
            // A panel without a material attribute is mapped as "GLASS".
            var material = LogiMaterial.LogiMaterialMapper(ReadString(panel, "material", "GLASS"));
            var thickness = ReadDouble(panel, "thickness", 0);
            // The panel is glass only when the mapped material is Material.Float, and this choice
            // decides both the layer type and the infill type.
            bool isGlass = material == Material.Float;
            // The panel gets a single layer whose thickness is the file value as it stands.
            var layers = new List<PanelLayer>
            {
                new PanelLayer(isGlass ? PanelLayerType.Glazing : PanelLayerType.Plate, material, new Millimeter(thickness))
            };
            var definition = PanelDefinition.Create(ReadString(panel, "name", string.Empty), isGlass ? InfillType.Glass : InfillType.Sheet, layers,
                                                    new PlanarItemNumber(ReadString(panel, "item", string.Empty)));

            var normalElement = panel.Element("NORMAL");
            // The normal is turned by mtx but not scaled. A missing NORMAL gives +Z without
            // applying mtx.
            var normal = normalElement == null ? new UnitVector3D(0, 0, 1) : ReadPoint(normalElement).AsVector().Transformed(mtx).AsUnitVector();

            // The outline is made of the LINE3D elements directly under PANEL. The cast holds
            // because ReadSegments3D only creates LineSegment3D objects.
            return new LogiPanel(ReadGuid(panel, "guid"), ReadString(panel, "customname"), thickness,
                                 ReadSegments3D(panel, mtx).Cast<LineSegment3D>().ToList(), normal, ReadSide(panel), definition, Hash(panel));
        }

        #endregion

        #region Export

        /// <summary>
        /// Writes the outline of a new elevation, starting with the segment that begins at the origin
        /// when there is one.
        /// </summary>
        public static void CreateLogiBarBoundsXml(List<LineSegment3D> bounds, string path)
        {
            // Each result of ListOriginPointFirst carries its segment in lineSeg. When that list
            // comes back empty, the bounds are written in their given order.
            var ordered = Geometry.ListOriginPointFirst(bounds).Select(s => s.lineSeg).ToList();
            if (ordered.Count == 0)
            {
                ordered = bounds;
            }

            Save(new XElement("BOUNDS", ordered.Select(WriteSegment3D)), path);
        }

        /// <summary>
        /// Writes bars and panels as an elevation in the format LogiImportElevationXml reads. Each
        /// bar part segment is written as one PART with its section, cuts, machinings and its
        /// bounding box and placement from the model requester. Returns false when writing fails.
        /// </summary>
        public static bool LogiExportXml(string path, IEnumerable<IBar> bars, IEnumerable<IPanel> panels, ModelRequester modelRequester)
        {
            // Building the tree and saving are both inside the try block, so any exception is
            // logged and turned into false.
            try
            {
                // Each export gets a new elevation guid, and so does every BAR, PART and PANEL
                // below. Guids from an earlier import are therefore not written back.
                var root = new XElement("ELEVATION", new XAttribute("guid", Guid.NewGuid()));
                var barElements = new List<XElement>();
                foreach (var bar in bars ?? Enumerable.Empty<IBar>())
                {
                    // Each bar's route is written twice: once as a system axis under the root,
                    // which the import reads into AxisList, and once inside its BAR.
                    root.Add(WriteAxis(bar.Route));

                    var barElement = new XElement("BAR", new XAttribute("guid", Guid.NewGuid()), WriteAxis(bar.Route));
                    foreach (var segment in bar.Segments())
                    {
                        // A segment whose definition is not a BarPartDefinition gives null here.
                        // WritePart then writes no CONTOUR and an empty item.
                        var definition = segment.Definition as BarPartDefinition;
                        var route = segment.Route;
                        // The lateral axis is the normal crossed with the direction. For example,
                        // a direction of (0,0,1) and a normal of (0,1,0) give (1,0,0). The
                        // placement matrix then has the route start as its origin, this axis as X,
                        // the normal as Y and the direction as Z.
                        var xAxis = route.Normal.VectorProduct(route.Direction.AsVector());
                        // The segment id is written as the PART id, and the supplier always comes
                        // from the bar's definition.
                        var profile = new LogiProfile(segment.Id.ToString(), definition?.Name, bar.Definition.Supplier, segment.DisplayName,
                                                      new Matrix3D(route.Start, xAxis.AsVector(), route.Normal.AsVector(), route.Direction.AsVector()),
                                                      segment.CutLength.Value, route, modelRequester.GetBBox3D(segment),
                                                      segment.Alignment == GlassAlignment.RIGHT, modelRequester.GetMachinings(segment));
                        barElement.Add(WritePart(profile, definition, segment.Sector, modelRequester.GetCuts(segment)));
                    }
                    barElements.Add(barElement);
                }
                root.Add(barElements);

                foreach (var panel in panels ?? Enumerable.Empty<IPanel>())
                {
                    var definition = panel.Definition;
                    // Thickness is written as its value with no factor 10, as ReadPanel reads it.
                    // Only glass infill is written as "GLASS", and every other infill as
                    // "UNDEFINED".
                    root.Add(new XElement("PANEL",
                                          new XAttribute("guid", Guid.NewGuid()),
                                          new XAttribute("name", (definition as PanelDefinition)?.Name ?? string.Empty),
                                          new XAttribute("customname", panel.DisplayName ?? string.Empty),
                                          new XAttribute("thickness", ToText(definition.Thickness.Value)),
                                          new XAttribute("side", panel.SurfaceSide),
                                          new XAttribute("material", definition.InfillType == InfillType.Glass ? "GLASS" : "UNDEFINED"),
                                          new XAttribute("item", definition.PlanarItemNumber?.Value ?? string.Empty),
                                          WriteVector("NORMAL", panel.Surface.Normal.AsVector()),
                                          panel.Surface.Geometry.GetSegments().Select(WriteSegment3D)));
                }

                Save(root, path);
                return true;
            }
            catch (Exception exc)
            {
                DalreLor.ExceptionLogger.logException(exc);
                return false;
            }
        }

        private static XElement WritePart(LogiProfile profile, BarPartDefinition definition, PanelSide side, BarSegmentCutAngle cuts)
        {
            // Attributes x, y and angle are not written, so ReadMatrix2D reads this part back with
            // zero translation and zero rotation. An XAttribute made from a bool writes "true" or
            // "false", which ReadBool accepts.
            var part = new XElement("PART",
                                    new XAttribute("guid", Guid.NewGuid()),
                                    new XAttribute("id", profile.Id),
                                    new XAttribute("name", profile.ProfileName ?? string.Empty),
                                    new XAttribute("supplier", profile.Supplier ?? string.Empty),
                                    new XAttribute("customname", profile.CustomName ?? string.Empty),
                                    new XAttribute("item", definition?.ProfileItemNumber?.Value ?? string.Empty),
                                    new XAttribute("main", definition is IMainPartDefinition),
                                    new XAttribute("side", side == PanelSide.Outside ? PanelSide.Outside : PanelSide.Inside),
                                    new XAttribute("length", ToText(profile.Length)),
                                    new XAttribute("right", profile.IsRightAlignment));

            if (definition != null)
            {
                // Each material profile becomes one CONTOUR, with its material written by
                // ToLogiMaterial.
                foreach (var materialProfile in definition.Profiles)
                {
                    part.Add(new XElement("CONTOUR", new XAttribute("material", ToLogiMaterial(materialProfile.Material)),
                                          materialProfile.Segments.Select(WriteSegment2D)));
                }
            }

            // The cut planes are written as squares around the route's ends, their size the length
            // of the section's bounding box diagonal.
            var route = profile.Route;
            var (bBox, transformation) = profile.BoundingBox;
            // The square's side is the box diagonal, but never less than 1. For example, a box
            // from (0,0,0) to (3,4,0) gives 5, so each corner lies 2.5 from the route end along u
            // and along v.
            double size = Math.Max(bBox.Min.DistanceTo(bBox.Max), 1);
            part.Add(WriteCut("STARTCUT", route, route.Start, cuts.StartCutAngle, cuts.StartTiltAngle, size));
            part.Add(WriteCut("ENDCUT", route, route.End, cuts.EndCutAngle, cuts.EndTiltAngle, size));

            // The id is counted up before the null check, so skipped machinings leave gaps. For
            // example, if the second machining gives null, the written ids are 1 and 3.
            int id = 0;
            foreach (var machining in profile.LogiMachinings ?? new List<MachiningExportData>())
            {
                var element = WriteMachining(machining, ++id);
                if (element != null)
                {
                    part.Add(element);
                }
            }

            // The box corners and the origin are multiplied by 10, while the three axis directions
            // are written unscaled.
            part.Add(new XElement("BBOX", WritePoint("MIN", bBox.Min), WritePoint("MAX", bBox.Max)));
            part.Add(new XElement("MATRIX",
                                  WritePoint("ORIGIN", transformation.Origin),
                                  WriteVector("XAXIS", transformation.XAxis),
                                  WriteVector("YAXIS", transformation.YAxis),
                                  WriteVector("ZAXIS", transformation.ZAxis)));
            return part;
        }

        /// <summary>
        /// A 90° cut and a 90° tilt give a plane square to the route; other angles turn it about
        /// the route's normal and about the lateral axis. The square's corners run so that its
        /// normal points along the route.
        /// </summary>
        private static XElement WriteCut(string name, Axis route, Point3D at, Degree cutAngle, Degree tiltAngle, double size)
        {
            var direction = route.Direction.AsVector();
            var normal = route.Normal.AsVector();
            var lateral = normal.VectorProduct(direction);

            // The route direction is turned about the normal by 90° minus the cut angle, then
            // about the lateral axis by 90° minus the tilt. A 45° cut therefore turns it by 45°,
            // and 90° leaves it unturned. Both angles are converted to radians first.
            var planeNormal = direction.Transformed(Matrix3D.CreateRotation(Math.PI / 2 - cutAngle.ToRadian().Value, normal))
                                       .Transformed(Matrix3D.CreateRotation(Math.PI / 2 - tiltAngle.ToRadian().Value, lateral));
            // u lies in the cut plane and at right angles to the normal. v is at right angles to
            // both the plane normal and u. Each is scaled to half the square's side, so the square
            // is centred on at.
            var u = planeNormal.VectorProduct(normal).Normalized() * (size / 2);
            var v = planeNormal.VectorProduct(u).Normalized() * (size / 2);

            // The four corners go around the square in turn from (-u,-v), and the closing segment
            // runs from d back to a.
            var a = at + (u * -1) + (v * -1);
            var b = at + u + (v * -1);
            var c = at + u + v;
            var d = at + (u * -1) + v;

            // The angles are written in degrees, as given. The import reads angle1 and angle2 back
            // with a default of 90.
            return new XElement(name,
                                new XAttribute("angle1", ToText(cutAngle.Value)),
                                new XAttribute("angle2", ToText(tiltAngle.Value)),
                                WriteSegment3D(new LineSegment3D(a, b)),
                                WriteSegment3D(new LineSegment3D(b, c)),
                                WriteSegment3D(new LineSegment3D(c, d)),
                                WriteSegment3D(new LineSegment3D(d, a)));
        }

        /// <summary>
        /// Holes become type C, slotted holes L and pockets R; cut planes are written as STARTCUT
        /// and ENDCUT instead, so they give null here.
        /// </summary>
        private static XElement WriteMachining(MachiningExportData machining, int id)
        {
            switch (machining)
            {
                case HoleMachiningExportData hole:
                    // A hole's start and end points are written as the first two POINT elements,
                    // which ReadMachining reads as P0 and P1 with the diameter.
                    return new XElement("MACHINING", new XAttribute("id", id), new XAttribute("type", "C"),
                                        new XAttribute("diameter", ToText(hole.Diameter.Value)),
                                        WritePoint("POINT", hole.StartPoint), WritePoint("POINT", hole.EndPoint));
                case SlottedHoleExportData slot:
                    // For slots and pockets, the centre of the top, the centre of the bottom and
                    // the start of the top become the POINT elements P0, P1 and P2 on reading.
                    return new XElement("MACHINING", new XAttribute("id", id), new XAttribute("type", "L"),
                                        new XAttribute("width", ToText(slot.Width.Value)), new XAttribute("height", ToText(slot.Height.Value)),
                                        WritePoint("POINT", slot.CenterPointTop), WritePoint("POINT", slot.CenterPointBottom), WritePoint("POINT", slot.StartPointTop));
                case RectangularPocketExportData pocket:
                    return new XElement("MACHINING", new XAttribute("id", id), new XAttribute("type", "R"),
                                        new XAttribute("width", ToText(pocket.Width.Value)), new XAttribute("height", ToText(pocket.Height.Value)),
                                        new XAttribute("cornerradius", ToText(pocket.CornerRadius.Value)),
                                        WritePoint("POINT", pocket.CenterPointTop), WritePoint("POINT", pocket.CenterPointBottom), WritePoint("POINT", pocket.StartPointTop));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Materials not listed here are written as "UNDEFINED". On import,
        /// LogiMaterial.LogiMaterialMapper maps the names back.
        /// </summary>
        private static string ToLogiMaterial(Material material)
        {
            if (material == Material.Alu) return "ALUMINUM";
            if (material == Material.PlasticBlack) return "PVC";
            if (material == Material.Rubber) return "GASKET";
            if (material == Material.Steel) return "STEEL";
            if (material == Material.Float) return "GLASS";
            return "UNDEFINED";
        }

        #endregion

        #region Values

        /// <summary>
        /// Through a file stream, so that the path is taken as a file name and not as a URI.
        /// </summary>
        private static XElement Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // The whole document is parsed before the stream is closed, so the returned
                // element does not depend on the file staying open.
                return XDocument.Load(stream).Root;
            }
        }

        private static void Save(XElement root, string path)
        {
            // File.Create replaces an existing file at path.
            using (var stream = File.Create(path))
            {
                new XDocument(root).Save(stream);
            }
        }

        private static string ReadString(XElement element, string name, string fallback = null)
        {
            // A null element or a missing attribute gives the fallback, which is null unless one
            // is given.
            return (string)element?.Attribute(name) ?? fallback;
        }

        private static double ReadDouble(XElement element, string name, double fallback)
        {
            var text = (string)element?.Attribute(name);
            // Only a missing attribute or element uses the fallback. Text that is not a number
            // makes double.Parse throw a FormatException.
            return text == null ? fallback : double.Parse(text, _Culture);
        }

        private static bool ReadBool(XElement element, string name)
        {
            // Only the text "true" counts, in any letter case. "1", "yes" or a missing attribute
            // read as false.
            return string.Equals((string)element?.Attribute(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static Guid ReadGuid(XElement element, string name)
        {
            var text = (string)element?.Attribute(name);
            return text == null ? Guid.Empty : Guid.Parse(text);
        }

        private static PanelSide ReadSide(XElement element)
        {
            // The comparison is exact and case-sensitive, so "outside" or a missing side reads as
            // Inside.
            return ReadString(element, "side") == "Outside" ? PanelSide.Outside : PanelSide.Inside;
        }

        private static string ToText(double value)
        {
            // The "R" format writes enough digits for the same double to be parsed back.
            return value.ToString("R", _Culture);
        }

        private static Point3D ReadPoint(XElement element)
        {
            // Missing coordinates read as 0, and a null element gives the origin.
            return new Point3D(ReadDouble(element, "x", 0), ReadDouble(element, "y", 0), ReadDouble(element, "z", 0));
        }

        /// <summary>
        /// Millimetres of the file to placed model centimetres.
        /// </summary>
        private static Point3D ToModel(Point3D point, Matrix3D mtx)
        {
            // Scaling comes before mtx, so the matrix works in model centimetres. For example,
            // (1000, 0, 0) becomes (100, 0, 0) and is then placed.
            return new Point3D(point.X / 10, point.Y / 10, point.Z / 10).Transformed(mtx);
        }

        private static XElement WritePoint(string name, Point3D point)
        {
            // Points are written as they are in the model, times 10. No inverse of an import
            // matrix is applied.
            return new XElement(name, new XAttribute("x", ToText(point.X * 10)), new XAttribute("y", ToText(point.Y * 10)), new XAttribute("z", ToText(point.Z * 10)));
        }

        private static Axis ReadAxis(XElement axis, Matrix3D mtx)
        {
            // A missing START or END element reads as the origin before placement, because
            // ReadPoint falls back to 0.
            var start = ToModel(ReadPoint(axis.Element("START")), mtx);
            var end = ToModel(ReadPoint(axis.Element("END")), mtx);
            // The normal is only turned by mtx, not divided by 10, and is then made a unit vector.
            var normal = ReadPoint(axis.Element("NORMAL")).AsVector().Transformed(mtx).AsUnitVector();
            return new Axis(start, end, normal);
        }

        /// <summary>
        /// Directions are written without the factor 10 that lengths get.
        /// </summary>
        private static XElement WriteVector(string name, Vector3D vector)
        {
            return new XElement(name, new XAttribute("x", ToText(vector.X)), new XAttribute("y", ToText(vector.Y)), new XAttribute("z", ToText(vector.Z)));
        }

        private static XElement WriteAxis(Axis axis)
        {
            return new XElement("AXIS", WritePoint("START", axis.Start), WritePoint("END", axis.End), WriteVector("NORMAL", axis.Normal.AsVector()));
        }

        private static Matrix2D ReadMatrix2D(XElement part)
        {
            // x and y are divided by 10, and the angle goes from degrees to radians. For example,
            // x = 250 gives 25 and an angle of 90 gives π/2.
            var translation = Matrix2D.CreateTranslation(new Vector2D(ReadDouble(part, "x", 0) / 10, ReadDouble(part, "y", 0) / 10));
            return translation * Matrix2D.CreateRotation(ReadDouble(part, "angle", 0) * Math.PI / 180);
        }

        private static List<ISegment2D> ReadSegments2D(XElement contour)
        {
            var segments = new List<ISegment2D>();
            // Child elements other than ARC and LINE are skipped without error.
            foreach (var element in contour.Elements())
            {
                var start = new Point2D(ReadDouble(element, "x1", 0) / 10, ReadDouble(element, "y1", 0) / 10);
                var end = new Point2D(ReadDouble(element, "x2", 0) / 10, ReadDouble(element, "y2", 0) / 10);
                if (element.Name == "ARC")
                {
                    // The bulge is a ratio and is taken without the factor 10.
                    segments.Add(new Arc2D(start, end, ReadDouble(element, "bulge", 0)));
                }
                else if (element.Name == "LINE")
                {
                    segments.Add(new LineSegment2D(start, end));
                }
            }
            return segments;
        }

        private static XElement WriteSegment2D(ISegment2D segment)
        {
            var element = new XElement(segment is Arc2D ? "ARC" : "LINE",
                                       new XAttribute("x1", ToText(segment.StartPoint.X * 10)), new XAttribute("y1", ToText(segment.StartPoint.Y * 10)),
                                       new XAttribute("x2", ToText(segment.EndPoint.X * 10)), new XAttribute("y2", ToText(segment.EndPoint.Y * 10)));
            // Only arcs carry a bulge, and it is written unscaled as ReadSegments2D expects.
            if (segment is Arc2D arc)
            {
                element.Add(new XAttribute("bulge", ToText(arc.Bulge)));
            }
            return element;
        }

        private static List<ISegment3D> ReadSegments3D(XElement owner, Matrix3D mtx)
        {
            var segments = new List<ISegment3D>();
            // A missing cut or outline element gives an empty list instead of failing.
            if (owner == null)
            {
                return segments;
            }

            foreach (var element in owner.Elements("LINE3D"))
            {
                // Raw coordinates are read here, and ToModel scales and places them.
                var start = new Point3D(ReadDouble(element, "x1", 0), ReadDouble(element, "y1", 0), ReadDouble(element, "z1", 0));
                var end = new Point3D(ReadDouble(element, "x2", 0), ReadDouble(element, "y2", 0), ReadDouble(element, "z2", 0));
                segments.Add(new LineSegment3D(ToModel(start, mtx), ToModel(end, mtx)));
            }
            return segments;
        }

        private static XElement WriteSegment3D(LineSegment3D segment)
        {
            return new XElement("LINE3D",
                                new XAttribute("x1", ToText(segment.StartPoint.X * 10)), new XAttribute("y1", ToText(segment.StartPoint.Y * 10)), new XAttribute("z1", ToText(segment.StartPoint.Z * 10)),
                                new XAttribute("x2", ToText(segment.EndPoint.X * 10)), new XAttribute("y2", ToText(segment.EndPoint.Y * 10)), new XAttribute("z2", ToText(segment.EndPoint.Z * 10)));
        }

        /// <summary>
        /// The hash of an element's text: an element written again unchanged keeps its hash.
        /// </summary>
        private static string Hash(XElement element)
        {
            using (var md5 = MD5.Create())
            {
                // The element is serialised without indentation before hashing. The 16 MD5 bytes
                // become 32 lowercase hex characters.
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(element.ToString(SaveOptions.DisableFormatting)));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        #endregion
    }
}
