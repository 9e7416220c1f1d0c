namespace BRAVATEC.Wrappers
{
    /// <summary>
    /// Only inches and millimeters are ever produced by ConvertUnits; every other native unit code
    /// arrives here as kUnitsOther.
    /// </summary>
    public enum AthUnitTypes
    {
        kUnitsOther = 0,
        kUnitsInches = 1,
        // The names the callers use for the same units.
        Inch = kUnitsInches, INCH = kUnitsInches, ATHUnit_Inch = kUnitsInches, atut_inch = kUnitsInches,
        kUnitsFeet = 2,
        kUnitsMiles = 3,
        kUnitsMillimeters = 4,
        ATHUnit_MilliMeter = kUnitsMillimeters, atut_mm = kUnitsMillimeters,
        kUnitsCentimeters = 5,
        kUnitsMeters = 6,
        kUnitsKilometers = 7,
        kUnitsMicroinches = 8,
        kUnitsMils = 9,
        kUnitsYards = 10,
        kUnitsAngstroms = 11,
        kUnitsNanometers = 12,
        kUnitsMicrons = 13,
        kUnitsDecimeters = 14,
        kUnitsDekameters = 15,
        kUnitsHectometers = 16,
        kUnitsGigameters = 17,
        kUnitsAstroUnits = 18,
        kUnitsLightYears = 19,
        kUnitsParsecs = 20,
        kUnitsUSSurveyFeet = 21,
        kUnitsUSSurveyInch = 22,
        kUnitsUSSurveyYard = 23,
        kUnitsUSSurveyMile = 24
    }

    /// <summary>
    /// Values returned by ConvertNormFilter; NORM_FILTER_NONE also means a code was rejected by the
    /// DIN/EN/ISO-and-manufacturer restriction or was unknown. The last seven are profile categories.
    /// </summary>
    public enum NORM_FILTER
    {
        NORM_FILTER_NONE = 0,
        DEPRECATED = 1,
        NORM_FILTER_COMP_NATIONAL = 2,
        CHINA = 3,
        RUSSIA = 4,
        ENGLAND = 5,
        SWISS = 6,
        USA = 7,
        NORM_FILTER_DIN_EN = 8,
        EUROPE = 9,
        NORMAL_TRAGPROFIL = 10,
        LAGENPROFIL = 11,
        STUETZENPROFIL = 12,
        RINNENPROFIL = 13,
        SONDERPROFIL = 14,
        TRAPEZBLECHPROFIL = 15,
        ZUBEHOER = 16
    }

    /// <summary>
    /// Mirrors the native solid operation codes one to one; ConvertOperationType maps any code
    /// outside this list to kOperUndefined. Codes the callers build are named as they call them
    /// (CSO_*); CSO_LABEL and the ones after it have no native code.
    /// </summary>
    public enum SolidOperationType
    {
        kOperUndefined = 0,
        CSO_EXTRUDED_AREA_SOLID = 1,
        CSO_REVOLVED_AREA_SOLID = 2,
        CSO_ALONG_PATH = 3,
        CSO_SPHERE = 4,
        CSO_CONE = 5,
        CSO_CYLINDER = 6,
        kOperTetraeder = 7,
        kOperPyramide1 = 8,
        kOperPyramide2 = 9,
        CSO_BOX = 10,
        CSO_POLYGON = 11,
        CSO_UNION = 12,
        CSO_SUBTRACT = 13,
        CSO_INTERSECTION = 14,
        CSO_HALF_SPACE_SOLID = 15,
        CSO_TRANSFORM = 16,
        kOperColor = 17,
        CSO_TORUS = 18,
        kOperLayer = 19,
        kOperSolid = 20,
        kOperProject = 21,
        kOperCrossSection = 22,
        kOperImport = 23,
        kOperSliceAll = 24,
        kOperAlongPath2 = 25,
        CSO_LABEL = 26,
        CSO_REGION = 27,
        CSO_EXTRUDED_AREA_FEATURE = 28,
        CSO_SWEPT_AREA_FEATURE = 29,
        CSO_BOUNDING_BOX = 30,
        CSO_SKETCH_BLOCK = 31,
        CSO_POLYHEDRON_BY_BREP = 32,
        CSO_FACETED_BREP = 33,
    }

    /// <summary>
    /// NullPoint (the profile origin) doubles as the fallback when a native insertion position is
    /// not recognised.
    /// </summary>
    public enum InsertionPositions
    {
        LeftBottom = 0,
        CenterBottom = 1,
        RightBottom = 2,
        LeftCenter = 3,
        Center = 4,
        RightCenter = 5,
        LeftTop = 6,
        CenterTop = 7,
        RightTop = 8,
        NullPoint = 9
    }
}
