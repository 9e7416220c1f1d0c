/*
 * Supplies Inventor-specific model data for bar segments. It extends the machinings of the base
 * requester with hole and extrude features from the related assembly definitions that involve the
 * segment's part document, converting them to export data. Inventor lengths are in centimetres and
 * are multiplied by 10 to get millimetres. It also reads local bounding boxes by briefly resetting
 * the occurrence transform, and it reads weight and visibility from the native objects. For a
 * machining at a bar end, it picks the end plane from the body's planar faces.
 */
namespace Model.Impl.Inventor.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Inventor;
    using PlatformObjects;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.Model.Definitions.Properties;
    using PRIBEREN.Model.Helpers;
    using PRIBEREN.Model.Machinings.Data;
    using PRIBEREN.NetMath;
    using Machinings;
    using Helpers;

    using Point3D = PRIBEREN.NetMath.Point3D;

    public class ModelRequesterInv : ModelRequester
    {
        /// <summary>
        /// Takes the direction from the first cylindrical face's axis, and its length from the hole
        /// depth times 10, or 100 for a through-all hole. Each hole centre point gives one export
        /// entry running from the scaled point to that point minus the direction. For example, a
        /// depth of 2.5 gives a length of 25.
        /// </summary>
        private static List<MachiningExportData> CreateExportData(global::Inventor.HoleFeature feature)
        {
            var result = new List<MachiningExportData>();
            var faces = feature.Faces;
            Vector faceNormal = null;

            foreach (Face item in faces)
            {
                var cylider = item.Geometry as Cylinder;

                if (cylider != null)
                {
                    faceNormal = cylider.AxisVector.AsVector();

                    if (feature.ExtentType == PartFeatureExtentEnum.kThroughAllExtent)
                    {
                        faceNormal.ScaleBy(100);
                        break;
                    }
                    faceNormal.ScaleBy(feature.Depth * 10);
                    break;
                }
            }

            foreach (SketchPoint item in feature.HoleCenterPoints)
            {
                PRIBEREN.NetMath.Point3D scaledPoint = new Point3D(item.Geometry3d.X, item.Geometry3d.Y, item.Geometry3d.Z);
                // Scaling by 10 converts centimetres to millimetres; for example, the point (1, 2,
                // 0) becomes (10, 20, 0). The direction vector is already in these units, so it is
                // not scaled again.
                scaledPoint.Transform(Matrix3D.CreateScaling(10));
                // Subtracting the vector makes the hole run against the cylinder's axis direction.
                PRIBEREN.NetMath.Point3D scaledPointEnd = new Point3D(scaledPoint.X - faceNormal.X, scaledPoint.Y - faceNormal.Y, scaledPoint.Z - faceNormal.Z);
                PRIBEREN.NetMath.LineSegment3D line = new PRIBEREN.NetMath.LineSegment3D(scaledPoint, scaledPointEnd);
                // The diameter is converted the same way, so 0.8 becomes 8.
                HoleMachiningExportData data = new HoleMachiningExportData(scaledPoint, scaledPointEnd, new Millimeter(feature.HoleDiameter._Value * 10));
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Handles only single-profile extrudes and returns null for any other profile count, which
        /// GetMachinings then skips. The profile is converted in sketch space, and its points are
        /// moved into model space. The bottom point is pushed back along the sketch normal by the
        /// extent, and the result is then scaled by 10.
        /// </summary>
        private static List<MachiningExportData> CreateExportData(global::Inventor.ExtrudeFeature feature)
        {
            var profile = feature.Profile;

            if (profile.Count != 1)
            {
                return null;
            }
            // Inventor collections start at index 1, so this reads the only profile entry.
            var parent = profile[1].Parent.Parent as PlanarSketch;

            var transfrom = GeometryFactory.Create(parent.SketchToModelTransform);
            var list = CreateExportData(GeometryFactory.Create(profile[1]));

            UnitVector faceNormal = parent.PlanarEntityGeometry.Normal;

            // An extent that is not a distance extent and not through-all leaves the depth at 0.
            double dist = 0;

            if (feature.ExtentType != PartFeatureExtentEnum.kThroughAllExtent)
            {
                DistanceExtent disExtent = feature.Extent as DistanceExtent;
                if (disExtent != null)
                    dist = disExtent.Distance.ModelValue;
            }
            else
            {
                // The depth is subtracted before the ×10 scaling below, so this value, like a
                // distance of 2 that becomes 20, ends up ten times larger.
                dist = 100;
            }

            var result = new List<MachiningExportData>();
            // Only rectangular pockets and slotted holes are carried over; any other export type
            // from the profile is dropped.
            foreach (MachiningExportData item in list)
            {
                if (item is RectangularPocketExportData)
                {
                    var data = item as RectangularPocketExportData;
                    var top = data.CenterPointTop.Transformed(transfrom);
                    var bottom = data.CenterPointBottom.Transformed(transfrom);
                    var start = data.StartPointTop.Transformed(transfrom);

                    // Only the bottom centre is moved, against the sketch normal; the top and
                    // start points stay on the sketch plane.
                    bottom = (bottom.AsVector() - new Vector3D(faceNormal.X * dist, faceNormal.Y * dist, faceNormal.Z * dist)).AsPoint();

                    var scaling = Matrix3D.CreateScaling(10);
                    top.Transform(scaling);
                    bottom.Transform(scaling);
                    start.Transform(scaling);
                    RectangularPocketExportData rectMachining = new RectangularPocketExportData(top, bottom, start, data.Width, data.Height, data.CornerRadius);
                    result.Add(rectMachining);
                }
                else if(item is SlottedHoleExportData)
                {
                    var data = item as SlottedHoleExportData;

                    var top = data.CenterPointTop.Transformed(transfrom);
                    var bottom = data.CenterPointBottom.Transformed(transfrom);
                    var start = data.StartPointTop.Transformed(transfrom);

                    bottom = (bottom.AsVector() - new Vector3D(faceNormal.X * dist, faceNormal.Y * dist, faceNormal.Z * dist)).AsPoint();

                    var scaling = Matrix3D.CreateScaling(10);
                    top.Transform(scaling);
                    bottom.Transform(scaling);
                    start.Transform(scaling);
                    SlottedHoleExportData slottedHoleMachining = new SlottedHoleExportData(top, bottom, start, data.Width, data.Height);
                    result.Add(slottedHoleMachining);
                }
            }

            return result;
        }

        /// <summary>
        /// Dispatches on the runtime feature type; any feature that is neither a hole nor an
        /// extrude yields null.
        /// </summary>
        private static List<MachiningExportData> CreateExportData(global::Inventor.PartFeature feature)
        {
            if (feature is HoleFeature holeFeature)
            {
                return CreateExportData(holeFeature);
            }

            if (feature is ExtrudeFeature extrudeFeature)
            {
                return CreateExportData(extrudeFeature);
            }

            return null;
        }

        /// <summary>
        /// Collects hole and extrude features from the definition of the segment's bar parent and
        /// from the current facade's definition. It keeps those with a participant that references
        /// the same document as the segment's occurrence. It returns null when the occurrence or
        /// its surface bodies cannot be resolved.
        /// </summary>
        private static List<global::Inventor.PartFeature> GetAffectedByFeatures(IBarPartSegment part)
        {
            PRIBEREN.Model.IElement emptyElem = part.Bar.Parent;
            IFacadeRef curIInstRef;
            curIInstRef = ModelHelper.__CurrentObject_DoNotUseIt as IFacadeRef;
            IElementRef curIInstanceRef;
            // The context is the element's first reference inside the current facade, and it falls
            // back to the current object when there is no facade or no reference.
            curIInstanceRef = curIInstRef!=null? curIInstRef.GetFirstRefOf(emptyElem): null;
            curIInstanceRef = curIInstanceRef??ModelHelper.__CurrentObject_DoNotUseIt;

            ComponentOccurrence segmentOccurence = ComponentHelper.GetNativeObjectOrProxy(curIInstanceRef, part);
            if (segmentOccurence?.SurfaceBodies == null)
            {
                return null;
            }

            List<ExtrudeFeature> ExtrudeFeatureList = new List<ExtrudeFeature>();
            List<HoleFeature> HoleFeatureList = new List<HoleFeature>();

            if (ComponentHelper.NativeDefinition(emptyElem) is AssemblyComponentDefinition compDef)
            {
                foreach (ExtrudeFeature feature in compDef.Features.ExtrudeFeatures)
                {
                    ExtrudeFeatureList.Add(feature);
                }
                foreach (HoleFeature feature in compDef.Features.HoleFeatures)
                {
                    HoleFeatureList.Add(feature);
                }
            }

            if ((curIInstRef != null ? ComponentHelper.NativeDefinition(curIInstRef) : null) is AssemblyComponentDefinition compDef2)
            {
                foreach (ExtrudeFeature feature in compDef2.Features.ExtrudeFeatures)
                {
                    ExtrudeFeatureList.Add(feature);
                }
                foreach (HoleFeature feature in compDef2.Features.HoleFeatures)
                {
                    HoleFeatureList.Add(feature);
                }
            }

            List<global::Inventor.PartFeature> featureList = new List<global::Inventor.PartFeature>();

            foreach (HoleFeature item in HoleFeatureList)
            {
                foreach (ComponentOccurrence occ in item.Participants)
                {
                    // The match is on the referenced document descriptor rather than on the
                    // occurrence itself, so any occurrence of the same part document qualifies.
                    if (occ.ReferencedDocumentDescriptor == segmentOccurence.ReferencedDocumentDescriptor)
                    {
                        featureList.Add(item);
                        // Stopping at the first matching participant adds a feature at most once
                        // per pass.
                        break;
                    }
                }
            }

            foreach (ExtrudeFeature item in ExtrudeFeatureList)
            {
                foreach (ComponentOccurrence occ in item.Participants)
                {
                    if (occ.ReferencedDocumentDescriptor == segmentOccurence.ReferencedDocumentDescriptor)
                    {
                        featureList.Add(item);
                        break;
                    }
                }
            }

            return featureList;
        }

        /// <summary>
        /// The base machinings come first, followed by hole features and then extrude features. A
        /// null feature list counts as empty, and features that cannot be converted are skipped.
        /// </summary>
        public override System.Collections.Generic.List<PRIBEREN.Model.Machinings.Data.MachiningExportData> GetMachinings(IBarPartSegment part)
        {
            var partMachinings = base.GetMachinings(part);
            foreach (var item in GetAffectedByFeatures(part) ?? new List<global::Inventor.PartFeature>())
            {
                var otherMachinings = CreateExportData(item);
                if (otherMachinings != null)
                {
                    partMachinings.AddRange(otherMachinings);
                }
            }

            return partMachinings;
        }

        public override (BBox3D, Matrix3D) GetBBox3D(IBarPartSegment barPartSegment)
        {
            var occurence = barPartSegment.GetNativeObjectOrProxy();
            var app = occurence.Application as global::Inventor.Application;

            // The copy keeps the original placement, which is restored below and returned with the
            // box.
            var mat = occurence.Transformation.Copy();
            // CreateMatrix gives an identity matrix, so the range box is read in the occurrence's
            // own frame rather than the assembly frame.
            occurence.Transformation = app.TransientGeometry.CreateMatrix();

            var rangeBox = occurence.RangeBox;
            var bBox3D = new BBox3D();
            bBox3D.Add(rangeBox.MinPoint.Create());
            bBox3D.Add(rangeBox.MaxPoint.Create());
            occurence.Transformation = mat;

            return (bBox3D, mat.Create());
        }

        /// <summary>
        /// Reads the mass from the native object's mass properties and wraps the number as it is.
        /// </summary>
        public static Kilogramm GetWeight(IInstanceRef instance)
        {
            var nativeObject = instance.GetNativeObjectOrProxy();

            return new Kilogramm(nativeObject.MassProperties.Mass);
        }

        public override Kilogramm GetWeight(IInstance instance) => GetWeight(instance as IInstanceRef);

        /// <summary>
        /// A segment is visible when its occurrence (or proxy) in the context is.
        /// </summary>
        public override bool IsVisible(IBarPartSegment segment, IElementRef context)
            => context.GetNativeObjectOrProxy(segment)?.Visible ?? false;

        /// <summary>
        /// Reads the attribute set from the native face behind the proxy; a face without one gives
        /// null.
        /// </summary>
        public static PanelEdgeID GetPanelEdgeId(global::Inventor.FaceProxy face)
        {
            var attribSet = face.NativeObject.GetGenData();
            return attribSet == null ? null : PanelEdgeID.Get(attribSet);
        }

        /// <summary>
        /// Throws unless the owner is a bar segment and the position is the start or end. It keeps
        /// the body's planar faces that are not perpendicular to the local Z axis, and returns the
        /// plane of the face furthest along Z for the start or the lowest face for the end.
        /// </summary>
        protected override PRIBEREN.NetMath.Plane GetCutPlane(PRIBEREN.Model.Machinings.IMachining machining)
        {
            var seg = machining.Owner as IBarPartSegment;

            if (seg == null)
            {
                throw new InvalidOperationException("owner of machining has to be a bar part");
            }

            if (machining.Position != AxisPointType.Start && machining.Position != AxisPointType.End)
            {
                throw new InvalidOperationException("machining has to be at start or end");
            }

            var occurence = (seg?.PlatformObject as InvBarPartSegmentOccurence);
            var body = occurence.SurfaceBody;

            var dir = machining.Position == AxisPointType.Start ? new UnitVector3D(0, 0, 1) : new UnitVector3D(0, 0, -1);

            // Because the absolute value of the dot product is used, dir only chooses the axis,
            // and tilted faces pass as well. For example, a normal of (0, 0.6, 0.8) gives 0.8 and
            // is kept.
            var faces = body.Faces.OfType<Face>().Where(face =>
            {
                if (!(face.Geometry is global::Inventor.Plane bodyPlane))
                {
                    return false;
                }

                var faceDir = bodyPlane.Normal.Create();

                return Math.Abs(faceDir.ScalarProduct(dir)) > 1e-6;
            }).Select(face => (face, GetBBox3D(face)));

            double MinZ((global::Inventor.Face face, BBox3D bbox) x) => x.bbox.Min.Z;
            double MaxZ((global::Inventor.Face face, BBox3D bbox) x) => x.bbox.Max.Z;

            global::Inventor.Face targetFace;
            if (machining.Position == AxisPointType.Start)
            {
                // Sorting by the top of each box and taking the last entry selects the face whose
                // highest vertex has the greatest Z.
                targetFace = faces.OrderBy(MaxZ).Last().face;
            }
            else
            {
                targetFace = faces.OrderBy(MinZ).First().face;
            }

            return (targetFace.Geometry as global::Inventor.Plane).Create();
        }

        /// <summary>
        /// The box covers only the face's vertices, so an arc edge that bulges past them is not
        /// included.
        /// </summary>
        private BBox3D GetBBox3D(global::Inventor.Face f)
        {
            var bbox = new BBox3D();

            foreach (global::Inventor.Vertex v in f.Vertices)
            {
                bbox.Add(v.Create());
            }

            return bbox;
        }
    }
}
