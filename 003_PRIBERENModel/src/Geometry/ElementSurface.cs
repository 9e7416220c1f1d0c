namespace PRIBEREN.Model.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Enums;
    using Helpers;
    using PRIBEREN.NetMath;
    using UnitVectorExtensions = Helpers.Extensions;

    /// <summary>
    /// Class that describes a collection of planar surfaces and a collection of its normals.
    /// Normals are mapped in the exact order of the PlanarSurfaces.
    /// </summary>
    public class ElementSurface
    {
        /// <summary>
        /// Tries to construct the surface from a given range of <see cref="IPlanarSurface"/>s in
        /// context of their framework.
        /// </summary>
        /// <param name="framework">The framework containing the given <paramref name="surfaces"/>.</param>
        /// <param name="surfaces">The surface pieces of this element surface.</param>
        /// <returns>A surface whith the given framework surfaces and their associated normals.</returns>
        public static ElementSurface TryCreate(IElementFramework framework, ICollection<IPlanarSurface> surfaces)
        {
            // An empty input yields null instead of a surface whose first-element accesses would
            // throw.
            if (!surfaces.Any())
            {
                return null;
            }

            try
            {
                // Normals are fetched per surface here; a PriberenException from the framework
                // turns the whole creation into null.
                return new ElementSurface(
                    surfaces.Select(s => (s, framework.GetSegmentNormals(s))));
            }
            catch (PriberenException)
            {
                return null;
            }
        }

        /// <summary> The planar surfaces along side with their normals mapped by index. </summary>
        public IReadOnlyList<(IPlanarSurface surface, IReadOnlyList<UnitVector3D>)> PlanarSurfaces { get; }

        /// <summary> If a surface, all its pieces can be combined into one. </summary>
        public bool IsSimple => PlanarSurfaces.Count == 1;

        /// <summary> If a single surface, its normal; otherwise, invalid normal. </summary>
        public UnitVector3D DistinctNormal
        {
            get
            {
                var lastNormal = UnitVector3D.Invalid;
                foreach (var tuple in PlanarSurfaces)
                {
                    var surface = tuple.Item1;
                    // The first surface seeds the comparison; each later normal must match it
                    // within 1e-4 per component tolerance of Equals.
                    if (lastNormal == UnitVector3D.Invalid)
                    {
                        lastNormal = surface.Normal;
                        continue;
                    }

                    // Any disagreement makes the surface non-uniform, reported as the invalid
                    // normal.
                    if (!lastNormal.Equals(surface.Normal, 0.0001))
                    {
                        return UnitVector3D.Invalid;
                    }
                }

                return lastNormal;
            }
        }

        public ElementSurface(IEnumerable<(IPlanarSurface, IReadOnlyList<UnitVector3D>)> surfaces)
        {
            if (surfaces == null)
            {
                throw new ArgumentNullException(nameof(surfaces));
            }

            PlanarSurfaces = surfaces.ToList();
            // Ambiguity needs a full self-match search, so it is deferred until IsTrivial is first
            // read.
            _IsAmbiguous = new Lazy<bool>(HasAmbiguousTransformation);
        }

        /// <summary>
        /// Converts the internal <see cref="PlanarSurfaces"/> to <see cref="Region3D"/> collection.
        /// </summary>
        /// <returns>The Region collection.</returns>
        public List<Region3D> GetRegions()
        {
            return PlanarSurfaces.Select(s => s.Item1.Geometry).ToList();
        }

        /// <summary>
        /// Translates the internal regions to a combined one, then compares against the other param. 
        /// </summary>
        /// <param name="other">Other surface to test.</param>
        public bool IsExternalContourSimilar(ElementSurface other)
        {
            const double TOLERANCE = 0.001;

            var mine = Helper.CombineRegions(GetRegions());
            var others = Helper.CombineRegions(other.GetRegions());
            // The first outer edge of the combined region is matched against every outer edge of
            // the other region; one hit is enough.
            var axis = mine.OuterLoop.First();

            var myAxis = new Axis(axis.StartPoint, axis.EndPoint, mine.Normal);
            foreach (var otherAxis in others.OuterLoop)
            {
                var ax = new Axis(otherAxis.StartPoint, otherAxis.EndPoint, others.Normal);
                if (Helper.AreAxesMatching(mine, myAxis, others, ax, TOLERANCE))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes an external axis and determines its outward normal by identifying the outer
        /// neighbour(s) of the containing surface.
        /// </summary>
        /// <param name="externalAxis">An axis that is located at the outer bound of this surface.</param>
        /// <returns>The normal of the axis' containing surface, taking account its outer position.</returns>
        public UnitVector3D GetSurfaceNormal(Axis externalAxis)
        {
            // An axis without side normals has no neighbour to resolve, so its own normal is
            // returned.
            if (!externalAxis.LeftNormal.HasValue && !externalAxis.RightNormal.HasValue)
            {
                return externalAxis.Normal;
            }

            var neighbour = GlassAlignment.NONE;

            foreach (var tuple in PlanarSurfaces)
            {
                if (tuple.Item1.IsNeighbour(externalAxis.AsLineSegment(), out var alignment))
                {
                    if (neighbour == GlassAlignment.NONE)
                    {
                        neighbour = alignment;
                    }
                    else if (neighbour != alignment)
                    {
                        // Neighbours on both sides mean the axis is shared between two surfaces,
                        // i.e. interior.
                        throw new Exception("externalAxis is not external");
                    }
                }
            }

            // If no surface touches the axis, NONE is passed through unchanged.
            return externalAxis.GetNeighbourSurfaceNormal(neighbour);
        }

        /// <summary>
        /// Determines if a given line lies at the outer bounds of the surface.
        /// </summary>
        /// <param name="segment">A line segment that may or may not be on the outer bounds.</param>
        /// <returns>True if the given segment is on the outer boundary; otherwise, false.</returns>
        public bool IsOuterSegment(LineSegment3D segment)
        {
            const double TOLERANCE = 1E-5;

            var neighbour = GlassAlignment.NONE;
            foreach (var tuple in PlanarSurfaces)
            {
                if (tuple.Item1.Geometry.IsNeighbour(segment, out var alignment, TOLERANCE))
                {
                    if (neighbour == GlassAlignment.NONE)
                    {
                        neighbour = alignment;
                    }
                    else if (neighbour != alignment)
                    {
                        // Touching surfaces on different sides make the segment interior.
                        return false;
                    }
                }
            }

            // A segment touching no surface is not part of the boundary.
            return neighbour != GlassAlignment.NONE;
        }

        public bool IsSimilarTo(IPlanarSurface other, double tolerance)
        {
            // Only the first surface piece is compared; other pieces are ignored.
            return this.PlanarSurfaces.First().Item1.IsSimilarTo(other, tolerance);
        }

        /// <summary>
        /// Test whether the other element surface is topologically similar to the current one.
        /// </summary>
        /// <param name="other">Other surface.</param>
        public bool IsSimilarTo(ElementSurface other, double tolerance = 1E-6)
        {
            // Differing piece counts cannot match one-to-one, so the transformation search is
            // skipped.
            if (other.PlanarSurfaces.Count != PlanarSurfaces.Count)
            {
                return false;
            }

            return this.CalculateTransformationTo(other, tolerance).Any();
        }

        /// <summary>
        /// Calculates all the possible transformations and tuple of axes for both surfaces to fit the given one,
        /// considering that there may not be a one-to-one chance of matching surfaces and axes.
        /// </summary>
        /// <param name="other">The target surface.</param>
        /// <returns>
        /// The first element of the tuple is the transformation to apply to the current instance. The
        /// second element is the first axis of this instance which is subject to the transformation above.
        /// The third element is the matching axis of the other instance.
        /// </returns>
        public IEnumerable<(Matrix3D, Axis, Axis)> CalculateTransformationTo(
            ElementSurface other,
            double tolerance)
        {
            var first = this.PlanarSurfaces.First();
            // The source reference is the first edge of the first surface's outer loop with its
            // first normal; every candidate maps this edge onto one edge of some target surface.
            var mySegment = first.Item1.Geometry.OuterLoop.First();
            var sourceAxis = new Axis(
                    mySegment.StartPoint, mySegment.EndPoint, first.Item2.First());
            foreach (var tuple in other.PlanarSurfaces)
            {
                var otherSurface = tuple.Item1;
                var otherNormals = tuple.Item2;

                // Each start index where the loops look alike gives one candidate orientation; the
                // target normal is taken at the same index.
                var indices = first.Item1.Geometry.FindSimilarStartIndices(otherSurface.Geometry, tolerance);
                foreach (var index in indices)
                {
                    var otherSegment = otherSurface.Geometry.OuterLoop[index];
                    var otherNormal = otherNormals[index];
                    var matrix = Helper.GetOrientation(
                        mySegment, sourceAxis.Normal, true, otherSegment, otherNormal, true);

                    // A candidate is kept only if every piece, not just the first, lands on a
                    // distinct target piece.
                    if (this.IsEqualTo(other, matrix, tolerance))
                    {
                        var targetAxis = new Axis(otherSegment.StartPoint, otherSegment.EndPoint, otherNormal);

                        yield return (matrix, sourceAxis, targetAxis);
                    }
                }
            }
        }

        private bool IsEqualTo(ElementSurface other, Matrix3D thisToOther, double tolerance)
        {
            // Matched targets are removed so two source pieces cannot claim the same target.
            var unvisited = other.PlanarSurfaces.ToList();

            foreach (var tuple in PlanarSurfaces)
            {
                var surface = tuple.Item1;
                var normals = tuple.Item2;
                var transformedSurface = surface.Geometry.Transformed(thisToOther);
                var transformedNormals = normals.Transformed(thisToOther).ToList();
                
                var matchingSurface = FindMatchingSurface(transformedSurface, transformedNormals, unvisited, tolerance);
                if (matchingSurface.HasValue == false)
                {
                    return false;
                }

                unvisited.Remove(matchingSurface.Value);
            }

            return true;
        }

        private (IPlanarSurface, IReadOnlyList<UnitVector3D>)? FindMatchingSurface(
            Region3D transformedSurface,
            IReadOnlyList<UnitVector3D> transformedNormals,
            List<(IPlanarSurface, IReadOnlyList<UnitVector3D>)> otherSurfaces,
            double tolerance)
        {
            if (otherSurfaces.Count <= 0)
            {
                return null;
            }

            foreach (var (otherSurface, otherNormals) in otherSurfaces)
            {
                if (AreGeometricallyEqual(transformedSurface, transformedNormals, otherSurface.Geometry, otherNormals, tolerance))
                {
                    return (otherSurface, otherNormals);
                }
            }

            return null;
        }

        private static bool AreGeometricallyEqual(
            Region3D first, IEnumerable<UnitVector3D> firstNormals,
            Region3D second, IEnumerable<UnitVector3D> secondNormals, double tolerance)
        {
            // The loops may match starting at different vertices; the returned shift realigns the
            // normals list before the per-edge comparison.
            if (!first.OuterLoop.IsGeometricallyEqual(second.OuterLoop, tolerance, out var shift))
            {
                return false;
            }

            return firstNormals.SequenceEqual(
                secondNormals.ShiftBy(shift), new VectorComparer(tolerance));
        }

        /// <summary>
        /// Calculates if the surface has ambiguous transformation. <br/>
        /// If there are more than 1 matrix for transformation, the surface is "contributing to the
        /// ambiguity".
        /// </summary>
        private bool HasAmbiguousTransformation()
        {
            // A surface always maps onto itself by identity; a second solution means a symmetry,
            // making it ambiguous. The looser 0.05 tolerance counts near-symmetries too.
            return this.CalculateTransformationTo(this, 5.0E-2).Skip(1).Any();
        }
        
        /// <summary>
        /// If the transformation to another instance, is ambiguous. <br/>
        /// Transformation being ambiguous takes in account all <see cref="PlanarSurfaces"/> entries
        /// and if each has more than one solution for transformation, even to itself, the result is
        /// false. <br/>
        /// As an example, a simple polygon that is topologically equal in all its vertices,  is
        /// ambigous. Two surfaces which share a similar shape(with different elements in each),
        /// is not.
        /// </summary>
        public bool IsTrivial => !_IsAmbiguous.Value;

        private readonly Lazy<bool> _IsAmbiguous;

        /// <summary>
        /// Retrieves the axes of all the <see cref="PlanarSurfaces"/>.
        /// </summary>
        public IEnumerable<Axis> GetAxes()
        {
            foreach (var (surface, normals) in PlanarSurfaces)
            {
                var segments = surface.Geometry.OuterLoop;
                // Zip pairs edges with normals by index and stops at the shorter sequence, so
                // extra edges or normals yield no axes.
                var axes = segments.Zip(normals, (x, y) => new Axis(x.StartPoint, x.EndPoint, y));
                foreach (var axis in axes)
                {
                    yield return axis;
                }
            }
        }
    }
}
