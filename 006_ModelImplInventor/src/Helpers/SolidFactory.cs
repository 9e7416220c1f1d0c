/*
 * Builds fastener solids in an Inventor part from lists of SolidOperation records and turns the
 * bodies into WPF meshes. GetMeshes runs the operation list of each part through CreateBody inside
 * a transaction that it aborts afterwards. CreateMeshes then offsets and unions the bodies of
 * multi-part fasteners and facets each one. CreateBody clears the part and runs the operations in
 * list order: builders add a new body by extruding, revolving or sweeping a sketch, while boolean,
 * move and slice steps act on the newest one or two bodies. Lengths arrive in millimetres, are
 * divided by 10 and are scaled by CurrentUnitFactor. A static work-document name and a static norm
 * type are shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BRAVATEC.Wrappers;
using Inventor;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using Point = Inventor.Point;
using Matrix3D = PRIBEREN.NetMath.Matrix3D;
using Material = PRIBEREN.Model.Definitions.Properties.Material;
using Color = System.Drawing.Color;
using System.Runtime.InteropServices;
using PRIBEREN.Model.Libraries;
using Model.Impl.Inventor.PlatformObjects;

namespace Model.Impl.Inventor.Helpers
{
    /// <summary>
    /// Each instance writes into one PartComponentDefinition for its whole life, and builders
    /// append sketches, work planes and features to it. The combine and move steps address bodies
    /// by their position in SurfaceBodies, so the operations must run in the order CreateBody
    /// receives them.
    /// </summary>
    public class SolidFactory
    {
        /// <summary>
        /// Set only by the constructor that takes the application, to the reused or newly created
        /// part document. The constructor that takes a platform object leaves it null.
        /// </summary>
        private PartDocument _WorkPart = null;
        /// <summary>
        /// Target of every sketch, work plane and feature this class adds. It comes either from
        /// _WorkPart or from the native definition of the platform object.
        /// </summary>
        private readonly PartComponentDefinition _ComponentDefinition;
        /// <summary>
        /// Factory for the transient points, vectors and planes passed to Inventor. It is null when
        /// no application could be reached from the definition.
        /// </summary>
        private readonly TransientGeometry _Geometry = null;
        private readonly global::Inventor.Application _Application = null;

        /// <summary>
        /// Classifies the numeric extend codes found in polygon and box data into ExtendType and
        /// Extend_Position values.
        /// </summary>
        private readonly CExtendOption _CExtendOption = new CExtendOption();

        /// <summary>
        /// Passed as the visibility argument when the work part document is created, so with false
        /// the document is added without being shown.
        /// </summary>
        private readonly bool test = false;

        /// <summary>
        /// InternalName of the part document created by the application constructor. Because it is
        /// static, every later instance can find and reuse that same document through
        /// FindWorkDocument, and CloseWorkDocument locates it by the same name. Closing the
        /// document does not clear it.
        /// </summary>
        static private string _PreviousFileName = null;

        private Transaction geometry_transaction;

        /// <summary>
        /// Norm type code that CreateBody stores from its parttype argument and transformHelp reads
        /// to choose how rotations and shifts are applied. It is static, so the most recent
        /// CreateBody call on any instance decides it.
        /// </summary>
        private static int part_is_normal;

        // Workplane Zugriffsname
        private int initplane = 1;
        /// <summary>
        /// 1-based indices into WorkPlanes for the three origin planes. Inventor lists them as YZ,
        /// XZ, XY, and these values follow that order.
        /// </summary>
        private int planexy = 3;
        private int planexz = 2;
        private int planeyz = 1;

        // Axenzugriffsname
        private int xaxis = 1;
        /// <summary>
        /// 1-based indices into WorkAxes for the origin X, Y and Z axes used by the makeRotation
        /// helpers.
        /// </summary>
        private int yaxis = 2;
        private int zaxis = 3;

        //Ansichtsmodus Inventor 2008 umschaltbar auf 2009
        //iold=1  -> 2008
        //iold=0  -> 2009
        private int iold = 1;

        /// <summary>
        /// Multiplier applied after the millimetre-to-centimetre division: 1 for metric families,
        /// 25.4 for inch families. For example, a raw 2 in an inch family becomes 2 / 10 * 25.4 =
        /// 5.08 cm, which equals 2 inches.
        /// </summary>
        public double CurrentUnitFactor = 1;

        #region Konstruktoren
        /// <summary>
        /// Reuses the part document remembered in _PreviousFileName if it is still open. Otherwise
        /// it creates a hidden part document from the English-system ANSI template and remembers
        /// its internal name, so repeated construction does not open a new document each time.
        /// </summary>
        public SolidFactory(global::Inventor.Application app)
        {
            _Application = app;
            _WorkPart = FindWorkDocument(app);
            if (_WorkPart == null)
            {
                // The document creation gets its own transaction, which is ended right after the
                // name is stored.
                Transaction transaction = _Application.TransactionManager._StartUnidentifiedTransaction();
                var type = DocumentTypeEnum.kPartDocumentObject;
                _WorkPart = _Application.Documents.Add(
                    type,
                    _Application.GetTemplateFile(type, SystemOfMeasureEnum.kEnglishSystemOfMeasure, DraftingStandardEnum.kANSI_DraftingStandard),
                    test) as PartDocument;
                // Remembered statically so that the FindWorkDocument call of the next instance
                // returns this document.
                _PreviousFileName = _WorkPart.InternalName;
                transaction.End();
            }
            _ComponentDefinition = _WorkPart.ComponentDefinition;
            _Geometry = _Application?.TransientGeometry;
        }

        /// <summary>
        /// Works directly on the definition of an existing platform part; no document is looked up
        /// or created, and _WorkPart stays null. If NativeDefinition returns null, the application
        /// and the geometry factory are null too, and methods that reach them throw.
        /// </summary>
        public SolidFactory(IPlatformPartObject platformObject)
        {
            _ComponentDefinition = platformObject.NativeDefinition();
            _Application = _ComponentDefinition?.Application as global::Inventor.Application;
            _Geometry = _Application?.TransientGeometry;
        }

        public PartComponentDefinition ComponentDefinition => _ComponentDefinition;

        #endregion Konstruktoren

        /// <summary>
        /// Must be called before building, because every length conversion reads CurrentUnitFactor.
        /// GetMeshes calls it once for each part.
        /// </summary>
        public void SetUnitFactor(bool is_unit_inch)
        {
            CurrentUnitFactor = is_unit_inch ? 25.4 : 1;
        }

        /// <summary>
        /// Callers divide raw millimetre values by 10 either before or after this call. The product
        /// is the same either way, so both orders appear in this class.
        /// </summary>
        public double GetUnitValue(double d1)
        {
            return d1 * CurrentUnitFactor;
        }

        #region Statische Methoden

        /// <summary>
        /// Berechnet die benötigte Genauigkeit zur Erzeugung des Meshes aus dem gegebenen Datensatz
        /// </summary>
        public static double CalculatePrecision(double d1)
        {
            //Maximalwert 0.08 -- darüber treten Fehlkonstruktionen auf
            var precision = 0.08;
            // Values above 7.2, and NaN, keep the maximum 0.08, and each lower band halves it
            // again, down to 0.08 / 128 = 0.000625 for 0.1 and below. A value exactly on a
            // boundary falls into the lower band: 3.6 gives 0.08 / 4 = 0.02, while 3.7 gives 0.04.
            // Negative input lands in the last band.
            if (d1 <= 7.2)
            {
                if (d1 > 3.6)
                {
                    precision = precision / 2.0;
                }
                else if (d1 > 1.8)
                {
                    precision = precision / 4.0;
                }
                else if (d1 > 0.8)
                {
                    precision = precision / 8.0;
                }
                else if (d1 > 0.4)
                {
                    precision = precision / 16.0;
                }
                else if (d1 > 0.2)
                {
                    precision = precision / 32.0;
                }
                else if (d1 > 0.1)
                {
                    precision = precision / 64.0;
                }
                else
                {
                    precision = precision / 128.0;
                }
            }
            return precision;
        }

        /// <summary>
        /// Asks Inventor to facet the body with the given tolerance. The call returns flat
        /// coordinate arrays, with three values per vertex and per normal, plus 1-based triangle
        /// indices, and all of these go to createMesh3d. partOffset is added to the Y coordinate of
        /// every vertex; CreateMeshes passes none, so its meshes keep the body's own coordinates.
        /// </summary>
        public static System.Windows.Media.Media3D.MeshGeometry3D CreateMesh(SurfaceBody solid, double precision, double partOffset = 0.0)
        {
            int triangleCount = 0;
            int vertexCount = 0;
            double[] normaList = new double[0];
            double[] vertexList = new double[0];
            int[] triangleVertexIndices = new int[0];
            //aktuelle Körperdaten auslesen.. Triangles und Normalenvektoren
            solid.CalculateFacets(
                precision,
                out triangleCount,
                out vertexCount,
                out vertexList,
                out normaList,
                out triangleVertexIndices);

            return createMesh3d(
                vertexList,
                normaList,
                triangleVertexIndices,
                partOffset);
        }

        private static System.Windows.Media.Media3D.MeshGeometry3D createMesh3d(
            double[] aplVertices,
            double[] aplNormals,
            int[] aplTriangleIndices,
            double partOffset
        )
        {
            var points = new System.Windows.Media.Media3D.Point3DCollection(aplVertices.Length / 3);
            var normalVectors = new System.Windows.Media.Media3D.Vector3DCollection(aplNormals.Length / 3);
            var triangleIndices = new System.Windows.Media.Int32Collection(aplTriangleIndices.Length);
            // Steps through the vertex array three values at a time and reads the normals at the
            // same index, so it relies on CalculateFacets returning exactly one normal per vertex.
            // A vertex array whose length is not a multiple of three would be indexed past its
            // end.
            for (int i = 0; i < aplVertices.Count(); i += 3)
            {
                // Only Y is shifted: vertex (1, 2, 3) with partOffset 0.5 becomes (1, 2.5, 3).
                points.Add(new System.Windows.Media.Media3D.Point3D(aplVertices[i], aplVertices[i + 1] + partOffset, aplVertices[i + 2]));
                normalVectors.Add(new System.Windows.Media.Media3D.Vector3D(aplNormals[i], aplNormals[i + 1], aplNormals[i + 2]));
            }

            foreach (int j in aplTriangleIndices)
            {
                //Die Indices sind 1 basierend, WPF ist 0 basierend. Deswegen muss hier
                //1 subtrahiert werden, andernfalls kommt es sporadisch zu Mesh-Fehlern.
                triangleIndices.Add(j - 1);
            }

            // Normals are supplied explicitly, so WPF uses them instead of computing its own from
            // the triangles.
            return new System.Windows.Media.Media3D.MeshGeometry3D
            {
                Positions = points,
                Normals = normalVectors,
                TriangleIndices = triangleIndices
            };
        }

        #endregion Statische Methoden

        ///<summary> Löschen des gesamten 3D-Normteilobjektes </summary>
        public void Clear()
        {
            // All deletions below share this one transaction and form a single unit of work.
            Transaction oldestTransaction = _Application.TransactionManager._StartUnidentifiedTransaction();
            // Die Arrays in der For-Schleife werden bei jedem Durchlauf neu abgefragt,
            // d.h. :wird 10 rückwärts gezählt werden immer mehr Features hinzugefügt, muss um die Bounds abzufragen - Count ist mal 0 mal 2 ...

            PartFeatures feats = _ComponentDefinition?.Features;
            if (feats != null)
            {
                // Always deletes the current last entry and re-reads Count. With both flags false,
                // the sketches a feature consumes and the items that depend on it can go with it,
                // so the count may drop by more than one per pass.
                while (feats.Count > 0)
                {
                    feats[feats.Count]?.Delete(false, false);
                }
            }

            PlanarSketches planarSketches = _ComponentDefinition?.Sketches;
            if (planarSketches != null)
            {
                while (planarSketches.Count > 0)
                {
                    // Sketches that no feature consumed are still present after the feature loop
                    // and are removed here.
                    planarSketches[planarSketches.Count]?.Delete();
                }
            }

            WorkPlanes planes = _ComponentDefinition?.WorkPlanes;
            if (planes != null)
            {
                // Stops at three so that the origin planes at indices 1 to 3, which the builders
                // address by index, are kept. Only the fixed planes added by earlier builds are
                // deleted.
                while (planes.Count > 3)
                {
                    planes[planes.Count]?.Delete(false);
                }
            }

            SurfaceBodies surfaceBodies = _ComponentDefinition?.SurfaceBodies;
            if (surfaceBodies != null)
            {
                while (surfaceBodies.Count > 0)
                {
                    // Bodies are removed last. CreateBody then starts from an empty SurfaceBodies
                    // collection, and its index-based combine and move steps see only bodies from
                    // the current run.
                    surfaceBodies[surfaceBodies.Count]?.Delete();
                }
            }

            oldestTransaction.End();
        }

        /// <summary>
        /// Maps a fastener family to the norm type code 0 to 6 that transformHelp uses to pick its
        /// rotation scheme; 0 means nothing matched. Stack paths are compared exactly, and norm
        /// texts by case-sensitive substring. The checks are independent ifs, so a later match
        /// overwrites an earlier one: a family that matches both a code-4 stack path and a code-5
        /// keyword ends up as 5.
        /// </summary>
        public int getNormtype(FastenerDefinition definition)
        {
            int normtyp = 0;

            // Three stack paths share code 1. The comparison is ordinal and must match the whole
            // path, including case and backslashes.
            if ((definition.Family.Stack == "PIECE\\DIN00439\\GRP-VAR\\DIN315") ||
                (definition.Family.Stack == "PIECE\\DIN00439\\GRP-VAR\\DIN314") ||
                (definition.Family.Stack == "PIECE\\DIN00931\\DIN-XX\\DIN316"))
            {
                normtyp = 1;
            }

            if (definition.Family.Stack == ("PIECE\\DIN00439\\GRP-VAR\\DIN582"))
            {
                normtyp = 2;
            }

            if (definition.Family.Stack == ("PIECE\\DIN00931\\DIN-XX\\DIN580"))
            {
                normtyp = 3;
            }

            if ((definition.Family.Stack == "PIECE\\NRM_WUERTH\\W-LB\\W-ZND-SK") ||
                (definition.Family.Stack == "PIECE\\NRM_WUERTH\\W-LB\\W-ZND-SK-A2"))
            {
                normtyp = 4;
            }

            if (definition.Family.Stack == "PIECE\\REISSER_095\\REI-BS\\REI-RP-3H-55")
            {
                normtyp = 5;
            }

            // NormText is read without a null check, so a family whose NormText is null throws
            // here.
            if (definition.Family.NormText.Contains("Bohrschraube") || definition.Family.NormText.Contains("Climadur Dabo"))
            {
                normtyp = 5;
            }

            // Any of these six keyword substrings also gives code 5. A text that contains one of
            // them overrides codes 1 to 4 set above.
            if (definition.Family.NormText.Contains("Halfen") || definition.Family.NormText.Contains("_HFR_") || definition.Family.NormText.Contains("Hakenkopfschraube") ||
                definition.Family.NormText.Contains("Hammerkopfschraube") || definition.Family.NormText.Contains("HBC-") || definition.Family.NormText.Contains("Kerbzahnschraube"))
            {
                normtyp = 5;
            }

            // Checked last, so this path yields 6 even if a text keyword above also matched.
            if (definition.Family.Stack == "PIECE\\WUERTH_095\\W-SPS-STEEL\\W-ASSY-SK-T10")
            {
                normtyp = 6;
            }

            return normtyp;
        }

        #region Generierung
        /// <summary>
        /// Rebuilds the part from scratch for one operation list and optionally returns the first
        /// alternate body of the single resulting body. Builders that create a body add it at the
        /// end of SurfaceBodies. Union, subtract, intersection, transform and half-space operations
        /// then work on the last one or two bodies, so the list behaves like a stack read in order.
        /// With returnCopy false, the geometry stays in the part and null is returned.
        /// </summary>
        public SurfaceBody CreateBody(List<SolidOperation> solidOperations, bool returnCopy, int parttype)
        {
            // Stored before any operation runs, because Transform steps read it while the list is
            // being processed.
            part_is_normal = parttype;

            // Clear removes everything left by the previous run; without it, the index-based
            // combine steps would mix old and new bodies.
            Clear();

            long objectCount = 0;

            // One try covers the whole loop. Most builders catch their own errors and just return
            // false, but rotate and alongPath do not. An exception in either of those stops all
            // remaining operations, and the method goes on with whatever bodies exist.
            try
            {
                foreach (SolidOperation currOperation in solidOperations)
                {
                    switch (currOperation.getType())
                    {
                        case SolidOperationType.CSO_EXTRUDED_AREA_SOLID:
                            {
                                extrude(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_REVOLVED_AREA_SOLID:
                            {
                                rotate(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_ALONG_PATH:
                            {
                                alongPath(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_SPHERE:
                            {
                                Sphere(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_CONE:
                            {
                                // A cone whose data holds any count other than three values is
                                // skipped and adds no body, so a later boolean then acts on
                                // whichever bodies were already last.
                                if (currOperation.getDoubleData().Count == 3)
                                {
                                    Cone(currOperation);
                                }

                                break;
                            }

                        case SolidOperationType.CSO_CYLINDER:
                            {
                                Cylinder(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_BOX:
                            {
                                Quader(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_POLYGON:
                            {
                                Polygon(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_UNION:
                            {
                                boolUnion();
                                break;
                            }

                        case SolidOperationType.CSO_SUBTRACT:
                            {
                                boolSubtract();
                                break;
                            }

                        case SolidOperationType.CSO_INTERSECTION:
                            {
                                boolSection();
                                break;
                            }

                        case SolidOperationType.CSO_HALF_SPACE_SOLID:
                            {
                                slice(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_TRANSFORM:
                            {
                                Transform(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_TORUS:
                            {
                                // Likewise, a torus needs exactly two values; otherwise it adds
                                // nothing.
                                if (currOperation.getDoubleData().Count == 2)
                                    Torus(currOperation);
                                break;
                            }

                        case SolidOperationType.CSO_LABEL:
                            {
                                // Labels only increment a local counter and add no geometry.
                                objectCount++;
                                break;
                            }

                        // The recognized types from here on produce no geometry and are passed
                        // over.
                        case SolidOperationType.CSO_REGION:
                            {
                                break;
                            }

                        case SolidOperationType.CSO_EXTRUDED_AREA_FEATURE:
                            {
                                break;
                            }

                        case SolidOperationType.CSO_SWEPT_AREA_FEATURE:
                            {
                                break;
                            }

                        case SolidOperationType.CSO_BOUNDING_BOX:
                            {
                                break;
                            }

                        case SolidOperationType.CSO_SKETCH_BLOCK:
                            {
                                break;
                            }

                        case SolidOperationType.CSO_POLYHEDRON_BY_BREP:
                            {
                                break;
                            }

                        case SolidOperationType.CSO_FACETED_BREP:
                            {
                                break;
                            }

                        // Unlisted types are skipped. Here continue has the same effect as break,
                        // since nothing follows the switch inside the loop.
                        default:
                            continue;
                    }
                }
            }
            catch (Exception)
            {
            }
            // The checks below read the body collection of the part after all operations have run.
            if (!returnCopy)
                return null;

            if (_ComponentDefinition.SurfaceBodies == null)
                return null;

            // Exactly one body is expected: zero gives null, one gives its first alternate body,
            // and more than one throws. That throw sits outside the try above, so the exception
            // reaches the caller.
            switch (_ComponentDefinition.SurfaceBodies.Count)
            {
                case 0:
                    return null;

                case 1:
                    return _ComponentDefinition.SurfaceBodies[1].get_AlternateBody(1);

                default:
                    throw new Exception("More than one body");
            }
        }

        /// <summary>
        /// Builds one body per part of the fastener and meshes them all. The unit factor comes from
        /// the top-level family for the first list and from Parts[i] for each later one. The norm
        /// type is computed once from the top-level definition and used for every part. Each
        /// CreateBody call runs in a transaction that is aborted afterwards, rolling back the
        /// changes to the part, and the list keeps whatever CreateBody returned, null included.
        /// </summary>
        public List<Tuple<System.Windows.Media.Media3D.MeshGeometry3D, Material>> GetMeshes(FastenerDefinition definition, out SurfaceBody mergedBody)
        {
            SetUnitFactor(definition.Family.IsInch);
            int normType = getNormtype(definition);
            var bodies = new List<SurfaceBody>();
            var solidData = NormPartsLibrary.GetSolidData(definition);
            // This is false both for a null result and for an empty list. CreateMeshes then gets
            // no bodies and returns an empty list, with mergedBody set to null.
            if (solidData?.Count > 0)
            {
                int i = 0;
                foreach (var solidOperation in solidData)
                {
                    // A second operation list is only expected for a MultipleFastenerDefinition;
                    // for any other definition this cast throws InvalidCastException.
                    if (i > 0)
                        SetUnitFactor(((MultipleFastenerDefinition)definition).Parts[i].Family.IsInch);
                    Transaction tx = _Application.TransactionManager._StartUnidentifiedTransaction();
                    // returnCopy is true so that the single body comes back. A part that produces
                    // more than one body makes CreateBody throw, which leaves GetMeshes.
                    bodies.Add(CreateBody(solidOperation, true, normType));
                    tx.Abort();
                    i++;
                }
            }
            return CreateMeshes(bodies, definition, out mergedBody);
        }

        /// <summary>
        /// Produces one mesh per non-null body, in the order of bodies, and returns the first
        /// non-null body as mergedBody. For a multi-part fastener, every later body is first moved
        /// by the offset of its part and then unioned into mergedBody. Each part still gets its own
        /// mesh and material. After meshing, bodies other than mergedBody are deleted and their COM
        /// references released, while mergedBody is left to the caller.
        /// </summary>
        public List<Tuple<System.Windows.Media.Media3D.MeshGeometry3D, Material>> CreateMeshes(List<SurfaceBody> bodies, FastenerDefinition definition, out SurfaceBody mergedBody)
        {
            var meshes = new List<Tuple<System.Windows.Media.Media3D.MeshGeometry3D, Material>>();
            var tb = _Application.TransientBRep;
            mergedBody = null;
            // Counts every entry, null ones included, so that it stays aligned with
            // multipleFastener.Parts.
            int index = -1;
            var multipleFastener = definition as MultipleFastenerDefinition;

            foreach (var body in bodies)
            {
                index++;
                if (body is null)
                    continue;
                mergedBody = mergedBody ?? body;
                if (multipleFastener != null && index > 0)
                {
                    // The offset positions this part among the parts. A null offset leaves the
                    // body where it was built.
                    var offset = MultipleFastenerDefinition.GetOffsetInMultipart(multipleFastener.Parts[index]);
                    if (offset != null)
                    {
                        tb.Transform(body, GeometryFactory.Create(offset));
                    }
                    // DoBoolean changes mergedBody in place. The part body itself remains and is
                    // meshed below at its moved position.
                    tb.DoBoolean(mergedBody, body, BooleanTypeEnum.kBooleanTypeUnion);
                }

                // Precision is chosen for each body from its X extent; see GetPrecision.
                double num1 = GetPrecision(body);
                var polyMesh = CreateMesh(body, num1);

                // With a multi-part definition each mesh takes the material of its own part;
                // otherwise every mesh takes the material of the definition.
                var material = multipleFastener != null ? multipleFastener.Parts[index].Material : definition.Material;
                meshes.Add(Tuple.Create(polyMesh, material));
                // Reference comparison: only the object chosen as mergedBody survives. All other
                // bodies are deleted and their runtime callable wrappers released at once, rather
                // than waiting for garbage collection.
                if (body != mergedBody)
                {
                    body.Delete();
                    Marshal.FinalReleaseComObject(body);
                }
            }
            return meshes;
        }
        /// <summary>
        /// Detects a 180-degree flip encoded in one row of the 4x4 matrix and applies it as a
        /// separate move feature. direction 1, 2 or 3 selects the row that starts at index 0, 4 or
        /// 8 (row-major, four values per row), and the three rotation entries below -0.9999 are
        /// counted. Exactly one such entry adds a move that rotates the newest body by pi about
        /// origin axis 1, 2 or 3, and the method returns true. Otherwise false is returned and
        /// nothing is added.
        /// </summary>
        private bool transformMirror(List<double> matrixdata, int direction)
        {

            int spiegelung = 0;
            int start = 0;

            switch (direction)
            {
                case 1:
                    start = 0;
                    break;
                case 2:
                    start = 4;
                    break;
                case 3:
                    start = 8;
                    break;
            }

            for (int k = start; k < start + 3; k++)
            {
                // Example: row (0, -1, 0) counts one entry, since -1 + 1.0 = 0 is below 0.0001,
                // while row (0, -0.5, 0) counts none.
                if ((matrixdata[k] + 1.0) < 0.0001)
                {
                    spiegelung++;
                }
            }

            if (spiegelung == 1)
            {
                switch (direction)
                {
                    case 1:
                        {
                            ObjectCollection objCol_x = _Application.TransientObjects.CreateObjectCollection();
                            objCol_x.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                            if (spiegelung == 1)
                            {
                                //Define the move. 
                                MoveDefinition oMoveDef_x = _ComponentDefinition.Features.MoveFeatures.CreateMoveDefinition(objCol_x);
                                // This move feature is added immediately, before the caller adds
                                // its own move definition, so the flip reaches the body first.
                                oMoveDef_x.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[1], true, Math.PI);

                                //Create the move. 
                                _ComponentDefinition.Features.MoveFeatures.Add(oMoveDef_x);

                                return true;
                            }

                            break;
                        }
                    case 2:
                        {
                            ObjectCollection objCol_y = _Application.TransientObjects.CreateObjectCollection();
                            objCol_y.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                            if (spiegelung == 1)
                            {
                                //Define the move. 
                                MoveDefinition oMoveDef_y = _ComponentDefinition.Features.MoveFeatures.CreateMoveDefinition(objCol_y);
                                oMoveDef_y.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[2], true, Math.PI);

                                //Create the move. 
                                _ComponentDefinition.Features.MoveFeatures.Add(oMoveDef_y);

                                return true;
                            }

                            break;
                        }
                    case 3:
                        {
                            ObjectCollection objCol_z = _Application.TransientObjects.CreateObjectCollection();
                            objCol_z.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                            if (spiegelung == 1)
                            {
                                //Define the move. 
                                MoveDefinition oMoveDef_z = _ComponentDefinition.Features.MoveFeatures.CreateMoveDefinition(objCol_z);
                                oMoveDef_z.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[3], true, Math.PI);

                                //Create the move. 
                                _ComponentDefinition.Features.MoveFeatures.Add(oMoveDef_z);

                                return true;
                            }

                            break;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Turns a 4x4 transform from the operation into a move feature on the newest body. The
        /// translation sits at indices 3, 7 and 11 in millimetres, and the rotation is reduced to
        /// three angles. part_is_normal decides which axes those angles turn about, whether
        /// transformMirror handles mirror rows instead, and which shift components are dropped or
        /// negated. Any exception yields false; with no body present the method returns true
        /// without changes.
        /// </summary>
        private bool transformHelp(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                //Jede Zeile der Rotationsmatrix ist normiert. Bei der Transformation von einem
                //Rechtssystem in ein anderes Rechtssystem ist diese Norm < 1.0.
                double nx = matrixdata[0];
                if (nx == 0)
                    nx = 1;
                double ny = matrixdata[4];
                if (ny == 0)
                    ny = 1;
                double nz = matrixdata[8];
                if (nz == 0)
                    nz = 1;

                double normx = Math.Sqrt(
                    matrixdata[0] * matrixdata[0] +
                    matrixdata[1] * matrixdata[1] +
                    matrixdata[2] * matrixdata[2]);
                double normy = Math.Sqrt(
                    matrixdata[4] * matrixdata[4] +
                    matrixdata[5] * matrixdata[5] +
                    matrixdata[6] * matrixdata[6]);
                double normz = Math.Sqrt(
                    matrixdata[8] * matrixdata[8] +
                    matrixdata[9] * matrixdata[9] +
                    matrixdata[10] * matrixdata[10]);

                double det =
                    matrixdata[0] * matrixdata[5] * matrixdata[10] * matrixdata[15] +
                    matrixdata[1] * matrixdata[6] * matrixdata[11] * matrixdata[12] +
                    matrixdata[2] * matrixdata[7] * matrixdata[8] * matrixdata[13] +
                    matrixdata[3] * matrixdata[4] * matrixdata[9] * matrixdata[14] - // Minus
                    matrixdata[12] * matrixdata[9] * matrixdata[6] * matrixdata[3] - // Minus
                    matrixdata[13] * matrixdata[10] * matrixdata[7] * matrixdata[0] - // Minus
                    matrixdata[14] * matrixdata[11] * matrixdata[4] * matrixdata[1] - // Minus
                    matrixdata[15] * matrixdata[8] * matrixdata[5] * matrixdata[2]; // Minus

                // The angles come straight from matrix entries: alpha = atan2(m[4], m[0]), beta =
                // asin(m[8]) after the double negation, and gamma = atan2(m[9], m[10]). For the
                // identity matrix all three are 0; with m[0] = 0 and m[4] = 1, alpha is pi/2.
                double alpha = (double)Math.Atan2(matrixdata[4], matrixdata[0]); //X
                double beta = (double)-(Math.Asin(-matrixdata[8])); //Y
                double gamma = (double)Math.Atan2(matrixdata[9], matrixdata[10]); //Z

                //     roll = alpha = z1
                //     pitch = beta = x2
                //     yaw = gamma = z3

                double x_shift = matrixdata[3] / 10.0;
                double y_shift = matrixdata[7] / 10.0;
                double z_shift = matrixdata[11] / 10.0;

                //#################################### Move Body HERE!!! ########################################################
                if (_ComponentDefinition.SurfaceBodies.Count > 0)
                {
                    // The collection holds only the last body, which is the one produced by the
                    // preceding operation.
                    ObjectCollection objCol = _Application.TransientObjects.CreateObjectCollection();
                    objCol.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                    //Define the move. 
                    MoveDefinition oMoveFDef = _ComponentDefinition.Features.MoveFeatures.CreateMoveDefinition(objCol);

                    // Types 0 and 4: when the second or third row is a pure flip, the flip move
                    // replaces the angle rotation; otherwise makeRotation applies all three
                    // angles. Both transformMirror calls always run, so two flips can be added.
                    // The Y shift is negated for these types.
                    if ((part_is_normal == 0) || (part_is_normal == 4))
                    {
                        bool left = transformMirror(matrixdata, 2);
                        bool right = transformMirror(matrixdata, 3);

                        if (left || right) {}
                        else
                        {
                            makeRotation(oMoveFDef, alpha, beta, gamma);
                        }

                        y_shift = -y_shift;
                    }
                    else if (part_is_normal == 1)
                    {
                        // Type 1: only the third row is checked. A flip there sets gamma to zero,
                        // and the angles still go to makeRotation_1 with the shifts unchanged.
                        bool right = transformMirror(matrixdata, 3);
                        if (right)
                            gamma = 0.0;

                        makeRotation_1(oMoveFDef, alpha, beta, gamma);
                    }
                    else if (part_is_normal == 2)
                    {
                        // Type 2: beta is negated before makeRotation_2. There is no mirror check,
                        // and the shifts are left unchanged.
                        makeRotation_2(oMoveFDef, alpha, -beta, gamma);
                    }
                    else if (part_is_normal == 3)
                    {
                        // Type 3: a nonzero beta always rotates; otherwise a flip in the second or
                        // third row replaces the rotation. The X shift is discarded and Y is
                        // negated.
                        if (Math.Abs(beta) > 0.00001)
                        {
                            makeRotation_2(oMoveFDef, alpha, beta, gamma);
                        }
                        else
                        {
                            bool left = transformMirror(matrixdata, 2);
                            bool right = transformMirror(matrixdata, 3);

                            if (left || right) {}
                            else
                            {
                                makeRotation_2(oMoveFDef, alpha, beta, gamma);
                            }
                        }

                        x_shift = 0.0;
                        y_shift = -y_shift;
                    }
                    else if ((part_is_normal == 5) || (part_is_normal == 6))
                    {
                        // Types 5 and 6 rotate with makeRotation_5 when beta differs from zero or
                        // gamma is positive; a negative gamma goes to the else branch. There, a
                        // detected flip for type 6 with negative alpha adds a rotation by -alpha
                        // alone, and no flip means makeRotation_2. Type 6 keeps the X shift
                        // negated while type 5 drops it, and Y is negated for both.
                        if (Math.Abs(beta) > 0.00001 || gamma > 0.00001)
                        {
                            makeRotation_5(oMoveFDef, alpha, beta, gamma);
                        }
                        else
                        {
                            bool left = transformMirror(matrixdata, 2);
                            bool right = transformMirror(matrixdata, 3);

                            if (left || right)
                            {
                                if (part_is_normal == 6)
                                {
                                    if (alpha < 0.0)
                                    {
                                        beta = 0.0;
                                        gamma = 0.0;
                                        makeRotation_5(oMoveFDef, -alpha, beta, gamma);
                                    }
                                }
                            }
                            else
                            {
                                makeRotation_2(oMoveFDef, alpha, beta, gamma);
                            }
                        }

                        if (part_is_normal == 6)
                            x_shift = -x_shift;
                        else
                            x_shift = 0.0;

                        y_shift = -y_shift;
                    }
                    else
                    {
                        // Any other code, including values getNormtype never returns, uses
                        // makeRotation_3 with the same beta and mirror logic as type 3, dropping X
                        // and negating Y.
                        if (Math.Abs(beta) > 0.00001)
                        {
                            makeRotation_3(oMoveFDef, alpha, beta, gamma);
                        }
                        else
                        {
                            bool left = transformMirror(matrixdata, 2);
                            bool right = transformMirror(matrixdata, 3);

                            if (left || right) { }
                            else
                            {
                                makeRotation_3(oMoveFDef, alpha, beta, gamma);
                            }
                        }

                        x_shift = 0.0;
                        y_shift = -y_shift;
                    }

                    // Y and Z swap places in AddFreeDrag. Example for type 0 with translation
                    // (100, 50, 20) mm in a metric family: the shifts are 10, 5 and 2 cm, Y
                    // becomes -5, and the drag is (10, 2, -5).
                    oMoveFDef.AddFreeDrag(GetUnitValue(x_shift), GetUnitValue(z_shift), GetUnitValue(y_shift));

                    //Create the move. 
                    _ComponentDefinition.Features.MoveFeatures.Add(oMoveFDef);
                }

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Appends up to three rotations, in radians, to the same move definition and skips zero
        /// angles: rx about the Y axis, -ry about Z, then rz about Y again, added in that order.
        /// </summary>
        private void makeRotation(MoveDefinition oMoveFDef,
            double rx,
            double ry,
            double rz)
        {
            if (rx != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, rx);
            }

            if (ry != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[zaxis], true, -ry);
            }

            if (rz != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, rz);
            }
        }

        /// <summary>
        /// Same pattern as makeRotation with different axes: rx about Y, ry about X, then -rz about
        /// X.
        /// </summary>
        private void makeRotation_1(MoveDefinition oMoveFDef,
            double rx,
            double ry,
            double rz)
        {
            if (rx != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, rx);
            }

            if (ry != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[xaxis], true, ry);
            }

            if (rz != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[xaxis], true, -rz);
            }
        }

        /// <summary>
        /// rx about Y, ry about X, then -rz about Y. Types 2 and 3 and the non-flip branch of types
        /// 5 and 6 use it.
        /// </summary>
        private void makeRotation_2(MoveDefinition oMoveFDef,
            double rx,
            double ry,
            double rz)
        {
            if (rx != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, rx);
            }

            if (ry != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[xaxis], true, ry);
            }

            if (rz != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, -rz);
            }
        }

        /// <summary>
        /// Here the third angle is applied before the second: rx about Z, then -rz about Y, then ry
        /// about Y.
        /// </summary>
        private void makeRotation_3(MoveDefinition oMoveFDef,
            double rx,
            double ry,
            double rz)
        {
            if (rx != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[zaxis], true, rx);
            }

            if (rz != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, -rz);
            }

            if (ry != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, ry);
            }
        }

        /// <summary>
        /// Alpha comes last here: -ry about Z, -rz about X, then rx about Y.
        /// </summary>
        private void makeRotation_5(MoveDefinition oMoveFDef,
            double rx,
            double ry,
            double rz)
        {
            if (ry != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[zaxis], true, -ry);
            }

            if (rz != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[xaxis], true, -rz);
            }

            if (rx != 0.0)
            {
                oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[yaxis], true, rx);
            }
        }

        /// <summary>
        /// A variant of transformHelp that ignores part_is_normal. It first runs transformMirror
        /// for all three rows, which can add up to three flip moves. It then rotates by gamma about
        /// work axis 3 when beta is nonzero and by beta about axis 2 when gamma is nonzero. The
        /// same Y/Z-swapped free drag follows, without negating any shift.
        /// </summary>
        private bool transformHelp_new(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                //Jede Zeile der Rotationsmatrix ist normiert. Bei der Transformation von einem
                //Rechtssystem in ein anderes Rechtssystem ist diese Norm < 1.0.
                double nx = matrixdata[0];
                if (nx == 0)
                    nx = 1;
                double ny = matrixdata[4];
                if (ny == 0)
                    ny = 1;
                double nz = matrixdata[8];
                if (nz == 0)
                    nz = 1;

                double normx = Math.Sqrt(
                    matrixdata[0] * matrixdata[0] +
                    matrixdata[1] * matrixdata[1] +
                    matrixdata[2] * matrixdata[2]);
                double normy = Math.Sqrt(
                    matrixdata[4] * matrixdata[4] +
                    matrixdata[5] * matrixdata[5] +
                    matrixdata[6] * matrixdata[6]);
                double normz = Math.Sqrt(
                    matrixdata[8] * matrixdata[8] +
                    matrixdata[9] * matrixdata[9] +
                    matrixdata[10] * matrixdata[10]);

                double det =
                    matrixdata[0] * matrixdata[5] * matrixdata[10] * matrixdata[15] +
                    matrixdata[1] * matrixdata[6] * matrixdata[11] * matrixdata[12] +
                    matrixdata[2] * matrixdata[7] * matrixdata[8] * matrixdata[13] +
                    matrixdata[3] * matrixdata[4] * matrixdata[9] * matrixdata[14] - // Minus
                    matrixdata[12] * matrixdata[9] * matrixdata[6] * matrixdata[3] - // Minus
                    matrixdata[13] * matrixdata[10] * matrixdata[7] * matrixdata[0] - // Minus
                    matrixdata[14] * matrixdata[11] * matrixdata[4] * matrixdata[1] - // Minus
                    matrixdata[15] * matrixdata[8] * matrixdata[5] * matrixdata[2]; // Minus

                double alpha = (double)Math.Atan2(matrixdata[4], matrixdata[0]); //X
                double beta = (double)-(Math.Asin(-matrixdata[8])); //Y
                double gamma = (double)Math.Atan2(matrixdata[9], matrixdata[10]); //Z

                //     roll = alpha = z1
                //     pitch = beta = x2
                //     yaw = gamma = z3

                double x_shift = matrixdata[3] / 10.0;
                double y_shift = matrixdata[7] / 10.0;
                double z_shift = matrixdata[11] / 10.0;

                //#################################### Move Body HERE!!! ########################################################
                if (_ComponentDefinition.SurfaceBodies.Count > 0)
                {
                    // These calls happen before the collection is built, so their flip features
                    // are already in the part when the main move is defined.
                    bool left = transformMirror(matrixdata, 1);
                    bool front = transformMirror(matrixdata, 2);
                    bool right = transformMirror(matrixdata, 3);

                    ObjectCollection objCol = _Application.TransientObjects.CreateObjectCollection();
                    objCol.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                    //Define the move. 
                    MoveDefinition oMoveFDef = _ComponentDefinition.Features.MoveFeatures.CreateMoveDefinition(objCol);

                    if (beta != 0)
                        oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[3], true, gamma);
                    if (gamma != 0)
                        oMoveFDef.AddRotateAboutAxis(_ComponentDefinition.WorkAxes[2], true, beta);

                    oMoveFDef.AddFreeDrag(GetUnitValue(x_shift), GetUnitValue(z_shift), GetUnitValue(y_shift));

                    //Create the move. 
                    _ComponentDefinition.Features.MoveFeatures.Add(oMoveFDef);
                }

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Sets DeferUpdates to false, so the sketch recomputes as geometry is added, and hides the
        /// sketch. Builders call it right after creating a sketch.
        /// </summary>
        private void deferupdates(PlanarSketch sketch)
        {
            sketch.DeferUpdates = false;
            sketch.Visible = false;
        }

        /// <summary>
        /// Sweeps a profile along a path to make a new body. Only the first region of the first
        /// path becomes the sweep path, drawn in blue on a sketch on origin plane 2. Every other
        /// region of every path becomes the profile, drawn on a work plane perpendicular to the
        /// start of the first segment of paths[0]. check_onpath decides the profile orientation.
        /// There is no try block, so failures propagate to CreateBody.
        /// </summary>
        private bool alongPath(SolidOperation curroperation)
        {
            bool onpath = false;

            PlanarSketch pathplane = null;

            // create pathplane

            pathplane = _ComponentDefinition.Sketches.Add(
                _ComponentDefinition.WorkPlanes[2],
                false);
            deferupdates(pathplane);

            List<List<ISegment2D>> paths = curroperation.getRegion();
            // With no paths the method returns false, but the path sketch created above stays in
            // the part.
            if (paths.Count > 0)
            {
                bool firstPath = true;

                ObjectCollection objectcollection = _Application.TransientObjects.CreateObjectCollection();

                // Evaluated before any sketch geometry is drawn; it only reads the 2D segments.
                onpath = check_onpath(paths);

                foreach (List<ISegment2D> vlsObj in paths)
                {
                    MaterialProfile materialProfile = new MaterialProfile(vlsObj, null);
                    foreach (MaterialRegion region in materialProfile.Regions)
                    {
                        if (firstPath)
                        {
                            // ReadPath draws the region into the path sketch and collects the
                            // lines and arcs it creates into objectcollection, which becomes the
                            // sweep path.
                            SketchBlockHelper.ReadPath(
                                objectcollection,
                                pathplane.SketchLines,
                                pathplane.SketchArcs,
                                region,
                                Color.Blue,
                                CurrentUnitFactor);
                            firstPath = false;
                            break;//Annahme: klickt nie mehr als ein Material in einen CSO_along_path rein
                        }
                    }
                }

                //Dieses Feature definiert den Weg des Sweeps an.
                //Dieses Objekt wird dann im späteren Sweepfeature-Add an den Weg angefügt
                //Es muss auf jedenfall gelöscht werden, nachdem das Sweepobjekt angehängt wurde
                Path path = _ComponentDefinition.Features.CreateSpecifiedPath(objectcollection);

                //Das Profil, das über den Weg gesweept wird, befindet sich in der Ebene, die im Wege-Skizze angelegt wurde.
                //Alle LineSegments und Arcs werden in den Wege-Skizze kopiert und um diese Objekte herum wird ein Profil angelegt.
                //Die Skizze muss auch auf 3D stehen, weil diese sich dann wie ein unsichtbarer Stift verhält, der einmal diese Weg-Linie entlangfährt

                WorkPlane tempPlane = computePlane(paths[0]);
                // The sketch plane comes from computePlane, and that plane is hidden right after
                // the sketch is placed on it.
                PlanarSketch sketch = _ComponentDefinition.Sketches.Add(tempPlane, false);
                tempPlane.Visible = false;
                deferupdates(sketch);
                // firstPath is reset so that the first region, already used as the sweep path, is
                // skipped. Every later region, from any path, is drawn into the profile sketch.
                firstPath = true;
                foreach (List<ISegment2D> vlsObj in paths)
                {
                    MaterialProfile materialProfile = new MaterialProfile(vlsObj, null);
                    foreach (MaterialRegion region in materialProfile.Regions)
                    {
                        if (firstPath)
                        {
                            firstPath = false;
                            continue;
                        }

                        SketchBlockHelper.ReadRegionIntern(
                            sketch.SketchLines,
                            sketch.SketchArcs,
                            region,
                            Color.Green,
                            CurrentUnitFactor);
                    }
                }

                // With true, all closed loops in the sketch are combined into one profile.
                Profile sp = sketch.Profiles.AddForSolid(true);
                // When a profile segment passes through or is centred on the 2D origin, the
                // profile is kept normal to the path. Otherwise it stays parallel to its original
                // orientation.
                if (onpath)
                {
                    _ComponentDefinition.Features.SweepFeatures.AddUsingPath(
                        sp,
                        path,
                        PartFeatureOperationEnum.kNewBodyOperation,
                        SweepProfileOrientationEnum.kNormalToPath);
                }
                else
                {
                    _ComponentDefinition.Features.SweepFeatures.AddUsingPath(
                        sp,
                        path,
                        PartFeatureOperationEnum.kNewBodyOperation,
                        SweepProfileOrientationEnum.kParallelToOriginalProfile);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the segment is a line or an arc whose Contains accepts the point; any other
        /// segment type gives false.
        /// </summary>
        private bool pointonline(ISegment2D segment,
            Point2D pointonline)
        {
            bool found = false;

            {
                if (segment is LineSegment2D vlStart)
                {
                    found = vlStart.Contains(pointonline);
                    return found;
                }
            }

            {
                if (segment is Arc2D vlStart)
                {
                    found = vlStart.Contains(pointonline);
                    return found;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for an arc whose centre lies within 0.00001 of the point; every other segment
        /// type gives false.
        /// </summary>
        private bool pointiscenter(ISegment2D segment,
            Point2D pointonline)
        {
            {
                if (segment is Arc2D vlStart)
                {
                    if (vlStart.Center.DistanceTo(pointonline) < 0.00001)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether any profile segment touches the 2D origin. The test point is fixed at
        /// (0, 0), and the first path is skipped because it is the sweep path. For the remaining
        /// paths, it returns true as soon as a segment passes through the origin or is an arc
        /// centred on it. Example: a profile circle built from arcs around (0, 0) gives true. An
        /// empty list gives false.
        /// </summary>
        private bool check_onpath(List<List<ISegment2D>> vllobject)
        {
            Point2D test = new Point2D();

            if (vllobject.Count > 0)
            {
                //hole linien startpunkt
                test.X = 0;
                test.Y = 0;

                bool firstPath = true;

                foreach (List<ISegment2D> line in vllobject)
                {
                    if (firstPath)
                    {
                        firstPath = false;
                        continue;//Annahme: es können mehrere Pfade in den Along_path reinclicken, aber davon nimmt man nur den ersten, da nur dieser zum Sweepen verwendet wird.
                    }

                    {
                        // Only the first matching segment matters; the loop returns on it without
                        // looking further.
                        foreach (ISegment2D s2d in line)
                        {
                            if (pointonline(s2d, test))
                                return true;

                            //Zusätzlich: prüfen ob Center _nur_ in arc ist
                            if (pointiscenter(s2d, test))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a fixed work plane at the start of the first segment. The plane contains the
        /// model Y axis and stands perpendicular to the direction of the segment at that start.
        /// Sketch coordinates map to model X and Z, with Y = 0. Returns null for an empty list or
        /// for a first segment that is neither a line nor an arc.
        /// </summary>
        private WorkPlane computePlane(List<ISegment2D> objects)
        {
            if (objects.Count > 0)
            {
                var segment2D = objects[0];

                WorkPlane plane = null;

                if (segment2D is LineSegment2D line)
                {
                    // For a line, the start-to-end direction is taken in the XZ plane. Crossing it
                    // with +Y and negating gives the plane's X axis, and +Y is its Y axis.
                    // Example: a line from (0, 0) to (10, 0) gives direction (1, 0, 0), cross
                    // product (0, 0, 1) and X axis (0, 0, -1), so the plane spans Y and Z and its
                    // normal lies along the line.
                    UnitVector uv2 = _Geometry.CreateUnitVector((GetUnitValue(line.EndPoint.X) - GetUnitValue(line.StartPoint.X)), 0, (GetUnitValue(line.EndPoint.Y) - GetUnitValue(line.StartPoint.Y)));
                    UnitVector uv = _Geometry.CreateUnitVector(0, 1, 0);
                    UnitVector uv3 = uv2.CrossProduct(uv);

                    Point point = _Geometry.CreatePoint(GetUnitValue(line.StartPoint.X), 0, GetUnitValue(line.StartPoint.Y));
                    UnitVector uvnegative = _Geometry.CreateUnitVector(-uv3.X, -uv3.Y, -uv3.Z);
                    plane = _ComponentDefinition.WorkPlanes.AddFixed(point, uvnegative, uv, false);
                }
                else if (segment2D is Arc2D arc)
                {
                    // For an arc, the plane's X axis points from the start point to the centre,
                    // along the radius, and its Y axis is +Y. The plane is therefore perpendicular
                    // to the tangent of the arc at its start.
                    UnitVector uv2 = _Geometry.CreateUnitVector(-(GetUnitValue(arc.StartPoint.X)) + GetUnitValue(arc.Center.X), 0, -(GetUnitValue(arc.StartPoint.Y)) + GetUnitValue(arc.Center.Y));
                    UnitVector uv = _Geometry.CreateUnitVector(0, 1, 0);

                    Point point = _Geometry.CreatePoint(GetUnitValue(arc.StartPoint.X), 0, GetUnitValue(arc.StartPoint.Y));

                    plane = _ComponentDefinition.WorkPlanes.AddFixed(point, uv2, uv, false);
                }

                return plane;
            }

            return null;
        }

        /// <summary>
        /// Revolves every region of every path a full turn about the sketch Y axis to make one new
        /// body. With iold at 1, both sketches sit on a fixed construction plane through the origin
        /// spanned by model X and Y; otherwise they sit on origin plane 3. Only xyplane receives
        /// geometry. There is no try block, and empty paths return false after the plane and
        /// sketches have already been added.
        /// </summary>
        private bool rotate(SolidOperation curroperation)
        {
            PlanarSketch xyplane;
            PlanarSketch plane;

            if (iold == 1)
            {
                WorkPlane wp = _ComponentDefinition.WorkPlanes.AddFixed(
                    _Geometry.CreatePoint(0, 0, 0),
                    _Geometry.CreateUnitVector(1, 0, 0),
                    _Geometry.CreateUnitVector(0, 1, 0), true);

                xyplane = _ComponentDefinition.Sketches.Add(wp, false);
                plane = _ComponentDefinition.Sketches.Add(wp, false);
            }
            else
            {
                xyplane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
            }

            deferupdates(xyplane);
            deferupdates(plane);

            List<List<ISegment2D>> paths = curroperation.getRegion();
            if (paths.Count > 0)
            {
                foreach (List<ISegment2D> vlsObj in paths)
                {
                    MaterialProfile materialProfile = new MaterialProfile(vlsObj, null);
                    foreach (MaterialRegion region in materialProfile.Regions)
                    {
                        SketchBlockHelper.ReadRegionIntern(
                            xyplane.SketchLines,
                            xyplane.SketchArcs,
                            region,
                            Color.Green,
                            CurrentUnitFactor);
                    }
                }

                // All closed loops of all regions are combined into a single profile, so several
                // regions revolve into one body.
                Profile sp = xyplane.Profiles.AddForSolid(true);

                // The points (0, 0) and (0, 1) define the revolve axis along the sketch Y
                // direction.
                SketchPoint vltest = xyplane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);

                SketchPoint vltest2 = xyplane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1), true);

                SketchLine axis = xyplane.SketchLines.AddByTwoPoints(vltest, vltest2);

                RevolveFeature rfrevolve = _ComponentDefinition.Features.RevolveFeatures.AddFull(sp, axis, PartFeatureOperationEnum.kNewBodyOperation);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Extrudes the regions of the operation along model Y. matrixdata[0] is the signed extent
        /// in millimetres and matrixdata[1] an optional taper, while getRegionOffset places the
        /// sketch plane. One path gives one body. With several paths, the first becomes the body
        /// and each later one is extruded and immediately cut from the body before it; a plate
        /// outline followed by two hole outlines leaves one plate with two holes.
        /// </summary>
        private bool extrude(SolidOperation curroperation)
        {
            try
            {
                PlanarSketch plane;

                if (iold == 1)
                    plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexz], false);
                else
                    plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexz], false);

                List<double> matrixdata = curroperation.getDoubleData();

                // Example: a raw extent of -25 in a metric family gives -2.5 cm, which is extruded
                // 2.5 cm in the negative direction.
                double extent = matrixdata[0] / 10.0;
                extent = GetUnitValue(extent);

                // The offset is used as given for the Y position of the plane, in model units.
                double regionOffset = curroperation.getRegionOffset();

                List<List<ISegment2D>> paths = curroperation.getRegion();

                // The X axis (-1, 0, 0) and Y axis (0, 0, 1) give a normal of (0, 1, 0). Sketch X
                // therefore runs along model -X and sketch Y along model +Z, and positive extents
                // grow toward +Y.
                WorkPlane pl = _ComponentDefinition.WorkPlanes.AddFixed(
                    _Geometry.CreatePoint(0, regionOffset, 0),
                    _Geometry.CreateUnitVector(-1, 0, 0),
                    _Geometry.CreateUnitVector(0, 0, 1), true);

                plane = _ComponentDefinition.Sketches.Add(pl, false);
                deferupdates(plane);

                if (paths.Count == 1)
                {
                    foreach (List<ISegment2D> vlsObj in paths)
                    {
                        MaterialProfile materialProfile = new MaterialProfile(vlsObj, null);
                        {
                            foreach (MaterialRegion region in materialProfile.Regions)
                            {
                                SketchBlockHelper.ReadRegionIntern(
                                    plane.SketchLines,
                                    plane.SketchArcs,
                                    region,
                                    Color.Green,
                                    CurrentUnitFactor);
                            }
                        }
                    }

                    Profile sp = plane.Profiles.AddForSolid(true);

                    ExtrudeDefinition extrudeDef = _ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(sp, PartFeatureOperationEnum.kNewBodyOperation);

                    if (extent > 0)
                        extrudeDef.SetDistanceExtent(extent, PartFeatureExtentDirectionEnum.kPositiveExtentDirection);
                    else
                        extrudeDef.SetDistanceExtent(Math.Abs(extent), PartFeatureExtentDirectionEnum.kNegativeExtentDirection);

                    // A taper is set only when matrixdata[1] differs from zero by more than
                    // 0.00001, and its sign is inverted.
                    if (Math.Abs(matrixdata[1]) > 0.00001)
                        extrudeDef.TaperAngle = -matrixdata[1];

                    _ComponentDefinition.Features.ExtrudeFeatures.Add(extrudeDef);
                }
                else
                {
                    bool firstPath = true;

                    // plane2 is shared by every path after the first, so its geometry accumulates
                    // from one path to the next.
                    PlanarSketch plane2 = _ComponentDefinition.Sketches.Add(pl, false);
                    deferupdates(plane2);

                    foreach (List<ISegment2D> line in paths)
                    {
                        MaterialRegions regions = new MaterialProfile(line, null).Regions;
                        if (firstPath)
                        {
                            foreach (MaterialRegion region in regions)
                            {
                                SketchBlockHelper.ReadRegionIntern(
                                    plane.SketchLines,
                                    plane.SketchArcs,
                                    region,
                                    Color.Green,
                                    CurrentUnitFactor);
                            }

                            {
                                Profile sp = plane.Profiles.AddForSolid(true);
                                {
                                    ExtrudeDefinition extrudeDef = _ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(sp, PartFeatureOperationEnum.kNewBodyOperation);
                                    {
                                        extent = matrixdata[0] / 10.0;
                                        extent = GetUnitValue(extent);
                                        if (extent > 0)
                                            extrudeDef.SetDistanceExtent(extent, PartFeatureExtentDirectionEnum.kPositiveExtentDirection);
                                        else
                                            extrudeDef.SetDistanceExtent(Math.Abs(extent), PartFeatureExtentDirectionEnum.kNegativeExtentDirection);

                                        if (Math.Abs(matrixdata[1]) > 0.00001)
                                            extrudeDef.TaperAngle = -matrixdata[1];

                                        _ComponentDefinition.Features.ExtrudeFeatures.Add(extrudeDef);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (MaterialRegion region in regions)
                            {
                                SketchBlockHelper.ReadRegionIntern(
                                    plane2.SketchLines,
                                    plane2.SketchArcs,
                                    region,
                                    Color.Green,
                                    CurrentUnitFactor);
                            }

                            {
                                Profile sp = plane2.Profiles.AddForSolid(true);
                                {
                                    ExtrudeDefinition extrudeDef = _ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(sp, PartFeatureOperationEnum.kNewBodyOperation);
                                    {
                                        extent = matrixdata[0] / 10.0;
                                        extent = GetUnitValue(extent);

                                        if (extent > 0)
                                            extrudeDef.SetDistanceExtent(extent, PartFeatureExtentDirectionEnum.kPositiveExtentDirection);
                                        else
                                            extrudeDef.SetDistanceExtent(Math.Abs(extent), PartFeatureExtentDirectionEnum.kNegativeExtentDirection);

                                        if (Math.Abs(matrixdata[1]) > 0.00001)
                                            extrudeDef.TaperAngle = -matrixdata[1];

                                        _ComponentDefinition.Features.ExtrudeFeatures.Add(extrudeDef);
                                        // Cuts the body just extruded from the one before it, so
                                        // one body remains after each later path.
                                        boolSubtract();
                                    }
                                }
                            }
                        }
                        firstPath = false;
                    }
                }

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Revolves the quadrilateral (0, 0), (radiusBottom, 0), (radiusTop, height), (0, height)
        /// on origin plane 3 a full turn about its closing edge on the sketch Y axis, adding one
        /// body. The arguments are already in centimetres. Example: radiusBottom 1, radiusTop 0 and
        /// height 2 give a pointed cone 2 cm tall. It returns false in every case, and no caller in
        /// this class reads the result.
        /// </summary>
        private bool createCone(double radiusBottom, double radiusTop, double height, double startheight)
        {
            PlanarSketch plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
            deferupdates(plane);

            SketchPoint pnt1 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);

            SketchPoint pnt2 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(radiusBottom, 0), true);

            SketchPoint pnt3 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(radiusTop, height), true);

            SketchPoint pnt4 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, height), true);

            plane.SketchLines.AddByTwoPoints(pnt1, pnt2);
            plane.SketchLines.AddByTwoPoints(pnt2, pnt3);
            plane.SketchLines.AddByTwoPoints(pnt3, pnt4);

            SketchLine sketchline = plane.SketchLines.AddByTwoPoints(pnt4, pnt1);

            Profile sp = plane.Profiles.AddForSolid(true);
            _ComponentDefinition.Features.RevolveFeatures.AddFull(sp, sketchline, PartFeatureOperationEnum.kNewBodyOperation);

            return false;
        }

        /// <summary>
        /// Reads the bottom radius, top radius and height in millimetres and builds the cone with
        /// createCone. CreateBody calls it only with exactly three values.
        /// </summary>
        private bool Cone(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                //skaliert die Abmaße (von mm auf cm)
                double rad1 = matrixdata[0] / 10.0;
                rad1 = GetUnitValue(rad1);
                double rad2 = matrixdata[1] / 10.0;
                rad2 = GetUnitValue(rad2);
                double height = matrixdata[2] / 10.0;
                height = GetUnitValue(height);

                createCone(rad1, rad2, height, 0);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Builds a cylinder by revolving a rectangle about the sketch Y axis, then optionally
        /// shapes each end with a chamfer or fillet ring. matrixdata holds the radius and height at
        /// 0 and 1, then one triple per end (type code, size, extend): 2 to 4 for the end at
        /// base_height, 5 to 7 for the end at top_height. Each ring is revolved as a new body and
        /// unioned or subtracted right away.
        /// </summary>
        private bool Cylinder(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                //skaliert die Abmaße (von mm auf cm)
                double radius = matrixdata[0] / 10.0;
                radius = GetUnitValue(radius);
                double height = matrixdata[1] / 10.0;
                height = GetUnitValue(height);

                double base_height = 0.0;
                double top_height = height;

                // A negative height puts the body between height and 0 and swaps the two triples.
                // As a result, the data at 2 to 4 still applies at Y = 0 and the data at 5 to 7 at
                // Y = height. The swap writes into the list returned by getDoubleData.
                if (height < 0)
                {
                    base_height = height;
                    top_height = 0.0;

                    double tmp;
                    double tmp3;
                    double tmp4;

                    tmp = matrixdata[2];
                    tmp3 = matrixdata[3];
                    tmp4 = matrixdata[4];
                    matrixdata[2] = matrixdata[5];
                    matrixdata[3] = matrixdata[6];
                    matrixdata[4] = matrixdata[7];
                    matrixdata[5] = tmp;
                    matrixdata[6] = tmp3;
                    matrixdata[7] = tmp4;
                }

                double chamfer_end_top = matrixdata[3] / 10.0;
                chamfer_end_top = GetUnitValue(chamfer_end_top);
                double extend_top = matrixdata[4] / 10.0;
                extend_top = GetUnitValue(extend_top);
                double chamfer_end_bot = matrixdata[6] / 10.0;
                chamfer_end_bot = GetUnitValue(chamfer_end_bot);
                double extend_bottom = matrixdata[7] / 10.0;
                extend_bottom = GetUnitValue(extend_bottom);

                PlanarSketch plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                deferupdates(plane);

                SketchPoint pnt1 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, base_height), true);

                SketchPoint pnt2 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(radius, base_height), true);

                SketchPoint pnt3 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(radius, top_height), true);

                SketchPoint pnt4 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, top_height), true);

                plane.SketchLines.AddByTwoPoints(pnt1, pnt2);
                plane.SketchLines.AddByTwoPoints(pnt2, pnt3);
                plane.SketchLines.AddByTwoPoints(pnt3, pnt4);
                plane.SketchLines.AddByTwoPoints(pnt4, pnt1);
                Profile sp = plane.Profiles.AddForSolid(true);

                SketchPoint vltest = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);

                SketchPoint vltest2 = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1), true);

                SketchLine axis = plane.SketchLines.AddByTwoPoints(vltest, vltest2);

                _ComponentDefinition.Features.RevolveFeatures.AddFull(sp, axis, PartFeatureOperationEnum.kNewBodyOperation);

                PlanarSketch plane_ex = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                deferupdates(plane_ex);
                SketchPoint pnt_ex_top1 = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(radius - chamfer_end_top, base_height), true);
                SketchPoint pnt_ex_top2 = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(radius, base_height), true);
                SketchPoint pnt_ex_top3 = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(radius, base_height + extend_top), true);

                // The type code is rounded to the nearest integer, so 1.6 and 2.4 both select 2
                // (chamfer). Code 3 selects a fillet, and 1 or any other value adds nothing.
                switch ((int)(matrixdata[2] + 0.5))
                {
                    case 2:
                        // Chamfer
                        {
                            // Chamfer: a right triangle with one leg of the chamfer size inward
                            // and one of the extend along the axis sits at the edge, and revolving
                            // it gives a ring. Example: radius 1, size 0.1 and extend 0.1 cm give
                            // a ring that, once subtracted, bevels the edge at 45 degrees.
                            plane_ex.SketchLines.AddByTwoPoints(pnt_ex_top1, pnt_ex_top2);
                            plane_ex.SketchLines.AddByTwoPoints(pnt_ex_top2, pnt_ex_top3);
                            plane_ex.SketchLines.AddByTwoPoints(pnt_ex_top3, pnt_ex_top1);
                            Profile sp_ex = plane_ex.Profiles.AddForSolid(true);
                            SketchPoint vltest_ex = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);
                            SketchPoint vltest2_ex = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1), true);
                            SketchLine axis_ex = plane_ex.SketchLines.AddByTwoPoints(vltest_ex, vltest2_ex);
                            _ComponentDefinition.Features.RevolveFeatures.AddFull(sp_ex, axis_ex, PartFeatureOperationEnum.kNewBodyOperation);

                            // A positive size in the raw data subtracts the ring from the
                            // cylinder; a zero or negative size unions it instead.
                            if (matrixdata[3] > 0)
                                boolSubtract();
                            else
                                boolUnion();
                        }
                        break;

                    case 3:
                        {
                            // Fillet
                            PlanarSketch plane_ex2 = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                            deferupdates(plane_ex2);
                            // Fillet: a square with side |size| at the edge, closed by a quarter
                            // arc centred on its inner corner. The direction flag of the arc
                            // follows the sign of height.
                            SketchPoint pnt_ex_bot1_ex2 = plane_ex2.SketchPoints.Add(_Geometry.CreatePoint2d(radius - chamfer_end_top, base_height), true);
                            SketchPoint pnt_ex_bot2_ex2 = plane_ex2.SketchPoints.Add(_Geometry.CreatePoint2d(radius, base_height), true);
                            SketchPoint pnt_ex_bot3_ex2 = plane_ex2.SketchPoints.Add(_Geometry.CreatePoint2d(radius, base_height + Math.Abs(chamfer_end_top)), true);
                            SketchPoint pnt_ex_bot4_ex2 = plane_ex2.SketchPoints.Add(_Geometry.CreatePoint2d(radius - chamfer_end_top, base_height + Math.Abs(chamfer_end_top)), true);

                            plane_ex2.SketchLines.AddByTwoPoints(pnt_ex_bot1_ex2, pnt_ex_bot2_ex2);
                            plane_ex2.SketchLines.AddByTwoPoints(pnt_ex_bot2_ex2, pnt_ex_bot3_ex2);

                            if (height > 0)
                                plane_ex2.SketchArcs.AddByCenterStartEndPoint(pnt_ex_bot4_ex2, pnt_ex_bot3_ex2, pnt_ex_bot1_ex2, false);
                            else
                                plane_ex2.SketchArcs.AddByCenterStartEndPoint(pnt_ex_bot4_ex2, pnt_ex_bot3_ex2, pnt_ex_bot1_ex2, true);

                            Profile sp_ex2 = plane_ex2.Profiles.AddForSolid(true);
                            SketchPoint vltest_ex2 = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);
                            SketchPoint vltest2_ex2 = plane_ex.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1), true);
                            SketchLine axis_ex2 = plane_ex.SketchLines.AddByTwoPoints(vltest_ex2, vltest2_ex2);
                            _ComponentDefinition.Features.RevolveFeatures.AddFull(sp_ex2, axis_ex2, PartFeatureOperationEnum.kNewBodyOperation);

                            if (matrixdata[3] > 0)
                                boolSubtract();
                            else
                                boolUnion();
                        }
                        break;

                    case 1:
                        break;

                    default:
                        break;
                }

                PlanarSketch plane_ex3 = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                deferupdates(plane_ex3);
                // The other end is built the same way at top_height, with the triangle reaching
                // downward by extend_bottom.
                SketchPoint pnt_ex_bot1 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius - chamfer_end_bot, top_height), true);
                SketchPoint pnt_ex_bot2 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius, top_height), true);
                SketchPoint pnt_ex_bot3 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius, top_height - extend_bottom), true);

                switch ((int)(matrixdata[5] + 0.5))
                {
                    case 2:
                        // Chamfer
                        {
                            plane_ex3.SketchLines.AddByTwoPoints(pnt_ex_bot1, pnt_ex_bot2);
                            plane_ex3.SketchLines.AddByTwoPoints(pnt_ex_bot2, pnt_ex_bot3);
                            plane_ex3.SketchLines.AddByTwoPoints(pnt_ex_bot3, pnt_ex_bot1);
                            Profile sp_ex3 = plane_ex3.Profiles.AddForSolid(true);
                            SketchPoint vltest_ex3 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);
                            SketchPoint vltest2_ex3 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1), true);
                            SketchLine axis_ex3 = plane_ex3.SketchLines.AddByTwoPoints(vltest_ex3, vltest2_ex3);
                            _ComponentDefinition.Features.RevolveFeatures.AddFull(sp_ex3, axis_ex3, PartFeatureOperationEnum.kNewBodyOperation);

                            // As at the first end, the sign of the raw size decides between cut
                            // and union.
                            if (matrixdata[6] > 0)
                                boolSubtract();
                            else
                                boolUnion();
                        }
                        break;

                    case 3:
                        {
                            // Fillet

                            SketchPoint pnt_ex_bot1_ex4 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius - chamfer_end_bot, top_height), true);
                            SketchPoint pnt_ex_bot2_ex4 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius, top_height), true);
                            SketchPoint pnt_ex_bot3_ex4 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius, top_height - Math.Abs(chamfer_end_bot)), true);
                            SketchPoint pnt_ex_bot4_ex4 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(radius - chamfer_end_bot, top_height - Math.Abs(chamfer_end_bot)), true);

                            plane_ex3.SketchLines.AddByTwoPoints(pnt_ex_bot1_ex4, pnt_ex_bot2_ex4);
                            plane_ex3.SketchLines.AddByTwoPoints(pnt_ex_bot2_ex4, pnt_ex_bot3_ex4);

                            if (height > 0)
                                plane_ex3.SketchArcs.AddByCenterStartEndPoint(pnt_ex_bot4_ex4, pnt_ex_bot1_ex4, pnt_ex_bot3_ex4, false);
                            else
                                plane_ex3.SketchArcs.AddByCenterStartEndPoint(pnt_ex_bot4_ex4, pnt_ex_bot1_ex4, pnt_ex_bot3_ex4, true);

                            Profile sp_ex4 = plane_ex3.Profiles.AddForSolid(true);
                            SketchPoint vltest_ex4 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);
                            SketchPoint vltest2_ex4 = plane_ex3.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1), true);
                            SketchLine axis_ex4 = plane_ex3.SketchLines.AddByTwoPoints(vltest_ex4, vltest2_ex4);
                            _ComponentDefinition.Features.RevolveFeatures.AddFull(sp_ex4, axis_ex4, PartFeatureOperationEnum.kNewBodyOperation);

                            if (matrixdata[6] > 0)
                                boolSubtract();
                            else
                                boolUnion();
                        }
                        break;

                    case 1:
                        break;

                    default:
                        break;
                }

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Adds end treatments to a prism made by createPolygon. matrixdata holds the dimension
        /// kind at 0, the side count at 1, the size at 2 and an inner distance at 3; indices 4 to 9
        /// hold an extend code, an outer radius and a height for each end. Only kExtendCylChamfer
        /// acts: it builds a short prism and a cone, cuts the cone from the prism, nudges the
        /// result along Y and cuts it from the main prism.
        /// </summary>
        public bool createPolygonExtend(SolidOperation curroperation)
        {
            List<double> matrixdata = curroperation.getDoubleData();

            int num_seiten = (int)(matrixdata[1] + 0.5);

            double inner_distance = matrixdata[3];

            double outer_distance = matrixdata[2];

            try
            {
                //skaliert die Abmaße (von mm auf cm)

                switch ((int)(matrixdata[0] + 0.5))
                {
                    // Innenmaß
                    case 3:
                        {
                            // Kind 3: the size becomes size / (2 sin(pi/n)); for a hexagon with
                            // size 10 this is 10 / (2 * 0.5) = 10.
                            double outerdistance = matrixdata[2] / (2.0 * Math.Sin(Math.PI / num_seiten));

                            outer_distance = outerdistance;

                            break;
                        }
                    // Außenmaß
                    case 1:
                        {
                            // Kind 1: size * 2 tan(pi/n) / (2 sin(pi/n)), which equals size /
                            // cos(pi/n); for a hexagon with size 10 this is about 11.547. Other
                            // kinds keep matrixdata[2].
                            double outerdistance = matrixdata[2] * (2.0 * Math.Tan(Math.PI / num_seiten)) / (2.0 * Math.Sin(Math.PI / num_seiten));

                            outer_distance = outerdistance;

                            break;
                        }
                    default:
                        break;
                }

                double height = matrixdata[4];
                double extend_top = matrixdata[5];
                double chamfer_end_top = matrixdata[6];
                double base_height = matrixdata[7];
                double extend_bottom = matrixdata[8];
                double chamfer_end_bot = matrixdata[9];

                // The code at index 4 picks the treatment for this end. Edge chamfer, edge fillet
                // and other codes leave the prism unchanged.
                switch (_CExtendOption.getExtendType(height))
                {
                    case ExtendType.kExtendCylChamfer:
                        {
                            double outerRadius = extend_top;
                            double innerRadius = chamfer_end_top;

                            // new_matrix is whatever getDoubleData returns and is edited in place:
                            // index 3 becomes the height of the short prism, indices 4 to 9 are
                            // set to zero, and index 2 takes the converted size.
                            List<double> new_matrix = curroperation.getDoubleData();

                            new_matrix[3] = chamfer_end_top;
                            new_matrix[4] = 0;
                            new_matrix[5] = 0;
                            new_matrix[6] = 0;
                            new_matrix[7] = 0;
                            new_matrix[8] = 0;
                            new_matrix[9] = 0;

                            new_matrix[2] = outer_distance;

                            SolidOperation newOperation = new SolidOperation(
                                curroperation.getType(),
                                new_matrix,
                                curroperation.getStringData(),
                                curroperation.getRegion(),
                                curroperation.getRegionOffset());

                            // createPolygon still applies its own kind conversion to index 2,
                            // because index 0 is copied unchanged.
                            createPolygon(newOperation);

                            // The cone runs from radius extend_top at its base to the converted
                            // size at height chamfer_end_top. Each value is unit-scaled and
                            // divided by 10.
                            createCone(
                                GetUnitValue(outerRadius) / 10.0,
                                GetUnitValue(outer_distance) / 10.0,
                                GetUnitValue(innerRadius) / 10.0, 0);

                            boolSubtract();

                            // Moves the cut result by -0.0001 cm along model Y before it is
                            // subtracted from the main prism.
                            transformMove(0, -0.0001, 0);

                            boolSubtract();
                        }
                        break;

                    case ExtendType.kExtendEdgeChamfer:
                        break;

                    case ExtendType.kExtendEdgeFillet:
                        break;

                    default:
                        break;
                }

                // The code at index 7 picks the treatment for the other end, which uses
                // extend_bottom and chamfer_end_bot the same way.
                switch (_CExtendOption.getExtendType(base_height))
                {
                    case ExtendType.kExtendCylChamfer:
                        {
                            double outerRadius = extend_bottom;
                            double innerRadius = chamfer_end_bot;

                            List<double> new_matrix = curroperation.getDoubleData();

                            new_matrix[3] = chamfer_end_bot;
                            new_matrix[4] = 0;
                            new_matrix[5] = 0;
                            new_matrix[6] = 0;
                            new_matrix[7] = 0;
                            new_matrix[8] = 0;
                            new_matrix[9] = 0;

                            SolidOperation newOperation = new SolidOperation(
                                curroperation.getType(),
                                new_matrix,
                                curroperation.getStringData(),
                                curroperation.getRegion(),
                                curroperation.getRegionOffset());

                            createPolygon(newOperation);

                            // Here the cone runs the other way: from the converted size at its
                            // base to extend_bottom at its top.
                            createCone(
                                GetUnitValue(outer_distance) / 10.0,
                                GetUnitValue(outerRadius) / 10.0,
                                GetUnitValue(innerRadius) / 10.0, 0);

                            boolSubtract();

                            // Example: inner_distance 20 and innerRadius 3 mm in a metric family
                            // give a shift of 2.0 - 0.3 + 0.0001 = 1.7001 cm along Y.
                            transformMove(0, (GetUnitValue(inner_distance) / 10.0) - (GetUnitValue(innerRadius) / 10.0) + 0.0001, 0);

                            boolSubtract();
                        }
                        break;

                    case ExtendType.kExtendEdgeChamfer:
                        break;

                    case ExtendType.kExtendEdgeFillet:
                        break;

                    default:
                        break;
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Extrudes a regular polygon centred on the sketch origin into a new prism. matrixdata
        /// gives the kind at 0 and the side count at 1, rounded to the nearest integer, then the
        /// size and height in millimetres at 2 and 3. The extrusion is set in the positive
        /// direction only.
        /// </summary>
        public bool createPolygon(SolidOperation curroperation)
        {
            List<double> matrixdata = curroperation.getDoubleData();

            bool nokonstruct = false;

            int num_seiten = (int)(matrixdata[1] + 0.5);
            double dim = GetUnitValue(matrixdata[2] / 10.0);
            double height = GetUnitValue(matrixdata[3] / 10.0);

            try
            {
                //skaliert die Abmaße (von mm auf cm)

                double round_dim = dim;

                switch ((int)(matrixdata[0] + 0.5))
                {
                    // Innenmaß
                    case 3:
                        {
                            // Kind 3 converts the size to size / (2 tan(pi/n)); for n = 6 and 1.0
                            // cm this is 1 / (2 * 0.577) = 0.866 cm. Kind 2 only sets the last
                            // AddAsPolygon flag, and kind 1 and other kinds use the size
                            // unchanged.
                            double innerdistance = round_dim / (2.0 * Math.Tan(Math.PI / num_seiten));

                            round_dim = innerdistance;

                            break;
                        }
                    // Rund
                    case 2:
                        nokonstruct = true;
                        break;

                    // Außenmaß
                    case 1:
                        break;

                    default:
                        break;
                }

                PlanarSketch plane;

                // With iold at 1 the polygon is drawn on origin plane 2; otherwise it is drawn on
                // plane 3.
                if (iold == 1)
                    plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexz], false);
                else
                    plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);

                deferupdates(plane);

                // The second point lies on the sketch X axis at round_dim from the centre, and
                // nokonstruct is passed as the last argument of AddAsPolygon.
                plane.SketchLines.AddAsPolygon(num_seiten, _Geometry.CreatePoint2d(0, 0), _Geometry.CreatePoint2d(round_dim, 0), nokonstruct);

                Profile sp2 = plane.Profiles.AddForSolid(true);

                ExtrudeDefinition extrudeDef2 = _ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(sp2, PartFeatureOperationEnum.kNewBodyOperation);

                extrudeDef2.SetDistanceExtent(height, PartFeatureExtentDirectionEnum.kPositiveExtentDirection);

                _ComponentDefinition.Features.ExtrudeFeatures.Add(extrudeDef2);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Builds the base prism and, only if that succeeded, its end treatments. The result of the
        /// extension is ignored, so true means only that the base prism was built.
        /// </summary>
        public bool Polygon(SolidOperation curroperation)
        {
            if (createPolygon(curroperation))
            {
                createPolygonExtend(curroperation);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Revolves a circle of radius rad centred at (distance, 0) about the sketch Y axis.
        /// Example: a distance of 20 and a radius of 5 mm give a ring with inner radius 1.5 cm and
        /// outer radius 2.5 cm. Any exception returns false.
        /// </summary>
        public bool Torus(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                //skaliert die Abmaße (von mm auf cm)
                double distance_center_of_rad = matrixdata[0] / 10.0;
                distance_center_of_rad = GetUnitValue(distance_center_of_rad);
                double rad = matrixdata[1] / 10.0;
                rad = GetUnitValue(rad);

                PlanarSketch plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                deferupdates(plane);

                SketchPoint pntCenter = plane.SketchPoints.Add(_Geometry.CreatePoint2d(distance_center_of_rad, 0), true);

                SketchPoint pntYAxisDown = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, -1.0), true);

                SketchPoint pntYAxisUp = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 1.0), true);

                plane.SketchCircles.AddByCenterRadius(pntCenter, rad);

                // The axis from (0, 1) to (0, -1) lies on the sketch Y axis. It is open, so only
                // the circle forms a closed loop for the profile.
                SketchLine revolveAxisLine = plane.SketchLines.AddByTwoPoints(pntYAxisUp, pntYAxisDown);

                Profile sp = plane.Profiles.AddForSolid(true);

                RevolveFeature revolve = _ComponentDefinition.Features.RevolveFeatures.AddFull(sp, revolveAxisLine, PartFeatureOperationEnum.kNewBodyOperation);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Revolves a half disc about its own diameter: an arc of radius rad from (-rad, 0) to
        /// (rad, 0) plus the closing line, which also serves as the axis. Example: a raw 10 gives a
        /// sphere of radius 1 cm.
        /// </summary>
        public bool Sphere(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                double rad = matrixdata[0] / 10.0;
                rad = GetUnitValue(rad);

                PlanarSketch plane = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);
                deferupdates(plane);

                SketchPoint pntMitte = plane.SketchPoints.Add(_Geometry.CreatePoint2d(0, 0), true);

                SketchPoint pntStart = plane.SketchPoints.Add(_Geometry.CreatePoint2d(-rad, 0), true);

                SketchPoint pntEnd = plane.SketchPoints.Add(_Geometry.CreatePoint2d(rad, 0), true);

                plane.SketchArcs.AddByCenterStartEndPoint(pntMitte, pntStart, pntEnd, true);

                SketchLine revolveAxisLine = plane.SketchLines.AddByTwoPoints(pntEnd, pntStart);

                Profile sp = plane.Profiles.AddForSolid(true);

                RevolveFeature revolve = _ComponentDefinition.Features.RevolveFeatures.AddFull(sp, revolveAxisLine, PartFeatureOperationEnum.kNewBodyOperation);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Reads width, height and extend from indices 0 to 2. When the extend is positive, it adds
        /// a fixed construction plane at (-width/2, 0, -height/2) whose X axis runs along model Z
        /// and whose Y axis runs along model Y. It adds no sketch or feature.
        /// </summary>
        private void createBottom(List<double> quaderData, int pos)
        {
            double width = GetUnitValue(quaderData[0] / 10.0);
            double height = GetUnitValue(quaderData[1] / 10.0);

            double extend = GetUnitValue(quaderData[2] / 10.0);

            if (extend > 0)
            {
                WorkPlane workPlane = _ComponentDefinition.WorkPlanes.AddFixed(_Geometry.CreatePoint(-width / 2.0, 0, -height / 2.0), _Geometry.CreateUnitVector(0, 0, 1), _Geometry.CreateUnitVector(0, 1, 0), true);

                switch (_CExtendOption.getExtendType(quaderData[4]))
                {
                    case ExtendType.kExtendCylChamfer:
                        break;

                    case ExtendType.kExtendEdgeChamfer:

                        break;

                    case ExtendType.kExtendEdgeFillet:

                        break;
                }

                double yb = -height / 2.0;
                Point2d pnt1 = _Geometry.CreatePoint2d(-width / 2.0, yb);
                Point2d pnt2 = _Geometry.CreatePoint2d(width / 2.0, yb + height);
            }
        }

        /// <summary>
        /// Extrudes a rectangle centred on the sketch origin into a box. The width and height at
        /// indices 0 and 1 size the rectangle, and the signed depth at index 2 picks the extrusion
        /// direction. Example: 40, 20 and 10 mm give a 4 x 2 cm rectangle extruded 1 cm. A position
        /// code at index 3 can add a bottom treatment through createBottom.
        /// </summary>
        public bool Quader(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                //skaliert die Abmaße (von mm auf cm)
                double width = matrixdata[0] / 10.0;
                width = GetUnitValue(width);
                double height = matrixdata[1] / 10.0;
                height = GetUnitValue(height);
                double depth = matrixdata[2] / 10.0;
                depth = GetUnitValue(depth);

                double base_height = depth / 2.0;
                Point basePoint = _Geometry.CreatePoint(0, 0, base_height);

                // Adds a fixed construction plane through the origin spanned by model X and Z. The
                // sketch below is placed on an origin plane by index, not on this one.
                _ComponentDefinition.WorkPlanes.AddFixed(
                    _Geometry.CreatePoint(0, 0, 0),
                    _Geometry.CreateUnitVector(1, 0, 0),
                    _Geometry.CreateUnitVector(0, 0, 1), true);

                PlanarSketch pl;

                if (iold == 1)
                    pl = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexz], false);
                else
                    pl = _ComponentDefinition.Sketches.Add(_ComponentDefinition.WorkPlanes[planexy], false);

                deferupdates(pl);

                pl.Visible = false;

                double basepoint = -height / 2.0;
                Point2d pnt1 = _Geometry.CreatePoint2d(-width / 2.0, basepoint);
                Point2d pnt2 = _Geometry.CreatePoint2d(width / 2.0, basepoint + height);

                pl.SketchLines.AddAsTwoPointRectangle(pnt1, pnt2);
                Profile sp = pl.Profiles.AddForSolid(true);

                ExtrudeDefinition extrudeDef = _ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(sp, PartFeatureOperationEnum.kNewBodyOperation);

                if (depth > 0)
                    extrudeDef.SetDistanceExtent(depth, PartFeatureExtentDirectionEnum.kPositiveExtentDirection);
                else
                    extrudeDef.SetDistanceExtent(Math.Abs(depth), PartFeatureExtentDirectionEnum.kNegativeExtentDirection);

                _ComponentDefinition.Features.ExtrudeFeatures.Add(extrudeDef);

                switch (_CExtendOption.getPosition(matrixdata[3]))
                {
                    case Extend_Position.kExtendBottom:
                        createBottom(matrixdata, 4);
                        break;

                    case Extend_Position.kExtendTop:
                        break;

                    default:
                        break;
                }

                // Reading index 7 needs at least eight values. With fewer, the lookup throws after
                // the box has been extruded, so the method returns false while the body stays in
                // the part.
                Extend_Position pl8 = _CExtendOption.getPosition(matrixdata[7]);

                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// With at least two bodies, joins the last body (1-based index Count) into the one before
        /// it (Count - 1) and does not keep the tool body, so the count drops by one. Example: with
        /// three bodies, body 3 is merged into body 2, leaving two. With fewer than two bodies
        /// nothing happens and false is returned.
        /// </summary>
        private bool boolUnion()
        {
            try
            {
                // für wenigstens 2 Körper: letzter Körper der verändert wird, die Rest kommen dazu

                if (_ComponentDefinition.SurfaceBodies.Count > 1)
                {
                    SurfaceBody oBody = _ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count - 1];

                    //combine the bodies!
                    ObjectCollection objCol = _Application.TransientObjects.CreateObjectCollection();
                    objCol.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                    _ComponentDefinition.Features.CombineFeatures.Add(oBody, objCol, PartFeatureOperationEnum.kJoinOperation, false);

                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Same pairing as boolUnion, but cuts the last body out of the one before it, so a tool
        /// body must be created directly after the body it cuts. With fewer than two bodies it
        /// returns false.
        /// </summary>
        private bool boolSubtract()
        {
            try
            {
                if (_ComponentDefinition.SurfaceBodies.Count > 1)
                {
                    SurfaceBody oBody = _ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count - 1];

                    //combine the bodies!
                    ObjectCollection objCol = _Application.TransientObjects.CreateObjectCollection();
                    objCol.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                    _ComponentDefinition.Features.CombineFeatures.Add(oBody, objCol, PartFeatureOperationEnum.kCutOperation, false);

                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Same pairing as boolUnion, keeping only the volume the last two bodies share.
        /// </summary>
        private bool boolSection()
        {
            try
            {
                if (_ComponentDefinition.SurfaceBodies.Count > 1)
                {
                    SurfaceBody oBody = _ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count - 1];

                    //combine the bodies!
                    ObjectCollection objCol = _Application.TransientObjects.CreateObjectCollection();
                    objCol.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                    _ComponentDefinition.Features.CombineFeatures.Add(oBody, objCol, PartFeatureOperationEnum.kIntersectOperation, false);

                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Moves the newest body by a free drag. The values reach AddFreeDrag unscaled, so callers
        /// pass final model values; createPolygonExtend passes its shift in the second slot.
        /// Returns false when the part has no body or the move throws.
        /// </summary>
        public bool transformMove(double dx,
            double dy,
            double dz)
        {
            try
            {
                //Achtung dz und dy sind vertauscht

                if (_ComponentDefinition.SurfaceBodies.Count > 0)
                {
                    ObjectCollection objCol = _Application.TransientObjects.CreateObjectCollection();
                    objCol.Add(_ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count]);

                    //Define the move. 
                    MoveDefinition oMoveFDef = _ComponentDefinition.Features.MoveFeatures.CreateMoveDefinition(objCol);
                    oMoveFDef.AddFreeDrag(dx, dy, dz);

                    //Create the move. 
                    _ComponentDefinition.Features.MoveFeatures.Add(oMoveFDef);

                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Delegates the CSO_TRANSFORM step to transformHelp, whose rotation scheme depends on the
        /// part_is_normal value set by CreateBody.
        /// </summary>
        public bool Transform(SolidOperation curroperation)
        {
            try
            {
                return transformHelp(curroperation);
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Trims the newest body with a plane through the point at indices 0 to 2, in millimetres,
        /// whose normal is given by indices 3 to 5. Two axes perpendicular to that normal are built
        /// from cross products and passed to AddFixed, so the normal of the work plane lies along
        /// the given one. Returns false when there is no body or the trim throws.
        /// </summary>
        public bool slice(SolidOperation curroperation)
        {
            try
            {
                List<double> matrixdata = curroperation.getDoubleData();

                if (_ComponentDefinition.SurfaceBodies.Count > 0)
                {
                    global::Inventor.Plane planeTest = _Geometry.CreatePlane(_Geometry.CreatePoint(matrixdata[0], matrixdata[1], matrixdata[2]), _Geometry.CreateVector(matrixdata[3], matrixdata[4], matrixdata[5]));

                    Vector vecZ_new = _Geometry.CreateVector(matrixdata[3], matrixdata[4], matrixdata[5]);

                    Vector vecY_new = _Geometry.CreateVector(0, 1, 0);
                    Vector vecX_new = _Geometry.CreateVector(0, 0, 1);
                    Vector cross1 = _Geometry.CreateVector(0, 0, 1);
                    // When the normal is nearly parallel to Z, with both its X and Y components
                    // below 0.015625, crossing it with vecX_new, which holds (0, 0, 1), would give
                    // almost a zero vector. vecY_new is crossed instead.
                    if (Math.Abs(vecZ_new.X) < 0.015625 && Math.Abs(vecZ_new.Y) < 0.015625)
                    {
                        cross1 = vecY_new.CrossProduct(vecZ_new);
                    }
                    else
                    {
                        cross1 = vecX_new.CrossProduct(vecZ_new);
                    }

                    // Example with normal (0, 0, 1): cross1 = (0, 1, 0) x (0, 0, 1) = (1, 0, 0),
                    // then vecY_new = (0, -1, 0) and vecX_new = (-1, 0, 0). The plane spanned by
                    // these two has normal (0, 0, -1).
                    vecY_new = cross1.CrossProduct(vecZ_new);
                    vecX_new = vecY_new.CrossProduct(vecZ_new);

                    WorkPlane wp2 = _ComponentDefinition.WorkPlanes.AddFixed(_Geometry.CreatePoint(
                      GetUnitValue(matrixdata[0] / 10.0), GetUnitValue(matrixdata[1] / 10.0), GetUnitValue(matrixdata[2] / 10.0)),
                      vecY_new.AsUnitVector(), vecX_new.AsUnitVector(), true);

                    _ComponentDefinition.Features.SplitFeatures.TrimSolid(wp2, _ComponentDefinition.SurfaceBodies[_ComponentDefinition.SurfaceBodies.Count], false);

                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion Generierung

        /// <summary>
        /// Returns the first alternate body of body 1 in a one-element list when the part has a
        /// body. With no body, or on an exception, it returns null rather than an empty list.
        /// </summary>
        public List<SurfaceBody> CreateTest()
        {
            var list = new List<SurfaceBody>();
            try
            {
                if (_ComponentDefinition.SurfaceBodies.Count > 0)
                {
                    list.Add(_ComponentDefinition.SurfaceBodies[1].get_AlternateBody(1));
                    return list;
                }

                if (_ComponentDefinition.SurfaceBodies.Count > 0)
                {
                    list.Add(_ComponentDefinition.SurfaceBodies[1].get_AlternateBody(1));
                    return list;
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Erstellt die beste Genauigkeit für den MeshGeometry3D aus den Stammdaten des Körpers
        /// </summary>
        public static double GetPrecision(SurfaceBody solid)
        {
            // Uses a quarter of the body's X extent from its range box. Example: a body 20 cm wide
            // in X gives 5, which CalculatePrecision maps to 0.08 / 2 = 0.04. The Y and Z extents
            // are not considered.
            Point minpoint = solid.RangeBox.MinPoint;
            return CalculatePrecision((solid.RangeBox.MaxPoint.X - minpoint.X) / 4.0);
        }

        /// <summary>
        /// Looks up the part document remembered in _PreviousFileName among the documents open in
        /// the application. Returns null when no name is remembered yet or when no open part has
        /// that internal name.
        /// </summary>
        private static PartDocument FindWorkDocument(global::Inventor.Application app)
        {
            if (string.IsNullOrWhiteSpace(_PreviousFileName))
                return null;

            foreach (Document doc in app.Documents)
            {
                if ((doc as PartDocument) is PartDocument part)
                {
                    if (part.InternalName == _PreviousFileName)
                        return part;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes the remembered work document without saving, if it is still open.
        /// _PreviousFileName keeps the old name, so the next application constructor finds nothing
        /// and creates a new document.
        /// </summary>
        public static void CloseWorkDocument(global::Inventor.Application app)
        {
            var normDoc = FindWorkDocument(app);
            normDoc?.Close(true);
        }
    }
}
