/*
 * Edits the parametric profile, insert position, rotation, name, item number, material and
 * optionally the length of bars already placed in a work element. The constructor folds every
 * selected bar into one ParametricProfileData; wherever bars disagree, that field holds a
 * "different" marker (null, Degree.Different, a Different type or subtype). UpdateEditMode then
 * pushes this merged data into the dialog while _IsUpdating stops CreateProfile from replacing it.
 * On apply, CreateBarData copies the dialog values back into the merged data and merges them over
 * each bar's own data, keeping only bars that change. UpdateBars writes those bars between
 * BeginUpdate and EndUpdate, and _ItemNumbersManager is checked before and updated after each
 * write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using PRIBEREN.Model;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using PRIBEREN.Model.Data.Units;
using Text = PRIBEREN.ViewModels.Core.Text;

namespace PRIBEREN.ViewModels.CommandVMs.ParametricProfiles
{
    /// <summary>
    /// Edit-mode counterpart of the parametric profile dialog: unlike creation it starts from
    /// existing bars and has to represent values that differ between them.
    /// </summary>
    public class EditParametricProfileVM : ParametricProfileVM
    {
        /// <summary>
        /// A null preselection becomes an empty list, in which case UpdateBarSelectionParameter
        /// returns early and _VmData stays unset; the length editor is shown only when all bars
        /// share one length.
        /// </summary>
        public EditParametricProfileVM(IApplication application, IElementRef workElement, IReadOnlyCollection<ContextDependentInstance<IBar>> preselection, ParametricProfileLib parametricProfileLib)
            : base(workElement, application.CurrentMaterialLib.BarMaterials, application.ItemNumbersManager, parametricProfileLib, application.Settings.ParametricProfileLibPath, application.ERPSystem)
        {
            this.SelectedBars = preselection ?? new List<ContextDependentInstance<IBar>>();

            this.UpdateBarSelectionParameter();

            this.BarLength = BarHelper.GetSharedBarLength(this.SelectedBars);
            // Setting IsLengthEditable also switches LengthEditVisibility, so the two never
            // disagree.
            this.IsLengthEditable = this.BarLength != null;
        }

        // Bars selected during edit mode
        protected IReadOnlyCollection<ContextDependentInstance<IBar>> SelectedBars { get; set; }

        /// <summary>
        /// As when creating, the physical values come from the platform, which overrides this;
        /// null leaves the shown values unchanged.
        /// </summary>
        protected override ProfileProperties GetProfileProperties(MaterialProfiles profiles, Material material)
        {
            return null;
        }

        // Parameters of selected bars
        private ParametricProfileData _VmData;

        // suppresses profile creation while the dialog is being filled
        private bool _IsUpdating;

        // Different profile type indicator
        private readonly Tuple<ParametricProfileType, string, string> _DifferentParametricProfileType = Tuple.Create<ParametricProfileType, string, string>(ParametricProfileType.Different, Text.Different, "../Resources/Logos/NORSADEX_logo.ico");

        /// <summary>
        /// Compared by reference, so only a different tuple instance counts as a change; once a
        /// concrete type is picked, the Different pseudo-entry is dropped from ProfilesTypes so it
        /// can no longer be chosen.
        /// </summary>
        public override Tuple<ParametricProfileType, string, string> SelectedProfileType
        {
            get => base.SelectedProfileType;
            set
            {
                if (!ReferenceEquals(base.SelectedProfileType, value))
                {
                    base.SelectedProfileType = value;

                    // A null value leaves the list untouched; the Different entry is removed only
                    // when it is actually present.
                    if (value != null && value.Item1 != ParametricProfileType.Different && this.ProfilesTypes.Contains(this._DifferentParametricProfileType))
                    {
                        this.ProfilesTypes.Remove(this._DifferentParametricProfileType);
                    }
                }
            }
        }

        #region Bar length

        // indicator for bar length editability
        private bool _IsLengthEditable;

        /// <summary>
        /// Has no change notification of its own; the view sees it only through
        /// LengthEditVisibility, which its setter keeps in step.
        /// </summary>
        private bool IsLengthEditable
        {
            get => this._IsLengthEditable;
            set
            {
                this._IsLengthEditable = value;
                this.LengthEditVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // shared length of the selected bars
        private Millimeter _BarLength;
        /// <summary>
        /// Null hides the length editor (see IsLengthEditable); Millimeter.Different is kept for
        /// display but skipped when UpdateBars writes lengths.
        /// </summary>
        public Millimeter BarLength
        {
            get => this._BarLength;
            set
            {
                if (this._BarLength != value)
                {
                    this._BarLength = value;
                    this.NotifyPropertyChanged(nameof(this.BarLength));
                }
            }
        }

        // bar length visibility
        private Visibility _LengthEditVisibility = Visibility.Collapsed;

        public Visibility LengthEditVisibility
        {
            get => this._LengthEditVisibility;
            set
            {
                if (this._LengthEditVisibility != value)
                {
                    this._LengthEditVisibility = value;
                    this.NotifyPropertyChanged(nameof(this.LengthEditVisibility));
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles the switch from the mixed Different subtype to a concrete one by converting
        /// every selected bar's profile and merging the results, so their parameters survive; in
        /// every other case a fresh profile is generated through CreateProfile. Notification and
        /// visibility refresh run even when the value did not change.
        /// </summary>
        public override ParametricProfileSubType SelectedProfileSubType
        {
            get => base.SelectedProfileSubType;
            set
            {
                var needCreatingNewProfile = true;

                if (base.SelectedProfileSubType != value)
                {
                    // Picking a concrete subtype removes the marks that UpdateEditMode set on the
                    // subtypes used by the selected bars.
                    if (value != ParametricProfileSubType.Different)
                    {
                        foreach (var item in this.AvailableProfileSubTypes.Where(item => item.IsMarked))
                        {
                            item.IsMarked = false;
                        }
                    }

                    // Conversion happens only outside UpdateEditMode, only when leaving Different,
                    // and only when the profile type itself is concrete.
                    if (!this._IsUpdating && this.SelectedBars != null && base.SelectedProfileSubType == ParametricProfileSubType.Different
                        && value != ParametricProfileSubType.Different && this.SelectedProfileType.Item1 != ParametricProfileType.Different)
                    {
                        // The query is lazy and is enumerated twice (All, then foreach), so
                        // TryCreateProfile runs twice per bar; the conversion is skipped unless
                        // every bar has the selected type.
                        var profiles = this.SelectedBars.Select(b => ParametricProfileVM.TryCreateProfile(b.Reference));
                        if (profiles.All(p => p.Type == this.SelectedProfileType.Item1))
                        {
                            ParametricProfile parameter = null;

                            foreach (var profile in profiles)
                            {
                                var convertedProfile = ParametricProfileGenerator.Convert(profile, value, false);

                                // merge multiple profiles to one, since it is not possible to edit them all separately
                                parameter = parameter == null ? convertedProfile : ParametricProfile.Merge(parameter, convertedProfile);
                            }

                            this.CurrentProfile = parameter;
                            needCreatingNewProfile = false;
                        }
                    }

                    // Assigned only after the checks above, because they need the previous subtype
                    // to detect the move away from Different.
                    base.SelectedProfileSubType = value;
                }

                this.NotifyPropertyChanged(nameof(this.SelectedProfileSubType));
                this.UpdateProfileVisibility();

                // creating a new profile unless it was converted from the selected bars
                if (needCreatingNewProfile)
                {
                    this.CreateProfile();
                }
            }
        }

        /// <summary>
        /// Zero bars gives the selection prompt, one bar the singular text, and for example 3 bars
        /// gives "3 " followed by the plural text.
        /// </summary>
        public override string SelectionText => this.SelectedBars.Count == 0 ? Text.DB["PLT_EditParametricProfile_001", "Stäbe auswählen"] : (this.SelectedBars.Count == 1 ? Text.DB["PLT_CreateBar_013", "1 Stab ausgewählt"] : $"{this.SelectedBars.Count} {Text.DB["PLT_CreateBar_014", "Stäbe ausgewählt"]}");

        /// <summary>
        /// Subtypes cannot be chosen while the selected bars have differing profile types.
        /// </summary>
        public override bool ProfileSubtypeSelectionEnabled => this.SelectedProfileType.Item1 != ParametricProfileType.Different;

        /// <summary>
        /// The item number is editable only for a real profile with a material and a name shared by
        /// all bars.
        /// </summary>
        public override bool ItemNumberEnabled => this.CurrentProfile != null && !this.IsDummyProfile(this.CurrentProfile) && this.SelectedMaterial != null && this.Name != Text.Different;

        /// <summary>
        /// A library entry replaces the mixed values, so the Different type is removed and the
        /// profile or table view is recomputed.
        /// </summary>
        protected override void LoadLibEntry(ParametricProfileLibEntry entry)
        {
            base.LoadLibEntry(entry);

            if (this.ProfilesTypes.Contains(this._DifferentParametricProfileType))
            {
                this.ProfilesTypes.Remove(this._DifferentParametricProfileType);
            }

            this.UpdateProfileVisibility();
        }
        /// <summary>
        /// Recomputes only the shared length; the merged profile data in _VmData is not rebuilt
        /// here.
        /// </summary>
        public virtual void UpdateSelection()
        {
            this.BarLength = BarHelper.GetSharedBarLength(this.SelectedBars);
            this.IsLengthEditable = this.BarLength != null;
        }

        /// <summary>
        /// Folds the bars pairwise, for example bars A, B, C give Merge(Merge(A, B), C), then fills
        /// the dialog. With no bars it returns before touching _VmData.
        /// </summary>
        protected void UpdateBarSelectionParameter()
        {
            if (this.SelectedBars.Count <= 0)
            {
                return;
            }

            this._VmData = null;

            foreach (var bar in this.SelectedBars)
            {
                var data = new ParametricProfileData(bar.Reference);
                this._VmData = this._VmData == null ? data : ParametricProfileData.Merge(this._VmData, data);
            }
            this.UpdateEditMode();
        }

        /// <summary>
        /// Only the length editor is reset and SelectionText refreshed; SelectedBars and _VmData
        /// are left as they are.
        /// </summary>
        public override void ClearSelection()
        {
            this.BarLength = null;
            this.IsLengthEditable = false;

            this.NotifyPropertyChanged(nameof(this.SelectionText));
        }

        /// <summary>
        /// The null-conditional yields false for a null collection, because null &gt; 0 is false.
        /// </summary>
        public override bool HasSelection()
        {
            return this.SelectedBars?.Count > 0;
        }

        /// <summary>
        /// Blocks profile regeneration while UpdateEditMode fills the dialog; otherwise setting
        /// type or subtype would overwrite the merged profile.
        /// </summary>
        protected override void CreateProfile()
        {
            if (this._IsUpdating)
            {
                return;
            }

            base.CreateProfile();
        }

        private void UpdateEditMode()
        {
            // Set first and cleared last so that the type and subtype setters below cannot call
            // CreateProfile; the merged profile is assigned before those setters for the same
            // reason.
            this._IsUpdating = true;

            // initializing dialog properties
            this.CurrentProfile = this._VmData.ParametricProfile;

            // adding "different profile type" when discrepant values are set
            if (this._VmData.ProfileType == ParametricProfileType.Different && !this.ProfilesTypes.Contains(this._DifferentParametricProfileType))
            {
                // Must be added before the type lookup below, otherwise FirstOrDefault would find
                // no entry for a Different type and select null.
                this.ProfilesTypes.Add(this._DifferentParametricProfileType);
            }

            // filling current parameter table
            if (this._VmData.ProfileType == ParametricProfileType.Different || this._VmData.ProfileSubType == ParametricProfileSubType.Different)
            {
                // With mixed types or subtypes no single profile can be drawn, so the merged
                // profile's parameters are shown as a table; Dictionary.Add throws if two
                // parameters share a name, and the ParameterNames indexer throws for an unknown
                // name.
                var dim = new Dictionary<string, DimensionItem>();
                foreach (var param in this._VmData.ParametricProfile.GetParameters())
                {
                    dim.Add(param.Name, new DimensionItem(param, this.ModifyProfileGeometry, this.ParameterNames[param.Name]));
                }
                this.DimensionParameters = dim;
            }

            // profile type
            this.SelectedProfileType = this.ProfilesTypes.Where(item => item.Item1 == this._VmData.ProfileType).FirstOrDefault();

            // populating sub type selection (if profile types differ)
            if (this._VmData.ProfileType == ParametricProfileType.Different)
            {
                // With mixed types every subtype is offered, and all marks are cleared before the
                // used ones are set again below.
                this.AvailableProfileSubTypes.Clear();
                foreach (var item in this.ProfileSubTypes)
                {
                    item.IsMarked = false;
                    this.AvailableProfileSubTypes.Add(item);
                }
            }

            // profile sub type
            this.SelectedProfileSubType = this._VmData.ProfileSubType;

            // marking profile subtypes of selected bars
            if (this._VmData.ProfileSubType == ParametricProfileSubType.Different)
            {
                // Marks each subtype that at least one selected bar uses, taken from UsedSubTypes,
                // which collects them across the merge.
                foreach (var item in this.AvailableProfileSubTypes)
                {
                    item.IsMarked = this._VmData.UsedSubTypes.Contains((ParametricProfileSubType)item.EnumValue);
                }
            }

            // current inserting position
            this.AvailableInsertPositions.Clear();
            // Starts from the full list of insert positions and then narrows it to those every bar
            // supports.
            foreach (var position in this.InsertPositions)
            {
                this.AvailableInsertPositions.Add(position);
            }

            // Intersects the positions per bar; for example if one bar allows A, B, C and another
            // only A, C, the list ends as A, C.
            foreach (var bar in this.SelectedBars)
            {
                var profile = ParametricProfileVM.TryCreateProfile(bar.Reference);

                if (profile != null)
                {
                    var insertPositions = profile.GetAvailableInsertPositions();
                    // Iterates over a copy so that entries can be removed from the live collection
                    // inside the loop.
                    foreach (var position in this.AvailableInsertPositions.ToList())
                    {
                        // Entries without an InsertPosition value, such as the Different entry,
                        // are never removed here.
                        if (position.Item1.HasValue)
                        {
                            var insertPosition = position.Item1.GetValueOrDefault();
                            if (!insertPositions.Contains(insertPosition))
                            {
                                this.AvailableInsertPositions.Remove(position);
                            }
                        }
                    }

                }
            }

            // A null merged insert position means the bars differ, so a Different entry is offered
            // for display.
            if (!this._VmData.InsertPosition.HasValue)
            {
                this.AvailableInsertPositions.Add(new Tuple<InsertPosition?, string>(null, Text.Different));
            }

            // rotation angle
            if (this._VmData.RotationAngle == Degree.Different)
            {
                // Rotation buttons are disabled when the bars have different angles.
                this.RotationButtonsEnabled = false;
            }

            // adding "different" material option
            if (this._VmData.Material == null)
            {
                // A null Material in the merged data means the bars use different materials; a
                // matching null entry lets the selector show that.
                this.Materials.Add(new Tuple<Material, string>(null, Text.Different));
            }

            // filling fields
            this.SelectedInsertPosition = this._VmData.InsertPosition;
            this.RotationAngle = this._VmData.RotationAngle;
            this.Name = this._VmData.Name ?? Text.Different;
            // A null merged item number is shown as ProfileItemNumber.Different.
            this.ItemNumber = this._VmData.ItemNumber == null ? ProfileItemNumber.Different : this._VmData.ItemNumber;
            this.SelectedMaterial = this._VmData.Material;

            // These properties are raised explicitly, as they depend on values set above.
            this.NotifyPropertyChanged(nameof(this.RotationButtonsEnabled));
            this.NotifyPropertyChanged(nameof(this.SelectedInsertPosition));
            this.NotifyPropertyChanged(nameof(this.ItemNumberEnabled));
            this.NotifyPropertyChanged(nameof(this.ItemNumber));
            this._IsUpdating = false;
        }

        /// <summary>
        /// Valid, non-dummy profiles go to the base handling; otherwise the parameter table is
        /// rebuilt from the current profile so its values stay editable.
        /// </summary>
        protected override void ChangeProfileParameters()
        {
            if (this.CurrentProfile == null)
            {
                return;
            }

            if (this.CurrentProfile.Validate() && !this.IsDummyProfile(this.CurrentProfile))
            {
                base.ChangeProfileParameters();
            }
            else
            {
                var dim = new Dictionary<string, DimensionItem>();
                foreach (var param in this.CurrentProfile.GetParameters())
                {
                    dim.Add(param.Name, new DimensionItem(param, this.ModifyProfileGeometry, this.ParameterNames[param.Name]));
                }
                this.DimensionParameters = dim;
            }
        }

        #region Update database
        /// <summary>
        /// Returns true only when the user answers OK; {0} takes the item number and {1} a line
        /// break.
        /// </summary>
        private bool ConfirmItemNumberOverwrite(ProfileItemNumber itemNumber)
        {
            return (MessageBoxResult.OK == this.MessageBox(string.Format(Text.DB["PLT_FastenersMain_009", "Artikelnummer \"{0}\" ist bereits in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer neu zugewiesen werden?"], itemNumber.Value, Environment.NewLine), MessageBoxButton.OKCancel, MessageBoxImage.Information));
        }

        /// <summary>
        /// Same confirmation pattern as above, asking whether the existing item number should be
        /// removed.
        /// </summary>
        private bool ConfirmItemNumberDelete(ProfileItemNumber itemNumber)
        {
            return (MessageBoxResult.OK == this.MessageBox(string.Format(Text.DB["PLT_FastenersMain_010", "Für diese Definition ist eine Artikelnummer in der Artikeldatenbank vorhanden.{1}{1}Soll diese Nummer entfernt werden?"], itemNumber.Value, Environment.NewLine), MessageBoxButton.OKCancel, MessageBoxImage.Information));
        }

        /// <summary>
        /// Saves the edited definition to the library. Mixed values are rejected twice: once on the
        /// merged data and once on each changed bar after the dialog values are applied.
        /// CreateBarData also copies the dialog values into _VmData as a side effect.
        /// </summary>
        protected override bool AddToDatabase()
        {
            if (this._VmData.Name == Text.Different || this._VmData.ItemNumber == ProfileItemNumber.Different || this._VmData.Material == null)
            {
                this.MessageBox(Text.DB["PLT_EditParametricProfile_005", "Unterschiedliche Werte können nicht als eine Definition gespeichert werden"], MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Create data for all bars
            var barData = CreateBarData();
            // A null list means a profile failed validation; CreateBarData has already shown the
            // warning.
            if (barData == null)
            {
                // Error message was shown earlier
                return false;
            }

            // Find returns null when no changed bar still carries a mixed value.
            var notSameValues = barData.Find(bd => bd.Item2.ItemNumber == ProfileItemNumber.Different || bd.Item2.Material == null || bd.Item2.Name == Text.Different);
            if (notSameValues != null)
            {
                this.MessageBox(Text.DB["PLT_EditParametricProfile_005", "Unterschiedliche Werte können nicht als eine Definition gespeichert werden"], MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Null only when no bar changes, in which case the first selected bar's existing
            // definition is used instead.
            var firstObject = barData.FirstOrDefault()?.Item2;

            IBarPartDefinition oldPartDefinition;
            IBarDefinition oldBarDefinition;

            if (firstObject != null)
            {
                // With changes, the definition is built from the first changed bar's data, so the
                // item-number check sees the values about to be saved.
                var newBarDefinition = CreateBarDefinition(firstObject);
                oldBarDefinition = newBarDefinition;
            }
            else
            {
                oldBarDefinition = this.SelectedBars.First().Reference.Definition;
            }
            oldPartDefinition = oldBarDefinition.PartReferences.First().PartDefinition;

            // Stops when the manager refuses the change, which can include the user cancelling one
            // of the two confirmations passed in.
            if (!this._ItemNumbersManager.CanChangeItemNumber(oldPartDefinition, this.ConfirmItemNumberOverwrite, this.ConfirmItemNumberDelete))
            {
                return false;
            }

            this.NotifyPropertyChanged(nameof(this.IsItemNumberValid));
            // The part definition is registered with the manager only after the base save
            // succeeds.
            if (base.AddToDatabase())
            {
                this._ItemNumbersManager.Add(oldPartDefinition);
                this.NotifyPropertyChanged(nameof(this.IsItemNumberValid));

                return true;
            }

            return false;
        }

        /// <summary>
        /// The insert position must be set, since Value on an empty nullable throws
        /// InvalidOperationException.
        /// </summary>
        private static BarDefinition CreateBarDefinition(ParametricProfileData data)
        {
            return BarDefinition.Create(data.ParametricProfile, data.InsertPosition.Value, data.RotationAngle, data.Name, data.ItemNumber, data.Material);
        }

        /// <summary>
        /// True for no selection, a missing, empty or Different number, or the number the current
        /// part definition already holds; otherwise valid only when the manager does not know the
        /// number. Without a part definition only an empty number would pass, which the first check
        /// already returns.
        /// </summary>
        public override bool IsItemNumberValid
        {
            get
            {
                if (this.SelectedBars.Count == 0 || this.ItemNumber == null || this.ItemNumber == ProfileItemNumber.Empty)
                {
                    return true;
                }
                if (this.ItemNumber == ProfileItemNumber.Different)
                {
                    return true;
                }
                if (this.CurrentPartDefinition == null)
                {
                    return this.ItemNumber == ProfileItemNumber.Empty;
                }
                if (this._ItemNumbersManager.GetItemNumberValue(this.CurrentPartDefinition) == this.ItemNumber.Value)
                {
                    return true;
                }
                return !this._ItemNumbersManager.Has(this.ItemNumber);
            }
        }
        #endregion

        /// <summary>
        /// Returns the bars that change, each with its merged data, or null after a validation
        /// warning, in which case nothing is written.
        /// </summary>
        private List<Tuple<ContextDependentInstance<IBar>, ParametricProfileData>> CreateBarData()
        {
            // taking over the dialog values
            this._VmData.ParametricProfile = this.CurrentProfile;
            this._VmData.InsertPosition = this.SelectedInsertPosition;
            this._VmData.RotationAngle = this.RotationAngle;
            this._VmData.Name = this.Name;
            this._VmData.ItemNumber = this.ItemNumber;
            this._VmData.Material = this.SelectedMaterial;

            var barData = new List<Tuple<ContextDependentInstance<IBar>, ParametricProfileData>>();

            // collecting only bars that actually change
            foreach (var bar in this.SelectedBars)
            {
                var data = new ParametricProfileData(bar.Reference);
                // MergeOver always runs first because it is the left operand; InvertAxes forces
                // every bar into the list even when its values are unchanged.
                if (data.MergeOver(this._VmData) || this.InvertAxes)
                {
                    if (!data.ParametricProfile.Validate())
                    {
                        this.MessageBox(Text.DB["PLT_CreateParametricProfile_010", "Ungültiger Geometrie-Parameter"], MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                    barData.Add(Tuple.Create(bar, data));
                }
            }

            return barData;
        }

        /// <summary>
        /// Applies the dialog: lengths first, then profile definitions, all within one
        /// BeginUpdate/EndUpdate bracket on the work element, followed by ClearSelection.
        /// </summary>
        private bool UpdateBars()
        {
            var barData = this.CreateBarData();
            if (barData == null)
            {
                return false;
            }

            this._WorkElement.BeginUpdate();

            // A shared length is written to every selected bar, changed or not; a bar whose status
            // is not Dynamic raises an exception.
            if (this.IsLengthEditable && this.BarLength != Millimeter.Different)
            {
                foreach (var bar in this.SelectedBars)
                {
                    if (bar.Reference.Status == BarStatus.Dynamic)
                    {
                        bar.Reference.SetLength(this.BarLength);
                    }
                    else
                    {
                        throw new Exception("Wrong bar status");
                    }
                }
            }

            foreach (var item in barData)
            {
                // Only bars whose context is the work element itself can be updated; any other
                // context throws NotSupportedException.
                if (!ReferenceEquals(item.Item1.Context, this._WorkElement))
                {
                    throw new NotSupportedException();
                }

                var variantDefinition = new BarVariantDefinition(CreateBarDefinition(item.Item2));
                this._WorkElement.Source.UpdateBar(item.Item1.Reference.Id, variantDefinition, this.InvertAxes);
            }

            this._WorkElement.EndUpdate(null);
            this.ClearSelection();

            return true;
        }

        /// <summary>
        /// Mixed type or subtype shows the parameter table instead of the profile drawing; the two
        /// visibilities are always opposite.
        /// </summary>
        private void UpdateProfileVisibility()
        {
            // showing the parameter table instead of the profile when values differ
            if (this.SelectedProfileType.Item1 == ParametricProfileType.Different || this.SelectedProfileSubType == ParametricProfileSubType.Different)
            {
                this.ProfileVisibility = Visibility.Collapsed;
                this.ParameterTableVisibility = Visibility.Visible;
            }
            else
            {
                this.ProfileVisibility = Visibility.Visible;
                this.ParameterTableVisibility = Visibility.Collapsed;
            }

            this.NotifyPropertyChanged(nameof(this.ProfileVisibility));
            this.NotifyPropertyChanged(nameof(this.ParameterTableVisibility));
        }

        /// <summary>
        /// Base checks run first, then the selection and the current profile, each setting its own
        /// message.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            if (!base.CanApply(out errorMessage))
            {
                return false;
            }

            if (this.SelectedBars.Count <= 0)
            {
                errorMessage = Text.DB["PLT_EditParametricProfile_003", "Keine Stäbe zum Bearbeiten ausgewählt"];
                return false;
            }

            if (this.CurrentProfile == null)
            {
                errorMessage = Text.DB["PLT_CreateParametricProfile_009", "Kein Profil ausgewählt"];
                return false;
            }

            return true;
        }

        /// <summary>
        /// When a concrete item number differs from the first selected bar's current one, it is
        /// cleared elsewhere after confirmation; declining aborts the apply. After a successful
        /// update the first bar's part definition is registered under the number.
        /// </summary>
        protected override bool OnApply()
        {
            IBar changedBar = null;

            if (this.ItemNumber != null && this.ItemNumber != ProfileItemNumber.Different
                && this.SelectedBars.First().Reference.Definition.PartReferences.First().PartDefinition.ProfileItemNumber != this.ItemNumber)
            {
                if (this._ItemNumbersManager.ClearItemNumber(this.ItemNumber, this.ConfirmItemNumberDBChange))
                {
                    changedBar = this.SelectedBars.First().Reference;
                }
                else
                {
                    return false;
                }
            }

            if (this.UpdateBars())
            {
                if (changedBar != null)
                {
                    this._ItemNumbersManager.Add(changedBar.Definition.PartReferences.First().PartDefinition);
                }

                this.NotifyPropertyChanged(nameof(this.IsItemNumberValid));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for an OK answer; any other result cancels the item-number
        /// reassignment.
        /// </summary>
        private bool ConfirmItemNumberDBChange(ProfileItemNumber itemNumber)
        {
            var message = string.Format(Text.DB["PLT_EditParametricProfile_007", "Artikelnummer \"{0}\" ist bereits vergeben.{1}{1}Soll diese Nummer neu zugewiesen werden?"], itemNumber.Value, Environment.NewLine);

            if (this.MessageBox(message, MessageBoxButton.OKCancel, MessageBoxImage.Information) != MessageBoxResult.OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Holds the editable values of one bar or of several merged bars; in merged data a null
        /// name, item number, material or insert position, or Degree.Different, marks disagreement.
        /// </summary>
        private class ParametricProfileData
        {
            internal ParametricProfileType ProfileType => this.ParametricProfile.Type;
            internal ParametricProfileSubType ProfileSubType => this.ParametricProfile.SubType;
            internal string Name { get; set; }
            internal ProfileItemNumber ItemNumber { get; set; }
            internal Material Material { get; set; }
            internal Degree RotationAngle { get; set; }
            internal InsertPosition? InsertPosition { get; set; }
            internal ParametricProfile ParametricProfile { get; set; }

            /// <summary>
            /// Combines a translation that moves the insert point to the origin with a rotation by
            /// RotationAngle; for an insert point (10, 5) the translation is (-10, -5).
            /// InsertPosition must be set.
            /// </summary>
            internal Matrix2D GetProfileTransformation()
            {
                Point2D insertPoint = this.ParametricProfile.GetInsertPoint(this.InsertPosition.Value);
                var toZeroMatrix = Matrix2D.CreateTranslation(new Vector2D(-insertPoint.X, -insertPoint.Y));
                return Matrix2D.CreateRotation(this.RotationAngle.ToRadian().Value) * toZeroMatrix;
            }

            // Information about profile sub types in selected bars
            internal readonly HashSet<ParametricProfileSubType> UsedSubTypes = new HashSet<ParametricProfileSubType>();

            /// <summary>
            /// Reads the first part reference only, splits its position into rotation and insert
            /// point, and maps the point back to a named insert position.
            /// </summary>
            internal ParametricProfileData(IBar bar)
            {
                var part = bar.Definition.PartReferences.First();

                this.ParametricProfile = ParametricProfileVM.TryCreateProfile(bar);
                this.UsedSubTypes.Add(this.ParametricProfile.SubType);

                this.Name = bar.Definition.Name;
                this.ItemNumber = part.PartDefinition.ProfileItemNumber;
                this.Material = part.PartDefinition.Material;

                var transformationParameters = ParametricProfileGenerator.GetTransformationParameters(part.Position);
                
                this.RotationAngle = transformationParameters.Item1.ToDegree();

                var insertPoint = transformationParameters.Item2;

                var insertPoints = this.ParametricProfile.GetInsertionPoints();
                try
                {
                    // Points are compared with a tolerance of 1e-10; when none matches, First
                    // throws and the exception is rethrown with a clearer message.
                    this.InsertPosition = insertPoints.First(p => p.Value.Equals(insertPoint, 1e-10)).Key;
                }
                catch (InvalidOperationException ex)
                {
                    throw new InvalidOperationException("corresponding insert position not found", ex);
                }
            }

            /// <summary>
            /// Used by Merge; a Different subtype is not recorded, so UsedSubTypes only ever holds
            /// concrete subtypes.
            /// </summary>
            private ParametricProfileData(ParametricProfile parametricProfile)
            {
                this.ParametricProfile = parametricProfile;

                if (this.ProfileSubType != ParametricProfileSubType.Different)
                {
                    this.UsedSubTypes.Add(this.ProfileSubType);
                }
            }

            /// <summary>
            /// Field by field, equal values are kept and unequal ones become the different marker,
            /// for example names "A" and "A" stay "A", while angles 0 and 90 become
            /// Degree.Different; UsedSubTypes becomes the union of both sets.
            /// </summary>
            internal static ParametricProfileData Merge(ParametricProfileData data1, ParametricProfileData data2)
            {
                var result = new ParametricProfileData(ParametricProfile.Merge(data1.ParametricProfile, data2.ParametricProfile))
                {
                    Name = data1.Name != data2.Name ? null : data1.Name,
                    ItemNumber = data1.ItemNumber != data2.ItemNumber ? null : data1.ItemNumber,
                    Material = data1.Material != data2.Material ? null : data1.Material,
                    RotationAngle = data1.RotationAngle != data2.RotationAngle ? Degree.Different : data1.RotationAngle,
                    InsertPosition = data1.InsertPosition == data2.InsertPosition ? data1.InsertPosition : null
                };

                foreach (var item in data1.UsedSubTypes)
                {
                    result.UsedSubTypes.Add(item);
                }
                foreach (var item in data2.UsedSubTypes)
                {
                    result.UsedSubTypes.Add(item);
                }

                return result;
            }

            /// <summary>
            /// Applies the dialog data in other to this bar's data and returns true when anything
            /// changed. This side must come from a single bar, so a Different type or subtype here
            /// throws; fields where other holds a different marker keep the bar's own value.
            /// </summary>
            internal bool MergeOver(ParametricProfileData other)
            {
                var needNewProfile = false;

                // A type change counts only when other names a concrete type.
                if (this.ProfileType != other.ProfileType)
                {
                    if (this.ProfileType == ParametricProfileType.Different)
                    {
                        throw new Exception("Base data can not be different");
                    }
                    else if (other.ProfileType != ParametricProfileType.Different)
                    {
                        needNewProfile = true;
                    }
                }

                if (this.ProfileSubType != other.ProfileSubType)
                {
                    if (this.ProfileSubType == ParametricProfileSubType.Different)
                    {
                        throw new Exception("Base data can not be different");
                    }
                    else if (other.ProfileSubType != ParametricProfileSubType.Different)
                    {
                        needNewProfile = true;
                    }
                }

                if (needNewProfile)
                {
                    // Same type but a new subtype converts the existing profile; a new type starts
                    // from that type's default profile, and the parameter merge below then applies
                    // other's values.
                    if (this.ProfileType == other.ProfileType)
                    {
                        this.ParametricProfile = ParametricProfileGenerator.Convert(this.ParametricProfile, other.ProfileSubType, false);
                    }
                    else
                    {
                        this.ParametricProfile = ParametricProfileGenerator.CreateDefaultProfile(other.ProfileType, other.ProfileSubType);
                    }
                }

                var recalculateSize = needNewProfile;

                // The profile's own MergeOver reports whether any parameter changed.
                if (this.ParametricProfile.MergeOver(other.ParametricProfile))
                {
                    recalculateSize = true;
                }

                // For example, a bar at one position and dialog data at another takes the new
                // position and reports a change; a null position in other leaves the bar's
                // position alone.
                if (other.InsertPosition.HasValue && this.InsertPosition != other.InsertPosition)
                {
                    this.InsertPosition = other.InsertPosition;
                    recalculateSize = true;
                }
                if (other.RotationAngle != null && other.RotationAngle != Degree.Different
                    && this.RotationAngle != other.RotationAngle)
                {
                    this.RotationAngle = other.RotationAngle;
                    recalculateSize = true;
                }

                // The name is skipped when other carries Text.Different, so bars keep their own
                // names.
                if (other.Name != Text.Different && this.Name != other.Name)
                {
                    this.Name = other.Name;
                    recalculateSize = true;
                }
                if (other.ItemNumber != ProfileItemNumber.Different && this.ItemNumber != other.ItemNumber)
                {
                    this.ItemNumber = other.ItemNumber;
                    recalculateSize = true;
                }
                // A null material in other means mixed materials, so each bar keeps its own.
                if (other.Material != null && this.Material != other.Material)
                {
                    this.Material = other.Material;
                    recalculateSize = true;
                }

                return recalculateSize;
            }
        }
    }
}
