/*
 * Base view model for a step-by-step connect workflow: the user picks an element, then a target
 * surface, then (when needed) a first edge, and Apply re-orients the element onto that surface.
 * Setting SelectedElement derives the shared state: the element's base geometry, its two
 * neighbouring bars, and whether edge selection is needed. SelectNextSelectionHandler then starts
 * the next step. Subclasses provide the interactive picking and highlighting through the virtual
 * hooks, and feed picks back through UpdateSelectedSurfaces and UpdateSelectedAxis. OnApply finds
 * a transformation from the base geometry to the chosen surface, derives two reversal flags, and
 * passes them to FacadeHelper.SetOrientation. It then updates the facade and restarts element
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.CommandVMs.Interaction;


namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
    /// <summary>
    /// Abstract base: derived classes must implement restricted-face handling and preview creation,
    /// and override the empty virtual hooks to draw highlights and run picking.
    /// </summary>
    public abstract class ConnectElementVM : CommandVM
    {
        #region Fields

        /// <summary>
        /// Starts true, but is recomputed on every element change as CanUseBaseReference &amp;&amp;
        /// !BaseGeometry.IsTrivial. When it is false, OnApply uses the first candidate
        /// transformation instead of matching a user-picked edge.
        /// </summary>
        private bool NeedAxisSelection { get; set;} = true;
        /// <summary>
        /// Used only to build SelectedSurfaceLabel.
        /// </summary>
        private readonly SurfaceSelectionHelper _SelectionHelperSurface = new SurfaceSelectionHelper();

        #endregion

        #region Properties
        /// <summary>
        /// Filled once in the constructor from the facade source; CanSelectElement depends only on
        /// its count.
        /// </summary>
        public List<IElementRef> Elements { get;private set; } = new List<IElementRef>();
        /// <summary>
        /// UpdateSelectedAxis stores the caller's list object itself, and ClearAxisSelection clears
        /// that same object in place, so a list handed in by a subclass is emptied too.
        /// </summary>
        protected List<Axis> SelectedAxes { get; set; } = new List<Axis>();
        /// <summary>
        /// The selected element's bars minus whichever neighbour bar is currently being
        /// highlighted; subclasses paint these in HighlightNonHighlightableBars.
        /// </summary>
        protected IList<IBar> NonHighlightableBars { get; private set; } = new List<IBar>();
        public ConnectElementVM(IFacadeRef facade)
        {
            Facade = facade;
            // ToList takes a snapshot, so elements added to the facade source later do not appear
            // in Elements.
            Elements = facade.Source.Elements.ToList();

        }
        protected IFacadeRef Facade { get; }
        /// <summary>
        /// Also stays true when TryCreateSurface returned null for an invalid pick, so surface
        /// selection is offered again.
        /// </summary>
        private bool NeedSurfaceSelection => SelectedSurface == null;
        #endregion

        #region Bindings
        public ICommand CmdSelectElement
        {
            get
            {
                // Created lazily on first read and reused afterwards; CanExecute is always true.
                _CmdSelectElement ??= new RelayCommand(param =>
                    {
                        // Clearing first ensures a new element pick starts with no leftover
                        // surface, edges or neighbour bars.
                        ClearAllSelections();
                        StartElementSelection();
                 }, param => true);

                return _CmdSelectElement;
            }
        }

        #endregion

        #region Apply

        /// <summary>
        /// Returns true on success; throws when no transformation can be determined.
        /// </summary>
        protected override bool OnApply()
        {
            Matrix3D twoWayTransformationMatrix = null;
            Axis firstBarAxis;
            Axis secondBarAxis;

            // Tries each candidate transformation of BaseGeometry onto SelectedSurface (tolerance
            // 0.05). It keeps the first one that maps the first neighbour bar's route onto the
            // user's first edge. If none match, the matrix stays null and the exception below is
            // thrown.
            if (NeedAxisSelection)
            {
                firstBarAxis = FirstBarAxis;
                secondBarAxis = SecondBarAxis;

                foreach (var transformation in BaseGeometry.CalculateTransformationTo(SelectedSurface, 0.05))
                {
                    var m = transformation.Item1;
                    var axis = FirstNeighbouringBar.Route.Transformed(m);
                    if (axis.IsEqualTo(firstBarAxis, true, IsLogikalElement, 0.05))
                    {
                        twoWayTransformationMatrix = m;
                        break;
                    }
                }
            }
            else
            {
                // Without edge selection, the first candidate is taken. First() throws if there is
                // no candidate. Both axes are then the neighbour bar routes carried by that
                // matrix.
                twoWayTransformationMatrix = BaseGeometry.CalculateTransformationTo(SelectedSurface, 0.05).First().Item1;
                firstBarAxis = FirstNeighbouringBar.Route.Transformed(twoWayTransformationMatrix);
                secondBarAxis = SecondNeighbouringBar.Route.Transformed(twoWayTransformationMatrix);
            }

            if (twoWayTransformationMatrix == null)
            {
                throw new Exception();
            }

            // Each flag is true when the tested axis meets secondBarAxis at its End point. These
            // flags are passed on to SetOrientation unchanged.
            var reversedFirstBar = FirstNeighbouringBar.Route.Transformed(twoWayTransformationMatrix).GetConnectionVertexType(secondBarAxis) == AxisPointType.End;
            var reversedSecondBar = firstBarAxis.GetConnectionVertexType(secondBarAxis) == AxisPointType.End;

            // Restricted faces are removed before the orientation changes, and re-added only after
            // Update, so the re-add runs against the updated facade.
            RemoveRestrictedFaces(_SelectedElement);
            FacadeHelper.SetOrientation(Facade.Source, _SelectedElement, FirstNeighbouringBar, SelectedSurface, firstBarAxis, reversedFirstBar, reversedSecondBar);
            this.Facade.Source.Update();
            AddRestrictedFaces(_SelectedElement);

            // After a successful connect, the workflow resets to element selection so another
            // element can be processed.
            ClearAllSelections();
            StartElementSelection();

            return true;
        }
        protected abstract void RemoveRestrictedFaces(IElementRef elementRef);
        protected abstract void AddRestrictedFaces(IElementRef elementRef);
        /// <summary>
        /// The checks run in workflow order: element, base reference, surface, applicability, then
        /// both edges only when edge selection is needed. The first failing check supplies the
        /// message.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {

            errorMessage = string.Empty;
            if (SelectedElement == null)
            {
                errorMessage = Text.DB["PLT_LogiElementConnect_002", "Kein Basiselement verfügbar"];
                return false;
            }
            if (!CanUseBaseReference)
            {
                errorMessage = Text.DB["PLT_CreateElement_041", "Es konnte kein Raster ermittelt werden"];
                return false;
            }
            if (SelectedSurface == null)
            {
                errorMessage = Text.DB["PLT_LogiElementConnect_001", "Fläche nicht selektiert"];
                return false;
            }
            if (!IsApplicable)
            {
                errorMessage = Text.DB["PLT_CreateElement_037", "Eine oder mehrere Flächen sind nicht geeignet"];
                return false;
            }
            if (NeedAxisSelection)
            {
                if (FirstBarAxis == null)
                {
                    errorMessage = Text.DB["PLT_LogiElementConnect_003", "Die erste Kante ist nicht ausgewählt"];
                    return false;
                }
                if (SecondBarAxis == null)
                {
                    errorMessage = Text.DB["PLT_LogiElementConnect_004", "Die zweite Kante ist nicht ausgewählt"];
                    return false;
                }
            }
            return true;
        }
        protected abstract void CreatePreview(Axis axis);
        #endregion

        #region Element
        /// <summary>
        /// Set from the selected element's surface in the SelectedElement setter; null when the
        /// element has no source.
        /// </summary>
        protected ElementSurface BaseGeometry { get; private set; }

        /// <summary>
        /// With a null BaseGeometry the lifted comparison null &gt; 1 is false, so this is false
        /// rather than throwing.
        /// </summary>
        protected bool IsMultiSurface => BaseGeometry?.PlanarSurfaces.Count > 1;

        protected bool CanUseBaseReference => BaseGeometry != null && FirstNeighbouringBar != null && SecondNeighbouringBar != null;

        /// <summary>
        /// Shape similarity uses a 0.000001 tolerance, much tighter than the 0.05 used for
        /// transformations and edge matching.
        /// </summary>
        protected bool IsApplicable => BaseGeometry != null && SelectedSurface != null
            && BaseGeometry?.IsSimilarTo(SelectedSurface, 0.000001) == true;
        protected bool IsLogikalElement => SelectedElement != null && SelectedElement.Source.IsLogiKalElement();

        public IElementRef SelectedElement
        {
            get => _SelectedElement;
            set
            {
                // The reference comparison means reassigning the same element triggers none of the
                // steps below.
                if (_SelectedElement != value)
                {
                    // Highlights are cleared while the old element is still stored, so the
                    // clearing hooks still see it.
                    ClearAllHighlights();

                    _SelectedElement = value;
                    RefreshPropertiesInView();
                    HighlightSelectedElement();

                    if (SelectedElement != null)
                    {
                        // An element sharing this Id that has a valid connection supplies the base
                        // bars. Otherwise the first external L-shaped neighbour pair reported by
                        // ModelRequester is used.
                        var parentElement = Facade.Source.GetElementsById(_SelectedElement.Source.Id)
                            .FirstOrDefault(el => el.HasValidConnection());

                        BaseGeometry = _SelectedElement.Source?.GetElementSurface();

                        if(parentElement == null)
                        {
                            (FirstNeighbouringBar, SecondNeighbouringBar) = ModelRequester.GetExternalLNeighbourBars(SelectedElement.Source).FirstOrDefault();
                        }
                        else
                        {
                            (FirstNeighbouringBar, SecondNeighbouringBar) = parentElement.GetBaseBars();
                        }

                        // Short-circuiting means IsTrivial is read only when BaseGeometry is known
                        // to be non-null.
                        NeedAxisSelection =  CanUseBaseReference && !BaseGeometry.IsTrivial;

                        // Resets the non-highlight list to all of the element's bars before the
                        // first neighbour bar is singled out in StartAxisSelection.
                        UpdateNonHighlightBars(false, false);
                        HighlightNonHighlightableBars();
                    }
                    // Runs for a null value too; in that case it drops the surface and edges and
                    // restarts element selection.
                    SelectNextSelectionHandler();

                    NotifyPropertyChanged(nameof(SelectedElement));
                }
            }
        }

        /// <summary>
        /// Picks the next interactive step in a fixed order: element first, then surface, then
        /// edges. When nothing is still needed, no handler is started.
        /// </summary>
        protected void SelectNextSelectionHandler()
        {
            // Without an element any surface and edges are dropped and element selection starts
            // again.
            if (SelectedElement == null)
            {
                ClearSelectedSurfaces();
                ClearAxisSelection();
                StartElementSelection();
                return;
            }
            if (NeedSurfaceSelection)
            {
                StartSurfaceSelection();
                return;
            }
            if (NeedAxisSelection)
            {
                StartAxisSelection();
                return;
            }
        }

        #endregion

        #region Label
        /// <summary>
        /// Mode Single with the planar surface count, or 0 when no surface is selected.
        /// </summary>
        public string SelectedSurfaceLabel => _SelectionHelperSurface.GetSelectionText(
            SurfaceSelectionMode.Single, SelectedSurface?.PlanarSurfaces.Count ?? 0);
        public string SelectedAxisLabel
        {
            get
            {
                // When no edge selection is needed, the label shows the "not needed" text if base
                // bars exist and "not possible" otherwise.
                if (!NeedAxisSelection)
                {
                    return CanUseBaseReference ? Text.DB["PLT_CreateElement_022", "Entfällt"] : Text.DB["PLT_CreateElement_035", "Nicht möglich"];
                }
                else
                {
                    if (SelectedSurface != null && !IsApplicable)
                    {
                        return Text.DB["PLT_CreateElement_035", "Nicht möglich"];
                    }
                    // The count is fixed at 2 because picking one edge derives the second edge
                    // automatically.
                    if (FirstBarAxis != null && SecondBarAxis != null)
                    {
                        return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], 2);
                    }
                    return Text.DB["PLT_CreateElement_015", "1. Kante wählen"];
                }
            }
        }

        #endregion

        #region Can
        public bool CanSelectElement => this.Elements.Count > 0;
        /// <summary>
        /// Mirrors the preconditions that UpdateSelectedAxis relies on: base geometry, an
        /// applicable surface and a pending edge step.
        /// </summary>
        public bool CanSelectAxis => SelectedElement != null && BaseGeometry != null && SelectedSurface != null && IsApplicable && NeedAxisSelection;
        public bool CanSelectSurface => SelectedElement != null;
        #endregion

        #region Settings

        /// <summary>
        /// These properties are computed and have no setters, so any change to their inputs must be
        /// followed by this call for bindings to refresh.
        /// </summary>
        private void RefreshPropertiesInView()
        {
            NotifyPropertyChanged(nameof(CanSelectAxis));
            NotifyPropertyChanged(nameof(CanSelectElement));
            NotifyPropertyChanged(nameof(CanSelectSurface));
            NotifyPropertyChanged(nameof(SelectedSurfaceLabel));
            NotifyPropertyChanged(nameof(SelectedAxisLabel));
        }

        public ICommand CmdSelectSurface
        {
            get
            {
                _CmdSelectSurface ??= new RelayCommand(param =>
                {
                    // Same action as CmdRemoveSurfaces, but without the extra refresh afterwards.
                    RemoveSurfacesAndStartSurfaceSelection();
                }, param => true);

                return _CmdSelectSurface;
            }
        }
        public ICommand CmdRemoveSurfaces
        {
            get
            {
                _CmdRemoveSurfaces ??= new RelayCommand(param =>
                    {
                        RemoveSurfacesAndStartSurfaceSelection();
                        RefreshPropertiesInView();
                    }, param => true);

                return _CmdRemoveSurfaces;
            }
        }
        public ICommand CmdSelectAxis
        {
            get
            {
                _CmdSelectAxis ??= new RelayCommand(param =>
                {
                    ClearAxisSelection();
                    StartAxisSelection();
                }, param => true);

                return _CmdSelectAxis;
            }
        }
        public ICommand CmdRemoveAxes
        {
            get
            {
                _CmdRemoveAxes ??= new RelayCommand(param =>
                {
                    // Order matters: the full bar list is restored first, then StartAxisSelection
                    // removes the first neighbour bar from it again and repaints.
                    ClearAxisSelection();
                    ResetFirstSecondBarHighlight();
                    StopAxisSelection();
                    StartAxisSelection();
                }, param => true);
                return _CmdRemoveAxes;
            }
        }
        #endregion

        #region Selection
        #region Surface Selection
        #region Abstract Methods
        /// <summary>
        /// The base version only refreshes bindings and ignores preselection; overrides start the
        /// actual interactive picking.
        /// </summary>
        protected virtual void StartSurfaceSelection(IReadOnlyCollection<IPlanarSurface> preselection = null) => RefreshPropertiesInView();
        protected virtual void StopSurfaceSelection()
        {
        }
        protected virtual void ClearSelectedSurfaces()
        {
            SelectedSurface = null;
            ClearSelectedSurfaceHighlight();
            RefreshPropertiesInView();
        }
        #endregion

        #region Logic
        protected ElementSurface SelectedSurface { get; private set; }
        /// <summary>
        /// Called by subclasses with the picked surfaces. It advances to the next step only when
        /// the element's base geometry has a single planar surface. For example, with three planar
        /// surfaces the user stays in surface selection and moves on through the commands.
        /// </summary>
        protected void UpdateSelectedSurfaces(List<IPlanarSurface> surfaces)
        {
            SelectedSurface = TryCreateSurface(surfaces);
            RefreshPropertiesInView();
            if (!IsMultiSurface)
            {
                SelectNextSelectionHandler();
            }
        }

        /// <summary>
        /// A PriberenException from the ElementSurface constructor becomes null, which keeps
        /// NeedSurfaceSelection true.
        /// </summary>
        protected ElementSurface TryCreateSurface(ICollection<IPlanarSurface> surfaces)
        {
            try
            {
                return new ElementSurface(surfaces.Select(s => (s, GetSurfaceSegmentNormals(s))));
            }
            catch (PriberenException)
            {
                return null;
            }
        }

        private IReadOnlyList<UnitVector3D> GetSurfaceSegmentNormals(IPlanarSurface surface)
        {
            // Logikal elements use the surface normal for every segment. A four-segment outline
            // therefore yields four copies of the same normal; other elements ask the framework
            // for per-segment normals.
            if (IsLogikalElement)
            {
                return surface.Geometry.GetSegments().Select(segment => surface.Normal).ToList();
            }
            return Facade.Framework.GetSegmentNormals(surface);
        }

        protected virtual void HighlightSelectedSurfaces()
        {
        }
        protected virtual void ClearSelectedSurfaceHighlight()
        {
        }
        #endregion
        #endregion

        #region Axis Selection
        #region Axis
        public Axis FirstBarAxis { get; private set; }
        public Axis SecondBarAxis { get; private set; }
        #endregion

        #region Abstract Methods
        protected virtual void StartAxisSelection()
        {
            RefreshPropertiesInView();
            // Entering edge selection highlights the first neighbour bar, which removes it from
            // NonHighlightableBars.
            HighlightFirstNeighbourBar();
        }
        protected virtual void StopAxisSelection()
        {
        }
        #endregion

        #region Logic
        /// <summary>
        /// Zero axes reset both edges, and exactly one axis derives the second edge. Two or more
        /// axes only replace SelectedAxes and leave FirstBarAxis and SecondBarAxis as they were.
        /// </summary>
        protected void UpdateSelectedAxis(List<Axis> axes)
        {
            SelectedAxes = axes;

            if (axes.Count == 0)
            {
                FirstBarAxis = null;
                SecondBarAxis = null;

                ClearSelectedAxesHighlight();
                ClearSecondNeighbourBarHighlight();
                CreatePreview(null);
            }
            else if (SelectedAxes.Count == 1)
            {
                this.FirstBarAxis = SelectedAxes.First();
                // The matching edge is searched on the selected surface with tolerance 0.05, and
                // the normal is ignored for logikal elements. The result can be null, which makes
                // CanApply fail.
                SecondBarAxis = Helper.FindCorrespondingAxis(this.BaseGeometry, FirstNeighbouringBar.Route, SecondNeighbouringBar.Route, SelectedSurface, FirstBarAxis, 0.05, ignoreNormal: IsLogikalElement);

                HighlightSelectedAxis(clearHighlights: false);
                // The preview is built from the derived second edge, and the second neighbour bar
                // is then highlighted.
                CreatePreview(SecondBarAxis);
                HighlightSecondNeighbourBar();
            }
            RefreshPropertiesInView();
        }

        protected virtual void HighlightSelectedAxis(bool clearHighlights = false)
        {
        }

        protected virtual void ClearSelectedAxesHighlight()
        {
        }

        /// <summary>
        /// Resets both edges, the shared list and the preview, and drops the first and second
        /// neighbour highlights.
        /// </summary>
        protected virtual void ClearAxisSelection()
        {
            this.FirstBarAxis = null;
            this.SecondBarAxis = null;
            SelectedAxes.Clear();
            CreatePreview(null);
            RefreshPropertiesInView();
            ClearSelectedAxesHighlight();
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
        }
        #endregion
        #endregion

        #region Element Selection

        #region Abstract Methods
        protected virtual void StartElementSelection()
        {
        }
        protected virtual void StopElementSelection()
        {
        }
        protected virtual void ClearSelectedElement()
        {
            // Goes through the SelectedElement setter, so all derived state is recomputed and
            // element selection restarts.
            SelectedElement = null;
            ClearSelectedElementHighlight();
        }
        #endregion
        #region Highlights
        protected virtual void HighlightSelectedElement()
        {
        }
        protected virtual void ClearSelectedElementHighlight()
        {
        }
        #endregion
        #endregion

        #region General Selections

        /// <summary>
        /// The non-highlight list is rebuilt from all element bars because clearing the edges
        /// dropped the neighbour highlights.
        /// </summary>
        private void RemoveSurfacesAndStartSurfaceSelection()
        {
            ClearSelectedSurfaces();
            ClearAxisSelection();
            StartSurfaceSelection();
            UpdateNonHighlightBars(false,false);
            HighlightNonHighlightableBars();
        }
        #endregion

        #endregion

        #region All Selection

        /// <summary>
        /// Surfaces and edges are cleared before the element. Then ClearHighlightBars nulls both
        /// neighbour bars, so CanUseBaseReference stays false until the next element is chosen.
        /// </summary>
        private void ClearAllSelections()
        {
            ClearSelectedSurfaces();
            ClearAxisSelection();
            ClearSelectedElement();
            ClearHighlightBars();
        }
        protected virtual void StopAllSelectionHandlers()
        {
        }
        #endregion

        #region ConnectionBars

        protected IBar FirstNeighbouringBar { get; set; }
        protected IBar SecondNeighbouringBar { get; set; }

        /// <summary>
        /// This does nothing when there is no element or the element has no bars. With both flags
        /// false, the list is replaced by a fresh copy of the element's bars. When both flags are
        /// true, only the first neighbour bar is removed.
        /// </summary>
        protected void UpdateNonHighlightBars(bool removeFirst = false, bool removeSecond = false)
        {
            if (_SelectedElement == null || _SelectedElement.Bars.Count == 0)
            {
                return;
            }

            if (!removeFirst && !removeSecond)
            {
                // Clear empties the old list object before the new copy replaces it, so any holder
                // of the old reference sees it emptied.
                NonHighlightableBars.Clear();
                NonHighlightableBars = _SelectedElement.Bars.ToList();
            }
            else if (removeFirst && FirstNeighbouringBar != null)
            {
                if (NonHighlightableBars.Contains(FirstNeighbouringBar))
                {
                    NonHighlightableBars.Remove(FirstNeighbouringBar);
                }
            }
            else if (removeSecond && SecondNeighbouringBar != null)
            {
                if (NonHighlightableBars.Contains(SecondNeighbouringBar))
                {
                    NonHighlightableBars.Remove(SecondNeighbouringBar);
                }
            }

        }

        /// <summary>
        /// Drops both neighbour highlights and repaints all element bars as non-highlightable.
        /// </summary>
        private void ResetFirstSecondBarHighlight()
        {
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
            UpdateNonHighlightBars(false, false);
            HighlightNonHighlightableBars();
        }

        #region Highlights
        #region Non Highlight Bars
        protected virtual void HighlightNonHighlightableBars()
        {

        }
        protected virtual void ClearNonNeighbourBarsHighlight()
        {
            
        }
        #endregion
        #region FirstNeighbour Highlight
        /// <summary>
        /// Overrides should call this base so the first bar leaves the non-highlight list before
        /// repainting.
        /// </summary>
        protected virtual void HighlightFirstNeighbourBar()
        {
            UpdateNonHighlightBars(true, false);
            HighlightNonHighlightableBars();
        }
        protected virtual void ClearFirstNeighbourBarHighlight()
        {
           
        }
        #endregion
        #region SecondNeighbour Highlight
        protected virtual void HighlightSecondNeighbourBar()
        {
            // Only the second neighbour bar is removed here. The first was already removed when
            // edge selection started, so both end up excluded.
            UpdateNonHighlightBars(false, true);
            HighlightNonHighlightableBars();
        }
        protected virtual void ClearSecondNeighbourBarHighlight()
        {

        }
        #endregion
        #region HighlightAll
        /// <summary>
        /// Besides clearing visuals, this forgets both neighbour bars; they are only restored by
        /// selecting an element again.
        /// </summary>
        protected virtual void ClearHighlightBars()
        {
            NonHighlightableBars.Clear();
            FirstNeighbouringBar = null;
            SecondNeighbouringBar = null;
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
            ClearNonNeighbourBarsHighlight();
        }
        #endregion
        #endregion
        #endregion

        private Visibility _ProgressBarVisibility = Visibility.Hidden;
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get => _ProgressBarVisibility;
            set
            {
                if (_ProgressBarVisibility != value)
                {
                    _ProgressBarVisibility = value;
                    NotifyPropertyChanged(nameof(ProgressBarVisibility));
                }
            }
        }
        private int _TargetProgress = 0;
        /// <summary>
        /// This class never sets TargetProgress; only derived classes or the view can change it.
        /// </summary>
        public int TargetProgress
        {
            get => _TargetProgress;
            set
            {
                if (_TargetProgress != value)
                {
                    _TargetProgress = value;
                    NotifyPropertyChanged(nameof(TargetProgress));
                }
            }
        }
        private int _CurrentProgress = 0;
        public int CurrentProgress
        {
            get => _CurrentProgress;
            set
            {
                if (_CurrentProgress != value)
                {
                    _CurrentProgress = value;
                    NotifyPropertyChanged(nameof(CurrentProgress));
                }
            }
        }
        /// <summary>
        /// Adds the increment, 1 by default, to CurrentProgress; the setter raises the
        /// notification. Nothing here clamps it to TargetProgress.
        /// </summary>
        protected virtual void UpdateProgressBar(int increment = 1)
        {
            CurrentProgress += increment;
        }

        /// <summary>
        /// Covers every highlight hook so nothing from the previous element stays visible when
        /// SelectedElement changes.
        /// </summary>
        private void ClearAllHighlights()
        {
            ClearSelectedElementHighlight();
            ClearSelectedAxesHighlight();
            ClearSelectedSurfaceHighlight();
            ClearNonNeighbourBarsHighlight();
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
        }

        #region Fields

        /// <summary>
        /// Backing field read directly by the setter and the apply path, bypassing the property's
        /// change handling.
        /// </summary>
        private IElementRef _SelectedElement;
        private ICommand _CmdSelectElement;
        private ICommand _CmdSelectSurface;
        private ICommand _CmdRemoveSurfaces;
        private ICommand _CmdSelectAxis;
        private ICommand _CmdRemoveAxes;

        #endregion
    }
}
