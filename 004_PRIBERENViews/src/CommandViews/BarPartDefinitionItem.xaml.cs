/*
 * Code-behind for a user control that exposes three bindable boolean flags as dependency
 * properties and keeps one of them, IsMouseOverDefinition, in step with the pointer. When hooked
 * to mouse events, the enter and leave handlers set that flag to true and then false. Bindings or
 * triggers can react to hover through it. UseMirrorToggle and IsMirrored are only stored and read
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIBEREN.Views.CommandViews
{
    public partial class BarPartDefinitionItem : UserControl
    {
        public static readonly DependencyProperty UseMirrorToggleProperty = DependencyProperty.Register(
            "UseMirrorToggle", typeof(bool), typeof(BarPartDefinitionItem), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsMirroredProperty = DependencyProperty.Register(
            "IsMirrored", typeof(bool), typeof(BarPartDefinitionItem), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Set by the hover handlers below rather than by callers, and false until the pointer
        /// first enters.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverDefinitionProperty = DependencyProperty.Register(
            "IsMouseOverDefinition", typeof(bool), typeof(BarPartDefinitionItem), new PropertyMetadata(default(bool)));
        
        public BarPartDefinitionItem()
        {
            InitializeComponent();
        }
        
        public bool UseMirrorToggle
        {
            get { return (bool)GetValue(UseMirrorToggleProperty); }
            set { SetValue(UseMirrorToggleProperty, value); }
        }
        
        public bool IsMirrored
        {
            get { return (bool)GetValue(IsMirroredProperty); }
            set { SetValue(IsMirroredProperty, value); }
        }
        
        public bool IsMouseOverDefinition
        {
            get { return (bool)GetValue(IsMouseOverDefinitionProperty); }
            set { SetValue(IsMouseOverDefinitionProperty, value); }
        }
        
        private void DefinitionMouseEnter(object sender, MouseEventArgs e)
        {
            // Any UIElement sender counts; for any other sender the flag is left unchanged.
            if(sender is UIElement)
                IsMouseOverDefinition = true;
        }

        /// <summary>
        /// Pairs with DefinitionMouseEnter, so the flag stays true only while the pointer is inside
        /// the element.
        /// </summary>
        private void DefinitionMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is UIElement)
                IsMouseOverDefinition = false;
        }
    }
}
