namespace PRIBEREN.Model {
	using DalreLor;
	using Data.Units;
	using Definitions;
	using Definitions.Properties;
	using Libraries;
	using NetMath;
	using ParametricProfiles;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;

	/// <summary>
	/// A parametric profile with a continuous geometry
	/// consisting of <see cref="Arc2D"/> and <see cref="LineSegment2D"/> segments.
	/// </summary>
	public abstract class ParametricProfile {

		public const string _Width = "width";
		public const string _WidthLeft = "width_left";
		public const string _WidthRight = "width_right";
		public const string _Height = "height";
		public const string _InnerRadius = "inner_radius";
		public const string _OuterRadius = "outer_radius";

		public const string _V_Thickness = "v_thickness";
		public const string _H_Thickness = "h_thickness";
		public const string _Thickness = "thickness";

		protected const double _PI_Half = Math.PI / 2;

		/// <summary>
		/// cached geometry, <see langword="null"/> if invalid
		/// </summary>
		protected IList<ISegment2D> _Geometry;
		/// <summary>
		/// cached insertion points for all known <see cref="InsertPosition"/>
		/// </summary>
		protected Dictionary<InsertPosition, Point2D> _InsertionPoints;
		/// <summary>
		/// cached bounds of the geometry
		/// </summary>
		protected BBox2D _Bounds;

		protected abstract void CalculateGeometry();

		public abstract Material GetDefaultMaterial();

		/// <summary>
		/// get the validation methods to call if the given parameter has changed
		/// </summary>
		protected abstract IList<ParamValidator> GetValidators(
			ParametricProfileParameter param);

		/// <summary>contains all parameters for basic addressing</summary>
		protected readonly Dictionary<string, ParametricProfileParameter> _Parameters =
			new Dictionary<string, ParametricProfileParameter>();
		/// <summary>contains all dimensions</summary>
		private readonly Dictionary<string, DimensionInfo> _DimensionInfos =
			new Dictionary<string, DimensionInfo>();
		/// <summary>
		/// all dimensions are based on the parameters in this dictionary
		/// </summary> 
		protected IReadOnlyDictionary<string, DimensionInfo> DimensionInfos => _DimensionInfos;


		protected ParametricProfile(ParametricProfileType type, ParametricProfileSubType subType) {
			Type = type;
			SubType = subType;
		}

		/// <summary>
		/// gets the profile type of this profile
		/// </summary>
		public ParametricProfileType Type { get; }

		/// <summary>
		/// gets the profile sub type of this profile.
		/// e.g. <see cref="ParametricProfileType.Angle"/> with <see cref="ParametricProfileSubType.Flanged"/>
		/// </summary>
		public ParametricProfileSubType SubType { get; }

		/// <summary>
		/// The key is rebuilt from the current values on every access, so it changes whenever a
		/// parameter changes.
		/// </summary>
		public ParametricProfileDefinitionKey Key
			=> GeneratePersistantKey(Type, SubType, _Parameters.Values);

		private bool IsValid { get; set; }

		/// <summary>
		/// add a parameter to internal structures
		/// </summary>
		internal void Add(string name, Millimeter value) {
			// Dictionary.Add throws on a duplicate name. The DimensionInfo is built from the same
			// parameter object that is stored in _Parameters.
			var param = new ParametricProfileParameter(name, value);
			_Parameters.Add(name, param);
			_DimensionInfos.Add(name, new DimensionInfo(param));
		}

		/// <summary>
		/// Create key out of a profile's type and subtype
		/// </summary>
		internal static ParametricProfileDefinitionKey GeneratePersistantKey(
			ParametricProfileType type,
			ParametricProfileSubType subType,
			IReadOnlyCollection<ParametricProfileParameter> parameters
			) {
			var typeData = ParametricProfileLib.ToDataEnum(type);
			var subTypeData = ParametricProfileLib.ToDataEnum(subType);

			// The key is type and subtype separated by backslashes, followed by one value per
			// parameter. Two profiles with equal values produce equal keys.
			string key = typeData.ToString() + "\\" + subTypeData.ToString();
			// Parameters are ordered by name, so the key does not depend on the order in which
			// they were added.
			var tmp_parameters = parameters.OrderBy(k => k.Name);

			foreach (var parameter in tmp_parameters) {
				key = key + "\\" + parameter.Value.ValueS;
			}

			return new ParametricProfileDefinitionKey(key);
		}

		/// <summary>
		/// calculate the profile weigth by the given material
		/// </summary>
		public double Weight_KgPerMeter(Material material) => 0.0;

