/*
 * Builds parametric cross-section profiles in two ways. From a type and subtype, it creates a
 * default instance and copies in parameter values whose names match. From raw 2D geometry, it
 * reduces the segment list to its ordered runtime types and tries each known pattern in table
 * order. CreateDefaultProfile is the common start for CreateProfile and Convert, and returns null
 * where a type lacks the requested subtype; GetSubTypes lists the subtypes each type has.
 * Recognition hands a matching segment list to the profile class's own TryCreate and keeps the
 * first result that passes Validate. For bar definitions it also requires one part, one profile
 * and an insert point that lies on one of the profile's insertion points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    public static class ParametricProfileGenerator
    {
        #region sub types
        /// <summary>
        /// Shared read-only subtype lists returned by GetSubTypes, so callers receive the same
        /// instances on every call.
        /// </summary>
        private static readonly IReadOnlyList<ParametricProfileSubType> _SubTypeRounded
            = new List<ParametricProfileSubType>() { ParametricProfileSubType.Rounded };
        private static readonly IReadOnlyList<ParametricProfileSubType> _SubTypeSharp
            = new List<ParametricProfileSubType>() { ParametricProfileSubType.Sharp };
        private static readonly IReadOnlyList<ParametricProfileSubType> _SubTypeSharpRounded
            = new List<ParametricProfileSubType>() { ParametricProfileSubType.Rounded, ParametricProfileSubType.Sharp};
        
        #endregion

        #region patterns
        /// <summary>
        /// Recognition table, scanned top to bottom by TryCreateProfileDefinition. Each entry pairs
        /// a profile class's segment-type pattern with the type and subtype to try. Rounded entries
        /// come before sharp ones for each type, so if both patterns match the same geometry and
        /// both results validate, the rounded profile is returned. Round profiles appear only as
        /// Rounded and the two-chamber rectangle only as Sharp, as in GetSubTypes.
        /// </summary>
        private static readonly IReadOnlyList<Tuple<IReadOnlyList<Type>, ParametricProfileType, ParametricProfileSubType>> _ProfilePatterns =
            new List<Tuple<IReadOnlyList<Type>, ParametricProfileType, ParametricProfileSubType>>()
            {
                Tuple.Create(ParametricProfiles.IProfileRounded.Pattern, ParametricProfileType.I, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.IProfileSharp.Pattern, ParametricProfileType.I, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.LProfileRounded.Pattern, ParametricProfileType.L, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.LProfileSharp.Pattern, ParametricProfileType.L, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.TProfileRounded.Pattern, ParametricProfileType.T, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.TProfileSharp.Pattern, ParametricProfileType.T, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.UProfileRounded.Pattern, ParametricProfileType.U, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.UProfileSharp.Pattern, ParametricProfileType.U, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.ZProfileRounded.Pattern, ParametricProfileType.Z, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.ZProfileSharp.Pattern, ParametricProfileType.Z, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.RectangleFilledProfileRounded.Pattern, ParametricProfileType.RectangleFilled, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.RectangleFilledProfileSharp.Pattern, ParametricProfileType.RectangleFilled, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.RectangleHollowProfileRounded.Pattern, ParametricProfileType.RectangleHollow, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.RectangleHollowProfileSharp.Pattern, ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.RectangleTwoChamberProfile.Pattern, ParametricProfileType.RectangleTwoChamber, ParametricProfileSubType.Sharp)
                ,Tuple.Create(ParametricProfiles.RoundFilledProfile.Pattern, ParametricProfileType.RoundFilled, ParametricProfileSubType.Rounded)
                ,Tuple.Create(ParametricProfiles.RoundHollowProfile.Pattern, ParametricProfileType.RoundHollow, ParametricProfileSubType.Rounded)
            };
        #endregion

        /// <summary>
        ///     creates a parametric profile with default parameter values from given type
        ///     null if combination of type and subtype is not valid
        /// </summary>
        public static ParametricProfile CreateDefaultProfile(ParametricProfileType type, ParametricProfileSubType subType)
        {
            // Dispatch on subtype first. An unknown subtype throws, while a known subtype that the
            // type lacks yields null from the helpers: RoundFilled with Sharp, for example, falls
            // to the default case of GetSharpProfile.
            switch (subType)
            {
                case ParametricProfileSubType.Rounded:
                    return GetRoundedProfile(type);
                case ParametricProfileSubType.Sharp:
                    return GetSharpProfile(type);
                default:
                    throw new ArgumentException($"Unknown profile sub type: {subType}");
            }
        }

        /// <summary>
        /// Default instances for the sharp subtype; RoundFilled and RoundHollow have no sharp form
        /// and return null.
        /// </summary>
        private static ParametricProfile GetSharpProfile(ParametricProfileType type)
        {
            switch (type)
            {
                case ParametricProfileType.I:
                    return new ParametricProfiles.IProfileSharp();
                case ParametricProfileType.L:
                    return new ParametricProfiles.LProfileSharp();
                case ParametricProfileType.T:
                    return new ParametricProfiles.TProfileSharp();
                case ParametricProfileType.U:
                    return new ParametricProfiles.UProfileSharp();
                case ParametricProfileType.Z:
                    return new ParametricProfiles.ZProfileSharp();
                case ParametricProfileType.RectangleFilled:
                    return new ParametricProfiles.RectangleFilledProfileSharp();
                case ParametricProfileType.RectangleHollow:
                    return new ParametricProfiles.RectangleHollowProfileSharp();
                case ParametricProfileType.RectangleTwoChamber:
                    return new ParametricProfiles.RectangleTwoChamberProfile();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Default instances for the rounded subtype; RectangleTwoChamber has no rounded form and
        /// returns null.
        /// </summary>
        private static ParametricProfile GetRoundedProfile(ParametricProfileType type)
        {
            switch (type)
            {
                case ParametricProfileType.I:
                    return new ParametricProfiles.IProfileRounded();
                case ParametricProfileType.L:
                    return new ParametricProfiles.LProfileRounded();
                case ParametricProfileType.T:
                    return new ParametricProfiles.TProfileRounded();
                case ParametricProfileType.U:
                    return new ParametricProfiles.UProfileRounded();
                case ParametricProfileType.Z:
                    return new ParametricProfiles.ZProfileRounded();
                case ParametricProfileType.RectangleFilled:
                    return new ParametricProfiles.RectangleFilledProfileRounded();
                case ParametricProfileType.RectangleHollow:
                    return new ParametricProfiles.RectangleHollowProfileRounded();
                case ParametricProfileType.RoundFilled:
                    return new ParametricProfiles.RoundFilledProfile();
                case ParametricProfileType.RoundHollow:
                    return new ParametricProfiles.RoundHollowProfile();
                default:
                    return null;
            }
        }

        /// <summary>
        ///     creates a profile with valid parameter values using the default profile as base and
        ///     replacing all common parameter values
        /// </summary>
        public static ParametricProfile CreateProfile(ParametricProfileType type, ParametricProfileSubType subType,
            IReadOnlyCollection<ParametricProfileParameter> parameters)
        {
            // A null here means the type has no such subtype; this method throws in that case,
            // whereas Convert returns null.
            var profile = CreateDefaultProfile(type, subType);
            if (profile == null)
            {
                throw new ArgumentException("invalid combination of type and subtype");
            }

            // Only names the profile already has are copied and other parameters are skipped. If a
            // name occurs twice, the later value is the one kept. A null collection throws at the
            // loop.
            foreach (var parameter in parameters)
            {
                if (profile.HasParameter(parameter.Name))
                {
                    profile.SetValue(parameter.Name, parameter.Value);
                }
            }
            return profile;
        }

        /// <summary>
        ///     converts profile to given subtype by gettting a default profile of that subtype and replace all common
        ///     property values
        ///     may return invalid values if <code>defaultIfInvalid</code> is false
        ///     null if profile can not be converted to subType
        /// </summary>
        public static ParametricProfile Convert(ParametricProfile from, ParametricProfileSubType to, bool defaultIfInvalid)
        {
            // get default profile
            var profile = CreateDefaultProfile(from.Type, to);
            // Null when the source's type has no form in the target subtype, for example a
            // RoundFilled profile converted to Sharp.
            if (profile == null)
            {
                return null;
            }
            // get common values
            foreach (var p in from.GetParameters())
            {
                // Parameters are matched by name, so shared values carry over. Parameters only the
                // source has are dropped, and ones only the target has keep their defaults.
                if (profile.HasParameter(p.Name))
                {
                    profile.SetValue(p.Name,p.Value);
                }
            }

            // Returns the copied profile if it validates, or if the caller chose to keep invalid
            // values; otherwise it returns a fresh default of the target subtype, discarding every
            // copied value.
            return profile.Validate() || !defaultIfInvalid 
                ? profile 
                : CreateDefaultProfile(from.Type, to);
        }

        /// <summary>
        ///     gets available subtypes for a given type
        /// </summary>
        public static IReadOnlyCollection<ParametricProfileSubType> GetSubTypes(ParametricProfileType type)
        {
            // Agrees with the default factories: seven types offer both subtypes, the two round
            // types only Rounded, and the two-chamber rectangle only Sharp; any other value
            // throws.
            switch (type)
            {
                case ParametricProfileType.I:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.L:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.T:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.U:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.Z:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.RectangleFilled:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.RectangleHollow:
                    return _SubTypeSharpRounded;
                case ParametricProfileType.RoundFilled:
                    return _SubTypeRounded;
                case ParametricProfileType.RoundHollow:
                    return _SubTypeRounded;
                case ParametricProfileType.RectangleTwoChamber:
                    return _SubTypeSharp;
                default:
                    throw new ArgumentException($"Unknown {nameof(ParametricProfileType)}: {type}");
            }
        }

        public static ParametricProfile TryCreateProfileDefinition(Definitions.IBarDefinition barDefinition)
        {
            // Recognition applies only to a bar with exactly one part reference, whose part has
            // exactly one profile and a non-null position; anything else returns null rather than
            // throwing.
            if (barDefinition.PartReferences.Count != 1)
            {
                return null;
            }
            var reference = barDefinition.PartReferences.First();
            var partDef = reference.PartDefinition;
            if (partDef.Profiles.Count != 1)
            {
                return null;
            }
            var pos = reference.Position;
            if (pos == null)
            {
                return null;
            }
            // Recognises the profile from the shape of its single profile's segments alone, before
            // the placement is considered.
            var r = TryCreateProfileDefinition(partDef.Profiles.First().Segments.ToList());
            if (r == null)
            {
                return null;
            }
            // The placement is split into a rotation and an insert point; only the insert point
            // (Item2) is checked below.
            var transformationParameters = GetTransformationParameters(reference.Position);
            var insertPoint = transformationParameters.Item2;
            // Accepts the recognised profile only if the insert point equals one of its insertion
            // points within a tolerance of 1e-10; otherwise returns null.
            return r.GetInsertionPoints().Any(p => p.Value.Equals(insertPoint, 1e-10))
                ? r
                : null;
        }

        public static Tuple<Radian,Point2D> GetTransformationParameters(Matrix2D transformation)
        {
            var rotAngleReal = new Radian(transformation.XAxis.Angle());
            // Negative angles are moved up by a full turn. For -π/2, delta is π/2 and the result
            // is π + (π − π/2) = 3π/2.
            if (rotAngleReal.Value < 0d)
            {
                var delta = Math.Abs(rotAngleReal.Value);
                rotAngleReal = new Radian(Radian.RPi.Value + (Radian.RPi.Value - delta));
            }
            var rotAngleDeg = rotAngleReal.ToDegree().Value;
            // Applying a rotation by the negative angle to the placement leaves a transformation
            // whose origin is read as the translation without rotation.
            var transformationMinusRotation = transformation.Transformed(Matrix2D.CreateRotation(-rotAngleReal.Value));
            var rotationFreeTransformation = transformationMinusRotation.Origin;
            // The insert point is the negated origin, so an origin of (3, -2) gives an insert
            // point of (-3, 2).
            var realInsertPoint = new Point2D(-rotationFreeTransformation.X, -rotationFreeTransformation.Y);
            return Tuple.Create(rotAngleReal,realInsertPoint);
        }

        public static ParametricProfile TryCreateProfileDefinition(IReadOnlyList<ISegment2D> geometry)
        {
            // Geometry is reduced to the ordered list of its segments' runtime types, so pattern
            // matching depends only on segment kinds and their order, not on coordinates.
            var geometryPattern = CreateGeometryPattern(geometry);
            foreach (var profilePattern in _ProfilePatterns)
            {
                // Matches throws ArgumentException for an empty list, so empty geometry throws
                // here instead of returning null.
                if (!Matches(geometryPattern, profilePattern.Item1))
                {
                    continue;
                }
                // A pattern match only selects a candidate. The profile class's TryCreate still
                // reads the actual geometry and may return null, and a result that fails Validate
                // is skipped so the next matching pattern gets a chance.
                var profile = TryCreateProfileDefinition(geometry, profilePattern.Item2, profilePattern.Item3);
                if (profile != null && profile.Validate())
                {
                    return profile;
                }
            }
            return null;
        }

        /// <summary>
        /// Routes a table entry to the TryCreate of the matching profile class. Combinations with
        /// no class throw here rather than returning null, and every entry in the table has a
        /// matching case.
        /// </summary>
        private static ParametricProfile TryCreateProfileDefinition(IReadOnlyList<ISegment2D> geometry, ParametricProfileType type, ParametricProfileSubType subType)
        {
            switch (subType)
            {
                case ParametricProfileSubType.Rounded:
                    return TryCreateRoundedProfileDefinition(geometry, type);
                case ParametricProfileSubType.Sharp:
                    return TryCreateSharpProfileDefinition(geometry, type);
                default:
                    throw new ArgumentException($"wrong profile sub type: {subType}");
            }
        }

        /// <summary>
        /// Rounded counterparts of the sharp dispatch below; RectangleTwoChamber has no rounded
        /// class and throws.
        /// </summary>
        private static ParametricProfile TryCreateRoundedProfileDefinition(IReadOnlyList<ISegment2D> geometry, ParametricProfileType type)
        {
            switch (type)
            {
                case ParametricProfileType.I:
                    return ParametricProfiles.IProfileRounded.TryCreate(geometry);
                case ParametricProfileType.L:
                    return ParametricProfiles.LProfileRounded.TryCreate(geometry);
                case ParametricProfileType.T:
                    return ParametricProfiles.TProfileRounded.TryCreate(geometry);
                case ParametricProfileType.U:
                    return ParametricProfiles.UProfileRounded.TryCreate(geometry);
                case ParametricProfileType.Z:
                    return ParametricProfiles.ZProfileRounded.TryCreate(geometry);
                case ParametricProfileType.RectangleFilled:
                    return ParametricProfiles.RectangleFilledProfileRounded.TryCreate(geometry);
                case ParametricProfileType.RectangleHollow:
                    return ParametricProfiles.RectangleHollowProfileRounded.TryCreate(geometry);
                case ParametricProfileType.RoundFilled:
                    return ParametricProfiles.RoundFilledProfile.TryCreate(geometry);
                case ParametricProfileType.RoundHollow:
                    return ParametricProfiles.RoundHollowProfile.TryCreate(geometry);
                default:
                    throw new ArgumentException($"wrong profile type: {type}");
            }
        }

        /// <summary>
        /// Sharp dispatch; the two round types have no sharp class and throw.
        /// </summary>
        private static ParametricProfile TryCreateSharpProfileDefinition(IReadOnlyList<ISegment2D> geometry, ParametricProfileType type)
        {
            switch (type)
            {
                case ParametricProfileType.I:
                    return ParametricProfiles.IProfileSharp.TryCreate(geometry);
                case ParametricProfileType.L:
                    return ParametricProfiles.LProfileSharp.TryCreate(geometry);
                case ParametricProfileType.T:
                    return ParametricProfiles.TProfileSharp.TryCreate(geometry);
                case ParametricProfileType.U:
                    return ParametricProfiles.UProfileSharp.TryCreate(geometry);
                case ParametricProfileType.Z:
                    return ParametricProfiles.ZProfileSharp.TryCreate(geometry);
                case ParametricProfileType.RectangleFilled:
                    return ParametricProfiles.RectangleFilledProfileSharp.TryCreate(geometry);
                case ParametricProfileType.RectangleHollow:
                    return ParametricProfiles.RectangleHollowProfileSharp.TryCreate(geometry);
                case ParametricProfileType.RectangleTwoChamber:
                    return ParametricProfiles.RectangleTwoChamberProfile.TryCreate(geometry);
                default:
                    throw new ArgumentException($"wrong profile type: {type}");
            }
        }

        /// <summary>
        /// Exact, order-sensitive comparison of two type lists: a subclass of a pattern type does
        /// not match, and lists of different length never match, so [A, B] against [B, A] is false.
        /// Null or empty lists throw instead of returning false.
        /// </summary>
        private static bool Matches(IReadOnlyList<Type> first, IReadOnlyList<Type> second)
        {
            if (first == null || first.Count <= 0 || second == null || second.Count <= 0)
            {
                throw new ArgumentException();
            }
            if (first.Count != second.Count)
            {
                return false;
            }
            for (var i = 0; i < first.Count; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static IReadOnlyList<Type> CreateGeometryPattern(IReadOnlyList<ISegment2D> geometry)
        {
            // Concrete runtime type of each segment, in segment order.
            return geometry.Select(s => s.GetType()).ToList();
        }
    }
}
