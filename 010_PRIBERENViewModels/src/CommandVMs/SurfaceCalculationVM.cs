/*
 * View model for the surface calculation command. It holds the boundary patch name, a display
 * color, two point tolerances in millimeters, a direction for removing the farthest plane, sketch
 * name lists and progress state for binding. The properties marked Persistent are registered with
 * a PersistentPropertyVM created in the constructor under the key "SurfaceCalculationVM". Apply
 * needs no validation errors and both tolerances set, and its own OnApply does no work and returns
 * true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Resources;
using System.Windows.Media;

using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Model.Algorithms.SurfaceReconstruction;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Persistence;
using PRIBEREN.ViewModels.Properties;
using System.Windows;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.ViewModels.CommandVMs
{   
    public class SurfaceCalculationVM : CommandVM
    {
        /// <summary>
        /// Placeholder name shown while no sketch is being processed.
        /// </summary>
        private const string _NoSketch = "---";
        private int _ProgressValue;
        protected string _Sketch2DIconPath = "../Resources/ContextMenu/Sketch.ico";
        protected string _Sketch3DIconPath = "../Resources/Perspectives/view_back.png";


        /// <summary>
        /// Change notification is raised only when the name actually differs; the same pattern
        /// applies to the color and both tolerances.
        /// </summary>
        [Persistent]
        public string BoundaryPatchName
        {
            get { return _BoundaryPatchName; }
            set
            {
                if (_BoundaryPatchName != value)
                {
                    _BoundaryPatchName = value;
                    NotifyPropertyChanged(nameof(BoundaryPatchName));
                }
            }
        }
        /// <summary>
        /// No change notification is raised here, so bound views see updates only if a derived
        /// class notifies.
        /// </summary>
        public virtual string StrNrSelectedSketches { get; set; }
        public bool IsToHighlightOneSketch { get; set; } = true;
        [Persistent]
        public Color SelectedColor
        {
            get { return _SelectedColor; }
            set
            {
                if (_SelectedColor != value)
                {
                    _SelectedColor = value;
                    NotifyPropertyChanged(nameof(SelectedColor));
                }
            }
        }
        [Persistent]
        public Millimeter TolerancePointDistance
        {
            get { return _TolerancePointDistance; }
            set
            {
                if (_TolerancePointDistance != value)
                {
                    _TolerancePointDistance = value;
                    NotifyPropertyChanged(nameof(TolerancePointDistance));
                }
            }
        }
        [Persistent]
        public Millimeter TolerancePointInPlane
        {
            get { return _TolerancePointInPlane; }
            set
            {
                if (_TolerancePointInPlane != value)
                {
                    _TolerancePointInPlane = value;
                    NotifyPropertyChanged(nameof(TolerancePointInPlane));
                }
            }
        }
        /// <summary>
        /// Null is replaced by the placeholder, so the displayed name is never null; unlike the
        /// other setters, this one notifies even when the value is unchanged.
        /// </summary>
        public string ProcessingSketchName { get => _ProcessingSketchName; protected set { _ProcessingSketchName = value == null ? _NoSketch : value; NotifyPropertyChanged(nameof(ProcessingSketchName)); } }

        public Visibility ProgressBarVisibility { get; protected set; } = Visibility.Collapsed;
        /// <summary>
        /// Notifies only on a real change. With ProgressMax fixed at 100, values range from 0 to
        /// 100.
        /// </summary>
        public int ProgressValue
        {
            get { return _ProgressValue; }
            protected set
            {
                if (value != _ProgressValue)
                {
                    _ProgressValue = value;
                    NotifyPropertyChanged(nameof(ProgressValue));
                }
            }
        }
        public int ProgressMax { get; } = 100;

        /// <summary>
        /// Each entry holds two strings; SelectedSketchNames is observable so the view tracks
        /// additions and removals, while SketchNames is a plain list.
        /// </summary>
        public List<Tuple<string, string>> SketchNames { get; set; } = new List<Tuple<string, string>>();
        public ObservableCollection<Tuple<string, string>> SelectedSketchNames { get; set; } = new ObservableCollection<Tuple<string, string>>();
        /// <summary>
        /// Maps each removal direction to its localized label; NONE is included so the removal can
        /// be switched off.
        /// </summary>
        public Dictionary<LoopCleaner.Direction, string> Directions { get; } = new Dictionary<LoopCleaner.Direction, string>()
        {
            { LoopCleaner.Direction.NONE,  Text.DB["LORVOFEN_SurfaceCalculation_002", "Keine"] },
            { LoopCleaner.Direction.X_NEGATIVE,  Text.DB["LORVOFEN_SurfaceCalculation_003", "Links"] },
            { LoopCleaner.Direction.X_POSITIVE, Text.DB["LORVOFEN_SurfaceCalculation_004", "Rechts"] },
            { LoopCleaner.Direction.Y_NEGATIVE,  Text.DB["LORVOFEN_SurfaceCalculation_005", "Unten"] },
            { LoopCleaner.Direction.Y_POSITIVE,  Text.DB["LORVOFEN_SurfaceCalculation_006", "Oben"] },
            { LoopCleaner.Direction.Z_NEGATIVE,  Text.DB["LORVOFEN_SurfaceCalculation_007", "Hinten"] },
            { LoopCleaner.Direction.Z_POSITIVE, Text.DB["LORVOFEN_SurfaceCalculation_008", "Vorne"] },
        };

        /// <summary>
        /// Unlike the other persistent properties, this setter notifies on every assignment. Until
        /// it is set or restored, the backing field holds the enum's zero value.
        /// </summary>
        [Persistent]
        public LoopCleaner.Direction RemoveFarthestPlaneInDirection
        {
            get { return _RemoveFarthestPlaneInDirection; }
            set
            {
                _RemoveFarthestPlaneInDirection = value;
                NotifyPropertyChanged(nameof(RemoveFarthestPlaneInDirection));
            }
        }

        // Colors Begin
        public List<Tuple<Color, string>> Colors { get; } = new List<Tuple<Color, string>>() {
            Tuple.Create(Settings.Default.NoColor,  Text.DB["LORVOFEN_SurfaceCalculation_009", "Standard"]),
            Tuple.Create(Settings.Default.Red,      Text.DB["LORVOFEN_SurfaceCalculation_010", "Rot"]),
            Tuple.Create(Settings.Default.Orange,   Text.DB["LORVOFEN_SurfaceCalculation_011", "Orange"]),
            Tuple.Create(Settings.Default.Yellow,   Text.DB["LORVOFEN_SurfaceCalculation_012", "Gelb"]),
            Tuple.Create(Settings.Default.Green,    Text.DB["LORVOFEN_SurfaceCalculation_013", "Grün"]),
            Tuple.Create(Settings.Default.Blue,     Text.DB["LORVOFEN_SurfaceCalculation_014", "Blau"]),
            Tuple.Create(Settings.Default.White,    Text.DB["LORVOFEN_SurfaceCalculation_015", "Weiß"]),
            Tuple.Create(Settings.Default.Gray,     Text.DB["LORVOFEN_SurfaceCalculation_016", "Grau"]),
            Tuple.Create(Settings.Default.Black,    Text.DB["LORVOFEN_SurfaceCalculation_017", "Schwarz"]),
        };
        // Colors End

        private string _BoundaryPatchName = Text.DB["LORVOFEN_SurfaceCalculation_001", "Umgrenzungsfläche"];
        /// <summary>
        /// Starts at NoColor, the same color as the first, "Standard" entry of Colors.
        /// </summary>
        private Color _SelectedColor = Settings.Default.NoColor;
        /// <summary>
        /// Default tolerances: 0.2 mm for point distance and 1.0 mm for a point lying in a plane.
        /// </summary>
        private Millimeter _TolerancePointDistance = new Millimeter(0.2);
        private Millimeter _TolerancePointInPlane = new Millimeter(1.0);


        public bool IsDivideFaces { get; set; } = true;
        public SurfaceCalculationVM()
        {
            // Created here so that every instance registers its Persistent properties under the
            // same key.
            PersistentPropertyVM = new PersistentPropertyVM(this, "SurfaceCalculationVM");
        }

        /// <summary>
        /// Hook for derived classes; empty here.
        /// </summary>
        protected virtual void ClearSelection() { }

        private string _ProcessingSketchName = _NoSketch;
        private LoopCleaner.Direction _RemoveFarthestPlaneInDirection;

        /// <summary>
        /// Both tolerances must be set, so a null Millimeter value blocks Apply just as a
        /// validation error does.
        /// </summary>
        protected override bool CanApply()
        {
            return !HasValidationErrors &&
                TolerancePointDistance != null && 
                TolerancePointInPlane != null;
        }
        /// <summary>
        /// No work is done here; Apply succeeds as soon as CanApply allows it.
        /// </summary>
        protected override bool OnApply()
        {
            return true;
        }
    }
}
