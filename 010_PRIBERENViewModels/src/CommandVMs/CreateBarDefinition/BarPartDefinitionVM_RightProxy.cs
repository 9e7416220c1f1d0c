/*
 * Presents the right-hand side of a DynamicPartRefVM as a view model of its own, so a view can
 * bind to Label, SelectedDefinition and SelectionList without the Right or R suffixes. Reads and
 * writes pass straight through to the wrapped instance. Its PropertyChanged events are renamed to
 * this proxy's property names. All commands but delete are the wrapped instance's own.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.ViewModels.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using GlassAlignment = PRIBEREN.Model.Enums.GlassAlignment;

namespace PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition
{
    public class BarPartDefinitionVM_RightProxy : BaseVM
    {
        #region Fields (4)

        /// <summary>
        /// Constant exposed through CmdParam as a command parameter value for this proxy.
        /// </summary>
        internal const string CmdParamValue = "RProxy";

        private readonly DynamicPartRefVM _vm;

        private bool _IsMouseOver;

        private ICommand _CmdDelete;
        #endregion Fields

        #region Constructors (1)

        internal BarPartDefinitionVM_RightProxy(DynamicPartRefVM vm)
        {
            _vm = vm;
            // The wrapped instance keeps this handler, and with it a reference to the proxy, for
            // as long as the subscription lasts.
            _vm.PropertyChanged += VmPropertyChanged;
            }
        #endregion Constructors

        #region Methods (1)

        /// <summary>
        /// Renames forwarded notifications, for example SelectedDefinitionRight becomes
        /// SelectedDefinition and LabelR becomes Label. SelectionList keeps its name, and any other
        /// property name is ignored.
        /// </summary>
        private void VmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case  "SelectionList":
                    NotifyPropertyChanged("SelectionList");
                    break;

                case "SelectedDefinitionRight":
                    NotifyPropertyChanged("SelectedDefinition");
                    break;

                case "LabelR":
                    NotifyPropertyChanged("Label");
                    break;
            }
        }

        #endregion Methods

        #region Properties (2)

        public string Label
        {
            get { return _vm.LabelR; }

        }

        public IInjectorPartDefinition SelectedDefinition
        {
            get { return _vm.SelectedDefinitionRight; }
            set { _vm.SelectedDefinitionRight = value; }
        }
        #endregion Properties

        /// <summary>
        /// Gets or sets a list containing the possible DefinitionsListe.
        /// </summary>
        public ObservableCollection<BarPartDefinitionVM.BarPartDefinitionItem> SelectionList
        {
            get { return _vm.SelectionList; }
            set { _vm.SelectionList = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is mouse over.
        /// </summary>
        /// <value><c>true</c> if this instance is mouse over; otherwise, <c>false</c>.</value>
        public bool IsMouseOver
        {
            get { return _vm.IsMouseOver; }
            // True highlights the wrapped definition with GlassAlignment.VISIBLE_ONLY and false
            // resets the highlight. The value goes to _IsMouseOver, while the getter reads the
            // wrapped instance.
            set
            {
                _IsMouseOver = value;
                if( _IsMouseOver  )
                    _vm.HighlightDefinition( GlassAlignment.VISIBLE_ONLY );
                else
                    _vm.ResetDefinitionHighlight();
            }
        }

        public string CmdParam
        {
            get { return CmdParamValue; }
        }

        public ICommand CmdTransform
        {
            get { return _vm.CmdTransform; }
        }

        public ICommand CmdSelectFolder
        {
            get { return _vm.CmdSelectFolder; }
        }

        public ICommand VariantAndThicknessCommand
        {
            get { return _vm.VariantAndThicknessCommand; }
        }

        public ICommand CmdDelete
        {
            get
            {
                if( _CmdDelete == null)
                {
                    // Built on first access and reused after that.
                    _CmdDelete = new RelayCommand((parameter) =>
                    {

                        var def = SelectedDefinition;
                        // A change counts only if a definition was set, so deleting an empty slot
                        // writes null again and does not update the occurrence.
                        var changed = def != null;

                        // reset
                        SelectedDefinition = null;
                        if( changed)
                        {
                            // UpdateOccurence gets the definition captured before the reset,
                            // because SelectedDefinition is already null at this point.
                            _vm.UpdateOccurence( _vm, def);
                        }

                    });
                }

                return _CmdDelete;
            }
        }

    }
}
