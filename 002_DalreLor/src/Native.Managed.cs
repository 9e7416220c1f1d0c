// Native record types behind the DalreLor wrappers. Each pointer of these types is a handle into
// Module1's managed object table (Module1.Managed.cs); the records themselves hold no fields.
#pragma warning disable CS8981
public struct CBravatecVertexArrayEx { }
public struct CBravatecArray { }
public struct CBravatecPoint3dTol { }
public struct CBravatecMatrix3d { }
public struct CBravatecColor { }
public struct CBravatecDataItem { }
public struct CBravatecDataKey { }
public struct CBravatecDataDir
{
    /// <summary>
    /// The numbers are explicit so that a stored or passed value keeps its meaning if members are
    /// reordered. The byte backing limits MergeMode to 0..255.
    /// </summary>
    public enum MergeMode : byte { kNoReplace = 0, kReplaceAll = 1, kReplaceExisting = 2, kMirror = 3 }
    public enum MatchMode : int { kExact = 0, kNoCase = 1, kPrefix = 2 }
}
public struct CBravatecGDX { }
public struct CBravatecDisplayItem { }
public struct CBravatecAttributeMgr { }
public struct CBravatec_Solid { }
public struct CDtaFilePointer { }
public struct CAteTree { }
public struct CLibTree { }
public struct CLobjTree { }
public struct NativeRecord24B { }
public struct NativeRecord24C { }
public struct NativeRecord24L { }
public struct NativeRecord24M { }

namespace priberen.@base
{
    public struct Radians { }
    public struct Degrees { }
}

namespace priberen.data
{
    public struct TransformationOptions { }
    internal struct TransformationSubStepOptions { }
    public struct Categories
    {
        public struct Place { }
        public struct Translate { }
        public struct Rotate { }
        public struct BasePoint { }
        public struct BaseAngle { }
        public struct Accept { }
        public struct Reflect { public struct Position { } public struct Direction { } }
        public struct Align
        {
            public struct FirstSourcePoint { }
            public struct FirstDestPoint { }
            public struct SecondSourcePoint { }
            public struct SecondDestPoint { }
            public struct ThirdSourcePoint { }
            public struct ThirdDestPoint { }
        }
    }
}

namespace Bravatec
{
    /// <summary>Drawing units, numbered as the host's insertion units.</summary>
    public enum lUnit : int
    {
        /// <summary>
        /// Each short alias shares its number with a k name. Enum.ToString of such a value may
        /// return either name, so compare units by value, never by name.
        /// </summary>
        kUnitsUndefined = 0, kUnitsInches = 1, kUnitsFeet = 2, kUnitsMiles = 3, kUnitsMillimeters = 4,
        kUnitsCentimeters = 5, kUnitsMeters = 6, kUnitsKilometers = 7,
        inches = 1, feet = 2, millimeters = 4, meters = 6,
    }

    public enum lFormat : int
    {
        kCurrent = -1, kUndefined = 0, kScientific = 1, kDecimal = 2, kEngineering = 3, kArchitectural = 4, kFractional = 5,
    }
}

namespace BRAVATEC
{
    /// <summary>
    /// ALL is -1, which has every bit of the int set.
    /// </summary>
    public enum GenReset : int { NONE = 0, ALL = -1 }
    public enum GdxColorMode : int { }
    public struct CHatchProp { }
    public struct CLayerProp { }
    public struct CDimensionStyle { }
}

namespace DalreLor
{
    /// <summary>Drawing units, numbered as the host's insertion units; the aliases are the names
    /// the callers use for the same unit.</summary>
    public enum lUnit : int
    {
        /// <summary>
        /// Default and kUnitsUndefined are both 0, the value a zeroed lUnit field holds.
        /// </summary>
        Default = 0, kUnitsUndefined = 0,
        inches = 1, kUnitsInches = 1,
        feet = 2, miles = 3,
        millimeters = 4, kUnitsMillimeters = 4, l_milli = 4, U_MM = 4, lsMillimeter = 4,
        centimeters = 5, meters = 6, Meter = 6, kilometers = 7, microinches = 8, thousandthOfAnInch = 9,
        yards = 10, angstrom = 11, nanometers = 12, micrometers = 13, decimeters = 14, dekameters = 15,
        hectometers = 16, gigameters = 17, astronomicalUnit = 18, lightYear = 19, parsec = 20,
        /// <summary>
        /// The volume units sit at 101 and 102, outside the 0..20 run, so a range check on 0..20
        /// excludes them.
        /// </summary>
        cub_met = 101, cub_ft = 102,
    }
}