		/// <summary> calculate the X extent of the profile </summary>
		public double LX() => 0.0;
		
		/// <summary> calculate the Y extent of the profile </summary>
		public double LY() => 0.0;

		/// <summary> calculate the square/area of the profile </summary>
		public double Square() => 0.0;

		/// <summary>
		/// if the cached geometry is invalid, it will be recreated
		/// </summary>
		/// <returns>true if the profile has a valid geometry, false otherwise</returns>
		private bool Calculate() {
			try {
				// Validation runs on every call, even when a cached geometry exists.
				if (!Validate())
					return false;
				// The geometry is rebuilt only after IsValid has been reset. The caches are
				// cleared first, so a calculation that fails leaves them null.
				if (!IsValid) {
					_Geometry = null;
					_InsertionPoints = null;
					_Bounds = null;
					CalculateGeometry();
					// CalculateGeometry signals success only by assigning _Geometry. Leaving it
					// null marks the profile invalid.
					IsValid = _Geometry != null;
				}
				return IsValid;
			} catch (Exception e) {
				// Exceptions are logged and reported as an invalid profile. IsValid keeps its
				// previous value.
				ExceptionLogger.logException(e);
				return false;
			}
		}

		/// <summary>
		/// <para>Gets a new copy of the <see cref="ISegment2D"/> representing the geometry of this profile</para>
		/// <para>If this <see cref="ParametricProfile"/> has invalid values, this method returns <see langword="null"/></para>
		/// </summary>
		public IList<ISegment2D> GetGeometry() {
			if (!Calculate())
				return null;
			return _Geometry
				.Select(x => x.Copy())
				.ToList();
		}

		/// <summary>
		/// <para>get the insertion point for the given <see cref="InsertPosition"/> without validity check!</para> 
		/// <para>If the profile is invalid an <see cref="InvalidOperationException"/> will be thrown</para>
		/// <para>If the given position is not known an <see cref="ArgumentException"/> will be thrown</para>
		/// </summary> 
		public Point2D GetInsertPoint(InsertPosition position) {
			// The profile is usable only if Calculate succeeds and the insertion points
			// have been created.
			if (!Calculate() || _InsertionPoints == null) {
				throw new InvalidOperationException("profile is invalid");
			}
			if (!_InsertionPoints.ContainsKey(position)) {
				throw new ArgumentException(
					string.Format("No insert point at position: {0}", position));
			}
			return _InsertionPoints[position];
		}

		/// <summary>
		/// <para>Gets the insertion points for this profile.</para>
		/// <para>If the profile is invalid <see langword="null"/> ist returned.</para>
		/// </summary>
		public IReadOnlyDictionary<InsertPosition, Point2D> GetInsertionPoints() {
			if (!Calculate())
				return null;
			return _InsertionPoints;
		}

		/// <summary>
		/// <para>get a <see cref="ISet{InsertPosition}"/> with all valid <see cref="InsertPosition"/>
		/// values based on the actual parameters</para>
		/// </summary> 
		public virtual ISet<InsertPosition> GetAvailableInsertPositions() {
			return _AllInsertPositions;
		}

		/// <summary>
		/// <para>Gets the bounds of the geometry</para>
		/// <para>If this <see cref="ParametricProfile"/> has invalid values, this method returns <see langword="null"/></para>
		/// </summary>
		public BBox2D GetBounds() {
			if (!Calculate())
				return null;
			return _Bounds;
		}

		/// <summary>
		/// <para>
		/// Gets a new copy of the <see cref="ISegment2D"/> representing the cut geometry.
		/// This is the geometry that defines the face of the <see cref="ParametricProfile"/>
		/// </para>
		/// <para>Example: Angle (not flanged) with internal radius</para>
		/// <para>If this <see cref="ParametricProfile"/> has invalid values, this method returns <see langword="null"/></para>
		/// </summary>
		public IList<ISegment2D> GetCutGeometry() {
			if (!Calculate())
				return null;

			// need a copy
			var first = _Geometry.First().StartPoint;
			var res = new List<ISegment2D>();

			bool hasArc = false;
			foreach (var segment in _Geometry) {
				res.Add(segment.Copy());
				hasArc = hasArc || segment is Arc2D;
				// Copying stops at the first segment that returns to the start point (tolerance
				// 1e-10), so only the first closed loop of the outline becomes the cut geometry.
				if (segment.EndPoint.Equals(first, 1e-10))
					break;
			}

			if (hasArc)
				ReplaceArcs(res);
			return res;
		}

