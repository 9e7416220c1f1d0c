/*
 * Edits a preselected set of bars in one work element: their norm profile, rotation, insert
 * position, material, item number and, when all bars share one, their length. When the selection
 * is set, the bars' profile definitions are merged, and any value on which the bars disagree is
 * shown as a Different or Multi marker. On apply, the item number is checked with the item numbers
 * manager first. Length and definition changes are then made between BeginUpdate and EndUpdate on
 * the work element. Each bar's new definition takes the user's value where one is set and keeps
 * the bar's own value where a marker stands.
 */
using JetBrains.Annotations;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.NormProfileVMs {
    public class EditNormBarVM : NormBarVM {
        /// <summary>
        /// Target of every update; at apply time each selected bar's Context must be this element,
        /// otherwise NotImplementedException is thrown.
        /// </summary>
        protected readonly IElementRef _WorkElement;
        protected IReadOnlyCollection<ContextDependentInstance<IBar>> SelectedBars { get; set; }
        private bool _IsLengthEditable = false;
        /// <summary>
        /// Setting this also shows or collapses the length editor, so the flag and
        /// LengthEditVisibility never disagree.
        /// </summary>
        private bool IsLengthEditable {
            get => _IsLengthEditable;
            set {
                _IsLengthEditable = value;
                LengthEditVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private Millimeter _BarLength = null;
        public Millimeter BarLength {
            get => _BarLength;
            set {
                if (_BarLength != value) {
                    _BarLength = value;
                    this.NotifyPropertyChanged(nameof(BarLength));
                }
            }
        }
        
        private Visibility _LengthEditVisibility = Visibility.Collapsed;
        public Visibility LengthEditVisibility {
            get => _LengthEditVisibility;
            set {
                if (_LengthEditVisibility != value) {
                    _LengthEditVisibility = value;
                    this.NotifyPropertyChanged(nameof(LengthEditVisibility));
                }
            }
        }
        /// <summary>
        /// preSelection must not be null, because UpdateSelection calls Select on it; it runs
        /// before the length is read so profile and UI values already reflect the bars.
        /// </summary>
        public EditNormBarVM([NotNull] IApplication application, IElementRef workElement,
            IReadOnlyCollection<ContextDependentInstance<IBar>> preSelection) : base(application, application.ERPSystem) {
            this._WorkElement = workElement;
            this.SelectedBars = preSelection;
            this.UpdateSelection();
            BarLength = BarHelper.GetSharedBarLength(SelectedBars);
            // The length editor is shown only when BarHelper returns a shared length; a null
            // result hides it.
            IsLengthEditable = BarLength != null;
        }
        /// <summary>
        /// Seeds material, item number, rotation and insert point from the first bar, then walks
        /// all bars (the first again, which changes nothing) and replaces every value a bar
        /// disagrees with by its Different or Multi marker. For example, bars rotated 0° and 90°
        /// leave RotationAngle as Degree.Different.
        /// </summary>
        private void UpdateProfileUIData() {
            ContextDependentInstance<IBar> firstSelectedBar = SelectedBars?.FirstOrDefault();
            if (firstSelectedBar != null) {
                IBarPartDefinition partDefinition = firstSelectedBar.Reference.PartChains?.FirstOrDefault().Definition.PartDefinition;
                this.SelectedMaterial = partDefinition.Material;
                this.ItemNumber = partDefinition.ProfileItemNumber;
                NormProfileDefinitionKey profileDefinition =
                    partDefinition.ProfileDefinitionKey as NormProfileDefinitionKey;
                var normProfileDefinition = PartDefinitionFactory.GetNormProfileDefinition(profileDefinition);
                var alignment =
                    ParametricProfileGenerator.GetTransformationParameters(
                        firstSelectedBar.Reference.Definition.PartReferences.First().Position);
                this.InsertionPoints = GenerateInsertPositions(normProfileDefinition);
                this.RotationAngle = new Degree(alignment.Item1.ToDegree().Value);
                this.SelectedInsertPosition = GetInsertPoint(InsertionPoints, alignment.Item2);
                foreach (ContextDependentInstance<IBar> bar in SelectedBars) {
                    partDefinition = bar.Reference.PartChains?.FirstOrDefault().Definition.PartDefinition;
                    profileDefinition = partDefinition.ProfileDefinitionKey as NormProfileDefinitionKey;
                    normProfileDefinition = PartDefinitionFactory.GetNormProfileDefinition(profileDefinition);
                    alignment = ParametricProfileGenerator.GetTransformationParameters(
                        bar.Reference.Definition.PartReferences.First().Position);
                    var newInsertPoints = GenerateInsertPositions(normProfileDefinition);
                    // The keys are copied with ToList so entries can be removed while iterating;
                    // in the end only positions that every bar offers remain.
                    foreach (NormBarInsertPosition key in InsertionPoints.Keys.ToList()) {
                        if (!newInsertPoints.ContainsKey(key)) {
                            this.InsertionPoints.Remove(key);
                        }
                    }

                    var rotationAngle = new Degree(alignment.Item1.ToDegree().Value);
                    // Once Different, the angle stays Different, since no real bar angle equals
                    // the marker.
                    if (this.RotationAngle != rotationAngle) {
                        this.RotationAngle = Degree.Different;
                    }
                    
                    if (GetInsertPoint(newInsertPoints, alignment.Item2) != SelectedInsertPosition) {
                        this.SelectedInsertPosition = NormBarInsertPosition.Different;
                    }
                    
                    //select material
                    if (partDefinition.Material != this.SelectedMaterial) {
                        this.SelectedMaterial = Material.Multi;
                    }

                    if (partDefinition.ProfileItemNumber != this.ItemNumber) {
                        this.ItemNumber = ProfileItemNumber.Different;
                    }
                }
            }
            
            this.ReinitInsertPositions(false);

            // Views are told about the recomputed values and the states that depend on them.
            this.NotifyPropertyChanged(nameof(RotationAngle));
            this.NotifyPropertyChanged(nameof(RotationButtonsEnabled));
            this.NotifyPropertyChanged(nameof(SelectedMaterial));
            this.NotifyPropertyChanged(nameof(ItemNumber));
            this.NotifyPropertyChanged(nameof(IsItemNumberValid));
            this.NotifyPropertyChanged(nameof(ItemNumberEnabled));
        }

        /// <summary>
        /// Returns the first named position whose point lies within 1e-06 of the given point. When
        /// none matches, it falls back to Center, not to Different.
        /// </summary>
        private static NormBarInsertPosition GetInsertPoint(Dictionary<NormBarInsertPosition, Point2D> points,
            Point2D point) {
            foreach (var positionPoint in points) {
                if (positionPoint.Value.Equals(point, 1e-06)) {
                    return positionPoint.Key;
                }
            }

            return NormBarInsertPosition.Center;
        }

        /// <summary>
        /// Returns null for a null or empty selection, which UpdateSelection treats as "no
        /// profile". A single bar returns its own definition. With three bars, the first definition
        /// is merged with the second and the result with the third. A non-norm first bar throws.
        /// </summary>
        private static NormProfileDefinition
            GetSelectedBarsProfileDefinition(IEnumerable<IBar> bars) {
            if (bars == null || bars.Count() == 0) {
                return null;
            }
            
            if (!BarDefinition.IsNormBar(bars.First().Definition)) {
                throw new System.Exception("Wrong bar selection");
            }
            
            NormProfileDefinition resultProfileDefinition = PartDefinitionFactory.GetNormProfileDefinition(
                bars.First().Definition.PartReferences.First().PartDefinition.ProfileDefinitionKey as
                    NormProfileDefinitionKey);
            
            if (bars.Count() == 1) {
                return resultProfileDefinition;
            }

            // The first bar already seeded the result, so it is skipped here.
            bool firstBar = true;
            NormProfileDefinition profileDefinition;
            foreach (IBar bar in bars) {
                if (firstBar) {
                    firstBar = false;
                    continue;
                }

                
                profileDefinition = GetProfileDefinition(bar);
                resultProfileDefinition = resultProfileDefinition.MergeWith(profileDefinition);
            }
            
            return resultProfileDefinition;

        }

        /// <summary>
        /// Reads the norm profile key of the bar's first part reference; throws for bars that are
        /// not norm bars.
        /// </summary>
        private static NormProfileDefinition GetProfileDefinition(IBar bar) {
            
            if (!BarDefinition.IsNormBar(bar.Definition)) {
                throw new System.Exception("Wrong bar selection");
            }
            
            NormProfileDefinition profileDefinition = PartDefinitionFactory.GetNormProfileDefinition(
                bar.Definition.PartReferences.First().PartDefinition.ProfileDefinitionKey as NormProfileDefinitionKey);

            return profileDefinition;
        }

        /// <summary>
        /// For three bars the text is "3 " followed by the localized "selected" text; one bar and
        /// no bars have their own texts.
        /// </summary>
        public override string SelectionText {
            get {
                if (SelectedBars == null || SelectedBars.Count == 0) {
                    return Text.DB["PLT_EditParametricProfile_001", "Stäbe auswählen"];
                }

                if (SelectedBars.Count == 1) {
                    return Text.DB["PLT_CreateBar_013", "1 Stab ausgewählt"];
                }

                return SelectedBars.Count.ToString() + " " + Text.DB["PLT_CreateBar_014", "Stäbe ausgewählt"];
            }
        }

        /// <summary>
        /// A null selection counts as no selection.
        /// </summary>
        protected override bool HasSelection() {
            return SelectedBars?.Count > 0;
        }

        /// <summary>
        /// Recomputes the merged profile, the shared length and all derived UI values from
        /// SelectedBars, then refreshes the selection text.
        /// </summary>
        public override void UpdateSelection() {
            

            //iterate through selected beams and select profile
            NormProfileDefinition selectedProfileDefinition =
                GetSelectedBarsProfileDefinition(this.SelectedBars.Select(b => b.Reference));
            // With no profile, the previously selected profile entry is deselected before the
            // reference is dropped.
            if (selectedProfileDefinition == null) {
                if (SelectedNormProfileVM != null) {
                    SelectedNormProfileVM.IsSelected = false;
                }

                SelectedNormProfileVM = null;
            }
            else {
                OnSelectedProfileChanged(selectedProfileDefinition, true);
            }

            BarLength = BarHelper.GetSharedBarLength(SelectedBars);
            IsLengthEditable = BarLength != null;
            this.UpdateProfileUIData();
            this.NotifyPropertyChanged(nameof(SelectionText));
        }

        /// <summary>
        /// Deselects the profile entry and refreshes the UI. SelectedBars itself is left unchanged,
        /// so UpdateProfileUIData reads the same bars again.
        /// </summary>
        public override void ClearSelection() {
            if (SelectedNormProfileVM != null) {
                SelectedNormProfileVM.IsSelected = false;
            }

            SelectedNormProfileVM = null;
            this.UpdateProfileUIData();
            this.NotifyPropertyChanged(nameof(SelectionText));
        }

        /// <summary>
        /// As when creating, null leaves the shown physical values unchanged.
        /// </summary>
        protected override ProfileProperties GetProfileProperties(MaterialProfiles profiles, Material material) {
            return null;
        }

        /// <summary>
        /// Base checks run first, so their error message wins; then at least one bar is required.
        /// </summary>
        protected override bool CanApply(out string errorMessage) {
            if (!base.CanApply(out errorMessage)) {
                return false;
            }

            if (!(SelectedBars?.Count > 0)) {
                errorMessage = Text.DB["PLT_EditNormBar_001", "Keine Stabselektion."];
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without touching the work element when the item number change is refused;
        /// returns true after applying and clearing the selection.
        /// </summary>
        protected override bool OnApply() {
            if (this.SelectedBars == null || SelectedBars.Count == 0) {
                throw new System.Exception("Keine Stabselektion");
            }

            //---------------------common values------------------------

            //ensure valid ItemNumber
            IBar referenceBar = null;
            // The check runs only when one item number applies to all bars. A copy of the first
            // bar's merged part definition gets the new number, so the bar is not altered if the
            // manager refuses.
            if(ItemNumber != ProfileItemNumber.Different) {
                BarDefinition definition = GetMergedDefinition(SelectedBars.First().Reference);
                if (definition != null) {
                    IBarPartDefinition partDefinition = definition.PartReferences.First().PartDefinition.Copy();
                    BarPartDefinition.ChangeItemNumber(partDefinition as BarPartDefinition, ItemNumber);

                    if (_ItemNumbersManager.CanChangeItemNumber(partDefinition,
                        this.ConfirmItemNumberOverwrite, this.ConfirmItemNumberDelete)) {
                        // Remembered so its part definition can be registered with the manager
                        // once the update is done.
                        referenceBar = SelectedBars.First().Reference;
                    } else {
                        return false;
                    }
                }
            }
            
            // Length changes and definition updates are grouped between BeginUpdate and EndUpdate.
            _WorkElement.BeginUpdate();
            
            //set length
            if (IsLengthEditable && BarLength != Millimeter.Different) {
                foreach (ContextDependentInstance<IBar> bar in SelectedBars) {
                    if (bar.Reference.Status != BarStatus.Dynamic) {
                        throw new System.Exception("Wrong bar status");
                    }
                    bar.Reference.SetLength(this.BarLength);
                }
            }

            //apply updates for selected profiles
            foreach (ContextDependentInstance<IBar> bar in SelectedBars) {
                if (bar.Context != _WorkElement) {
                    throw new System.NotImplementedException();
                }

                // Each bar gets its own merged definition, so values marked Different keep that
                // bar's current settings; InvertAxes is passed with every update.
                var newDefinition = new BarVariantDefinition(GetMergedDefinition(bar.Reference));
                _WorkElement.Source.UpdateBar(bar.Reference.Id, newDefinition, this.InvertAxes);
            }

            _WorkElement.EndUpdate();

            // Registers the reference bar's first part definition and refreshes the item number
            // validity shown to the user.
            if (referenceBar != null) {
                _ItemNumbersManager.Add(referenceBar.Definition.PartReferences.First().PartDefinition);
                this.NotifyPropertyChanged(nameof(IsItemNumberValid));
            }
            
            // InvertAxes is reset so the next apply does not invert again unless the user asks.
            this.ClearSelection();
            this.InvertAxes = false;
            return true;
        }

        /// <summary>
        /// Builds a bar's new definition field by field. A Different or Multi marker keeps the
        /// bar's own value, any other UI value replaces it. For example, with RotationAngle set to
        /// Different a bar at 90° keeps 90°, while a chosen material overrides the bar's material.
        /// Insert points are regenerated for the chosen profile.
        /// </summary>
        private BarDefinition GetMergedDefinition(IBar bar) {
            var barPartNormProfile = GetProfileDefinition(bar);
            var rotationAngle = GetNormPartRotation(bar);
            var insertPoint = GetNormPartInsertPoint(bar, barPartNormProfile);
            var currentPartDefinition = (bar.PartChains.First().Definition.PartDefinition);
            Material material = currentPartDefinition.Material;
            ProfileItemNumber itemNumber = currentPartDefinition.ProfileItemNumber;

            // A missing or invalid selected profile falls back to the bar's current norm profile.
            var profileDefinition = this.SelectedProfileDefinition?.Valid ?? false
                ? this.SelectedProfileDefinition
                : barPartNormProfile;
            
            //select angle
            var resultRotationAngle =
                RotationAngle == Degree.Different ? rotationAngle : RotationAngle;
            
            var resultMaterial = this.SelectedMaterial == Material.Multi ? material : this.SelectedMaterial;
            
            var resultInsertPosition = this.SelectedInsertPosition == NormBarInsertPosition.Different
                ? insertPoint
                : this.SelectedInsertPosition;

            var resultItemNumber = ItemNumber == ProfileItemNumber.Different
                ? itemNumber
                : ItemNumber;
            
            var resultInsertPoints = GenerateInsertPositions(profileDefinition);

            return BarDefinition.Create(profileDefinition, resultRotationAngle, resultItemNumber, resultMaterial, resultInsertPosition,
                resultInsertPoints);
        }

        /// <summary>
        /// Rotation comes from the first part reference's position, converted to degrees; throws
        /// for non-norm bars.
        /// </summary>
        private Degree GetNormPartRotation(IBar bar) {
            if (!BarDefinition.IsNormBar(bar.Definition)) {
                throw new System.Exception("Wrong bar selection");
            }

            return new Degree(ParametricProfileGenerator.GetTransformationParameters(
                bar.Definition.PartReferences.First().Position).Item1.ToDegree().Value);
        }

        /// <summary>
        /// Maps the bar's insert point back to a named position of the given profile; an unmatched
        /// point yields Center.
        /// </summary>
        public NormBarInsertPosition GetNormPartInsertPoint(IBar bar, NormProfileDefinition profile) {
            if (!BarDefinition.IsNormBar(bar.Definition)) {
                throw new System.Exception("Wrong bar selection");
            }

            var insertionPoints = GenerateInsertPositions(profile);
            var alignment =
                ParametricProfileGenerator.GetTransformationParameters(
                    bar.Definition.PartReferences.First().Position);

            return GetInsertPoint(insertionPoints, alignment.Item2);
        }
    }
}
