/*
 * Drives the editor for a parametric bar profile: the user picks a profile type, subtype,
 * material, insert position and rotation, edits dimension values, and can store the result in a
 * profile library file or fetch an item number from an ERP system. Choosing a type refreshes the
 * subtype list. Assigning CurrentProfile then rebuilds, in order, the insert position list, the
 * dimension and insert-point items, the part definition, the item number and the physical values.
 * Each DimensionItem calls back into ModifyProfileGeometry when edited, which revalidates the
 * profile and either rebuilds the items or flags the conflicting ones. CanAddToDatabase both
 * decides whether saving is allowed and sets DatabaseTooltip to the reason, and OnComplete writes
 * the library back to its file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;

namespace PRIBEREN.ViewModels.CommandVMs.ParametricProfiles
{
    /// <summary> Base class for the parametric profiles CommandVMs </summary>
    public abstract partial class ParametricProfileVM : CommandVM
    {
        /// <summary>
        /// Element the command works on; its Framework cache is refreshed once in the constructor,
        /// and derived classes can reach it through this protected field.
        /// </summary>
        protected readonly IElementRef _WorkElement;
        /// <summary>
        /// ERP connection; when it is null, ERPVisibility hides the ERP controls and
        /// ReadItemNumberFromERP returns at once.
        /// </summary>
        private readonly IERPSystem _ErplusSystem;
        /// <summary>
        /// Supplies the item number value for a part definition in UpdateItemNumber and tells
        /// whether a number is already known to it.
        /// </summary>
        protected readonly IItemNumbersManager _ItemNumbersManager;
        /// <summary>
        /// File that OnComplete saves the library to; CanAddToDatabase and CmdOpenDatabase also
        /// check its read-only attribute.
        /// </summary>
        private readonly string _ParametricProfileLibPath;
        /// <summary>
        /// Nullable so that an entry without a position can be selected, matching the optional null
        /// entry that UpdateInsertPosition may append.
        /// </summary>
        private InsertPosition? _SelectedInsertPosition;
        /// <summary>
        /// LoadLibEntry writes this backing field directly, which skips the setter's subtype
        /// reselection.
        /// </summary>
        protected Tuple<ParametricProfileType, string, string> _SelectedProfileType;
        private ParametricProfileSubType _SelectedProfileSubType;
        /// <summary>
        /// Apart from LoadLibEntry, this changes only through the CurrentProfile setter, which runs
        /// the full rebuild chain.
        /// </summary>
        private ParametricProfile _CurrentProfile;
        private Material _SelectedMaterial;
        private bool _InvertAxes;
        private ICommand _CmdRemoveSelection;
        private ICommand _CmdGetItemNumber;
        /// <summary>
        /// Warning text that ModifyProfileGeometry puts on each dimension item whose parameter
        /// failed validation.
        /// </summary>
        private readonly string _InvalidParameterWarning = Text.DB["PLT_ParametricProfile_001", "Wert steht mit einem anderen Wert im Konflikt"];
        /// <summary>
        /// Grid entries for the two subtypes. UpdateAvailableProfileSubTypes copies the ones a
        /// profile type supports into AvailableProfileSubTypes by comparing their EnumValue.
        /// </summary>
        private readonly ListGridItemVM _Rounded = new ListGridItemVM(ParametricProfileSubType.Rounded, "../Resources/Edges/RoundEdge.ico", Text.DB["PLT_ParametricProfile_002", "Gerundet"], false, true);
        private readonly ListGridItemVM _Sharp = new ListGridItemVM(ParametricProfileSubType.Sharp, "../Resources/Edges/SharpEdge.ico", Text.DB["PLT_ParametricProfile_003", "Scharfkantig"], false, true);

        public abstract String SelectionText { get; }
        /// <summary>
        /// Derived classes decide validity; the ItemNumber setter and UpdateItemNumber raise its
        /// change notification.
        /// </summary>
        public abstract Boolean IsItemNumberValid { get; }

        /// <summary>
        /// Together with HasSelection, this backs CmdRemoveSelection: HasSelection enables the
        /// command and ClearSelection runs when it executes.
        /// </summary>
        public abstract void ClearSelection();

        public abstract Boolean HasSelection();

        /// <summary>
        /// Supplies the Ix, Iy, weight, perimeter and area values that UpdatePhysicalValues
        /// formats; if it returns null, the previously shown texts stay as they are.
        /// </summary>
        protected abstract ProfileProperties GetProfileProperties(MaterialProfiles profiles, Material material);

        public bool RotationButtonsEnabled { get; protected set; } = true;

        /// <summary>
        /// Collapsed by default; only derived classes can change it, and the CurrentProfile setter
        /// announces it.
        /// </summary>
        public Visibility ParameterTableVisibility { get; protected set; } = Visibility.Collapsed;

        // Entries: PARAMEAETRIC_PROFILE_TYPE, Text, Icon
        public ObservableCollection<Tuple<ParametricProfileType, String, String>> ProfilesTypes { get; } =
            new ObservableCollection<Tuple<ParametricProfileType, string, string>>
            {
                Tuple.Create(ParametricProfileType.IProfile, Text.DB["PLT_ParametricProfile_004", "I-Profil"], "../../Resources/ProfileTypes/IProfile.ico"),
                Tuple.Create(ParametricProfileType.UProfile, Text.DB["PLT_ParametricProfile_005", "U-Profil"], "../../Resources/ProfileTypes/UProfile.ico"),
                Tuple.Create(ParametricProfileType.RectangleFilledProfile, Text.DB["PLT_ParametricProfile_006", "Vierkant"], "../../Resources/ProfileTypes/RectangleFilledProfile.ico"),
                Tuple.Create(ParametricProfileType.RectangleHollowProfile, Text.DB["PLT_ParametricProfile_007", "Vierkantrohr"], "../../Resources/ProfileTypes/RectangleHollowProfile.ico"),
                Tuple.Create(ParametricProfileType.LProfile, Text.DB["PLT_ParametricProfile_008", "Winkel"], "../../Resources/ProfileTypes/LProfile.ico"),
                Tuple.Create(ParametricProfileType.TProfile, Text.DB["PLT_ParametricProfile_009", "T-Profil"], "../../Resources/ProfileTypes/TProfile.ico"),
                Tuple.Create(ParametricProfileType.ZProfile, Text.DB["PLT_ParametricProfile_010", "Z-Profil"], "../../Resources/ProfileTypes/ZProfile.ico"),
                Tuple.Create(ParametricProfileType.RoundFilledProfile, Text.DB["PLT_ParametricProfile_011", "Rund"], "../../Resources/ProfileTypes/RoundFilledProfile.ico"),
                Tuple.Create(ParametricProfileType.RoundHollowProfile, Text.DB["PLT_ParametricProfile_012", "Rundrohr"], "../../Resources/ProfileTypes/RoundHollowProfile.ico"),
                Tuple.Create(ParametricProfileType.RectangleTwoChamberProfile, Text.DB["PLT_ParametricProfile_013", "Zweikammer-Profil"], "../../Resources/ProfileTypes/RectangleTwoChamberProfile.ico"),
            };

        /// <summary>
        /// Rebuilt from ProfileSubTypes whenever the profile type changes, in the order that
        /// ParametricProfileGenerator.GetSubTypes yields the subtypes.
        /// </summary>
        public ObservableCollection<ListGridItemVM> AvailableProfileSubTypes { get; } = new ObservableCollection<ListGridItemVM>();

        /// <summary>
        /// Master list of insert positions with their labels. Its order sets the display order and
        /// the fallback in UpdateInsertPosition, so TopMiddle is chosen first whenever the profile
        /// offers it.
        /// </summary>
        protected ICollection<Tuple<InsertPosition?, String>> InsertPositions { get; set; } =
            new List<Tuple<InsertPosition?, String>>
            {
                new Tuple<InsertPosition?, String>(InsertPosition.TopMiddle, Text.DB["PLT_ParametricProfile_015", "Oben Mitte"]),
                new Tuple<InsertPosition?, String>(InsertPosition.TopLeft, Text.DB["PLT_ParametricProfile_014", "Oben Links"]),
                new Tuple<InsertPosition?, String>(InsertPosition.TopRight, Text.DB["PLT_ParametricProfile_016", "Oben Rechts"]),
                new Tuple<InsertPosition?, String>(InsertPosition.Centre, Text.DB["PLT_ParametricProfile_018", "Mittelpunkt"]),
                new Tuple<InsertPosition?, String>(InsertPosition.LeftMiddle, Text.DB["PLT_ParametricProfile_017", "Mitte Links"]),
                new Tuple<InsertPosition?, String>(InsertPosition.RightMiddle, Text.DB["PLT_ParametricProfile_019", "Mitte Rechts"]),
                new Tuple<InsertPosition?, String>(InsertPosition.BottomMiddle, Text.DB["PLT_ParametricProfile_021", "Unten Mitte"]),
                new Tuple<InsertPosition?, String>(InsertPosition.BottomLeft, Text.DB["PLT_ParametricProfile_020", "Unten Links"]),
                new Tuple<InsertPosition?, String>(InsertPosition.BottomRight, Text.DB["PLT_ParametricProfile_022", "Unten Rechts"]),
            };

        /// <summary>
        /// Display labels keyed by the profile's parameter names.
        /// </summary>
        protected Dictionary<string, string> ParameterNames { get; set; } = new Dictionary<string, string>
        {
            {"width", Text.DB["PLT_AuxiliaryConstruction_Width", "Breite"]},
            {"width_left", Text.DB["PLT_ParametricProfile_024", "Breite links"]},
            {"width_right", Text.DB["PLT_ParametricProfile_025", "Breite rechts"]},
            {"height", Text.DB["PLT_ParametricProfile_026", "Höhe"]},
            {"inner_radius", Text.DB["PLT_ParametricProfile_027", "Innenradius"]},
            {"outer_radius", Text.DB["PLT_ParametricProfile_028", "Außenradius"]},
            {"v_thickness", Text.DB["PLT_ParametricProfile_029", "Vertikale Dicke"]},
            {"h_thickness", Text.DB["PLT_ParametricProfile_030", "Horizontale Dicke"]},
            {"thickness", Text.DB["PLT_ParametricProfile_031", "Dicke"]},
        };

        /// <summary>
        /// The subset of InsertPositions that the current profile supports; UpdateInsertPosition
        /// clears and refills it in place.
        /// </summary>
        public ObservableCollection<Tuple<InsertPosition?, String>> AvailableInsertPositions { get; } =
            new ObservableCollection<Tuple<InsertPosition?, String>>();

        /// <summary>
        /// Keyed by parameter name; ChangeProfileParameters replaces it as a whole, so bindings
        /// receive a new dictionary rather than an edited one.
        /// </summary>
        private IReadOnlyDictionary<string, DimensionItem> _DimensionParameters = new Dictionary<string, DimensionItem>();
        /// <summary>
        /// Maps each insertion point of the profile to an item whose command selects that position;
        /// it is rebuilt together with the dimension items.
        /// </summary>
        public IDictionary<Point2D, InsertItem> InsertParameters { get; private set; } = new Dictionary<Point2D, InsertItem>();

        /// <summary>
        /// Pairs each material with its display name, filled once in the constructor in the order
        /// given.
        /// </summary>
        public ICollection<Tuple<Material, String>> Materials { get; } = new List<Tuple<Material, String>>();
        /// <summary>
        /// Bar length starts at 100 mm, and the rotation angle below starts at 0 degrees.
        /// </summary>
        private Millimeter _PlaneBarLength = new Millimeter(100);
        private Degree _RotationAngle = new Degree(0);

        public virtual bool ProfileSubtypeSelectionEnabled { get; } = true;

        /// <summary> Constructor </summary>
        public ParametricProfileVM(IElementRef workElement, IEnumerable<Material> materials, IItemNumbersManager itemNumbersManager, ParametricProfileLib parametricProfileLib, string parametricProfileLibPath, IERPSystem ERPSystem)
        {
            _ItemNumbersManager = itemNumbersManager;
            _WorkElement = workElement;
            _ParametricProfileLibPath = parametricProfileLibPath;

            foreach (var item in materials)
            {
                Materials.Add(Tuple.Create(item, item.DisplayName));
            }

            // ProfileSubTypes must be set before SelectedProfileType below, because that setter
            // calls UpdateAvailableProfileSubTypes, which reads it.
            ParametricProfileLib = parametricProfileLib;
            ProfileSubTypes = new ReadOnlyCollection<ListGridItemVM>(new List<ListGridItemVM> { _Rounded, _Sharp });

            // Takes the first material, or null when the list is empty. No profile exists yet, so
            // the setter clears the part definition and UpdateItemNumber marks the item number as
            // Different.
            SelectedMaterial = Materials?.FirstOrDefault()?.Item1;
            // Selecting the first type fills the subtype list and picks a subtype. No profile is
            // built at this point.
            SelectedProfileType = ProfilesTypes.First();
            _WorkElement?.Framework?.UpdateCache();
            // The ERP system is stored after the initial selections have been made, so
            // ERPVisibility is announced explicitly once its input is known.
            _ErplusSystem = ERPSystem;
            NotifyPropertyChanged("ERPVisibility");

            PersistentPropertyVM = new PersistentPropertyVM(this, "ParametricProfileVM");
        }

        public Visibility ProfileVisibility { get; protected set; }

        public Visibility ERPVisibility
        {
            get
            {
                if (_ErplusSystem == null)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility PhysicalValuesVisibility
        {
            get
            {
                // IsDummyProfile returns false for null, which is why the null check has to come
                // first.
                if (CurrentProfile != null && CurrentProfile.Validate() == true && IsDummyProfile(CurrentProfile) == false)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }


        public virtual bool ItemNumberEnabled { get; } = true;


        public ParametricProfileLib ParametricProfileLib { get; }

        protected ReadOnlyCollection<ListGridItemVM> ProfileSubTypes { get; set; }

        [Persistent]
        public virtual InsertPosition? SelectedInsertPosition
        {
            get { return _SelectedInsertPosition; }
            set
            {
                if (_SelectedInsertPosition != value)
                {
                    _SelectedInsertPosition = value;
                    NotifyPropertyChanged(nameof(SelectedInsertPosition));
                    // SelectedInsertPoint is derived from this position, so its listeners are
                    // notified as well.
                    NotifyPropertyChanged(nameof(SelectedInsertPoint));
                }
            }
        }

        public Point2D? SelectedInsertPoint
        {
            get
            {
                // Returns a point only when the profile lists the selected position among its
                // insertion points; otherwise, including for the null entry, it returns null.
                if (SelectedInsertPosition != null && CurrentProfile?.GetInsertionPoints()?.ContainsKey(SelectedInsertPosition.Value) == true)
                {
                    return CurrentProfile.GetInsertPoint(SelectedInsertPosition.Value);
                }
                return null;
            }
        }

        [Persistent]
        public virtual Tuple<ParametricProfileType, String, String> SelectedProfileType
        {
            get { return _SelectedProfileType; }
            set
            {
                if (_SelectedProfileType != value)
                {
                    _SelectedProfileType = value;
                    NotifyPropertyChanged(nameof(SelectedProfileType));
                    NotifyPropertyChanged(nameof(ProfileSubtypeSelectionEnabled));
                    if (value != null && value.Item1 != ParametricProfileType.Undefined)
                    {
                        // A null or Undefined type leaves the subtype list alone. Otherwise the
                        // previous subtype is kept if the new type supports it: for example,
                        // Rounded stays when moving to a type that offers Rounded. If not, the
                        // first available subtype is taken, and First throws when the type offers
                        // neither Rounded nor Sharp.
                        var previousProfileSubType = SelectedProfileSubType;
                        UpdateAvailableProfileSubTypes(value.Item1);
                        if (AvailableProfileSubTypes.Any(item => (ParametricProfileSubType)item.EnumValue == previousProfileSubType))
                        {
                            SelectedProfileSubType = previousProfileSubType;
                        }
                        else
                        {
                            SelectedProfileSubType = (ParametricProfileSubType)AvailableProfileSubTypes.First().EnumValue;
                        }
                        // Raised again because the subtype setter stays silent when the value did
                        // not change.
                        NotifyPropertyChanged(nameof(SelectedProfileSubType));
                        NotifyPropertyChanged(nameof(CanAddToDatabase));
                    }
                }
            }
        }

        [Persistent]
        public virtual ParametricProfileSubType SelectedProfileSubType
        {
            get { return _SelectedProfileSubType; }
            set
            {
                if (_SelectedProfileSubType != value)
                {
                    _SelectedProfileSubType = value;
                    NotifyPropertyChanged(nameof(SelectedProfileSubType));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }

        public ParametricProfile CurrentProfile
        {
            get { return _CurrentProfile; }
            set
            {
                if (_CurrentProfile != value)
                {
                    // The order matters. Insert positions and dimension items come from the new
                    // profile, the part definition needs the profile and the material, the item
                    // number needs the part definition, and the physical values need the profile
                    // and the material.
                    _CurrentProfile = value;
                    UpdateInsertPosition();
                    ChangeProfileParameters();
                    UpdateCurrentPartDefinition(CurrentProfile, SelectedMaterial);
                    UpdateItemNumber();
                    UpdatePhysicalValues();
                    NotifyPropertyChanged(nameof(CurrentProfile));
                    NotifyPropertyChanged(nameof(ItemNumberEnabled));
                    NotifyPropertyChanged(nameof(ProfileVisibility));
                    NotifyPropertyChanged(nameof(ParameterTableVisibility));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                    NotifyPropertyChanged(nameof(PhysicalValuesVisibility));
                }
            }
        }

        public IReadOnlyDictionary<string, DimensionItem> DimensionParameters
        {
            get { return _DimensionParameters; }
            internal set
            {
                if (_DimensionParameters != value)
                {
                    _DimensionParameters = value;
                    NotifyPropertyChanged(nameof(DimensionParameters));
                }
            }
        }

        public virtual Material SelectedMaterial
        {
            get { return _SelectedMaterial; }
            set
            {
                if (_SelectedMaterial != value)
                {
                    _SelectedMaterial = value;
                    // A new material changes the part definition, so the item number and physical
                    // values are recomputed from it.
                    UpdateCurrentPartDefinition(CurrentProfile, SelectedMaterial);
                    UpdateItemNumber();
                    UpdatePhysicalValues();
                    NotifyPropertyChanged(nameof(SelectedMaterial));
                    NotifyPropertyChanged(nameof(ItemNumberEnabled));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }

        public virtual Millimeter PlaneBarLength
        {
            get { return _PlaneBarLength; }
            set
            {
                if (_PlaneBarLength != value)
                {
                    _PlaneBarLength = value;
                    NotifyPropertyChanged(nameof(PlaneBarLength));
                }
            }
        }

        [Persistent]
        public virtual Degree RotationAngle
        {
            get { return _RotationAngle; }
            set
            {
                // Brings the angle into the range 0 up to below 360. A magnitude of 360 or more is
                // first reduced with the remainder, then a negative value is shifted up, so -90
                // becomes 360 - 90 = 270.
                if (Math.Abs(value.Value) >= 360)
                {
                    value %= 360;
                }
                if (value.Value < 0)
                {
                    value = new Degree(360 - (value.Value * -1));
                }
                if (_RotationAngle != value)
                {
                    _RotationAngle = value;
                    NotifyPropertyChanged(nameof(RotationAngle));
                }
            }
        }

        public virtual bool InvertAxes
        {
            get { return _InvertAxes; }
            set
            {
                if (_InvertAxes != value)
                {
                    _InvertAxes = value;
                }
            }
        }

        public ICommand CmdRemoveSelection
        {
            get
            {
                // The command is created on first access; CanExecute follows HasSelection, so it
                // is enabled only while the derived class reports a selection.
                return _CmdRemoveSelection ?? (_CmdRemoveSelection = new RelayCommand(param => ClearSelection(),
                           new Predicate<object>(param => HasSelection())));
            }
        }

        [Persistent]
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    NotifyPropertyChanged(nameof(Name));
                    // The name also affects whether the item number can be edited and whether
                    // saving is allowed, so both are announced.
                    NotifyPropertyChanged(nameof(ItemNumberEnabled));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }

        private string _Name = "";

        public ProfileItemNumber ItemNumber
        {
            get { return _ItemNumber; }
            set
            {
                // Compares through the property against the backing field, so setting an equal
                // number raises no notifications.
                if (ItemNumber != value)
                {
                    _ItemNumber = value;
                    NotifyPropertyChanged(nameof(ItemNumber));
                    NotifyPropertyChanged(nameof(IsItemNumberValid));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }

        private ProfileItemNumber _ItemNumber = ProfileItemNumber.Empty;

        public ICommand CmdGetItemNumber
        {
            get
            {
                return _CmdGetItemNumber ??
                       (_CmdGetItemNumber =
                           new RelayCommand(o => { ReadItemNumberFromERP(); }));
            }
        }

        /// <summary>Reads the item number from the ERPsystem</summary>
        private void ReadItemNumberFromERP()
        {
            // Without an ERP system the command does nothing.
            if (_ErplusSystem == null)
            {
                return;
            }

            String message;
            // A failed connection shows the message returned by Connect as an error box.
            if (!_ErplusSystem.Connect(out message))
            {
                MessageBox(message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Searches by the current Name with an empty second argument; an Empty result leaves
            // ItemNumber unchanged.
            var item = _ErplusSystem.FindItem(Name, "");
            if (item != PRIBEREN.Model.Definitions.Properties.ItemNumber.Empty)
            {
                // Only a ProfileItemNumber is accepted; any other kind of item number only
                // produces a warning, and ItemNumber stays as it was.
                if (item is ProfileItemNumber)
                {
                    ItemNumber = (ProfileItemNumber)item;
                }
                else
                {
                    var msg = Text.DB["PLT_ParametricProfile_061", "Ausgewählte Artikelnummer ist nicht vom PROFILE Typ"];
                    MessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary> Override </summary>
        protected override void OnComplete()
        {
            base.OnComplete();
            // After the base completion, writes the library, including the entries added by
            // AddToDatabase, back to its file.
            ParametricProfileLib.SaveTo(_ParametricProfileLibPath);
        }

        public bool CanAddToDatabase
        {
            get
            {
                // The checks run in this order, and the first one that fails sets DatabaseTooltip
                // to its reason, so every read of this getter also updates the tooltip. A
                // read-only library file takes precedence over every other reason, and the save
                // text appears only when all checks pass.
                var fileInfo = new FileInfo(_ParametricProfileLibPath);
                if (fileInfo.Exists && fileInfo.IsReadOnly)
                {
                    DatabaseTooltip = Text.DB["PLT_FileIsReadonly", "Die Datei ist schreibgeschützt."];
                    return false;
                }
                if (ParametricProfileLib == null)
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_032", "Keine aktive Datenbank"];
                    return false;
                }
                if (CurrentProfile == null || CurrentProfile.Validate() == false)
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_033", "Ungültiges Profil"];
                    return false;
                }
                if (String.IsNullOrWhiteSpace(Name))
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_034", "Ungültige Bezeichnung"];
                    return false;
                }
                // Material.Multi counts as no material selected.
                if (SelectedMaterial == null || SelectedMaterial == Material.Multi)
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_023", "Kein Material ausgewählt"];
                    return false;
                }
                // An entry matching this profile, material and name blocks saving outright.
                if (ParametricProfileLib.Exists(CurrentProfile, SelectedMaterial, Name))
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_035", "Ein identischer Eintrag ist bereits vorhanden."];
                    return false;
                }
                // Saving is blocked when one entry has both this name and this material.
                if (ParametricProfileLib.Entries.Any(item => item.DisplayName == Name && item.Material == SelectedMaterial))
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_036", "Bitte die Bezeichnung anpassen."];
                    return false;
                }
                DatabaseTooltip = Text.DB["PLT_ParametricProfile_037", "In Datenbank speichern"];
                return true;
            }
        }

        public string DatabaseTooltip
        {
            get { return _DatabaseTooltip; }
            set
            {
                if (_DatabaseTooltip != value)
                {
                    _DatabaseTooltip = value;
                    NotifyPropertyChanged(nameof(DatabaseTooltip));
                }
            }
        }

        private string _DatabaseTooltip;

        public string StaticValues { get; private set; }

        public string Weight { get; private set; }

        public string Perimeter { get; private set; }

        public string Area { get; private set; }

        public virtual ICommand CmdMeasureToPlaneDistance { get; }

        public ICommand CmdOpenDatabase
        {
            get
            {
                if (_CmdOpenDatabase == null)
                {
                    // The read-only state is read once, when the command is first requested. It is
                    // handed to the database view model together with LoadLibEntry as the callback
                    // for loading an entry.
                    var fileInfo = new FileInfo(_ParametricProfileLibPath);
                    var isReadOnly = fileInfo.Exists && fileInfo.IsReadOnly;
                    _CmdOpenDatabase = new RelayCommand(o =>
                    {
                        OpenDatabase(new ParametricProfileDatabaseVM(ParametricProfileLib, LoadLibEntry, isReadOnly));
                    });
                }
                return _CmdOpenDatabase;
            }
        }
        private ICommand _CmdOpenDatabase;

        public ICommand CmdAddToDatabase
        {
            get
            {
                return _CmdAddToDatabase ??
                    (_CmdAddToDatabase = new RelayCommand(o =>
                    {
                        AddToDatabase();
                    }, o => CanAddToDatabase));
            }
        }
        private ICommand _CmdAddToDatabase;

        public ICommand CmdTurnClockwise
        {
            get
            {
                return _CmdTurnClockwise ?? (_CmdTurnClockwise = new RelayCommand(o =>
                RotationAngle -= new Degree(90)));
            }
        }
        private ICommand _CmdTurnClockwise;

        public ICommand CmdTurnCounterclockwise
        {
            get
            {
                return _CmdTurnCounterclockwise ?? (_CmdTurnCounterclockwise = new RelayCommand(o =>
                RotationAngle += new Degree(90)));
            }
        }
        private ICommand _CmdTurnCounterclockwise;

        protected virtual void LoadLibEntry(ParametricProfileLibEntry entry)
        {
            // Rebuilds the profile from the type, subtype and parameter values stored in the
            // entry.
            var profile = ParametricProfileGenerator.CreateProfile(entry.Type, entry.SubType, entry.Parameters);

            var elements = ProfilesTypes.Where(item => item.Item1 == profile.Type);
            // Backing fields are written directly so the setters' side effects do not run, for
            // example the type setter reselecting a subtype from the previous one. First throws if
            // the entry's type is not in ProfilesTypes.
            _SelectedProfileType = elements.First();

            // The subtype list has to match the loaded type before the loaded subtype is set.
            UpdateAvailableProfileSubTypes(profile.Type);
            _SelectedProfileSubType = profile.SubType;
            _Name = entry.DisplayName;
            _SelectedMaterial = entry.Material;
            _CurrentProfile = profile;
            // Runs the same rebuild steps as the CurrentProfile setter for insert positions,
            // dimension items and physical values, then announces every affected property by hand.
            UpdateInsertPosition();
            ChangeProfileParameters();
            UpdatePhysicalValues();
            NotifyPropertyChanged(nameof(CurrentProfile));
            NotifyPropertyChanged(nameof(SelectedProfileType));
            NotifyPropertyChanged(nameof(SelectedProfileSubType));
            NotifyPropertyChanged(nameof(ProfileSubtypeSelectionEnabled));
            NotifyPropertyChanged(nameof(SelectedProfileSubType));
            NotifyPropertyChanged(nameof(CanAddToDatabase));
            NotifyPropertyChanged(nameof(ItemNumber));
            NotifyPropertyChanged(nameof(ItemNumberEnabled));
            NotifyPropertyChanged(nameof(SelectedMaterial));
            NotifyPropertyChanged(nameof(Name));
            NotifyPropertyChanged(nameof(PhysicalValuesVisibility));
        }

        private void UpdateAvailableProfileSubTypes(ParametricProfileType type)
        {
            // Clears and refills the collection in place so bindings stay attached. For each
            // subtype from GetSubTypes, in order, every ProfileSubTypes item with that EnumValue
            // is added.
            AvailableProfileSubTypes.Clear();
            foreach (var subType in ParametricProfileGenerator.GetSubTypes(type))
            {
                foreach (var itemForType in ProfileSubTypes.Where(item => (ParametricProfileSubType)item.EnumValue == subType))
                {
                    AvailableProfileSubTypes.Add(itemForType);
                }
            }
        }

        /// <summary>
        /// Creates a new ParamatericProfile based on the current selection, converting the current one if it has the same type
        /// </summary>
        protected virtual void CreateProfile()
        {
            // Does nothing while the type or the subtype is Undefined.
            if (SelectedProfileType.Item1 == ParametricProfileType.Undefined || SelectedProfileSubType == ParametricProfileSubType.Undefined)
            {
                return;
            }
            // A profile of the same type is converted to the selected subtype instead of being
            // replaced with defaults; a missing profile or one of another type gets the type's
            // default profile. Either assignment runs the CurrentProfile setter's rebuild chain.
            if (CurrentProfile != null && CurrentProfile.Type == SelectedProfileType.Item1)
            {
                CurrentProfile = ParametricProfileGenerator.Convert(CurrentProfile, SelectedProfileSubType, true);
            }
            else
            {
                CurrentProfile = ParametricProfileGenerator.CreateDefaultProfile(SelectedProfileType.Item1, SelectedProfileSubType);
            }
            // Resets the name to the selected type's display text from ProfilesTypes and the
            // material to the profile's default, both through their setters, so their
            // notifications and recomputations run.
            Name = _SelectedProfileType.Item2;
            SelectedMaterial = CurrentProfile.GetDefaultMaterial();
        }

        /// <summary>
        /// Checks whether no profile is defined
        /// </summary>
        /// <param name="parametricProfile"> The ParametricProfile </param>
        /// <returns> If the profile is not defined </returns>
        protected bool IsDummyProfile(ParametricProfile parametricProfile)
        {
            // Null does not count as a dummy, so callers have to check for null themselves.
            if (parametricProfile == null)
            {
                return false;
            }
            // A profile counts as a dummy when its type or its subtype is Undefined.
            if (parametricProfile.Type == ParametricProfileType.Undefined)
            {
                return true;
            }
            if (parametricProfile.SubType == ParametricProfileSubType.Undefined)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update the InsertPosition elements
        /// </summary>
        private void UpdateInsertPosition()
        {
            // With no profile, the list and the selection stay as they are.
            if (CurrentProfile == null)
            {
                return;
            }

            var previousInsertionPosition = SelectedInsertPosition;
            // Keeps the order of InsertPositions and includes only the positions the profile
            // reports as available.
            var insertPoints = CurrentProfile.GetAvailableInsertPositions();
            AvailableInsertPositions.Clear();
            foreach (var insertPosition in InsertPositions.Where(item => item.Item1.HasValue && insertPoints.Contains(item.Item1.Value)))
            {
                AvailableInsertPositions.Add(new Tuple<InsertPosition?, string>(insertPosition.Item1, insertPosition.Item2));
            }
            // The entry without a position, labelled Text.Different, is appended only if
            // InsertPositions contains an entry with a null position. The default list has none,
            // but InsertPositions has a protected setter.
            if (InsertPositions.Any(item => item.Item1 == null))
            {
                AvailableInsertPositions.Add(new Tuple<InsertPosition?, string>(null, Text.Different));
            }

            // Keeps the previous position if it is still available; otherwise it falls back to the
            // first entry. For example, a previous TopLeft with a profile offering only Centre and
            // TopMiddle gives [TopMiddle, Centre], so TopMiddle is selected. First throws when the
            // profile offers none of the listed positions.
            if (AvailableInsertPositions.Any(item => item.Item1 == previousInsertionPosition))
            {
                SelectedInsertPosition = previousInsertionPosition;
            }
            else
            {
                SelectedInsertPosition = AvailableInsertPositions.First().Item1;
            }
            // Raised unconditionally because the setter stays silent when the position is
            // unchanged.
            NotifyPropertyChanged(nameof(SelectedInsertPosition));
        }

        /// <summary>
        /// Rebuilds the dimension parameters and insert items of the current profile
        /// </summary>
        protected virtual void ChangeProfileParameters()
        {
            // An invalid profile leaves the previous dimension and insert items in place.
            if (CurrentProfile == null || CurrentProfile.Validate() == false)
            {
                return;
            }
            var parameter = new Dictionary<string, DimensionItem>();
            foreach (var item in CurrentProfile.GetParameters())
            {
                // Dictionary.Add requires unique parameter names. Each item calls
                // ModifyProfileGeometry when its value is edited.
                parameter.Add(item.Name, new DimensionItem(item, ModifyProfileGeometry));
            }
            DimensionParameters = parameter;

            InsertParameters = new Dictionary<Point2D, InsertItem>();
            var insertionPoints = CurrentProfile.GetInsertionPoints();
            // Entries without a position, and positions the profile has no point for, are skipped.
            // Because points are the keys, two positions sharing one point would make Add throw.
            foreach (var insertPosition in InsertPositions)
            {
                Point2D point;
                if (insertPosition.Item1.HasValue)
                {
                    if (insertionPoints.TryGetValue(insertPosition.Item1.Value, out point))
                    {
                        // The delegate receives the captured position and routes a click on the
                        // point to SelectedInsertPosition.
                        InsertParameters.Add(point, new InsertItem(point, insertPosition.Item1.Value, delegate (InsertPosition InsertPosition)
                        {
                            SelectedInsertPosition = InsertPosition;
                        }));
                    }
                }
            }
            NotifyPropertyChanged(nameof(InsertParameters));
        }

        internal void ModifyProfileGeometry(ParametricProfileParameter parameter, Millimeter value)
        {
            // The value is stored before validation, so a conflicting value stays in the profile
            // until it is corrected.
            CurrentProfile.SetValue(parameter, value);
            ISet<ParametricProfileParameter> invalidParameters;
            // If the profile is valid, the items are rebuilt, which replaces them with fresh ones
            // that carry no warning, and the physical values follow. If it is invalid, each item
            // is flagged when its parameter is among the invalid ones and cleared otherwise, but
            // this step is skipped while any invalid parameter holds Millimeter.Different.
            if (CurrentProfile.Validate(out invalidParameters))
            {
                ChangeProfileParameters();
                UpdatePhysicalValues();
            }
            else if (!invalidParameters.Any(p => (p.Value == Millimeter.Different)))
            {
                foreach (var item in DimensionParameters)
                {
                    item.Value.Warning = invalidParameters.Contains(item.Value.Parameter) ? _InvalidParameterWarning : string.Empty;
                }
            }
            // Announced in both cases because validity decides whether saving is allowed.
            NotifyPropertyChanged(nameof(CanAddToDatabase));
        }

        /// <summary>
        /// Adds the current profile to the DB file
        /// </summary>
        protected virtual Boolean AddToDatabase()
        {
            if (ParametricProfileLib == null || CurrentProfile == null || SelectedMaterial == null || string.IsNullOrWhiteSpace(Name))
            {
                return false;
            }

            // Announced after adding so the save command and its tooltip are re-evaluated against
            // the enlarged library.
            ParametricProfileLib.Add(CurrentProfile, SelectedMaterial, Name);
            NotifyPropertyChanged(nameof(CanAddToDatabase));
            return true;
        }

        /// <summary> Gets the CurrentPartDefinition </summary>
        protected IBarPartDefinition CurrentPartDefinition { get { return _CurrentPartDefinition; } }
        private IBarPartDefinition _CurrentPartDefinition = null;

        private void UpdateCurrentPartDefinition(ParametricProfile currentProfile, Material currentMaterial)
        {
            // Multi material, a missing value or a dummy profile leave no part definition, which
            // UpdateItemNumber turns into Different.
            if (currentMaterial == null || currentMaterial == Material.Multi || currentProfile == null || IsDummyProfile(currentProfile))
            {
                _CurrentPartDefinition = null;
                return;
            }
            var materialProfiles = new MaterialProfiles();
            var materialProfile = CurrentProfile.GetGeometry();
            materialProfiles.Add(new MaterialProfile(materialProfile, SelectedMaterial));
            // The part definition is built from the profile and the material with an empty item
            // number; UpdateItemNumber asks the manager for its value.
            _CurrentPartDefinition = PartDefinitionFactory.CreateParametricPart(currentProfile, "test name", ProfileItemNumber.Empty, currentMaterial);
        }

        private void UpdateItemNumber()
        {
            // No part definition gives Different. With one, Different is first reset to Empty;
            // then Empty, or a number the manager already has, is replaced by the manager's value
            // for the part definition, while any other number is kept. For example, switching from
            // Multi to a real material goes Different, then Empty, then the manager's value.
            if (CurrentPartDefinition == null)
            {
                // The backing field is written directly, so the three notifications below are
                // raised unconditionally.
                _ItemNumber = ProfileItemNumber.Different;
            }
            else
            {
                if (ItemNumber == ProfileItemNumber.Different)
                {
                    _ItemNumber = ProfileItemNumber.Empty;
                }
                if (ItemNumber == ProfileItemNumber.Empty || _ItemNumbersManager.Has(ItemNumber))
                {
                    _ItemNumber = new ProfileItemNumber(_ItemNumbersManager.GetItemNumberValue(CurrentPartDefinition));
                }
            }

            NotifyPropertyChanged(nameof(ItemNumber));
            NotifyPropertyChanged(nameof(IsItemNumberValid));
            NotifyPropertyChanged(nameof(ItemNumberEnabled));
        }

        protected void UpdatePhysicalValues()
        {
            // If any precondition fails, the method returns without touching the previously shown
            // texts.
            if (CurrentProfile == null || CurrentProfile.Validate() == false || IsDummyProfile(CurrentProfile) || SelectedMaterial == null)
            {
                return;
            }
            var materialProfiles = new MaterialProfiles();
            var materialProfile = CurrentProfile.GetGeometry();
            materialProfiles.Add(new MaterialProfile(materialProfile, SelectedMaterial));
            var physicalValues = GetProfileProperties(materialProfiles, SelectedMaterial);
            if (physicalValues == null)
            {
                return;
            }
            // Numbers use the document's decimal format. Ix and Iy are shown in cm⁴, weight in
            // kg/m, perimeter in mm and area in mm².
            var decimalFormat = DocumentSettingsVM.Instance.DecimalStringFormat;
            StaticValues = "lx: " + physicalValues.Ix.ToString(decimalFormat) + " cm⁴ ly: " + physicalValues.Iy.ToString(decimalFormat) + " cm⁴";
            Weight = physicalValues.Weight.Value.ToString(decimalFormat) + " kg/m";
            Perimeter = physicalValues.Perimeter.Value.ToString(decimalFormat) + " mm";
            Area = physicalValues.Area.ToString(decimalFormat) + " mm²";

            NotifyPropertyChanged(nameof(StaticValues));
            NotifyPropertyChanged(nameof(Weight));
            NotifyPropertyChanged(nameof(Perimeter));
            NotifyPropertyChanged(nameof(Area));
        }

        /// <summary>
        /// One editable dimension of the profile. Setting Value forwards the new value through the
        /// callback instead of raising its own notification, and Warning carries the conflict text
        /// that ModifyProfileGeometry sets.
        /// </summary>
        public class DimensionItem : BaseVM
        {

            /// <summary> Gets the current DimensionParameter </summary>
            public ParametricProfileParameter Parameter { get; }

            /// <summary> Gets or sets the value of the current DimensionParameter </summary>
            public Millimeter Value
            {
                get { return _Value; }
                set
                {
                    if (_Value != value)
                    {
                        _Value = value;
                        // An unchanged value does nothing, and a null value is stored but not
                        // forwarded.
                        if (Parameter != null && Value != null)
                        {
                            _ModifyParameter?.Invoke(Parameter, Value);
                        }
                    }
                }
            }

            public string Warning
            {
                get { return _Warning; }
                set
                {
                    if (_Warning != value)
                    {
                        _Warning = value;
                        NotifyPropertyChanged(nameof(Warning));
                    }
                }
            }

            /// <summary>
            /// Points at ModifyProfileGeometry when the item is created by ChangeProfileParameters.
            /// </summary>
            private Action<ParametricProfileParameter, Millimeter> _ModifyParameter;

            /// <summary>
            /// The value of the current DimensionParameter
            /// </summary>
            private Millimeter _Value;

            /// <summary>
            /// The warning of the current DimensionParameter
            /// </summary>
            private string _Warning;

            /// <summary>
            /// Gets the name of the current DimensionItem
            /// </summary>
            public string Name { get; } = string.Empty;

            /// <summary>
            /// The constructor
            /// </summary>
            /// <param name="parameter">The DimensionParameter</param>
            /// <param name="modifyParameter">The callback method to modify the parameter value</param>
            public DimensionItem(ParametricProfileParameter parameter, Action<ParametricProfileParameter, Millimeter> modifyParameter)
            {
                Parameter = parameter;
                // The initial value goes straight to the backing field, so construction does not
                // call the callback.
                _Value = parameter.Value;
                _ModifyParameter = modifyParameter;
            }

            /// <summary>
            /// The constructor with the name of the parameter
            /// </summary>
            /// <param name="parameter">The parameter</param>
            /// <param name="modifyParameter">The callback method to modify the parameter value</param>
            /// <param name="name">The name of the item</param>
            public DimensionItem(ParametricProfileParameter parameter, Action<ParametricProfileParameter, Millimeter> modifyParameter, string name)
            {
                Parameter = parameter;
                _Value = parameter.Value;
                // Only this constructor sets Name; the other one leaves it empty.
                Name = name;
                _ModifyParameter = modifyParameter;
            }
        }

        /// <summary>
        /// Defines the InsertItem for the ParametricProfile
        /// </summary>
        public class InsertItem
        {
            public Point2D? InsertPoint { get; }

            public ICommand CmdChangeInsertPosition { get; }

            /// <summary>
            /// Binds one insertion point to a command. The position is captured in the closure and
            /// passed to the callback each time the command runs.
            /// </summary>
            public InsertItem(Point2D? insertPoint, InsertPosition insertPosition, Action<InsertPosition> changeInsertPoint)
            {
                InsertPoint = insertPoint;
                CmdChangeInsertPosition = new RelayCommand(o =>
                {
                    changeInsertPoint?.Invoke(insertPosition);
                });
            }
        }

        /// <summary>
        /// Tries to create a profile with its geometry out of a bar
        /// </summary>
        /// <param name="bar">The IBar</param>
        /// <returns>The generated profile</returns>
        public static ParametricProfile TryCreateProfile(IBar bar)
        {
            // A bar whose definition is not parametric yields null.
            if (BarDefinition.IsParametricProfile(bar.Definition) == false)
            {
                return null;
            }

            // Reads the segments of the first profile of the first part definition; First throws
            // if either collection is empty.
            return ParametricProfileGenerator.TryCreateProfileDefinition(bar.Definition.PartReferences.First().PartDefinition.Profiles.First().Segments.ToList());
        }

        protected override bool CanApply(out string errorMessage)
        {
            // Apply requires only a non-blank name, and the error message names what is missing.
            errorMessage = "";
            if (string.IsNullOrWhiteSpace(Name))
            {
                errorMessage = Text.DB["PLT_ParametricProfile_039", "Keine Bezeichnung eingetragen"];
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            // Returns Name, which CreateProfile sets to the selected type's label.
            return Name;
        }
    }
}