		/// <summary>
		/// replace arcs with a squared polyline
		/// </summary>
		private void ReplaceArcs(List<ISegment2D> res) {
			// The arcs are snapshotted with ToList because res is modified inside the loop. The
			// arc's index is looked up again on each pass because an earlier RemoveAt shifts the
			// positions of later segments.
			foreach (
				var arc in res
					.OfType<Arc2D>()
					.ToList()
				) {
				int nrGeoms = res.Count;
				int arcIndex = res.IndexOf(arc);
				// Wraps around the closed outline: with 5 segments, the arc at index 0 has its
				// previous segment at (0 + 5 - 1) % 5 = 4.
				int prevIndex = (arcIndex + nrGeoms - 1) % nrGeoms;
				int nextIndex = (arcIndex + 1) % nrGeoms;
				var prev = res[prevIndex];
				var next = res[nextIndex];
				// A neighbour that is itself an arc cannot be rebuilt as a straight line to the
				// corner, so such an arc stays as it is.
				if (prev is Arc2D || next is Arc2D) {
					// arcs have to be separated by a line geometry
					continue;
				}

				arc.GetData(out var center, out var _, out var _, out var delta);
				// Half circles and larger have no single corner point, so only arcs that sweep
				// less than PI are squared off.
				if (Math.Abs(delta) >= Math.PI) {
					// only small arcs can be replaced by this algorithm
					continue;
				}
				if (arc.IsClockwise) {
					// The corner is the arc start moved by the vector from center to arc end. For
					// a quarter arc centered at (0,0) from (1,0) to (0,1), the corner is (1,0) +
					// (0,1) = (1,1).
					var corner = arc.StartPoint.Moved(center.VectorTo(arc.EndPoint));
					// The neighbours are extended to the corner before the arc is removed, so
					// prevIndex and nextIndex still point at the right entries.
					res[prevIndex] = new LineSegment2D(prev.StartPoint, corner);
					res[nextIndex] = new LineSegment2D(corner, next.EndPoint);
					res.RemoveAt(arcIndex);
				} else {
					// A counterclockwise arc is replaced by its chord, and the list length stays
					// the same.
					res[arcIndex] = new LineSegment2D(arc.StartPoint, arc.EndPoint);
				}
			}
		}

		/// <summary>
		/// check if the profile has the given parameter
		/// </summary>
		public bool HasParameter(string name)
			=> _Parameters.ContainsKey(name);

		/// <summary>
		/// get unmodifyable <see cref="ParametricProfileParameter"/> list
		/// </summary> 
		public IReadOnlyCollection<ParametricProfileParameter> GetParameters() {
			// A copy is returned, so callers cannot add or remove parameters. The parameter
			// objects themselves are shared.
			return new List<ParametricProfileParameter>(_Parameters.Values);
		}

		/// <summary>
		/// get all <see cref="DimensionInfo"/>
		/// </summary> 
		public IList<DimensionInfo> GetDimensionInfos() {
			// An invalid profile yields null instead of dimensions.
			if (!Calculate())
				return null;
			return new List<DimensionInfo>(_DimensionInfos.Values);
		}

		public Millimeter GetValue(string name) {
			if (!_Parameters.ContainsKey(name)) {
				throw new ArgumentException("unkown parameter " + name);
			}
			return _Parameters[name].Value;
		}

		/// <summary>
		/// modifies the value of the parameter with the given name
		/// </summary>
		internal bool SetValue(string name, Millimeter value) {
			if (!_Parameters.ContainsKey(name)) {
				throw new ArgumentException("wrong parameter");
			}
			return SetValue(_Parameters[name], value);
		}

		/// <summary>
		/// modifies the given <see cref="ParametricProfileParameter"/> value.
		/// the profilegeometry becomes invalid if it is successfully modified. <br/>
		/// if value is <see langword="null"/> or has no value, treated as <see cref="ArgumentException"/> <br/>
		/// if param is <see langword="null"/> or not part of profile, treated as <see cref="ArgumentException"/> <br/>
		/// side effect:
		///		the profilegeometry may become valid if value was modified successfully
		/// </summary>
		public bool SetValue(ParametricProfileParameter param, Millimeter value) {
			// Zero and negative values are rejected before anything is changed.
			if (value == null || value.Value <= 0) {
				throw new ArgumentException("Value has to be greater than zero.");
			}
			if (!_Parameters.ContainsValue(param)) {
				throw new ArgumentException("wrong parameter");
			}

			// invalidate geometry only if the new value will be accepted
			this.IsValid = false;
			// The value is stored before validation, so it stays set even when validators report
			// conflicts. The return value only reports whether the validators passed.
			param.Value = value;

			return Validate(param, out _);
		}

