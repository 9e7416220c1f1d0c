// Stand-in for the Autodesk Inventor API: the enumerations the add-in reads and passes.
namespace Inventor
{
    /// <summary>
    /// These members take C#'s default values 0, 1, 2 and so on, not Inventor's own numbers, and
    /// each enum lists only some of Inventor's members, so only the names match.
    /// </summary>
    public enum AppearanceSourceTypeEnum { kPartAppearance, kProxyAppearance }
    public enum BOMStructureEnum { kDefaultBOMStructure, kInseparableBOMStructure, kPhantomBOMStructure }
    public enum BooleanTypeEnum { kBooleanTypeUnion }
    public enum BreakOrientationEnum { kHorizontalBreakOrientation }
    public enum BreakStyleEnum { kStructuralBreakStyle }
    public enum DocumentLoadStateEnum { kDocumentLoadState_FullyLoaded }
    public enum DocumentTypeEnum { kPartDocumentObject, kAssemblyDocumentObject, kDrawingDocumentObject, kPresentationDocumentObject }
    public enum DraftingStandardEnum { kDefault_DraftingStandard, kANSI_DraftingStandard }
    public enum DrawingViewStyleEnum { kFromBaseDrawingViewStyle, kShadedDrawingViewStyle, kShadedHiddenLineDrawingViewStyle, kHiddenLineDrawingViewStyle, kHiddenLineRemovedDrawingViewStyle }
    public enum EventTimingEnum { kBefore, kAfter }
    public enum HandlingCodeEnum { kEventNotHandled, kEventHandled }
    public enum HealthStatusEnum { kUpToDateHealth, kDriverLostHealth }
    public enum IOMechanismEnum { kFileBrowseIOMechanism }
    public enum ObjectTypeEnum { kPartFeatureObject, kExtrudeFeatureObject }
    public enum PartFeatureExtentDirectionEnum { kPositiveExtentDirection, kNegativeExtentDirection, kSymmetricExtentDirection }
    public enum PartFeatureExtentEnum { kDistanceExtent, kThroughAllExtent, kFromToExtent }
    public enum PartFeatureOperationEnum { kJoinOperation, kCutOperation, kIntersectOperation, kNewBodyOperation }
    public enum SolutionNatureEnum { }
    public enum StyleSourceTypeEnum { kOverrideRenderStyle }
    public enum SurfaceTypeEnum { kPlaneSurface, kCylinderSurface }
    public enum SweepProfileOrientationEnum { kNormalToPath, kParallelToOriginalProfile }
    public enum SystemOfMeasureEnum { kDefaultSystemOfMeasure, kEnglishSystemOfMeasure, kMetricSystemOfMeasure }
    public enum TitleBlockLocationEnum { kBottomRightPosition, kBottomLeftPosition, kTopRightPosition, kTopLeftPosition }
    public enum UnitsTypeEnum
    {
        kMillimeterLengthUnits, kCentimeterLengthUnits, kMeterLengthUnits, kMicronLengthUnits,
        kInchLengthUnits, kFootLengthUnits, kYardLengthUnits, kMileLengthUnits,
    }
    public enum ValueTypeEnum { kIntegerType, kDoubleType, kStringType, kByteArrayType }
    public enum ViewOrientationTypeEnum { kArbitraryViewOrientation, kIsoTopRightViewOrientation }
}
