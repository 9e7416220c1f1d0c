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
        kUnitsFeet = 2,
        kUnitsMiles = 3,
        kUnitsMillimeters = 4,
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
    /// Values returned by ConvertNormFilter; NONE also means a code was rejected by the
    /// DIN/EN/ISO-and-manufacturer restriction or was unknown.
    /// </summary>
    public enum NORM_FILTER
    {
        NONE = 0,
        DEPRECATED = 1,
        MANUFACTURER = 2,
        CHINA = 3,
        RUSSIA = 4,
        ENGLAND = 5,
        SWISS = 6,
        USA = 7,
        DIN_EN_ISO = 8,
        EUROPE = 9
    }

    /// <summary>
    /// Mirrors the native solid operation codes one to one; ConvertOperationType maps any code
    /// outside this list to kOperUndefined.
    /// </summary>
    public enum SolidOperationType
    {
        kOperUndefined = 0,
        kOperExtrude = 1,
        kOperRotate = 2,
        kOperAlongPath = 3,
        kOperSphere = 4,
        kOperCone = 5,
        kOperCylinder = 6,
        kOperTetraeder = 7,
        kOperPyramide1 = 8,
        kOperPyramide2 = 9,
        kOperQuader = 10,
        kOperPolygon = 11,
        kOperUnion = 12,
        kOperSubtract = 13,
        kOperSection = 14,
        kOperSlice = 15,
        kOperTransform = 16,
        kOperColor = 17,
        kOperTorus = 18,
        kOperLayer = 19,
        kOperSolid = 20,
        kOperProject = 21,
        kOperCrossSection = 22,
        kOperImport = 23,
        kOperSliceAll = 24,
        kOperAlongPath2 = 25,
    }

    /// <summary>
    /// ORIGIN doubles as the fallback when a native insertion position is not recognised.
    /// </summary>
    public enum InsertionPositions
    {
        BOTTOM_LEFT = 0,
        BOTTOM_MIDDLE = 1,
        BOTTOM_RIGHT = 2,
        CENTER_LEFT = 3,
        CENTER_MIDDLE = 4,
        CENTER_RIGHT = 5,
        TOP_LEFT = 6,
        TOP_MIDDLE = 7,
        TOP_RIGHT = 8,
        ORIGIN = 9
    }
}
