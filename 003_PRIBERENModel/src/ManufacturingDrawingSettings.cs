/*
 * Holds manufacturing drawing options as settable properties with no logic. ObjectsFilter starts
 * at VisibleOnly and TemplateFilePath and Name start empty, while ActiveDesignProjectName starts
 * null. Every other option starts at its type's default.
 */
namespace PRIBEREN.Model
{
    public class ManufacturingDrawingSettings
    {
        public ManufacturingDrawingObjectsFilter ObjectsFilter { get; set; } = ManufacturingDrawingObjectsFilter.VisibleOnly;
        public bool OwnDrawingPerCutClass { get; set; }
        public ManufacturingDrawingAlignment Alignment { get; set; }
        public bool UseBreaks { get; set; }
        public ManufacturingDrawingSheetSize SheetSize { get; set; }
        public ManufacturingDrawingTextPosition TextPosition { get; set; }
        public ManufacturingDrawingViewStyle DrawingViewStyle { get; set; }
        public string ActiveDesignProjectName { get; set; }
        public string TemplateFilePath { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
