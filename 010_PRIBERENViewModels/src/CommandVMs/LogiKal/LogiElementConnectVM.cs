using PRIBEREN.Model;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    /// <summary>
    /// Vm for the elements connect behaviour.
    /// </summary>
    public abstract class LogiElementConnectVM : CommandVM
    {
        /// <summary>
        /// Creates a new instance of <see cref="LogiElementConnectVM"/>.
        /// </summary>
        /// <param name="facade"></param>
        public LogiElementConnectVM(IFacadeRef facade)
        {
            Facade = facade;
            // Only LogiKal elements of the facade are offered; with none, CanSelectElement is
            // false.
            foreach (var element in facade.Source.Elements)
            {
                if (ModelHelper.IsLogiKalElement(element.Source))
                {
                    Elements.Add(element);
                }
            }
        }

        private readonly SurfaceSelectionHelper _SelectionHelperSurface = new SurfaceSelectionHelper();
        private ICommand _CmdSelectElement;
        private IElementRef _SelectedElement;
        private ICommand _CmdSelectSurface;
        private ICommand _CmdRemoveSurfaces;
        private ICommand _CmdSelectAxis;
        private ICommand _CmdRemoveAxes;
        private int _TargetProgress;
        private int _CurrentProgress;

        #region Properties

        /// <summary>
        /// Gets the surfaces selected by the user.
        /// </summary>
        protected List<IPlanarSurface> SelectedSurfaces { get; private set; } = new List<IPlanarSurface>();

        /// <summary>
        /// This contains the axes selected during the axis selection.
        /// </summary>
        protected List<Axis> SelectedAxes { get; set; } = new List<Axis>();

        /// <summary>
        /// Gets or sets a <see cref="bool"/> which indicate if the user is needed to select an axis.
        /// </summary>
        private bool NeedAxisSelection { get; set; } = true;

        /// <summary>
        /// Gets a <see cref="bool"/> which indicate if the user is needed to select a surface.
        /// </summary>
        private bool NeedSurfaceSelection => SelectedSurfaces.Count == 0;

        /// <summary>
        /// Gets the list of <see cref="IElementRef"/> to highlight.
        /// </summary>
        public List<IElementRef> Elements { get; private set; } = new List<IElementRef>();

        /// <summary>
        /// Gets or sets bool to show visibility of the ProgressBar for the longrunning functions.
        /// </summary>
        private Visibility _ProgressBarVisibility = Visibility.Hidden;

        /// <summary>
        /// Sets the Target value for Progressbar.
        /// </summary>
        public int TargetProgress
        {
            set
            {
                if (_TargetProgress != value)
                {
                    _TargetProgress = value;
                    NotifyPropertyChanged("TargetProgress");
                }
            }
            get => _TargetProgress;
        }

        /// <summary>
        /// Sets the current value for Progressbar.
        /// </summary>
        public int CurrentProgress
        {
            set
            {
                if (_CurrentProgress != value)
                {
                    _CurrentProgress = value;
                    NotifyPropertyChanged("CurrentProgress");
                }
            }
            get => _CurrentProgress;
        }

        /// <summary>
        /// Gets the facade which holds the elements.
        /// </summary>
        protected IFacadeRef Facade { get; }

        #region Highighting

        /// <summary>
        /// Gets or sets the <see cref="IPlanarSurface"/> of the selected element.
        /// </summary>
        protected IPlanarSurface BaseGeometry { get; private set; }

        /// <summary>
        /// Gets a value indicating whether it can make a basement reference based on <see cref="BaseGeometry"/>.
        /// </summary>
        protected bool CanUseBaseReference => BaseGeometry != null && FirstNeighbouringBar != null && SecondNeighbouringBar != null;
        #endregion Highighting

        /// <summary>
        /// This private control command increase the progress bar
        /// </summary>
        /// <param name="increment"> amount</param>
        protected virtual void UpdateProgressBar(int increment = 1)
        {
            CurrentProgress += increment;
        }

        /// <summary>
        /// Gets or sets the element selected by the user.
        /// </summary>
        public IElementRef SelectedElement
        {
            set
            {
                if (_SelectedElement != value)
                {
                    // Highlights of the old element are cleared before the field changes, so the
                    // clear methods still see the previous selection.
                    ClearAllHighlights();

                    _SelectedElement = value;

                    // View flags are refreshed before the neighbouring bars are resolved, so
                    // CanSelectAxis reflects the old NeedAxisSelection until the next refresh.
                    RefreshPropertiesInView();

                    // Highlight it.
                    HighlightSelectedElement();

                    if (SelectedElement != null)
                    {
                        // Only an element with this id that passes HasValidConnection supplies the
                        // base bars; otherwise the external neighbouring bars are used, and if
                        // none exist both bars become null.
                        var connectedElement = ModelHelper.GetElementsById(Facade.Source, _SelectedElement.Source.Id).FirstOrDefault(el => el.HasValidConnection());
                        BaseGeometry = ElementHelper.GetCombinedSurface(_SelectedElement.Source);

                        // If a connected element has been found the base bars are taken from there,
                        // otherwise the external neighbouring bars of the element are used.
                        if (connectedElement == null)
                        {
                            (FirstNeighbouringBar, SecondNeighbouringBar) = ModelRequester.GetExternalLNeighbourBars(SelectedElement.Source)
                                .FirstOrDefault();

                        }
                        else
                        {
                            (FirstNeighbouringBar, SecondNeighbouringBar) = ElementHelper.GetBaseBars(connectedElement);
                        }

                        // The element's surface is compared with itself at a 0.05 tolerance; edges
                        // are asked for only when that result is ambiguous. Without a full base
                        // reference this is false, so the axis label reads "Nicht möglich".
                        NeedAxisSelection = CanUseBaseReference && Helper.HasAmbiguousTransformation(BaseGeometry, BaseGeometry, 0.05);
                        UpdateNonHighlightBars();
                        HighlightNonHighlightableBars();
                    }

                    // The element is already stored here, so when a surface is already chosen the
                    // next step is axis selection rather than element selection.
                    SelectNextSelectionHandler();
                    NotifyPropertyChanged(nameof(SelectedElement));
                }
            }
            get => _SelectedElement;
        }

        /// <summary>
        /// This method chooses the next selection handler.
        /// </summary>
        protected void SelectNextSelectionHandler()
        {
            // The element is asked for first, as the surface field is enabled only with an element.
            if (SelectedElement == null)
            {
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

        /// <summary>
        /// Gets the description for the selected surfaces.
        /// </summary>
        public string SelectedSurfaceLabel => _SelectionHelperSurface.GetSelectionText(SurfaceSelectionMode.Single, SelectedSurfaces.Count);

        /// <summary>
        /// Gets a label indicating the axis selection.
        /// </summary>
        public string SelectedAxisLabel
        {
            get
            {
                if (!NeedAxisSelection)
                {
                    return CanUseBaseReference
                        ? Text.DB["PLT_CreateElement_022", "Entfällt"]
                        : Text.DB["PLT_CreateElement_035", "Nicht möglich"];
                }

                if (FirstBarAxis != null && SecondBarAxis != null)
                {
                    return string.Format(Text.DB["PLT_CreateBar_021", "{0} Kanten ausgewählt"], 2);
                }

                return Text.DB["PLT_CreateElement_015", "1. Kante wählen"];
            }
        }

        /// <summary>
        /// Gets a value to indicate if the selection of <see cref="CmdSelectElement"/> is active.
        /// </summary>
        public bool CanSelectElement => Elements.Count > 0;

        /// <summary>
        /// Gets a value to indicate if the selection of <see cref="CmdSelectAxis"/> or <see cref="CmdRemoveAxes"/> is active.
        /// </summary>
        public bool CanSelectAxis
        {
            get
            {
                if (SelectedElement == null)
                {
                    return false;
                }

                if (!SelectedSurfaces.Any())
                {
                    return false;
                }

                return NeedAxisSelection;
            }
        }

        /// <summary>
        /// Gets a value to indicate if the selection of <see cref="CmdSelectSurface"/> is active.
        /// </summary>
        public bool CanSelectSurface => SelectedElement != null;

        /// <summary>
        /// Informs view to actualize the properties.
        /// </summary>
        private void RefreshPropertiesInView()
        {
            NotifyPropertyChanged(nameof(CanSelectAxis));
            NotifyPropertyChanged(nameof(CanSelectElement));
            NotifyPropertyChanged(nameof(CanSelectSurface));
            NotifyPropertyChanged(nameof(SelectedSurfaceLabel));
            NotifyPropertyChanged(nameof(SelectedAxisLabel));
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets the command which start or restarts the process for selecting the surface.
        /// </summary>
        public ICommand CmdSelectSurface
        {
            get => _CmdSelectSurface ?? (_CmdSelectSurface = new RelayCommand(
                    param =>
                    {
                        RemoveSurfacesAndStartSurfaceSelection();
                    },
                    param => true)
                );
        }

        /// <summary>
        /// Gets the command which remove all surfaces.
        /// </summary>
        public ICommand CmdRemoveSurfaces
        {
            get => _CmdRemoveSurfaces ?? (_CmdRemoveSurfaces = new RelayCommand(
                    param =>
                    {
                        RemoveSurfacesAndStartSurfaceSelection();
                        RefreshPropertiesInView();
                    },
                    param => true)
                );
        }

        /// <summary>
        /// Gets the command which start the process for selecting the element.
        /// </summary>
        public ICommand CmdSelectElement
        {
            get => _CmdSelectElement ?? (_CmdSelectElement = new RelayCommand(
                    param =>
                    {
                        ClearAllSelections();
                        StartElementSelection();
                    },
                    param => true)
                );
        }

        /// <summary>
        /// Gets the command which start the process for selecting the axis.
        /// </summary>
        public ICommand CmdSelectAxis
        {
            get => _CmdSelectAxis ?? (_CmdSelectAxis = new RelayCommand(
                    param =>
                    {
                        ClearAxisSelection();
                        StartAxisSelection();
                    },
                    param => true)
                );
        }


        /// <summary>
        /// Gets the command which remove all axes.
        /// </summary>
        public ICommand CmdRemoveAxes
        {
            get => _CmdRemoveAxes ?? (_CmdRemoveAxes = new RelayCommand(
                    param =>
                    {
                        // Edges are cleared and the bar highlights rebuilt before selection
                        // restarts, so the first neighbour is freed again from a fresh list.
                        ClearAxisSelection();
                        ResetFirstSecondBarHighlight();

                        StopAxisSelection();
                        StartAxisSelection();
                    },
                    param => true)
                );
        }
        #endregion Commands

        #region CommandHandlers

        /// <summary>
        /// Starts the selection of surfaces
        /// </summary>
        /// <param name="preselection"> Preselected surfaces, which are not at same position compared to existing surfaces.
        /// If empty or same position SelectedSurfaces will be used as preselection.</param>
        protected virtual void StartSurfaceSelection(IReadOnlyCollection<IPlanarSurface> preselection = null)
        {
            RefreshPropertiesInView();
        }

        /// <summary>
        /// Stops the selection of surfaces.
        /// </summary>
        protected virtual void StopSurfaceSelection()
        {
        }

        /// <summary>
        /// Clears all highlights for selected surfaces.
        /// </summary>
        protected virtual void ClearSelectedSurfaces()
        {
            SelectedSurfaces.Clear();
            ClearSelectedSurfaceHighlight();
            RefreshPropertiesInView();
        }

        /// <summary>
        /// Updates the surfaces selected by the user.
        /// </summary>
        /// <param name="surfaces">The surfaces selected by the user.</param>
        protected void UpdateSelectedSurfaces(List<IPlanarSurface> surfaces)
        {
            SelectedSurfaces = surfaces;
            RefreshPropertiesInView();

            // If selcted surface collection is updated,
            // it means that user selected some surfaces, so select next handler.
            SelectNextSelectionHandler();
        }

        /// <summary>
        /// Highlights LKSurface after selection from the user
        /// </summary>
        protected virtual void HighlightSelectedSurfaces()
        {
        }

        /// <summary>
        /// Clears the highlight for selected surface.
        /// </summary>
        protected virtual void ClearSelectedSurfaceHighlight()
        {
        }


        /// <summary>
        /// Gets the first axis which the user selects.
        /// </summary>
        public Axis FirstBarAxis { get; private set; }

        /// <summary>
        /// Gets the second axis which corresponds to the first selected axis.
        /// </summary>
        public Axis SecondBarAxis { get; private set; }

        /// <summary>
        /// Starts the selection of axes.
        /// </summary>
        protected virtual void StartAxisSelection()
        {
            RefreshPropertiesInView();
            HighlightFirstNeighbourBar();
        }

        /// <summary>
        /// Stops the selection of axes.
        /// </summary>
        protected virtual void StopAxisSelection()
        {
        }

        /// <summary>
        /// Updates the list with selected axes.
        /// </summary>
        /// <param name="axes">Selected axes.</param>
        protected void UpdateSelectedAxis(List<Axis> axes)
        {
            SelectedAxes = axes;

            // An empty list resets both edges and removes the preview; more than one axis leaves
            // FirstBarAxis and SecondBarAxis unchanged.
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
                FirstBarAxis = SelectedAxes.First();
                // The second edge is derived from the first, the base surface, both neighbouring
                // bar routes and the first selected surface, so a surface and both bars must exist
                // before an axis is chosen.
                SecondBarAxis = Helper.FindCorrespondingAxis(BaseGeometry, FirstNeighbouringBar.Route, SecondNeighbouringBar.Route, 
                    SelectedSurfaces.First(), FirstBarAxis);

                // Highlight the first selected axis.
                HighlightSelectedAxis();
                // The preview is built from the derived second edge, not the selected one.
                CreatePreview(SecondBarAxis);
                HighlightSecondNeighbourBar();
            }

            RefreshPropertiesInView();
        }

        /// <summary>
        /// Highlights the axis.
        /// </summary>
        /// <param name="clearHighlights">Indicates whether previous highlights should be cleared.</param>
        protected virtual void HighlightSelectedAxis(bool clearHighlights = false)
        {
        }

        /// <summary>
        /// Remove highlight from the selected axis.
        /// </summary>
        protected virtual void ClearSelectedAxesHighlight()
        {

        }

        /// <summary>
        /// Removes highlight from the selected axes.
        /// </summary>
        protected virtual void ClearAxisSelection()
        {
            FirstBarAxis = null;
            SecondBarAxis = null;

            // Clears the selected axes highlight
            SelectedAxes.Clear();

            // Ensures that preview surface have been removed after re-selection of first axis
            CreatePreview(null);

            RefreshPropertiesInView();
            ClearSelectedAxesHighlight();
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
        }

        #region SelectionHandlers

        /// <summary>
        /// Starts the selection of elements.
        /// </summary>
        protected virtual void StartElementSelection()
        {
        }

        /// <summary>
        /// Stops the selection of elements.
        /// </summary>
        protected virtual void StopElementSelection()
        {
        }

        #endregion SelectionHandlers

        #region StateReseter

        /// <summary>
        /// Removes the current element.
        /// </summary>
        protected virtual void ClearSelectedElement()
        {
            // The setter with null clears the highlights and restarts the selection flow through
            // SelectNextSelectionHandler.
            SelectedElement = null;
            ClearSelectedElementHighlight();
        }

        /// <summary>
        /// Highlights the element.
        /// </summary>
        protected virtual void HighlightSelectedElement()
        {
        }

        /// <summary>
        /// Remove highlight from the selected element.
        /// </summary>
        protected virtual void ClearSelectedElementHighlight()
        {

        }

        /// <summary>
        /// This is a helper method.
        /// </summary>
        private void RemoveSurfacesAndStartSurfaceSelection()
        {
            ClearSelectedSurfaces();
            ClearAxisSelection();
            StartSurfaceSelection();
            UpdateNonHighlightBars();
            HighlightNonHighlightableBars();
        }
        /// <summary>
        /// This little helper function. Removes all selections.
        /// </summary>
        private void ClearAllSelections()
        {
            ClearSelectedSurfaces();
            ClearAxisSelection();
            // The element is cleared before the bars, because its setter runs the selection
            // handler while the old bars are still set.
            ClearSelectedElement();
            ClearHighlightBars();
        }

        /// <summary>
        /// Stops all selection handlers.
        /// </summary>
        protected virtual void StopAllSelectionHandlers()
        {
        }

        #endregion StateReseter

        /// <summary>
        /// Gets or sets the first neighbouring bar.
        /// </summary>
        protected IBar FirstNeighbouringBar { get; set; }

        /// <summary>
        /// Gets or sets the second neighbouring bar.
        /// </summary>
        protected IBar SecondNeighbouringBar { get; set; }

        /// <summary>
        /// Updates the bars which are not able to highlight.
        /// </summary>
        protected void UpdateNonHighlightBars(bool removeFirst = false, bool removeSecond = false)
        {
            // Without an element or bars the list keeps its previous content.
            if (_SelectedElement == null || _SelectedElement.Bars.Count == 0)
            {
                return;
            }

            // Add all bars if neither the first nor the second neighbour bar is to be removed.
            if (!removeFirst && !removeSecond)
            {
                // The no-flag call rebuilds the list as all bars of the element; the flagged calls
                // only take one neighbour out of it again.
                NonHighlightableBars.Clear();
                NonHighlightableBars = _SelectedElement.Bars.ToList();
                return;
            }

            // In any other state remove the required neighbour bar from that list.
            if (removeFirst && FirstNeighbouringBar != null)
            {
                if (NonHighlightableBars.Contains(FirstNeighbouringBar))
                {
                    NonHighlightableBars.Remove(FirstNeighbouringBar);
                }
                return;
            }

            if (removeSecond && SecondNeighbouringBar != null)
            {
                if (NonHighlightableBars.Contains(SecondNeighbouringBar))
                {
                    NonHighlightableBars.Remove(SecondNeighbouringBar);
                }
                return;
            }

        }

        /// <summary>
        /// This is a helper method.
        /// </summary>
        private void ResetFirstSecondBarHighlight()
        {
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
            UpdateNonHighlightBars();
            HighlightNonHighlightableBars();
        }

        /// <summary>
        /// Gets the bars which are not able to highlight.
        /// </summary>
        protected IList<IBar> NonHighlightableBars { get; private set; } = new List<IBar>();

        /// <summary>
        /// Highlights the non highlightable bars.
        /// </summary>
        protected virtual void HighlightNonHighlightableBars()
        {
        }

        /// <summary>
        ///  Removes viewable area highlight from all non highlightable bars.
        /// </summary>
        protected virtual void ClearNonNeighbourBarsHighlight()
        {
        }

        /// <summary>
        /// Highlights the first nighbour bar.
        /// </summary>
        protected virtual void HighlightFirstNeighbourBar()
        {
            // Removing the first neighbour from the non-highlightable bars lets it be shown as
            // selectable for the first edge.
            UpdateNonHighlightBars(true);
            HighlightNonHighlightableBars();
        }

        /// <summary>
        /// Removes the highlight from first neighbour bar.
        /// </summary>
        protected virtual void ClearFirstNeighbourBarHighlight()
        {
        }

        /// <summary>
        /// Highlights the second nighbour bar.
        /// </summary>
        protected virtual void HighlightSecondNeighbourBar()
        {
            // After the first edge is chosen the second neighbour is freed as well, while the
            // first stays out of the list.
            UpdateNonHighlightBars(false, true);
            HighlightNonHighlightableBars();
        }


        /// <summary>
        /// Removes the highlight from second neighbour bar.
        /// </summary>
        protected virtual void ClearSecondNeighbourBarHighlight()
        {
        }

        /// <summary>
        /// Clears the highlight from all bars.
        /// </summary>
        protected virtual void ClearHighlightBars()
        {
            NonHighlightableBars.Clear();
            // The neighbouring bars are cleared too, so CanUseBaseReference is false until a new
            // element is selected.
            FirstNeighbouringBar = null;
            SecondNeighbouringBar = null;
            ClearFirstNeighbourBarHighlight();
            ClearSecondNeighbourBarHighlight();
            ClearNonNeighbourBarsHighlight();
        }

        /// <summary>
        /// Gets or sets the <see cref="Visibility"/> of the progressbar.
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get
            {
                return _ProgressBarVisibility;
            }
            set
            {
                if (_ProgressBarVisibility != value)
                {
                    _ProgressBarVisibility = value;
                    NotifyPropertyChanged(nameof(ProgressBarVisibility));
                }
            }
        }

        /// <summary>
        /// Clears all highlights.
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

        #endregion
        protected override bool OnApply()
        {
            // Start the progress bar
            CurrentProgress = 0;
            // One step per selected surface plus one, times ten; one surface gives 20. Only one
            // UpdateProgressBar call of 1 follows, so the bar does not reach its target before it
            // is hidden.
            TargetProgress = (SelectedSurfaces.Count + 1) * 10;
            ProgressBarVisibility = Visibility.Visible;
            // Only the first selected surface is used for the alignment; CanApply ensures at least
            // one exists.
            var lkSurface = SelectedSurfaces.First();

            // With no axis selection the transformation is found without a reference edge and both
            // base axes are taken from the transformed neighbouring bars.
            var transformation = Helper.AlignSurfaces(BaseGeometry, FirstNeighbouringBar.Route, lkSurface,
                NeedAxisSelection ? FirstBarAxis : null, 0.05);

            var baseAxisOne = NeedAxisSelection ? FirstBarAxis : FirstNeighbouringBar.Route.Transformed(transformation);
            var baseAxisTwo = NeedAxisSelection ? SecondBarAxis : SecondNeighbouringBar.Route.Transformed(transformation);
            // Both flags compare which vertex of one axis meets the other; SetOrientation uses
            // them to choose the direction of the element.
            var isFirstNeighbourToFirstBaseConnected = FirstNeighbouringBar.Route.Transformed(transformation).GetConnectionVertexType(baseAxisTwo) == AxisPointType.Start;
            var isFirstBaseToSecondBaseSameDirection = baseAxisOne.GetConnectionVertexType(baseAxisTwo) == AxisPointType.Start;

            // Restricted faces are removed before orienting and the facade update, then restored
            // afterwards, so the move is not blocked by them.
            RemoveRestrictedFaces(_SelectedElement);
            FacadeHelper.SetOrientation(Facade.Source, _SelectedElement, FirstNeighbouringBar,
                // A LogiKal face gives each of its segments the face's own normal.
                new ElementSurface(new[] { (lkSurface, (IReadOnlyList<UnitVector3D>)lkSurface.Geometry.GetSegments().Select(segment => lkSurface.Normal).ToList()) }),
                baseAxisOne, isFirstNeighbourToFirstBaseConnected, isFirstBaseToSecondBaseSameDirection);
            Facade.Source.Update();
            AddRestrictedFaces(_SelectedElement);

            // Update the ProgressBar.
            UpdateProgressBar();

            // Stop the Progress Bar
            ProgressBarVisibility = Visibility.Hidden;

            // After applying, all state is reset and the command waits for the next element.
            ClearAllSelections();
            StartElementSelection();

            return true;
        }

        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = String.Empty;
            // The checks run in the same order as the selection steps, so the message names the
            // first missing input.
            if (SelectedElement == null)
            {
                errorMessage = Text.DB["PLT_LogiElementConnect_002", "Kein Basiselement verfügbar"];
                return false;
            }

            // OnApply dereferences both neighbouring bars and BaseGeometry, so a missing base
            // reference must stop here.
            if (!CanUseBaseReference)
            {
                errorMessage = Text.DB["PLT_CreateElement_041", "Es konnte kein Raster ermittelt werden"];
                return false;
            }

            if (SelectedSurfaces.Count == 0)
            {
                errorMessage = Text.DB["PLT_LogiElementConnect_001", "Fläche nicht selektiert"];
                return false;
            }

            // Both edges are required because OnApply uses FirstBarAxis for the alignment and
            // SecondBarAxis as the second base axis.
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

        /// <summary>
        /// This callback method is called before the element is oriented.
        /// </summary>
        /// <param name="elementRef"></param>
        protected abstract void RemoveRestrictedFaces(IElementRef elementRef);

        /// <summary>
        /// This callback method is called after the element has been oriented.
        /// </summary>
        /// <param name="elementRef"></param>
        protected abstract void AddRestrictedFaces(IElementRef elementRef);

        /// <summary>
        /// This shows the preview of the <see cref="LogiElementConnectVM"/>.
        /// </summary>
        /// <param name="axis">secondary axis.</param>
        protected abstract void CreatePreview(Axis axis);
    }
}
