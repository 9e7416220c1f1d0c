/*
 * Builds and maintains an Inventor drawing with one sheet per bar segment of an element, or one
 * sheet per tag that several segments share. Each sheet holds a parts table, a base view of the
 * segment with optional breaks, three projected views and a separately scaled perspective view.
 * The first constructor creates the document from a template, draws each segment through
 * ManufacturingDrawingSegment and then deletes the template's first sheet; the second wraps an
 * existing document and recovers the element from the first sheet whose first view shows an
 * assembly. Each sheet stores ids, cut length, part definition and break data in its attribute
 * data, and Update compares these with the model to add, redraw, delete or mark sheets.
 * VisibilityFilter decides everywhere which segments take part, using ObjectsFilter, the cut class
 * and the segment list of the last update.
 */
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms.ManufacturingDrawing;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model.Impl.Inventor
{
    public partial class ManufacturingDrawing : IManufacturingDrawing
    {
        /// <summary>
        /// Column headers and state labels for tables, progress messages and renamed sheets. It
        /// must be set before any instance is built, because the column-name field initializer
        /// reads it.
        /// </summary>
        public static ManufacturingDrawingTexts Texts;

        /// <summary>
        /// Read by VisibilityFilter to decide whether hidden bars and segments are left out; Update
        /// replaces it with the filter it is given.
        /// </summary>
        internal ManufacturingDrawingObjectsFilter ObjectsFilter { get; set; }
        
        /// <summary>
        /// Style of each base view; the projected views are created with the from-base style and
        /// follow it. It is set from the settings on creation and read back from the first view of
        /// the first sheet on update.
        /// </summary>
        private DrawingViewStyleEnum BaseDrawingViewStyle { get; set; }

        /// <summary>
        /// Readonly, so only the constructors set it; the second leaves it null when no sheet's
        /// first view shows an assembly, and Update then returns at once.
        /// </summary>
        readonly IElementRef _ElevationRef;

        /// <summary>The element the drawing shows; null when none of its sheets shows one.</summary>
        internal IElementRef Element => _ElevationRef;
        /// <summary>
        /// Document in which all sheets and views are created; it stays null when the first
        /// constructor returns before adding it.
        /// </summary>
        readonly DrawingDocument _Doc;
        readonly IApplication _App;
        /// <summary>
        /// Optional; ProgressStepWithCheck treats a missing reporter as never cancelled.
        /// </summary>
        readonly IProgressReporter _Progress;

        /// <summary>
        /// Keys of the attribute data on each sheet, and of the cut class on the document.
        /// ManufacturingDrawingSegment writes them and Update and GetCorrespondingSheet read them
        /// back, so changing a key leaves the data of existing drawings unread.
        /// </summary>
        private const string SEGMENT_LEN = "SEGMENT_LEN";
        private const string PART_DEFID = "PART_DEFID";
        private const string CUTCLASS = "CUTCLASS";
        private const string USE_BREAKS = "USE_BREAKS";
        private const string BREAKMINVALUES = "BREAKMINVALUES";
        private const string BREAKMAXVALUES = "BREAKMAXVALUES";
        private const string TEXTBLOCK_HEIGHT = "TEXTBLOCK_HEIGHT";

        /// <summary>
        /// Multiplied by MinimumRelativeGapLength it gives 1.0 * 0.01 = 0.01 cm, which serves as
        /// both minimum gap values for the break calculation and as the default added-operations
        /// length.
        /// </summary>
        private const double GapInCm = 1.0;

        private const double MinimumRelativeGapLength = 0.01;

        private const double RelativeBufferSliceAroundFeature = 0.01;

        /// <summary>
        /// The result of CalculatePerspectiveScaling is multiplied by this, so the perspective view
        /// is drawn at half the scale the helper returns.
        /// </summary>
        private const double AdditionalPerspectiveScalingFactor = 0.5;

        /// <summary>
        /// Creates the document and draws every segment that passes the filters. It returns without
        /// a document when no segment passes or the template yields no drawing document, and
        /// without any drawn sheet when the template has no sheet. Segments sharing a non-empty tag
        /// get a single sheet, whose table shows how many of them there are.
        /// </summary>
        internal ManufacturingDrawing(IElementRef elevationRef, ManufacturingDrawingSettings settings, IProgressReporter progress, IApplication app, CutClass cutClass = null)
        {
            // The order matters: CreatePartTable and SetTableColumnWidth pair entry i with table
            // column i + 1.
            _ColumnNames = new[]
            {
                Texts.ColumnNames[ManufacturingDrawingTexts.Columns.Amount],
                Texts.ColumnNames[ManufacturingDrawingTexts.Columns.PartNumber],
                Texts.ColumnNames[ManufacturingDrawingTexts.Columns.Description],
                Texts.ColumnNames[ManufacturingDrawingTexts.Columns.Material],
                Texts.ColumnNames[ManufacturingDrawingTexts.Columns.CutLength]
            };

            _App = app;

            ObjectsFilter = settings.ObjectsFilter;

            _ElevationRef = elevationRef;

            // Bars of the element whose parent ModelHelper.IsLogiKalElement does not flag; Update
            // builds the same selection.
            var bars = ModelRequester.GetBars(_ElevationRef).Where(bar => !ModelHelper.IsLogiKalElement(bar.Reference.Parent)).Select(bar => bar.Reference).ToList();

            // Skip creation of manufacturing drawing if nothing can be drawn e.g. only hidden bars in structure
            if (!VisibilityCheck(bars, cutClass))
            {
                return;
            }

            // Host application behind the platform wrapper; the template document is added through
            // it.
            var application = _App.PlatformApplication as Application;

            // The template's first sheet is passed each time a sheet is added, and its title block
            // sizes the views. It is deleted once all segments are drawn.
            _Doc = application.Documents.Add(DocumentTypeEnum.kDrawingDocumentObject, settings.TemplateFilePath) as DrawingDocument;

            if (_Doc == null)
            {
                return;
            }

            // When breaks are suppressed for this document, the settings' break option is switched
            // off, so every segment below is drawn without breaks.
            bool breakSuppressed = ManufacturingDrawingBreaks.SuppressBreaks(application, _Doc);

            if (settings.UseBreaks && breakSuppressed)
            {
                settings.UseBreaks = false;
            }

            BaseDrawingViewStyle = ToDrawingViewStyle(settings.DrawingViewStyle);

            // Limit the displayed length precision to one decimal place
            int precisionValue = _Doc.UnitsOfMeasure.LengthDisplayPrecision;
            // For example, a template precision of 3 becomes 1, while 0 stays 0.
            // initDrawingDocument writes the value back, and CreatePartTable formats cut lengths
            // with it.
            if (precisionValue > 1)
            {
                precisionValue = 1;
            }

            // False when the template has no sheet; construction then stops before progress
            // starts, and nothing is drawn.
            if (!initDrawingDocument(_Doc, settings, cutClass, precisionValue))
            {
                return;
            }

            _Progress = progress;

            // The maximum counts every segment that passes the filters, including segments that
            // share a tag and end up on one sheet.
            _Progress?.Start(CalcProgressMax(bars, cutClass));
            bool cancel = false;
            // Tags already drawn. A later segment carrying one of them is skipped, because the
            // first sheet's amount already counts it. Empty tags are never stored, so each
            // untagged segment gets its own sheet.
            var bars_seg = new List<String>();

            foreach (var bar in bars)
            {
                foreach (var chain in bar.PartChains)
                {
                    foreach (var segment in chain.Segments)
                    {
                        if (VisibilityFilter(bar, segment, cutClass)) { continue; }
                        if (bars_seg.Contains(segment.Tag.Value)) { continue; }
                        if (segment.Tag.Value != string.Empty)
                        {
                            bars_seg.Add(segment.Tag.Value);
                        }
                        // The parts-table amount: for a tagged segment, the number of filtered
                        // segments with that tag (e.g. 3 for three visible segments tagged alike);
                        // for an untagged one, 1.
                        int segmentAmount = countTags(bars, segment, cutClass);
                        // No sheet is passed, so a new one is added; breaks follow the settings.
                        var sheet = ManufacturingDrawingSegment(segment, settings.UseBreaks, segmentAmount, null, cutClass);

                        if (sheet == null)
                        {
                            continue;
                        }

                        string progressStatusMessage = segment.DisplayName;
                        // A cancel breaks out of all three loops; sheets already drawn stay in the
                        // document.
                        cancel = ProgressStepWithCheck(progressStatusMessage);

                        if (cancel)
                        {
                            break;
                        }
                    }
                    if (cancel)
                    {
                        break;
                    }
                }

                if (cancel)
                {
                    break;
                }
            }

            // Deletes the template's first sheet, which is kept until now because each new sheet
            // is added from it and the view layout reads its title block.
            _Doc.Sheets[1].Delete(false);

            _Doc.Update();
        }

        /// <summary>
        /// The amount shown in the parts table: 1 for an untagged segment; otherwise the count of
        /// segments of the given bars that pass VisibilityFilter with the cut class and carry the
        /// same tag. The segment itself is included when it passes.
        /// </summary>
        internal int countTags(
            IReadOnlyCollection<IBar> bars,
            IBarPartSegment segment,
            CutClass cutClass = null)
        {
            if (segment.Tag.Value == string.Empty) { return 1; }
            int segmentAmount = 0;
            foreach (var bar in bars)
                foreach (var chain in bar.PartChains)
                    foreach (var segmentCount in chain.Segments)
                        if (VisibilityFilter(bar, segmentCount, cutClass)) { continue; }
                        else
                            if (segment.Tag.Value == segmentCount.Tag.Value)
                        {
                            segmentAmount++;
                        }
            return segmentAmount;
        }

        private readonly string[] _ColumnNames = new[]
        {
            Texts.ColumnNames[ManufacturingDrawingTexts.Columns.Amount],
            Texts.ColumnNames[ManufacturingDrawingTexts.Columns.PartNumber],
            Texts.ColumnNames[ManufacturingDrawingTexts.Columns.Description],
            Texts.ColumnNames[ManufacturingDrawingTexts.Columns.Material],
            Texts.ColumnNames[ManufacturingDrawingTexts.Columns.CutLength]
        };

        /// <summary>
        /// Wraps an existing drawing. The element is taken from the first sheet whose first view
        /// references an assembly; if no sheet has one, the element stays null.
        /// </summary>
        internal ManufacturingDrawing(_Document doc, IApplication app, IProgressReporter progress = null)
        {
            _App = app;
            _Doc = doc as DrawingDocument;

            _Progress = progress;

            if (!(_Doc is null)
                && _Doc.Sheets?.Count > 0)
            {                
                foreach (Sheet sheet in _Doc.Sheets)
                {
                    if (sheet.DrawingViews.Count == 0) { continue; }
                    // Drawing views are 1-based, so only the first view of each sheet is checked.
                    if (!(sheet.DrawingViews[1].ReferencedDocumentDescriptor.ReferencedDocument is AssemblyDocument elevation))
                    {
                        continue;
                    }

                    // The element is built from that assembly's component definition, and no later
                    // sheet is examined.
                    _ElevationRef = ModelObjectFactory.InitializeElement(elevation.ComponentDefinition);

                    break;
                }
            }
        }

        /// <summary>
        /// Draws one segment on a sheet and returns that sheet. Without a given sheet it adds a new
        /// one from the first sheet; with one, it reuses it after removing its views. In order, it
        /// stores the data Update compares, fills the parts table, optionally computes breaks, and
        /// then creates the base view, three projected views and the perspective view.
        /// </summary>
        private Sheet ManufacturingDrawingSegment(
            IBarPartSegment segment,
            bool useBreaks = false,
            int segmentAmount = 1,
            Sheet sheet = null,
            CutClass cutClass = null)
        {
            // Anchors are fractions of the sheet size: left at 10% of the width, top at 80% of the
            // height, with 10% of the height between rows of views, as
            // CalcDrawingViewProjectionPosition reads them.
            ManufacturingDrawingPositioning drawingPositioning = new ManufacturingDrawingPositioning
            {
                RelLeftAnchorPos = 0.1,
                RelTopAnchorPos = 0.8,
                RelVerticalSpaceDist = 0.1
            };

            // Height of the first sheet's title block. CreatePartTable adds the table height to it
            // when the block sits at the top, and the positions subtract it only in that case.
            Box2d titleBlockRangeBox = _Doc.Sheets[1].TitleBlock.RangeBox;
            drawingPositioning.TextBlockHeight = titleBlockRangeBox.MaxPoint.Y - titleBlockRangeBox.MinPoint.Y;
            // A title block in a top corner shifts every view down by TextBlockHeight.
            if (_Doc.Sheets[1].TitleBlock.Location == TitleBlockLocationEnum.kTopLeftPosition ||
                _Doc.Sheets[1].TitleBlock.Location == TitleBlockLocationEnum.kTopRightPosition)
            {
                drawingPositioning.IsTitleBlockOnTop = true;
            }
            else
            {
                drawingPositioning.IsTitleBlockOnTop = false;
            }

            if (_Doc.RequiresUpdate)
            {
                _Doc.Update();
            }

            // Update passes a sheet in order to redraw it in place; every other caller gets a new
            // sheet added from the first sheet.
            if (sheet == null)
            {
                sheet = _Doc.Sheets._Add(_Doc.Sheets[1]);
            }

            // Any views already on the sheet, such as those of a reused sheet, are removed before
            // drawing.
            foreach (DrawingView drawView in sheet.DrawingViews)
            {
                drawView.Delete();
            }

            // GetCorrespondingSheet matches sheets by the bar and segment ids saved here; Update
            // compares the length, part definition and break option with the model.
            IGenData genData = AttributeHelper.GetGenData(sheet);
            IBar bar = segment.Bar;
            bar.Id.Save(genData);
            segment.Id.Save(genData);
            genData.Set(SEGMENT_LEN, segment.CutLength.Value);
            genData.Set(PART_DEFID, segment.Definition.Id.Value);
            genData.Set(USE_BREAKS, useBreaks);

            // A tagged segment names the sheet after its tag, e.g. tag A1 gives "A1 - " followed
            // by the segment name; an untagged one combines the bar and segment names.
            string sheetName;
            if (segment.Tag.Value == string.Empty) 
                sheetName = bar.DisplayName + " " + segment.DisplayName;
            else
                sheetName = segment.Tag.Value + " - " + segment.DisplayName;
            
            // Colons become spaces; when Update marks a removed sheet, it keeps only the name text
            // before the first colon.
            sheet.Name = sheetName.Replace(':', ' ');

            // Must run before any scaling or positioning, because for a top title block it raises
            // drawingPositioning.TextBlockHeight by the table height.
            CreatePartTable(segment, segmentAmount, sheet, ref drawingPositioning);

            bool breakOperationCreated = useBreaks;

            Point3D startPoint = segment.Route.Start;
            Point3D endPoint = segment.Route.End;
            UnitVector3D direction = segment.Route.Direction;
            double totalCutLengthInCm = segment.CutLength.ToCentimeter().Value;
            // Defaults for a drawing without breaks: a near-zero cut-out length of 1e-6 and 0.01
            // cm added. CalculateBaseScaling receives these unless the break calculation supplies
            // its own.
            double cutOutPartsLengthSum = 1e-6;
            double addOperationsLengthSum = GapInCm * MinimumRelativeGapLength;

            List<PossibleBreakRange> sortedPossibleBreakRanges = null;

            // Create bounding box of the 2D profile
            BBox2D bBox = new BBox2D();
            segment.Definition.Profiles.ExtendBBox(bBox);

            bool changedScaling = false;

            // The break calculation may move startPoint and endPoint, which are passed by
            // reference, and the camera below is centred between them. It also returns a scaling;
            // when that scaling counts as changed, the base scaling computation further down is
            // skipped.
            if (breakOperationCreated)
            {
                // Create break operations on base view
                BreakCreationParameters breakCreationParameters = ManufacturingDrawingBreaks.CalculateRawBreakPositions
                    (segment,
                    direction,
                    totalCutLengthInCm,
                    GapInCm * MinimumRelativeGapLength,
                    GapInCm * MinimumRelativeGapLength,
                    sheet.Width,
                    sheet.Height,
                    bBox.Width,
                    bBox.Height,
                    drawingPositioning.TextBlockHeight,
                    1.0,
                    ref startPoint,
                    ref endPoint,
                    out sortedPossibleBreakRanges);

                cutOutPartsLengthSum = breakCreationParameters.CutOutPartsLengthSum_;
                addOperationsLengthSum = breakCreationParameters.AddedBreaksLength_;
                changedScaling = breakCreationParameters.ChangedScaling_;
                drawingPositioning.Scaling = breakCreationParameters.Scaling_;

                // Ranges are saved only when some exist. TEXTBLOCK_HEIGHT is written only then
                // too, and Update runs the break check only for sheets whose stored height is
                // above 0.
                if (!(sortedPossibleBreakRanges is null) && sortedPossibleBreakRanges.Count > 0)
                {
                    genData.Set(BREAKMINVALUES, sortedPossibleBreakRanges.Select(b => b.DistanceStartPointToMin).ToList());
                    genData.Set(BREAKMAXVALUES, sortedPossibleBreakRanges.Select(b => b.DistanceStartPointToMax).ToList());
                    genData.Set(TEXTBLOCK_HEIGHT, drawingPositioning.TextBlockHeight);
                }
            }

            Camera cam = CreateCamera(segment, startPoint, endPoint, direction);  // Camera to transform the 3D world

            double sheetWidth = sheet.Width;
            double sheetHeight = sheet.Height;
            double bBoxWidth = bBox.Width;
            double bBoxHeight = bBox.Height;

            // The locals hold the sheet and profile sizes because properties can't be passed by
            // reference. The helper gets the cut, cut-out and added lengths, the sizes and the
            // text block height, with the base view allowed 70% of the sheet width.
            if (!changedScaling)
            {
                double relBaseViewWidth = 0.7;
                drawingPositioning.Scaling = ManufacturingDrawingHelpers.CalculateBaseScaling
                    (ref totalCutLengthInCm, ref cutOutPartsLengthSum, ref addOperationsLengthSum, ref sheetWidth, ref sheetHeight, ref bBoxWidth, ref bBoxHeight, ref drawingPositioning.TextBlockHeight, ref relBaseViewWidth);
            }

            _ = ComponentHelper.NativeDefinition(_ElevationRef).Document;

            // The position depends on the scaling, so it is computed only after the scaling is
            // final.
            Point2d positionBaseView = CalcBaseDrawingViewPosition(sheet.Width, sheet.Height, bBox, drawingPositioning.Scaling, drawingPositioning);

            drawingPositioning.PositionBaseView = positionBaseView;

            // Created with the camera and scaling from above; SetVisibility then leaves only the
            // segment visible.
            DrawingView baseView = CreateBaseView(sheet, segment, cam, drawingPositioning);

            List<MinMaxPoints> breakPointsProjected = null;
            List<MinMaxPoints> breakPointsScaled = null;

            // The break ranges are projected into the base view's coordinates, using its camera,
            // centre and width; the scaled positions become the break operations on the view.
            if (sortedPossibleBreakRanges != null && (sortedPossibleBreakRanges.Count >= 1) && breakOperationCreated)
            {
                //Transform to base view coordinate system
                ManufacturingDrawingBreaks.TransformBreakPositionsIntoBaseViewCoordinateSystem
                    (baseView.Camera,
                    baseView.Center,
                    baseView.Width,
                    1.0,
                    sortedPossibleBreakRanges,
                    direction,
                    totalCutLengthInCm,
                    out breakPointsProjected,
                    out breakPointsScaled);

                ManufacturingDrawingBreaks.SetBreakOperationsOnBaseView(
                    baseView,
                    1.0,
                    breakPointsScaled);
            }

            // Updates stay deferred while the projected views are added, moved and the perspective
            // view rescaled, and are switched back on right after the perspective scale is set.
            _Doc.DrawingSettings.DeferUpdates = true;

            // Create section view
            DrawingView sectionView = CreateSectionView(baseView, bBox, ref drawingPositioning);
            // Each projected view is created first and positioned afterwards, using the base
            // view's scale. E.g. for a 42 x 29.7 sheet, a profile 8 wide and scale 0.5, the
            // section view goes to x = 29.4 + 2.1 + 4.2 + 2 = 37.7, at the base view's height.
            drawingPositioning.PositionSectionView = CalcDrawingViewProjectionPosition(baseView, ManufacturingDrawingView.Section, bBox, drawingPositioning);

            // Create top view
            DrawingView topView = CreateTopView(baseView, bBox, ref drawingPositioning);
            drawingPositioning.PositionTopView = CalcDrawingViewProjectionPosition(baseView, ManufacturingDrawingView.Top, bBox, drawingPositioning);
           
            // Create bottom view
            DrawingView bottomView = CreateBottomView(baseView, bBox, ref drawingPositioning);
            drawingPositioning.PositionBottomView = CalcDrawingViewProjectionPosition(baseView, ManufacturingDrawingView.Bottom, bBox, drawingPositioning);

            // Create perspective view
            DrawingView perspectiveView = CreatePerspectiveView(baseView, bBox, ref drawingPositioning);
            drawingPositioning.PositionProjectionView = CalcDrawingViewProjectionPosition(baseView, ManufacturingDrawingView.Perspective, bBox, drawingPositioning);

            // Set positions of created projection views
            sectionView.Position = drawingPositioning.PositionSectionView;
            topView.Position = drawingPositioning.PositionTopView;
            bottomView.Position = drawingPositioning.PositionBottomView;
            perspectiveView.Position = drawingPositioning.PositionProjectionView;

            // The perspective scale does not depend on the base scaling: the helper's value times
            // 0.5.
            double perspectiveScalingFactor = AdditionalPerspectiveScalingFactor;

            sheetWidth = sheet.Width;
            sheetHeight = sheet.Height;
            bBoxWidth = bBox.Width;
            bBoxHeight = bBox.Height;

            drawingPositioning.PerspectiveScaling = ManufacturingDrawingHelpers.CalculatePerspectiveScaling
                (ref totalCutLengthInCm, ref sheetWidth, ref sheetHeight, ref bBoxWidth, ref bBoxHeight, ref drawingPositioning.TextBlockHeight) * perspectiveScalingFactor;

            // Detaching the view from the base view's scale lets the scale set next take effect as
            // its own.
            if (perspectiveView.ScaleFromBase)
            {
                perspectiveView.ScaleFromBase = false;
            }

            perspectiveView.Scale = drawingPositioning.PerspectiveScaling;
            _Doc.DrawingSettings.DeferUpdates = false;

            // The perspective view does not take over the base view's breaks.
            if (perspectiveView.InheritBreak)
            {
                perspectiveView.InheritBreak = false;
            }
            return sheet;
        }

        /// <summary>
        /// Layout values for one sheet, passed by reference through the drawing steps. The Rel
        /// fields are fractions of the sheet size; the heights and positions are in sheet
        /// coordinates.
        /// </summary>
        internal struct ManufacturingDrawingPositioning
        {
            internal double RelLeftAnchorPos;
            internal double RelTopAnchorPos;
            internal double RelVerticalSpaceDist;
            /// <summary>
            /// Title block height, plus the parts table height when the block is at the top;
            /// vertical positions subtract it only when IsTitleBlockOnTop is set.
            /// </summary>
            internal double TextBlockHeight;
            internal bool IsTitleBlockOnTop;
            /// <summary>
            /// Base view scale; the projected view positions read the scale back from the created
            /// base view.
            /// </summary>
            internal double Scaling;
            internal double PerspectiveScaling;
            internal Point2d PositionBaseView;
            internal Point2d PositionTopView;
            internal Point2d PositionBottomView;
            internal Point2d PositionSectionView;
            internal Point2d PositionProjectionView;
        }

        /// <summary>
        /// Selects which projected view CalcDrawingViewProjectionPosition places; Side has no case
        /// there and yields null.
        /// </summary>
        internal enum ManufacturingDrawingView
        {
            Side,
            Top,
            Bottom,
            Section,
            Perspective
        }

        /// <summary>
        /// Brings the drawing in line with the model. It collects segments without a sheet, sorts
        /// existing sheets into those to delete and those to redraw, draws new and changed sheets,
        /// and deletes or marks the rest. A final pass merges sheets of the same tag and resets
        /// part visibility in each view. A cancel returns at once, keeping the work done so far.
        /// </summary>
        public void Update(ManufacturingDrawingObjectsFilter mdoFilter, bool doDelete)
        {
            if (_ElevationRef is null)
            {
                return;
            }

            // Keeps the style the drawing was created with; when there is no view to read it from,
            // shaded is used.
            if (_Doc.Sheets.Count > 0 && _Doc.Sheets[1].DrawingViews.Count > 0)
            {
                BaseDrawingViewStyle = _Doc.Sheets[1].DrawingViews[1].ViewStyle;
            }
            else
            {
                BaseDrawingViewStyle = DrawingViewStyleEnum.kShadedDrawingViewStyle;
            }

            ObjectsFilter = mdoFilter;

            // Starts at 1 and gains one step per new segment found below; the remaining steps are
            // added before progress starts.
            int progressMax = 1;

            // Same selection as in the first constructor.
            var bars = ModelRequester.GetBars(_ElevationRef).Where(bar => !ModelHelper.IsLogiKalElement(bar.Reference.Parent)).Select(b => b.Reference).ToList();

            var newSegmentIDs = new List<BarSegmentID>();

            // The cut class name that the first constructor stored on the document, looked up in
            // the element's library; the segment filters compare against this class.
            var docGenData = AttributeHelper.GetGenData(_Doc);
            var strCutClass = docGenData.Get(CUTCLASS, "");
            var cutClass = this._ElevationRef.CutClassLib.Get(strCutClass); // Get CutClass of the DrawingModule from the broader CutClassLib

            // With every filter, sheets are added only for segments that have none; the filters
            // other than the one for parts not yet in the drawing also remove sheets of hidden
            // objects further down.
            foreach (var bar in bars)
            {
                // The bar-level check runs first, so no segment of a bar that is filtered out is
                // considered.
                if (VisibilityFilter(bar)) { continue; }
                foreach (var chain in bar.PartChains)
                {
                    foreach (var segment in chain.Segments)
                    {
                        if (VisibilityFilter(bar, segment, cutClass)) { continue; }
                        // A segment without a sheet of its own is collected, even when another
                        // segment with its tag already has one; the last pass deletes the
                        // duplicate sheets this creates.
                        if (GetCorrespondingSheet(bar, segment) == null)
                        {
                            progressMax++;
                            newSegmentIDs.Add(segment.Id);
                        }
                    }
                }
            }

            // Check for modified or deleted objects
            bool cancel = false;
            // Sheets whose segment still exists but whose content must be drawn again in place.
            var segmentsToDeleteLeadingInNewManufacturingDrawing = new List<Sheet>();
            // Sheets whose bar or segment is gone or hidden; depending on doDelete they are later
            // deleted or marked.
            var sheetsToDelete = new List<Sheet>();
            foreach (Sheet sheet in _Doc.Sheets)
            {
                // Sheets without attribute data, i.e. not drawn for a segment, are skipped.
                var genDataSheet = AttributeHelper.GetGenData(sheet, false);
                if (genDataSheet == null)
                {
                    continue;
                }


                var barId = BarID.Get(genDataSheet);

                IBar correspondingManufacturingDrawingBar = null;
                bool useBreaks = genDataSheet.Get(USE_BREAKS, false);
                foreach (var currentBar in bars)
                {
                    if (currentBar.Id == barId)
                    {
                        correspondingManufacturingDrawingBar = currentBar;
                        break;
                    }
                }

                // Checks run in this order, and the first that applies ends this sheet's handling:
                // bar gone, bar hidden, segment gone, segment hidden, segment tagged, part
                // definition changed, cut length changed, break ranges changed. Under the filter
                // for parts not yet in the drawing, hidden objects keep their sheets.
                if (correspondingManufacturingDrawingBar == null)
                {
                    sheetsToDelete.Add(sheet);
                    continue;
                }
                else if (!ObjectsFilter.Equals(ManufacturingDrawingObjectsFilter.PartsWhichAreNotInManufacturingDrawing) && VisibilityFilter(correspondingManufacturingDrawingBar))
                {
                    sheetsToDelete.Add(sheet);  // a sheet of an element e.g. wall, which "changed" to hided is still in the Manufacturingdrawing
                    continue;
                }

                var segmentId = BarSegmentID.Get(genDataSheet);

                var segment = correspondingManufacturingDrawingBar.GetSegment(segmentId);
                if (segment == null)
                {
                    sheetsToDelete.Add(sheet);
                    continue;
                }
                else if (!ObjectsFilter.Equals(ManufacturingDrawingObjectsFilter.PartsWhichAreNotInManufacturingDrawing) && VisibilityFilter(correspondingManufacturingDrawingBar, segment))
                {
                    sheetsToDelete.Add(sheet); // a sheet of a segment which is hidden
                    continue;
                }
                else if (segment.Tag.Value != String.Empty)
                {
                    segmentsToDeleteLeadingInNewManufacturingDrawing.Add(sheet);
                    continue;  // if a tagged segment is wrong/deleted/changed the whole tagged category must be change. Thus take it into segmentsToDeleteLeadingInNewManufacturingDrawing
                }
                else if (!new PartDefinitionID(genDataSheet.Get(PART_DEFID, Guid.Empty)).Equals(segment.Definition.Id))
                {
                    segmentsToDeleteLeadingInNewManufacturingDrawing.Add(sheet);
                    continue;  // if partDefinition is wrong/deleted/changed the whole Sheet must be changed. Thus take it into segmentsToDeleteLeadingInNewManufacturingDrawing
                }

                // The stored length is compared as millimetres: a sheet stored with 1200 is
                // redrawn when the segment now measures 1250 mm.
                double cutLength = genDataSheet.Get(SEGMENT_LEN, 0.0);

                if (!segment.CutLength.Equals(new Millimeter(cutLength)))
                {
                    segmentsToDeleteLeadingInNewManufacturingDrawing.Add(sheet);
                    continue;  // if cutLength is wrong/deleted/changed the whole Sheet must be changed. Thus take it into segmentsToDeleteLeadingInNewManufacturingDrawing
                }

                // Breaks are checked only for sheets drawn with breaks that saved ranges. The raw
                // ranges are recomputed with the stored text block height and compared with the
                // saved ones.
                double textBlockHeight = genDataSheet.Get(TEXTBLOCK_HEIGHT, 0.0);
                if (useBreaks && textBlockHeight > 0.0)
                {
                    Point3D startPoint = segment.Route.Start;
                    Point3D endPoint = segment.Route.End;
                    UnitVector3D direction = segment.Route.Direction;
                    double totalCutLengthInCm = segment.CutLength.ToCentimeter().Value;

                    List<PossibleBreakRange> sortedPossibleBreakRanges = null;

                    // Create bounding box of the 2D profile
                    BBox2D bBox = new BBox2D();
                    segment.Definition.Profiles.ExtendBBox(bBox);

                    ManufacturingDrawingBreaks.CalculateRawBreakPositions
                        (segment,
                        direction,
                        totalCutLengthInCm,
                        GapInCm * MinimumRelativeGapLength,
                        GapInCm * MinimumRelativeGapLength,
                        sheet.Width,
                        sheet.Height,
                        bBox.Width,
                        bBox.Height,
                        textBlockHeight,
                        1.0,
                        ref startPoint,
                        ref endPoint,
                        out sortedPossibleBreakRanges);

                    List<PossibleBreakRange> savedSortedPossibleBreakRanges = null;

                    // The saved ranges are rebuilt only when both lists exist and have equal
                    // counts; otherwise FeaturesChanged receives null for them.
                    List<double> minValues = genDataSheet.Get<List<double>>(BREAKMINVALUES);
                    List<double> maxValues = genDataSheet.Get<List<double>>(BREAKMAXVALUES);

                    if (minValues != null && maxValues != null && minValues.Count == maxValues.Count)
                    {
                        savedSortedPossibleBreakRanges = new List<PossibleBreakRange>();

                        for (int minMaxCounter = 0; minMaxCounter < minValues.Count; minMaxCounter++)
                        {
                            savedSortedPossibleBreakRanges.Add(new PossibleBreakRange(minValues[minMaxCounter], maxValues[minMaxCounter]));
                        }
                    }

                    // Any difference between the saved and the recomputed ranges sends the sheet
                    // to redrawing.
                    if (ManufacturingDrawingBreaks.FeaturesChanged(savedSortedPossibleBreakRanges, sortedPossibleBreakRanges))
                    {
                        segmentsToDeleteLeadingInNewManufacturingDrawing.Add(sheet);
                        continue; // if feature is wrong/deleted/changed the whole Sheet must be changed. Thus take it into segmentsToDeleteLeadingInNewManufacturingDrawing
                    }
                }
            }

            // Prefix placed before each segment or sheet name in progress messages.
            String progressStepName = Texts.StateNames[ManufacturingDrawingTexts.States.ProcessSheet];
            var newSegmentSheets = new List<Sheet>();

            // Total = the count from above (1 plus the new segments) + the new segments again +
            // sheets to redraw + all sheets + 1. E.g. 2 new, 1 to redraw and 5 sheets give 3 + 2 +
            // 1 + 5 + 1 = 12.
            progressMax +=
                newSegmentIDs.Count +
                segmentsToDeleteLeadingInNewManufacturingDrawing.Count + _Doc.Sheets.Count +
                1;

            _Progress?.Start(progressMax);

            // New sheets are drawn without breaks, whatever the sheets' original settings were.
            foreach (var newSegmentId in newSegmentIDs)
            {
                // The segment is looked up again by id in the element's source.
                var newSegment = ModelRequester.GetBarPartSegment(_ElevationRef.Source, newSegmentId);

                var newBar = newSegment.Bar;

                // Filtered again with the cut class, as the collecting loop already did.
                if (VisibilityFilter(newBar, newSegment, cutClass)) { continue; }

                string progressStatusMessage = progressStepName + newSegment.DisplayName;
                cancel = ProgressStepWithCheck(progressStatusMessage);

                if (cancel)
                {
                    return;
                }
                int segmentAmount = countTags(bars, newSegment, cutClass);
                var sheetC = ManufacturingDrawingSegment(newSegment, false, segmentAmount);
                if (sheetC != null)
                {
                    newSegmentSheets.Add(sheetC);
                }
            }

            // Each sheet is cleared and redrawn as the same sheet object, using the ids and break
            // option it stored.
            foreach (var deleteLeadingManufacturingDrawingSheet in segmentsToDeleteLeadingInNewManufacturingDrawing)
            {
                var progressStatusMessage = progressStepName + deleteLeadingManufacturingDrawingSheet.Name;
                cancel = ProgressStepWithCheck(progressStatusMessage);
                if (cancel) return;

                // Views are removed before the segment lookup, so a sheet whose segment can't be
                // found or is filtered out stays without views.
                foreach (DrawingView drawView in deleteLeadingManufacturingDrawingSheet.DrawingViews)
                {
                    drawView.Delete();
                }

                var genData = AttributeHelper.GetGenData(deleteLeadingManufacturingDrawingSheet);

                var barIdLeadingInNewManufacturingDrawing = BarID.Get(genData);
                var segmentIdLeadingInNewManufacturingDrawing = BarSegmentID.Get(genData);

                IBarPartSegment correspondingSegmentLeadingInNewManufacturingDrawing = GetCorrespondingSegment(barIdLeadingInNewManufacturingDrawing, segmentIdLeadingInNewManufacturingDrawing);

                if (correspondingSegmentLeadingInNewManufacturingDrawing != null)
                {
                    var bar = correspondingSegmentLeadingInNewManufacturingDrawing.Bar;
                    // This check includes the cut class, unlike the checks that placed the sheet
                    // in this list.
                    if (!VisibilityFilter(bar, correspondingSegmentLeadingInNewManufacturingDrawing, cutClass))
                    {
                        int segmentAmount = countTags(bars, correspondingSegmentLeadingInNewManufacturingDrawing, cutClass);
                        ManufacturingDrawingSegment(correspondingSegmentLeadingInNewManufacturingDrawing, genData.Get(USE_BREAKS, false), segmentAmount, deleteLeadingManufacturingDrawingSheet);
                    }
                }
            }

            progressStepName = Texts.StateNames[ManufacturingDrawingTexts.States.RemoveSheet];

            foreach (var oldSheet in sheetsToDelete)
            {
                var progressStatusMessage = progressStepName + oldSheet.Name;
                cancel = ProgressStepWithCheck(progressStatusMessage);

                if (cancel)
                {
                    return;
                }

                // With doDelete the sheet is deleted. Otherwise its attribute data is cleared, its
                // name gets the deleted label and keeps only the text before the first colon, and
                // its views are removed. A sheet whose data is already empty is left unchanged.
                if (doDelete)
                {
                    oldSheet.Delete(false);
                }
                else
                {
                    var genData = AttributeHelper.GetGenData(oldSheet);
                    if (!genData.IsEmpty)
                    {
                        genData.Clear();
                        oldSheet.Name = Texts.StateNames[ManufacturingDrawingTexts.States.Deleted] + " " + oldSheet.Name.Split(':')[0];

                        foreach (DrawingView drawView in oldSheet.DrawingViews)
                        {
                            drawView.Delete();
                        }
                    }
                }
            }

            // Final pass: updates the document once, then checks every sheet that has views.
            progressStepName = Texts.StateNames[ManufacturingDrawingTexts.States.UpdateSheet];
            cancel = ProgressStepWithCheck(progressStepName);

            if (cancel)
            {
                return;
            }

            // only update document if it needs update
            if (_Doc.RequiresUpdate)
            {
                _Doc.Update();
            }

            // Tags whose first sheet has been seen. Later sheets with the same tag are deleted, so
            // one sheet per tag remains, named after the tag.
            var correctView = new List<string>();

            foreach (Sheet sheet in _Doc.Sheets)
            {
                if (sheet.DrawingViews.Count == 0)
                {
                    continue;
                }

                var progressStatusMessage = progressStepName + sheet.Name;
                cancel = ProgressStepWithCheck(progressStatusMessage);

                if (cancel)
                {
                    return;
                }

                var genData = AttributeHelper.GetGenData(sheet);

                var barId = BarID.Get(genData);
                var segmentId = BarSegmentID.Get(genData);

                // Sheets whose stored ids no longer resolve are left unchanged.
                var segment = GetCorrespondingSegment(barId, segmentId);
                if (segment != null)
                {
                    // Untagged segments change nothing here, because the empty tag is never added
                    // to the list.
                    if (!correctView.Contains(segment.Tag.Value))
                    {
                        if (segment.Tag.Value != string.Empty)
                        {
                            sheet.Name = segment.Tag.Value + " - " + segment.DisplayName;
                            correctView.Add(segment.Tag.Value);
                        }    
                    }
                    else
                    {
                        if (segment.Tag.Value != string.Empty)
                        {
                            sheet.Delete(false);
                            continue;
                        }
                    }
                    // In each view of an assembly, only the occurrence of the segment's bar is
                    // touched: among its sub-occurrences, the one named like the segment's
                    // occurrence is shown and every other one is hidden. Visibility is set only
                    // where it differs.
                    foreach (DrawingView view in sheet.DrawingViews)
                    {
                        DocumentDescriptor referencedDocumentDescriptor = view.ReferencedDocumentDescriptor;
                        if (referencedDocumentDescriptor.ReferencedDocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                        {
                            var referencedDocument = referencedDocumentDescriptor.ReferencedDocument as AssemblyDocument;
                            foreach (ComponentOccurrence elevationOccurrence in referencedDocument.ComponentDefinition.Occurrences
                            )
                            {
                                {
                                    // cases overall: occurrence or subOccurrence
                                    if (ComponentHelper.GetComponentOccurrence(segment.Bar) == elevationOccurrence)
                                    {
                                        // Loop level 1 case the proxy is a sub-occurrence of Occurrence
                                        var availableViews = elevationOccurrence.SubOccurrences;
                                        ComponentOccurrence right = ComponentHelper.GetComponentOccurrence(segment);
                                        foreach (ComponentOccurrence availableView in availableViews)
                                        {
                                            var saveAccess = view.GetVisibility(availableView);
                                            if (right.Name == availableView.Name)
                                            {
                                                if (!saveAccess)
                                                    view.SetVisibility(availableView, true);
                                            }
                                            else
                                            {
                                                if (saveAccess)
                                                    view.SetVisibility(availableView, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Last progress step, after all sheets are processed.
            _Progress?.StepWithCheck(string.Empty);
        }

        /// <summary>
        /// The drawing document; null when the first constructor returned before adding it.
        /// </summary>
        public object NativeObject => _Doc;

        /// <summary>
        /// The host's view style for the style chosen in the settings: shaded or not, hidden lines
        /// shown or removed.
        /// </summary>
        static DrawingViewStyleEnum ToDrawingViewStyle(ManufacturingDrawingViewStyle style)
        {
            switch (style)
            {
                case ManufacturingDrawingViewStyle.HiddenLineShade:
                    return DrawingViewStyleEnum.kShadedHiddenLineDrawingViewStyle;
                case ManufacturingDrawingViewStyle.HiddenLineNoShade:
                    return DrawingViewStyleEnum.kHiddenLineDrawingViewStyle;
                case ManufacturingDrawingViewStyle.HiddenLineRemovedNoShade:
                    return DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;
                // Any other style value maps to the plain shaded style.
                default:
                    return DrawingViewStyleEnum.kShadedDrawingViewStyle;
            }
        }

        /// <summary>
        /// Adds a sheet for each given segment that has none yet by the constructor's rules (one sheet
        /// per tag, none for the bars of LogiKal elements), the value being the amount in its parts
        /// table; stops when the progress is cancelled.
        /// </summary>
        public void GenerateSheets(Dictionary<IBarPartSegment, int> segmentData, bool useBreaks, IProgressReporter progress)
        {
            if (_Doc == null || segmentData == null)
                return;

            foreach (var pair in segmentData)
            {
                var bar = pair.Key.Bar;
                if (bar != null && GetCorrespondingSheet(bar, pair.Key) != null)
                    continue;
                // For a tagged segment, any key with the same tag that has a sheet blocks it,
                // including sheets drawn earlier in this loop. E.g. of three segments tagged B
                // only the first is drawn, with the amount its value gives.
                if (ModelHelper.IsLogiKalElement(bar.Parent) || pair.Key.Tag.Value != string.Empty
                    && segmentData.Keys.Any(segment => segment.Tag.Value == pair.Key.Tag.Value && GetCorrespondingSheet(segment.Bar, segment) != null))
                    continue;
                // The dictionary value becomes the table amount, and a new sheet is always added.
                ManufacturingDrawingSegment(pair.Key, useBreaks, pair.Value);
                // Uses the progress passed in, not the one given to the constructor; a true result
                // from StepWithCheck stops the loop.
                if (progress != null && progress.StepWithCheck(pair.Key.DisplayName))
                    break;
            }
            // The document is updated once after the loop, also when it was stopped.
            _Doc.Update();
        }

        /// <summary>
        /// Brings the drawing in line with the model for the segments the caller chose: the others
        /// get no sheet, and their sheets are removed or marked as those of hidden objects.
        /// </summary>
        public void Update(Dictionary<IBarPartSegment, int> segmentData, bool sheetOnly, bool doDelete, IProgressReporter progress)
        {
            // A null dictionary leaves _Segments null, so every segment takes part. The list stays
            // set and also filters later calls to GenerateSheets and Update.
            _Segments = segmentData?.Keys.Select(segment => segment.Id).ToList();
            Update(ObjectsFilter, doDelete);
        }

        /// <summary>The segments the last update was given; null draws every segment.</summary>
        List<BarSegmentID> _Segments;

        /// <summary>
        /// Without a reporter, the work never counts as cancelled.
        /// </summary>
        private bool ProgressStepWithCheck(in string progressStatusMessage)
        {
            if (_Progress is null)
            {
                return false;
            }
       
            return _Progress.StepWithCheck(progressStatusMessage);
        }

        /// <summary>
        /// Prepares a new drawing: the length precision, the name from the settings, and the cut
        /// class (none for all classes), which Update reads back. False when the template gives
        /// no sheet to draw on.
        /// </summary>
        private static bool initDrawingDocument(DrawingDocument doc, ManufacturingDrawingSettings settings, CutClass cutClass, int precisionValue)
        {
            if (doc.Sheets.Count == 0)
            {
                return false;
            }

            // Applies the clamped precision that CreatePartTable later uses to format cut lengths.
            doc.UnitsOfMeasure.LengthDisplayPrecision = precisionValue;
            if (!string.IsNullOrEmpty(settings.Name))
            {
                doc.DisplayName = settings.Name;
            }

            AttributeHelper.GetGenData(doc).Set(CUTCLASS, cutClass?.Name ?? "");
            return true;
        }

        /// <summary>
        /// Counts each segment that passes the bar and segment filters; tagged segments are counted
        /// one by one, even though they share a sheet.
        /// </summary>
        private int CalcProgressMax(IEnumerable<IBar> bars, CutClass cutClass)
        {
            var progressMax = 0;
            foreach (var bar in bars)
            {
                if (VisibilityFilter(bar)) { continue; }
                foreach (var chain in bar.PartChains)
                {
                    foreach (var segment in chain.Segments)
                    {
                        if (VisibilityFilter(bar, segment, cutClass)) { continue; }
                        progressMax++; 
                    }
                }
            }

            return progressMax;
        }

        /// <summary>
        /// Sizes columns 1, 2, 4 and 5 to their content and gives column 3 the rest of the table
        /// width. Only the first data row and the headers are considered; each is measured by
        /// placing a fitted note on the first sheet and deleting it again.
        /// </summary>
        private void SetTableColumnWidth(CustomTable customTable, double tableWidth)
        {
            // The font size serves as padding added to each measured column width.
            double stdColumnSpace = customTable.DataTextStyle.FontSize;
            Row row = customTable.Rows[1];
            Point2d insertionPoint2d = (_App.PlatformApplication as Application).TransientGeometry.CreatePoint2d(0, 0);

            // Change the columns of "Amount", "Part number", "Material", "Cutting length" manually and provide more space for "Description"

            Columns columns = customTable.Columns;
            // Whichever string has more characters is measured; the width is the fitted text width
            // plus one font size, e.g. 2.4 + 0.35 = 2.75. Columns and row cells are 1-based, while
            // _ColumnNames is 0-based.
            var widestColEntry = row[1].Value.Length > _ColumnNames[0].Length ? row[1].Value : _ColumnNames[0];
            GeneralNote fittedText = _Doc.Sheets[1].DrawingNotes.GeneralNotes.AddFitted(insertionPoint2d, widestColEntry, customTable.DataTextStyle);
            columns[1].Width = fittedText.FittedTextWidth + stdColumnSpace;
            fittedText.Delete();
            widestColEntry = row[2].Value.Length > _ColumnNames[1].Length ? row[2].Value : _ColumnNames[1];
            fittedText = _Doc.Sheets[1].DrawingNotes.GeneralNotes.AddFitted(insertionPoint2d, widestColEntry, customTable.DataTextStyle);
            columns[2].Width = fittedText.FittedTextWidth + stdColumnSpace;
            fittedText.Delete();
            widestColEntry = row[4].Value.Length > _ColumnNames[3].Length ? row[4].Value : _ColumnNames[3];
            fittedText = _Doc.Sheets[1].DrawingNotes.GeneralNotes.AddFitted(insertionPoint2d, widestColEntry, customTable.DataTextStyle);
            columns[4].Width = fittedText.FittedTextWidth + stdColumnSpace;
            fittedText.Delete();
            widestColEntry = row[5].Value.Length > _ColumnNames[4].Length ? row[5].Value : _ColumnNames[4];
            fittedText = _Doc.Sheets[1].DrawingNotes.GeneralNotes.AddFitted(insertionPoint2d, widestColEntry, customTable.DataTextStyle);
            columns[5].Width = fittedText.FittedTextWidth + stdColumnSpace;
            fittedText.Delete();

            // The width left for the description column, e.g. 18 - 1.2 - 3 - 2.5 - 3.3 = 8.0.
            var restColumnWidth = tableWidth
                                   - columns[1].Width
                                   - columns[2].Width
                                   - columns[4].Width
                                   - columns[5].Width;

            // Applied only when more than two font sizes remain; otherwise the description column
            // keeps its current width.
            if (restColumnWidth > stdColumnSpace * 2.0)
            {
                columns[3].Width = restColumnWidth; // insert the rest of width to "Description"
            }
        }

        /// <summary>
        /// Writes the amount, tag, segment name, material and cut length into a new one-row table
        /// when the sheet has none, or else into the first row of its first table. It then sizes
        /// the columns to the title block width and places the table by the title block's corner.
        /// </summary>
        private void CreatePartTable(IBarPartSegment segment, int segmentAmount, Sheet sheet, ref ManufacturingDrawingPositioning drawingPositioning)
        {
            CustomTables customTables = sheet.CustomTables;

            string[] measureUnit = segment.CutLength.ToString().Split(' ');
            // The value is formatted with the document precision and followed by the last
            // space-separated word of the length's text, e.g. 1234.56 at precision 1 gives 1234.6
            // followed by that word.
            string adaptedCutLength = segment.CutLength.Value.ToString("F" + _Doc.UnitsOfMeasure.LengthDisplayPrecision.ToString()) + " " + measureUnit[measureUnit.Length - 1];

            if (customTables.Count == 0)
            {
                // Create CustomTable by filling it with default data

                string[] rowContents =
                {
                    segmentAmount.ToString(),
                    segment.Tag.Value,
                    segment.DisplayName,
                    segment.Definition.Material.DisplayName,
                    adaptedCutLength
                };

                Point2d insertionPoint2d = (_App.PlatformApplication as Application).TransientGeometry.CreatePoint2d(0, 0);

                CustomTable customTable =
                    customTables.Add("Bauteil",
                        insertionPoint2d,
                        _ColumnNames.Length,
                        1,
                        _ColumnNames,
                        rowContents);

                if (customTable == null)
                {
                    return;
                }

                customTable.ShowTitle = false;
            }
            else
            {
                // A template table with fewer columns than there are headers can't take the five
                // values and throws.
                if (customTables[1].Columns.Count < _ColumnNames.Length)
                {
                    throw new NotSupportedException("Table has too few columns (" + customTables[1].Columns.Count + "), expected was " + _ColumnNames.Length + "!");
                }
                // There is a table from the template, fill it
                Row row = customTables[1].Rows[1];
                row[1].Value = segmentAmount.ToString();
                row[2].Value = segment.Tag.Value;
                row[3].Value = segment.DisplayName;
                row[4].Value = segment.Definition.Material.DisplayName;
                row[5].Value = adaptedCutLength;
            }

            Box2d titleBlockRangeBox = sheet.TitleBlock.RangeBox;

            double titleBlockWidth = titleBlockRangeBox.MaxPoint.X - titleBlockRangeBox.MinPoint.X;
            SetTableColumnWidth(customTables[1], titleBlockWidth);

            // Heights of the parts table and of the title block, both used in the corner positions
            // below.
            Box2d tbRangeBox = customTables[1].RangeBox;
            double tbHeight = tbRangeBox.MaxPoint.Y - tbRangeBox.MinPoint.Y;
            double tbbHeight = titleBlockRangeBox.MaxPoint.Y - titleBlockRangeBox.MinPoint.Y;

            Box2d borderRangeBox = sheet.Border.RangeBox;
            // Gap between the border and the right sheet edge; left-hand title blocks use the same
            // value as their left offset.
            double borderRightHeight = sheet.Width - borderRangeBox.MaxPoint.X;
            // Gap between the border's top and the sheet's top edge; every corner uses it as the
            // vertical margin.
            double borderButtomHeight = sheet.Height - borderRangeBox.MaxPoint.Y;
            var tbLocation = sheet.TitleBlock.Location;

            Application oldApp = _App.PlatformApplication as Application;

            // Bottom corners place the table at y = title block height + table height + margin.
            // Top corners place it at y = sheet height - title block height - margin and add the
            // table height to TextBlockHeight, so the views are shifted below both. Any other
            // location leaves the table where it is.
            if (tbLocation == TitleBlockLocationEnum.kBottomRightPosition)
            {
                customTables[1].Position = oldApp.TransientGeometry.CreatePoint2d(sheet.Width - titleBlockWidth - borderRightHeight, tbbHeight + tbHeight + borderButtomHeight);
            }
            else if (tbLocation == TitleBlockLocationEnum.kBottomLeftPosition)
            {
                customTables[1].Position = oldApp.TransientGeometry.CreatePoint2d(borderRightHeight, tbbHeight + borderButtomHeight + tbHeight);
            }
            else if (tbLocation == TitleBlockLocationEnum.kTopRightPosition)
            {
                customTables[1].Position = oldApp.TransientGeometry.CreatePoint2d(sheet.Width - titleBlockWidth - borderRightHeight, sheet.Height - tbbHeight - borderButtomHeight);
                drawingPositioning.TextBlockHeight += tbHeight;
            }
            else if (tbLocation == TitleBlockLocationEnum.kTopLeftPosition)
            {
                customTables[1].Position = oldApp.TransientGeometry.CreatePoint2d(borderRightHeight, sheet.Height - tbbHeight - borderButtomHeight);
                drawingPositioning.TextBlockHeight += tbHeight;
            }
        }

        /// <summary>
        /// Projected view to the right of the base view. The far-off X coordinate fixes only the
        /// direction from the base view, which determines the projection;
        /// ManufacturingDrawingSegment sets the real position afterwards.
        /// </summary>
        private DrawingView CreateSectionView(DrawingView baseView, BBox2D bBox, ref ManufacturingDrawingPositioning drawingPositioning)
        {
            Point2d projectedViewPosition = baseView.Position;
            projectedViewPosition.X = Int32.MaxValue;

            DrawingView sectionView = baseView.Parent.DrawingViews.AddProjectedView(baseView, projectedViewPosition, DrawingViewStyleEnum.kFromBaseDrawingViewStyle);

            return sectionView;
        }

        /// <summary>
        /// Projected view above the base view, with the far-off Y coordinate marking the direction
        /// only.
        /// </summary>
        private DrawingView CreateTopView(DrawingView baseView, BBox2D bBox, ref ManufacturingDrawingPositioning drawingPositioning)
        {
            Point2d projectedViewPosition = baseView.Position;
            projectedViewPosition.Y = Int32.MaxValue;

            DrawingView topView = baseView.Parent.DrawingViews.AddProjectedView(baseView, projectedViewPosition, DrawingViewStyleEnum.kFromBaseDrawingViewStyle);

            return topView;
        }

        /// <summary>
        /// Projected view below the base view, with the far-off negative Y coordinate marking the
        /// direction only.
        /// </summary>
        private DrawingView CreateBottomView(DrawingView baseView, BBox2D bBox, ref ManufacturingDrawingPositioning drawingPositioning)
        {
            Point2d projectedViewPosition = baseView.Position;
            projectedViewPosition.Y = -Int32.MaxValue;

            DrawingView BottomView = baseView.Parent.DrawingViews.AddProjectedView(baseView, projectedViewPosition, DrawingViewStyleEnum.kFromBaseDrawingViewStyle);

            return BottomView;
        }

        /// <summary>
        /// Projected view diagonally to the lower right of the base view, created at the base
        /// view's scale; ManufacturingDrawingSegment later sets its own scale.
        /// </summary>
        private DrawingView CreatePerspectiveView(DrawingView baseView, BBox2D bBox, ref ManufacturingDrawingPositioning drawingPositioning)
        {
            Point2d projectedViewPosition = baseView.Position;
            projectedViewPosition.X = Int32.MaxValue;
            projectedViewPosition.Y = -Int32.MaxValue;

            DrawingView perspectiveView = baseView.Parent.DrawingViews.AddProjectedView(baseView, projectedViewPosition, DrawingViewStyleEnum.kFromBaseDrawingViewStyle, baseView.Scale);

            return perspectiveView;
        }

        // segment local x-axis is equal to segment.Route.Direction
        private Camera CreateCamera(IBarPartSegment segment, in Point3D startPoint, in Point3D endPoint, in UnitVector3D direction)
        {
            // The profile's local 2D frame is lifted into 3D with z as the third axis and moved
            // into the route's coordinate system; its Y axis becomes the view's up direction.
            Matrix2D localTransForm = segment.GetLocalTransformation();
            
            Matrix3D cameraTransform = new Matrix3D(
                origin: new Point3D(localTransForm.Origin.X, localTransForm.Origin.Y, z: 0),
                xAxis: new Vector3D(x: localTransForm.XAxis.X, y: localTransForm.XAxis.Y, z: 0),
                yAxis: new Vector3D(x: localTransForm.YAxis.X, y: localTransForm.YAxis.Y, z: 0), 
                zAxis: new Vector3D(x: 0, y: 0, z: 1));
            
            cameraTransform.Transform(segment.Route.GetCoordinateSystem());

            Vector3D cameraYDirection = cameraTransform.YAxis;

            Camera camera = (_App.PlatformApplication as Application).TransientObjects.CreateCamera();
            // The target is the midpoint of the possibly break-adjusted start and end points, e.g.
            // (0,0,0) and (200,0,0) give (100,0,0).
            Point3D midPoint = ((startPoint.AsVector() + endPoint.AsVector()) / 2).AsPoint();
            camera.Target = GeometryFactory.Create(midPoint);
            // The eye is offset from the target by the cross product of the up axis and the route
            // direction, so the view looks across the segment, with its length running
            // perpendicular to the up direction.
            camera.Eye = GeometryFactory.Create(midPoint.Moved(cameraYDirection.VectorProduct(direction.AsVector())));

            camera.UpVector = GeometryFactory.CreateUnitVector(cameraYDirection);

            return camera;
        }

        /// <summary>
        /// Base view of the element's whole document in arbitrary orientation from the camera, at
        /// the stored scale, position and style; SetVisibility then hides everything except the
        /// segment.
        /// </summary>
        private DrawingView CreateBaseView(Sheet sheet, IBarPartSegment segment, Camera cam, ManufacturingDrawingPositioning drawingPositioning)
        {
            var componentDefinition = ComponentHelper.NativeDefinition(_ElevationRef);
            var componentDoc = componentDefinition.Document as _Document;

            DrawingView baseView = sheet.DrawingViews.AddBaseView(
                componentDoc,
                drawingPositioning.PositionBaseView,
                drawingPositioning.Scaling,
                ViewOrientationTypeEnum.kArbitraryViewOrientation,
                BaseDrawingViewStyle,
                "",
                cam
                );

            SetVisibility(baseView, segment);

            return baseView;
        }

        /// <summary>
        /// Shows only the path down to the segment. At the top level, only the first occurrence on
        /// its path stays visible; at each deeper level, only the proxied next occurrence on the
        /// path among its siblings. Visibility is changed only where it differs.
        /// </summary>
        private void SetVisibility(DrawingView view, IBarPartSegment segment)
        {
            // The element's parent supplies the top-level occurrences, or its source when it has
            // no parent.
            var referencedAssembly = ComponentHelper.NativeDefinition(_ElevationRef.Parent ?? _ElevationRef.Source) as AssemblyComponentDefinition;
            var occurrence = segment.GetNativeObjectOrProxy();

            // The path is 1-based; its first entry is the top-level occurrence to keep visible.
            ComponentOccurrence parent = occurrence.OccurrencePath[1];

            // Loop level 0: visual element show only ...
            foreach (ComponentOccurrence availableView in referencedAssembly.Occurrences)
            {
                if (ComponentHelper.IsValid(availableView))
                    if (availableView == parent)
                    {
                        if (!view.GetVisibility(availableView))
                            view.SetVisibility(availableView, true);
                    }
                    else
                    {
                        if (view.GetVisibility(availableView))
                            view.SetVisibility(availableView, false);
                    }
            }

            // Loop level 1: from parent to segment
            ComponentOccurrence left = null;

            // Passes cover path entries 1 to Count - 1, each proxying entry counter + 1; e.g. a
            // path of three entries gives passes for entries 1 and 2. From the second pass on, the
            // current entry is first recreated as a proxy in the context of the level above.
            for (int counter = 1; counter < occurrence.OccurrencePath.Count; counter++)
            {
                ComponentOccurrence right;

                // Only for first occurrence available from bar to  nativeObject
                if (counter == 1)
                    right = occurrence.OccurrencePath[counter];
                else // Parent (left) switch to right to segment
                {
                    // With CreateGeometryProxy a proxy of the segment is created from the newly found parent
                    left.CreateGeometryProxy(occurrence.OccurrencePath[counter], out object rightProxy);
                    right = rightProxy as ComponentOccurrence;
                }

                // Proxy of the next path entry in the context of right; it is compared with
                // right's sub-occurrences to find the one to keep visible.
                right.CreateGeometryProxy(occurrence.OccurrencePath[counter + 1], out object subProxy);
                var proxy = subProxy as ComponentOccurrenceProxy;

                var availableViews = right.SubOccurrences;
                foreach (ComponentOccurrence availableView in availableViews)
                {
                    if (availableView == proxy)
                    {
                        if (!view.GetVisibility(availableView))
                            view.SetVisibility(availableView, true);
                    }
                    else
                    {
                        if (view.GetVisibility(availableView))
                            view.SetVisibility(availableView, false);
                    }
                }
                // The current level becomes the context for proxying the next entry.
                left = right;
            }
        }

        /// <summary>
        /// Centre of the base view, using its own copies of the 0.1 and 0.8 anchors. E.g. for a 42
        /// x 29.7 sheet, a profile 8 wide and 5 high, scale 0.5 and no top title block: x = 14.7 +
        /// 2.1 = 16.8 and y = 23.76 - 1.25 - 4 = 18.51.
        /// </summary>
        private Point2d CalcBaseDrawingViewPosition(double sheetWidth, double sheetHeight, BBox2D bBox, double scale, ManufacturingDrawingPositioning drawingPositioning)
        {
            double heightOffset = 0.0;

            if (drawingPositioning.IsTitleBlockOnTop)
            {
                heightOffset = drawingPositioning.TextBlockHeight;
            }

            double relLeftAnchorPos = 0.1;
            double relTopAnchorPos = 0.8;

            double xPos = sheetWidth * 0.7 * 0.5 + sheetWidth * relLeftAnchorPos * 0.5;
            double yPos = sheetHeight * relTopAnchorPos
                            - bBox.Height * scale * 0.5
                            - bBox.Width * scale
                            - heightOffset;

            Application app = _App.PlatformApplication as Application;

            return app.TransientGeometry.CreatePoint2d(xPos, yPos);
        }

        /// <param name="view">The base view the position of the projected view is derived from</param>
        /// <param name="mdw">The purpose of the projected view e.g. Side = 0, Top, Bottom, Section, Perspective</param>
        /// <param name="bBox">Bounding box of the profile</param>
        /// <param name="drawingPositioning">Anchor positions and title block height</param>
        /// <returns>a Point2d-object</returns>
        private Point2d CalcDrawingViewProjectionPosition(DrawingView view, ManufacturingDrawingView mdw, BBox2D bBox, ManufacturingDrawingPositioning drawingPositioning)
        {
            double xPos = 0.0;
            double yPos = 0.0;
            double heightOffset = 0.0;


            if (drawingPositioning.IsTitleBlockOnTop)
            {
                heightOffset = drawingPositioning.TextBlockHeight;
            }

            // The positions use the base view's scale and the sheet's size; the examples below use
            // a 42 x 29.7 sheet, a profile 8 wide and 5 high, and scale 0.5.
            switch (mdw)
            {
                case ManufacturingDrawingView.Top:
                    {
                        xPos = view.Position.X;
                        // Top: same x as the base view, y = 29.7 * 0.9 - 2 = 24.73.
                        yPos = view.Parent.Height * (drawingPositioning.RelTopAnchorPos + drawingPositioning.RelVerticalSpaceDist)
                                - bBox.Width * view.Scale * 0.5
                              - heightOffset;
                    }
                    break;
                case ManufacturingDrawingView.Bottom:
                    {
                        xPos = view.Position.X;
                        // Bottom: y = 29.7 * 0.7 - 2 - 4 - 2.5 = 12.29.
                        yPos = view.Parent.Height * (drawingPositioning.RelTopAnchorPos - drawingPositioning.RelVerticalSpaceDist)
                              - bBox.Width * view.Scale * 0.5
                              - bBox.Width * view.Scale
                              - bBox.Height * view.Scale
                              - heightOffset;
                    }
                    break;
                case ManufacturingDrawingView.Section:
                    {
                        xPos = view.Parent.Width * 0.7 + 0.05 * view.Parent.Width
                                + view.Parent.Width * drawingPositioning.RelLeftAnchorPos
                                + bBox.Width * view.Scale * 0.5;
                        yPos = view.Position.Y;
                    }
                    break;
                case ManufacturingDrawingView.Perspective:
                    {
                        // Perspective: x = 29.4 + 4.2 = 33.6 and y = 29.7 * 0.6 - 8.5 = 9.32,
                        // computed with the base view's scale rather than the perspective scale
                        // set later.
                        xPos = view.Parent.Width * 0.7 + view.Parent.Width * drawingPositioning.RelLeftAnchorPos;
                        yPos = view.Parent.Height * (drawingPositioning.RelTopAnchorPos - 2 * drawingPositioning.RelVerticalSpaceDist)
                              - bBox.Width * view.Scale * 0.5
                              - bBox.Width * view.Scale
                              - bBox.Height * view.Scale
                              - heightOffset;
                    }
                    break;
                // Side, and any other value, gives null.
                default:
                    return null;
            }

            return GeometryFactory.Create(new Point2D(xPos, yPos));
        }

        /// <summary>
        /// Finds the segment by bar id, then segment id, among all bars of the element, including
        /// bars whose parent IsLogiKalElement flags. Returns null for missing ids or when the bar
        /// isn't found; a missing segment gives whatever GetSegment returns.
        /// </summary>
        private IBarPartSegment GetCorrespondingSegment(BarID barId, BarSegmentID barSegmentId)
        {
            if (barId == null || barSegmentId == null)
            {
                return null;
            }

            foreach (
                var bar in
                ModelRequester.GetBars(_ElevationRef).Select(b => b.Reference))
            {
                if (bar.Id == barId)
                {
                    return bar.GetSegment(barSegmentId);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first sheet whose stored bar and segment ids both match, or null when none
        /// does.
        /// </summary>
        private Sheet GetCorrespondingSheet(IBar bar, IBarPartSegment segment)
        {
            // First for all existing manufacturingdrawing-Sheets
            foreach (Sheet sheet in _Doc.Sheets)
            {
                // only these with genData
                var genData = AttributeHelper.GetGenData(sheet, false);
                if (genData == null)
                {
                    continue;
                }

                var barId = BarID.Get(genData);

                if (bar.Id.Equals(barId))
                {
                    var segmentId = BarSegmentID.Get(genData);

                    if (segment.Id.Equals(segmentId))
                    {
                        return sheet;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when the segment must be left out: with the visible-parts filter because
        /// the bar or segment is hidden or its cut class differs, otherwise only because the cut
        /// class differs.
        /// A segment not among those an update was given is always left out.
        /// </summary>
        private bool VisibilityFilter(IBar bar, IBarPartSegment segment = null, CutClass cutClass = null)
        {
            // A segment outside the list given to the last Update(segmentData, ...) is excluded
            // before any other check; calls for a bar alone are not affected.
            if (segment != null && _Segments?.Contains(segment.Id) == false) { return true; }
            // With the visible-parts filter, the checks run from bar to segment; when only a bar
            // is given, only the bar's visibility counts, and without a cut class a visible
            // segment passes.
            if (ObjectsFilter.Equals(ManufacturingDrawingObjectsFilter.VisiblePartsInExamination))
            {
                if (!bar.GetNativeObjectOrProxy().Visible) { return true; }

                if (segment!=null)
                {
                    if (!segment.GetNativeObjectOrProxy().Visible) { return true; }
                    if (cutClass != null)
                    {
                        if (!segment.Definition.CutClass.Equals(cutClass)) { return true; }
                        else return false;
                    }
                }
            }
            else
            {
                if ((cutClass != null))
                {
                    if (!segment.Definition.CutClass.Equals(cutClass))
                    {
                        return true;
                    }
                    else return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as one segment passes both the bar and the segment filter, so the
        /// constructor adds no document when nothing can be drawn.
        /// </summary>
        private bool VisibilityCheck(IEnumerable<IBar> bars, CutClass cutClass)
        {
            foreach (var bar in bars)
            {
                if (VisibilityFilter(bar)) { continue; }
                foreach (var chain in bar.PartChains)
                {
                    foreach (var segment in chain.Segments)
                    {
                        if (VisibilityFilter(bar, segment, cutClass)) { continue; }
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
