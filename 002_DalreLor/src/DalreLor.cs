/*
 * Declares the shared enums, option classes and small structs for the rest of the program; none of
 * it holds logic. Flag enums such as TxtBit and VertexIntFlag are combined with bitwise OR and
 * tested with AND. The option classes are bags of public fields that callers fill in before use.
 * ReflectionOptions and AlignmentOptions nest one sub-step options object per point the user
 * picks.
 */
namespace DalreLor
{
	/// <summary>
	/// Each member is a single power of two, so flags combine by OR: TXT_NAME | TXT_MAT |
	/// TXT_LENGTH = 1 + 2 + 8 = 11. The enum has no Flags attribute, so ToString on such a
	/// combination prints the number, not the names.
	/// </summary>
	public enum TxtBit : int
	{
		TXT_NONE = 0,
		TXT_NAME = 1,
		TXT_MAT = 2,
		TXT_EXTENSION = 4,
		TXT_LENGTH = 8,
		TXT_THICKNESS = 16,
		TXT_ISO = 32,
		TXT_EN = 64,
		TXT_STANDARD = 128,
		TXT_VARIANT = 256,
		TXT_UNIT = 512,
		TXT_X1 = 1024,
		/// <summary>
		/// TXT_PREFIX shares 1024 with TXT_X1, and TXT_SUFFIX shares 2048 with TXT_X2, so an AND
		/// test cannot tell the members of either pair apart.
		/// </summary>
		TXT_PREFIX = 1024,
		TXT_X2 = 2048,
		TXT_SUFFIX = 2048,
		TXT_SINGLE = 4096,
		TXT_ORDER = 8192,
		TXT_RADIUS = 16384,
		TXT_LABEL = 32768,
		TXT_BILINGUAL = 65536,
		TXT_JOBPART = 131072,
		TXT_OFFER = 262144,
		TXT_TOOL = 524288,
		TXT_AREA = 1048576,
		TXT_SURFACE = 2097152,
		TXT_COAT = 4194304,
		TXT_GROUP = 8388608,
		/// <summary>
		/// The values jump from 8388608 (bit 23) to 33554432 (bit 25), so no name here uses bit 24.
		/// </summary>
		TXT_X3 = 33554432,
		TXT_X4 = 67108864,
		TXT_X5 = 134217728,
		TXT_X6 = 268435456,
	}

	/// <summary>
	/// Running is 0, so an unset field of this type reads as Running.
	/// </summary>
	public enum TransformationStepResult : int
	{
		Running = 0,
		Ended = 1,
		Canceled = 2,
		Interrupted = 3,
	}

	public enum TransformationType : int
	{
		Place = 0,
		Translate = 1,
		Rotate = 2,
		Reflect = 3,
		Align = 4,
	}

	public enum TemporaryStyle : int
	{
		Visible = 0,
		Dimmed = 1,
	}

	/// <summary>
	/// Members start at 1, so the default value 0 matches no name.
	/// </summary>
	public enum DtaType : int
	{
		kCfg = 1,
		kDex = 2,
		kXr = 3,
		kXd = 4,
		kDxr = 5,
		kList = 6,
		kEntity = 7,
		kLib = 8,
		kAte = 9,
		kGen = 10,
		kLibOlb = 11,
		kFav = 12,
		LOBJ_PARM_PRIVATE_TMP = 13,
	}

	public enum RegistryRoot : int
	{
		/// <summary>
		/// These are the 32-bit patterns 0x80000001, 0x80000002 and 0x80000000 read as signed ints;
		/// kClassesRoot is int.MinValue.
		/// </summary>
		kCurrentUser = -2147483647,
		kLocalMachine = -2147483646,
		kClassesRoot = -2147483648,
	}

	/// <summary>
	/// Reference fields start as null and bools as false. InitialOSnapZ is nullable, so null stays
	/// distinct from an explicit false.
	/// </summary>
	public class OperationStepOptions
	{
		public Message Keyword;
		public Message Prompt;
		public bool Allow3dCoordinates;
		public bool Interruptible;
		public bool BasePointElevation;
		public bool AllowNullResponse;
		public bool ShowRubberBandLine;
		public bool AcceptOnNullResponse;
		public bool HighlightDraggedEntity;
		public bool EnableOSnapZSelection;
		public bool? InitialOSnapZ;
		public bool LocalOSnapZ;
		public Message OSnapZEnableKeyword;
		public Message OSnapZDisableKeyword;
		public Message OSnapZEnabledMessage;
		public Message OSnapZDisabledMessage;
		public bool EnableUcsSelection;
		public Message UcsSelectionKeyword;
	}

	/// <summary>
	/// Same fields as OperationStepOptions plus Opacity, but the two classes do not inherit from
	/// each other, so values must be copied field by field. Opacity starts at 0.0 unless set.
	/// </summary>
	public class BaseOperationStepOptions
	{
		public Message Keyword;
		public Message Prompt;
		public bool Allow3dCoordinates;
		public bool Interruptible;
		public bool BasePointElevation;
		public bool AllowNullResponse;
		public bool ShowRubberBandLine;
		public bool AcceptOnNullResponse;
		public bool HighlightDraggedEntity;
		public bool EnableOSnapZSelection;
		public bool? InitialOSnapZ;
		public bool LocalOSnapZ;
		public Message OSnapZEnableKeyword;
		public Message OSnapZDisableKeyword;
		public Message OSnapZEnabledMessage;
		public Message OSnapZDisabledMessage;
		public bool EnableUcsSelection;
		public Message UcsSelectionKeyword;
		public double Opacity;
	}