		/// <summary>
		/// check if all constraints are valid regarding the given geometry
		/// </summary>
		protected static bool AreConstraintsMet(
			IReadOnlyList<IGeometryConstraint> constraints,
			IReadOnlyList<ISegment2D> geometry
			) {
			foreach (var constraint in constraints) {
				if (!constraint.IsValid(geometry))
					return false;
			}
			return true;
		}

		/// <summary>
		/// set every parameter of this instance to its corresponding value,
		/// if corresponding value is not <see langword="null"/> AND
		/// if corresponding value is not <see cref="Millimeter.Different"/> AND
		/// if this instance has the corresponding parameter AND
		/// if value of corresponding parameter of this instance is different to the parameter of other instance
		/// Example: values equal like angles for adjacency angles -> no change of a parameters value
		/// </summary> 
		public bool MergeOver(ParametricProfile other) {
			// A DummyProfile has no concrete geometry, so it cannot be the target of a merge.
			if (this is DummyProfile) {
				throw new InvalidOperationException("base profile has to be a valid profile");
			}

			bool changeMade = false;
			var parameters = other.GetParameters();
			foreach (var parameter in parameters) {
				// Millimeter.Different is a sentinel compared by reference. Values marked that way
				// are never copied.
				if (parameter.Value != null
					&& !ReferenceEquals(parameter.Value, Millimeter.Different)
					&& this.HasParameter(parameter.Name)) {
					if (this.GetValue(parameter.Name) != parameter.Value) {
						this.SetValue(parameter.Name, parameter.Value);
						changeMade = true;
					}
				}
			}
			return changeMade;
		}

		/// <summary>
		/// create a profile holding the parameters of both profiles;
		/// values that differ are set to <see cref="Millimeter.Different"/>
		/// </summary>
		public static ParametricProfile Merge(ParametricProfile profile1, ParametricProfile profile2) {
			// If the types differ, the merged type becomes Unknown. The same applies to the
			// subtypes.
			var type = profile1.Type != profile2.Type ? ParametricProfileType.Unknown : profile1.Type;
			var subType = profile1.SubType != profile2.SubType ? ParametricProfileSubType.Unknown : profile1.SubType;

			ParametricProfile result;
			// With an Unknown type or subtype, the dummy gets only the parameters that both
			// profiles have. Their values are overwritten by the loop below.
			if (type == ParametricProfileType.Unknown || subType == ParametricProfileSubType.Unknown) {
				result = new DummyProfile(type, subType);
				foreach (var parameter in profile1.GetParameters()) {
					if (profile2.HasParameter(parameter.Name))
						result.Add(parameter.Name, parameter.Value);
				}
			} else {
				// For a known type, the parameter set comes from a default profile of that type.
				result = ParametricProfileGenerator.CreateDefaultProfile(type, subType);
			}

			foreach (var parameter in result.GetParameters()) {
				// Equal values keep the value from profile1. Different values are marked with the
				// Different sentinel.
				parameter.Value = Millimeter.AreEqual(profile1.GetValue(parameter.Name), profile2.GetValue(parameter.Name))
					? profile1.GetValue(parameter.Name)
					: Millimeter.Different;
			}
			return result;
		}

		/// <summary>
		/// after an update of a parameter, validate all dependencies with validators
		/// </summary>
		protected bool Validate(ParametricProfileParameter param, out ISet<ParametricProfileParameter> invalidParameters) {
			// Only the validators registered for this parameter run. A null list counts as valid.
			var validators = this.GetValidators(param);
			invalidParameters = null;
			if (validators == null) {
				return true;
			} else {
				// All validators run, even after one has failed, so every conflict is collected.
				foreach (var validator in validators) {
					if (!validator(out var conflicts)) {
						invalidParameters = invalidParameters ?? new HashSet<ParametricProfileParameter>();
						invalidParameters.UnionWith(conflicts);
					}
				}
				// invalidParameters stays null when no validator failed, so null means no
				// conflicts.
				return invalidParameters == null;
			}
		}

		public bool Validate() => Validate(out _);

