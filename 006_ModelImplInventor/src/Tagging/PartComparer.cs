/*
 * Decides whether two parts count as equal for tagging, first by kind and then by geometry.
 * AreEqual dispatches on the pair's kind: bar part segments, panel parts and panels each compare
 * their definitions, then hand their Inventor occurrences to a geometry test. That test rejects on
 * mass, volume, area or principal moments of inertia, though it allows two swapped moments. It
 * then unions each occurrence's bodies into transient B-rep copies, asks Inventor for identical
 * bodies and refuses a match that needs a mirror. All number comparisons go through
 * ApproximatelyEqualAbsRel.
 */
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms.Tagging;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor.Tagging
{
    /// <summary>
    /// Implementation of IPartComparer
    /// </summary>
    public class PartComparer : IPartComparer
    {
        /// <summary>
        /// Kinds are tried in the order segment, panel part, panel. A part implementing several of
        /// these interfaces is compared by the first one both parts share. Two parts of different
        /// kinds, or of no known kind, are never equal.
        /// </summary>
        public bool AreEqual(IPart part1, IPart part2)
        {
            if (part1 is IBarPartSegment segment1 && part2 is IBarPartSegment segment2)
            {
                return AreEqual(segment1, segment2);
            }

            if (part1 is IPanelPart npanel1 && part2 is IPanelPart npanel2)
            {
                return AreEqual(npanel1, npanel2);
            }

            if (part1 is IPanel panel1 && part2 is IPanel panel2)
            {
                return AreEqual(panel1, panel2);
            }

            return false;
        }
        
        private bool AreEqual(IPanel panel1, IPanel panel2)
        {
            if (!panel1.Definition.IsEqualTo(panel2.Definition))
            {
                return false;
            }

            return AreEqual(ComponentHelper.GetNativeObjectOrProxy(panel1), ComponentHelper.GetNativeObjectOrProxy(panel2));
        }


        private bool AreEqual(IBarPartSegment segment1, IBarPartSegment segment2)
        {
            // Differing profile keys end the test. When both keys are null, the parts have no
            // profile and must share the same definition id instead; equal non-null keys let the
            // profile stand for the definition.
            if (segment1.Definition.ProfileDefinitionKey != segment2.Definition.ProfileDefinitionKey)
            {
                return false;
            }
            if (segment1.Definition.ProfileDefinitionKey == null && segment2.Definition.ProfileDefinitionKey == null)
            {
                // If both parts are without profile
                if (segment1.Definition.Id != segment2.Definition.Id)
                {
                    return false;
                }
            }
            else if (segment1.Definition.ProfileDefinitionKey != null && segment2.Definition.ProfileDefinitionKey != null)
            {
                // If both parts are with profile, then compare only profile's ids
            }
            else
            {
                // If one part is with and other without profile
                return false;
            }

            // Cut lengths use the default tolerances: 1000.0 and 1000.000005 differ by 5e-6, which
            // is within 1000 × 1e-8 = 1e-5, so they match.
            if (!ApproximatelyEqualAbsRel(segment1.CutLength.Value, segment2.CutLength.Value))
            {
                return false;
            }

            return AreEqual(ComponentHelper.GetNativeObjectOrProxy(segment1), ComponentHelper.GetNativeObjectOrProxy(segment2));
        }

        public bool AreEqual(IPanelPart part1, IPanelPart part2)
        {
            if (!part1.Definition.IsEqualTo(part2.Definition))
            {
                return false;
            }

            return AreEqual(ComponentHelper.GetNativeObjectOrProxy(part1), ComponentHelper.GetNativeObjectOrProxy(part2));
        }

        private bool AreEqual(ComponentOccurrence occurence1, ComponentOccurrence occurence2)
        {
            // Mass properties are invariant against rotation and translation. (So most of tests in this function are not sufficient yet.)

            MassProperties massProp1 = occurence1.MassProperties;
            MassProperties massProp2 = occurence2.MassProperties;

            // The scalar checks come first, so parts that differ in mass, volume, area or moments
            // are rejected before any B-rep copy, union or identical-body search.
            if (!ApproximatelyEqualAbsRel(massProp1.Mass, massProp2.Mass))
            {
                return false;
            }

            if (!ApproximatelyEqualAbsRel(massProp1.Volume, massProp2.Volume))
            {
                return false;
            }

            if (!ApproximatelyEqualAbsRel(massProp1.Area, massProp2.Area))
            {
                return false;
            }

            // Principal moments are compared position by position; a mismatch is still accepted
            // when CheckForFlippedCoordinateSystem finds exactly two of them swapped.
            massProp1.PrincipalMomentsOfInertia(out double Ixx_1_p, out double Iyy_1_p, out double Izz_1_p);
            massProp2.PrincipalMomentsOfInertia(out double Ixx_2_p, out double Iyy_2_p, out double Izz_2_p);
            if (!ApproximatelyEqualAbsRel(Ixx_1_p, Ixx_2_p) || !ApproximatelyEqualAbsRel(Iyy_1_p, Iyy_2_p) || !ApproximatelyEqualAbsRel(Izz_1_p, Izz_2_p))
            {
                // But moments of inertia may change if one swap the x- and the y- or z-axis. (CheckForFlippedCoordinateSystem recognizes that and accepts such bodies.)
                if (!CheckForFlippedCoordinateSystem(Ixx_1_p, Iyy_1_p, Izz_1_p, Ixx_2_p, Iyy_2_p, Izz_2_p))
                {
                    return false;
                }
            }
            if (!TestForIdenticalBodies(occurence1, occurence2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when exactly two of the three principal moments differ and those two
        /// equal each other crosswise. For example, (1, 2, 3) against (2, 1, 3) differs at
        /// positions 0 and 1, where 1 matches 1 and 2 matches 2, so the result is true. (1, 2, 3)
        /// against (2, 3, 1) differs at all three positions, so the result is false.
        /// </summary>
        private static bool CheckForFlippedCoordinateSystem(double Ixx_1_p, double Iyy_1_p, double Izz_1_p, 
            double Ixx_2_p, double Iyy_2_p, double Izz_2_p)
        {
            List<double> values_1 = new List<double>() { Ixx_1_p, Iyy_1_p, Izz_1_p };
            List<double> values_2 = new List<double>() { Ixx_2_p, Iyy_2_p, Izz_2_p };

            // if one swaps the x- or y- axis, the first or the second moment of inertia are interchanged.
            List<int> nChanged = new List<int>();
            for (int n = 0; n < 3; n++)
            {
                if (!ApproximatelyEqualAbsRel(values_1[n], values_2[n]))
                {
                    nChanged.Add(n);
                }
            }
            if (nChanged.Count == 2 && ApproximatelyEqualAbsRel(values_1[nChanged[0]], values_2[nChanged[1]]) && ApproximatelyEqualAbsRel(values_1[nChanged[1]], values_2[nChanged[0]]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Occurrences that differ in their count of direct bodies or of sub-occurrences are
        /// rejected before any B-rep copy is made.
        /// </summary>
        private static bool TestForIdenticalBodies(ComponentOccurrence occurence1, ComponentOccurrence occurence2)
        {
            // Combined body has union of both surface bodies.
            if (occurence1.SurfaceBodies.Count != occurence2.SurfaceBodies.Count || occurence1.SubOccurrences.Count != occurence2.SubOccurrences.Count) // Both occurrences contains (a) surface bodies and (b) several sub-Instances, with equally many surface bodies.
            {
                return false; // Differents from comparing occurence sets.
            }

            var application = occurence1.Application as Application; // Both are the same object
            var surfaceBodies = application.TransientObjects.CreateObjectCollection(Type.Missing);
            SurfaceBody unionBody1 = null;
            int numCount2ndStart = 0; // Number of surface bodies of the first occurrence.
            if (!CollectSurfaceBody(in occurence1, ref unionBody1, surfaceBodies)) // unionBody1 contains the union of (a) occurrence1.SurfaceBodies or (b) all surface bodies in occurrence1.SubOccurrences. 
            {
                return false;
            }

            // Both occurrences collect into the same collection, so a final count of twice this
            // value shows the second occurrence added as many bodies as the first; with 3 bodies,
            // the total must be 6.
            numCount2ndStart = surfaceBodies.Count; // Should be equal to occurrence1.SurfaceBodies.Count or all surface bodies in occurrence1.SubOccurrences.

            SurfaceBody unionBody2 = null; ;
            if (!CollectSurfaceBody(in occurence2, ref unionBody2, surfaceBodies))
            {
                return false;
            }

            if (surfaceBodies.Count != 2* numCount2ndStart)
            {
                return false;
            }

            // The two union bodies go to GetIdenticalBodies with this tolerance in an options map;
            // each entry of the result is read as a collection of NameValueMaps holding bodies and
            // matrices.
            NameValueMap options = application.TransientObjects.CreateNameValueMap();
            options.Add("Tolerance", 1e-7);

            ObjectCollection collectionOfPartCollections = application.TransientObjects.CreateObjectCollection(Type.Missing);
            collectionOfPartCollections.Add(unionBody1);
            collectionOfPartCollections.Add(unionBody2);
            ObjectCollection listOfbodyCollection = application.TransientBRep.GetIdenticalBodies(collectionOfPartCollections, options);
            int minNumber = 1;
            int numberOfIdenticalBodyCollections = listOfbodyCollection.Count;
            if (numberOfIdenticalBodyCollections < minNumber) // None of identical body collection (should be more than one.)
            {
                return false;
            }
            // Exactly one group means the two union bodies were matched together. The match is
            // still refused if any matrix in the group is a reflection, since a mirrored part is
            // not the same part. Zero groups, or more than one, mean there is no single match.
            if (numberOfIdenticalBodyCollections == minNumber) // Just one identical body collection.
            {
                foreach (var part in listOfbodyCollection)
                {
                   if (InvolvesReflection((ObjectCollection) part))
                   {
                        return false;
                   }
                }
                return true;
            }

            return false; // maybe more than two sets. (i.e e.g. 2 identical parts in 3 different bodies.)
        }

        /// <summary>
        /// Builds one union body for an occurrence and appends body copies to the shared
        /// collection, which serves only for counting. With direct bodies, only the first one is
        /// copied (Inventor collections start at 1). Without direct bodies, each sub-occurrence
        /// holding exactly one body is copied, moved by its own transformation and unioned into the
        /// first copy; sub-occurrences with any other body count are skipped. Returns false when
        /// there are neither bodies nor sub-occurrences, or when no union body with faces results.
        /// </summary>
        static private bool CollectSurfaceBody(in ComponentOccurrence occurence, ref SurfaceBody unionBody, ObjectCollection surfaceBodies)
        {
            // Union all surface bodies of present occurrences

            Application application = occurence.Application as Application;

            if (occurence.SurfaceBodies.Count ==0)
            {
                if (occurence.SubOccurrences.Count >0)
                {
                    int countunionBody = 0;
                    foreach (ComponentOccurrence subOccurrece in occurence.SubOccurrences)
                    {
                        if (subOccurrece.SurfaceBodies.Count ==1)
                        {
                            if (countunionBody ==0)
                            {
                                unionBody = application.TransientBRep.Copy(subOccurrece.SurfaceBodies[1]);
                                var trans = subOccurrece.Transformation;
                                application.TransientBRep.Transform(unionBody, trans);
                                ++countunionBody;
                            } else
                            {
                                var body = application.TransientBRep.Copy(subOccurrece.SurfaceBodies[1]);
                                var trans = subOccurrece.Transformation;
                                application.TransientBRep.Transform(body, trans);
                                application.TransientBRep.DoBoolean(unionBody, body, BooleanTypeEnum.kBooleanTypeUnion);

                            }
                            surfaceBodies.Add(application.TransientBRep.Copy(subOccurrece.SurfaceBodies[1]));

                        }
                    }
                } else
                {
                    return false;
                }
            } else
            {
                unionBody = application.TransientBRep.Copy(occurence.SurfaceBodies[1]); // assumed to has only one surface body
                surfaceBodies.Add(application.TransientBRep.Copy(occurence.SurfaceBodies[1]));
            }
            if (unionBody == null || unionBody.Faces.Count == 0)
            {
                return false;
            }
            return true;
        }
 
        /// <summary>
        /// Returns true if any matrix in any map is a reflection. A matrix counts as one when x × y
        /// differs from its z axis by more than 1e-4 and the triple product (x × y) · z is about
        /// −1. A right-handed frame gives +1, with z equal to x × y.
        /// </summary>
        private static bool InvolvesReflection(ObjectCollection objectCollection)
        {
            bool reflection = false;
            foreach (NameValueMap nameValueMap in objectCollection)
            {
                if (nameValueMap is not null)
                {
                    foreach (object item in nameValueMap)
                    {
                        if (item is global::Inventor.SurfaceBody surfaceBody)
                        {
                            var faceOfsurface = surfaceBody.Faces.Count;
                        }

                        if (item is global::Inventor.Matrix matrix)
                        {
                            matrix.GetCoordinateSystem(out global::Inventor.Point origin, out global::Inventor.Vector xVector, out global::Inventor.Vector yVector, out global::Inventor.Vector zVector);
                            Vector3D xAxis = new Vector3D(xVector.X, xVector.Y, xVector.Z);
                            Vector3D yAxis = new Vector3D(yVector.X, yVector.Y, yVector.Z);
                            Vector3D zAxis = new Vector3D(zVector.X, zVector.Y, zVector.Z);
                            Vector3D xAxis_x_yAxis = xAxis.VectorProduct(yAxis);
                            double determinant = xAxis_x_yAxis.ScalarProduct(zAxis);
                            var tolVector = 1e-4; // 0.1 micron
                            if (!xAxis_x_yAxis.Equals(zAxis, tolVector) && ApproximatelyEqualAbsRel(determinant, -1))
                            {
                                reflection = true;
                            }
                        }
                    }
                }
            }
            if (reflection)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///  https://floating-point-gui.de/errors/comparison/
        /// </summary>
        static public bool ApproximatelyEqualAbsRel(double a, double b, double absEpsilon = 1e-10, double relEpsilon = 1e-8)
        {
            // The absolute test handles values near zero, where a relative bound would shrink to
            // nothing: 1e-11 and 2e-11 differ by 1e-11 ≤ 1e-10, so they match. Larger values use
            // the relative bound: 1e8 and 1e8 + 0.5 differ by 0.5 ≤ 1e8 × 1e-8 = 1, so they match
            // too.
            double absDiff = Math.Abs(a - b);
            if (absDiff <= absEpsilon)
            {
                return true;
            }

            return absDiff <= Math.Max(Math.Abs(a), Math.Abs(b)) * relEpsilon;
        }
    }
}