	public class StepOptions
	{
		public Message Keyword;
	}

	/// <summary>
	/// Same step fields as OperationStepOptions plus ShowOriginal.
	/// </summary>
	public class TransformationStepOptions
	{
		public Message Keyword;
		public Message Prompt;
		public bool Allow3dCoordinates;
		public bool Interruptible;
		public bool BasePointElevation;
		public bool AllowNullResponse;
		public bool ShowRubberBandLine;
		public bool AcceptOnNullResponse;
		public bool HighlightDraggedEntity;
		public bool EnableOSnapZSelection;
		public bool? InitialOSnapZ;
		public bool LocalOSnapZ;
		public Message OSnapZEnableKeyword;
		public Message OSnapZDisableKeyword;
		public Message OSnapZEnabledMessage;
		public Message OSnapZDisabledMessage;
		public bool EnableUcsSelection;
		public Message UcsSelectionKeyword;
		public bool ShowOriginal;
	}

	/// <summary>
	/// Like OperationStepOptions but without Keyword; the nesting options class supplies a single
	/// Keyword for the whole operation.
	/// </summary>
	public class OperationSubStepOptions
	{
		public Message Prompt;
		public bool Allow3dCoordinates;
		public bool Interruptible;
		public bool BasePointElevation;
		public bool AllowNullResponse;
		public bool ShowRubberBandLine;
		public bool AcceptOnNullResponse;
		public bool HighlightDraggedEntity;
		public bool EnableOSnapZSelection;
		public bool? InitialOSnapZ;
		public bool LocalOSnapZ;
		public Message OSnapZEnableKeyword;
		public Message OSnapZDisableKeyword;
		public Message OSnapZEnabledMessage;
		public Message OSnapZDisabledMessage;
		public bool EnableUcsSelection;
		public Message UcsSelectionKeyword;
	}

	public class TransformationSubStepOptions
	{
		public Message Prompt;
		public bool Allow3dCoordinates;
		public bool Interruptible;
		public bool BasePointElevation;
		public bool AllowNullResponse;
		public bool ShowRubberBandLine;
		public bool AcceptOnNullResponse;
		public bool HighlightDraggedEntity;
		public bool EnableOSnapZSelection;
		public bool? InitialOSnapZ;
		public bool LocalOSnapZ;
		public Message OSnapZEnableKeyword;
		public Message OSnapZDisableKeyword;
		public Message OSnapZEnabledMessage;
		public Message OSnapZDisabledMessage;
		public bool EnableUcsSelection;
		public Message UcsSelectionKeyword;
		public bool ShowOriginal;
	}

	/// <summary>
	/// Holds one position pick followed by one direction pick; both nested objects are null until
	/// assigned.
	/// </summary>
	public class ReflectionOptions
	{
		public Message Keyword;
		public OperationSubStepOptions Position;
		public TransformationSubStepOptions Direction;
	}

	/// <summary>
	/// Three source and destination point pairs, each pick with its own options; any pair left
	/// unassigned is null.
	/// </summary>
	public class AlignmentOptions
	{
		public Message Keyword;
		public OperationSubStepOptions FirstSourcePoint;
		public TransformationSubStepOptions FirstDestPoint;
		public OperationSubStepOptions SecondSourcePoint;
		public TransformationSubStepOptions SecondDestPoint;
		public OperationSubStepOptions ThirdSourcePoint;
		public TransformationSubStepOptions ThirdDestPoint;
	}

	/// <summary>
	/// The default value 0 is kPropSystem, not kPropUndefined, which is -1.
	/// </summary>
	public enum PropMode : int
	{
		kPropUndefined = -1,
		kPropSystem = 0,
		kPropInherit = 1,
		kPropSpecific = 2,
	}

	public enum LineWeight : int
	{
		kLnWtByLwDefault = -3,
	}

	public struct NamedScale
	{
		public string m_name;
		public double m_scale;
	}

	public struct ScaleDefinition
	{
		public string m_name;
		public double m_nbr;
		public double m_pu;
		public double m_scale;
	}

	public enum MergeMode : int
	{
		kNoReplace = 0,
		kReplaceAll = 1,
		kReplaceExisting = 2,
		kMirror = 3,
	}

	/// <summary>
	/// NRM_ISO and NRM_EN reuse the values of TXT_ISO and TXT_EN (32 and 64). NRM_DIN is 0, so an
	/// AND test cannot detect it; it means neither other bit is set.
	/// </summary>
	public enum NormBit : int
	{
		NRM_DIN = 0,
		NRM_ISO = 32,
		NRM_EN = 64,
	}

	/// <summary>
	/// kNone, kDefaults and vtfSect are all 0, and vtfMater equals kDistinctPoints (8).
	/// </summary>
	public enum VertexIntFlag : int
	{
		kNone = 0,
		kNoTan = 1,
		kNoEndThis = 2,
		kNoEndOther = 4,
		kDistinctPoints = 8,
		kDefaults = 0,
		vtfSect = 0,
		vtfMater = 8,
		/// <summary>
		/// kAllFlags covers the whole low byte, which is more than the defined bits (15).
		/// </summary>
		kAllFlags = 255,
	}

	/// <summary>
	/// General is an alias of kDecimal (2), and the default value 0 is kUndefined.
	/// </summary>
	public enum lFormat : int
	{
		kCurrent = -1,
		kUndefined = 0,
		kScientific = 1,
		kDecimal = 2,
		General = 2,
		kEngineering = 3,
		kArchitectural = 4,
		kFractional = 5,
	}
}