		/// <summary>
		/// check all parameters for conflicts, call <see cref="Validate(ParametricProfileParameter, out ISet{ParametricProfileParameter})"/>
		/// for every not alreadyailed paramter
		/// </summary> 
		public bool Validate(out ISet<ParametricProfileParameter> invalidParameters) {
			invalidParameters = new HashSet<ParametricProfileParameter>();
			foreach (var parameter in _Parameters.Values) {
				// Parameters already flagged by an earlier validator are skipped, so their
				// validators do not run again.
				if (invalidParameters.Contains(parameter))
					continue;
				// Null, zero and negative values are flagged directly, without calling the
				// validators.
				if (parameter.Value == null || parameter.Value.Value <= 0) {
					invalidParameters.Add(parameter);
					continue;
				}
				if (!Validate(parameter, out var conflicts)) {
					invalidParameters.UnionWith(conflicts);
				}
			}
			return invalidParameters.Count == 0;
		}

		/// <summary>
		/// update the <see cref="DimensionInfo"/> for the given name, which should
		/// match one dimension in <see cref="_DimensionInfos"/>
		/// </summary>
		/// <param name="name">the name of the dimension to update</param>
		/// <param name="type">the <see cref="DimensionType"/> of the dimension</param>
		/// <param name="direction">the <see cref="DimensionDirection"/></param>
		/// <param name="first">the first point of the dimension: width: left, height: bottom, radius: middle</param>
		/// <param name="second">the second point of the dimension: width: right, height: top, radius: center</param>
		/// <param name="bounds">the bounds of the whole profile: to scale the dimension </param>
		protected BBox2D SetDimension(string name, DimensionType type, DimensionDirection direction, Point2D first, Point2D second, BBox2D bounds) {
			// Throws KeyNotFoundException if the name was not registered through Add.
			var dimension = _DimensionInfos[name];

			double boundsWidth = bounds.Max.X - bounds.Min.X;
			double boundsHeight = bounds.Max.Y - bounds.Min.Y;
			// All dimension sizes scale with the larger extent of the bounds. For bounds of 200 x
			// 100, maxSize is 4, arrowLineOffset is 20, lineOffset is about 3.33 and
			// arrowHeadOffset is 2.
			double maxSize = boundsWidth > boundsHeight ? boundsWidth / 50 : boundsHeight / 50;

			double arrowLineOffset = 5 * maxSize;
			double lineOffset = arrowLineOffset / 6;
			double arrowHeadOffset = maxSize / 2;

			Tuple<List<LineSegment2D>, List<List<LineSegment2D>>, Point2D> tuple;
			switch (type) {
				case DimensionType.Horizontal:
					// The arguments map as follows: maxSize becomes the helpers' lineOffset,
					// arrowLineOffset becomes lineLength, and lineOffset becomes arrowLineOffset.
					tuple = CreateHorizontalDimension(direction, first, second, maxSize, arrowLineOffset, lineOffset, arrowHeadOffset);
					break;
				case DimensionType.Vertical:
					tuple = CreateVerticalDimension(direction, first, second, maxSize, arrowLineOffset, lineOffset, arrowHeadOffset);
					break;
				case DimensionType.Radial:
					// Radial dimensions take only maxSize and arrowLineOffset, as lineOffset and
					// lineLength.
					tuple = CreateRadialDimension(direction, first, second, maxSize, arrowLineOffset, arrowHeadOffset);
					break;
				default:
					throw new ArgumentException(string.Format("Unknown dimension type: {0}", type));
			}

			dimension.Direction = direction;
			dimension.Type = type;
			dimension.Lines = tuple.Item1;
			dimension.ArrowHeads = tuple.Item2;
			dimension.Position = tuple.Item3;

			// The bounds returned cover only this dimension's lines, arrowheads and label
			// position. They are not merged into the profile bounds.
			var dimensionBounds = new BBox2D();
			dimensionBounds.Add(tuple.Item3);
			foreach (var line in tuple.Item1) {
				dimensionBounds.Add(line.StartPoint);
				dimensionBounds.Add(line.EndPoint);
			}
			foreach (var lines in tuple.Item2) {
				foreach (var line in lines) {
					dimensionBounds.Add(line.StartPoint);
					dimensionBounds.Add(line.EndPoint);
				}
			}
			return dimensionBounds;
		}

		private static Vector2D GetDirectionVector(DimensionDirection direction) {
			switch (direction) {
				case DimensionDirection.Down:
					return new Vector2D(0, -1);
				case DimensionDirection.Left:
					return new Vector2D(-1, 0);
				case DimensionDirection.Right:
					return new Vector2D(1, 0);
				case DimensionDirection.Up:
					return new Vector2D(0, 1);
				default:
					throw new ArgumentException(string.Format("Unknown direction: {0}", direction));
			}
		}

