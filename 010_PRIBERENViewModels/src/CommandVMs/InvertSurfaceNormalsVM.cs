using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.GeometryModel;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs
{
    #region InvertSurfaceNormalsVM
    /// <summary>
    /// Base screen for the invert command; selecting and inverting stay empty here and are filled
    /// in by subclasses, while this class keeps the panel side, the progress values and the
    /// suppressed work surface hint.
    /// </summary>
    public class InvertSurfaceNormalsVM : CommandVM
    {
        #region fields
        //--- misc
        public System.Collections.Generic.List<System.Tuple<PanelSide, string>> PanelSides { get; } = new List<Tuple<PanelSide, string>>() { 
            System.Tuple.Create( PanelSide.Inside, Core.Text.DB["PLT_InvertSurfaceNormals_001", "Innen"] ),
            System.Tuple.Create( PanelSide.Outside, Core.Text.DB["PLT_InvertSurfaceNormals_002", "Außen"] )
        };
        /// <summary>
        /// Left unset here; subclasses choose the selection mode.
        /// </summary>
        protected SelectionModeForNormals _CurrentSelectionMode;

        /// <summary>
        /// tells if Suppressed because only visible work surfaces will be invrted
        /// </summary>
        private bool _HasSuppressedWorkSurfaces = false;

        /// <summary>
        /// the command for selecting
        /// </summary>
        private System.Windows.Input.ICommand _CmdSelectEntities;

        /// <summary>
        /// the command for inverting after selection
        /// </summary>
        private System.Windows.Input.ICommand _CmdInvertNormals;
        #endregion

        #region properties

        /// <summary>
        /// gets or sets the selected panel side
        /// </summary>
        public PanelSide SelectedPanelSide
        {
            get { return _SelectedPanelSide; }
            set
            {
                _SelectedPanelSide = value;
                // IsPanelInside is only refreshed through this setter, so writing
                // _SelectedPanelSide directly leaves the two out of step; neither raises a change
                // notification.
                IsPanelInside = _SelectedPanelSide == PanelSide.Inside;
            }
        }

        /// <summary>
        /// Starts true to match the default Inside side; if the default of _SelectedPanelSide
        /// changes, this initial value has to change with it.
        /// </summary>
        public Boolean IsPanelInside { get; set; } = true;

        /// <summary>
        /// progress bar value
        /// </summary>
        public int ProgressValue { get; protected set; }

        /// <summary>
        /// Progress bar maximum value
        /// </summary>
        public int ProgressMax { get; protected set; }

        /// <summary>
        /// progress bar visibility
        /// </summary>
        public Visibility ProgressBarVisibility { get; protected set; } = Visibility.Hidden;

        /// <summary>
        /// tells if Suppressed because only visible work surfaces will be invrted
        /// </summary>
        public bool HasSuppressedWorkSurfaces
        {
            get
            {
                return _HasSuppressedWorkSurfaces;
            }

            set
            {
                // Only a real change raises the notification, so setting the same value twice
                // causes no extra refresh of the bound hint.
                if (_HasSuppressedWorkSurfaces != value)
                {
                    _HasSuppressedWorkSurfaces = value;
                    NotifyPropertyChanged(nameof(HasSuppressedWorkSurfaces));
                }
            }
        }
        /// <summary>
        /// the color for wpf controls
        /// </summary>
        public Color SelectedColor = ViewModels.Properties.Settings.Default.Gray;
        /// <summary>
        /// the text for the display of <see cref="SelectedColor"/>
        /// </summary>
        protected String SelectedColorDisplayName = PRIBEREN.ViewModels.Core.Text.DB["PLT_SurfaceCalculation_016", "Grau"];
        /// <summary>
        /// holds the selected panel side
        /// </summary>
        protected PanelSide _SelectedPanelSide = PanelSide.Inside;
        #endregion

        #region ctor
        /// <summary>
        /// ctor
        /// </summary>
        public InvertSurfaceNormalsVM()
            : base() { }
                                                                                #endregion

        #region overridden method
        /// <summary>
        /// Gibt zurück, ob Apply im Moment ausgeführt werden kann.
        /// </summary>
        /// <returns></returns>
        protected override
            bool CanApply()
        {
            // Apply is blocked only by validation errors; the panel side and the selection are not
            // checked here.
            return !HasValidationErrors;
        }

        protected override bool OnApply()
        {
            // The inversion runs through CmdInvertNormals, so Apply has nothing left to do and
            // always reports success.
            return true;
        }
        #endregion

        #region commands

        /// <summary>
        /// starts the selection of entities
        /// </summary>
        public System.Windows.Input.ICommand CmdSelectEntities
        {
            get
            {
                if (_CmdSelectEntities == null)
                {
                    // Created on first access and then reused, so bindings always get the same
                    // command instance; selecting is always allowed.
                    _CmdSelectEntities = new RelayCommand(
                        param => this.StartSelection(),
                        param => true
                    );
                }

                return _CmdSelectEntities;
            }
        }

        /// <summary>
        /// tells if the CmdInvertNormals is enabled
        /// </summary>
        protected bool CmdInvertNormalsEnabled { get; set; }
        /// <summary>
        /// the command fot inverting after the selection
        /// </summary>
        public System.Windows.Input.ICommand CmdInvertNormals
        {
            get
            {
                if (_CmdInvertNormals == null)
                {
                    // The enabled state is read from CmdInvertNormalsEnabled each time the command
                    // is queried; a subclass sets that flag once a selection exists.
                    _CmdInvertNormals = new RelayCommand(
                        param => this.InvertNormals(),
                        param => this.CmdInvertNormalsEnabled
                    );
                }

                return _CmdInvertNormals;
            } //.... get
        } //.... CmdInvertNormals

        /// <summary>
        /// Triggers the selection
        /// </summary>
        protected virtual bool StartSelection()
        {
            // Without an override no selection starts and true is still returned.
            return true;
        }

        /// <summary>
        /// Harmonizes the surface normals of the selected entities
        /// </summary>
        protected virtual void HarmonizeNormals()
        {
        }

        /// <summary>
        /// Invert the normals
        /// </summary>
        protected virtual void InvertNormals()
        {
        }
        #endregion
    }
    #endregion
}
