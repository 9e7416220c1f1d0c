/*
 * Holds a bar part reference whose variants are always shown and whose panel thickness is hidden.
 * It keeps the variant set and position taken from an existing occurrence. Its variant command
 * opens a VariantSelectionVM through the parent. If the parent reports success, it stores the
 * chosen variants and has the parent update the occurrence. Selecting a non-null definition or
 * clearing the part drops the stored variants.
 */
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition
{
    public class StaticPartRefVM : BarPartDefinitionVM
    {
        #region Constructors (1)

        internal StaticPartRefVM(CreateBarDefinitionVM parent, PanelSide sector, string label
            ,BarPartDefinitionVariantOccurence occ
            , BarPartType partType, BarDefFolder folder )
            : base( parent, sector, label, occ?.PartDefinition, partType, folder, true )
        {
            // occ may be null. Then the base gets a null definition, and Variants and
            // UserDefinedPosition stay null.
            Variants = occ?.Variants;
            UserDefinedPosition = occ?.Position;
        }

        #endregion Constructors
        #region Methods (2)

        // Protected Methods (2) 

        protected override ICommand CreateVariantAndThicknessCommand()
        {
            // The predicate lets the command run only while a definition is selected. The current
            // Variants and _SelectionFolder seed the dialog.
            return new RelayCommand((parameter) =>
            {
                var vm = new VariantSelectionVM( SelectedDefinition, Sector, Variants,_SelectionFolder);

                // A false result leaves both Variants and the parent's occurrence unchanged.
                if( _Parent.CallVariantsCommand(vm))
                {
                    Variants = vm.SelectedVariants;
                    _Parent.UpdateOccurence( this, SelectedDefinition );
                }
            }, new[] { new System.Predicate<object>( ( parameter ) =>  { return SelectedDefinition != null; } )});
        }
        protected override string GetSpecialMenuText()
        {
            return Text.DB[ "PLT_BarPartDefinition_001", "Varianten..."];
        }
        #endregion Methods

        #region Methods (3)

        // Internal Methods (1) 

        internal override void Clear()
        {
            base.Clear();
            // The base reset runs first, and then the variant set is dropped as well.
            Variants = null;
        }

        // Public Properties (1) 

        public override Visibility VariantsVisibility
        {
            get { return Visibility.Visible; }
        }

        // Protected Methods (1) 

        protected override void UpdateSelection( int reservedParam )
        {
            // Discards variants held for any earlier definition once a non-null definition is
            // selected. A null selection keeps them.
            if( SelectedDefinition != null)
                Variants = null;
        }
        #endregion Methods

        #region Properties (2)

        // Public Properties (2) 

        public ICollection<IBarPartDefinition> Variants { get; protected set; }

        public override Visibility PanelthicknesssVisibility => Visibility.Collapsed;

        #endregion Properties
    }
}