		private static Tuple<List<LineSegment2D>, List<List<LineSegment2D>>, Point2D> CreateRadialDimension(DimensionDirection direction, Point2D middle, Point2D center, double lineOffset, double lineLength, double arrowHeadOffset) {
			var v_direction = GetDirectionVector(direction);
			var middleToCenter = middle.VectorTo(center).Normalized();
			bool needToSwitch;

			// The leader direction is flipped when needed so that it points toward the side given
			// by direction.
			switch (direction) {
				case DimensionDirection.Down:
					needToSwitch = middleToCenter.Y > 0.0;
					break;
				case DimensionDirection.Up:
					needToSwitch = middleToCenter.Y < 0.0;
					break;
				case DimensionDirection.Left:
					needToSwitch = middleToCenter.X > 0.0;
					break;
				case DimensionDirection.Right:
					needToSwitch = middleToCenter.X < 0.0;
					break;
				default:
					throw new ArgumentException(string.Format("Unknown direction : {0}", direction));
			}

			if (needToSwitch)
				middleToCenter = middleToCenter * -1;

			var arrowHead = middle.Moved(middleToCenter * arrowHeadOffset);
			// The leader is 1.4 times lineLength long. It then bends once in the dimension
			// direction.
			var arrowLine1 = arrowHead.Moved(middleToCenter * (lineLength * 1.4));
			var arrowLine2 = arrowLine1;
			var arrowEnd = arrowLine2.Moved(v_direction * lineLength);

			var lines = new List<LineSegment2D>();
			lines.Add(new LineSegment2D(arrowHead, arrowLine1));
			lines.Add(new LineSegment2D(arrowLine2, arrowEnd));

			var arrowHeads = new List<List<LineSegment2D>>(new[] { CreateArrowHead(arrowHead, arrowLine1, lineOffset) });
			// The label sits one lineOffset beyond the end of the leader.
			var linePosition = arrowEnd.Moved(v_direction * lineOffset);

			return Tuple.Create(lines, arrowHeads, linePosition);
		}

