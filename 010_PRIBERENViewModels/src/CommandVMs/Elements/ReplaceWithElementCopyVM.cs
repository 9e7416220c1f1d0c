/*
 * Base view-model for a command that replaces a picked element with a new element under a new
 * name. The new element is built from the picked element's surfaces and topology. CanApply
 * requires a picked element and a non-blank new name before OnApply runs. OnApply builds two
 * topologies, one from the source element's bar pair and one from its planar surfaces along a
 * directed line, and maps one onto the other to fill the new element. It then swaps the new
 * element in for the source in Facade.Source. Subclasses supply the picking through
 * StartSelection.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Algorithms.Topology;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using System;
using System.Linq;
using System.Windows.Input;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
    public abstract class ReplaceWithElementCopyVM : Core.CommandVM
    {
        #region Fields (4) 

        private ICommand _CmdClearSelection;
        private ICommand _CmdSelectElement;
        private string _ElementName = string.Empty;
        private string _NewName = string.Empty;

        #endregion Fields 

        #region Constructors (1) 

        public ReplaceWithElementCopyVM(IFacadeRef facade)
        {
            // A null facade is rejected here, so Facade is never null in the methods below.
            if (facade == null) { throw new ArgumentNullException("facade"); }
            Facade = facade;
        }

        #endregion Constructors 

        #region Properties (6) 

        
        protected IFacadeRef Facade { get; }

        public IElementRef SelectedElementRef { get; protected set; }

        public ICommand CmdSelectElement
        {
            get
            {
                // The command is created on the first read and cached, so bindings always get the
                // same instance.
                if (_CmdSelectElement == null)
                {
                    _CmdSelectElement = new RelayCommand(o => StartSelection());
                }
                return _CmdSelectElement;
            }
        }

        public ICommand CmdClearSelection
        {
            get
            {
                if (_CmdClearSelection == null)
                {
                    _CmdClearSelection = new RelayCommand(o => ClearSelection());
                }
                return _CmdClearSelection;
            }
        }


        public string ElementName
        {
            get { return _ElementName; }
            // Change notification fires only when the value actually differs, so setting the same
            // text twice raises no event.
            set { if (_ElementName != value) { _ElementName = value; NotifyPropertyChanged("ElementName"); } }
        }
        public string NewName
        {
            get { return _NewName; }
            set { if (_NewName != value) { _NewName = value; NotifyPropertyChanged("NewName"); } }
        }
        #endregion Properties 

        #region Methods (5) 

        /// <summary>
        /// Picks the element into SelectedElementRef; subclasses supply the picking.
        /// </summary>
        protected virtual void StartSelection()
        {
        }

        /// <summary>
        /// Only the two text fields are reset here; subclasses can override to reset more.
        /// </summary>
        protected virtual void ClearSelection()
        {
            ElementName        = string.Empty;
            NewName            = string.Empty;
        }


        /// <param name="sourceElement"></param>
        /// <param name="newName"></param>
        private void CopyElementDefinition(IElementRef sourceElement, string newName)
        {
            // Both branches read the source element's topology before the source is removed
            // further down.
            TopologyAnalysis topologyAnalysis = new TopologyAnalysis();
            // Without a frame surface, the framework's occupied surface and the first L-neighbour
            // bar pair are used instead. First() throws if no such pair exists.
            if (sourceElement.GetFrameSurface() == null)
            {
                var occupiedSurface = sourceElement.Source.Framework.GetOccupiedSurface();

                // Suche die erste Dachrinne des Daches und ermittle die zugehoerige innere Faserlinie
                var firstGutterBar = ModelRequester.GetExternalLNeighbourBars(sourceElement.Source).First();

                // Faserlinien der Flaeche ermitteln
                var topology          = topologyAnalysis.GetTopologyFromElement(sourceElement.Source, firstGutterBar.Item1, firstGutterBar.Item2);
                var gutterVirtualLine = firstGutterBar.Item1.Route.AsLineSegment();
                // If the second bar's route contains the first bar's end point, the line is
                // reversed. Its direction therefore depends on which end of the first bar meets
                // the second bar.
                if (firstGutterBar.Item2.Route.ContainsPoint(firstGutterBar.Item1.Route.End))
                {
                    gutterVirtualLine.SwapDirection();
                }

                var planarSurfaces    = occupiedSurface.PlanarSurfaces.Select(x => x.Item1).ToList();
                var topologyNew       = topologyAnalysis.GetTopologyFromSurfaces(planarSurfaces, gutterVirtualLine);

                // The new element gets the same planar surfaces used for topologyNew and a fresh
                // ElementID.
                var newElement        = Facade.Source.CreateElement(newName, occupiedSurface.PlanarSurfaces.Select(x => x.Item1), new ElementID());
                var map               = new TopologicalModelMap(topology, topologyNew);
                CreateElementDefinitionVM.CreateElemenByModelMap(newElement, map);

                // The replacement element is added with the identity matrix.
                Facade.Source.Remove(sourceElement);
                Facade.Source.AddElement(newElement, Matrix3D.Identity);
            }
            else
            {
                var planarSurfaces = sourceElement.GetFrameSurface().PlanarSurfaces;
                var baseInfo       = sourceElement.GetBaseBar();
                IBar baseBar       = baseInfo.Item1;
                AxisPointType type = baseInfo.Item2;
                // If GetBaseBar yields no bar, the element's first bar is used instead.
                if (baseBar is null)
                {
                    baseBar = sourceElement.Bars.FirstOrDefault();
                }

                var virtualLine = baseBar.Route.AsLineSegment();
                // When the base bar's axis point is its End, the line direction is reversed.
                if (type == AxisPointType.End)
                {
                    virtualLine.SwapDirection();
                }
                // Unlike the first branch, the line is transformed by the source element's
                // transformation before the surface topology is built.
                virtualLine.Transform(sourceElement.Transformation);
                var topologyNew = topologyAnalysis.GetTopologyFromSurfaces(planarSurfaces.Select(s => s.Item1).ToList(), virtualLine);

                var (LNeighbourBarA, LNeighbourBarB) = ElementHelper.GetBaseBars(sourceElement);
                var topology = topologyAnalysis.GetTopologyFromElement(sourceElement.Source, LNeighbourBarA, LNeighbourBarB);

                var newElement = Facade.Source.CreateElement(newName, planarSurfaces.Select(s => s.Item1), new ElementID());
                var map = new TopologicalModelMap(topology, topologyNew);
                CreateElementDefinitionVM.CreateElemenByModelMap(newElement, map);
                // The source's transformation is not carried over; the new element is placed with
                // identity.
                Matrix3D transformation = Matrix3D.Identity;

                Facade.Source.Remove(sourceElement);
                Facade.Source.AddElement(newElement, transformation);
            }
        }

        /// <param name="errorMessage"></param>
        protected override bool CanApply(out string errorMessage)
        {
            // Checks run in order, and the first failure sets a localized message from Text.DB.
            // The key and a German fallback text are given.
            if (SelectedElementRef == null)
            {
                errorMessage = Text.DB["PLT_ReplaceDefinitionByCopy_001", "Keine Element-Referenz ausgewählt."];
                return false;
            }

            if (string.IsNullOrWhiteSpace(NewName))
            {
                errorMessage = Text.DB["PLT_ReplaceDefinitionByCopy_002", "Keinen Elementnamen eingetragen."];
                return false;
            }
            // Only when both local checks pass does the base class get its say.
            return base.CanApply(out errorMessage);
        }

        protected override bool OnApply()
        {
            CopyElementDefinition(SelectedElementRef, NewName);
            // The names are cleared after the copy so the form is empty for the next replacement.
            ClearSelection();
            return true;
        }

        #endregion Methods 
    }
}