		private static Tuple<List<LineSegment2D>, List<List<LineSegment2D>>, Point2D> CreateVerticalDimension(DimensionDirection direction, Point2D first, Point2D second, double lineOffset, double lineLength, double arrowLineOffset, double arrowHeadOffset) {
			var v_direction = GetDirectionVector(direction);
			// The points are sorted, so the order of first and second does not matter.
			bool firstIsHigher = first.Y >= second.Y;
			var p_top = firstIsHigher ? first : second;
			var p_bot = firstIsHigher ? second : first;

			var lines = new List<LineSegment2D>();
			var arrowHeads = new List<List<LineSegment2D>>();

			Point2D linePosition;

			switch (direction) {
				case DimensionDirection.Left:
				case DimensionDirection.Right:
					var line1Point1 = p_top.Moved(v_direction * lineOffset);
					var line1Point2 = line1Point1.Moved(v_direction * lineLength);

					var line2Point1 = p_bot.Moved(v_direction * lineOffset);
					var line2Point2 = line2Point1.Moved(v_direction * lineLength);

					lines.Add(new LineSegment2D(line1Point1, line1Point2));
					lines.Add(new LineSegment2D(line2Point1, line2Point2));

					var arrowLine1Point2 = line1Point2.Moved(v_direction * -arrowLineOffset);
					var arrowLine2Point2 = line2Point2.Moved(v_direction * -arrowLineOffset);

					// If the gap is less than twice lineLength, for example under 40 when
					// lineLength is 20, the arrows are placed outside the extension lines pointing
					// inward. Otherwise both arrows point toward the middle.
					if (p_top.Y - p_bot.Y < lineLength * 2) {
						// arrows are drawn outwards
						arrowLine1Point2 = arrowLine1Point2.Moved(new Vector2D(0, arrowHeadOffset));
						arrowLine2Point2 = arrowLine2Point2.Moved(new Vector2D(0, -arrowHeadOffset));
						var arrowLine1Point1 = arrowLine1Point2.Moved(new Vector2D(0, lineLength));
						var arrowLine2Point1 = arrowLine2Point2.Moved(new Vector2D(0, -lineLength));
						lines.Add(new LineSegment2D(arrowLine1Point2, arrowLine1Point1));
						lines.Add(new LineSegment2D(arrowLine2Point2, arrowLine2Point1));
						arrowHeads.Add(CreateArrowHead(arrowLine1Point2, arrowLine1Point1, lineOffset));
						arrowHeads.Add(CreateArrowHead(arrowLine2Point2, arrowLine2Point1, lineOffset));
					} else {
						// arrow are drawn towards each other
						arrowLine1Point2 = arrowLine1Point2.Moved(new Vector2D(0, -arrowHeadOffset));
						arrowLine2Point2 = arrowLine2Point2.Moved(new Vector2D(0, arrowHeadOffset));
						var arrowMiddle = Point2D.Middle(arrowLine1Point2, arrowLine2Point2);
						lines.Add(new LineSegment2D(arrowLine1Point2, arrowMiddle));
						lines.Add(new LineSegment2D(arrowLine2Point2, arrowMiddle));
						arrowHeads.Add(CreateArrowHead(arrowLine1Point2, arrowMiddle, lineOffset));
						arrowHeads.Add(CreateArrowHead(arrowLine2Point2, arrowMiddle, lineOffset));
					}

					linePosition = Point2D.Middle(line1Point2, line2Point2).Moved(v_direction * lineOffset);
					break;
				case DimensionDirection.Down:
				case DimensionDirection.Up:
					// For Up and Down, the arrows sit on the measured axis itself. Only the line
					// on the chosen side gets a leader to the label.
					var arrowHead1 = p_top.Moved(new Vector2D(0, arrowHeadOffset));
					var arrowHead2 = p_bot.Moved(new Vector2D(0, -arrowHeadOffset));
					var arrowLine1 = arrowHead1.Moved(new Vector2D(0, lineLength));
					var arrowLine2 = arrowHead2.Moved(new Vector2D(0, -lineLength));
					var arrowLine = direction == DimensionDirection.Up ? arrowLine1 : arrowLine2;
					var arrowLinePosition = arrowLine.Moved(v_direction * lineLength);

					// vertical lines
					lines.Add(new LineSegment2D(arrowHead1, arrowLine1));
					lines.Add(new LineSegment2D(arrowHead2, arrowLine2));

					// vertical line
					lines.Add(new LineSegment2D(arrowLine, arrowLinePosition));

					arrowHeads.Add(CreateArrowHead(arrowHead1, arrowLine1, lineOffset));
					arrowHeads.Add(CreateArrowHead(arrowHead2, arrowLine2, lineOffset));

					linePosition = arrowLinePosition.Moved(v_direction * lineOffset);
					break;
				default:
					throw new ArgumentException(string.Format("Unknown direction: {0}", direction));
			}

			return Tuple.Create(lines, arrowHeads, linePosition);
		}

		private static Tuple<List<LineSegment2D>, List<List<LineSegment2D>>, Point2D> CreateHorizontalDimension(DimensionDirection direction, Point2D first, Point2D second, double lineOffset, double lineLength, double arrowLineOffset, double arrowHeadOffset) {
			var v_direction = GetDirectionVector(direction);
			// The points are sorted, so the order of first and second does not matter.
			bool firstIsMostLeft = first.X <= second.X;
			var p_left = firstIsMostLeft ? first : second;
			var p_right = firstIsMostLeft ? second : first;

			var lines = new List<LineSegment2D>();
			var arrowHeads = new List<List<LineSegment2D>>();

			Point2D linePosition;

			switch (direction) {
				case DimensionDirection.Down:
				case DimensionDirection.Up:
					var line1Point1 = p_left.Moved(v_direction * lineOffset);
					var line1Point2 = line1Point1.Moved(v_direction * lineLength);

					var line2Point1 = p_right.Moved(v_direction * lineOffset);
					var line2Point2 = line2Point1.Moved(v_direction * lineLength);

					lines.Add(new LineSegment2D(line1Point1, line1Point2));
					lines.Add(new LineSegment2D(line2Point1, line2Point2));

					var arrowLine1Point2 = line1Point2.Moved(v_direction * -arrowLineOffset);
					var arrowLine2Point2 = line2Point2.Moved(v_direction * -arrowLineOffset);

					// The same outward or inward rule applies as for vertical dimensions, measured
					// along X.
					if (p_right.X - p_left.X < lineLength * 2) {
						// arrows are drawn outwards
						arrowLine1Point2 = arrowLine1Point2.Moved(new Vector2D(-arrowHeadOffset, 0));
						arrowLine2Point2 = arrowLine2Point2.Moved(new Vector2D(arrowHeadOffset, 0));
						var arrowLine1Point1 = arrowLine1Point2.Moved(new Vector2D(-lineLength, 0));
						var arrowLine2Point1 = arrowLine2Point2.Moved(new Vector2D(lineLength, 0));
						lines.Add(new LineSegment2D(arrowLine1Point2, arrowLine1Point1));
						lines.Add(new LineSegment2D(arrowLine2Point2, arrowLine2Point1));
						arrowHeads.Add(CreateArrowHead(arrowLine1Point2, arrowLine1Point1, lineOffset));
						arrowHeads.Add(CreateArrowHead(arrowLine2Point2, arrowLine2Point1, lineOffset));
					} else {
						// arrow are drawn towards each other
						arrowLine1Point2 = arrowLine1Point2.Moved(new Vector2D(arrowHeadOffset, 0));
						arrowLine2Point2 = arrowLine2Point2.Moved(new Vector2D(-arrowHeadOffset, 0));
						var arrowMiddle = Point2D.Middle(arrowLine1Point2, arrowLine2Point2);
						lines.Add(new LineSegment2D(arrowLine1Point2, arrowMiddle));
						lines.Add(new LineSegment2D(arrowLine2Point2, arrowMiddle));
						arrowHeads.Add(CreateArrowHead(arrowLine1Point2, arrowMiddle, lineOffset));
						arrowHeads.Add(CreateArrowHead(arrowLine2Point2, arrowMiddle, lineOffset));
					}

					linePosition = Point2D.Middle(line1Point2, line2Point2).Moved(v_direction * lineOffset);
					break;
				case DimensionDirection.Left:
				case DimensionDirection.Right:
					// For Left and Right, the arrows sit on the measured axis itself. Only the
					// line on the chosen side gets a leader to the label.
					var arrowHead1 = p_left.Moved(new Vector2D(-arrowHeadOffset, 0));
					var arrowHead2 = p_right.Moved(new Vector2D(arrowHeadOffset, 0));
					var arrowLine1 = arrowHead1.Moved(new Vector2D(-lineLength, 0));
					var arrowLine2 = arrowHead2.Moved(new Vector2D(lineLength, 0));
					var arrowLine = direction == DimensionDirection.Left ? arrowLine1 : arrowLine2;
					var arrowLinePosition = arrowLine.Moved(v_direction * lineLength);

					// horizontal lines
					lines.Add(new LineSegment2D(arrowHead1, arrowLine1));
					lines.Add(new LineSegment2D(arrowHead2, arrowLine2));

					// horizontal line
					lines.Add(new LineSegment2D(arrowLine, arrowLinePosition));

					arrowHeads.Add(CreateArrowHead(arrowHead1, arrowLine1, lineOffset));
					arrowHeads.Add(CreateArrowHead(arrowHead2, arrowLine2, lineOffset));

					linePosition = arrowLinePosition.Moved(v_direction * lineOffset);
					break;
				default:
					throw new ArgumentException(string.Format("Unknown direction: {0}", direction));
			}

			return Tuple.Create(lines, arrowHeads, linePosition);
		}

		private static List<LineSegment2D> CreateArrowHead(Point2D tip, Point2D end, double width) {
			var d = tip.VectorTo(end).Normalized();
			d = d * width;
			// d_ortho is d rotated by a quarter turn clockwise. The triangle is width deep and
			// width wide at its base.
			var d_ortho = new Vector2D(d.Y, -d.X);

			var p0 = tip;
			var p1 = p0.Moved(d + 0.5 * d_ortho);
			var p2 = p0.Moved(d - 0.5 * d_ortho);

			return new List<LineSegment2D> {
				new LineSegment2D(p0, p1),
				new LineSegment2D(p1, p2),
				new LineSegment2D(p2, p0)
			};
		}

		/// <summary>
		/// The nine positions of a 3 x 3 grid. This set is returned to every caller, so it must not
		/// be modified.
		/// </summary>
		private static readonly ISet<InsertPosition> _AllInsertPositions = new HashSet<InsertPosition>() {
			InsertPosition.BottomLeft, InsertPosition.BottomCenter, InsertPosition.BottomRight,
			InsertPosition.CenterLeft, InsertPosition.Center, InsertPosition.CenterRight,
			InsertPosition.TopLeft, InsertPosition.TopCenter, InsertPosition.TopRight
		};

		/// <summary>
		/// Returns false when a constraint fails, and lists the parameters involved in
		/// conflictingParameters.
		/// </summary>
		protected delegate Boolean ParamValidator(out ParametricProfileParameter[] conflictingParameters);
	}
}
